/*
 * Holds one minion's static stats and derives level-scaled values from a packed level array.
 * FindParent links evolution records. The Calc methods walk that link recursively, reading levels
 * through GetLevel and adding a share of each pre-evolution's total to this record's base.
 * GetPowerName turns the first configured power string into a display label.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MinionStatData : StatData
{
	public int m_charType = 1;
	public string m_displayName;
	public string m_nextEvolution;
	public string m_minionPassivePower = String.Empty;
	public string m_minionPushTriggerPower = String.Empty;
	public string m_minionDeathTriggerPower = String.Empty;

	public int m_rarity;
	public int m_evolution = 0;
	public int m_maxLevel = 0;

	public FixedPoint m_walkSpeed;
    

	// modifiers from leveling
	public Fixed32 m_baseHealth;
    public FixedPoint m_baseHealthDiff;

	public Fixed32 m_baseAttack;
    public FixedPoint m_baseAttackDiff;

	public FixedPoint m_baseAttSpeed;
	public FixedPoint m_baseAttSpeedDiff;

	public FixedPoint m_sellMod = 2;
	public FixedPoint m_minRange;
	public FixedPoint m_maxRange;
	public FixedPoint m_attackDelay;
	public FixedPoint m_attackRepeatDelay;

	public int m_attackRepeat = 0;


	public string m_description;
    public int m_reward;
    public int m_collectionID;
    public int m_collectionIndex;
    public bool m_active = false;


    public FixedPoint m_baseTime;
    public FixedPoint m_baseTimeDiff;
    public FixedPoint m_baseStartTime;
    public FixedPoint m_baseStartTimeDiff;
    public int m_cost = 0;
	
    /// <summary>
    /// Points to the record whose m_nextEvolution names this one and is set by FindParent running
    /// on that record. When it is null, the Calc methods use only this record's base and level.
    /// </summary>
    public MinionStatData m_parent = null;

	/// <summary>
	/// Searches backward from start - 1, then forward from start + 1, and never examines index
	/// start itself. The first entry whose ID equals m_nextEvolution gets this record as its
	/// m_parent, and no match changes nothing. Every element is cast to MinionStatData.
	/// </summary>
	public void FindParent(List<DatabaseObject> list, int start)
	{
		for (int i = start - 1; i >= 0; i--)
		{
			MinionStatData m = (MinionStatData)list[i];
			if (m.ID.Equals(m_nextEvolution))
			{
				m.m_parent = this;
				return;
			}
		}
		int count = list.Count;
		for (int i = start + 1; i < count; i++)
		{
			MinionStatData m = (MinionStatData)list[i];
			if (m.ID.Equals(m_nextEvolution))
			{
				m.m_parent = this;
				return;
			}
		}
	}

	/// <summary>
	/// Two levels share each byte: even indexes read the high nibble and odd ones the low nibble.
	/// So idx 4 reads bits[2] &gt;&gt; 4 and idx 5 reads bits[2] &amp; 15, giving values from 0 to
	/// 15.
	/// </summary>
	public int GetLevel(byte[] bits, int idx)
	{
		if (idx % 2 == 0)
			return (int)bits[idx / 2] >> 4;
		else
			return (int)bits[(idx - 1) / 2] & 15;
	}

	/// <summary>
	/// Returns the attack at the level in slot idx and writes to bs that value minus this record's
	/// own level bonus. A pre-evolution total adds 0.1 of itself when its slot's level is 5, and
	/// 0.05 otherwise. Example: base 100, diff 50, level 3, parents totalling 120 at levels 5 and 2
	/// give lhs 12, rhs 6, bs 118 and a result of 148.
	/// </summary>
	public Fixed32 CalcAttack(byte[] bits, int idx, ref Fixed32 bs)
	{
		Fixed32 lhs = Fixed32.Zero;
		Fixed32 rhs = Fixed32.Zero;
		Fixed32 baseDmg = Fixed32.Zero;
		if (m_parent != null)
		{
			// Both branches recurse into the same m_parent record with different level slots. With
			// m_evolution 3, jump is 4 and the slots are idx + 1 and idx + 4. The parents' own bs
			// values land in baseDmg and are discarded.
			int jump = (int)Mathf.Pow(2, m_evolution - 1);
			lhs = m_parent.CalcAttack(bits, idx + 1, ref baseDmg);
			rhs = m_parent.CalcAttack(bits, idx + jump, ref baseDmg);
			int p1Level = GetLevel(bits, idx + 1);
			int p2Level = GetLevel(bits, idx + jump);
			lhs = lhs * (p1Level == 5 ? Fixed32.Point1 : (Fixed32)FixedPoint.FromHundreths(5));
			rhs = rhs * (p2Level == 5 ? Fixed32.Point1 : (Fixed32)FixedPoint.FromHundreths(5));
		}
		
		int level = GetLevel(bits, idx);
		Fixed32 dmg = (Fixed32)((m_baseAttackDiff / 5) * level);
		bs = m_baseAttack + lhs + rhs;	
		return bs + dmg;
	}
	
	/// <summary>
	/// Uses the same recursion and weighting as CalcAttack on m_baseHealth and m_baseHealthDiff.
	/// </summary>
	public Fixed32 CalcHealth(byte[] bits, int idx, ref Fixed32 bs)
	{
		Fixed32 lhs = Fixed32.Zero;
		Fixed32 rhs = Fixed32.Zero;
		Fixed32 baseDmg = Fixed32.Zero;
		if (m_parent != null)
		{
			int jump = (int)Mathf.Pow(2, m_evolution - 1);
			lhs = m_parent.CalcHealth(bits, idx + 1, ref baseDmg);
			rhs = m_parent.CalcHealth(bits, idx + jump, ref baseDmg);
			int p1Level = GetLevel(bits, idx + 1);
			int p2Level = GetLevel(bits, idx + jump);
			lhs = lhs * (p1Level == 5 ? Fixed32.Point1 : (Fixed32)FixedPoint.FromHundreths(5));
			rhs = rhs * (p2Level == 5 ? Fixed32.Point1 : (Fixed32)FixedPoint.FromHundreths(5));
		}
		
		int level = GetLevel(bits, idx);
		Fixed32 dmg = (Fixed32)((m_baseHealthDiff / 5) * level);
		bs = m_baseHealth + lhs + rhs;	
		return bs + dmg;
	}
	
	/// <summary>
	/// Uses the same scheme on m_baseAttSpeed and m_baseAttSpeedDiff, entirely in FixedPoint.
	/// </summary>
	public FixedPoint CalcSpeed(byte[] bits, int idx, ref FixedPoint bs)
	{
		FixedPoint lhs = FixedPoint.Zero;
		FixedPoint rhs = FixedPoint.Zero;
		FixedPoint baseDmg = FixedPoint.Zero;
		if (m_parent != null)
		{
			int jump = (int)Mathf.Pow(2, m_evolution - 1);
			lhs = m_parent.CalcSpeed(bits, idx + 1, ref baseDmg);
			rhs = m_parent.CalcSpeed(bits, idx + jump, ref baseDmg);
			int p1Level = GetLevel(bits, idx + 1);
			int p2Level = GetLevel(bits, idx + jump);
			lhs = lhs * (p1Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
			rhs = rhs * (p2Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
		}
		
		int level = GetLevel(bits, idx);
		FixedPoint dmg = (m_baseAttSpeedDiff / (FixedPoint)5) * level;

		bs = m_baseAttSpeed + lhs + rhs;	
		return bs + dmg;
	}



	/// <summary>
	/// Uses the same scheme on m_baseTime and m_baseTimeDiff.
	/// </summary>
	public FixedPoint CalcTime(byte[] bits, int idx, ref FixedPoint bs)
	{
		FixedPoint lhs = FixedPoint.Zero;
		FixedPoint rhs = FixedPoint.Zero;
		FixedPoint baseDmg = FixedPoint.Zero;
		if (m_parent != null)
		{
			int jump = (int)Mathf.Pow(2, m_evolution - 1);
			lhs = m_parent.CalcTime(bits, idx + 1, ref baseDmg);
			rhs = m_parent.CalcTime(bits, idx + jump, ref baseDmg);
			int p1Level = GetLevel(bits, idx + 1);
			int p2Level = GetLevel(bits, idx + jump);
			lhs = lhs * (p1Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
			rhs = rhs * (p2Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
		}

		int level = GetLevel(bits, idx);
		FixedPoint dmg = (m_baseTimeDiff / (FixedPoint)5) * level;

		bs = m_baseTime + lhs + rhs;
		return bs + dmg;
	}



	/// <summary>
	/// Uses the same scheme on m_baseStartTime and m_baseStartTimeDiff.
	/// </summary>
	public FixedPoint CalcStartTime(byte[] bits, int idx, ref FixedPoint bs)
	{
		FixedPoint lhs = FixedPoint.Zero;
		FixedPoint rhs = FixedPoint.Zero;
		FixedPoint baseDmg = FixedPoint.Zero;
		if (m_parent != null)
		{
			int jump = (int)Mathf.Pow(2, m_evolution - 1);
			lhs = m_parent.CalcStartTime(bits, idx + 1, ref baseDmg);
			rhs = m_parent.CalcStartTime(bits, idx + jump, ref baseDmg);
			int p1Level = GetLevel(bits, idx + 1);
			int p2Level = GetLevel(bits, idx + jump);
			lhs = lhs * (p1Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
			rhs = rhs * (p2Level == 5 ? FixedPoint.Point1 : FixedPoint.FromHundreths(5));
		}

		int level = GetLevel(bits, idx);
		FixedPoint dmg = (m_baseStartTimeDiff / (FixedPoint)5) * level;

        bs = m_baseStartTime + lhs + rhs;
		return bs + dmg;
	}


	/// <summary>
	/// Checks the passive, push-trigger and death-trigger powers in that order. The first one that
	/// is non-empty and not "none" in any casing decides the result. Substring checks run in the
	/// order written, so a push power containing both "bubble" and "aura" reads as Invincibility.
	/// An unmatched name is returned in its original casing, and "None" is returned when no power
	/// qualifies.
	/// </summary>
	public string GetPowerName()
	{
		if (!string.IsNullOrEmpty(m_minionPassivePower))
		{
			string lowerPower = m_minionPassivePower.ToLower();
			if (lowerPower != "none")
			{
				if (lowerPower.Contains("targetpriority"))
				{
					return "Focus Fire";
				}
				else if (lowerPower.Contains("aura"))
				{
					return "Passive Aura";
				}
				else
				{
					return m_minionPassivePower;
				}
			}
		}

		if (!string.IsNullOrEmpty(m_minionPushTriggerPower))
		{
			string lowerPower = m_minionPushTriggerPower.ToLower();
			if (lowerPower != "none")
			{
				if (lowerPower.Contains("bubble"))
				{
					return "Invincibility";
				}
				else if (lowerPower.Contains("aura"))
				{
					return "Activated Aura";
				}
				else if (lowerPower.Contains("taunt"))
				{
					return "Taunt";
				}
				else if (lowerPower.Contains("teleport"))
				{
					return "Dash";
				}
				else if (lowerPower.Contains("reflect"))
				{
					return "Reflect";
                }
                else if (lowerPower.Contains("cloak"))
                {
                    return "Invisibility";
				}
				else
				{
					return m_minionPushTriggerPower;
				}
			}
		}

		if (!string.IsNullOrEmpty(m_minionDeathTriggerPower))
		{
			string lowerPower = m_minionDeathTriggerPower.ToLower();
			if (lowerPower != "none")
			{
				if (lowerPower.Contains("aoe"))
				{
					return "Area Damage";
				}
				else
				{
					return m_minionDeathTriggerPower;
				}
			}
		}
		
		return "None";
	}
}
