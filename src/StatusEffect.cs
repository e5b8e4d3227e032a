// Status effects of the battle: their table rows, the running effect on a character, strengths and vulnerabilities.
using UnityEngine;
using System;
using System.Collections.Generic;

// A row of the status effect table; effects chain through m_nextStatusEffect.
public class StatusEffectData : DatabaseObject
{
	public enum eStat
	{
		kDamage,
		kAttackSpeed,
		kWalkSpeed,
		kHealth,
	}

	public StatusType statusType;
	public eStat m_stat;
	public FixedPoint m_percent;			// P of the settings' stat alter formulas, or the share of the attacker's value dealt (per second over time)
	public FixedPoint m_duration;			// seconds
	public bool m_nonStacking;
	public bool m_primaryStatusEffect;
	public StatusEffectData m_nextStatusEffect;
	public string m_icon;
	public string m_secondaryIcon = string.Empty;
	public string m_description;			// language key, {0} the amount, {1} the seconds

	// A negative value comes from a friend (a heal, a buff).
	public static bool IsGood(Fixed32 value)
	{
		return value.rawValue < 0;
	}

	// What a stat altering effect multiplies the stat by: the settings' buff or debuff formula of P = m_percent.
	public FixedPoint StatFactor(bool good)
	{
		GameSettings gs = BridafenGlobalVariables.s_globalVariables.m_gameSettings;
		Dictionary<string, Fixed32> vars = new Dictionary<string, Fixed32>();
		vars.Add("P", m_percent);
		return BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(good ? gs.m_statAlterBuffFormula : gs.m_statAlterDebuffFormula, vars);
	}

	// The effect's size: the percent a stat changes by, or the points dealt.
	public Fixed32 Amount(Fixed32 value)
	{
		if (statusType == StatusType.kStatAltering)
		{
			return FixedPoint.Abs(StatFactor(IsGood(value)) - FixedPoint.One) * 100;
		}
		return FixedPoint.Abs(value) * m_percent;
	}

	public string UiIconString(Fixed32 value = default(Fixed32))
	{
		return m_icon;
	}

	public string UiSecondaryIcon(Fixed32 value = default(Fixed32))
	{
		return m_secondaryIcon ?? string.Empty;
	}

	public string UiLabelString(Fixed32 value)
	{
		string amount = Amount(value).ToInt().ToString();
		if (statusType == StatusType.kStatAltering)
		{
			return (IsGood(value) ? "+" : "-") + amount + "%";
		}
		return amount;
	}

	public string UiDescriptionString(Fixed32 value)
	{
		return string.Format(IdolLanguage.Get(m_description), Amount(value).ToInt(), m_duration.ToInt());
	}
}

// An effect running on a character, from the board's pool.
public class StatusEffect
{
	public bool m_initialized;
	public StatusEffectData statusEffectData;
	Fixed32 m_value;
	FixedPoint m_timeLeft;

	public void InitEffect(StatusEffectData data, Fixed32 value)
	{
		statusEffectData = data;
		m_value = value;
		m_timeLeft = data.m_duration;
		m_initialized = true;
		BridafenGameBoard.s_gameBoard.m_activeStatus.Add(this);
	}

	public bool IsGoodStatusEffect()
	{
		return StatusEffectData.IsGood(m_value);
	}

	// Alters the character's instance stats (they are reset before every effect is applied again).
	public void ApplyEffect(BridafenCharacter character)
	{
		StatusEffectData data = statusEffectData;
		if (data.statusType == StatusType.kBonusDamage)
		{
			character.m_damage += data.Amount(m_value);
		}
		if (data.statusType != StatusType.kStatAltering)
		{
			return;
		}
		FixedPoint factor = data.StatFactor(IsGoodStatusEffect());
		switch (data.m_stat)
		{
		case StatusEffectData.eStat.kDamage:
			character.m_damage *= factor;
			break;
		case StatusEffectData.eStat.kAttackSpeed:
			character.m_attacksPerSec.m_aps = character.m_attacksPerSec.m_aps * factor;
			break;
		case StatusEffectData.eStat.kWalkSpeed:
			character.m_walkMultiplier *= factor;
			character.m_walkSpeed *= factor;
			break;
		case StatusEffectData.eStat.kHealth:
			character.m_baseHealth *= factor;
			if (character.m_health > character.m_baseHealth)
			{
				character.m_health = character.m_baseHealth;
			}
			break;
		}
	}

	// One tick: damage (or heal) over time; false once the effect is over.
	public bool UpdateEffect(BridafenCharacter character)
	{
		if (!m_initialized)
		{
			return false;
		}
		FixedPoint dt = TickManager.deltaTimeFP;
		if (statusEffectData.statusType == StatusType.kDamageOverTime && !character.IsDeadOrDying())
		{
			Fixed32 points = statusEffectData.Amount(m_value) * dt;
			character.Damaged(IsGoodStatusEffect() ? -points : points, Fixed2.Zero, null, FixedPoint.One, false, false, FixedPoint.One);
		}
		m_timeLeft -= dt;
		if (m_timeLeft.rawValue <= 0)
		{
			EndEffect();
			return false;
		}
		return true;
	}

	public void EndEffect()
	{
		if (m_initialized && BridafenGameBoard.s_gameBoard != null)
		{
			BridafenGameBoard.s_gameBoard.ReleaseStatus(this);
		}
		m_initialized = false;
	}
}

// A character's strengths, vulnerabilities or resistances: a list of affinities ("Fire,Ice").
public class StrengthVulnerability
{
	List<string> m_values = new List<string>();

	public string m_valuesStr
	{
		get { return string.Join(",", m_values.ToArray()); }
		set
		{
			m_values.Clear();
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			foreach (string s in value.Split(','))
			{
				string v = s.Trim().ToLowerInvariant();
				if (v.Length > 0 && v != "none")
				{
					m_values.Add(v);
				}
			}
		}
	}

	// Read from a table as its list.
	public static implicit operator StrengthVulnerability(string valuesStr)
	{
		StrengthVulnerability sv = new StrengthVulnerability();
		sv.m_valuesStr = valuesStr;
		return sv;
	}

	public int NumIntersect(StrengthVulnerability other)
	{
		int count = 0;
		for (int i = 0; other != null && i < m_values.Count; i++)
		{
			if (other.m_values.Contains(m_values[i]))
			{
				count++;
			}
		}
		return count;
	}
}
