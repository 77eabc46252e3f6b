// Stand-in for Unity's player services: Application, Resources, PlayerPrefs, WWW, Input, Screen, SystemInfo, Debug, GUILayout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Application
	{
		internal static readonly List<(AsyncOperation op, string name, bool additive, int frame)> loads = new List<(AsyncOperation, string, bool, int)>();
		/// <summary>
		/// Fixed values here, whereas Unity reports the real platform and whether the code runs in
		/// the editor.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath { get { Directory.CreateDirectory(Host.PersistentDataPath); return Host.PersistentDataPath; } }
		public static string dataPath => Path.GetDirectoryName(Path.GetFullPath(Host.ResourcesRoot).TrimEnd('/', '\\'));
		public static string loadedLevelName { get; internal set; } = "";
		public static NetworkReachability internetReachability => Host.NetworkReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		public static SystemLanguage systemLanguage => Host.Language ?? Languages.FromEnvironment();
		public static void OpenURL(string url) => Host.OpenUrl(url);
		public static void Quit() => Host.QuitRequested = true;
		public static void CaptureScreenshot(string filename) =>
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		public static void LoadLevel(string name) => Load(name, false);
		public static void LoadLevelAdditive(string name) => Load(name, true);
		public static AsyncOperation LoadLevelAsync(string name) => Load(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => Load(name, true);
		static AsyncOperation Load(string name, bool additive) { var op = new AsyncOperation(); loads.Add((op, name, additive, Engine.inFrame ? Engine.frame + 1 : Engine.frame)); return op; }

		internal static void Tick()
		{
			foreach (var l in loads.Where(l => l.frame <= Engine.frame).ToList())
			{
				loads.Remove(l);
				if (!l.additive) Engine.UnloadScene();
				if (Host.scenes.TryGetValue(l.name, out var build)) Engine.Build(build);
				else Debug.LogError("Level '" + l.name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				loadedLevelName = l.name;
				l.op.prog = 1;
				l.op.done = true;
			}
		}
	}

	static class Languages
	{
		static readonly Dictionary<string, SystemLanguage> codes = new Dictionary<string, SystemLanguage> {
			["af"] = SystemLanguage.Afrikaans, ["ar"] = SystemLanguage.Arabic, ["eu"] = SystemLanguage.Basque, ["be"] = SystemLanguage.Belarusian,
			["bg"] = SystemLanguage.Bulgarian, ["ca"] = SystemLanguage.Catalan, ["cs"] = SystemLanguage.Czech, ["da"] = SystemLanguage.Danish,
			["nl"] = SystemLanguage.Dutch, ["en"] = SystemLanguage.English, ["et"] = SystemLanguage.Estonian, ["fo"] = SystemLanguage.Faroese,
			["fi"] = SystemLanguage.Finnish, ["fr"] = SystemLanguage.French, ["de"] = SystemLanguage.German, ["el"] = SystemLanguage.Greek,
			["he"] = SystemLanguage.Hebrew, ["iw"] = SystemLanguage.Hebrew, ["hu"] = SystemLanguage.Hungarian, ["is"] = SystemLanguage.Icelandic,
			["id"] = SystemLanguage.Indonesian, ["in"] = SystemLanguage.Indonesian, ["it"] = SystemLanguage.Italian, ["ja"] = SystemLanguage.Japanese,
			["ko"] = SystemLanguage.Korean, ["lv"] = SystemLanguage.Latvian, ["lt"] = SystemLanguage.Lithuanian, ["no"] = SystemLanguage.Norwegian,
			["nb"] = SystemLanguage.Norwegian, ["nn"] = SystemLanguage.Norwegian, ["pl"] = SystemLanguage.Polish, ["pt"] = SystemLanguage.Portuguese,
			["ro"] = SystemLanguage.Romanian, ["ru"] = SystemLanguage.Russian, ["sh"] = SystemLanguage.SerboCroatian, ["sr"] = SystemLanguage.SerboCroatian,
			["hr"] = SystemLanguage.SerboCroatian, ["bs"] = SystemLanguage.SerboCroatian, ["sk"] = SystemLanguage.Slovak, ["sl"] = SystemLanguage.Slovenian,
			["es"] = SystemLanguage.Spanish, ["sv"] = SystemLanguage.Swedish, ["th"] = SystemLanguage.Thai, ["tr"] = SystemLanguage.Turkish,
			["uk"] = SystemLanguage.Ukrainian, ["vi"] = SystemLanguage.Vietnamese,
		};

		internal static SystemLanguage FromEnvironment()
		{
			var v = new[] { "LC_ALL", "LC_MESSAGES", "LANG" }.Select(Environment.GetEnvironmentVariable).FirstOrDefault(s => !string.IsNullOrEmpty(s))
				?? CultureInfo.CurrentUICulture.Name;
			var parts = v.Split('.', '@')[0].Replace('-', '_').Split('_');
			var code = parts[0].ToLowerInvariant();
			if (code == "" || code == "c" || code == "posix") return SystemLanguage.English;
			if (code == "zh")
			{
				var region = string.Join("_", parts.Skip(1)).ToUpperInvariant();
				return region.Contains("HANT") || region.Contains("TW") || region.Contains("HK") || region.Contains("MO") ? SystemLanguage.ChineseTraditional
					: region.Contains("HANS") || region.Contains("CN") || region.Contains("SG") ? SystemLanguage.ChineseSimplified : SystemLanguage.Chinese;
			}
			return codes.TryGetValue(code, out var l) ? l : SystemLanguage.Unknown;
		}
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			string name = Path.GetFileName(path);
			// Any path under Audio/ gives a fresh empty clip even when no such asset exists; Unity
			// returns null for a missing asset.
			if (path.StartsWith("Audio/")) return new AudioClip { _name = name };
			if (cache.TryGetValue(path, out var p) && p) return p;
			if (Host.prefabs.TryGetValue(path, out var build))
			{
				p = Engine.BuildPrefab(build);
				if (p != null) { p.name = name; cache[path] = p; }
				return p;
			}
			foreach (var ext in new[] { ".txt", ".json", ".bytes", "" })
			{
				var f = Path.Combine(Host.ResourcesRoot, path + ext);
				if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f)) { _name = name };
			}
			return null;
		}
		public static Object Load(string path, Type type) { var o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public byte[] bytes => data;
		public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
		public override string ToString() => text;
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> d;
		static string File_ => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string[]> D
		{
			get
			{
				if (d != null) return d;
				try { d = File.Exists(File_) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(File_)) : null; }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable: " + e.Message); }
				return d ??= new Dictionary<string, string[]>();
			}
		}
		internal static void Drop() => d = null;
		static string Get(string key, string type) => D.TryGetValue(key, out var v) && v[0] == type ? v[1] : null;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static void SetInt(string key, int value) => D[key] = new[] { "int", value.ToString(Inv) };
		public static int GetInt(string key, int defaultValue = 0) => Get(key, "int") is string s ? int.Parse(s, Inv) : defaultValue;
		public static void SetFloat(string key, float value) => D[key] = new[] { "float", value.ToString("R", Inv) };
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, "float") is string s ? float.Parse(s, Inv) : defaultValue;
		public static void SetString(string key, string value) => D[key] = new[] { "string", value ?? "" };
		public static string GetString(string key, string defaultValue = "") => Get(key, "string") ?? defaultValue;
		public static bool HasKey(string key) => D.ContainsKey(key);
		public static void DeleteKey(string key) => D.Remove(key);
		public static void DeleteAll() => D.Clear();
		public static void Save() => File.WriteAllText(File_, JsonSerializer.Serialize(D));
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WWW> busy = new List<WWW>();
		readonly Task task;
		byte[] data;
		string err;
		public readonly string url;

		public WWW(string url)
		{
			this.url = url;
			task = Fetch();
			lock (busy) busy.Add(this);
		}
		async Task Fetch()
		{
			try
			{
				if (!Host.NetworkReachable) throw new HttpRequestException("Could not resolve host: no network");
				using var r = await http.GetAsync(url).ConfigureAwait(false);
				data = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { err = e.Message; data ??= new byte[0]; }
		}
		public bool isDone => task.IsCompleted;
		/// <summary>
		/// Only 0 or 1, never the fractional progress Unity reports while a download runs.
		/// </summary>
		public float progress => isDone ? 1 : 0;
		public string error => isDone ? err : null;
		public byte[] bytes => isDone ? data : null;
		public string text => isDone && data != null ? new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd() : "";
		public Texture2D texture { get { var t = new Texture2D(8, 8); if (isDone && data != null) t.LoadImage(data); return t; } }
		/// <summary>
		/// Does nothing here: the request keeps running, whereas Unity's Dispose aborts it.
		/// </summary>
		public void Dispose() { }
		public static string EscapeURL(string s) => Uri.EscapeDataString(s);
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

		internal static void Pace()
		{
			Task[] open;
			lock (busy) { busy.RemoveAll(w => w.isDone); open = busy.Select(w => w.task).ToArray(); }
			if (open.Length > 0) Task.WaitAny(open, 16);
		}
	}

	public class WWWForm
	{
		readonly List<(string name, string value, byte[] bytes, string file)> parts = new List<(string, string, byte[], string)>();
		public void AddField(string fieldName, string value) => parts.Add((fieldName, value, null, null));
		/// <summary>
		/// The file name is stored but never sent, and the MIME type is ignored.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) => parts.Add((fieldName, null, contents, fileName));
		/// <summary>
		/// Binary parts are sent as base64 text inside a URL-encoded body; Unity switches to a
		/// multipart/form-data body when binary data is added.
		/// </summary>
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", parts.Select(p => Uri.EscapeDataString(p.name) + "=" + Uri.EscapeDataString(p.value ?? Convert.ToBase64String(p.bytes)))));
	}

	public static class Input
	{
		internal static readonly Dictionary<KeyCode, int> down = new Dictionary<KeyCode, int>();
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static bool mouse;
		internal static int mDown = -1, mUp = -1;
		internal static void Reset() { down.Clear(); held.Clear(); mouse = false; mDown = mUp = -1; mousePosition = Vector3.zero; }
		public static bool GetKeyDown(KeyCode key) => down.TryGetValue(key, out var f) && f == Engine.frame;
		public static bool GetKey(KeyCode key) => held.Contains(key) || GetKeyDown(key);
		/// <summary>
		/// Only button 0 is tracked; every other button always reads as up.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && mouse;
		public static bool GetMouseButtonDown(int button) => button == 0 && mDown == Engine.frame;
		public static bool GetMouseButtonUp(int button) => button == 0 && mUp == Engine.frame;
		public static Vector3 mousePosition { get; internal set; }
		public static bool multiTouchEnabled { get; set; } = true;
		/// <summary>
		/// Always zero, so touch input never arrives through this stub.
		/// </summary>
		public static int touchCount => 0;
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 480;
		public static int height { get; internal set; } = 800;
		public static float dpi { get; internal set; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier =>
			string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName)).Select(b => b.ToString("x2")));
		public static string deviceName => Environment.MachineName;
		/// <summary>
		/// A fixed string rather than the device's real model.
		/// </summary>
		public static string deviceModel => "Headless Player";
		public static string operatingSystem => RuntimeInformation.OSDescription;
	}

	public static class Debug
	{
		/// <summary>
		/// Always false, even where Unity would report a development build.
		/// </summary>
		public static bool isDebugBuild => false;
		static void Write(int level, string prefix, object message) { if (Host.LogLevel <= level) Console.Error.WriteLine(prefix + message); }
		public static void Log(object message) => Write(0, "", message);
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(1, "Warning: ", message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) { Host.Errors.Add("" + message); Write(2, "Error: ", message); }
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) { Host.Errors.Add(exception.ToString()); Write(2, "Exception: ", exception); }
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		internal static readonly HashSet<string> pressed = new HashSet<string>();
		internal static readonly List<string> drawn = new List<string>();
		static List<string> pass = new List<string>();
		internal static void Begin() => pass = new List<string>();
		internal static void End() { pressed.Clear(); drawn.Clear(); drawn.AddRange(pass); }
		public static bool Button(string text, params GUILayoutOption[] options) { pass.Add(text); return pressed.Contains(text); }
		/// <summary>
		/// The requested size is discarded; the returned option carries no value.
		/// </summary>
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
	}
}
