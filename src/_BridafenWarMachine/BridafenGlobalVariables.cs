/*
 * Holds the game-wide state in one scene component reached through the static s_globalVariables.
 * Awake sets that static before the base Awake runs, then creates the UI manager and caches the
 * common bar and the board. LoadData fills the sku lists and asks the asset manager for the global
 * data project. Its callback, GlobalDataLoaded, fills the animation, pointer and flag data, the
 * creep previews and the achievement map, sets m_dataLoaded, and only then activates the board.
 * The tutorial, camp and animation accessors read m_globalAnimData or m_globalPtrData without a
 * null check, so they need that callback to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using RalveZo;

/**
 * The game's globals: the player and the opponent, the global data (settings, flags, animations),
 * the prefabs the board pools, and the building flags of the town.
 * */
public class BridafenGlobalVariables : GeneralGlobalVariables
{
	/// <summary>
	/// Awake sets this to the latest instance, and OnDestroy clears it only while it still points
	/// at the instance being destroyed.
	/// </summary>
	public static BridafenGlobalVariables s_globalVariables = null;

	/// <summary>
	/// Sent as the Version attribute of the session start event in StartLocalytics.
	/// </summary>
	public int m_version = 1;
	public bool m_enableDebugLogs = false;
	public bool m_cheat_unlockLvls = false;
	public string m_debugLoadMapFilename = null;

	// prefabs pooled by the board
	public BridafenCreep m_creepPrefab;
	public BridafenMinion m_minionPrefab;
	public BridafenMelee m_meleePrefab;
	public BridafenRanged m_rangedPrefab;
	public BridafenProjectile m_projectilePrefab;
	public BridafenHealth m_healthPrefab;
	public GameObject m_minionTimerPrefab;
	public IMAnimatedSprite m_animatedSpritePrefab;
	public Coin m_coinPrefab;
	/// <summary>
	/// Only the master client instantiates this, by its GameObject name, in
	/// RegisterMultiplayerObjects.
	/// </summary>
	public MessagePump m_messagePumpPrefab;

	/// <summary>
	/// StartLocalytics adds this component at runtime when it is left unassigned.
	/// </summary>
	public Idolytics m_idolytics;
	/// <summary>
	/// Awake adds this component when it is left unassigned, and every PlayGlobalSound and
	/// PlayGlobalMusic call goes through it.
	/// </summary>
	public CAudioManager m_soundBank;
	/// <summary>
	/// PlayGlobalMusic indexes this with its track number, so 0 plays the town theme and 1 the
	/// battle theme, and any other index throws IndexOutOfRangeException.
	/// </summary>
	public string[] m_music = new string[] { "Music_Town", "Music_Battle" };

	/// <summary>
	/// These runtime fields are kept out of Unity serialization, and the ones initialised to null
	/// stay null until the load that fills them.
	/// </summary>
	[System.NonSerialized] public Mobage.User m_user = null;
	[System.NonSerialized] public VersionData m_versionTable = null;
	[System.NonSerialized] public GameSettings m_gameSettings = null;
	[System.NonSerialized] public GlobalPtrData m_globalPtrData = null;
	[System.NonSerialized] public GlobalAnimData m_globalAnimData = null;
	/// <summary>
	/// GlobalDataLoaded copies this from the pointer data's quest flags, and it stays null when
	/// that data is missing.
	/// </summary>
	[System.NonSerialized] public EngineData.QuestFlagsData m_globalFlags = null;
	[System.NonSerialized] public EndlessDungeon m_endlessDungeon = null;
	[System.NonSerialized] public CExpressionEvaluator m_evalBig = new CExpressionEvaluator();
	[System.NonSerialized] public List<CreepPreview> m_previewCreeps = new List<CreepPreview>();
	[System.NonSerialized] public List<AchievementDataObject> m_achievementList = new List<AchievementDataObject>();
	/// <summary>
	/// GlobalDataLoaded builds this, keyed by each achievement's table entry ID converted to int,
	/// and it is null before then.
	/// </summary>
	[System.NonSerialized] public Dictionary<int, AchievementDataObject> m_achievementDict = null;
	[System.NonSerialized] public List<FBLevelLB> m_cacheLBs = new List<FBLevelLB>();
	[System.NonSerialized] public List<string> m_skuList = new List<string>();
	[System.NonSerialized] public List<string> m_gachaList = new List<string>();

