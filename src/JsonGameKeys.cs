/*
 * Stores named float, int and string values as text in one dictionary and writes them out as a
 * flat object with every value quoted, either to a file or to PlayerPrefs. Setters overwrite an
 * existing key or add a new one. Getters parse the stored text and fall back to the default when
 * the key is missing or the text does not parse. The increment and comparison helpers go through
 * the same parsing, so a stored value that is not numeric counts as 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class JsonGameKeys {
	private const int BUILDER_CAPACITY = 2000;
	
	/// <summary>
	/// Values are kept as text from ToString, which uses the current culture, and are read back
	/// with TryParse under that same culture.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, string> m_data = new System.Collections.Generic.Dictionary<string, string>();

	public void SetFloat(string key, float val)
	{
		string valAsString = val.ToString();
		
		if (m_data.ContainsKey(key)) {
			m_data[key] = valAsString;
		}
		else {
			m_data.Add(key, valAsString);
		}
	}
	
	public void SetInt(string key, int val)
	{
		string valAsString = val.ToString();
		
		if (m_data.ContainsKey(key)) {
			m_data[key] = valAsString;
		}
		else {
			m_data.Add(key, valAsString);
		}
	}

	public void SetString(string key, string v)
	{
		if (m_data.ContainsKey(key)) {
			m_data[key] = v;
		}
		else {
			m_data.Add(key, v);
		}
	}

	public float GetFloat(string key, float defaultVal)
	{
		float result;
		if (m_data.ContainsKey(key) && float.TryParse(m_data[key], out result)) {
			return result;
		}
		return defaultVal;
	}
	
	public int GetInt(string key, int defaultVal)
	{
		int result;
		if (m_data.ContainsKey(key) && Int32.TryParse(m_data[key], out result)) {
			return result;
		}
		return defaultVal;
	}
	
	public string GetString(string key, string defaultVal)
	{
		if (m_data.ContainsKey(key)) {
			return m_data[key];
		}
		return defaultVal;
	}
	
	public void IncFloat(string key, float amount)
	{
		if (m_data.ContainsKey (key)) {
			// A stored value that fails to parse is treated as 0, so "abc" incremented by 2
			// becomes "2".
			float val = GetFloat (key, 0.0f);
			val += amount;
			m_data[key] = val.ToString();
		}
		else {
			m_data.Add (key, amount.ToString());
		}
	}
	
	public void IncInt(string key, int amount)
	{
		if (m_data.ContainsKey (key)) {
			int val = GetInt (key, 0);
			val += amount;
			m_data[key] = val.ToString();
		}
		else {
			m_data.Add (key, amount.ToString());
		}
	}

	public bool GreaterThan (string key, float v)
	{
		// A missing or unparsable key compares as 0.
		float val = GetFloat(key, 0.0f);
		return (val > v);
	}

	public bool LessThan (string key, float v)
	{
		float val = GetFloat(key, 0.0f);
		return (val < v);
	}

	public bool Equal (string key, float v, float tolerance)
	{
		float val = GetFloat(key, 0.0f);
		return (Mathf.Abs(val - v) <= tolerance);
	}	

	public bool SaveFile(string FileName)
	{
		StreamWriter output_file = new StreamWriter (File.Open (FileName, FileMode.Create));
		if ( output_file == null )
			return false;		
		output_file.WriteLine(ToJsonString());
		output_file.Close();
		return true;
	}
	
	public string ToJsonString()
	{
		StringBuilder sb = new StringBuilder(BUILDER_CAPACITY);
		sb.Append("{\n");
		int c = 0;
		foreach (KeyValuePair<string, string> pair in m_data) {
			sb.Append("    \"" + pair.Key + "\":\t\"" + pair.Value + "\"");
			// A comma goes after each entry except the last; with three keys, only the entries at
			// counters 0 and 1 get commas.
			if (c < m_data.Count - 1) {
				sb.Append(",");
			}
			sb.Append("\n");
			c++;
		}
		sb.Append("}\n");
		return sb.ToString();
	}
	
	public void SaveToPlayerData(string keyName)
	{
		PlayerPrefs.SetString(keyName, ToJsonString());
	}
}
