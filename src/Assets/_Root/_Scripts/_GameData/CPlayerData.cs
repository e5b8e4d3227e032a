// The player's own record (the player's "PlayerData" table): currencies, limits, energy, progress bits.
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class CPlayerData : PersistentDataObject
{
	// filled from the server by name
	public int m_currency1;				// blue cubes
	public int m_currency2;				// social cubes
	public int m_premiumCurrency;
	public int m_summoningCurrency;
	public int m_tempCurrency2;
	public int m_numCurrency;			// vault size
	public int m_numSocialCurrency;
	public int m_numHeroes;
	public int m_numMinions;
	public int m_numFriends;
	public int m_numEnergy;
	public int m_numPVPEnergy;
	public int m_energy;				// energy counted at m_rechargeTime
	public string m_rechargeTime;
	public int m_pvpEnergy;				// pvp energy counted at m_pvpRechargeTime
	public string m_pvpRechargeTime;
	public int m_xp;
	public int m_hero;					// id of the hero lent to friends
	public int m_deckCnt;
	public int m_mapProgress;
	public string m_currentMap;
	public bool m_hs;
	public bool m_socialUpdate;
	public DateTime m_news;
	public DateTime m_4x;
	public FixedPoint m_storyDifficulty = FixedPoint.One;

	public byte[] bitCollection = new byte[0];
	public byte[] m_minionBitCollection = new byte[0];
	public byte[] bitAchievements = new byte[0];

	public int Currency1
	{
		get { return m_currency1; }
		set { m_currency1 = value; }
	}

	public int Currency2
	{
		get { return m_currency2; }
		set { m_currency2 = value; }
	}

	public int PremiumCurrency
	{
		get { return m_premiumCurrency; }
		set { m_premiumCurrency = value; }
	}

	// The heroes, minions and achievements collected, one bit each, as the server writes them (hex).
	public string collection
	{
		get { return ToHex(bitCollection); }
		set { bitCollection = FromHex(value); }
	}

	public string minioncollection
	{
		get { return ToHex(m_minionBitCollection); }
		set { m_minionBitCollection = FromHex(value); }
	}

	public string achievements
	{
		get { return ToHex(bitAchievements); }
		set { bitAchievements = FromHex(value); }
	}

	public int Level
	{
		get { return BridafenGlobalVariables.s_globalVariables.Player.GetLevel(m_xp); }
	}

	public int CurrentEnergy
	{
		get { return CalcEnergy(m_energy, m_numEnergy, m_rechargeTime, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_energyRefilRateInSec); }
	}

	public int CurrentPvPEnergy
	{
		get { return CalcEnergy(m_pvpEnergy, m_numPVPEnergy, m_pvpRechargeTime, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpEnergyRefilRateInSec); }
	}

	// Seconds until the next point of energy comes back (0 when full).
	public int TimeToNextEnergy
	{
		get { return CalcTimeToNext(m_energy, m_numEnergy, m_rechargeTime, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_energyRefilRateInSec); }
	}

	public int TimeToNextPvPEnergy
	{
		get { return CalcTimeToNext(m_pvpEnergy, m_numPVPEnergy, m_pvpRechargeTime, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpEnergyRefilRateInSec); }
	}

	// The server's clock (the times it sends are on it).
	public static DateTime ServerNow
	{
		get { return IMGameFace.m_account != null ? DateTime.Now.Add(IMGameFace.m_account.m_deltaTime) : DateTime.Now; }
	}

	// Seconds since the energy was counted.
	static double SecondsSince(string time)
	{
		if (string.IsNullOrEmpty(time))
		{
			return 0;
		}
		return Math.Max(0, ServerNow.Subtract(Convert.ToDateTime(time)).TotalSeconds);
	}

	static int CalcEnergy(int energy, int max, string time, int rate)
	{
		if (energy >= max || rate <= 0)
		{
			return energy;
		}
		return Math.Min(max, energy + (int)(SecondsSince(time) / rate));
	}

	static int CalcTimeToNext(int energy, int max, string time, int rate)
	{
		if (CalcEnergy(energy, max, time, rate) >= max || rate <= 0)
		{
			return 0;
		}
		return rate - (int)SecondsSince(time) % rate;
	}

	static byte[] FromHex(string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return new byte[0];
		}
		byte[] bytes = new byte[hex.Length / 2];
		for (int i = 0; i < bytes.Length; i++)
		{
			bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
		}
		return bytes;
	}

	static string ToHex(byte[] bytes)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; bytes != null && i < bytes.Length; i++)
		{
			sb.Append(bytes[i].ToString("x2"));
		}
		return sb.ToString();
	}
}
