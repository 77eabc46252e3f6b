/*
 * Drives one level button: it finds its Number, Stars and Lock children once, shows the number
 * plus stars or a lock, and forwards clicks on unlocked levels to onClick.
 */
using System;
using UnityEngine;

public class LevelSelectButton : MonoBehaviour {

	public Action<int> onClick;

	public int level;
	public int stars;
	public bool isLocked;
	
	SpriteText number;
	Stars starsShow;
	PackedSprite lockSprite;

	bool ready = false;
	
	public void Awake() {
		Setup();
	}
	
	public void Setup() {
		// Setup runs once; Refresh on an unset button calls Setup, which itself ends with Refresh.
		if(ready) return;
		ready = true;
		
		UIButton button = gameObject.GetComponent<UIButton>();
		button.scriptWithMethodToInvoke = this;
		button.methodToInvoke = "Clicked";
		
		foreach(Transform child in transform) {
			if(child.name == "Number") {
				number = child.GetComponent<SpriteText>();
			} else if(child.name == "Stars") {
				starsShow = child.gameObject.AddComponent<Stars>();
			} else if(child.name == "Lock") {
				lockSprite = child.GetComponent<PackedSprite>();
			}
		}

		Refresh();
	}

	public void Refresh() {
		if(!ready) {
			Setup();
			return;
		}

		// Nothing is drawn until LevelSelectMenu has a pack.
		if(LevelSelectMenu.pack == null) {
			return;
		}
		
		number.Text = level.ToString();

		if(!isLocked) {
			starsShow.ShowStars(stars, new Color(231f / 256f, 51f / 256f, 103f / 256f), new Color(153f / 255f, 153f / 255f, 153f / 255f), false);
		}else {
			starsShow.stars = 0;
			starsShow.HideStars();
		}


		lockSprite.gameObject.renderer.enabled = isLocked;
		// Besides disabling the renderer, unlocked buttons move the lock 20000 units away.
		lockSprite.SetOffset(new Vector3(0, isLocked ? 0 : 20000, 0));
	}

	public void Clicked() {

		if(isLocked) {
			return;
		}

		if(onClick != null) {
			onClick(level);
		}
	}
}