	/// <summary>
	/// This is false from the start of LoadData until GlobalDataLoaded finishes, so it marks a load
	/// still in progress.
	/// </summary>
	[System.NonSerialized] public bool m_dataLoaded = false;
	[System.NonSerialized] public bool m_networkEnabled = false;
	[System.NonSerialized] public bool m_inTutorial = false;
	[System.NonSerialized] public bool m_inLiveEvent = false;
	[System.NonSerialized] public bool m_showRecruiterAlert = false;
	/// <summary>
	/// This is expected to be 0 or 1, because GetPlayerIndex finds the other side as 1 minus it.
	/// </summary>
	[System.NonSerialized] public int m_localPlayerIndex = 0;

	/// <summary>
	/// LoadPlayerData creates this lazily and keeps the same object across later loads, so it is
	/// null only until the first load.
	/// </summary>
	private CPlayer m_player = null;
	/// <summary>
	/// CreateOpponent replaces this and ClearOpponent clears it, and RegisterMultiplayerObjects
	/// skips its id listing while it is null.
	/// </summary>
	private COpponent m_opponent = null;
	private DataEditor.Ptr<DataEditor.ProjectObject> m_globalDataProject = new DataEditor.Ptr<DataEditor.ProjectObject>();

	public CPlayer Player { get { return m_player; } }
	public COpponent Opponent { get { return m_opponent; } }

	public override void Awake()
	{
		// The static is assigned before base.Awake, so anything run during the base Awake that
		// reads it already finds this instance.
		s_globalVariables = this;
		base.Awake();
		m_endlessDungeon = new EndlessDungeon(transform);

		if (m_soundBank == null)
		{
			m_soundBank = gameObject.AddComponent<CAudioManager>();
		}
		CUIManager.Create();
		// The town bar and the board are there from the start, for the game's Restart hides both, before the login too (a
		// maintenance answer). Saved switched off, the bar wakes when first shown, the board once the player is loaded.
		CommonUI.s_commonUI = (CommonUI)CWindowManager.Singleton.CacheWindow("CommonUI");
		// GlobalDataLoaded later fetches this same window by name to activate it.
		BridafenGameBoard.s_gameBoard = (BridafenGameBoard)CWindowManager.Singleton.CacheWindow("GameBoard");
	}

	void OnDestroy()
	{
		// Only the registered instance shuts down the singletons, so destroying a stray duplicate
		// leaves the live game's singletons running.
		if (s_globalVariables == this)
		{
			s_globalVariables = null;
			SingletonManager.ShutdownAll();
		}
	}

	#region data

	public void LoadPlayerData()
	{
		// A second call reloads the existing CPlayer from the database data rather than making a
		// new one.
		if (m_player == null)
		{
			m_player = new CPlayer();
		}
		m_player.LoadFromDBData();
	}

	/** Loads the global data project: animations, flags, creep previews and achievements. */
	public void LoadData()
	{
		// The flag is cleared first so that anything waiting on m_dataLoaded also waits during a
		// reload.
		m_dataLoaded = false;
		m_skuList = Skus("StoreSkus");
		m_gachaList = Skus("GachaSkus");
		// The rest of the setup happens in the GlobalDataLoaded callback passed here.
		CAssetManager.Singleton.LoadProject("GlobalData", GlobalDataLoaded, ref m_globalDataProject, transform, null);
	}

	/** The Mobage bank item ids of a sku table: the store's items, the recruiter's gacha. */
	static List<string> Skus(string table)
	{
		List<string> skus = new List<string>();
		// Every row is cast to CSkuData, so a row of another type throws InvalidCastException, and
		// an empty table gives an empty list.
		foreach (DatabaseObject row in StaticDatatableManager.Singleton.GetTable(table))
		{
			skus.Add(((CSkuData)row).m_sku);
		}
		return skus;
	}

	/// <summary>
	/// Order matters here: the data and m_dataLoaded are set before the windows are cached and the
	/// board is activated, so the board's Awake sees loaded data.
	/// </summary>
	void GlobalDataLoaded(DataEditor.ProjectObject po, object param)
	{
		m_globalAnimData = po.GetChild(typeof(GlobalAnimData)) as GlobalAnimData;
		m_globalPtrData = po.GetChild(typeof(GlobalPtrData)) as GlobalPtrData;
		if (m_globalPtrData != null)
		{
			m_globalFlags = m_globalPtrData.m_questFlags;
		}
		m_previewCreeps = po.GetChildrenOfType<CreepPreview>();
		m_achievementList = po.GetChildrenOfType<AchievementDataObject>();
		m_achievementDict = new Dictionary<int, AchievementDataObject>();
		for (int i = 0; i < m_achievementList.Count; ++i)
		{
			// Assigning by index means a duplicate ID keeps the later achievement instead of
			// throwing, while an ID that cannot be converted makes Convert.ToInt32 throw.
			m_achievementDict[System.Convert.ToInt32(m_achievementList[i].m_achievementTableEntry.ID)] = m_achievementList[i];
		}
		m_dataLoaded = true;
		CWindowManager.Singleton.CacheWindow("CharacterSelectMenu");
		CWindowManager.Singleton.CacheWindow("CharacterSellMenu");
		CWindowManager.Singleton.CacheWindow("ActiveCharacterSelectUI");
		// The board, made at the start, wakes now that the player is loaded: its Awake loads the tutorial battle or the town.
		CWindowManager.Singleton.GetWindow("GameBoard").gameObject.SetActive(true);
	}

