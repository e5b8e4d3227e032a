// Rewards: a level's settings and rewards (the LevelRewards table), and the reward tables (RewardDef, RewardDesc).
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelRewards : DatabaseObject
{
	public int m_mapID;
	public int m_campID;
	public int m_levelID;
	public string m_levelInfoKey;
	public int m_energy;
	public int m_blueCubes;
	public int m_reward1;
	public string m_campUnlocks;
	public string m_monsterAffinityStr;
	public int m_startGold = 50;
	public int m_hearts = 5;
	public FixedPoint m_timeBetweenWaves = 20;
	public FixedPoint m_waveTimeLength;
	public FixedPoint m_difficultyScale = FixedPoint.One;
	public FixedPoint m_difficultyPerWave = FixedPoint.Point3;
	public FixedPoint m_vulnerabilityPercentage = FixedPoint.Point2;
	public FixedPoint m_bonusVulnerabilityPercentage = FixedPoint.Point2;
}

// What a reward is called and shows.
public class RewardDef : DatabaseObject
{
	public string m_description;
	public string m_icon;
}

// What a reward gives: m_RewardType 'C' cubes, 'S' summon cubes, 'E' energy, 'H' heroes, 'G' gotcha, from the loot table m_TableID.
public class RewardDesc : DatabaseObject
{
	public int m_RewardID;
	public char m_RewardType;
	public int m_TableID;
	public int m_num;
}
