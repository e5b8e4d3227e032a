/*
 * Builds a playable event dungeon level by loading three asset projects in a chain and merging
 * their data into one map. SelectLevel stores the chosen level info and bundle name, then runs the
 * start checks that lead to the social window. LoadLevel must come after SelectLevel: it loads the
 * event project, whose callback loads a monster-set project by index, whose callback loads a map
 * project by index. The last callback merges waves and creep definitions into the map and hands it
 * to the game board. The three loaded projects stay in fields until UnloadAssetProjects releases
 * them.
 */
using UnityEngine;
using DataEditor;
using RalveZo;
using System.Collections.Generic;
using System.Linq;

public class EndlessDungeon
{
	private EventEndlessDungeonLevelInfo m_dungeonLevelInfo;
	/// <summary>
	/// Level number set by LoadLevel; SelectLevel compares against it to detect a replay.
	/// </summary>
	[HideInInspector]
	public int m_lastPlayedLevel;
	
	private string m_eventBundleName;
	private Transform m_transform;
	
	private DataEditor.ProjectObject m_eventProj;
	private DataEditor.ProjectObject m_mapProj;
	private DataEditor.ProjectObject m_monsterProj;
	private bool m_isReplay;

	public EndlessDungeon(Transform trans)
	{
		m_transform = trans;
	}
	
	public EventEndlessDungeonLevelInfo dungeonLevelInfo
	{
		get { return m_dungeonLevelInfo; }
	}
	
	public void SelectLevel(string eventBundleName, EventEndlessDungeonLevelInfo dungeonLevelInfo)
	{
		// Example: during a battle after loading level 5, selecting level 5 again gives true.
		// Selecting level 6, or level 5 outside a battle, gives false.
		m_isReplay = BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kInBattle && m_lastPlayedLevel == dungeonLevelInfo.m_level;
		
		m_dungeonLevelInfo = dungeonLevelInfo;
		m_eventBundleName = eventBundleName;
		
		CheckLevelReqs();
	}

	/// <summary>
	/// Only starts the load chain. The level is ready only after all three callbacks have run and
	/// GenerateData has passed the map to the board.
	/// </summary>
	public void LoadLevel()
	{
        m_lastPlayedLevel = m_dungeonLevelInfo.m_level;
		
        Ptr<DataEditor.ProjectObject> proj = new Ptr<DataEditor.ProjectObject>();
        CAssetManager.Singleton.LoadProject(m_eventBundleName, LiveEventDataCallBack, ref proj, m_transform);
	}

	/// <summary>
	/// Monster sets are sorted by affinity index before the level's monster index is applied, so
	/// index 0 means the lowest affinity index, not the first child. An index past the end of the
	/// list throws.
	/// </summary>
	private void LiveEventDataCallBack(DataEditor.ProjectObject po, object param)
	{
		m_eventProj = po;
		
		List<LiveEventMonsterSetPreview> monsterPreviews = m_eventProj.GetChildrenOfType<LiveEventMonsterSetPreview>();
		monsterPreviews = monsterPreviews.OrderBy(m => m.m_affinityIndex).ToList();
		
		EditableDataObject _monster = monsterPreviews[m_dungeonLevelInfo.m_monsterIndex];

		Ptr<DataEditor.ProjectObject> proj = new Ptr<DataEditor.ProjectObject>();
		CAssetManager.Singleton.LoadProject(_monster.m_nodeName, MonsterSetLoadedCallback, ref proj, m_transform);
	}
	
	/// <summary>
	/// Runs second. The map is picked from the event project loaded first, by the level's map index
	/// after sorting by level index.
	/// </summary>
	private void MonsterSetLoadedCallback(DataEditor.ProjectObject po, object param)
	{
		m_monsterProj = po;
		
		List<LiveEventLevelPreview> mapPreviews = m_eventProj.GetChildrenOfType<LiveEventLevelPreview>();
		mapPreviews = mapPreviews.OrderBy(l => l.m_levelIndex).ToList();
		
		EditableDataObject _map = mapPreviews[m_dungeonLevelInfo.m_mapIndex];
		
		Ptr<DataEditor.ProjectObject> proj = new Ptr<DataEditor.ProjectObject>();
		CAssetManager.Singleton.LoadProject(_map.m_nodeName, MapLoadedCallback, ref proj, m_transform);
	}
	
	private void MapLoadedCallback(DataEditor.ProjectObject po, object param)
	{
		m_mapProj = po;
		GenerateData();
	}
	
