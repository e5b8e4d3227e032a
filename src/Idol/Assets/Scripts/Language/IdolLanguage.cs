/*
 * Loads the English strings into a dictionary on the first Has or Get; Restart drops them so the
 * next lookup reads the file again. Each line is split at its first '=' and trimmed, and blank
 * lines, '#' lines and lines without '=' are skipped; a repeated key keeps its last value.
 */
using UnityEngine;
using System.Collections.Generic;

// The game's words by key, read from the data folder's Language/<language>.txt ("key = value" a line, \n for a new line).
public static class IdolLanguage
{
	const string c_language = "en";
	static Dictionary<string, string> s_strings = null;

	public static void Initialize()
	{
		s_strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Language/" + c_language) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("IdolLanguage: no strings for " + c_language);
			return;
		}
		foreach (string line in asset.text.Split('\n'))
		{
			string l = line.Trim();
			int eq = l.IndexOf('=');
			if (l.Length == 0 || l[0] == '#' || eq < 0)
			{
				continue;
			}
			s_strings[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
	}

	public static void Restart()
	{
		s_strings = null;
	}

	public static bool Has(string key)
	{
		if (s_strings == null)
		{
			Initialize();
		}
		return s_strings.ContainsKey(key);
	}

	public static string Get(string key)
	{
		string value;
		if (Has(key) && s_strings.TryGetValue(key, out value))
		{
			return value;
		}
		// A missing key, or a missing file (the table stays empty), returns the key itself.
		Debug.LogWarning("IdolLanguage: missing string " + key);
		return key;
	}
}
