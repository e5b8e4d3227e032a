// Stands in for UnityEngine.Transform: the hierarchy, local and world position/rotation/scale through it, Find by path.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		// Setting it keeps the world position, rotation and scale, as Unity does.
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		/// <summary>
		/// Internal here, unlike Unity, where SetParent is public. Code outside this library can
		/// only reach it through the parent setter, which always keeps the world position.
		/// </summary>
		internal void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_parent))
			{
				return;
			}
			for (Transform t = p; (object)t != null; t = t.m_parent)
			{
				if (t == this)
				{
					Debug.LogError("Can't make " + name + " a child of its own child " + p.name);
					return;
				}
			}
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = p;
			if ((object)p != null)
			{
				p.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = (object)p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			m_gameObject.RefreshActive();
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		/// <summary>
		/// Enumerates a copy of the child list, so children added or removed inside a foreach are
		/// not seen, unlike Unity, whose enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		// A descendant by path ("Child/Grandchild"), inactive ones too.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent != null ? m_parent.localToWorldMatrix * local : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 position
		{
			get { return (object)m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
			set { m_localPosition = (object)m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
			set { m_localRotation = (object)m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = FromTo(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = FromTo(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = FromTo(Vector3.forward, value); }
		}

		// The shortest rotation taking direction a to direction b.
		static Quaternion FromTo(Vector3 a, Vector3 b)
		{
			b = b.normalized;
			if (b == Vector3.zero)
			{
				return Quaternion.identity;
			}
			float dot = Mathf.Clamp(Vector3.Dot(a, b), -1f, 1f);
			Vector3 axis = Vector3.Cross(a, b);
			if (axis.magnitude < 1e-6f)
			{
				axis = dot > 0f ? a : (Mathf.Abs(a.x) < 0.9f ? Vector3.Cross(a, Vector3.right) : Vector3.Cross(a, Vector3.up));
			}
			return Quaternion.AngleAxis((float)System.Math.Acos(dot) * Mathf.Rad2Deg, axis.normalized);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}
	}
}
