// Stands in for the Unity engine: GameObject, Component, MonoBehaviour, Transform and coroutine types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_comps = new List<Component>();
		internal Transform m_transform;
		internal bool m_active = true, m_asset;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform)) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			m_transform.m_go = this;
			m_comps.Add(m_transform);
			Host.s_objects.Add(this);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, which throws when the tag is not defined
		/// in the project.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public int layer { get; set; }
		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy
		{
			get { return !m_asset && !m_destroyed && m_active && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			m_active = value;
			// Activation only runs Awake and deactivation only stops coroutines; OnEnable and
			// OnDisable, which Unity calls here, are never called.
			if (value) Host.AwakeTree(this);
			else Host.StopCoroutinesIn(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType)) return Host.ReplaceTransform(this, componentType);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_go = this;
			m_comps.Add(c);
			if (activeInHierarchy) Host.Awake(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_comps) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		// Depth first, active objects only, as in Unity.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy) return default(T);
			Component c = GetComponent(typeof(T));
			if (c != null) return (T)(object)c;
			foreach (Transform t in m_transform.m_children)
			{
				T found = t.m_go.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		// Only active objects of the scene are found, as in Unity.
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.s_objects)
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_go;
		internal bool m_awoken, m_started;

		public GameObject gameObject { get { return m_go; } }
		public Transform transform { get { return m_go.m_transform; } }
		public override string name { get { return m_go.name; } set { m_go.name = value; } }
		public string tag { get { return m_go.tag; } set { m_go.tag = value; } }
		public T GetComponent<T>() { return m_go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }
	}

	/// <summary>
	/// Behaviour has no enabled flag in this stub, so a single component cannot be switched off as
	/// in Unity; only deactivating its object stops its Update.
	/// </summary>
	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_done;
		internal double m_until;
		internal int m_frame;
		internal Coroutine m_waitFor;
	}

	// Position and scale follow the parents (position = parent.position + parent scale * localPosition);
	// rotation is kept as euler angles and does not move children.
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		internal Vector3 localEulerAngles { get; set; }

		internal Vector3 lossyScale { get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }
		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, localPosition); }
			set
			{
				if (m_parent == null) { localPosition = value; return; }
				Vector3 s = m_parent.lossyScale, d = value - m_parent.position;
				localPosition = new Vector3(s.x == 0f ? 0f : d.x / s.x, s.y == 0f ? 0f : d.y / s.y, s.z == 0f ? 0f : d.z / s.z);
			}
		}
		public Vector3 eulerAngles
		{
			get { return m_parent == null ? localEulerAngles : m_parent.eulerAngles + localEulerAngles; }
			set { localEulerAngles = m_parent == null ? value : value - m_parent.eulerAngles; }
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { localEulerAngles += new Vector3(xAngle, yAngle, zAngle); }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = parent;
			if (parent != null) parent.m_children.Add(this);
			if (worldPositionStays)
			{
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(ps.x == 0f ? 0f : scale.x / ps.x, ps.y == 0f ? 0f : scale.y / ps.y, ps.z == 0f ? 0f : scale.z / ps.z);
				position = pos;
				eulerAngles = euler;
			}
			Host.AwakeTree(m_go);
		}

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public Transform FindChild(string name)
		{
			foreach (Transform c in m_children) if (c.m_go.name == name) return c;
			return null;
		}
		public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }
	}

	public class RectTransform : Transform { }
}
