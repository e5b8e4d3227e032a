/*
 * Holds one creep's own stats as plain fields of its table row, on top of what StatData gives
 * every character.
 */
using UnityEngine;
using System;

// A creep's definition: a row of the DT_monsterDefs table.
public class MonsterStatData : StatData
{
	public string m_displayName;
	public string m_cardDescription;
	public int m_stars = 1;
	public int m_collectionID;
	/// <summary>
	/// MonsterCollectionTab skips a creep whose m_collectionIndex is not below the CollectionDef
	/// row count.
	/// </summary>
	public int m_collectionIndex;

	public Fixed32 m_minHealth;
	public Fixed32 m_minDamage;
	public FixedPoint m_walkSpeed;
	public FixedPoint m_minRange;
	public FixedPoint m_maxRange;
	public FixedPoint m_attackDelay;
	public FixedPoint m_attackRepeatDelay;
	public int m_attackRepeat = 0;
	public int m_reward;
}
