/*
 * Keeps the static tables as raw JSON rows cached under StaticData/ with a versions index, and
 * builds typed row objects from them only when a table is first read. LoadVersions reads the index
 * kept on the device, then CheckVersions downloads each table whose server version is newer,
 * saving rows and index as it goes, and Finish reports the result to the start callback. Lookups
 * go through Rows, which reads a table's file when its rows are not in memory and builds its
 * objects from the stored type name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// The game's static tables (heroes, minions, monsters, collections, rewards...). Each is kept on the device
// with its version (CFileWriter); CheckVersions asks the game server for its versions, downloads each table
// it has newer, then answers the start callback by SendMessage.
public class StaticDatatableManager : MonoBehaviour
{
	const string c_cacheFolder = "StaticData/";
	const string c_versionsFile = c_cacheFolder + "Versions.json";

	/// <summary>
	/// m_rowData holds the decoded JSON rows and m_rows the objects made from them; either stays
	/// null until needed.
	/// </summary>
	class DataTable
	{
		public string m_name;
		public string m_typeName;
		public int m_version;
		public ArrayList m_rowData;
		public List<DatabaseObject> m_rows;
	}

	static StaticDatatableManager s_instance = null;
	public static StaticDatatableManager Singleton { get { return s_instance; } }

	Dictionary<string, DataTable> m_tables = new Dictionary<string, DataTable>();
	GameObject m_callbackObject;
	string m_okMessage;
	string m_failMessage;

	public static void Create(GameObject go)
	{
		if (s_instance == null)
		{
			// Only the first call adds the component; later calls keep that instance whatever
			// object they pass.
			s_instance = go.AddComponent<StaticDatatableManager>();
		}
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	public void SetStartCallback(GameObject go, string okMessage, string failMessage)
	{
		// If no callback object is set before Finish runs, the result is reported to no one.
		m_callbackObject = go;
		m_okMessage = okMessage;
		m_failMessage = failMessage;
	}

	// The tables kept on the device, with their versions.
	public void LoadVersions()
	{
		// Versions.json is an array of table, type and version entries; an entry whose JSON file
		// is gone is dropped, so CheckVersions downloads that table again.
		m_tables.Clear();
		if (!CFileWriter.FileExists(c_versionsFile))
		{
			return;
		}
		ArrayList versions = MiniJSON.jsonDecode(CFileWriter.LoadText(c_versionsFile)) as ArrayList;
		for (int i = 0; versions != null && i < versions.Count; ++i)
		{
			Hashtable ht = versions[i] as Hashtable;
			DataTable table = new DataTable();
			table.m_name = ht["table"].ToString();
			table.m_typeName = ht["type"].ToString();
			table.m_version = Convert.ToInt32(ht["version"]);
			if (CFileWriter.FileExists(c_cacheFolder + table.m_name + ".json"))
			{
				m_tables[table.m_name] = table;
			}
		}
	}

	public void CheckVersions(string serverURL)
	{
		StartCoroutine(CR_CheckVersions(serverURL));
	}

	IEnumerator CR_CheckVersions(string serverURL)
	{
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		yield return StartCoroutine(WWWManager.Singleton.CR_WWWRequest(serverURL + "GetStaticDataVersions.php", new WWWForm(), ri));

		// Any status other than 1 ends the check at once.
		if (ri.m_status != 1)
		{
			Finish(false);
			yield break;
		}

		List<Hashtable> serverTables = new List<Hashtable>();
		for (int i = 0; i < ri.m_results.Count; ++i)
		{
			Hashtable ht = ri.m_results[i] as Hashtable;
			if (ht.ContainsKey("table"))
			{
				serverTables.Add(ht);
			}
		}

		int downloaded = 0;
		for (int i = 0; i < serverTables.Count; ++i)
		{
			string name = serverTables[i]["table"].ToString();
			int version = Convert.ToInt32(serverTables[i]["version"]);
			DataTable table;
			// A device version at or above the server's keeps the cached table: with 3 on the
			// device, server version 3 is skipped and server version 4 is downloaded.
			if (m_tables.TryGetValue(name, out table) && table.m_version >= version)
			{
				continue;
			}

			WWWForm form = new WWWForm();
			form.AddField("table", name);
			ri = WWWManager.Singleton.GetWebRequestInstance();
			yield return StartCoroutine(WWWManager.Singleton.CR_WWWRequest(serverURL + "GetStaticData.php", form, ri));

			ArrayList rows = null;
			// When several results carry rows, the last one is taken.
			for (int j = 0; ri.m_status == 1 && j < ri.m_results.Count; ++j)
			{
				Hashtable ht = ri.m_results[j] as Hashtable;
				if (ht.ContainsKey("rows"))
				{
					rows = ht["rows"] as ArrayList;
				}
			}
			// One failed table ends the whole check; the tables already saved in this run stay on
			// the device.
			if (rows == null)
			{
				DebugConsole.LogError("Static data: table " + name + " could not be downloaded");
				Finish(false);
				yield break;
			}

			table = new DataTable();
			table.m_name = name;
			table.m_typeName = serverTables[i]["type"].ToString();
			table.m_version = version;
			table.m_rowData = rows;
			m_tables[name] = table;
			CFileWriter.SaveText(c_cacheFolder + name + ".json", MiniJSON.jsonEncode(rows));
			// The index is rewritten after each table, so a later break leaves it matching the
			// files already written.
			SaveVersions();
			++downloaded;
			DebugConsole.Log("Static data: downloaded " + name + " version " + version);
		}

		DebugConsole.Log("Static data: " + downloaded + " tables downloaded, " + (serverTables.Count - downloaded) + " up to date");
		Finish(true);
	}

	void SaveVersions()
	{
		ArrayList versions = new ArrayList();
		foreach (DataTable table in m_tables.Values)
		{
			Hashtable ht = new Hashtable();
			ht["table"] = table.m_name;
			ht["type"] = table.m_typeName;
			ht["version"] = table.m_version;
			versions.Add(ht);
		}
		CFileWriter.SaveText(c_versionsFile, MiniJSON.jsonEncode(versions));
	}

	void Finish(bool success)
	{
		// tables are rebuilt from their rows on first use
		foreach (DataTable table in m_tables.Values)
		{
			table.m_rows = null;
		}
		// Any table on the device turns a failure into success, so the game starts with the older
		// data.
		if (!success && m_tables.Count > 0)
		{
			DebugConsole.LogWarning("Static data: server versions unavailable, using the tables on the device");
			success = true;
		}
		if (m_callbackObject != null)
		{
			// DontRequireReceiver keeps a missing handler from logging an error.
			m_callbackObject.SendMessage(success ? m_okMessage : m_failMessage, SendMessageOptions.DontRequireReceiver);
		}
	}

	List<DatabaseObject> Rows(DataTable table)
	{
		if (table.m_rows == null)
		{
			if (table.m_rowData == null)
			{
				table.m_rowData = MiniJSON.jsonDecode(CFileWriter.LoadText(c_cacheFolder + table.m_name + ".json")) as ArrayList;
			}
			// A type name that does not resolve gives an empty list, which stays cached until the
			// next Finish clears it.
			Type type = Type.GetType(table.m_typeName);
			if (type == null)
			{
				DebugConsole.LogError("Static data: table " + table.m_name + " has unknown type " + table.m_typeName);
				table.m_rows = new List<DatabaseObject>();
			}
			else
			{
				table.m_rows = EditableDataObjectFactory.CreateTable(type, table.m_rowData);
			}
		}
		return table.m_rows;
	}

	public List<DatabaseObject> GetTable(string name)
	{
		DataTable table;
		if (!m_tables.TryGetValue(name, out table))
		{
			DebugConsole.LogError("Static data: no table " + name);
			return new List<DatabaseObject>();
		}
		return Rows(table);
	}

	public List<DatabaseObject> GetTableList(Type type)
	{
		foreach (DataTable table in m_tables.Values)
		{
			// The stored name may be short or namespace-qualified; the first match in dictionary
			// order wins.
			if (table.m_typeName == type.Name || table.m_typeName == type.FullName)
			{
				return Rows(table);
			}
		}
		return new List<DatabaseObject>();
	}

	public DatabaseObject GeTableObjPtr(string tableName, string id)
	{
		List<DatabaseObject> rows = GetTable(tableName);
		for (int i = 0; i < rows.Count; ++i)
		{
			if (rows[i].ID == id)
			{
				return rows[i];
			}
		}
		return null;
	}

	// the row of that ID in the tables of that type or of a type derived from it (StatData: heroes, minions, monsters)
	public DatabaseObject GeTableObjPtr(Type type, string id)
	{
		foreach (DataTable table in m_tables.Values)
		{
			// Tables whose type name does not resolve are skipped, and when the same ID is in
			// several tables, dictionary order decides which row is returned.
			Type rowType = Type.GetType(table.m_typeName);
			if (rowType == null || !type.IsAssignableFrom(rowType))
			{
				continue;
			}
			List<DatabaseObject> rows = Rows(table);
			for (int i = 0; i < rows.Count; ++i)
			{
				if (rows[i].ID == id)
				{
					return rows[i];
				}
			}
		}
		return null;
	}

	public DatabaseObject GeTableObjPtrByKey(string tableName, int key)
	{
		List<DatabaseObject> rows = GetTable(tableName);
		for (int i = 0; i < rows.Count; ++i)
		{
			if (rows[i].key == key)
			{
				return rows[i];
			}
		}
		return null;
	}

	public DatabaseObject GetTableObjPtrByField(string tableName, Type type, string fieldName, object value)
	{
		// A field name the type lacks leaves field null, so the loop never runs and null is
		// returned.
		System.Reflection.FieldInfo field = type.GetField(fieldName);
		List<DatabaseObject> rows = GetTable(tableName);
		for (int i = 0; field != null && i < rows.Count; ++i)
		{
			object v = field.GetValue(rows[i]);
			// Both sides are compared as invariant-culture strings, so an int field of 5 matches a
			// value of "5"; rows whose field is null never match.
			if (v != null && Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) == Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))
			{
				return rows[i];
			}
		}
		return null;
	}
}
