// Stand-in for Unity's player loop: object registry, messages, instantiation, destruction, coroutines and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Runs Unity-style objects headless at a fixed 60 frames per second. Time.time is the frame
	/// count divided by 60 and deltaTime is always 1/60, where Unity measures real time per frame.
	/// WaitForSeconds and delayed Destroy are likewise rounded up to whole frames rather than
	/// timed.
	/// </summary>
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator it;
		internal bool done, eof;
		internal int frame, last = -1;
		internal Func<bool> until;
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float prog;
		public bool isDone => done;
		public float progress => prog;
		public bool allowSceneActivation = true;
	}

	public static class Time
	{
		public static float time => Engine.frame / 60f;
		public static float deltaTime => 1f / 60f;
		public static float realtimeSinceStartup => (float)Engine.clock.Elapsed.TotalSeconds;
		public static int frameCount => Engine.frame;
	}

	static class Engine
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<(Object o, int frame)> doomed = new List<(Object, int)>();
		static readonly List<Behaviour> pending = new List<Behaviour>();
		internal static GameObject constructing;
		internal static int frame, defer, building, phase;
		internal static bool inFrame;
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		static readonly Dictionary<(Type, string), MethodInfo> msgs = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, bool), FieldInfo[]> fields = new Dictionary<(Type, bool), FieldInfo[]>();
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Register(GameObject g) { g.prefab = building > 0; if (!g.prefab) all.Add(g); }

		static MethodInfo Msg(Type t, string name)
		{
			if (msgs.TryGetValue((t, name), out var m)) return m;
			int n = name == "OnApplicationPause" ? 1 : 0;
			for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
				m = k.GetMethods(Inst).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == n);
			return msgs[(t, name)] = m;
		}

		internal static object Send(Behaviour b, string name, params object[] args)
		{
			var m = b is MonoBehaviour ? Msg(b.GetType(), name) : null;
			if (m == null) return null;
			try { return m.Invoke(b, args.Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		static FieldInfo[] Fields(Type t, bool serialized)
		{
			if (fields.TryGetValue((t, serialized), out var r)) return r;
			var l = new List<FieldInfo>();
			for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Transform); k = k.BaseType)
				foreach (var f in k.GetFields(Inst))
					if (!serialized || k.Namespace != "UnityEngine" && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
						l.Add(f);
			return fields[(t, serialized)] = l.ToArray();
		}

		internal static Component Add(GameObject g, Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (rt != null && !rt.IsAbstract && g.GetComponent(rt) == null) Add(g, rt);
			var prev = constructing;
			constructing = g;
			Component c;
			try { c = (Component)Activator.CreateInstance(t, true); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			finally { constructing = prev; }
			c.go = g;
			g.comps.Add(c);
			foreach (var f in Fields(t, true))
			{
				if (f.GetValue(c) != null) continue;
				var ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(c, "");
				else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
			}
			if (c is Behaviour b && !g.prefab)
			{
				behaviours.Add(b);
				if (defer > 0) pending.Add(b); else Awaken(b);
			}
			return c;
		}

		internal static void Awaken(Behaviour b)
		{
			if (b.awoken || b.IsDead || b.go.prefab || !b.go.activeInHierarchy) return;
			b.awoken = true;
			Send(b, "Awake");
			Enabled(b);
		}

		internal static void Enabled(Behaviour b)
		{
			bool want = b.on && b.awoken && !b.IsDead && b.go.activeInHierarchy;
			if (want == b.enabledCalled) return;
			b.enabledCalled = want;
			Send(b, want ? "OnEnable" : "OnDisable");
		}

		internal static void SetActive(GameObject g, bool value)
		{
			var list = g.GetComponentsInChildren<Behaviour>(true);
			g.self = value;
			foreach (var b in list)
				if (!b.awoken) { if (defer == 0) Awaken(b); }
				else Enabled(b);
			if (!value) foreach (var c in routines) if (list.Contains(c.owner)) c.done = true;
		}

		internal static void Build(Action build)
		{
			defer++;
			try { build(); }
			finally { defer--; }
			if (defer > 0) return;
			var l = pending.ToList();
			pending.Clear();
			foreach (var b in l) Awaken(b);
		}

		internal static GameObject BuildPrefab(Func<GameObject> build)
		{
			building++;
			try { return build(); }
			finally { building--; }
		}

		internal static void Destroy(Object o, float t)
		{
			if (!(o is null)) doomed.Add((o, frame + (t <= 0 ? 0 : (int)Math.Ceiling(t * 60 - 1e-3))));
		}

		internal static void Kill(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (var k in g.transform.kids.ToList()) Kill(k.go);
				foreach (var c in g.comps.OfType<Behaviour>().ToList()) Kill(c);
				g.destroyed = true;
				g.transform.p?.kids.Remove(g.transform);
				foreach (var c in g.comps) c.destroyed = true;
			}
			else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is Component c)
			{
				if (c is Behaviour b)
				{
					if (b.enabledCalled) { b.enabledCalled = false; Send(b, "OnDisable"); }
					if (b.awoken) Send(b, "OnDestroy");
				}
				foreach (var r in routines) if (r.owner == (object)c) r.done = true;
				c.destroyed = true;
				c.go?.comps.Remove(c);
			}
			else o.destroyed = true;
		}

		internal static Object Instantiate(Object o, Vector3? pos, Quaternion? rot)
		{
			if (o is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var root = o as GameObject ?? (o as Component)?.go;
			if (root == null) { var x = Object.Raw(o); x.destroyed = false; x._name = o.name + "(Clone)"; return x; }
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var gos = new List<GameObject>();
			GameObject Clone(GameObject s, Transform parent)
			{
				var d = (GameObject)Object.Raw(s);
				d.comps = new List<Component>();
				d.keep = d.destroyed = false;
				map[s] = d;
				gos.Add(d);
				Register(d);
				foreach (var c in s.comps)
				{
					var k = (Component)Object.Raw(c);
					k.go = d;
					k.destroyed = false;
					if (k is Behaviour b) b.awoken = b.started = b.enabledCalled = false;
					map[c] = k;
					d.comps.Add(k);
				}
				var t = d.transform;
				t.kids = new List<Transform>();
				t.p = parent;
				parent?.kids.Add(t);
				foreach (var kid in s.transform.kids) Clone(kid.go, t);
				return d;
			}
			var r = Clone(root, null);
			foreach (var g in gos)
				foreach (var c in g.comps)
				{
					if (!(c is Transform)) foreach (var f in Fields(c.GetType(), false)) f.SetValue(c, Remap(f.GetValue(c), map));
					c.OnCloned();
				}
			r.name = root.name + "(Clone)";
			if (pos.HasValue) r.transform.localPosition = pos.Value;
			if (rot.HasValue) r.transform.localRotation = rot.Value;
			var bs = gos.Where(g => !g.prefab).SelectMany(g => g.comps.OfType<Behaviour>()).ToList();
			behaviours.AddRange(bs);
			if (defer > 0) pending.AddRange(bs);
			else foreach (var b in bs) Awaken(b);
			return map[o];
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object u: return map.TryGetValue(u, out var r) ? r : u;
				case Array a:
					var b = (Array)a.Clone();
					for (int i = 0; i < b.Length && !a.GetType().GetElementType().IsValueType; i++)
						if (b.GetValue(i) is Object e && map.TryGetValue(e, out var re)) b.SetValue(re, i);
					return b;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var n = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) n.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
					return n;
			}
			return v;
		}

		internal static IEnumerable<Object> Live(Type t)
		{
			foreach (var g in all.ToList())
			{
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (t.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.comps.ToList()) if (t.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator it)
		{
			if (it == null) return null;
			var c = new Coroutine { owner = owner, it = it };
			routines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator it)
		{
			foreach (var c in routines) if (c.owner == (object)owner && (it == null || c.it == it)) c.done = true;
		}

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.it.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || c.done) { c.done = true; return; }
			int now = inFrame ? frame : frame - 1;
			c.frame = now + 1;
			c.eof = false;
			c.until = null;
			switch (c.it.Current)
			{
				case WaitForSeconds w: c.frame = now + Math.Max(1, (int)Math.Ceiling(w.s * 60 - 1e-3)); break;
				case WaitForEndOfFrame _: c.eof = true; c.frame = inFrame && phase == 2 ? frame + 1 : frame; break;
				case Coroutine k: c.until = () => k.done; break;
				case IEnumerator e: var k2 = StartCoroutine(c.owner, e); c.until = () => k2.done; break;
				case AsyncOperation op: c.until = () => op.isDone; break;
				case WWW w: c.until = () => w.isDone; break;
			}
		}

		static void RunRoutines(bool eof)
		{
			for (bool again = true; again;)
			{
				again = false;
				foreach (var c in routines.ToList())
				{
					if (c.done || c.last == (eof ? ~frame : frame)) continue;
					if (!(c.owner is null) && c.owner.IsDead) { c.done = true; continue; }
					if (c.eof != eof || c.frame > frame || c.until != null && !c.until()) continue;
					if (c.owner?.go != null && !c.owner.go.activeInHierarchy) continue;
					c.last = eof ? ~frame : frame;
					Step(c);
					again |= c.done;
				}
			}
			routines.RemoveAll(c => c.done);
		}

		static void Each(string msg)
		{
			foreach (var b in behaviours.ToList())
				if (b.started && b.on && !b.IsDead && b.go.activeInHierarchy) Send(b, msg);
		}

		/// <summary>
		/// OnGUI is sent once per frame here, while Unity sends it for several events each frame.
		/// FixedUpdate is never sent at all.
		/// </summary>
		internal static void Frame()
		{
			phase = 0;
			inFrame = true;
			Application.Tick();
			WWW.Pace();
			for (int i = 0; i < 8; i++)
			{
				var todo = behaviours.Where(b => !b.started && b.on && b.awoken && !b.IsDead && b.go.activeInHierarchy).ToList();
				if (todo.Count == 0) break;
				foreach (var b in todo)
				{
					if (b.started || b.IsDead) continue;
					b.started = true;
					if (Send(b, "Start") is IEnumerator e) StartCoroutine((MonoBehaviour)b, e);
				}
			}
			Each("Update");
			RunRoutines(false);
			Each("LateUpdate");
			phase = 1;
			GUILayout.Begin();
			Each("OnGUI");
			GUILayout.End();
			phase = 2;
			RunRoutines(true);
			var due = doomed.Where(d => d.frame <= frame).ToList();
			doomed.RemoveAll(d => d.frame <= frame);
			foreach (var d in due) Kill(d.o);
			all.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.IsDead);
			frame++;
			inFrame = false;
		}

		internal static void Broadcast(string msg, params object[] args)
		{
			foreach (var b in behaviours.ToList()) if (b.awoken && !b.IsDead) Send(b, msg, args);
		}

		internal static void UnloadScene()
		{
			foreach (var g in all.ToList()) if (!g.destroyed && g.transform.p == null && !g.keep) Kill(g);
			all.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.IsDead);
		}

		internal static void Reset()
		{
			foreach (var g in all) g.destroyed = true;
			all.Clear(); behaviours.Clear(); routines.Clear(); doomed.Clear(); pending.Clear();
			constructing = null;
			frame = defer = building = phase = 0;
			inFrame = false;
		}
	}
}
