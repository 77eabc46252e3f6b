/*
 * Puts either a TextMesh or a SpriteText behind one Text property. Setup finds both components. If
 * the TextMesh text already holds a line break, Setup marks the label multiline and records its
 * rendered width as maxWidth. Setting Text sends TextMesh content through NBidi's LogicalToVisual,
 * rewrapping it first when multiline. SpriteText receives the raw value.
 */
using UnityEngine;

using System;
using System.Text.RegularExpressions;
using NBidi;

public class Label : MonoBehaviour
{
    public TextMesh textMesh;
    public SpriteText spriteText;

    public bool multiline;
    public float maxWidth;

    public Localizer localizer;

    TextSize textSize;

    public void Setup()
    {
        textMesh = gameObject.GetComponent<TextMesh>();
        localizer = gameObject.GetComponent<Localizer>();

        if (textMesh != null)
        {
            // Both a real environment newline and a literal backslash-n sequence count as
            // multiline.
            if (textMesh.text.Contains(System.Environment.NewLine) || textMesh.text.Contains("\\n"))
            {
                multiline = true;
                // The width comes from world-space renderer bounds at setup time and becomes the
                // wrap limit.
                float width = textMesh.GetComponent<Renderer>().bounds.size.x;
                Debug.LogWarning("Size for " + gameObject.name + " " + width);
                maxWidth = width;
            }
        }


        spriteText = gameObject.GetComponent<SpriteText>();
    }

    public string Text
    {
        get
        {
            if (textMesh != null)
            {
                return textMesh.text;
            }
            else
            {
                // With no TextMesh this reads spriteText, which must then exist.
                return spriteText.Text;
            }
        }
        set
        {
            // A multiline label with no measured width runs Setup again before wrapping.
            if (multiline && maxWidth == 0)
            {
                Setup();
            }

            if (textMesh != null)
            {
                if (multiline)
                {
                    textMesh.text = NBidi.NBidi.LogicalToVisual(ResolveTextSize(value));
                }
                else
                {
                    textMesh.text = NBidi.NBidi.LogicalToVisual(value);
                }
            }
            // If both components exist, both get the text.
            if (spriteText != null)
            {
                spriteText.Text = value;
            }

        }
    }

    string ResolveTextSize(string input)
    {
        if (textSize == null)
        {
            textSize = new TextSize(textMesh);
        }
        string[] words;

        // Word mode splits on spaces. Letter mode splits into single characters; Regex.Split with
        // an empty pattern also yields empty strings at both ends.
        if (!localizer.letterWordWrap)
        {
            words = input.Split(' ');
        }
        else
        {
            words = Regex.Split(input, string.Empty);
        }

        string output = string.Empty;
        string line = string.Empty;
        foreach (string word in words)
        {
            string t = line + " " + word;
            float l = textSize.GetTextWidth(t);

            // The limit allows 1% slack: with maxWidth 200, a break happens only past 202.
            if (l > maxWidth * 1.01f)
            {
                output += line + "\n";
                line = word;
            }
            else
            {
                if (!localizer.letterWordWrap)
                    line = line + " " + word;
                else
                    line += word;
            }
        }

        output += line;

        // In word mode the first line starts with " " + word, so the first character is dropped,
        // for example " a b" becomes "a b".
        return localizer.letterWordWrap ? output : output.Substring(1, output.Length - 1);
    }
}
