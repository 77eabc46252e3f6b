// Stand-in for the Unity player's host side: drives the engine stand-in for the Player program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// The host that runs the engine stand-in headless, at fixed frames of 1/60 s. World: Reset() (destroys every
	/// object, coroutine, registration, input, URL log, error log and the PlayerPrefs cache; reseeds Random with 1),
	/// BuildScene(build) (objects made inside wake, Awake then OnEnable, after build returns, as a loaded scene does),
	/// RegisterScene(name, build) (used by Application.LoadLevel*), RegisterPrefab(path, build) (built once on the
	/// first Resources.Load(path), outside the scene: no messages; Instantiate copies it), AllObjects (live scene
	/// objects, inactive ones too), Frame. Running: RunFrames(n), RunSeconds(s), RunUntil(condition, maxSeconds),
	/// Pause(paused) (OnApplicationPause), Shutdown() (OnApplicationQuit, then PlayerPrefs.Save). Input: PressKey(key)
	/// (GetKeyDown in the next frame), SetKey(key, held), SetMouse(position, pressed) (button 0), PressGuiButton(label)
	/// (GUILayout.Button(label) is true in the next OnGUI pass), GuiLabels (buttons drawn in the last pass). Settings:
	/// SetScreen(width, height, dpi), NetworkReachable, Language (null: from LC_ALL/LC_MESSAGES/LANG or the culture),
	/// PersistentDataPath, ResourcesRoot (default: the program folder's Resources), LogLevel (0 all, 1 warnings and
	/// errors, 2 errors, 3 none; Debug writes to stderr). Records: OpenedUrls and UrlOpened (Application.OpenURL),
	/// QuitRequested (Application.Quit), Errors (Debug.LogError texts and exceptions from scripts).
	/// </summary>
	public static class Host
	{
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static string data = Path.Combine(Path.GetTempPath(), "unity-player-data");

		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string PersistentDataPath { get => data; set { data = value; PlayerPrefs.Drop(); } }
		public static bool NetworkReachable = true;
		public static SystemLanguage? Language;
		public static int LogLevel;
		public static bool QuitRequested { get; internal set; }
		public static readonly List<string> OpenedUrls = new List<string>();
		public static event Action<string> UrlOpened;
		public static readonly List<string> Errors = new List<string>();
		public static IReadOnlyList<string> GuiLabels => GUILayout.drawn;
		public static int Frame => Engine.frame;
		public static IEnumerable<GameObject> AllObjects => Engine.all.Where(g => !g.destroyed).ToList();

		public static void Reset()
		{
			Engine.Reset();
			scenes.Clear(); prefabs.Clear(); Resources.cache.Clear(); Application.loads.Clear();
			OpenedUrls.Clear(); Errors.Clear(); UrlOpened = null;
			QuitRequested = false; NetworkReachable = true;
			Input.Reset(); GUILayout.pressed.Clear(); GUILayout.drawn.Clear();
			PlayerPrefs.Drop();
			Random.seed = 1;
			Application.loadedLevelName = "";
		}

		public static void BuildScene(Action build) => Engine.Build(build);
		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		public static void RegisterPrefab(string path, Func<GameObject> build) { prefabs[path] = build; Resources.cache.Remove(path); }

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
		public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds * 60 - 1e-3));
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			for (int i = 0; i < maxSeconds * 60; i++) { if (condition()) return true; Engine.Frame(); }
			return condition();
		}
		public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
		public static void Shutdown() { Engine.Broadcast("OnApplicationQuit"); PlayerPrefs.Save(); }

		public static void PressKey(KeyCode key) => Input.down[key] = Engine.frame;
		public static void SetKey(KeyCode key, bool held) { if (held) Input.held.Add(key); else Input.held.Remove(key); }
		public static void SetMouse(Vector2 position, bool pressed)
		{
			Input.mousePosition = position;
			if (pressed && !Input.mouse) Input.mDown = Engine.frame;
			if (!pressed && Input.mouse) Input.mUp = Engine.frame;
			Input.mouse = pressed;
		}
		public static void PressGuiButton(string label) => GUILayout.pressed.Add(label);
		public static void SetScreen(int width, int height, float dpi = 0) { Screen.width = width; Screen.height = height; Screen.dpi = dpi; }

		internal static void OpenUrl(string url) { OpenedUrls.Add(url); UrlOpened?.Invoke(url); }
	}
}
