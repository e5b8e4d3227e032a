using UnityEngine;
using System;
using System.Collections.Generic;

// A hero's definition: a row of the HeroDefs table (MinionStatData is its minion twin).
public class HeroData : StatData
{
	public int m_charType = 1;
	public string m_name;
	public string m_description;
	public string m_nextEvolution;

	public int m_rarity;
	public int m_evolution = 0;
	public int m_heartBonus = 0;

	// modifiers from leveling
	public Fixed32 m_baseHealth;
	public FixedPoint m_baseHealthDiff;

	public Fixed32 m_baseAttack;
	public FixedPoint m_baseAttackDiff;

	public FixedPoint m_baseAttSpeed;
	public FixedPoint m_baseAttSpeedDiff;

	public FixedPoint m_rangeMin;
	public FixedPoint m_rangeMax;
	public FixedPoint m_moneyScale = FixedPoint.One;

	public FixedPoint m_recoveryTime;
	public FixedPoint m_attackRecoveryTime;

	public int m_collectionID;
	public int m_collectionIndex;
	public bool m_active = false;

	public HeroData m_parent = null;

	// where the hero is placed on the board: melee camps, support camps (healers) or ranged camps
	public Spot.SpotLocation SpotType
	{
		get
		{
			if (m_charType == (int)eCharType.kMelee)
				return Spot.SpotLocation.Melee;
			if (m_charType == (int)eCharType.kHealer)
				return Spot.SpotLocation.Support;
			return Spot.SpotLocation.Ranged;
		}
	}

	// makes this hero the parent of the hero it evolves into (m_nextEvolution)
	public void FindParent(List<DatabaseObject> list, int start)
	{
		for (int i = start - 1; i >= 0; i--)
		{
			HeroData h = (HeroData)list[i];
			if (h.ID.Equals(m_nextEvolution))
			{
				h.m_parent = this;
				return;
			}
		}
		int count = list.Count;
		for (int i = start + 1; i < count; i++)
		{
			HeroData h = (HeroData)list[i];
			if (h.ID.Equals(m_nextEvolution))
			{
				h.m_parent = this;
				return;
			}
		}
	}
}
