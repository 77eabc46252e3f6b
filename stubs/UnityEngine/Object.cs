// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal string _name;
		internal bool destroyed;
		public virtual string name { get => _name; set => _name = value; }
		internal virtual bool IsDead => destroyed;
		static bool Dead(Object o) => o is null || o.IsDead;
		public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && IsDead;
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		/// <summary>
		/// Gives the runtime identity hash code, which two live objects may share, unlike Unity's
		/// instance IDs, which are unique per object.
		/// </summary>
		public int GetInstanceID() => GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";
		internal static Object Raw(Object o) => (Object)o.MemberwiseClone();

		public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
		public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.Kill(obj);
		/// <summary>
		/// Marks the root of the hierarchy to be kept, even when given a child; Unity only honours
		/// this call for root GameObjects or components on root GameObjects and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { var g = obj as GameObject ?? (obj as Component)?.gameObject; if (g) g.transform.root.gameObject.keep = true; }
		public static Object Instantiate(Object original) => Engine.Instantiate(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null);
		public static Object[] FindObjectsOfType(Type type) => Engine.Live(type).ToArray();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live(typeof(T)).Cast<T>().ToArray();
		public static Object FindObjectOfType(Type type) => Engine.Live(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool self = true, keep, prefab;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			_name = name;
			var t = new Transform { go = this };
			comps.Add(t);
			Engine.Register(this);
			foreach (var c in components) AddComponent(c);
		}

		public GameObject gameObject => this;
		public Transform transform => (Transform)comps[0];
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.p == null || transform.p.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }
		public void SetActive(bool value) { if (value != self) Engine.SetActive(this, value); }
		public void SetActiveRecursively(bool value) { foreach (var t in GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(value); }

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			void Walk(GameObject g) { if (!includeInactive && !g.activeInHierarchy) return; r.AddRange(g.comps.OfType<T>()); foreach (var k in g.transform.kids.ToList()) Walk(k.gameObject); }
			Walk(this);
			return r.ToArray();
		}
		public T AddComponent<T>() where T : Component => (T)Engine.Add(this, typeof(T));
		public Component AddComponent(Type type) => Engine.Add(this, type);
		public Renderer renderer => GetComponent<Renderer>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Animation animation => GetComponent<Animation>();
		public Camera camera => GetComponent<Camera>();

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			var parts = name.Trim('/').Split(new[] { '/' }, 2);
			foreach (var g in Engine.all.ToList())
			{
				if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy || rooted && g.transform.p != null) continue;
				if (parts.Length == 1) return g;
				var t = g.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public Component() { go = Engine.constructing; }
		internal override bool IsDead => destroyed || go is not null && go.destroyed;
		internal virtual void OnCloned() { }
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }
		/// <summary>
		/// Accepts any string; Unity throws when the tag is not defined in the project's tag list.
		/// </summary>
		public string tag { get => go.tag; set => go.tag = value; }
		public Renderer renderer => go.renderer;
		public AudioSource audio => go.audio;
		public Animation animation => go.animation;
		public Camera camera => go.camera;
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform p;
		internal List<Transform> kids = new List<Transform>();
		Vector3 lp = Vector3.zero, ls = Vector3.one;
		public Vector3 localPosition { get => lp; set => lp = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		/// <summary>
		/// World rotation here is just localRotation, with the parent's rotation ignored; Unity
		/// composes rotations down the hierarchy.
		/// </summary>
		public Quaternion rotation { get => localRotation; set => localRotation = value; }
		public Transform parent { get => p; set => SetParent(value, true); }
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 wp = position, ws = lossyScale;
			p?.kids.Remove(this);
			p = parent;
			parent?.kids.Add(this);
			if (!worldPositionStays) return;
			position = wp;
			var s = parent == null ? Vector3.one : parent.lossyScale;
			ls = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z));
		}
		static float Div(float a, float b) => b == 0 ? a : a / b;
		public Vector3 position { get => p == null ? lp : p.TransformPoint(lp); set => lp = p == null ? value : p.InverseTransformPoint(value); }
		public Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
		/// <summary>
		/// Only offset and lossy scale are applied, never rotation, so world positions differ from
		/// Unity's once a parent is rotated.
		/// </summary>
		public Vector3 TransformPoint(Vector3 v) => position + Vector3.Scale(lossyScale, v);
		public Vector3 InverseTransformPoint(Vector3 v) { var s = lossyScale; var d = v - position; return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z)); }
		public Transform root => p == null ? this : p.root;
		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (var part in name.Split('/'))
				if ((t = t.kids.FirstOrDefault(k => k.name == part)) == null) return null;
			return t;
		}
		public Transform FindChild(string name) => Find(name);
		public bool IsChildOf(Transform parent) => this == parent || p != null && p.IsChildOf(parent);
		public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
	}

	public class Behaviour : Component
	{
		internal bool on = true, awoken, started, enabledCalled;
		public bool enabled { get => on; set { on = value; Engine.Enabled(this); } }
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
		public static void print(object message) => Debug.Log(message);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type type) { m_Type0 = type; }
		public RequireComponent(Type type, Type type2) : this(type) { m_Type1 = type2; }
		public RequireComponent(Type type, Type type2, Type type3) : this(type, type2) { m_Type2 = type3; }
	}
	[AttributeUsage(AttributeTargets.All)] public sealed class NotConverted : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class NotRenamed : Attribute { }
}
