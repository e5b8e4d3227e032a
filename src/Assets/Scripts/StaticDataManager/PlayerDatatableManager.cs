using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// The logged-in player's tables as the game server sends them ({"PlayerData": [...]}, {"Heroes": [...]}, ...):
// GetPlayer.php answers the player's own tables, GetSocial.php his friends, invitations and requests.
// Each table is kept as the server's rows and made into the game's objects when first asked for.
public class PlayerDatatableManager
{
	public delegate void LoadedPlayerCallback(bool success);

	static PlayerDatatableManager s_singleton = null;

	Dictionary<string, ArrayList> m_tables = new Dictionary<string, ArrayList>();
	Dictionary<string, IList> m_lists = new Dictionary<string, IList>();

	public static PlayerDatatableManager Singleton
	{
		get
		{
			if (s_singleton == null)
			{
				Create();
			}
			return s_singleton;
		}
	}

	// A new login starts with no tables.
	public static void Create()
	{
		s_singleton = new PlayerDatatableManager();
	}

	public IEnumerator LoadPlayer(LoadedPlayerCallback callback)
	{
		return CR_Load("GetPlayer.php", callback);
	}

	// Loaded again (a check-in's socialUpdate), the logged-in player's friends, invitations and requests follow.
	public IEnumerator LoadSocial(LoadedPlayerCallback callback)
	{
		return CR_Load("GetSocial.php", success =>
		{
			CPlayer player = BridafenGlobalVariables.s_globalVariables.Player;
			if (success && player != null)
			{
				player.UpdateFriends();
			}
			if (callback != null)
			{
				callback(success);
			}
		});
	}

	IEnumerator CR_Load(string script, LoadedPlayerCallback callback)
	{
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		WWWManager.Singleton.StartCoroutine(WWWManager.Singleton.CR_WWWRequest(IMGameFace.m_gameServerURL + script, new WWWForm(), ri));
		while (!ri.m_finished)
		{
			yield return null;
		}

		bool success = ri.m_status == WWWManager.SUCCESS && LoadPlayerData(ri.m_results);
		if (!success)
		{
			DebugConsole.LogError("PlayerDatatableManager: " + script + " failed\n" + ri.m_json);
		}
		if (callback != null)
		{
			callback(success);
		}
	}

	// Takes every table found in a server answer; false when it held none.
	public bool LoadPlayerData(ArrayList results)
	{
		bool found = false;
		for (int i = 0; results != null && i < results.Count; i++)
		{
			Hashtable ht = results[i] as Hashtable;
			if (ht == null)
			{
				continue;
			}
			foreach (DictionaryEntry entry in ht)
			{
				string name = entry.Key.ToString();
				ArrayList rows = entry.Value as ArrayList;
				if (rows == null && entry.Value is Hashtable)
				{
					rows = new ArrayList();
					rows.Add(entry.Value);
				}
				if (name == "status" || rows == null)
				{
					continue;
				}
				m_tables[name] = rows;
				m_lists.Remove(name);
				found = true;
			}
		}
		return found;
	}

	// The player's progress flag as the server keeps it ({"QuestFlags": [{name: value, ...}]}), else the given value.
	public int GetQuestFlag(string name, int otherwise)
	{
		ArrayList rows;
		Hashtable flags = m_tables.TryGetValue("QuestFlags", out rows) && rows.Count > 0 ? rows[0] as Hashtable : null;
		return flags != null && flags.ContainsKey(name) ? Convert.ToInt32(flags[name]) : otherwise;
	}

	// The table's objects; the same list until the table is loaded again (empty when the server sent none).
	public List<T> GetPersistenceList<T>(string name)
	{
		IList list;
		if (m_lists.TryGetValue(name, out list) && list is List<T>)
		{
			return (List<T>)list;
		}
		ArrayList rows;
		m_tables.TryGetValue(name, out rows);
		List<T> result = EditableDataObjectFactory.CreatePersistenceListType<T>(typeof(T), rows);
		m_lists[name] = result;
		return result;
	}
}
