// An inventory item of the player (CPlayerItem derives from it), its stored record and its definition.
using UnityEngine;
using System;

public class BasePlayerItem : PersistentDataObject
{
	public virtual int m_itemID { get; set; }
	public virtual int m_itemType { get; set; }
	public virtual int m_count { get; set; }
	public virtual CommonStatic.CInventoryItemDef ItemDef { get; set; }
}

// The stored record behind a CPlayerItem.
public class CInvItem
{
	public int m_id;
	public int m_itemID;
	public int m_itemType;
	public int m_count;
	public CStaticDataCache.eShipSystemTypes m_system = CStaticDataCache.eShipSystemTypes.kNone;
	public int m_row;
	public int m_col;
	public DateTime m_timeStartedSlotting;
	public DateTime m_timeStartedUpgrading;
	public DateTime m_timeLastCollected;
	public int m_amount1Stored;
	public int m_amount2Stored;
}

namespace CommonStatic
{
	// What an inventory item is: its name, description and icon.
	public class CInventoryItemDef : DatabaseObject
	{
		public string m_name;
		public string m_description;
		public string m_spriteName;
	}
}
