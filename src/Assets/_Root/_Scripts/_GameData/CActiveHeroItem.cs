// A camp slot of a battle side: the hero (or minion) placed in it, its loaded character data and its cost on the board.
using UnityEngine;
using System;

public class CActiveHeroItem
{
	public enum ActiveHeroType
	{
		kNormal,
		kCamp = kNormal,
		kSocial,
	}

	// Per player index: how many heroes each side has bought on the board (the index into the settings' camp costs).
	public static int[] CostLevel = new int[2];

	public ActiveHeroType m_heroType = ActiveHeroType.kNormal;
	public bool m_isLocal = true;
	public bool m_placed;
	public bool m_selected;
	public bool m_loading;
	public RalveZo.CharacterData m_characterData;

	CHeroItem m_hero;
	int m_id = -1;
	HeroAssetManager.HeroLoadData m_loadData;

	// Setting a hero loads its character data (m_loading until it is in).
	public CHeroItem Hero
	{
		get { return m_hero; }
		set
		{
			if (m_hero == value)
			{
				return;
			}
			RemoveHero();
			m_hero = value;
			if (m_hero == null)
			{
				return;
			}
			m_heroType = m_hero is CSocialItem ? ActiveHeroType.kSocial : ActiveHeroType.kNormal;
			if (HeroAssetManager.Singleton == null || CStaticDataCache.Singleton == null)
			{
				return;
			}
			m_loading = true;
			m_loadData = new HeroAssetManager.HeroLoadData();
			if (m_heroType == ActiveHeroType.kSocial)
			{
				HeroAssetManager.Singleton.RequestSocialHero(m_loadData, HeroLoaded, (CSocialItem)m_hero);
			}
			else
			{
				HeroAssetManager.Singleton.RequestHero(m_loadData, HeroLoaded, m_hero);
			}
		}
	}

	void HeroLoaded(HeroAssetManager.HeroLoadData loadData)
	{
		if (loadData != m_loadData)
		{
			return;
		}
		if (loadData.m_loadStatus == HeroAssetManager.LoadStatus.kLoaded)
		{
			AssignHero(loadData);
		}
		else
		{
			Debug.LogError("CActiveHeroItem: hero " + m_hero.m_defID + " did not load");
		}
		m_loading = false;
	}

	// Takes a loaded hero: its item and character data.
	public void AssignHero(HeroAssetManager.HeroLoadData loadData)
	{
		if (m_hero != loadData.m_hero)
		{
			m_hero = loadData.m_hero;
			m_heroType = m_hero is CSocialItem ? ActiveHeroType.kSocial : ActiveHeroType.kNormal;
		}
		m_characterData = loadData.m_characterData;
		m_loading = false;
	}

	// The slot's id on the board (the battle messages name it by this).
	public int m_ID
	{
		get { return BoardID(this, ref m_id); }
	}

	public static int BoardID(object o, ref int id)
	{
		BridafenGameBoard board = BridafenGameBoard.s_gameBoard;
		object registered;
		if (board != null && (!board.m_activeObjectIdDict.TryGetValue(id, out registered) || registered != o))
		{
			id = board.GetIDRegisterNewObject(o);
		}
		return id;
	}

	public void RemoveHero()
	{
		if (m_hero != null && m_characterData != null && HeroAssetManager.Singleton != null)
		{
			HeroAssetManager.Singleton.UnloadHero(m_hero.m_defID);
		}
		m_hero = null;
		m_characterData = null;
		m_loadData = null;
		m_loading = false;
		m_placed = false;
		m_selected = false;
	}

	// Gold to place this hero: the settings' camp cost at the side's count of bought heroes; a friend's hero is free.
	public int GetCost(bool isLocal)
	{
		if (m_heroType == ActiveHeroType.kSocial)
		{
			return 0;
		}
		int[] costs = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts;
		return costs[Mathf.Clamp(CostLevel[PlayerIndex(isLocal)], 0, costs.Length - 1)];
	}

	// Gold back when sold: what the last bought hero cost.
	public int GetSell(bool isLocal)
	{
		if (m_heroType == ActiveHeroType.kSocial)
		{
			return 0;
		}
		int[] costs = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts;
		return costs[Mathf.Clamp(CostLevel[PlayerIndex(isLocal)] - 1, 0, costs.Length - 1)];
	}

	public void IncreaseCost(bool isLocal)
	{
		int index = PlayerIndex(isLocal);
		if (m_heroType != ActiveHeroType.kSocial && CostLevel[index] < BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts.Length - 1)
		{
			CostLevel[index]++;
		}
	}

	public void DecrementCost(bool isLocal)
	{
		int index = PlayerIndex(isLocal);
		if (m_heroType != ActiveHeroType.kSocial && CostLevel[index] > 0)
		{
			CostLevel[index]--;
		}
	}

	public void ResetCosts()
	{
		for (int i = 0; i < CostLevel.Length; i++)
		{
			CostLevel[i] = 0;
		}
		m_placed = false;
		m_selected = false;
	}

	static int PlayerIndex(bool isLocal)
	{
		return BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(isLocal);
	}
}

public class CActiveMinionItem
{
	public bool m_isLocal = true;
	public bool m_placed;
	public bool m_loading;
	public RalveZo.CharacterData m_characterData;

	CMinionItem m_minion;
	int m_id = -1;
	MinionAssetManager.MinionLoadData m_loadData;

	// Setting a minion loads its character data (m_loading until it is in).
	public CMinionItem MinionItem
	{
		get { return m_minion; }
		set
		{
			if (m_minion == value)
			{
				return;
			}
			RemoveMinion();
			m_minion = value;
			if (m_minion == null || MinionAssetManager.Singleton == null || CStaticDataCache.Singleton == null)
			{
				return;
			}
			m_loading = true;
			m_loadData = new MinionAssetManager.MinionLoadData();
			MinionAssetManager.Singleton.RequestMinion(m_loadData, MinionLoaded, m_minion);
		}
	}

	void MinionLoaded(MinionAssetManager.MinionLoadData loadData)
	{
		if (loadData != m_loadData)
		{
			return;
		}
		if (loadData.m_loadStatus == MinionAssetManager.LoadStatus.kLoaded)
		{
			m_characterData = loadData.m_characterData;
		}
		else
		{
			Debug.LogError("CActiveMinionItem: minion " + m_minion.m_defID + " did not load");
		}
		m_loading = false;
	}

	public int m_ID
	{
		get { return CActiveHeroItem.BoardID(this, ref m_id); }
	}

	public void RemoveMinion()
	{
		if (m_minion != null && m_characterData != null && MinionAssetManager.Singleton != null)
		{
			MinionAssetManager.Singleton.UnloadMinion(m_minion.m_defID);
		}
		m_minion = null;
		m_characterData = null;
		m_loadData = null;
		m_loading = false;
		m_placed = false;
	}
}
