/*
 * Holds one player's loaded game state and the operations on it: owned heroes and minions, their
 * decks, the fixed camp slots, rewards, achievements, friends, PvP rank and currencies.
 * LoadFromDBData fills it from PlayerDatatableManager's persistence lists; it must run before the
 * slot, deck and lookup methods, because it creates the camp slot objects and the lists they read.
 * Achievements and collection ownership are bit flags packed into byte arrays on m_playerDBData,
 * read most significant bit first. Saving goes through BridafenGameFlow for decks and through
 * SavePlayer, SaveComplete and SaveRevert for inventory and player data, while HandleNewServerData
 * fills pending inventory adds from server replies. The per-battle reward fields are reset
 * together by ClearRewards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CPlayer 
{
	private static int c_campedHeroesCount = 11;
	/// <summary>
	/// Eleven camp slots; the array starts with null entries, and LoadFromDBData replaces them with
	/// empty slot objects, so SetHero, RemoveHero and NumCampedHeroes need it to have run.
	/// </summary>
	public CActiveHeroItem[] m_campedHeroes = new CActiveHeroItem[c_campedHeroesCount];
	
	/// <summary>
	/// A separate slot outside m_campedHeroes; ClearHeroes empties it along with the camp slots.
	/// </summary>
	public CActiveHeroItem m_socialHero = new CActiveHeroItem();
	
	private static int s_campedMinionCount = 10;
	public CActiveMinionItem[] m_campedMinions = new CActiveMinionItem[s_campedMinionCount];
	private static int s_minionWaveCount = 5;
	private static int s_minionWaveLength = 10;
	/// <summary>
	/// Filled by LoadFromDBData, which appends five arrays of ten null slots on each call.
	/// </summary>
	public List<CActiveMinionItem[]> m_minionWaves = new List<CActiveMinionItem[]>();
	
	/// <summary>
	/// Accumulated by UpdateMinionTime only after the board's creeps have started.
	/// </summary>
	public FixedPoint m_minionTimer = FixedPoint.zero;
	
	public List<BridafenHero> m_deadHeroes = new List<BridafenHero>();
	
	public CDeck CurrentHeroDeck
	{
		get { return m_currentHeroDeck; }
		set { m_currentHeroDeck = value; }
	}
	
	public CDeck CurrentMinionDeck
	{
		get { return m_currentMinionDeck; }
		set { m_currentMinionDeck = value; }
	}
#region Properties
	public int HeroCount
	{
		get
		{
			return m_heroes.Count;
		}
	}
	
	public int MinionCount
	{
		get
		{
			return m_minions.Count;
		}
	}
	
	/// <summary>
	/// Counts camp slots whose Hero is set; a null slot object here would throw, so LoadFromDBData
	/// must have filled the array.
	/// </summary>
	public int NumCampedHeroes
	{
		get
		{
			int numHeroes = 0;
			for (int i = 0; i < m_campedHeroes.Length; i++)
			{
				if (m_campedHeroes[i].Hero != null)
				{
					numHeroes++;	
				}
			}
			return numHeroes;
		}
	}
	
	public List<CSocialItem> Invitations
	{
		get { return m_invitations; }
		// Assigning a non-empty list raises m_socialUpdate on the player data; a null or empty
		// list leaves the flag as it was.
		set 
		{ 
			m_invitations = value; 
			if (m_invitations != null && m_invitations.Count > 0)
			{
				m_playerDBData.m_socialUpdate = true;   
			}
		}
	}
	
	public List<CSocialRequestItem> Requests
	{
		get { return m_requests; }
	}
	
	public int PVPLevel
	{
		get
		{
			// With no PvP data the level is 0 rather than a table value.
			if (m_pvpData == null)
			{
				return 0;
			}
			int result = int.MaxValue;
			
			List<DatabaseObject> pvpRankList = StaticDatatableManager.Singleton.GetTable("PVPRankTable");
			// Walks the rank table in stored order, keeping the smallest m_level among ranks whose
			// m_stars threshold the points reach, and stops at the first rank above the points.
			// Example: ranks (level 10, 0 stars), (9, 5), (8, 12) and 7 points give 10, then 9,
			// then a break, so 9. If no rank qualifies, int.MaxValue is returned.
			foreach(DatabaseObject db in pvpRankList)
			{
				PVPRank pr = db as PVPRank;
				if (m_pvpData.m_points >= pr.m_stars &&
					result > pr.m_level)
				{
					result = pr.m_level;
				}
				else if (m_pvpData.m_points < pr.m_stars)
				{
					break;
				}
			}
			return result;
		}
	}
	
	public int PVPStars
	{
		get
		{
			if (m_pvpData == null)
			{
				return 0;
			}
			int pvpLevel = int.MaxValue;
			int pvpStars = 0;
			
			List<DatabaseObject> pvpRankList = StaticDatatableManager.Singleton.GetTable("PVPRankTable");
			// Same walk as PVPLevel, but it returns the points left over the chosen rank's
			// threshold: with the ranks above and 7 points, 7 - 5 = 2.
			foreach(DatabaseObject db in pvpRankList)
			{
				PVPRank pr = db as PVPRank;
				if (m_pvpData.m_points >= pr.m_stars &&
					pvpLevel > pr.m_level)
				{
					pvpLevel = pr.m_level;
					pvpStars = m_pvpData.m_points - pr.m_stars;
				}
				else if (m_pvpData.m_points < pr.m_stars)
				{
					break;
				}
			}
			return pvpStars;
		}
	}
#endregion
	
	public byte[] GetCollection()
	{
		return m_playerDBData.bitCollection;	
	}
	
	/// <summary>
	/// Out-of-range indexes are ignored silently; the same bounds rule applies to RemoveHero,
	/// SetMinion and RemoveMinion.
	/// </summary>
	public void SetHero(CHeroItem hero, int index)
	{
		if (index >= 0 &&
			index < m_campedHeroes.Length)
		{
			m_campedHeroes[index].Hero = hero;
		}
	}
	
	public void RemoveHero(int index)
	{
		if (index >= 0 &&
			index < m_campedHeroes.Length)
		{
			m_campedHeroes[index].RemoveHero();
		}
	}
	
	public void ClearHeroes()
	{
		for (int i = 0; i < m_campedHeroes.Length; i++)
		{
			m_campedHeroes[i].RemoveHero();
		}
		m_socialHero.RemoveHero();
	}
	
	public void SetMinion(CMinionItem minion, int index)
	{
		if (index >= 0 &&
			index < m_campedMinions.Length)
		{
			m_campedMinions[index].MinionItem = minion;
		}
	}
	
	public void RemoveMinion(int index)
	{
		if (index >= 0 &&
			index < m_campedMinions.Length)
		{
			m_campedMinions[index].RemoveMinion();
		}
	}
	
	public void ClearMinions()
	{
		for (int i = 0; i < m_campedMinions.Length; i++)
		{
			m_campedMinions[i].RemoveMinion();
		}
	}
	
	public bool InMinionDecks(int id)
	{
		for (int i = 0; i < m_minionDecks.Count; i++)
		{
			if (m_minionDecks[i].InDeck(id))
			{
				return true;	
			}
		}
		return false;
	}
	
	/// <summary>
	/// For each minion deck, every id in origID is removed, and newID is added once if any of them
	/// was present. Example: a deck holding 3 and 7 with origID {3, 7} and newID 9 ends with 9
	/// added once. InDeck is read before RemoveFromDeck, so presence is recorded before the id is
	/// gone.
	/// </summary>
	public void ReplaceMinionFromDecks(int[] origID, int newID)
	{
		bool replaced = false;
		for (int i = 0; i < m_minionDecks.Count; i++)
		{
			replaced = false;
			for (int k = 0; k < origID.Length; k++)
			{
				replaced |= m_minionDecks[i].InDeck(origID[k]);
				m_minionDecks[i].RemoveFromDeck(origID[k]);
			}
			if (replaced)
			{
				m_minionDecks[i].AddToDeck(newID);	
			}
		}
	}
	
	public void RemoveMinionFromDecks(int id)
	{
		for (int i = 0; i < m_minionDecks.Count; i++)
		{
			m_minionDecks[i].RemoveFromDeck(id);	
		}
	}
	
	public bool GetAchievement(int idx)
	{
		// Each achievement takes two bits, and only the first of the pair is read. Achievement 1
		// maps to byte 0 mask 0x80, achievement 3 to bit 4, which is byte 0 mask 0x08, and
		// achievement 5 to bit 8, which is byte 1 mask 0x80. An index past the array counts as not
		// earned.
		idx = (idx-1)*2;
		int byteIdx = idx/8;
		int bitShift = idx%8;
		if (byteIdx >= m_playerDBData.bitAchievements.Length)
		{
			return false;
		}
		return ((m_playerDBData.bitAchievements[byteIdx] & (1 << (7-bitShift))) != 0);
	}
	
	public void SetAchievement(int idx)
	{
		int achID = idx;
		idx = (idx-1)*2;
		int byteIdx = idx/8;
		int bitShift = idx%8;
		// When the bit lies past the stored bytes, the array is grown to byteIdx+1 and the old
		// bytes are copied in, leaving the new bytes zero.
		if (byteIdx >= m_playerDBData.bitAchievements.Length)
		{
			byte[] temp = new byte[byteIdx+1];
			for (int i = 0; i < m_playerDBData.bitAchievements.Length; i++)
			{
				temp[i] = m_playerDBData.bitAchievements[i];
			}
			m_playerDBData.bitAchievements = temp;
		}
		byte before = m_playerDBData.bitAchievements[byteIdx];
		m_playerDBData.bitAchievements[byteIdx] |= (byte)(1 << (7-bitShift));
		// EarnAchievement fires only when the bit was newly set, so setting an earned achievement
		// again does nothing more.
		if (before != m_playerDBData.bitAchievements[byteIdx])
		{
			BridafenGameFlow.Singleton.EarnAchievement(achID);
		}
	}
	
	public bool GetCollection(int idx)
	{
		// One bit per entry, 1-based: entry 1 is byte 0 mask 0x80, and entry 10 is byte 1 mask
		// 0x40. Indexes past the array read as not collected.
		idx--;
		int byteIdx = idx/8;
		int bitShift = idx%8;
		if (byteIdx >= m_playerDBData.bitCollection.Length)
		{
			return false;
		}
		return ((m_playerDBData.bitCollection[byteIdx] & (1 << (7-bitShift))) != 0);
	}
	
	public bool GetMinionCollection(int idx)
	{
		// Same packing as GetCollection, but over the minion collection bits.
		idx--;
		int byteIdx = idx/8;
		int bitShift = idx%8;
		if (byteIdx >= m_playerDBData.m_minionBitCollection.Length)
		{
			return false;
		}
		return ((m_playerDBData.m_minionBitCollection[byteIdx] & (1 << (7-bitShift))) != 0);
	}
	
	public bool AchievementExists(int idx)
	{
		return BridafenGlobalVariables.s_globalVariables.m_achievementDict.ContainsKey(idx);
	}
	
	public void FlagAchievement(int idx)
	{
		if (!BridafenGlobalVariables.s_globalVariables.m_achievementDict.ContainsKey(idx))
		{
			Debug.LogError("Error, there is no achievement " + idx);
			return;
		}
		RalveZo.AchievementDataObject ado = BridafenGlobalVariables.s_globalVariables.m_achievementDict[idx];
		// The building alert and platform report happen only on the first flagging; later calls
		// just keep Flag true.
		if (!ado.Flag)
		{
			BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kAchievements, true);
			UpdateGameCenterAchievement(ado);
		}
		ado.Flag = true;
	}
	
	public void IncrementAchievement(int idx)
	{
		if (!BridafenGlobalVariables.s_globalVariables.m_achievementDict.ContainsKey(idx))
		{
			Debug.LogError("Error, there is no achievement " + idx);
			return;
		}
		RalveZo.AchievementDataObject ado = BridafenGlobalVariables.s_globalVariables.m_achievementDict[idx];
		// The alert and report follow only when Increment returns true. The object is queued for
		// SaveAchievements once, however many increments happen before the save.
		if (ado.Increment())
		{
			BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kAchievements, true);
			UpdateGameCenterAchievement(ado);
		}
		if (!m_achievementSaveList.Contains(ado))
		{
			m_achievementSaveList.Add(ado);
		}
	}
	
	public void SaveAchievements()
	{
		// Persists each queued counter, then empties the queue, so a later save writes only
		// objects incremented since.
		foreach (RalveZo.AchievementDataObject ado in m_achievementSaveList)
		{
			ado.m_achievementCounter.SaveData();
		}
		m_achievementSaveList.Clear();
	}
	private List<RalveZo.AchievementDataObject> m_achievementSaveList = new List<RalveZo.AchievementDataObject>();
	
	public void UpdateGameCenterAchievement(RalveZo.AchievementDataObject ado)
	{
		// Reports only when the entry has a platform id that is not "none" (any case) and the
		// local user is authenticated. The callback only logs the result.
		if (!String.IsNullOrEmpty(ado.m_achievementTableEntry.m_IOS) &&
			!ado.m_achievementTableEntry.m_IOS.ToLower().Equals("none") &&
			Social.localUser.authenticated)
		{
			Social.ReportProgress(ado.m_achievementTableEntry.m_IOS, ado.PercentComplete,
				delegate (bool result) 
			{
				DebugConsole.Log ("GameCenter Achievement update result: " + result);
			});
		}
	}
	
	public void SaveHeroDecks()
	{
		for (int i = 0; i < m_heroDecks.Count; i++)
		{
			// Only decks marked m_needsSave are sent; this loop does not reset that flag.
			// SaveMinionDecks below works the same way.
			if (m_heroDecks[i].m_needsSave)
			{
				BridafenGameFlow.Singleton.SaveDeck(m_heroDecks[i]);
			}
		}
	}
	
	public void SaveMinionDecks()
	{
		for (int i = 0; i < m_minionDecks.Count; i++)
		{
			if (m_minionDecks[i].m_needsSave)
			{
				BridafenGameFlow.Singleton.SaveMinionDeck(m_minionDecks[i]);
			}
		}
	}
	
	public void ClearExpiredRewards()
	{
		System.DateTime curTime = DateTime.Now;
		// Walks backwards so RemoveAt does not skip the next entry.
		for (int i = m_rewardMsgItems.Count-1; i >= 0; i--)
		{
			TimeSpan length = TimeSpan.FromMinutes(m_rewardMsgItems[i].m_length);
			// Elapsed time is the local clock minus the message time, adjusted by the account's
			// m_deltaTime; subtracting it from m_length minutes gives the time left.
			TimeSpan timeToRemove = curTime.Subtract(m_rewardMsgItems[i].m_time).Add(IMGameFace.m_account.m_deltaTime);
			length = length.Subtract(timeToRemove);
			// A TimeSpan's parts share its sign, so all four are non-positive exactly when under
			// one second remains. Example: 30 minutes long, 29 min 59.5 s elapsed, leaves 0.5 s
			// and the entry is removed.
			if (length.Days <= 0 &&		length.Hours <= 0 && 
				length.Minutes <= 0 &&	length.Seconds <= 0)
			{
				m_rewardMsgItems.RemoveAt(i);
			}	
		}
		// The news alert stays on while reward messages remain, while m_tempCurrency2 is non-zero,
		// or while InfoMsgWindow reports new news. It reads the global Player rather than this
		// instance.
		BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, 
				BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0 ||
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0 ||
				InfoMsgWindow.s_newNews);
	}

#region Data
	
	public List<CPlayerItem> m_invItems;
	public List<CPlayerItem> m_pendingInvAdds;
	public List<CHeroItem> m_heroes;
	public List<CDeck> m_heroDecks;
	public List<CDeck> m_minionDecks;
	
	private CDeck m_currentHeroDeck;
	private CDeck m_currentMinionDeck;
	
	public List<CMinionItem> m_minions;
		
	public List<CGotchaItem> m_gotchaItems;
	public List<CRewardMsgItem> m_rewardMsgItems;
	/// <summary>
	/// Per-battle reward and upgrade results, set elsewhere and reset by ClearRewards.
	/// </summary>
	public int m_cubeReward;
	public int m_goldReward;
	public int m_socialCoins = 0;
	public int m_summonReward = 0;
	public int m_tokenReward;
	public int m_shredReward;
	public int m_premiumCoins = 0;
	public int m_eventPoints = 0;
	public List<CGotchaItem> m_lootGotcha = new List<CGotchaItem>();
	public List<CHeroItem> m_lootHeroes;
	public List<CHeroItem> m_eventHeroes;
	public List<CHeroItem> m_eventRewardHeroes;
	public List<CMinionItem> m_lootMinions;
	public List<CMinionItem> m_eventMinions;
	public List<CMinionItem> m_eventRewardMinions;
	public List<int> m_eventRewardIDs = new List<int>();
	public int m_levelUp = 0;
	public int m_earnedXP = 0;
	public bool m_energyRefill = false;
	public bool m_pvpEnergyRefill = false;
	public bool m_inventoryUpgrade = false;
	public bool m_vaultUpgrade = false;
	public bool m_4xSubscriptionUpdate = false;
	public bool m_player;
	
	public List<CSocialItem> m_friends;
	public int CurrentNumFriends { get {if (m_friends != null)return m_friends.Count; return 0;} }
	protected List<CSocialItem> m_invitations;
	protected List<CSocialRequestItem> m_requests;
	public List<FBFriend> m_fbInvites = new List<FBFriend>();
	private HashSet<int> m_requestIDs = new HashSet<int>();
	private HashSet<int> m_friendIDs = new HashSet<int>();
	
	public List<CSocialItem> m_suggestedFriends = new List<CSocialItem>();
	public List<CSocialItem> m_searchList;
	public PVPData m_pvpData;
	public CPlayerData m_playerDBData;
	#endregion
#region Incs
	/// <summary>
	/// Counters reset together by ClearIncs, which ClearRewards also calls.
	/// </summary>
	public int m_friendInc = 0;
	public int m_heroInc = 0;
	public int m_minionInc = 0;
	public int m_cubeInc = 0;
	public int m_energyInc = 0;
	public int m_socialCubeInc = 0;
	public int m_minionDeckInc = 0;
	public int m_questorDeckInc = 0;
#endregion
	
	
	/// <summary>
	/// Acts on the global Player object, not necessarily this instance. Reward counts go to 0, the
	/// loot and event lists to null, and m_lootGotcha and m_eventRewardIDs are cleared in place.
	/// </summary>
	public void ClearRewards()
	{
		BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_goldReward = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_summonReward = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_eventMinions = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions = null;
		BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha.Clear();
		BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_eventPoints = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_levelUp = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_earnedXP = 0;
		BridafenGlobalVariables.s_globalVariables.Player.m_energyRefill = false;
		BridafenGlobalVariables.s_globalVariables.Player.m_pvpEnergyRefill = false;
		BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade = false;
		BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade = false;
		BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate = false;
		BridafenGlobalVariables.s_globalVariables.Player.ClearIncs();
		BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Clear();
	}
	
	public void ClearIncs()
	{
		m_heroInc = 0;
		m_friendInc = 0;
		m_cubeInc = 0;
		m_socialCubeInc = 0;
		m_energyInc = 0;
		m_minionDeckInc = 0;
		m_minionInc = 0;
		m_questorDeckInc = 0;
	}
	
	public int MaxCubes
	{
		get
		{
			return m_playerDBData.m_numCurrency;
		}
	}
	
	public int MaxHeroes
	{
		get
		{
			return m_playerDBData.m_numHeroes;
		}
	}
	
	public int MaxMinions
	{
		get
		{
			return m_playerDBData.m_numMinions;
		}
	}
	
	static Action<bool> mn;
	public void LoadFromDBData()
	{
		// Inventory lists are reused when present, so references held elsewhere stay valid.
		m_player = true;
		if (m_invItems == null)
		{
			m_invItems = new List<CPlayerItem>();
		}
		else
		{
			m_invItems.Clear();
		}
		
		if (m_pendingInvAdds == null)
		{
			m_pendingInvAdds = new List<CPlayerItem>();
		}
		else
		{
			m_pendingInvAdds.Clear();
		}
		
		List<CPlayerData> pdList = PlayerDatatableManager.Singleton.GetPersistenceList<CPlayerData>("PlayerData");
		// Without a PlayerData row it returns early, leaving heroes, decks and camp slots as they
		// were.
		if (pdList.Count == 0)
		{
			Debug.Log("ERROR: Player has no player data.");
			return;
		}
		
		m_playerDBData = pdList[0];
		m_heroes = PlayerDatatableManager.Singleton.GetPersistenceList<CHeroItem>("Heroes");
		m_minions = PlayerDatatableManager.Singleton.GetPersistenceList<CMinionItem>("Minions");
		m_gotchaItems = PlayerDatatableManager.Singleton.GetPersistenceList<CGotchaItem>("GotchaTable");
		m_rewardMsgItems = PlayerDatatableManager.Singleton.GetPersistenceList<CRewardMsgItem>("RewardTable");
		m_heroDecks = PlayerDatatableManager.Singleton.GetPersistenceList<CDeck>("HeroDecks");
		m_minionDecks = PlayerDatatableManager.Singleton.GetPersistenceList<CDeck>("MinionDecks");
		
		// Runs through the global Player, so expiry applies to this instance's new
		// m_rewardMsgItems only when the global Player is this object.
		BridafenGlobalVariables.s_globalVariables.Player.ClearExpiredRewards();
		
		if (m_heroDecks == null)
		{
			m_heroDecks = new List<CDeck>();
		}
		
		// Ensures at least one hero deck exists, so m_heroDecks[0] below is safe. A new deck is
		// named "Deck 1" and saved at once, and a deck is saved again when VerifyData against the
		// owned heroes returns true.
		if (m_heroDecks.Count == 0)
		{
			CDeck newDeck = CDeck.CreateNewHeroDeck();
			newDeck.m_deckName = "Deck 1";
			m_heroDecks.Add(newDeck);
			BridafenGameFlow.Singleton.SaveDeck(newDeck);
		}
		else
		{
			foreach(CDeck deck in m_heroDecks)
			{
				if (deck.VerifyData(m_heroes))
				{
					BridafenGameFlow.Singleton.SaveDeck(deck);
				}
			}
		}
		
		CurrentHeroDeck = m_heroDecks[0];
		
		
		if (m_minionDecks == null)
		{
			m_minionDecks = new List<CDeck>();	
		}
		
		// Same guarantee for minion decks, checked against the owned minions.
		if (m_minionDecks.Count == 0)
		{
			CDeck newDeck = CDeck.CreateNewMinionDeck();
			newDeck.m_deckName = "Deck 1";
			m_minionDecks.Add(newDeck);
			BridafenGameFlow.Singleton.SaveMinionDeck(newDeck);
		}
		else
		{
			foreach (CDeck deck in m_minionDecks)
			{
				if (deck.VerifyData(m_minions))
				{
					BridafenGameFlow.Singleton.SaveMinionDeck(deck);
				}
			}
		}
		
		CurrentMinionDeck = m_minionDecks[0];
	
		// Slots that exist keep their object but lose their hero, so references to slot objects
		// stay valid.
		for (int i = 0; i < m_campedHeroes.Length; i++)
		{
			if (m_campedHeroes[i] == null)
			{
				m_campedHeroes[i] = new CActiveHeroItem();
			}
			else
			{
				m_campedHeroes[i].Hero = null;
			}
		}

		for (int i = 0; i < m_heroes.Count; i++)
		{
			m_heroes[i].m_evolvable = false;
		}
		// SetupData for item i runs before its m_data is read; later items are compared only by
		// m_defID, which is read before their own SetupData. Items are marked evolvable in pairs
		// as in CheckHeroEvolution.
		for (int i = 0; i < m_heroes.Count; i++)
		{
			m_heroes[i].SetupData();
			if (!m_heroes[i].m_evolvable &&
				m_heroes[i].m_data.m_evolution < 4)
			{
				for (int n = i+1; n < m_heroes.Count; n++)
				{
					if (m_heroes[i].m_defID == m_heroes[n].m_defID)
					{
						m_heroes[i].m_evolvable = true;
						m_heroes[n].m_evolvable = true;
					}
				}
			}
		}
		
		for (int i = 0; i < m_campedMinions.Length; i++)
		{
			if (m_campedMinions[i] == null)
			{
				m_campedMinions[i] = new CActiveMinionItem();
			}
			else
			{
				m_campedMinions[i].MinionItem = null;
			}
		}
		
		// Each call adds five wave arrays of ten null entries to the list.
		for (int i = 0; i < s_minionWaveCount; i++)
		{
			m_minionWaves.Add(new CActiveMinionItem[s_minionWaveLength]);	
		}
		
		if (m_minions != null)
		{
			for (int i = 0; i < m_minions.Count; i++)
			{
				m_minions[i].m_evolvable = false;
			}
			for (int i = 0; i < m_minions.Count; i++)
			{
				m_minions[i].SetupData();
				if (!m_minions[i].m_evolvable &&
					m_minions[i].m_data.m_evolution < 4)
				{
					for (int n = i+1; n < m_minions.Count; n++)
					{
						if (m_minions[i].m_defID == m_minions[n].m_defID)
						{
							m_minions[i].m_evolvable = true;
							m_minions[n].m_evolvable = true;
						}
					}
				}
			}
		}
		
		BridafenGameFlow.Singleton.CheckHeroBundles(m_heroes);
		
		// Friends are loaded after heroes and minions, and the collection and referral checks run
		// last.
		UpdateFriends();
		BridafenGameFlow.Singleton.CollectionCheck();
		BridafenGameFlow.Singleton.CheckReferral();
	}
	
	public void UpdateFriends()
	{
		m_friends = PlayerDatatableManager.Singleton.GetPersistenceList<CSocialItem>("Friends");
		// Goes through the Invitations property, so a non-empty list also sets m_socialUpdate.
		Invitations = PlayerDatatableManager.Singleton.GetPersistenceList<CSocialItem>("Invitations");
		m_requests = PlayerDatatableManager.Singleton.GetPersistenceList<CSocialRequestItem>("Requests");
		m_friendIDs.Clear();
		if (m_friends != null)
		{
			for (int i = 0; i < m_friends.Count; i++)
			{
				m_friends[i].SetupData();
				m_friendIDs.Add(m_friends[i].m_playerid);
			}
		}
		// Friend ids are cached in m_friendIDs and request ids in m_requestIDs, so IsFriend and
		// RequestSent are set lookups.
		if (m_invitations != null)
		{
			for (int i = 0; i < m_invitations.Count; i++)
			{
				m_invitations[i].SetupData();
			}
		}
		m_requestIDs.Clear();
		for (int i = 0; i < m_requests.Count; i++)
		{
			m_requestIDs.Add(m_requests[i].m_playerid);	
		}
	}
	
	public void AddFriendRequest(int id)
	{
		m_requestIDs.Add(id);
		// Each sent request flags achievement 5; FlagAchievement only alerts the first time.
		BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(5);
	}
	
	public bool RequestSent(int id)
	{
		return m_requestIDs.Contains(id);
	}
	
	public bool IsFriend(int id)
	{
		return m_friendIDs.Contains(id);
	}
	
	#region Book Keeping
	
	/// <summary>
	/// Rebuilds every evolvable flag: an item counts when another item shares its m_defID and the
	/// earlier item of the pair has m_evolution below 4. Example: three items with one defID at
	/// positions 0, 2 and 5 are all marked when i is 0, and the later ones are then skipped because
	/// they are already flagged.
	/// </summary>
	public void CheckHeroEvolution()
	{
		for (int i = 0; i < m_heroes.Count; i++)
		{
			m_heroes[i].m_evolvable = false;
		}
		for (int i = 0; i < m_heroes.Count; i++)
		{
			if (!m_heroes[i].m_evolvable &&
				m_heroes[i].m_data.m_evolution < 4)
			{
				for (int n = i+1; n < m_heroes.Count; n++)
				{
					if (m_heroes[i].m_defID == m_heroes[n].m_defID)
					{
						m_heroes[i].m_evolvable = true;
						m_heroes[n].m_evolvable = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same rule as CheckHeroEvolution, applied to minions.
	/// </summary>
	public void CheckMinionEvolution()
	{
		for (int i = 0; i < m_minions.Count; i++)
		{
			m_minions[i].m_evolvable = false;
		}
		for (int i = 0; i < m_minions.Count; i++)
		{
			if (!m_minions[i].m_evolvable &&
				m_minions[i].m_data.m_evolution < 4)
			{
				for (int n = i+1; n < m_minions.Count; n++)
				{
					if (m_minions[i].m_defID == m_minions[n].m_defID)
					{
						m_minions[i].m_evolvable = true;
						m_minions[n].m_evolvable = true;
					}
				}
			}
		}
	}
	
	public CDeck GetHeroDeck(int deckID)
	{
		for (int i = 0; i < m_heroDecks.Count; i++)
		{
			if (m_heroDecks[i].m_deckID == deckID)
				return m_heroDecks[i];
		}
		return null;
	}
	
	public CDeck GetMinionDeck(int deckID)
	{
		for (int i = 0; i < m_minionDecks.Count; i++)
		{
			if (m_minionDecks[i].m_deckID == deckID)
				return m_minionDecks[i];
		}
		return null;
	}
	
	/// <summary>
	/// Deck ids with no matching owned hero are left out, so the result can be shorter than the
	/// deck; a null id list gives an empty list.
	/// </summary>
	public List<CHeroItem> GetHeroesByDeck(CDeck deck)
	{
		List<CHeroItem> heroList = new List<CHeroItem>();
		if (deck.m_deckIDs != null)
		{
			CHeroItem hero = null;
			for (int i = 0; i < deck.m_deckIDs.Count; i++)
			{
				hero = FindHeroByID(deck.m_deckIDs[i]);
				if (hero != null)
				{
					heroList.Add(hero);
				}
			}
		}
		return heroList;
	}
	
	public int FindHeroDefIdByID(int id)
	{
		CHeroItem hero = FindHeroByID(id);
		if (hero == null)
			return -1;
		return hero.m_defID;
	}
	
	public CHeroItem FindHeroByType(int charType)
	{
		for (int i = 0; i < m_heroes.Count; i++)
		{
			if (m_heroes[i].m_data.m_charType == charType)
			{
				return m_heroes[i];	
			}
		}
		return null;
	}
	
	public CHeroItem FindHeroByDef(int def)
	{
		for (int i = 0; i < m_heroes.Count; i++)
		{
			if (m_heroes[i].m_defID == def)
			{
				return m_heroes[i];	
			}
		}
		return null;
	}
	
	public CHeroItem FindCampedHeroByDef(int def, bool camped)
	{
		for (int i = 0; i < m_heroes.Count; i++)
		{
			// Returns the first hero whose Camped state equals the camped argument, so false finds
			// an uncamped copy.
			if (m_heroes[i].m_defID == def && m_heroes[i].Camped == camped)
			{
				return m_heroes[i];	
			}
		}
		return null;
	}
	
	public CHeroItem FindHeroByID(int id)
	{
		for (int i = 0; i < m_heroes.Count; i++)
		{
			if (m_heroes[i].m_id == id)
			{
				return m_heroes[i];	
			}
		}
		return null;
	}
	
	public List<CMinionItem> GetMinionsByDeck(CDeck deck)
	{
		List<CMinionItem> minionList = new List<CMinionItem>();
		CMinionItem minion = null;
		for (int i = 0; i < deck.m_deckIDs.Count; i++)
		{
			minion = FindMinionByID(deck.m_deckIDs[i]);
			if (minion != null)
			{
				minionList.Add(minion);
			}
		}
		return minionList;
	}
	
	public CMinionItem FindMinionByID(int id)
	{
		for (int i = 0; i < m_minions.Count; i++)
		{
			if (m_minions[i].m_id == id)
			{
				return m_minions[i];	
			}
		}
		return null;
	}
	
	/// <summary>
	/// Evaluates the inverse level formula from game settings with LVL bound to the level, and
	/// truncates the result to int.
	/// </summary>
	public int GetReqXP(int level)
	{
		Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
		string formula = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_levelInvFormula;
		dict.Add("LVL", level);
		return (int)BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(formula,dict);
	}
	
	/// <summary>
	/// Evaluates the level formula with XP bound to the experience total, converting with ToInt.
	/// </summary>
	public int GetLevel(int xp)
	{		
		Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
		string formula = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_levelFormula;
		dict.Add("XP", xp);
		return BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(formula,dict).ToInt();
	}
	
	public void SavePlayer()
	{
		Hashtable saveObjs = new Hashtable();
		ArrayList tableArr = SaveInventory();
		if (tableArr.Count > 0)
		{
			saveObjs.Add("InventoryItems", tableArr);
		}
		tableArr = SavePlayerData();
		if (tableArr.Count > 0)
		{
			saveObjs.Add("PlayerData", tableArr);
		}
		
		// The encoded JSON is only logged here; SaveComplete then commits the local saved state of
		// player data and inventory.
		if (saveObjs.Count > 0)
		{
			string json = MiniJSON.jsonEncode(saveObjs);
			Debug.Log(" Player save json:  " + json);
			SaveComplete();
		}
	}
	
	public ArrayList SaveInventory()
	{
		ArrayList itemsArr = new ArrayList();
		for (int i = 0; i < m_invItems.Count; i++)
		{
			Hashtable itemTable = m_invItems[i].SaveObject();
			// Items whose SaveObject returns null are not included.
			if (itemTable != null)
			{
				itemsArr.Add(itemTable);
			}
		}
		
		return itemsArr;
	}
	
	public ArrayList SavePlayerData()
	{
		ArrayList dataArr = new ArrayList();
		
		Hashtable dataTable = m_playerDBData.SaveObject();
		// Player data is included only when its table is non-null and non-empty.
		if (dataTable != null && dataTable.Count > 0)
		{
			dataArr.Add(dataTable);
		}
		return dataArr;
	}
	
	public void SaveComplete()
	{
		m_playerDBData.SaveComplete();
		for (int i = 0; i < m_invItems.Count; i++)
		{
			m_invItems[i].SaveComplete();
		}
	}
	
	public void SaveRevert()
	{
		m_playerDBData.RestoreOldState();
		// Walks backwards so removals don't shift unvisited entries. Items whose m_id is still -1
		// are dropped, the rest restore their old state, and the pending adds are cleared.
		for (int i = m_invItems.Count-1; i >= 0; i--)
		{
			if (m_invItems[i].m_id == -1)
			{
				m_invItems.Remove(m_invItems[i]);
			}
			else
			{
				m_invItems[i].RestoreOldState();
			}
		}
		m_pendingInvAdds.Clear();
	}
	
#endregion
	/// <summary>
	/// For each item under InventoryItems/newItem, the first pending add with the same itemID and
	/// itemType is filled from that table and taken off the pending list. A missing key leaves the
	/// value at -1.
	/// </summary>
	public void HandleNewServerData(Hashtable ht)
	{
		if (ht.ContainsKey("InventoryItems"))
		{
			ArrayList masterArray = ht["InventoryItems"] as ArrayList;
			for (int i = 0; i < masterArray.Count; i++)
			{
				Hashtable itemsHt = masterArray[i] as Hashtable;
				
				if (itemsHt.ContainsKey("newItem"))
				{
					ArrayList arrayOfNewItems = itemsHt["newItem"] as ArrayList;
					
					for (int j = 0; j < arrayOfNewItems.Count; j++)
					{
						Hashtable newItemHashTable = arrayOfNewItems[j] as Hashtable;
						int itemType = -1;
						int itemID = -1;
						if (newItemHashTable.ContainsKey("itemType"))
						{
							object itemTypeObj = newItemHashTable["itemType"];
							itemType = Convert.ToInt32(itemTypeObj);
							
						}
						if (newItemHashTable.ContainsKey("itemID"))
						{
							object itemIDObj = newItemHashTable["itemID"];
							itemID = Convert.ToInt32(itemIDObj);
						}
						
						for(int k = 0; k < m_pendingInvAdds.Count; k++)
						{
							if(m_pendingInvAdds[k].m_itemID == itemID && m_pendingInvAdds[k].m_itemType == itemType)
							{
								CPlayerItem theObj = m_pendingInvAdds[k];
								EditableDataObjectFactory.FillObject(theObj,newItemHashTable);
								
								m_pendingInvAdds.Remove(theObj);
								// Stops at the first match, so each server item fills at most one
								// pending entry.
								break;
							}
						}
					}
				}
			}
		}
	}
	
			
	public void Reset ()
	{
	}
	
	public void SaveJsonData(string filename)
	{
		
	}
	
	#region js serialization functionality
	public static CPlayer LoadJsonData(string filename)
	{
		return null;
	}
	
	public void PostLoad()
	{
		m_player = true;
	}
	#endregion
	
	public int GetCurrency(int typeInt)
	{
		// Premium coins come from the in-memory field, not the player data; any type not listed
		// gives 0.
		eCurrencyType eType = (eCurrencyType)typeInt;
		switch(eType)
		{
		case eCurrencyType.kBlueCubes:
			return  m_playerDBData.Currency1;
		case eCurrencyType.kSocial:
			return m_playerDBData.Currency2;
		case eCurrencyType.kPremium:
			return m_premiumCoins;
		case eCurrencyType.kSummon:
			return m_playerDBData.m_summoningCurrency;
		}
		return 0;
	}
	
	public int GetCurrency(eCurrencyType type) { return GetCurrency((int)type); }
	
	public void UpdateMinionTime()
	{
		// Time is added only once creeps have started, scaled by the board's minion time
		// multiplier.
		if (BridafenGameBoard.s_gameBoard.m_creepsStarted)
		{
			m_minionTimer += TickManager.deltaTimeFP * BridafenGameBoard.s_gameBoard.m_minionTimeMultiplier;
		}
	}
}
