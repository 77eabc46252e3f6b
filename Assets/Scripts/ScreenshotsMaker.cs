/*
 * Takes one level screenshot at start-up. After five seconds it hides the main menu and shows a
 * level pack in the game screen. It then waits for rendering, saves the board under a name built
 * from its hash key, and hides the screen again.
 */
using UnityEngine;
using System.Collections;
using System;

using p31.restkit;
using AOT;
using SimpleJSON;

using System.Collections.Generic;

public class ScreenshotsMaker : MonoBehaviour {
	private static readonly String URL = "http://levelstore.example/Levels/";
	public static String GetFileNameForBoard(Board board) {
		return board.HashKey ().Replace(",","I") + ".png";
	}
	
	public static String GetURLForBoard(Board board) {
		return URL + GetFileNameForBoard(board);
	}


	// Use this for initialization
	IEnumerator Start () {
	
		yield return new WaitForSeconds (5.0f);
		MainMenu.GetInstance ().Hide ();

		int boards = 0;

		foreach (LevelPack pack in PackManager.GetInstance().levelPacks) {
			// Because of the pre-increment, only the third pack is captured.
			if (++boards != 3) {
				continue;
			}

			InGameScreen.GetInstance ().Show (pack, 2);
			
			yield return new WaitForSeconds (1);
			
			yield return new WaitForEndOfFrame ();
			
			String fileName = GetFileNameForBoard(Game.anInstance.board);

			Debug.Log ("FileName : " + fileName);

			Game.anInstance.boardRenderer.TakeScreenshot (fileName);
			InGameScreen.GetInstance ().Hide ();


			yield return new WaitForSeconds (1);

		}
	}
}
