// Stands in for the Unity player's loop, driven by the host: frames at a fixed delta time, end-of-frame destruction, level loads, editor wiring.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public static float FixedDeltaTime = 1f / 30f;
		public static Action<string> LoadScene;
		public static bool QuitRequested;
		public static string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		public static List<string> Log = new List<string>();

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();
		internal static double s_time;
		internal static double s_fixedTime;
		internal static int s_frameCount;
		static readonly List<string> s_levels = new List<string> { "" };
		static string s_pendingLevel;
		static bool s_inFrame;

		// Drops every object (without messages) and sets the clock back to 0.
		public static void Reset()
		{
			foreach (GameObject go in s_objects)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components)
				{
					c.m_destroyed = true;
				}
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_pendingDestroy.Clear();
			Coroutines.Clear();
			s_time = 0;
			s_fixedTime = 0;
			s_frameCount = 0;
			Input.Reset();
			Random.seed = Random.k_startSeed;
			s_levels.RemoveRange(1, s_levels.Count - 1);
			s_pendingLevel = null;
			QuitRequested = false;
			lock (Log)
			{
				Log.Clear();
			}
		}

		// One frame: Start, the fixed steps (FixedUpdate), Update, coroutines, LateUpdate, end-of-frame coroutines, destruction, level load.
		public static void Step()
		{
			s_inFrame = true;
			try
			{
				s_frameCount++;
				s_time += FixedDeltaTime;
				s_behaviours.RemoveAll(b => b.m_destroyed);
				s_objects.RemoveAll(go => go.m_destroyed);
				MonoBehaviour[] all = s_behaviours.ToArray();
				foreach (MonoBehaviour b in all)
				{
					if (!b.m_started && Running(b))
					{
						b.m_started = true;
						b.Message("Start");
					}
				}
				// As many fixed steps as the frame's time holds.
				while (s_fixedTime + Time.fixedDeltaTime <= s_time + 1e-6)
				{
					s_fixedTime += Time.fixedDeltaTime;
					Pass(all, "FixedUpdate");
				}
				Pass(all, "Update");
				Coroutines.Resume(false);
				Pass(all, "LateUpdate");
				Coroutines.Resume(true);
				for (int i = 0; i < s_pendingDestroy.Count;)
				{
					KeyValuePair<Object, double> p = s_pendingDestroy[i];
					if (p.Value <= s_time + 1e-6)
					{
						s_pendingDestroy.RemoveAt(i);
						DestroyNow(p.Key);
					}
					else
					{
						i++;
					}
				}
			}
			finally
			{
				s_inFrame = false;
			}
			if (s_pendingLevel != null)
			{
				LoadPendingLevel();
			}
		}

		static bool Running(MonoBehaviour b)
		{
			return b.m_enableSent && !b.m_destroyed;
		}

		static void Pass(MonoBehaviour[] all, string message)
		{
			foreach (MonoBehaviour b in all)
			{
				if (b.m_started && Running(b))
				{
					b.Message(message);
				}
			}
		}

		public static void Run(float seconds)
		{
			for (int i = Frames(seconds); i > 0; i--)
			{
				Step();
			}
		}

		// Steps until cond holds (checked before each frame), at most maxSeconds of frames or until the game quits.
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			for (int i = Frames(maxSeconds); ; i--)
			{
				if (cond())
				{
					return true;
				}
				if (i <= 0 || QuitRequested)
				{
					return false;
				}
				Step();
			}
		}

		static int Frames(float seconds)
		{
			return (int)Math.Ceiling(seconds / FixedDeltaTime - 1e-4);
		}

		// To every script of the scene that has the method (OnApplicationPause, OnApplicationQuit...).
		internal static void SendToAll(string message, object value, bool hasValue)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
			{
				if (!b.m_destroyed && b.m_awoken)
				{
					b.Send(message, value, hasValue);
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.m_destroyed)
			{
				return;
			}
			if (o is GameObject go)
			{
				Teardown(go);
				Transform parent = go.transform.m_parent;
				if ((object)parent != null)
				{
					parent.m_children.Remove(go.transform);
				}
			}
			else if (o is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + o.name + "'. Destroy the game object instead.");
			}
			else if (o is Component c)
			{
				if (c is Behaviour b)
				{
					Teardown(b);
				}
				c.m_gameObject?.m_components.Remove(c);
				c.m_destroyed = true;
			}
			else
			{
				o.m_destroyed = true;
			}
		}

		// OnDisable and OnDestroy through the hierarchy, then every part is null.
		static void Teardown(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is Behaviour b)
				{
					Teardown(b);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				Teardown(child.m_gameObject);
			}
			go.m_destroyed = true;
			foreach (Component c in go.m_components)
			{
				c.m_destroyed = true;
			}
		}

		static void Teardown(Behaviour b)
		{
			if (b.m_enableSent)
			{
				b.m_enableSent = false;
				b.Message("OnDisable");
			}
			Coroutines.StopAll(b);
			if (b.m_awoken)
			{
				b.Message("OnDestroy");
			}
		}

		// Within a frame the level loads at its end.
		internal static void LoadLevel(string name)
		{
			s_pendingLevel = name;
			if (!s_inFrame)
			{
				LoadPendingLevel();
			}
		}

		static void LoadPendingLevel()
		{
			string name = s_pendingLevel;
			s_pendingLevel = null;
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && (object)go.transform.m_parent == null && !go.m_dontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
			int index = s_levels.IndexOf(name);
			if (index < 0)
			{
				s_levels.Add(name);
				index = s_levels.Count - 1;
			}
			LoadScene?.Invoke(name);
			foreach (MonoBehaviour b in s_behaviours.ToArray())
			{
				if (Running(b))
				{
					b.Send("OnLevelWasLoaded", index, true);
				}
			}
		}

		// A prefab: outside the scene, no messages; Instantiate makes live copies.
		internal static GameObject NewPrefab(string name)
		{
			return new GameObject(name, true);
		}

		// The editor's wiring: each null public or [SerializeField] field typed as a component, GameObject or asset gets a
		// blank placeholder (a child named after the field, its components wired in turn), collections of them empty ones.
		public static void Wire(Component c)
		{
			Wire(c, 5);
		}

		static void Wire(Component c, int depth)
		{
			if ((object)c == null || depth <= 0)
			{
				return;
			}
			// Fields of the game's own classes only: the stand-ins' (NGUI's UIButtonMessage.target...) mean "this object" when null.
			// Base classes first, so that a field placed "in" another (below) finds that one wired.
			var types = new List<Type>();
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
			{
				types.Insert(0, t);
			}
			foreach (Type t in types)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!Object.IsSerialized(f))
					{
						continue;
					}
					// "Class.m_field =" with nothing after it: the editor pointed it at a parent carrying it, else left it empty.
					string[] named = Nested(c, f.Name) ?? Named(c.GetType(), t.BaseType, f.Name);
					if (named != null && named.Length == 0)
					{
						if (typeof(Component).IsAssignableFrom(ft) && f.GetValue(c) == null)
						{
							f.SetValue(c, Carrier(c.transform, ft));
						}
						continue;
					}
					// "Class.m_field = ^Type" (the editor pointed it at the parent object carrying that type), or
					// "Class.m_value = V" for a number or flag: the value the editor set.
					if (named != null && named.Length == 1 && (named[0].Trim().StartsWith("^") || ft.IsPrimitive || ft == typeof(string)))
					{
						f.SetValue(c, EditorValue(c.transform, named[0].Trim(), ft));
						continue;
					}
					// "Class.m_array = N": the editor gave the array N slots, each filled.
					int slots;
					if (named != null && named.Length == 1 && int.TryParse(named[0].Trim(), out slots) && ft.IsArray)
					{
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), slots));
					}
					// An array named in Prefabs.txt: the editor filled each slot of a sized one, else one slot per type named.
					var sized = f.GetValue(c) as Array;
					if (named != null && ft.IsArray && (sized == null || sized.Length == 0) && named.Length > 0 && !int.TryParse(named[0].Trim(), out slots))
					{
						sized = Array.CreateInstance(ft.GetElementType(), named.Length);
						for (int i = 0; i < named.Length; i++)
						{
							Object slot = Placeholder(c, f.Name + i, Resources.FindType(named[i].Trim()), depth);
							sized.SetValue(ft.GetElementType() == typeof(Transform) ? ((Component)slot).transform : slot, i);
						}
						f.SetValue(c, sized);
						continue;
					}
					sized = f.GetValue(c) as Array;
					if (named != null && sized != null && Wireable(ft.GetElementType()))
					{
						for (int i = 0; i < sized.Length; i++)
						{
							if (sized.GetValue(i) == null)
							{
								sized.SetValue(Placeholder(c, f.Name + i, ft.GetElementType(), depth), i);
							}
						}
						continue;
					}
					if (f.GetValue(c) != null)
					{
						continue;
					}
					// A game class the object or one of its parents carries: the editor pointed back at it.
					Component up = ft.Assembly != typeof(Host).Assembly && typeof(Component).IsAssignableFrom(ft) ? Carrier(c.transform, ft) : null;
					if ((object)up != null)
					{
						f.SetValue(c, up);
					}
					else if (ft.IsArray && Wireable(ft.GetElementType()))
					{
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && Wireable(ft.GetGenericArguments()[0]))
					{
						f.SetValue(c, Activator.CreateInstance(ft));
					}
					else if (Wireable(ft) && !ft.IsAbstract)
					{
						f.SetValue(c, Placeholder(c, f.Name, ft, depth));
					}
				}
			}
		}

		// "Class.m_field" for the object's own class, else for each base class up to (not including) stop: what the editor
		// set on one window for a field that its base class declares.
		static string[] Named(Type type, Type stop, string field)
		{
			string[] found = null;
			for (Type t = type; found == null && t != stop; t = t.BaseType)
			{
				found = Resources.PrefabTypes(t.Name + "." + field);
			}
			return found;
		}

		// "Class.m_field.m_sub": the line for m_sub of the object that Class's m_field (on the parent) points at.
		static string[] Nested(Component c, string field)
		{
			foreach (string key in NestedKeys(c, field))
			{
				string[] found = Resources.PrefabTypes(key);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		// "Class.m_owner.m_field" for each class on the owner's parent: the names of one prefab's part.
		static IEnumerable<string> NestedKeys(Component c, string field)
		{
			foreach (Component pc in (object)c.transform.parent != null ? c.transform.parent.gameObject.GetComponents<Component>() : new Component[0])
			{
				yield return pc.GetType().Name + "." + c.name + "." + field;
			}
		}

		// "Class.m_field/Row/Cell/Name = Types": unnamed children the editor made under the object m_field points at, each
		// the first child of its parent; "Class.m_field/Row/Cell/Name.field = V" a value the editor set on one of their
		// components (^Type: the parent carrying that type; for an event list, ^Type.Method: a call of its method).
		static void Children(GameObject go, string prefix)
		{
			foreach (string path in Resources.PrefabPaths(prefix))
			{
				Transform t = go.transform;
				foreach (string part in path.Substring(prefix.Length).Split('/'))
				{
					Transform child = t.FindChild(part);
					if ((object)child == null)
					{
						child = FirstChild(t, part, go.m_prefab);
					}
					t = child;
				}
				Resources.AddComponents(t.gameObject, Resources.PrefabTypes(path), path, false);
				Values(t, path, false);
			}
		}

		// "path.field = V": values the editor set on the components of t (with stubsOnly, on the stand-ins' components,
		// whose fields Wire leaves alone).
		static void Values(Transform t, string path, bool stubsOnly)
		{
			foreach (Component c in t.gameObject.GetComponents<Component>())
			{
				if (stubsOnly && c.GetType().Assembly != typeof(Host).Assembly)
				{
					continue;
				}
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					string[] v = Resources.PrefabTypes(path + "." + f.Name);
					string value = v == null ? null : string.Join(",", v).Trim();
					if (value == null)
					{
						continue;
					}
					if (f.GetValue(c) is List<EventDelegate> calls)
					{
						string[] call = value.Split('.');
						calls.Add(new EventDelegate(EditorValue(t, call[0], typeof(MonoBehaviour)) as MonoBehaviour, call[1]));
						continue;
					}
					f.SetValue(c, EditorValue(t, value, f.FieldType));
				}
			}
		}

		// A value the editor set on a field: "^Type" the object t or a parent carrying that type (its GameObject for a
		// GameObject field), "x, y, z" for a Vector3, else the text as the field's type.
		static object EditorValue(Transform t, string value, Type fieldType)
		{
			if (fieldType == typeof(Vector3))
			{
				float[] xyz = Array.ConvertAll(value.Split(','), x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture));
				return new Vector3(xyz[0], xyz[1], xyz[2]);
			}
			if (!value.StartsWith("^"))
			{
				return Convert.ChangeType(value, fieldType, System.Globalization.CultureInfo.InvariantCulture);
			}
			Component carrier = Carrier(t, Resources.FindType(value.Substring(1)));
			return fieldType == typeof(GameObject) ? (object)carrier?.gameObject : carrier;
		}

		// An unnamed child the editor made under parent, placed first as the editor's children are.
		static Transform FirstChild(Transform parent, string name, bool prefab)
		{
			Transform child = new GameObject(name, prefab).transform;
			child.SetParent(parent, false);
			parent.m_children.Remove(child);
			parent.m_children.Insert(0, child);
			return child;
		}

		static Component Carrier(Transform t, Type type)
		{
			for (; (object)t != null; t = t.parent)
			{
				Component found = t.gameObject.GetComponent(type);
				if ((object)found != null)
				{
					return found;
				}
			}
			return null;
		}

		static bool Wireable(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && t != typeof(Object);
		}

		static Object Placeholder(Component owner, string name, Type type, int depth)
		{
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					return null;
				}
				var asset = (Object)Activator.CreateInstance(type, true);
				asset.name = name;
				return asset;
			}
			// Made inactive so that its components wake up wired. A field named for a prefab points at one outside the scene.
			bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			var go = new GameObject(name, prefab || owner.m_gameObject.m_prefab);
			go.SetActive(false);
			if (!prefab)
			{
				go.transform.SetParent(owner.transform, false);
			}
			Object result = go;
			if (type == typeof(Transform))
			{
				result = go.transform;
			}
			else if (type != typeof(GameObject))
			{
				Component comp = go.AddComponent(type);
				Wire(comp, depth - 1);
				result = comp;
			}
			// "Class.m_field.m_sub" (Class on the owner's parent) before "OwnerClass.m_sub": one prefab's part differs.
			string[] more = Nested(owner, name) ?? Named(owner.GetType(), null, name);
			// "Class.m_field = Type, inactive": the editor saved it switched off, for the game's code to show.
			bool inactive = Resources.SavedInactive(more);
			// "Class.m_field = Type, in m_other": the editor made it a child of the object m_other points at; "in Name": of the
			// owner's unnamed child Name (its first child).
			string inField = more == null ? null : Array.Find(more, m => m.Trim().StartsWith("in "));
			if (inField != null && !prefab)
			{
				string holderName = inField.Trim().Substring(3).Trim();
				FieldInfo hf = owner.GetType().GetField(holderName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				object holder = hf != null ? hf.GetValue(owner) : owner.transform.FindChild(holderName);
				if (holder == null && hf == null)
				{
					holder = FirstChild(owner.transform, holderName, owner.m_gameObject.m_prefab);
				}
				if (holder == null && hf != null && Wireable(hf.FieldType))
				{
					// m_other comes later in the class: the editor made it first.
					holder = Placeholder(owner, hf.Name, hf.FieldType, depth);
					hf.SetValue(owner, holder);
				}
				Transform parent = holder is GameObject hg ? hg.transform : (holder as Component)?.transform;
				if ((object)parent != null)
				{
					go.transform.SetParent(parent, false);
				}
				more = Array.FindAll(more, m => m != inField);
			}
			if (more != null)
			{
				Resources.AddComponents(go, more, name, false);
				// The field's own component was wired above, beside its owner: its owner's lines ("Class.m_field.value") stay
				// its values when the editor placed it in another child.
				foreach (Component other in go.GetComponents<Component>())
				{
					if ((object)other != result)
					{
						Wire(other, depth - 1);
					}
				}
			}
			for (Type t = owner.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
			{
				Children(go, t.Name + "." + name + "/");
				Values(go.transform, t.Name + "." + name, true);
			}
			// "Class.m_owner.m_field.member = V": a value on one prefab's part.
			foreach (string key in NestedKeys(owner, name))
			{
				Values(go.transform, key, true);
			}
			go.SetActive(!inactive);
			return result;
		}
	}
}
