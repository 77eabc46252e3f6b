// Stand-in for the TextSize helper that measured a TextMesh with its renderer: a plain width of one character size per character.
using UnityEngine;

public class TextSize
{
	readonly TextMesh textMesh;
	public TextSize(TextMesh textMesh) { this.textMesh = textMesh; }
	public float GetTextWidth(string text) => (text ?? "").Length * (textMesh != null ? textMesh.characterSize : 1f);
}
