// A side of a battle (its gold and health), and the achievements a battle reports for the player.
using UnityEngine;
using System;

public class PlayerData
{
	public int m_playerIndex;
	public int m_gold;
	public int m_scoreGold;			// gold earned in the battle (its score)
	public int m_health;
	public int m_startHealth;

	// Spending and the starting purse don't count toward the score.
	public void AddMoney(int amount, bool notScored = false)
	{
		m_gold += amount;
		if (!notScored && amount > 0)
		{
			m_scoreGold += amount;
		}
		BridafenGameboardUi ui = BridafenGameboardUi.Singleton();
		if (ui != null)
		{
			ui.UpdateMoney(m_gold, m_playerIndex);
		}
	}

	public void SetBaseHealth(int health)
	{
		m_health = health;
		m_startHealth = health;
		ShowHealth();
	}

	public void RemoveHealth(int amount)
	{
		m_health = Mathf.Max(0, m_health - amount);
		ShowHealth();
	}

	void ShowHealth()
	{
		BridafenGameboardUi ui = BridafenGameboardUi.Singleton();
		if (ui != null)
		{
			ui.UpdateHealth(m_health, m_playerIndex);
		}
	}
}

public class BridafenPlayer
{
	// Ids in the achievement table of what a battle counts.
	public enum eInGameAchievement
	{
		kKillSpiders = 30,
		kKillSkeletons = 31,
		kLich = 32,
		kDefeatBoss = 33,
		kBossDead = 34,
		kObliterate = 35,
		kErase = 36,
		kDecimate = 37,
		kMassacre = 38,
		kCreepKiller = 39,
	}
}
