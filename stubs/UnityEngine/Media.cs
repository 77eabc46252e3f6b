// Stand-in for Unity's rendering, sound and animation components: Camera, Renderer, Material, Texture2D, TextMesh, Audio*, Animation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Camera conversions here are orthographic only and ignore rotation, and textures hold no
	/// pixels. Sound and animation only track timings against Time.time, so nothing is drawn or
	/// heard.
	/// </summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// With no enabled camera tagged MainCamera, this still returns another enabled camera,
		/// where Unity returns null.
		/// </summary>
		public static Camera main => Engine.Live(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.tag == "MainCamera" ? 0 : 1).FirstOrDefault();
		/// <summary>
		/// Unity's new cameras are perspective; here the flag defaults to true and is never read,
		/// so both conversions always map orthographically.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 5;
		float? asp;
		public float aspect { get => asp ?? (float)Screen.width / Screen.height; set => asp = value; }
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		float HalfW => orthographicSize * aspect;
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / HalfW * Screen.width / 2f + Screen.width / 2f, (p.y - c.y) / orthographicSize * Screen.height / 2f + Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			var c = transform.position;
			return new Vector3((s.x - Screen.width / 2f) / (Screen.width / 2f) * HalfW + c.x, (s.y - Screen.height / 2f) / (Screen.height / 2f) * orthographicSize + c.y, s.z + c.z);
		}
	}

	public class Renderer : Component
	{
		Material mat;
		bool own;
		public bool enabled { get; set; } = true;
		public Vector3 size = Vector3.one;
		public Material sharedMaterial { get => mat; set { mat = value; own = false; } }
		public Material material
		{
			// The copy keeps the source's name, while Unity's copy gets an " (Instance)" suffix.
			get { if (!own) { mat = mat == null ? new Material() : new Material(mat); own = true; } return mat; }
			set { mat = value; own = true; }
		}
		public bool isVisible => enabled && go.activeInHierarchy;
		public Bounds bounds
		{
			get
			{
				var tm = GetComponent<TextMesh>();
				var s = Vector3.Scale(tm != null ? tm.Size() : size, transform.lossyScale);
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
		internal override void OnCloned() => own = false;
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureScale = Vector2.one, mainTextureOffset;
		public Material() { }
		public Material(Material source) { _name = source.name; color = source.color; mainTexture = source.mainTexture; mainTextureScale = source.mainTextureScale; mainTextureOffset = source.mainTextureOffset; }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public float characterSize = 1;
		public int fontSize;
		public float lineSpacing = 1;
		internal Vector3 Size()
		{
			var lines = (text ?? "").Replace("\\n", "\n").Split('\n');
			return new Vector3(lines.Max(l => l.Length) * characterSize, lines.Length * characterSize * lineSpacing, 0);
		}
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public void SetPixels(Color[] colors) { }
		public Color[] GetPixels() => GetPixels(0);
		public Color[] GetPixels(int miplevel) => new Color[Math.Max(1, width >> miplevel) * Math.Max(1, height >> miplevel)];
		public bool LoadImage(byte[] data)
		{
			// Accepts only PNG data and reads just its width and height; Unity also decodes JPG
			// and the pixels themselves.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = BE(data, 16); height = BE(data, 20);
			return true;
		}
		static int BE(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

		static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
		{
			uint c = (uint)n;
			for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			return c;
		}).ToArray();

		/// <summary>
		/// Always yields a white image of the texture's size (at least 1×1), whatever pixels were
		/// set.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			int w = Math.Max(1, width), h = Math.Max(1, height);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			void Int(uint v) => png.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
			void Chunk(string type, byte[] body)
			{
				var b = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
				Int((uint)body.Length);
				png.Write(b);
				uint c = 0xFFFFFFFF;
				foreach (var x in b) c = crcTable[(c ^ x) & 0xFF] ^ (c >> 8);
				Int(c ^ 0xFFFFFFFF);
			}
			var head = new MemoryStream();
			foreach (var v in new[] { w, h }) head.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
			head.Write(new byte[] { 8, 2, 0, 0, 0 });
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				var row = Enumerable.Repeat((byte)255, 1 + 3 * w).ToArray();
				row[0] = 0;
				for (int y = 0; y < h; y++) z.Write(row);
			}
			Chunk("IHDR", head.ToArray());
			Chunk("IDAT", pixels.ToArray());
			Chunk("IEND", new byte[0]);
			return png.ToArray();
		}
	}

	public class AudioClip : Object
	{
		public float length => 0.5f;
	}

	public class AudioSource : Behaviour
	{
		float until = -1;
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, mute, playOnAwake = true;
		public bool isPlaying => clip != null && (loop && until >= 0 || Time.time < until);
		public void Play() { if (clip != null) until = Time.time + clip.length; }
		public void Stop() => until = -1;
		/// <summary>
		/// Pause clears playback like Stop, whereas Unity's Pause keeps the position for UnPause.
		/// </summary>
		public void Pause() => until = -1;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) { if (clip != null) Console.WriteLine("[sound] " + clip.name + (AudioListener.pause || AudioListener.volume == 0 ? " (muted)" : "")); }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
		public static bool pause { get; set; }
	}

	public class AnimationClip : Object
	{
		public float length = 0.5f;
	}

	public class AnimationState
	{
		internal float start = float.NegativeInfinity;
		public string name;
		public AnimationClip clip;
		public float speed = 1;
		public bool enabled;
		public float length => clip?.length ?? 0;
		internal bool Playing => enabled && Time.time < start + length / Math.Max(speed, 1e-6f);
		internal AnimationState Copy() => (AnimationState)MemberwiseClone();
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip });
			if (this.clip == null) this.clip = clip;
		}
		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public int GetClipCount() => states.Count;
		public bool Play() => clip != null && Play(states.FirstOrDefault(s => s.clip == clip)?.name ?? "");
		public bool Play(string animation)
		{
			var s = this[animation];
			if (s == null) return false;
			s.enabled = true;
			s.start = Time.time;
			return true;
		}
		public bool isPlaying => states.Any(s => s.Playing);
		public bool IsPlaying(string name) => this[name]?.Playing == true;
		public void Stop() { foreach (var s in states) s.enabled = false; }
		public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();
		internal override void OnCloned() => states = states.Select(s => s.Copy()).ToList();
	}
}
