// Stands in for the Unity engine's player loop: the host steps one simulated clock frame by frame
// (Start, Update, coroutines, tweens, destructions), keeps the prefabs and the records; Time, Input, Camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		internal static List<GameObject> s_objects = new List<GameObject>();
		static List<Coroutine> s_coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, double>> s_toDestroy = new List<KeyValuePair<Object, double>>();
		static Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		static Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		internal static double s_time;
		internal static int s_frame;
		internal static int s_clickPhase;

		public static List<string> Records = new List<string>();
		public static string ResourcesRoot = "Assets/Resources";
		public static string PlayerPrefsPath = "PlayerPrefs.txt";

		public static void Record(string line) { Records.Add(line); }

		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray()) if (go.m_transform.m_parent == null) Kill(go);
			s_objects.Clear();
			s_coroutines.Clear();
			s_toDestroy.Clear();
			s_prefabs.Clear();
			Records.Clear();
			LeanTween.Clear();
			PlayerPrefs.Reload();
			s_time = 0; s_frame = 0; s_clickPhase = 0;
			Time.deltaTime = 0f;
			Input.mousePosition = Vector3.zero;
			Input.s_down = false;
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			Camera.main = cam.AddComponent<Camera>();
		}

		public static void Step(float dt = 1f / 60f)
		{
			s_frame++;
			s_time += dt;
			Time.deltaTime = dt;
			Input.s_down = s_clickPhase == 1;
			s_clickPhase = 0;

			GameObject[] objs = s_objects.ToArray();
			foreach (GameObject go in objs)
				foreach (Component c in go.m_comps.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_awoken && !mb.m_started && !mb.m_destroyed && go.activeInHierarchy)
					{
						mb.m_started = true;
						Call(mb, "Start");
					}
				}
			foreach (GameObject go in objs)
				foreach (Component c in go.m_comps.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					// Only Start and Update are called each frame; Unity's FixedUpdate and
					// LateUpdate never run in this stub.
					if (mb != null && mb.m_started && !mb.m_destroyed && go.activeInHierarchy) Call(mb, "Update");
				}
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done || co.m_frame == s_frame || co.m_until > s_time + 1e-6 || (co.m_waitFor != null && !co.m_waitFor.m_done)) continue;
				Advance(co);
			}
			s_coroutines.RemoveAll(co => co.m_done);
			LeanTween.Advance(dt);
			List<KeyValuePair<Object, double>> due = s_toDestroy.FindAll(kv => kv.Value <= s_time + 1e-6);
			s_toDestroy.RemoveAll(kv => kv.Value <= s_time + 1e-6);
			foreach (KeyValuePair<Object, double> kv in due) Kill(kv.Key);
		}

		public static void Run(float seconds)
		{
			double end = s_time + seconds - 1e-6;
			while (s_time < end) Step();
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			double end = s_time + maxSeconds - 1e-6;
			while (!done())
			{
				if (s_time >= end) return false;
				Step();
			}
			return true;
		}

		public static void Click(Vector3 screenPos)
		{
			Input.mousePosition = screenPos;
			s_clickPhase = 1;
		}

		public static void RegisterPrefab(string path, GameObject go)
		{
			MarkAsset(go);
			go.m_active = true;
			s_prefabs[path.ToLowerInvariant()] = go;
		}
		static void MarkAsset(GameObject go)
		{
			go.m_asset = true;
			s_objects.Remove(go);
			foreach (Transform t in go.m_transform.m_children) MarkAsset(t.m_go);
		}
		internal static GameObject Prefab(string path)
		{
			GameObject go;
			return s_prefabs.TryGetValue(path.ToLowerInvariant(), out go) ? go : null;
		}

		// Lifecycle calls go through reflection on the component's own (private or public) methods.
		internal static object Call(Component c, string method)
		{
			(Type, string) key = (c.GetType(), method);
			MethodInfo mi;
			if (!s_methods.TryGetValue(key, out mi))
			{
				for (Type t = c.GetType(); mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				s_methods[key] = mi;
			}
			if (mi == null) return null;
			try
			{
				object r = mi.Invoke(c, null);
				IEnumerator e = r as IEnumerator;
				if (e != null) StartCoroutine((MonoBehaviour)c, e);
				return r;
			}
			catch (TargetInvocationException ex) { Report(c.GetType().Name + "." + method, ex.InnerException); }
			return null;
		}

		static void Report(string where, Exception ex) { Console.Error.WriteLine("Exception in " + where + ": " + ex); }

		internal static void Awake(Component c)
		{
			if (c.m_awoken) return;
			c.m_awoken = true;
			if (c is MonoBehaviour) Call(c, "Awake");
		}

		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_comps.ToArray()) if (!c.m_destroyed) Awake(c);
			foreach (Transform t in go.m_transform.m_children.ToArray()) AwakeTree(t.m_go);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_routine = routine;
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			if (co.m_owner.m_destroyed || !co.m_owner.m_go.activeInHierarchy) { co.m_done = true; return; }
			co.m_waitFor = null;
			co.m_until = 0;
			co.m_frame = s_frame;
			try
			{
				if (!co.m_routine.MoveNext()) { Finish(co); return; }
			}
			catch (Exception ex) { Finish(co); Report(co.m_owner.GetType().Name + " coroutine", ex); return; }
			object cur = co.m_routine.Current;
			WaitForSeconds w = cur as WaitForSeconds;
			if (w != null) co.m_until = s_time + w.m_seconds;
			else if (cur is Coroutine) co.m_waitFor = (Coroutine)cur;
			else if (cur is IEnumerator) co.m_waitFor = StartCoroutine(co.m_owner, (IEnumerator)cur);
		}

		// A coroutine waiting for this one goes on in the same frame.
		static void Finish(Coroutine co)
		{
			co.m_done = true;
			foreach (Coroutine w in s_coroutines.ToArray()) if (w.m_waitFor == co && !w.m_done) Advance(w);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_coroutines) if (co.m_owner == (object)owner) co.m_done = true;
		}

		internal static void StopCoroutinesIn(GameObject go)
		{
			foreach (Coroutine co in s_coroutines)
				for (Transform t = co.m_owner.m_go.m_transform; t != null; t = t.m_parent)
					if (t.m_go == (object)go) co.m_done = true;
		}

		internal static void Destroy(Object obj, float t)
		{
			if ((object)obj != null) s_toDestroy.Add(new KeyValuePair<Object, double>(obj, s_time + t));
		}

		static void Kill(Object obj)
		{
			GameObject go = obj as GameObject;
			// A Transform passed here is left alone with no message, where Unity logs that it
			// cannot be destroyed; asset objects are skipped the same way.
			if (obj.m_destroyed || (go != null && go.m_asset)) return;
			if (go != null)
			{
				foreach (Transform t in go.m_transform.m_children.ToArray()) Kill(t.m_go);
				foreach (Component c in go.m_comps.ToArray()) KillComponent(c);
				go.m_destroyed = true;
				if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
				s_objects.Remove(go);
			}
			else if (obj is Component && !(obj is Transform))
			{
				KillComponent((Component)obj);
				((Component)obj).m_go.m_comps.Remove((Component)obj);
			}
			else if (!(obj is Transform)) obj.m_destroyed = true;
		}

		static void KillComponent(Component c)
		{
			if (c.m_destroyed) return;
			if (c is MonoBehaviour)
			{
				StopCoroutines((MonoBehaviour)c);
				// OnDisable, which Unity calls before OnDestroy, is not called.
				if (c.m_awoken) Call(c, "OnDestroy");
			}
			c.m_destroyed = true;
		}

		internal static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_transform;
			if (old.GetType() == type || !typeof(RectTransform).IsAssignableFrom(type)) return old;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.m_go = go;
			t.m_parent = old.m_parent;
			t.m_children = old.m_children;
			t.localPosition = old.localPosition; t.localScale = old.localScale; t.localEulerAngles = old.localEulerAngles;
			if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
			foreach (Transform c in t.m_children) c.m_parent = t;
			go.m_comps[go.m_comps.IndexOf(old)] = t;
			go.m_transform = t;
			return t;
		}

		// Instantiate: a copy of the tree; references into the original tree are remapped into the copy.
		internal static Object Clone(Object original)
		{
			Component oc = original as Component;
			GameObject root = oc != null ? oc.m_go : original as GameObject;
			// Any other object, such as a material, comes back as the same instance, where Unity's
			// Instantiate makes a copy.
			if (root == null) return original;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(root, null, map);
			copy.name = root.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component) CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map);
			AwakeTree(copy);
			return oc != null ? (Object)map[oc] : copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, src.m_transform is RectTransform ? new Type[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.m_active = src.m_active;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			Transform t = go.m_transform;
			map[src.m_transform] = t;
			t.localPosition = src.m_transform.localPosition;
			t.localScale = src.m_transform.localScale;
			t.localEulerAngles = src.m_transform.localEulerAngles;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			foreach (Component c in src.m_comps)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_go = go;
				go.m_comps.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in src.m_transform.m_children) CopyTree(ch.m_go, t, map);
			return go;
		}

		static readonly object Skip = new object();

		// Engine types copy all their state; game types copy what Unity serializes (public fields).
		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Host).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					// Non-public fields of game types are never copied, so private fields marked
					// SerializeField, which Unity's Instantiate copies, stay at their constructed
					// values.
					if (!engine && !f.IsPublic) continue;
					object v = CopyValue(f.GetValue(from), map, engine);
					if (v != Skip) f.SetValue(to, v);
				}
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool engine)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Array a = v as Array;
			if (a != null)
			{
				Array n = (Array)a.Clone();
				for (int i = 0; i < n.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, engine), i);
				return n;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) l.Add(CopyValue(o, map, engine));
				return l;
			}
			Delegate d = v as Delegate;
			if (d != null)
			{
				if (!engine) return Skip;
				Delegate r = null;
				foreach (Delegate one in d.GetInvocationList())
					r = Delegate.Combine(r, one.Target != null && map.TryGetValue(one.Target, out m) ? Delegate.CreateDelegate(one.GetType(), m, one.Method) : one);
				return r;
			}
			IDictionary dict = v as IDictionary;
			if (dict != null)
			{
				if (!engine) return Skip;
				IDictionary n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict) n[e.Key] = CopyValue(e.Value, map, engine);
				return n;
			}
			if ((t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.")) || t.Assembly == typeof(Host).Assembly)
			{
				object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, n, t, map);
				return n;
			}
			return engine ? v : Skip;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Input
	{
		internal static bool s_down;
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Buttons other than 0 always give false here, where Unity also reports the right and
		/// middle buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
	}

	// Screen units = world units.
	public class Camera : Behaviour
	{
		public static Camera main;
		/// <summary>
		/// The camera's own position and size are ignored, unlike Unity, where the result depends
		/// on the camera's transform and projection.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}
}
