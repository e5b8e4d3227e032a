// Stands in for UnityEngine.Component and Behaviour: the forwarders to the GameObject, enabled with OnEnable/OnDisable.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Component forwards lookups, tags and messages to its GameObject. Behaviour pairs OnDisable
	/// with a prior OnEnable, and sends OnEnable only when it is enabled, awoken, not destroyed and
	/// its object is active.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return (object)m_gameObject != null ? m_gameObject.transform : null; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.CompareTag(tag);
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.SendMessage(methodName, value, options);
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_enableSent;		// between OnEnable and OnDisable
		internal bool m_started;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (value)
				{
					SendEnable();
				}
				else if (m_enableSent)
				{
					m_enableSent = false;
					Message("OnDisable");
				}
			}
		}

		// Its GameObject became active in the hierarchy (or it was added to an active one).
		internal void Activated()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				Message("Awake");
			}
			SendEnable();
		}

		void SendEnable()
		{
			if (m_enabled && m_awoken && !m_enableSent && !m_destroyed && m_gameObject.m_activeCached)
			{
				m_enableSent = true;
				Message("OnEnable");
			}
		}

		internal void Deactivated()
		{
			if (m_enableSent)
			{
				m_enableSent = false;
				Message("OnDisable");
			}
			Coroutines.StopAll(this);
		}

		internal void Message(string name)
		{
			// Only MonoBehaviours receive these messages; other Behaviours update their flags
			// silently.
			if (this is MonoBehaviour mb)
			{
				mb.Send(name, null, false);
			}
		}
	}
}
