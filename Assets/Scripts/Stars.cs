// Stars: colours the star sprites under a "Stars" object, lit ones first, optionally popping them in.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stars : MonoBehaviour
{
	public int stars;

	/// <summary>
	/// sprites and scales are parallel: index i holds a child with a PackedSprite and its original
	/// scale, in child order.
	/// </summary>
	List<PackedSprite> sprites;
	List<Vector3> scales;
	/// <summary>
	/// Bumped by each ShowStars and HideStars; a PopStars run stops when the value no longer
	/// matches its own.
	/// </summary>
	int serial;

	void Awake()
	{
		sprites = new List<PackedSprite>();
		scales = new List<Vector3>();
		foreach (Transform child in transform) {
			PackedSprite sprite = child.GetComponent<PackedSprite>();
			if (sprite == null) continue;
			sprites.Add(sprite);
			scales.Add(child.localScale);
		}
	}

	public void ShowStars(int stars, Color onColor, Color offColor, bool animate)
	{
		this.stars = stars;
		serial++;
		// Every star is shown at its original scale, and the first `stars` ones get onColor.
		for (int i = 0; i < sprites.Count; i++) {
			sprites[i].renderer.enabled = true;
			sprites[i].SetColor(i < stars ? onColor : offColor);
			sprites[i].transform.localScale = scales[i];
		}
		if (animate) StartCoroutine(PopStars(serial));
	}

	public void HideStars()
	{
		serial++;
		foreach (PackedSprite sprite in sprites) sprite.renderer.enabled = false;
	}

	IEnumerator PopStars(int run)
	{
		// The lit stars first shrink to zero, then pop in one at a time, each after a 0.25 s pause
		// and over about 1 s.
		for (int i = 0; i < stars && i < sprites.Count; i++) sprites[i].transform.localScale = Vector3.zero;
		for (int i = 0; i < stars && i < sprites.Count; i++) {
			yield return new WaitForSeconds(0.25f);
			float startTime = Time.time;
			while (run == serial) {
				float t = Time.time - startTime;
				sprites[i].transform.localScale = t >= 1f ? scales[i] : Mathfx.Overshoot(1f, Vector3.zero, scales[i], t, 0.5f, 1, 4);
				if (t >= 1f) break;
				yield return true;
			}
			// Stops if another ShowStars or HideStars ran during this star's pop.
			if (run != serial) yield break;
		}
	}
}
