// Mathfx: easing curves for the board and text animations.
using UnityEngine;

public static class Mathfx
{
	public static float QuadraticEase(float t, float start, float change, float duration)
	{
		// Past the end, or with no duration, the end value; before the start, the start value.
		if (duration <= 0f || t >= duration) return start + change;
		if (t <= 0f) return start;
		// Ease in-out over two halves: with start 0, change 10, duration 1, t 0.25 gives 1.25 and
		// t 0.75 gives 8.75.
		t /= duration / 2f;
		if (t < 1f) return change / 2f * t * t + start;
		t -= 1f;
		return -change / 2f * (t * (t - 2f) - 1f) + start;
	}

	public static Vector3 QuadraticEase(float t, Vector3 start, Vector3 change, float duration)
	{
		return new Vector3(QuadraticEase(t, start.x, change.x, duration), QuadraticEase(t, start.y, change.y, duration), QuadraticEase(t, start.z, change.z, duration));
	}

	public static float Overshoot(float amp, float start, float end, float t, float dur, float frq, float decay)
	{
		// Damped oscillation: at p 0 it equals start, then swings around end with frq cycles per
		// duration, shrinking by exp(-decay·p); it is not clamped, so callers set the final value
		// themselves.
		float p = dur > 0f ? Mathf.Max(t, 0f) / dur : 1f;
		float w = 2f * Mathf.PI * frq * p;
		float damp = Mathf.Exp(-decay * p);
		return end + (start - end) * damp * Mathf.Cos(w) + (end - start) * amp * damp * Mathf.Sin(w);
	}

	public static Vector3 Overshoot(float amp, Vector3 start, Vector3 end, float t, float dur, float frq, float decay)
	{
		return new Vector3(Overshoot(amp, start.x, end.x, t, dur, frq, decay), Overshoot(amp, start.y, end.y, t, dur, frq, decay), Overshoot(amp, start.z, end.z, t, dur, frq, decay));
	}
}
