// A minion the player owns: a row of the player's "Minions" table, its stats computed from its MinionStatData and level.
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CMinionItem : PersistentDataObject
{
	// filled from the server by name
	public int m_defID;
	public int m_level;
	public bool m_newMinion;

	public bool m_evolvable;
	public int m_playerIndex;
	public MinionStatData m_data;
	public RalveZo.MinionPreview m_previewData;

	// computed by CalcMinionValues
	public Fixed32 m_baseAttack;
	public Fixed32 m_attack;
	public Fixed32 m_baseHealth;
	public Fixed32 m_health;
	public FixedPoint m_baseSpeed;
	public FixedPoint m_attSpeed;
	public FixedPoint m_time;
	public FixedPoint m_startTime;
	public int m_waveCost;

	public int Level
	{
		get { return CalcLevel(); }
	}

	public bool Upgradeable
	{
		get { return Level < CHeroItem.c_maxLevel; }
	}

	// In the player's current minion deck.
	public bool Camped
	{
		get
		{
			CPlayer player = BridafenGlobalVariables.s_globalVariables != null ? BridafenGlobalVariables.s_globalVariables.Player : null;
			return player != null && player.CurrentMinionDeck != null && player.CurrentMinionDeck.InDeck(m_id);
		}
	}

	public Fixed32 dps
	{
		get { return CHeroItem.CalcDPS(m_attack, m_attSpeed); }
	}

	// The fusion experience the minion's level stands for (the settings' inverse fuse formula).
	public float XP
	{
		get
		{
			GameSettings gs = BridafenGlobalVariables.s_globalVariables.m_gameSettings;
			Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
			dict.Add("DIST", gs.m_rarityEvoXPTable[m_data.m_rarity - 1, m_data.m_evolution - 1]);
			dict.Add("LVL", CHeroItem.c_maxLevel);
			dict.Add("val", CalcLevel());
			return BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(gs.m_fuseInvFormula, dict).ToFloat();
		}
	}

	public int CalcLevel()
	{
		return Mathf.Clamp(m_level, 0, CHeroItem.c_maxLevel);
	}

	public void SetupData()
	{
		m_data = StaticDatatableManager.Singleton.GeTableObjPtrByKey("MinionDefs", m_defID) as MinionStatData;
		if (m_data == null)
		{
			Debug.LogError("CMinionItem " + m_id + ": no minion " + m_defID);
			return;
		}
		if (CStaticDataCache.Singleton != null && CStaticDataCache.Singleton.m_previewMinions != null)
		{
			m_previewData = CStaticDataCache.Singleton.FindMinionPreviewData(m_defID);
		}
		CalcMinionValues();
	}

	// Stats at the minion's level: each level adds a fifth of the data's spread.
	public void CalcMinionValues()
	{
		if (m_data == null)
		{
			return;
		}
		int level = CalcLevel();
		int max = CHeroItem.c_maxLevel;
		m_baseAttack = m_data.m_baseAttack;
		m_baseHealth = m_data.m_baseHealth;
		m_baseSpeed = m_data.m_baseAttSpeed;
		m_attack = m_baseAttack + m_data.m_baseAttackDiff * level / max;
		m_health = m_baseHealth + m_data.m_baseHealthDiff * level / max;
		m_attSpeed = m_baseSpeed + m_data.m_baseAttSpeedDiff * level / max;
		m_time = m_data.m_baseTime + m_data.m_baseTimeDiff * level / max;
		m_startTime = m_data.m_baseStartTime + m_data.m_baseStartTimeDiff * level / max;
		m_waveCost = m_data.m_cost;
	}

	public int GetShredValue()
	{
		return CHeroItem.CalcShredValue(m_data.m_rarity, m_data.m_evolution, CalcLevel());
	}

	public void Copy(CMinionItem other)
	{
		m_id = other.m_id;
		m_defID = other.m_defID;
		m_level = other.m_level;
		SetupData();
	}
}
