// Stands in for Unity's PlayerPrefs: kept in memory and in a JSON file in the device's storage (Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object s_lock = new object();
		static Store s_store;
		static string s_storeFile;

		static string FilePath
		{
			get
			{
				return Path.Combine(Application.persistentDataPath, "playerprefs.json");
			}
		}

		static Store Prefs
		{
			get
			{
				string file = FilePath;
				if (s_store == null || s_storeFile != file)
				{
					s_storeFile = file;
					s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				}
				return s_store;
			}
		}

		/// <summary>
		/// Each set writes the whole file at once, unlike Unity, which keeps changes in memory
		/// until Save is called or the application quits.
		/// </summary>
		static void Set<T>(Dictionary<string, T> values, string key, T value)
		{
			lock (s_lock)
			{
				Remove(key);
				values[key] = value;
				Save();
			}
		}

		static void Remove(string key)
		{
			Prefs.Ints.Remove(key);
			Prefs.Floats.Remove(key);
			Prefs.Strings.Remove(key);
		}

		static T Get<T>(Dictionary<string, T> values, string key, T defaultValue)
		{
			lock (s_lock)
			{
				return values.TryGetValue(key, out T value) ? value : defaultValue;
			}
		}

		public static void SetInt(string key, int value) { Set(Prefs.Ints, key, value); }
		public static void SetFloat(string key, float value) { Set(Prefs.Floats, key, value); }
		public static void SetString(string key, string value) { Set(Prefs.Strings, key, value ?? ""); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(Prefs.Ints, key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(Prefs.Floats, key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(Prefs.Strings, key, defaultValue); }

		// Written through a file of this process's own, then moved over the prefs file.
		public static void Save()
		{
			lock (s_lock)
			{
				string file = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
				string temp = file + "." + Environment.ProcessId + ".tmp";
				File.WriteAllText(temp, JsonSerializer.Serialize(Prefs));
				File.Move(temp, file, true);
			}
		}
	}
}
