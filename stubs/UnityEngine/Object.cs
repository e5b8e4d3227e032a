// Stands in for UnityEngine.Object: names, instance ids, Unity's null, Instantiate, Destroy, DontDestroyOnLoad, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		internal int m_id = ++s_nextId;
		internal string m_name = "";
		internal bool m_destroyed;

		// A component's name is its GameObject's.
		public string name
		{
			get { return this is Component c && (object)c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set
			{
				if (this is Component c && (object)c.m_gameObject != null)
				{
					c.m_gameObject.m_name = value;
				}
				else
				{
					m_name = value;
				}
			}
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Unity's null: a destroyed object equals null and is false.
		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		// By reference, so that lists of objects find the very one.
		public override bool Equals(object o)
		{
			// Unity's Equals follows == instead, so there a destroyed object equals null, while
			// here it equals only itself.
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		// A GameObject or component: a deep copy of the hierarchy, placed at the root where the original is in the world.
		public static Object Instantiate(Object original)
		{
			if (original is Component c)
			{
				return Clone(original, c.transform.position, c.transform.rotation);
			}
			if (original is GameObject go)
			{
				return Clone(original, go.transform.position, go.transform.rotation);
			}
			return Clone(original, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Unity also has overloads that take a parent Transform and a generic
		/// Instantiate&lt;T&gt;, which are not present here.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, position, rotation);
		}

		static Object Clone(Object original, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
			if ((object)src == null)
			{
				// An object outside any hierarchy, such as a ScriptableObject, is copied shallowly
				// here, so its reference-type fields stay shared with the original, whereas Unity
				// copies it through serialisation.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_id = ++s_nextId;
				copy.m_destroyed = false;
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(src, null, map);
			root.m_name = src.m_name + "(Clone)";
			root.transform.m_localPosition = position;
			root.transform.m_localRotation = rotation;
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, pair.Value, from.GetType(), map, 0);
				}
			}
			root.GoLive();
			return (Object)map[original];
		}

		// The GameObjects and components, made inert until the whole copy is done.
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_name, true);
			map[src] = go;
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform t = go.transform, st = src.transform;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if ((object)parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			foreach (Component c in src.m_components)
			{
				if (!(c is Transform))
				{
					Component copy = go.AddInternal(c.GetType());
					if (c is Behaviour b)
					{
						((Behaviour)copy).m_enabled = b.m_enabled;
					}
					map[c] = copy;
				}
			}
			foreach (Transform child in st.m_children)
			{
				CopyTree(child.m_gameObject, t, map);
			}
			return go;
		}

		// Fields as Unity serialises them (public or [SerializeField], of serialisable types); the engine's own
		// components keep all their state. Objects inside the copied hierarchy are remapped to their copies.
		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			bool engine = from is Component;
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool all = engine && t.Namespace == "UnityEngine";
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!all && !IsSerialized(f)) || typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						continue;
					}
					if (CopyValue(f.GetValue(from), f.FieldType, map, depth, all, out object value))
					{
						f.SetValue(to, value);
					}
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		static bool CopyValue(object v, Type type, Dictionary<object, object> map, int depth, bool all, out object value)
		{
			value = v;
			if (v == null)
			{
				return all || Serializable(type);
			}
			if (v is string || v.GetType().IsValueType)
			{
				return true;
			}
			if (v is Object o)
			{
				value = map.TryGetValue(o, out object copy) ? copy : o;
				return true;
			}
			if (depth > 7 || !(all || Serializable(v.GetType())))
			{
				return all;
			}
			Type vt = v.GetType();
			if (v is Array a)
			{
				Array na = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					if (CopyValue(a.GetValue(i), vt.GetElementType(), map, depth + 1, all, out object e))
					{
						na.SetValue(e, i);
					}
				}
				value = na;
			}
			else if (v is IList list && vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = vt.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (object item in list)
				{
					nl.Add(CopyValue(item, et, map, depth + 1, all, out object e) ? e : null);
				}
				value = nl;
			}
			else if (!all)
			{
				object nv = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				CopyFields(v, nv, vt, map, depth + 1);
				value = nv;
			}
			return true;
		}

		// What Unity serialises: primitives, enums, strings, structs, engine objects, arrays and lists of those, [Serializable] classes.
		static bool Serializable(Type t)
		{
			// Unity skips custom structs without [Serializable] and nested containers such as
			// List<List<int>> or int[][]. This check accepts every struct and recurses into nested
			// lists and arrays, so such fields are copied here.
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0]);
			}
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		// At the end of the frame (or after t seconds).
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null && !obj.m_destroyed)
			{
				Host.s_pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Host.s_time + t));
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.m_gameObject;
			if ((object)go != null)
			{
				// Unity applies DontDestroyOnLoad only to root GameObjects and warns otherwise,
				// while here a child marks its whole root instead.
				go.transform.root.m_gameObject.m_dontDestroyOnLoad = true;
			}
		}

		// Components (or GameObjects) of the type on active objects of the scene, as an array of that type.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Host.s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
