/*
 * Turns JSON tables into objects and back, setting each member found by name through reflection.
 * CreateObject picks the concrete type from "type", fills members through ConvertValue, links the
 * node under its parent and recurses into "children". A string written where a node belongs is not
 * resolved at once: it is queued in s_pending, and CheckForNullPointers looks it up after the
 * whole tree exists. As a result, LoadProject and LoadData must call it after building. The
 * member, type and pending caches are static and shared by every load until Restart clears them.
 * SaveProject walks the other way, writing named nodes as their names.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using DataEditor;

// Builds the game's data objects from JSON (a table row, a player record, a data project's node), member by member name.
// A project node is {"type": "Namespace.Class", "m_nodeName": "...", <member>: value..., "children": [node...]};
// a member holding another node is written as a node, or as the name of a node of the same project or of one loaded before;
// a member holding a table row (DatabaseObject) is written as that row's ID.
public static class EditableDataObjectFactory
{
	/// <summary>
	/// One deferred node reference. It holds either a member of m_owner, or, when m_member is null,
	/// entry m_index of the list m_owner.
	/// </summary>
	class PendingPointer
	{
		public object m_owner;
		public MemberInfo m_member;
		public string m_name;
		public EditableDataObject m_root;
		public int m_index;
		public Type m_type;
	}

	/// <summary>
	/// Member lookups per type, filled lazily by GetMembers.
	/// </summary>
	static Dictionary<Type, Dictionary<string, MemberInfo>> s_members = new Dictionary<Type, Dictionary<string, MemberInfo>>();
	/// <summary>
	/// Type-name lookups. A null result is cached too, so an unknown name is searched only once.
	/// </summary>
	static Dictionary<string, Type> s_types = new Dictionary<string, Type>();
	static List<PendingPointer> s_pending = new List<PendingPointer>();

	public static void Restart()
	{
		s_members.Clear();
		s_types.Clear();
		s_pending.Clear();
	}

	public static object CreateObject(Type type, Hashtable values)
	{
		// No parent and no root, so the new object becomes the root for its own node-name lookups.
		return CreateObject(type, values, null, null, null, -1, -1);
	}

	// parent: the node the new one is added under; root: the project its node names are looked up in;
	// nodeName, key: set on the new object when given; index: its place among parent's children (-1: last).
	public static object CreateObject(Type type, Hashtable values, EditableDataObject parent, EditableDataObject root, string nodeName, int index, int key)
	{
		// "type" is honoured only for node types. It must name the requested type or a subclass of
		// it, otherwise the node is logged and dropped as null.
		if (values != null && values["type"] is string && typeof(EditableDataObject).IsAssignableFrom(type))
		{
			Type named = FindType((string)values["type"]);
			if (named == null || !type.IsAssignableFrom(named))
			{
				Debug.LogError("EditableDataObjectFactory: unknown type " + values["type"]);
				return null;
			}
			type = named;
		}
		object obj = Activator.CreateInstance(type);
		EditableDataObject node = obj as EditableDataObject;
		// For a top-level call, the new node is the root, so names in its subtree are looked up
		// from it.
		if (root == null)
			root = node;
		FillObject(obj, values, root);

		if (node != null)
		{
			if (nodeName != null)
				node.m_nodeName = nodeName;
			if (parent != null)
			{
				node.m_parent = parent;
				// An index below 0 or past the end appends. For example, index 5 with 3 children
				// adds the node as the fourth.
				if (index < 0 || index > parent.m_children.Count)
					parent.m_children.Add(node);
				else
					parent.m_children.Insert(index, node);
			}
			ArrayList children = values != null ? values["children"] as ArrayList : null;
			if (children != null)
			{
				for (int i = 0; i < children.Count; ++i)
				{
					// Children are created as the base node type. Each child's own "type" picks
					// its class, and it shares this root.
					CreateObject(typeof(EditableDataObject), children[i] as Hashtable, node, root, null, -1, -1);
				}
			}
		}
		// Only a key of 0 or more is set, and only on table rows.
		if (key >= 0 && obj is DatabaseObject)
			((DatabaseObject)obj).key = key;
		return obj;
	}

	public static void FillObject(object obj, Hashtable values)
	{
		FillObject(obj, values, obj as EditableDataObject);
	}

	static void FillObject(object obj, Hashtable values, EditableDataObject root)
	{
		// A non-object value (null here) leaves the object at its defaults. CreateTable relies on
		// this for rows that are not objects.
		if (values == null)
			return;
		Dictionary<string, MemberInfo> members = GetMembers(obj.GetType());
		foreach (DictionaryEntry entry in values)
		{
			string name = entry.Key.ToString();
			MemberInfo member;
			// On nodes, "type" and "children" are handled by CreateObject. Keys with no matching
			// member are skipped.
			if ((obj is EditableDataObject && (name == "type" || name == "children")) || !members.TryGetValue(name, out member))
				continue;
			Type memberType = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
			// A node name is queued and left unset until CheckForNullPointers runs.
			if (AddPendingPointer(obj, member, -1, memberType, entry.Value, root))
				continue;
			try
			{
				SetMember(obj, member, ConvertValue(memberType, entry.Value, root));
			}
			catch (Exception e)
			{
				// A bad value is logged and that member keeps its default. The remaining keys are
				// still filled.
				Debug.LogError("EditableDataObjectFactory: " + obj.GetType().Name + "." + member.Name + " = " + entry.Value + ": " + (e.InnerException ?? e).Message);
			}
		}
	}

	public static List<DatabaseObject> CreateTable(Type type, ArrayList rows)
	{
		List<DatabaseObject> table = new List<DatabaseObject>();
		// A null row array gives an empty table.
		for (int i = 0; rows != null && i < rows.Count; ++i)
		{
			DatabaseObject row = CreateObject(type, rows[i] as Hashtable) as DatabaseObject;
			if (row != null)
				table.Add(row);
		}
		return table;
	}

	public static List<T> CreatePersistenceListType<T>(Type type, ArrayList rows)
	{
		List<T> list = new List<T>();
		for (int i = 0; rows != null && i < rows.Count; ++i)
		{
			list.Add((T)CreateObject(type, rows[i] as Hashtable));
		}
		return list;
	}

	// Reads a data project's file into its tree, node pointers resolved.
	public static ProjectObject LoadProject(string json, string name)
	{
		Hashtable ht = MiniJSON.jsonDecode(json) as Hashtable;
		// Text that is not a JSON object, or is not a node, is logged and replaced by an empty
		// project, so callers always get a project.
		ProjectObject project = ht != null ? CreateObject(typeof(ProjectObject), ht) as ProjectObject : null;
		if (project == null)
		{
			Debug.LogError("EditableDataObjectFactory: project " + name + " is not a project");
			project = new ProjectObject();
		}
		// The project's own node name wins. The file name is used only when the node has none.
		if (string.IsNullOrEmpty(project.m_nodeName))
			project.m_nodeName = name;
		CheckForNullPointers();
		return project;
	}

	public static object LoadData(string json)
	{
		object obj = CreateObject(typeof(EditableDataObject), MiniJSON.jsonDecode(json) as Hashtable);
		CheckForNullPointers();
		return obj;
	}

	public static string SaveProject(EditableDataObject root)
	{
		return MiniJSON.jsonEncode(SaveNode(root));
	}

	// Points every member written as a node name at that node of its project.
	// A node named by a member (or by entry index of a list) is set once the whole tree has loaded.
	static bool AddPendingPointer(object owner, MemberInfo member, int index, Type type, object value, EditableDataObject root)
	{
		// Only a non-empty string written into a node-typed slot is deferred. An empty string
		// falls through to ConvertValue, which gives null.
		if (!(value is string) || ((string)value).Length == 0 || !typeof(EditableDataObject).IsAssignableFrom(type))
			return false;
		PendingPointer p = new PendingPointer();
		p.m_owner = owner;
		p.m_member = member;
		p.m_index = index;
		p.m_type = type;
		p.m_name = (string)value;
		p.m_root = root;
		s_pending.Add(p);
		return true;
	}

	public static void CheckForNullPointers()
	{
		List<PendingPointer> pending = s_pending;
		// The list is swapped out before resolving, so the next load starts with an empty queue
		// even if a set below throws.
		s_pending = new List<PendingPointer>();
		for (int i = 0; i < pending.Count; ++i)
		{
			PendingPointer p = pending[i];
			EditableDataObject target = null;
			if (p.m_root != null)
				target = p.m_root.m_nodeName == p.m_name ? p.m_root : p.m_root.FindDescendent(p.m_name);
			if (target == null)
				target = CAssetManager.Singleton.FindNode(p.m_name);
			// A missing target, or one of the wrong type, is logged and leaves the slot as it was:
			// null for a list entry, unset for a member.
			if (target == null || !p.m_type.IsInstanceOfType(target))
				Debug.LogError("EditableDataObjectFactory: no " + p.m_type.Name + " " + p.m_name + " for " + p.m_owner.GetType().Name + (p.m_member != null ? "." + p.m_member.Name : "[" + p.m_index + "]"));
			else if (p.m_member == null)
				((IList)p.m_owner)[p.m_index] = target;
			else
				SetMember(p.m_owner, p.m_member, target);
		}
	}

	static Hashtable SaveNode(EditableDataObject node)
	{
		Hashtable ht = new Hashtable();
		ht["type"] = node.GetType().FullName;
		foreach (FieldInfo f in node.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// The parent is skipped to avoid cycles. Children are written separately below, always
			// as an array, even when empty.
			if (f.Name == "m_parent" || f.Name == "m_children")
				continue;
			object v = SaveValue(f.GetValue(node));
			// Values SaveValue cannot write come back as null and are left out of the node.
			if (v != null)
				ht[f.Name] = v;
		}
		ArrayList children = new ArrayList();
		for (int i = 0; i < node.m_children.Count; ++i)
			children.Add(SaveNode(node.m_children[i]));
		ht["children"] = children;
		return ht;
	}

	static object SaveValue(object v)
	{
		if (v == null || v is string || v is bool || v is double)
			return v;
		// Enums and chars are written as numbers, which ConvertValue's enum and char branches read
		// back.
		if (v is Enum || v is char)
			return Convert.ToInt32(v);
		if (v.GetType().IsPrimitive)
			return Convert.ToDouble(v, CultureInfo.InvariantCulture);
		// Round-trip "o" format. ConvertValue reads it back as UTC.
		if (v is DateTime)
			return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture);
		if (v is DatabaseObject)
			return ((DatabaseObject)v).ID;
		if (v is EditableDataObject)
		{
			EditableDataObject node = (EditableDataObject)v;
			// A named node is written as its name, so it reloads as a pointer. An unnamed one is
			// written inline in full.
			return node.m_nodeName != null ? (object)node.m_nodeName : SaveNode(node);
		}
		if (v is EditableDataObjectAsset)
			return ((EditableDataObjectAsset)v).m_assetPath;
		// Checked before the general struct case below, so a FixedPoint is written as one number
		// rather than as its fields.
		if (v is FixedPoint)
			return ((FixedPoint)v).ToDouble();
		if (v.GetType().IsValueType && !(v is decimal))
		{
			ArrayList fields = new ArrayList();
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				fields.Add(SaveValue(f.GetValue(v)));
			return fields;
		}
		if (v is IList)
		{
			ArrayList list = new ArrayList();
			foreach (object o in (IList)v)
				list.Add(SaveValue(o));
			return list;
		}
		return null;
	}

	static void SetMember(object obj, MemberInfo member, object value)
	{
		if (member is FieldInfo)
			((FieldInfo)member).SetValue(obj, value);
		else
			((PropertyInfo)member).SetValue(obj, value, null);
	}

	// Members by name, also without their "m_", any case.
	static Dictionary<string, MemberInfo> GetMembers(Type type)
	{
		Dictionary<string, MemberInfo> members;
		// Built once per type and shared by every later fill of that type.
		if (s_members.TryGetValue(type, out members))
			return members;
		members = new Dictionary<string, MemberInfo>(StringComparer.OrdinalIgnoreCase);
		List<MemberInfo> all = new List<MemberInfo>();
		// Walks from the type itself up to its bases, so a derived member is listed before a base
		// member of the same name and wins.
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				// Readonly fields and compiler-made backing fields (names with "<") cannot be set
				// from data.
				if (!f.IsInitOnly && !f.Name.Contains("<"))
					all.Add(f);
			}
			foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (p.CanWrite && p.GetIndexParameters().Length == 0)
					all.Add(p);
			}
		}
		// Full names go in first, so "nodeName" maps to m_nodeName only if no member is actually
		// named nodeName. The comparer ignores case, so "NODENAME" matches too.
		foreach (MemberInfo m in all)
		{
			if (!members.ContainsKey(m.Name))
				members[m.Name] = m;
		}
		foreach (MemberInfo m in all)
		{
			if (m.Name.StartsWith("m_") && !members.ContainsKey(m.Name.Substring(2)))
				members[m.Name.Substring(2)] = m;
		}
		s_members[type] = members;
		return members;
	}

	// a type by its full name, else by its bare name
	static Type FindType(string name)
	{
		Type type;
		if (s_types.TryGetValue(name, out type))
			return type;
		Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
		// The full name is tried in every assembly before any bare-name search.
		for (int i = 0; type == null && i < assemblies.Length; ++i)
			type = assemblies[i].GetType(name);
		for (int i = 0; type == null && i < assemblies.Length; ++i)
		{
			try
			{
				// With a bare name, the first type with that name found in the first assembly that
				// has one is used.
				type = Array.Find(assemblies[i].GetTypes(), t => t.Name == name);
			}
			catch (ReflectionTypeLoadException)
			{
				// an assembly whose types cannot all be read is passed over
			}
		}
		s_types[name] = type;
		return type;
	}

	static object ConvertValue(Type type, object v, EditableDataObject root)
	{
		// An empty string for a non-string type gives the default: 0 or false for value types,
		// null for others.
		if (v == null || (v is string && ((string)v).Length == 0 && type != typeof(string)))
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		// Lists and objects are never passed through as they are, even when assignable, so their
		// entries are converted.
		if (type.IsInstanceOfType(v) && !(v is IList) && !(v is Hashtable))
			return v;
		if (type == typeof(string))
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		if (type.IsEnum)
		{
			string s = v as string;
			// Text not starting with a digit or "-" is parsed as a name, ignoring case. For
			// example, "kinvite" parses, while "2" and "-1" are taken as numbers.
			if (s != null && !char.IsDigit(s[0]) && s[0] != '-')
				return Enum.Parse(type, s, true);
			return Enum.ToObject(type, Convert.ToInt64(v, CultureInfo.InvariantCulture));
		}
		if (type == typeof(bool))
		{
			string s = v as string;
			// Only "1" and "true" (any case) are true. For example, "yes" is false, and a number
			// is true when it is nonzero.
			if (s != null)
				return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
			return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
		}
		if (type == typeof(char))
		{
			string s = Convert.ToString(v, CultureInfo.InvariantCulture);
			return s.Length > 0 ? s[0] : '\0';
		}
		if (type == typeof(DateTime))
			return DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		if (type.IsPrimitive || type == typeof(decimal))
			return Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
		if (typeof(DatabaseObject).IsAssignableFrom(type) && !(v is Hashtable))
			return StaticDatatableManager.Singleton != null ? StaticDatatableManager.Singleton.GeTableObjPtr(type, Convert.ToString(v, CultureInfo.InvariantCulture)) : null;
		if (type == typeof(EditableDataObjectAsset))
		{
			EditableDataObjectAsset asset = new EditableDataObjectAsset();
			asset.m_assetPath = v.ToString();
			// The path is loaded from Resources. Whatever Resources.Load returns for a missing
			// asset is stored as is.
			asset.m_asset = Resources.Load(asset.m_assetPath);
			return asset;
		}
		ArrayList list = v as ArrayList;
		if (list != null)
		{
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), list.Count);
				for (int i = 0; i < list.Count; ++i)
					array.SetValue(ConvertValue(type.GetElementType(), list[i], root), i);
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(type);
				Type element = type.GetGenericArguments()[0];
				for (int i = 0; i < list.Count; ++i)
				{
					// A node-name entry is queued with its index, and a null placeholder keeps
					// that index free for CheckForNullPointers.
					if (AddPendingPointer(l, null, l.Count, element, list[i], root))
						l.Add(null);
					else
						l.Add(ConvertValue(element, list[i], root));
				}
				return l;
			}
			if (type.IsValueType)
			{
				// a vector or colour written as [x, y, z...]: its fields in order
				object value = Activator.CreateInstance(type);
				FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
				// Extra array items are ignored, and missing ones leave their fields at zero.
				for (int i = 0; i < list.Count && i < fields.Length; ++i)
					fields[i].SetValue(value, ConvertValue(fields[i].FieldType, list[i], root));
				return value;
			}
		}
		Hashtable ht = v as Hashtable;
		if (ht != null)
		{
			// A nested node or row gets no parent, so it is not added to any children list, but it
			// shares the root for name lookups.
			if (typeof(EditableDataObject).IsAssignableFrom(type) || typeof(DatabaseObject).IsAssignableFrom(type))
				return CreateObject(type, ht, null, root, null, -1, -1);
			object value = Activator.CreateInstance(type);
			FillObject(value, ht, root);
			return value;
		}
		// numbers for the game's own number types (fixed point, obscured values): their conversions
		foreach (Type from in new Type[] { v.GetType(), typeof(double), typeof(float), typeof(long), typeof(int), typeof(string), typeof(FixedPoint) })
		{
			foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == type && m.GetParameters()[0].ParameterType == from)
				{
					object arg = from == typeof(string) ? Convert.ToString(v, CultureInfo.InvariantCulture)
						: from == typeof(FixedPoint) ? ConvertValue(from, v, root) : Convert.ChangeType(v, from, CultureInfo.InvariantCulture);
					return m.Invoke(null, new object[] { arg });
				}
			}
		}
		// Reached when no branch and no conversion operator fits. FillObject catches this and logs
		// it.
		throw new InvalidCastException("cannot make a " + type.Name + " of " + v);
	}
}
