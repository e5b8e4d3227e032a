// Stands in for UnityEngine.GameObject: components, activation, Find, SendMessage by method name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_activeCached;		// the state its components were last told of
		internal bool m_prefab;				// an asset or a copy under construction: no messages, not in the scene
		internal bool m_dontDestroyOnLoad;
		Transform m_transform;

		/// <summary>
		/// Any string can be set and compared here; Unity accepts only tags defined in the
		/// project's tag list and reports an error for other tags, both when setting tag and in
		/// CompareTag.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool prefab)
		{
			m_name = name;
			m_prefab = prefab;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!prefab)
			{
				Host.s_objects.Add(this);
				m_activeCached = true;
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (GameObject go = this; ; go = go.m_transform.m_parent.m_gameObject)
				{
					if (!go.m_activeSelf || go.m_prefab)
					{
						return false;
					}
					if ((object)go.m_transform.m_parent == null)
					{
						return true;
					}
				}
			}
		}

		// Unity 4's obsolete form.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
			{
				m_activeSelf = value;
				RefreshActive();
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		// Awake/OnEnable or OnDisable for what changed state in this subtree.
		internal void RefreshActive()
		{
			bool now = activeInHierarchy;
			if (now == m_activeCached || m_destroyed)
			{
				return;
			}
			m_activeCached = now;
			foreach (Component c in m_components.ToArray())
			{
				if (m_activeCached != now)
				{
					return;
				}
				if (c is Behaviour b && !c.m_destroyed && (object)c.m_gameObject == this)
				{
					if (now)
					{
						b.Activated();
					}
					else
					{
						b.Deactivated();
					}
				}
			}
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.m_gameObject.RefreshActive();
			}
		}

		// A copy or prefab made part of the scene.
		internal void GoLive()
		{
			SetLive(this);
			RefreshActive();
		}

		static void SetLive(GameObject go)
		{
			go.m_prefab = false;
			Host.s_objects.Add(go);
			foreach (Component c in go.m_components)
			{
				if (c is MonoBehaviour mb)
				{
					Host.s_behaviours.Add(mb);
				}
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				SetLive(child.m_gameObject);
			}
		}

		internal Component AddInternal(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (!m_prefab && c is MonoBehaviour mb)
			{
				Host.s_behaviours.Add(mb);
			}
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return m_transform;
			}
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (req != null && !req.IsAbstract && GetComponent(req) == null)
					{
						AddComponent(req);
					}
				}
			}
			Component c = AddInternal(componentType);
			if (m_activeCached && c is Behaviour b)
			{
				b.Activated();
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		// By class name.
		public Component GetComponent(string type)
		{
			return m_components.Find(c => c.GetType().Name == type || c.GetType().FullName == type);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_components)
			{
				if (c is T t)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		// This object's and its children's, depth first; inactive ones only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_components)
			{
				if (c is T t)
				{
					list.Add(t);
				}
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				CollectInChildren(child.m_gameObject, includeInactive, list);
			}
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; (object)t != null; t = t.m_parent)
			{
				if (t.m_gameObject.activeInHierarchy && t.m_gameObject.GetComponent(typeof(T)) is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		// An active object by name, or by path from a root object ("Root/Child").
		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in Host.s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (slash < 0 && go.m_name == path)
				{
					return go;
				}
				if (slash > 0 && (object)go.m_transform.m_parent == null && go.m_name == path.Substring(0, slash))
				{
					Transform t = go.m_transform.Find(path.Substring(slash + 1));
					if ((object)t != null && t.m_gameObject.activeInHierarchy)
					{
						return t.m_gameObject;
					}
				}
			}
			return null;
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// To every script of this object that has the method (any visibility, 0 or 1 parameter); not to inactive objects.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
			}
		}

		bool Deliver(string methodName, object value)
		{
			if (m_destroyed || !activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !c.m_destroyed)
				{
					received |= mb.Send(methodName, value, true);
				}
			}
			return received;
		}
	}
}
