// Stand-in for the game engine's GameObject: a named node holding components (Transform first),
// with activeSelf/activeInHierarchy, tags, layers and component look-up (interfaces allowed as T).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal string m_GOName = "";
		internal bool m_IsPrefab;
		internal bool m_DontDestroyOnLoad;
		/// <summary>
		/// A plain field here, so any int is kept, unlike Unity, whose layer setter rejects values
		/// outside 0 to 31 with an error.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			m_GOName = name ?? "";
			bool rect = false;
			if (components != null) foreach (Type t in components) if (t == typeof(RectTransform)) rect = true;
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.AddRoot(m_Transform);
			if (components != null)
				foreach (Type t in components)
					if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
		}

		// Used by Instantiate: no scene registration, no transform yet.
		internal GameObject(bool bare) { }

		internal override string GetName() { return m_GOName; }
		internal override void SetName(string value) { m_GOName = value ?? ""; }

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string, including null, is stored as the tag in this stub, unlike Unity, which
		/// throws when the tag is not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf) return false;
				Transform p = m_Transform != null ? m_Transform.m_Parent : null;
				return p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool wasLive = Engine.IsLive(this);
			m_ActiveSelf = value;
			Engine.LiveChanged(this, wasLive);
		}

		// --- components ---
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components) if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { List<T> l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in m_Components) if (c is T t) results.Add(t); }
		public Component[] GetComponents(Type type) { List<Component> l = new List<Component>(); foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (Component c in Engine.ComponentsInChildren(this, typeof(T), includeInactive)) return (T)(object)c;
			return default(T);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (Component c in Engine.ComponentsInChildren(this, type, includeInactive)) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			foreach (Component c in Engine.ComponentsInChildren(this, typeof(T), includeInactive)) results.Add((T)(object)c);
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return new List<Component>(Engine.ComponentsInChildren(this, type, includeInactive)).ToArray(); }

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive)
		{
			foreach (Component c in Engine.ComponentsInParent(this, typeof(T), includeInactive)) return (T)(object)c;
			return default(T);
		}

		public Component GetComponentInParent(Type type) { foreach (Component c in Engine.ComponentsInParent(this, type, false)) return c; return null; }

		// As the engine: calls the named method (public or not) of the object's behaviours with value, as a
		// plug-in's callback delivers device data (e.g. BLE frames) to a scene object.
		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) Engine.SendLifecycle(mb, methodName, value);
		}

		// --- finding ---
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				string path = name;
				bool absolute = path.StartsWith("/");
				if (absolute) path = path.Substring(1);
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? null : path.Substring(slash + 1);
				foreach (Transform root in Engine.SceneRoots())
				{
					if (root.name != first) continue;
					Transform t = rest == null ? root : root.Find(rest);
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				if (!absolute)
					foreach (Transform t in Engine.AllSceneTransforms(false))
					{
						if (t.name != first) continue;
						Transform f = rest == null ? t : t.Find(rest);
						if (f != null && f.m_GameObject.activeInHierarchy) return f.m_GameObject;
					}
				return null;
			}
			foreach (Transform t in Engine.AllSceneTransforms(false)) if (t.name == name) return t.m_GameObject;
			return null;
		}
	}
}
