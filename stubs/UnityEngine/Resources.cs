// Stands in for Unity's Resources: text assets from the game's data folder, placeholder prefabs from Data/Prefabs.txt, blank art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		const string c_inactive = "inactive";	// a word among an object's types: the editor saved it switched off
		static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".csv" };
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		static Dictionary<string, string[]> s_prefabs;
		static string s_prefabsDataPath;

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// A text asset when the data folder has <path>.txt/.json/.bytes/.csv; else the placeholder prefab that
		// Data/Prefabs.txt names; else a blank placeholder of an asset type; else null. Each is made once per path.
		public static Object Load(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)) && Cached(path, out TextAsset text, LoadText))
			{
				return text;
			}
			if ((type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)) && Cached(path, out GameObject prefab, LoadPrefab))
			{
				return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
				|| type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset))
			{
				return null;
			}
			string key = path + "|" + type.FullName;
			if (!s_loaded.TryGetValue(key, out Object art) || art == null)
			{
				art = (Object)Activator.CreateInstance(type);
				art.name = Path.GetFileName(path);
				s_loaded[key] = art;
			}
			return art;
		}

		static bool Cached<T>(string path, out T asset, Func<string, T> load) where T : Object
		{
			string key = Host.DataPath + "|" + path + "|" + typeof(T).Name;
			asset = s_loaded.TryGetValue(key, out Object o) ? o as T : null;
			if (asset == null)
			{
				asset = load(path);
				if (asset != null)
				{
					s_loaded[key] = asset;
				}
			}
			return asset != null;
		}

		// Drops the text and art loaded so far (prefabs stay).
		public static void UnloadUnusedAssets()
		{
			foreach (string key in new List<string>(s_loaded.Keys))
			{
				if (!(s_loaded[key] is GameObject))
				{
					s_loaded.Remove(key);
				}
			}
		}

		static TextAsset LoadText(string path)
		{
			foreach (string ext in s_textExtensions)
			{
				string file = Path.Combine(Host.DataPath, path + ext);
				if (File.Exists(file))
				{
					return new TextAsset(file);
				}
			}
			return null;
		}

		// Lines of Data/Prefabs.txt: "<path> = TypeName[, TypeName...]" ('#' starts a comment line).
		static GameObject LoadPrefab(string path)
		{
			string[] typeNames = PrefabTypes(path);
			if (typeNames == null)
			{
				return null;
			}
			// A prefab asset: not part of the scene, no messages; Instantiate makes live copies.
			var go = Host.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
			AddComponents(go, typeNames, path, true);
			go.SetActive(!SavedInactive(typeNames));
			return go;
		}

		// Whether the object was saved switched off.
		internal static bool SavedInactive(string[] typeNames)
		{
			return typeNames != null && Array.Exists(typeNames, n => n.Trim() == c_inactive);
		}

		// The components the editor put on an object: a prefab's, or "Class.m_field" for the object a field points at.
		internal static void AddComponents(GameObject go, string[] typeNames, string path, bool wire)
		{
			foreach (string typeName in typeNames)
			{
				if (typeName.Trim() == c_inactive)
				{
					continue;
				}
				Type t = FindType(typeName.Trim());
				if (t == null)
				{
					Debug.LogError("Prefabs.txt: no type " + typeName.Trim() + " for " + path);
					continue;
				}
				Component c = go.GetComponent(t) ?? go.AddComponent(t);
				if (wire)
				{
					Host.Wire(c);
				}
			}
		}

		internal static string[] PrefabTypes(string path)
		{
			return Prefabs().TryGetValue(path, out string[] typeNames) ? typeNames : null;
		}

		// The lines' paths that start with prefix and name an object ("<prefix>a/b"), not a field of one ("<prefix>a/b.field").
		internal static List<string> PrefabPaths(string prefix)
		{
			List<string> paths = new List<string>();
			foreach (string k in Prefabs().Keys)
			{
				if (k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && k.IndexOf('.', prefix.Length) < 0)
				{
					paths.Add(k);
				}
			}
			return paths;
		}

		// Prefabs.txt of the data folder, read once.
		static Dictionary<string, string[]> Prefabs()
		{
			if (s_prefabs == null || s_prefabsDataPath != Host.DataPath)
			{
				s_prefabsDataPath = Host.DataPath;
				s_prefabs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
				string file = Path.Combine(Host.DataPath, "Prefabs.txt");
				foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
				{
					int eq = line.IndexOf('=');
					if (eq > 0 && !line.TrimStart().StartsWith("#"))
					{
						s_prefabs[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					}
				}
			}
			return s_prefabs;
		}

		internal static Type FindType(string name)
		{
			if (s_types.TryGetValue(name, out Type found))
			{
				return found;
			}
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && (found == null || t.FullName == name))
					{
						found = t;
					}
				}
			}
			if (found != null)
			{
				s_types[name] = found;
			}
			return found;
		}
	}
}
