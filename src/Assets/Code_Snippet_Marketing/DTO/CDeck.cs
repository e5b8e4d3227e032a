/*
 * Stores one deck's item IDs in a list and exposes them through deckList as a comma-separated
 * string. Every mutator that changes the list sets m_needsSave so that callers know the deck must
 * be saved. The two factory methods build a deck with ID -1 and the default name, then append it
 * to the global player's hero or minion deck list. VerifyData removes every ID that matches no
 * m_id in the given item list and reports whether it removed any.
 */
using System;
using System.Collections.Generic;

public class CDeck : PersistentDataObject
{
	public const string c_newDeckName = "New!";
	
	public int m_deckID;
	public int m_playerID;
	
	string m_deckList;
	public int m_icon;

	public string m_deckName;
	
	public bool m_needsSave;
	
	public List<int> m_deckIDs = new List<int>();
	
	/// <summary>
	/// m_icon indexes this array; IconName falls back to "icon_hit" when the index is past its end.
	/// </summary>
	public string[] s_iconList = new string[]
	{
		"icon_metal",
		"icon_nature",
		"icon_spirit",
		"fire_small",
		"ice_small",
		"icon_hit",
		"icon_range",
		"icon_help"
	};
	
	public string deckList
	{
		set
		{
			// The list is cleared before parsing, and any exception is swallowed. "3,x,5" leaves
			// [3], because parsing stops at "x". An empty string or null leaves the list empty.
			try
			{
				m_deckIDs.Clear();
				
				string[] singleID = value.Split(',');
				
				for(int i = 0; i < singleID.Length; i++)
				{
					m_deckIDs.Add(Convert.ToInt32(singleID[i]));
				}
			}
			catch (Exception)
			{
			}
		}
		
		get
		{
			string retVal = string.Empty;
			
			for(int i = 0; i < m_deckIDs.Count; i++)
			{
				retVal += m_deckIDs[i].ToString() + ",";
			}
			
			// Removes the trailing comma left by the loop, so [3,5] gives "3,5" and an empty list
			// gives "".
			retVal = retVal.TrimEnd(',');
			
			return retVal;
		}
	}
	
	public string IconName
	{
		get
		{
			if(m_icon < s_iconList.Length)
			{
				return s_iconList[m_icon];
			}
			
			return "icon_hit";
		}
	}
	
	public static CDeck CreateNewHeroDeck()
	{
		CDeck retDeck = new CDeck();
		// A new deck starts with ID -1, icon 0 and the "New!" name, and it is flagged for saving
		// after it is added to the player.
		retDeck.m_deckID = -1;
		retDeck.m_icon = 0;
		retDeck.m_deckName = CDeck.c_newDeckName;
		
		BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Add(retDeck);
		retDeck.m_needsSave = true;

		return retDeck;
	}
	
	public static CDeck CreateNewMinionDeck()
	{
		CDeck retDeck = new CDeck();
		retDeck.m_deckID = -1;
		retDeck.m_icon = 0;
		retDeck.m_deckName = CDeck.c_newDeckName;

		BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks.Add(retDeck);
		retDeck.m_needsSave = true;
		
		return retDeck;
	}
	
	public void AddToDeck(int id)
	{
		// Duplicates are ignored, so IDs added through this method appear only once, and
		// m_needsSave stays unchanged when the ID is already present.
		if(m_deckIDs != null)
		{
			for(int i = 0; i < m_deckIDs.Count; i++)
			{
				if(id == m_deckIDs[i])
				{
					//already in
					return;
				}
			}
		}
		
		m_needsSave = true;
		m_deckIDs.Add(id);
	}
	
	public void RemoveFromDeck(int id)
	{
		string newDeck = string.Empty;
		
		bool found = false;
		
		for(int i = 0; i < m_deckIDs.Count; i++)
		{
			if(id != m_deckIDs[i])
			{
				if(newDeck.Length > 0)
				{
					newDeck += ",";
				}
				
				newDeck += m_deckIDs[i];
			}
			else
			{
				found = true;
			}
		}
		
		// List.Remove drops only the first match; m_needsSave is set only when the ID was present.
		if(found)
		{
			m_needsSave = true;
			m_deckIDs.Remove(id);
		}
	}
	
	public void ClearCamp()
	{
		m_deckIDs.Clear();
		m_needsSave = true;
	}
	
	public bool InDeck(int id)
	{
		for(int i = 0; i < m_deckIDs.Count; i++)
		{
			if(id == m_deckIDs[i])
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool VerifyData(List<CHeroItem> items)
	{
		bool bInvalidationMade = false;
		
		for(int i = 0; i < m_deckIDs.Count; i++)
		{
			bool bFound = false;
			
			int id = m_deckIDs[i];
			
			for(int j = 0; j < items.Count; j++)
			{
				// Scans every item without stopping early; any single match counts as found.
				bFound |= items[j].m_id == id;
			}
			
			if(!bFound)
			{
				// Removing shifts the later IDs left, so i-- makes the next pass check the ID that
				// moved into this slot. For [4,7,9] with 7 missing, 7 is removed at index 1, i
				// goes back to 0 and then to 1, and 9 is checked.
				m_deckIDs.Remove(id);
				i--;
				m_needsSave = true;
				bInvalidationMade = true;
			}
		}
		
		return bInvalidationMade;
	}
	
	public bool VerifyData(List<CMinionItem> items)
	{
		bool bInvalidationMade = false;
		
		for(int i = 0; i < m_deckIDs.Count; i++)
		{
			bool bFound = false;
			
			int id = m_deckIDs[i];
			
			for(int j = 0; j < items.Count; j++)
			{
				bFound |= items[j].m_id == id;
			}
			
			if(!bFound)
			{
				m_deckIDs.Remove(id);
				i--;
				m_needsSave = true;
				bInvalidationMade = true;
			}
		}
		
		return bInvalidationMade;
	}
}
