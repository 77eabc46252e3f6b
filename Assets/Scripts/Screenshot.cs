/*
 * Saves a PNG screenshot named after the name field whenever S is pressed.
 */
using UnityEngine;

public class Screenshot : MonoBehaviour {

	public string name = "screenshot"; 

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.S)) 
		{
			Debug.Log("Screenshot");
			Application.CaptureScreenshot(name + ".png");
		}
	}


}
