/*
 * Keeps the combat traits every character row shares, turns an affinity into its enum value and
 * sprite names, and looks the status effect up in the static tables only when it is first read.
 */
using UnityEngine;
using System;

// What every character definition row has (HeroData, MinionStatData, MonsterStatData): affinity, targets,
// status effect, strengths, vulnerabilities and resistances.
public class StatData : DatabaseObject
{
	public eAffinity m_affinity = eAffinity.kNone;
	public TargetType m_targetType = TargetType.kEnemy;
	public string m_statusEffectID = string.Empty;
	public StrengthVulnerability m_strengths = new StrengthVulnerability();
	public StrengthVulnerability m_vulnerabilities = new StrengthVulnerability();
	public StrengthVulnerability m_resistances = new StrengthVulnerability();

	private StatusEffectData m_statusEffect = null;

	// the first of the chain of status effects (HeroStatusEffects table) this character's attack applies
	public StatusEffectData statusEffect
	{
		get
		{
			// The lookup result is cached, but while it is null (no such row) each read searches
			// HeroStatusEffects again.
			if (m_statusEffect == null && !string.IsNullOrEmpty(m_statusEffectID))
			{
				m_statusEffect = StaticDatatableManager.Singleton.GeTableObjPtr("HeroStatusEffects", m_statusEffectID) as StatusEffectData;
			}
			return m_statusEffect;
		}
	}

	public eAffinity GetAffinity()
	{
		return m_affinity;
	}

	public static eAffinity GetAffinity(string affinity)
	{
		if (string.IsNullOrEmpty(affinity))
		{
			return eAffinity.kNone;
		}
		// The k prefix is added when missing and the parse ignores case, so "kx" and "X" name the
		// same member; anything that does not parse gives kNone.
		string name = affinity.StartsWith("k") ? affinity : "k" + affinity;
		eAffinity value;
		return Enum.TryParse<eAffinity>(name, true, out value) ? value : eAffinity.kNone;
	}

	public string GetAffinitySpriteName()
	{
		return GetAffinitySpriteName(m_affinity);
	}

	public string GetSmallAffinitySpriteName()
	{
		return GetSmallAffinitySpriteName(m_affinity);
	}

	public static string GetAffinitySpriteName(eAffinity affinity)
	{
		// Substring(1) drops the enum name's leading k, so kNone gives Icon_Affinity_None.
		return "Icon_Affinity_" + affinity.ToString().Substring(1);
	}

	public static string GetSmallAffinitySpriteName(eAffinity affinity)
	{
		return GetAffinitySpriteName(affinity) + "_Small";
	}
}
