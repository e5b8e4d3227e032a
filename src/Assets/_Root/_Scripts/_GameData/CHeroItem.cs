// A hero the player owns: a row of the player's "Heroes" table, its stats computed from its HeroData and level.
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CHeroItem : PersistentDataObject
{
	public const int c_maxLevel = 5;

	// filled from the server by name
	public int m_defID;
	public int m_level;
	public bool m_newHero;
	// an evolved hero's share of its parents' stats, in hundredths of a point
	public Fixed32 m_bonusAttack;
	public Fixed32 m_bonusHealth;
	public FixedPoint m_bonusSpeed;

	public bool m_evolvable;
	public HeroData m_data;
	public RalveZo.HeroPreview m_previewData;

	// computed by CalcHeroValues
	public Fixed32 m_baseAttack;
	public Fixed32 m_attack;
	public Fixed32 m_baseHealth;
	public Fixed32 m_health;
	public FixedPoint m_baseSpeed;
	public FixedPoint m_attSpeed;

	public int Level
	{
		get { return CalcLevel(); }
	}

	public bool Upgradeable
	{
		get { return Level < c_maxLevel; }
	}

	// In the player's current hero deck (the heroes he camps).
	public bool Camped
	{
		get
		{
			CPlayer player = BridafenGlobalVariables.s_globalVariables != null ? BridafenGlobalVariables.s_globalVariables.Player : null;
			return player != null && player.CurrentHeroDeck != null && player.CurrentHeroDeck.InDeck(m_id);
		}
	}

	public Fixed32 dps
	{
		get { return CalcDPS(m_attack, m_attSpeed); }
	}

	public static Fixed32 CalcDPS(Fixed32 attack, FixedPoint speed)
	{
		GameSettings gs = BridafenGlobalVariables.s_globalVariables.m_gameSettings;
		return attack * FixedPoint.Lerp(gs.m_minSpeed, gs.m_maxSpeed, speed * FixedPoint.FromThousandths(1));
	}

	public int CalcLevel()
	{
		return Mathf.Clamp(m_level, 0, c_maxLevel);
	}

	public virtual void SetupData()
	{
		m_data = FindHeroData(m_defID);
		if (m_data == null)
		{
			Debug.LogError("CHeroItem " + m_id + ": no hero " + m_defID);
			return;
		}
		if (CStaticDataCache.Singleton != null && CStaticDataCache.Singleton.m_previewHeroes != null)
		{
			m_previewData = CStaticDataCache.Singleton.FindPreviewData(m_defID);
		}
		CalcHeroValues();
	}

	public static HeroData FindHeroData(int defID)
	{
		return StaticDatatableManager.Singleton.GeTableObjPtrByKey("HeroDefs", defID) as HeroData;
	}

	// Stats at the hero's level: each of the c_maxLevel levels adds a fifth of the data's spread; an evolved hero adds its parents' share.
	public void CalcHeroValues()
	{
		if (m_data == null)
		{
			return;
		}
		int level = CalcLevel();
		m_baseAttack = m_data.m_baseAttack;
		m_baseHealth = m_data.m_baseHealth;
		m_baseSpeed = m_data.m_baseAttSpeed;
		m_attack = m_baseAttack + m_data.m_baseAttackDiff * level / c_maxLevel + m_bonusAttack * FixedPoint.FromHundreths(1);
		m_health = m_baseHealth + m_data.m_baseHealthDiff * level / c_maxLevel + m_bonusHealth * FixedPoint.FromHundreths(1);
		m_attSpeed = m_baseSpeed + m_data.m_baseAttSpeedDiff * level / c_maxLevel + m_bonusSpeed * FixedPoint.FromHundreths(1);
	}

	// Blue cubes the hero is worth when shredded: the settings' formula of rarity, evolution and level.
	public int GetShredValue()
	{
		return CalcShredValue(m_data.m_rarity, m_data.m_evolution, CalcLevel());
	}

	public static int CalcShredValue(int rarity, int evolution, int level)
	{
		Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
		dict.Add("R", rarity);
		dict.Add("E", evolution);
		dict.Add("LVL", level);
		return BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_shredFormula, dict).ToInt();
	}

	// Takes the server's new state of this hero (after a fusion).
	public void Copy(CHeroItem other)
	{
		m_id = other.m_id;
		m_defID = other.m_defID;
		m_level = other.m_level;
		m_bonusAttack = other.m_bonusAttack;
		m_bonusHealth = other.m_bonusHealth;
		m_bonusSpeed = other.m_bonusSpeed;
		SetupData();
	}
}