	/// <summary>
	/// Uses the map's first creep path and first wave group. For each selected event wave it
	/// appends one new wave, rebinds each creep to the monster set's definition of the same type
	/// and to that path, then attaches rewards from the level info.
	/// </summary>
	private void GenerateData()
	{
		MapData _originalMap = (m_mapProj.GetChild(typeof(MapData)) as MapData);
		
		List<CreepCharacterData> _creepDefs = m_monsterProj.GetChildrenOfType<CreepCharacterData>();

		List<CreepWaves> _rechievedWaves = m_eventProj.GetDescendentsOfType<CreepWaves>();
		
		// go through and sort the waves by index
		foreach (CreepWaves cw in _rechievedWaves)
		{
			// Sorting makes the stored easy, medium and hard indices refer to wave-index order,
			// not storage order.
			cw.m_waves = cw.m_waves.OrderBy(w => w.m_waveIndex).ToList();
		}

		List<CreepWave> _generatedWavesFlattened = new List<CreepWave>();
		List<int> difficultyRandomSelection = new List<int>();
		
		for(int i = 0; i<_rechievedWaves.Count; i++)
		{
			// Each group takes the index list for its difficulty. Example: an easy group with easy
			// indices [2, 0] adds its sorted waves 2 and 0, in that order.
			if (_rechievedWaves[i].m_stageDifficulty == CreepWaves.StageDifficulty.kEasy) difficultyRandomSelection = m_dungeonLevelInfo.m_easyWaveInds;
			if (_rechievedWaves[i].m_stageDifficulty == CreepWaves.StageDifficulty.kMed) difficultyRandomSelection = m_dungeonLevelInfo.m_mediumWaveInds;
			if (_rechievedWaves[i].m_stageDifficulty == CreepWaves.StageDifficulty.kHard) difficultyRandomSelection = m_dungeonLevelInfo.m_hardWaveInds;

			for(int j = 0; j<difficultyRandomSelection.Count; j++)
			{
				_generatedWavesFlattened.Add(_rechievedWaves[i].m_waves[difficultyRandomSelection[j]]);
			}
		}
		
		// Add throws on a repeated creep type, so the monster set may hold at most one definition
		// per type.
		Dictionary<CreepCharacterData.CreepType, CreepCharacterData> _creepType2Def =
			new Dictionary<CreepCharacterData.CreepType, CreepCharacterData>();

		for (int i = 0; i < _creepDefs.Count; ++i)
		{
			_creepType2Def.Add(_creepDefs[i].m_creepType, _creepDefs[i]);
		}
		
		// The loop below reads the flattened list by position, up to this total count of easy,
		// medium and hard indices.
		int _difficultyLevelWavesCount = m_dungeonLevelInfo.m_easyWaveInds.Count + m_dungeonLevelInfo.m_mediumWaveInds.Count + m_dungeonLevelInfo.m_hardWaveInds.Count;
		
		if (_difficultyLevelWavesCount == 0)
		{
			Debug.LogError("Error Wave Count");
			return;
		}
		
		for (int i = 0; i < _difficultyLevelWavesCount; ++i)
		{
			CreepWave _serverWave = _generatedWavesFlattened[i];
			

			CreepPath _origPath = _originalMap.m_creepPaths[0];
			List<CreepWave> _creepWaves = _originalMap.m_creepWaves[0].m_waves;
			
			CreepWave _wave = new CreepWave();
			_creepWaves.Add(_wave);
			_wave.m_children = new List<EditableDataObject>();
			
			for (int j = 0; j < _serverWave.m_children.Count; ++j)
			{
				CreepPosition _creepPos = _serverWave.m_children[j] as CreepPosition;
				
				if (_creepPos != null)
				{
					// Creeps whose type has no definition in the monster set are dropped, so a
					// wave can end up with fewer creeps or none. The kept position objects are
					// reused and changed in place.
					if (_creepType2Def.ContainsKey(_creepPos.m_creepDef.m_creepType))
					{
						_creepPos.m_creepDef = _creepType2Def[_creepPos.m_creepDef.m_creepType];
						_creepPos.m_path = _originalMap.m_creepPaths[0];
						_creepPos.m_activePath = _originalMap.m_creepPaths[0];
						_wave.m_children.Add(_creepPos);
					}
				}
			}
		}
		
		LevelRewards _rewards = new LevelRewards();
		_rewards.m_difficultyScale = m_dungeonLevelInfo.m_difficulty;
		_rewards.m_difficultyPerWave = m_dungeonLevelInfo.m_difficultyPerWave;
		_rewards.m_hearts = m_dungeonLevelInfo.m_hearts;
		_rewards.m_startGold = m_dungeonLevelInfo.m_startGold;
		_rewards.m_timeBetweenWaves = m_dungeonLevelInfo.m_timeBetweenWaves;
		_rewards.m_waveTimeLength = m_dungeonLevelInfo.m_waveTimeLength;
		_rewards.m_vulnerabilityPercentage = m_dungeonLevelInfo.m_vulnerabilityPercentage;
		_rewards.ID = m_dungeonLevelInfo.ID;
        _originalMap.m_creepWaves[0].m_levelReward = _rewards;
		
		EditableDataObjectFactory.CheckForNullPointers();

		// Hands the map and its first wave group to the board with level ID 0, then loads event
		// assets from the map project's asset path.
		if (_originalMap.m_creepWaves[0].m_levelReward != null)
		{
			BridafenGameBoard.s_gameBoard.m_levelID = 0;
			BridafenGameBoard.s_gameBoard.m_mapData = _originalMap;
			BridafenGameBoard.s_gameBoard.m_waves = _originalMap.m_creepWaves[0];
			BridafenGameBoard.s_gameBoard.LoadEventAssets(m_mapProj.m_loadedAsset.m_assetPathStr);
		}
	}
	
