/*
 * Startup coroutine. It maps the splash UI, sizes the cameras and waits for localization. It then
 * loads the menu scene additively while raising progress, touches several singletons in turn, and
 * opens either a start level or the main menu. Finally it reports the session and runs
 * first-install setup, sets complete and disables itself. Update eases the slider toward progress.
 */
using UnityEngine;
using System.Collections;

public class Loader : MonoBehaviour 
{
	/// <summary>
	/// Static, and set true only at the end of Start.
	/// </summary>
	public static bool complete = false; 
	public GameObject graphics;
	public string menuScene;
	public bool startWithLevel;
	public int level;
	public string leveJson;
	public int hintsAtStartInEditor;
	public GameObject splashScreen;
	private float progress;
	
	private ObjectMapper mapper;
	private UISlider slider;
	
	
	IEnumerator Start()
	{
		Application.targetFrameRate = 60;
		
		mapper = new ObjectMapper();
		mapper.MapAll(splashScreen);
		
		slider = mapper.sliders["Slider"];
		
		SetupSize();
		
		yield return new WaitForSeconds(0.2f);
		while(!LocalizationManager.GetInstance().ready)
		{
			yield return true;
		}

		mapper.popupPanel.BringIn();
		
		yield return new WaitForSeconds(0.3f);
		
		progress = 0;
		AsyncOperation async = Application.LoadLevelAdditiveAsync(menuScene);
		while (!async.isDone) 
		{
			// Scene loading fills 0 to 0.6 of the bar; the later steps set 0.7, 0.8 and 1.
			progress = async.progress * 0.6f;
			yield return true;
			
		}
		
		// Runs again so that cameras from the newly loaded scene also get the size.
		UpdateCameras();
		
		yield return new WaitForSeconds(0.2f);
		
		yield return true;
		InAppPurchasesManagerAndroid.GetInstance();
		
		progress = 0.7f;
		yield return true;
		LevelSelectMenu.GetInstance();
		
		progress = 0.8f;
		yield return true;
		PackSelectMenu.GetInstance();
		
		progress = 1f;
		yield return new WaitForSeconds(2);
		
		if (startWithLevel)
		{
			if (string.IsNullOrEmpty(leveJson))
			{
				// Opens level 1 of the pack at index level.
				InGameScreen.GetInstance().Show(PackManager.GetInstance().levelPacks[level], 1);
			}
			else
			{
				mapper.popupPanel.Dismiss();
				InGameScreen.GetInstance().Show(leveJson);
			}
		}
		else
		{
			mapper.popupPanel.Dismiss();
			MainMenu.GetInstance().Show();
		}
		
		MetricsManager.GetInstance().NotifySessionStart();
		
		StartCoroutine(new FirstInstall().SetInitialState());
		complete = true;
		
		// Disabling also stops Update, so the slider stops easing.
		this.enabled = false;
	}
	
	private float orthographicSize;
	/// <summary>
	/// Width plus bleed always equals height (200/3), so the size is max(66.7 / aspect, 100).
	/// Aspect 0.5 gives 133.3, and 16/9 gives 100.
	/// </summary>
	private void SetupSize()
	{
		orthographicSize = 100;
		float height = orthographicSize * 2 / 3;
		float width = orthographicSize * Camera.main.aspect;
		float bleed = height - width;
		orthographicSize = Mathf.Max((width+bleed) / Camera.main.aspect, 100);
		
		if(ServerData.debugLog)
		{
			Debug.Log("Camera aspect : " + Camera.main.aspect);
		}
		UpdateCameras();
	}
	
	private void UpdateCameras()
	{
		
		Camera cam;
		Object[] cameras = GameObject.FindObjectsOfType(typeof(Camera));
		for (int i=0;i<cameras.Length;i++)
		{
			cam = (Camera)cameras[i];
			cam.orthographicSize = orthographicSize;
		}
	}
	
	void Update()
	{
		if (!slider)
		{
			return;
		}
		// Lerping by deltaTime closes only part of the gap each frame, so the bar approaches
		// progress gradually instead of jumping.
		slider.Value = Mathf.Lerp(slider.Value, progress, Time.deltaTime);
	}
	
}
