// Stand-in for EZGUI's sprites and controls: colour, offset and hiding; buttons and toggles that invoke their handler by reflection.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 offset;
	bool hidden;
	public Color Color { get => color; set => SetColor(value); }
	/// <summary>
	/// Only stores the colour, whereas EZGUI also writes it into the sprite's mesh.
	/// </summary>
	public virtual void SetColor(Color c) { color = c; }
	public void SetOffset(Vector3 o) { offset = o; }
	public virtual void Hide(bool tf) { hidden = tf; if (renderer) renderer.enabled = !tf; }
	public bool IsHidden() => hidden;
}

public class PackedSprite : SpriteRoot { }

public class SpriteText : SpriteRoot
{
	public string text = "";
	public string Text { get => text; set => text = value ?? ""; }
}

public class AutoSpriteControlBase : SpriteRoot
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public AudioSource soundToPlay;
	public bool controlIsEnabled = true;

	public virtual void Click()
	{
		if (!controlIsEnabled) return;
		if (soundToPlay) soundToPlay.Play();
		InvokeHandler();
	}

	protected void InvokeHandler()
	{
		if (!scriptWithMethodToInvoke || string.IsNullOrEmpty(methodToInvoke)) return;
		for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(methodToInvoke, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			// The handler runs at once, inside Click, whereas EZGUI schedules it through
			// MonoBehaviour.Invoke.
			try { m.Invoke(scriptWithMethodToInvoke, null); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			return;
		}
		Debug.LogError("Trying to Invoke method: " + scriptWithMethodToInvoke.GetType().Name + "." + methodToInvoke + " couldn't be called.");
	}
}

public class UIButton : AutoSpriteControlBase { }

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public string[] states = { "On", "Off" };
	int state;
	public int StateNum => state;
	public string StateName => states.Length > 0 ? states[state] : "";
	public void SetState(int s) { state = states.Length > 0 ? ((s % states.Length) + states.Length) % states.Length : 0; }
	public void SetToggleState(int s) => SetState(s);
	public void SetToggleState(string s) => SetState(Array.IndexOf(states, s));
	public void ToggleState() => SetState(state + 1);
	public override void Click()
	{
		if (!controlIsEnabled) return;
		ToggleState();
		base.Click();
	}
}

public class UISlider : MonoBehaviour
{
	float value;
	public float Value { get => value; set => this.value = Mathf.Clamp01(value); }
}

public class UIProgressBar : MonoBehaviour
{
	float value;
	public float Value { get => value; set => this.value = Mathf.Clamp01(value); }
}

public class UITextField : MonoBehaviour
{
	public string text = "";
	public string Text { get => text; set => text = value ?? ""; }
}

public class EZScreenPlacement : MonoBehaviour
{
	/// <summary>
	/// Empty here, so nothing moves, whereas EZGUI repositions the object relative to the screen.
	/// </summary>
	public void PositionOnScreen() { }
}