	public void SaveCreepQuestFlags()
	{
		// Does nothing when the pointer data or its creep collection flags are missing.
		if (m_globalPtrData != null && m_globalPtrData.m_creepCollectionQuestFlags != null)
		{
			m_globalPtrData.m_creepCollectionQuestFlags.SaveData();
		}
	}

	public void StartLocalytics()
	{
		if (m_idolytics == null)
		{
			m_idolytics = gameObject.AddComponent<Idolytics>();
		}
		m_idolytics.tagEventWithAttributes("Session_Start", "Version", m_version.ToString());
	}

	#endregion

	#region players

	public void CreateOpponent()
	{
		// Each call makes a fresh opponent and drops the previous one.
		m_opponent = new COpponent();
	}

	public void ClearOpponent()
	{
		m_opponent = null;
	}

	/** The board index of the local side or of the other side. */
	public int GetPlayerIndex(bool isLocal)
	{
		// For example, with m_localPlayerIndex 1 the local side is 1 and the other side is 0.
		return isLocal ? m_localPlayerIndex : 1 - m_localPlayerIndex;
	}

	/** In a networked battle the master makes the message pump that both sides share. */
	public void RegisterMultiplayerObjects()
	{
		// All three tests must pass, so a client that is not the master, or a battle without
		// networking, makes nothing here.
		if (m_networkEnabled && MessagePump.s_messagePump == null && PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.Instantiate(m_messagePumpPrefab.gameObject.name, Vector3.zero, Quaternion.identity, 0);
		}
		// Both boards number the camped heroes and minions alike, player 0's first, as the battle messages name them.
		if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer || m_opponent == null)
		{
			return;
		}
		// The loop visits board indices 0 and 1 and picks the player's or the opponent's camp
		// lists by comparing p with m_localPlayerIndex, so with local index 1 the opponent's units
		// are listed first as player 0.
		for (int p = 0; p < 2; p++)
		{
			bool local = p == m_localPlayerIndex;
			foreach (CActiveHeroItem h in local ? m_player.m_campedHeroes : m_opponent.m_campedHeroes)
			{
				// Empty slots and items without a hero are skipped, and the loop only logs ids
				// without changing anything.
				if (h != null && h.Hero != null)
				{
					Debug.Log("Player " + p + " hero " + h.Hero.m_defID + ": id " + h.m_ID);
				}
			}
			foreach (CActiveMinionItem m in local ? m_player.m_campedMinions : m_opponent.m_campedMinions)
			{
				if (m != null && m.MinionItem != null)
				{
					Debug.Log("Player " + p + " minion " + m.MinionItem.m_defID + ": id " + m.m_ID);
				}
			}
		}
	}

	public string CalcPlayerLevel(int xp)
	{
		// Throws NullReferenceException while no player has been loaded.
		return m_player.GetLevel(xp).ToString();
	}

	#endregion

	#region flags

	/// <summary>
	/// The value is stored as one byte, so the cast wraps it (256 becomes 0), and the setter saves
	/// at once, unlike the setter of TutorialEvoDone.
	/// </summary>
	public int TutorialStep
	{
		get { return m_globalAnimData.m_tutorialStepFlag.GetByte(); }
		set { m_globalAnimData.m_tutorialStepFlag.SetByte((byte)value); m_globalAnimData.m_tutorialStepFlag.SaveData(); }
	}

	public bool TutorialEvoDone
	{
		get { return m_globalAnimData.m_tutorialEvoDone.GetBool(); }
		set { m_globalAnimData.m_tutorialEvoDone.SetBool(value); }
	}

	public EngineData.QuestFlagData GetBuildingFlag(Building.BuildingType type)
	{
		// Returns null before the global data is loaded, and also for any building type outside
		// the nine cases below.
		if (m_globalPtrData == null)
		{
			return null;
		}
		switch (type)
		{
			case Building.BuildingType.kBarracks: return m_globalPtrData.m_barracksQuestFlag;
			case Building.BuildingType.kSocialCamp: return m_globalPtrData.m_socialCampQuestFlag;
			case Building.BuildingType.kEventTower: return m_globalPtrData.m_eventTowerQuestFlag;
			case Building.BuildingType.kCastle: return m_globalPtrData.m_castleQuestFlag;
			case Building.BuildingType.kSilo: return m_globalPtrData.m_siloQuestFlag;
			case Building.BuildingType.kStore: return m_globalPtrData.m_storeQuestFlag;
			case Building.BuildingType.kAchievements: return m_globalPtrData.m_achievementQuestFlag;
			case Building.BuildingType.kCollection: return m_globalPtrData.m_collectionQuestFlag;
			case Building.BuildingType.kNews: return m_globalPtrData.m_newsQuestFlag;
		}
		return null;
	}

	// A building flag holds the level in its low 7 bits and the alert in the top bit.
	public int GetBuildingLevel(Building.BuildingType type)
	{
		EngineData.QuestFlagData flag = GetBuildingFlag(type);
		// For example, a stored byte of 131 (128 + 3) reads as level 3 with the alert set, and a
		// missing flag reads as level 0.
		return flag == null ? 0 : flag.GetByte() & 127;
	}

	public void SetBuildingLevel(Building.BuildingType type, int level)
	{
		EngineData.QuestFlagData flag = GetBuildingFlag(type);
		if (flag != null)
		{
			// Keeps the alert bit and writes only the low 7 bits of the level, so level 130 is
			// stored as 2, and nothing is saved here.
			flag.SetByte((byte)((flag.GetByte() & 128) | (level & 127)));
		}
	}

	public void SetBuildingAlert(Building.BuildingType type, bool alert)
	{
		EngineData.QuestFlagData flag = GetBuildingFlag(type);
		if (flag != null)
		{
			// Sets or clears bit 128 and leaves the level bits as they are, and a missing flag is
			// ignored.
			flag.SetByte((byte)(alert ? flag.GetByte() | 128 : flag.GetByte() & 127));
		}
	}

	/** Unlocks the camps named in a comma separated list of camp indices. */
	public void UnlockCampSpot(string camps)
	{
		// A null or empty list does nothing, and an entry that fails to parse, such as "a" in
		// "1,a,3", is skipped while 1 and 3 are still unlocked.
		if (string.IsNullOrEmpty(camps))
		{
			return;
		}
		foreach (string camp in camps.Split(','))
		{
			int index;
			if (int.TryParse(camp.Trim(), out index))
			{
				// The whole linked list is walked, so every spot with a matching index is
				// unlocked, not only the first one.
				for (HeroFlagPtrData heroFlag = m_globalPtrData.m_heroFlagData; heroFlag != null; heroFlag = heroFlag.m_nextHeroFlag)
				{
					if (heroFlag.m_heroSpotIndex == index)
					{
						heroFlag.m_heroSpotFlag.SetBool(true);
					}
				}
			}
		}
	}

	public void UnlockAllCampSpots()
	{
		for (HeroFlagPtrData heroFlag = m_globalPtrData.m_heroFlagData; heroFlag != null; heroFlag = heroFlag.m_nextHeroFlag)
		{
			heroFlag.m_heroSpotFlag.SetBool(true);
		}
	}

	#endregion

	#region animations and sounds

	/// <summary>
	/// These getters read m_globalAnimData directly, so they need GlobalDataLoaded to have run.
	/// </summary>
	public EngineData.SpriteAnimData GetCoinAnimData() { return m_globalAnimData.m_coinAnim; }
	public EngineData.SpriteAnimData GetMeleeSpotAnimData() { return m_globalAnimData.m_meleeSpotAnim; }
	public EngineData.SpriteAnimData GetRangedSpotAnimData() { return m_globalAnimData.m_rangedSpotAnim; }
	public EngineData.SpriteAnimData GetHeroSpotAnimData() { return m_globalAnimData.m_campDirtAnim; }

	public void PlayGlobalSound(string soundName)
	{
		m_soundBank.Play(soundName);
	}

	public void PlayGlobalSound(string soundName, float delay)
	{
		// A zero or negative delay plays the sound at once instead of starting a coroutine.
		if (delay <= 0.0f)
		{
			m_soundBank.Play(soundName);
		}
		else
		{
			StartCoroutine(CR_PlayDelayed(soundName, delay));
		}
	}

	System.Collections.IEnumerator CR_PlayDelayed(string soundName, float delay)
	{
		// WaitForSeconds counts scaled time, and the coroutine stops if this object is disabled or
		// destroyed before the delay ends.
		yield return new WaitForSeconds(delay);
		m_soundBank.Play(soundName);
	}

	public void PlayGlobalMusic(int track)
	{
		m_soundBank.PlayMusic(m_music[track]);
	}

	#endregion
}