	/// <summary>
	/// Releases the projects in reverse load order and nulls each field, so a repeat call only
	/// resets the replay flag.
	/// </summary>
	public void UnloadAssetProjects()
	{
		m_isReplay = false;
		
		if (m_mapProj != null)
		{
			CAssetManager.Singleton.UnloadProject(m_mapProj.m_loadedAsset.m_assetPathStr, m_mapProj);
			m_mapProj = null;
		}
		
		if (m_monsterProj != null)
		{
			CAssetManager.Singleton.UnloadProject(m_monsterProj.m_loadedAsset.m_assetPathStr, m_monsterProj);
			m_monsterProj = null;
		}
		
		if (m_eventProj != null)
		{
			CAssetManager.Singleton.UnloadProject(m_eventProj.m_loadedAsset.m_assetPathStr, m_eventProj);
			m_eventProj = null;
		}
		
	}
	
	/////////////////////////////////////////////
	
	private void CheckLevelReqs()
	{
		// Checks run in order and only the first failure shows a dialog: too many heroes, then too
		// many minions, then too little energy, then GetCurrency(0) above MaxCubes. Example: 52
		// heroes with a cap of 50 formats the message with 2. The energy dialog's callback opens
		// the store, and the currency dialog's callback still calls SelectSocial.
		if (BridafenGlobalVariables.s_globalVariables.Player.HeroCount > (BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes))
		{
			int _numOver = BridafenGlobalVariables.s_globalVariables.Player.HeroCount - (BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes);
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title2"), string.Format(IdolLanguage.Get("gb.start.msg2"),  _numOver), "OK");
		}
		else if (BridafenGlobalVariables.s_globalVariables.Player.MinionCount > (BridafenGlobalVariables.s_globalVariables.Player.MaxMinions))
		{
			int _numOver = BridafenGlobalVariables.s_globalVariables.Player.MinionCount - (BridafenGlobalVariables.s_globalVariables.Player.MaxMinions);
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title3"), string.Format(IdolLanguage.Get("gb.start.msg3"),  _numOver), "OK");
		}
		else if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy < m_dungeonLevelInfo.m_energy)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.title"), IdolLanguage.Get("gb.begin.msg"), IdolLanguage.Get("gb.start.ok"), IdolLanguage.Get("gb.click.store"), null, new OKPressedCallback(OpenStoreToItems));
		}
		else if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) > (BridafenGlobalVariables.s_globalVariables.Player.MaxCubes))
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title1"), IdolLanguage.Get("gb.start.msg1"), "No", "Yes", null, new OKPressedCallback(SelectSocial));
		}
		else 
		{
			SelectSocial();
		}
	}
	
	/// <summary>
	/// Marks the board as an event level and the game as in a live event. It then opens the social
	/// window in use mode, and on a replay tells the window not to load the board.
	/// </summary>
	private void SelectSocial()
	{
        BridafenGameBoard.s_gameBoard.m_levelMode = eLevelMode.kEvent;
        BridafenGlobalVariables.s_globalVariables.m_inLiveEvent = true;
        SocialInventoryWindow w = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
		w.m_socialState = SocialInventoryWindow.SocialWindowState.kUse;
		w.m_loadBoard = !m_isReplay;
		CWindowManager.Singleton.OpenWindow("SocialWindow");
	}
	
	private void OpenStoreToItems()
	{
        StoreWindow window = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        window.DisplayItems = true;
        window.m_itemToOpenTo = "energy";
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}
}
