/*
 * Draws one goal as a tinted sprite that BoardRenderer creates and wires up. Start gives the
 * renderer a number, sets its palette color and shows the color's 1-based number on multi-color
 * boards in color-blind mode. DoShowBoard slides the goal in from the left, and Update keeps it on
 * its cell once it has arrived, while always fading the tint.
 */
using UnityEngine;
using System.Collections;

public class GoalRenderer : MonoBehaviour {
	public BoardRenderer boardRenderer;
	
	public Goal goal;
	private Transform trans;
	
	private Color color;
	private Color onColor;
	private Color onColorMin;
	private Color onColorMax;


	private Color offColor;
	private PackedSprite sprite;
	private bool isShowing;
	public int number;
	private float z = -1;
	private static int id = 0;

	public void Awake () {
		id = 0;
	}

	public void Start () {
		// BoardRenderer adds every goal renderer in a single loop, so all their Awakes run before
		// any Start, and the numbers come out 0, 1, 2 in creation order.
		number = id++;
		trans = transform;
		SetColors();
		sprite = gameObject.GetComponent<PackedSprite>();
		sprite.SetColor(boardRenderer.palette[goal.color]);
		onColor = GetColor(0.6f);
		bool cBlind = ServerData.instance.IsColorBlind();
		if (goal.cell.board.numberOfColors == 1) {
			cBlind = false;
		}
		foreach (Transform t in transform) {
			if (t.name == "Text_LevelAndNumber") {
				SpriteText sText = t.gameObject.GetComponent<SpriteText>();
				if (cBlind == false) {
					sText.Hide(true);
				} else {
					sText.Hide(false);
					sText.Text =(goal.color + 1).ToString();
				}
			}
		}
	}

	public void Update () {
		if (goal == null) {
			return;
		}
		if (goal.cell == null) {
			return;
		}
		// Each frame covers 5 * deltaTime of the remaining gap, about 8% at 60 fps.
		color = Color.Lerp(color, goal.IsSolved() ? onColor : offColor, Time.deltaTime * 5.0f);
		sprite.SetColor(color);
		if (isShowing == false) {
			return;
		}
		// Cell (2, 1) maps to local (2.5, -1.5), the center of that cell, with y growing downward.
		trans.localPosition = new Vector3(goal.cell.x + 0.5f, -goal.cell.y - 0.5f, z);
	}

	private Color GetColor (float intensity) {
		Color newColor = boardRenderer.palette[goal.color];
		newColor.a = intensity;
		return newColor;
	}

	IEnumerator PulsateOnColor () {
		while (true) {
			yield return new WaitForEndOfFrame();		
			onColor = Color.Lerp(onColorMin, onColorMax, Mathf.PingPong(Time.time * 1.5f, 1.0f));
		}
	}

	public void Solved () {
		onColorMax = onColorMin = GetColor(1.0f);
	}

	public void Restart () {
		SetColors();
	}

	private void SetColors () {
		onColorMax = GetColor(0.5f);
		onColorMin = GetColor(0.5f);
		color = offColor = GetColor(0.5f);
	}

	public void ShowBoard () {
		StartCoroutine(DoShowBoard());
	}

	IEnumerator DoShowBoard () {
		while (goal == null) {
			yield return true;
		}
		yield return new WaitForSeconds(0.2f);
		trans.localPosition = new Vector3(goal.cell.x + 0.5f - goal.cell.board.width, -goal.cell.y - 0.5f, z);
		Vector3 goalPosition = new Vector3(goal.cell.x + 0.5f, -goal.cell.y - 0.5f, z);

		while(true) {
			trans.localPosition = Vector3.Lerp(trans.localPosition, goalPosition, Time.deltaTime * 20f);
			// Vector3 equality in Unity is approximate, so the loop ends once the goal is close
			// enough, and Update then takes over its positioning.
			if (trans.localPosition == goalPosition) {
				break;	
			}
			yield return new WaitForEndOfFrame();
		}
		isShowing = true;
	}
}
