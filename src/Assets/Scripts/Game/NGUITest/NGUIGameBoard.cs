/*
 * Drives the game board window through the world map and the start of battles. Asset-load
 * callbacks store the loaded projects in fields, and BuildingsLoaded then skins the buildings,
 * opens the board, closes loading screens and picks a world-map step from m_positioningMode. The
 * world-map sequence runs hero placement, an optional win effect, walking, a new-marker effect and
 * a difficulty dialog, and ends in WorldMap_DifficultyNotified. That method advances
 * m_currentMapSpot, resets the mode to kCenterCurrent and sets m_wmSequencePlayed so the sequence
 * does not replay. Background layers, auto-filling of hero and minion decks, and battle start also
 * live here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalveZo;
using EngineData;
using DataEditor;
using System;

public partial class BridafenGameBoard : CWindow
{
	public void StopTowerParticleEffect()
	{
		// Collects every EventTowerParticleData under m_project, at any depth, and stops all three
		// of its map effect positions; StartTowerParticleEffect is the mirror call.
		List<EventTowerParticleData> eventTowerDatas = m_project.GetDescendentsOfType<EventTowerParticleData>();
		foreach(EventTowerParticleData eventTowerData in eventTowerDatas)
		{
			eventTowerData.m_mapEffectPos_0.StopEffect();
			eventTowerData.m_mapEffectPos_1.StopEffect();
			eventTowerData.m_mapEffectPos_2.StopEffect();
		}
	}
	
	public void StartTowerParticleEffect()
	{
		List<EventTowerParticleData> eventTowerDatas = m_project.GetDescendentsOfType<EventTowerParticleData>();
		foreach(EventTowerParticleData eventTowerData in eventTowerDatas)
		{
			eventTowerData.m_mapEffectPos_0.StartEffect();
			eventTowerData.m_mapEffectPos_1.StartEffect();
			eventTowerData.m_mapEffectPos_2.StartEffect();
		}
	}
	
	/// <summary>
	/// Builds two comma-joined parallel lists from the won map spots and hands them to the game
	/// flow together with the largest reward ID seen.
	/// </summary>
	private void GenerateWorldMapHighScores()
	{
		List<string> mapIds = new List<string>();
		List<string> highScores = new List<string>();
		int totalScore = 0;

		// loop through all the MapSpots
		foreach(MapSpot mapSpot in m_mapSpots)
		{
			// The stored flag value is packed; shifting right by 3 drops the low three bits, so a
			// flag of 29 (binary 11101) leaves 3.
			int mapFlags = mapSpot.m_highScoreFlag.GetInt();
			int reducedFlags = mapFlags & 7; // mask away upper bits
			mapFlags >>= 3; // shift away lower bits to get map id
			
			int rewardID = -1;

			// Only the highest won difficulty is checked, and it adds its own reward plus every
			// easier one. A hard win can add three entries, a medium win two and an easy win one.
			// An ID that fails int.TryParse adds nothing.
			if(mapSpot.m_winHardFlag.GetBool())
			{
				if(int.TryParse(mapSpot.m_levelRewardHard.ID, out rewardID))
				{
					// Each entry pushes the same shifted flag value into highScores and the parsed
					// reward ID into mapIds, so both lists stay index-aligned.
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					totalScore = Math.Max(totalScore, rewardID);
				}
				if(int.TryParse(mapSpot.m_levelRewardMed.ID, out rewardID))
				{
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					totalScore = Math.Max(totalScore, rewardID);
				}
				if(int.TryParse(mapSpot.m_levelRewardEasy.ID, out rewardID))
				{
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					totalScore = Math.Max(totalScore, rewardID);
				}
			}
			else if(mapSpot.m_winMedFlag.GetBool())
			{
				if(int.TryParse(mapSpot.m_levelRewardMed.ID, out rewardID))
				{
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					totalScore = Math.Max(totalScore, rewardID);
				}
				if(int.TryParse(mapSpot.m_levelRewardEasy.ID, out rewardID))
				{
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					totalScore = Math.Max(totalScore, rewardID);
				}
			}
			else if(mapSpot.m_winEasyFlag.GetBool())
			{
				if(int.TryParse(mapSpot.m_levelRewardEasy.ID, out rewardID))
				{
					highScores.Add(mapFlags.ToString());
					mapIds.Add(rewardID.ToString());
					if(totalScore < rewardID)
					{
						totalScore = rewardID;
					}
				}
			}
		}

		// With no won spots both strings are empty and totalScore stays 0.
		string mapIdStr = string.Join(",", mapIds.ToArray());
		string highScoresStr = string.Join(",", highScores.ToArray());

		BridafenGameFlow.Singleton.IntegrateHighScores(highScoresStr, mapIdStr, totalScore);
	}

	public void AutoCamp()
	{
		CampUncamped(true);
	}

	/// <summary>
	/// The load callbacks below only store the loaded project, and BuildingsLoaded reads these
	/// fields later; JunkLoadedCallback is the one that triggers BuildingsLoaded.
	/// </summary>
	void DamagedBuildingLoadedCallback(ProjectObject po, object param)
	{
		m_damagedProject = po;
	}

	void ActiveEventBuildingLoadedCallback(ProjectObject po, object param)
	{
		m_activeEventProject = po;
	}

	/// <summary>
	/// Unlike the first variant, this one re-skins the event towers right away, using the first
	/// sprite animation of the project's first texture atlas. The project therefore needs at least
	/// one atlas that holds at least one animation.
	/// </summary>
	void ActiveEventBuildingLoadedCallback2(ProjectObject po, object param)
	{
		m_activeEventProject = po;
		if(m_activeEventProject != null)
		{
			List<TextureAtlasData> taas = null;
			List<SpriteAnimData> bAnims = null;
			taas = m_activeEventProject.GetChildrenOfType<TextureAtlasData>();
			bAnims = taas[0].GetChildrenOfType<SpriteAnimData>();
			for(int i = 0; i < m_buildings.Count; ++i)
			{
				Building b = m_buildings[i];
				if(b.m_buildingType == Building.BuildingType.kEventTower)
				{
					b.m_buildingUI.DisplayInactiveEventTower(bAnims[0]);
				}
			}
		}
	}

	void EventSpotLoadedCallback(ProjectObject po, object param)
	{
		m_eventSpotProject = po;
	}

	void JunkLoadedCallback(ProjectObject po, object param)
	{
		BuildingsLoaded();
	}

	public void UpdateAlertIcons()
	{
		// return if not loaded
		if(m_buildings == null)
		{
			return;
		}

		// Every entry is treated as a Building; ShowBuildingAlert is called on each without a null
		// check.
		for(int i = 0; i < m_buildings.Count; i++)
		{
			Building b = m_buildings[i] as Building;
			b.ShowBuildingAlert();
		}
	}

	/// <summary>
	/// Fills empty camps in the player's hero and minion decks from the owned collections, then
	/// saves both deck sets.
	/// </summary>
	void CampUncamped(bool force = false)
	{
		if(BridafenGlobalVariables.s_globalVariables.Player.m_heroes == null)
		{
			return;
		}
		// heroCount walks the hero list backwards from the last index. It is shared across all
		// decks and never reset, so the loop adds each hero at most once. Later decks get only the
		// heroes left after earlier decks are full.
		int heroCount = BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count-1;

		if(BridafenGlobalVariables.s_globalVariables.Player.m_heroes != null)
		{
			// Hero auto-fill is skipped when the tutorial step equals c_maxCamps or 20.
			if(BridafenGlobalVariables.s_globalVariables.TutorialStep != c_maxCamps && BridafenGlobalVariables.s_globalVariables.TutorialStep != 20)
			{
				for(int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count; i++)
				{
					while(DeckHasEmptyCamp(BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i]) && heroCount >= 0)
					{
						// if the deck does not have maximum heroes, then fill it up until we run out of heroes.
						BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i].AddToDeck(BridafenGlobalVariables.s_globalVariables.Player.m_heroes[heroCount].m_id);
						heroCount--;
					}
				}
			}
		}

		List<int> minionIDs = new List<int>();
		if(BridafenGlobalVariables.s_globalVariables.Player.m_minions != null)
		{
			int minionMaxCamps = BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count - 1;
			if(BridafenGlobalVariables.s_globalVariables.Player.m_minions != null)
			{
				for(int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks.Count; i++)
				{
					CDeck minionDeck = BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i];

					// First find the defIDs of all the minions
					minionIDs.Clear();
					// Deck entries whose minion can no longer be found are removed from the deck.
					// The defIDs of the minions that remain are gathered so the fill below can
					// skip same-definition duplicates.
					for(int j = 0; j < minionDeck.m_deckIDs.Count; j++)
					{
						int id = minionDeck.m_deckIDs[j];
						CMinionItem minion = BridafenGlobalVariables.s_globalVariables.Player.FindMinionByID(id);
						if(minion == null)
						{
							minionDeck.RemoveFromDeck(id); // cleanup old deck
							continue;
						}
						minionIDs.Add(minion.m_defID);
					}

					// minionMaxCamps is likewise shared across decks. A minion skipped as a
					// duplicate still uses up its index, so later decks never see it.
					while(DeckHasEmptyCamp(minionDeck) && minionMaxCamps >= 0)
					{
						// don't add dupes from the same deck
						if(!minionIDs.Contains(BridafenGlobalVariables.s_globalVariables.Player.m_minions[minionMaxCamps].m_defID))
						{
							// if the deck does not have maximum minions, then fill it up until we run out of minions.
							BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i].AddToDeck(BridafenGlobalVariables.s_globalVariables.Player.m_minions[minionMaxCamps].m_id);
							minionIDs.Add (BridafenGlobalVariables.s_globalVariables.Player.m_minions[minionMaxCamps].m_defID);
						}
						minionMaxCamps--;
					}
				}
			}
		}
		// At tutorial step 11, hero deck 0 loses any hero whose defID is 5, including heroes that
		// the fill above just added.
		if(BridafenGlobalVariables.s_globalVariables.TutorialStep == 11)
		{
			List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0]);
			for(int i = 0; i < heroes.Count; i++)
			{
				if(heroes[i].m_defID == 5)
				{
					BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0].RemoveFromDeck(heroes[i].m_id);
				}
			}
		}
		// save the changes.
		BridafenGlobalVariables.s_globalVariables.Player.SaveHeroDecks();
		BridafenGlobalVariables.s_globalVariables.Player.SaveMinionDecks();
	}
	
	/// <summary>
	/// Waits one frame before closing the loading screens, so they close after the GameBoard window
	/// opened in BuildingsLoaded.
	/// </summary>
	IEnumerator CR_WaitFrameToClose(LoadingScreen ls, PvPLoadingScreen pls)
	{
		yield return null;
		if(ls != null)
		{
			ls.CloseWindow();
		}
		if(pls != null)
		{
			pls.ReadyToClose();
		}
	}

	/// <summary>
	/// Runs after the building assets load. It skins the buildings, then opens the board and shows
	/// or hides the shared UI. Last, it starts the world-map step or signals that a battle is
	/// ready.
	/// </summary>
	public void BuildingsLoaded()
	{
		List<TextureAtlasData> taas = null;
		List<SpriteAnimData> bAnims = null;
		// bAnims stays null when no damaged project was loaded, and that null is what each Display
		// call receives.
		if(m_damagedProject != null)
		{
			taas = m_damagedProject.GetChildrenOfType<TextureAtlasData>();
			bAnims = taas[0].GetChildrenOfType<SpriteAnimData>();
		}
		
		for(int i = 0; i < m_buildings.Count; ++i)
		{
			Building b = m_buildings[i];
			b.m_buildingUI.Display(bAnims);
		}

		// Event towers take the first sprite animation of the active event project's first atlas,
		// which overrides the Display call above.
		if(m_activeEventProject != null)
		{
			taas = m_activeEventProject.GetChildrenOfType<TextureAtlasData>();
			bAnims = taas[0].GetChildrenOfType<SpriteAnimData>();

			for(int i = 0; i < m_buildings.Count; ++i)
			{
				Building b = m_buildings[i];
				if(b.m_buildingType == Building.BuildingType.kEventTower)
				{
					b.m_buildingUI.DisplayInactiveEventTower(bAnims[0]);
				}
			}
		}
		// The event spot is activated and loaded only when its project arrived. It uses the
		// current event info from BridafenState.
		if(m_eventSpotProject != null)
		{
			taas = m_eventSpotProject.GetChildrenOfType<TextureAtlasData>();
			bAnims = taas[0].GetChildrenOfType<SpriteAnimData>();
			m_eventSpot.gameObject.SetActive(true);
			m_eventSpot.LoadEventSpot(BridafenState.Singleton.m_currentEventInfo, bAnims);
		}

		if(CWindowManager.Singleton.GetWindow("SplashScreens") != null)
		{
			CWindowManager.Singleton.UnloadWindow("SplashScreens");
		}
		CWindowManager.s_windowManager.OpenWindow("GameBoard");

		// start the check on friends progress if we are on the world map
		if(m_gamePortion == GamePortion.kOnWorldMap)
		{
			StartCoroutine(BridafenGameFlow.Singleton.CR_CheckFriendsProgress());
		}

		if(m_project != null && m_gamePortion != GamePortion.kInBattle)
		{
			// only enable dem gui controls if we have a map
			CommonUI.s_commonUI.Display(m_mapSpots.Count > 0);
		}

		LoadingScreen ls = CWindowManager.s_windowManager.GetWindow("LoadingScreen") as LoadingScreen;
		PvPLoadingScreen pls = CWindowManager.s_windowManager.GetWindow("PvPLoadingScreen") as PvPLoadingScreen;
		if(ls != null || pls != null)
		{
			StartCoroutine(CR_WaitFrameToClose(ls, pls));
		}

		// With map spots, kOpenNext goes straight to the marker-finished step. The center modes
		// first mark the sequence as played, so WorldMap_MapSpotFinished falls through to
		// WorldMap_DifficultyNotified without advancing a spot. The play modes start the hero
		// walk.
		if(m_mapSpots.Count > 0)
		{
			if (m_positioningMode == eWorldMapPositioning.kOpenNext)
			{
				WorldMap_MapSpotFinished();
			}
			else if(m_positioningMode == eWorldMapPositioning.kCenterCurrent || m_positioningMode == eWorldMapPositioning.kCenterFarthest)
			{
				m_wmSequencePlayed = true;
				WorldMap_MapSpotFinished();
			}
			else if (m_positioningMode == eWorldMapPositioning.kPlayNext || m_positioningMode == eWorldMapPositioning.kNone || m_positioningMode == eWorldMapPositioning.kPlayAndOpenNext)
			{
				WorldMap_MoveHero();
			}				
		}
		else if(m_mapData.m_creepWaves.Count > 0)
		{
			// now notify SetupWindow that we are ready to start
			if(CWindowManager.Singleton.IsWindowOpen("GameBoard") && !BridafenGlobalVariables.s_globalVariables.m_networkEnabled)
			{
				MessagePump.s_messagePump.SendReadyToStartMessage();
			}
		}
	}

	void CacheWindows()
	{
		// The flag makes repeat calls do nothing, so each window is cached only once.
		if(!m_windowsCached)
		{
			m_windowsCached = true;
			
			CWindowManager.Singleton.CacheWindow("LoadingScreen");
			CWindowManager.Singleton.CacheWindow("CharacterSelectUI");
			CWindowManager.Singleton.CacheWindow("BridafenGameBoardUi");
			CWindowManager.Singleton.CacheWindow("MPGameBoardUI");
			CWindowManager.Singleton.CacheWindow("MinionWaveSelection");
			CWindowManager.Singleton.CacheWindow("MinionDeckSelection");
			CWindowManager.Singleton.CacheWindow("LevelInfoWindow");
			CWindowManager.Singleton.CacheWindow("LevelSelectWindow");
			CWindowManager.Singleton.CacheWindow("RecruiterWindowNew");
			CWindowManager.Singleton.CacheWindow("EventWindow");
			CWindowManager.Singleton.CacheWindow("HeroModificationWindow");
			CWindowManager.Singleton.CacheWindow("MinionModificationWindow");
			CWindowManager.Singleton.CacheWindow("EvolutionResultsWindow");
			CWindowManager.Singleton.CacheWindow("MinionEvolutionWindow");
			CWindowManager.Singleton.CacheWindow("InventoryWindow");
			CWindowManager.Singleton.CacheWindow("MinionInventoryWindow");
			CWindowManager.Singleton.CacheWindow("ShredPopup");
			CWindowManager.Singleton.CacheWindow("FusionWindow");
			CWindowManager.Singleton.CacheWindow("MinionFusionWindow");
			CWindowManager.Singleton.CacheWindow("RewardsPopup");
			CWindowManager.Singleton.CacheWindow("StorePopup");
			CWindowManager.Singleton.CacheWindow("SocialWindow");
			CWindowManager.s_windowManager.CacheWindow("EndBattleUi");
			CWindowManager.Singleton.CacheWindow("AchievementsWindow");
			CWindowManager.Singleton.CacheWindow("AchievementPopup");
			CWindowManager.Singleton.CacheWindow("PauseMenu");
			CWindowManager.Singleton.CacheWindow("StoreWindow");
			CWindowManager.Singleton.CacheWindow("CollectionWindow");
			CWindowManager.Singleton.CacheWindow("InfoMsgWindow");
			CWindowManager.Singleton.CacheWindow("StatusEffectTooltipUI");
			CWindowManager.Singleton.CacheWindow("BuildingClosedWindow");
			CWindowManager.Singleton.CacheWindow("HelpWindow");
			CWindowManager.Singleton.CacheWindow("PvPWindow");
		}
	}

	public void HeroesLoaded()
	{
		m_heroLoadCount--;
		if(m_heroLoadCount == 0)
		{
		}
	}

	/// <summary>
	/// Places the hero, then plays the win celebration or spawns the hero directly. The celebration
	/// ends by spawning the hero too.
	/// </summary>
	public void WorldMap_StartSequence()
	{
		WorldMap_PlaceHero();

		// play party poppers and "stages cleared"
		if(!m_wmSequencePlayed && BridafenGameboardUi.Singleton() != null && BridafenGameboardUi.Singleton().m_wonLastFight)
		{
			// The celebration plays on a first win, or when the level is cleared now but was not
			// flawless before. m_levelID is cast to the stage difficulty for ClearedLevel.
			if(!BridafenGameboardUi.Singleton().m_wonPreviously || 
				(!BridafenGameboardUi.Singleton().m_flawlessPreviously && m_currentMapSpot.ClearedLevel((CreepWaves.StageDifficulty)m_levelID)))
			{
				StartCoroutine(CR_WorldMap_ShowWin());
			}
			else
			{
				WorldMap_SpawnHero();
			}
		}
		// spawn the hero
		else
		{
			WorldMap_SpawnHero();
		}
	}

	/// <summary>
	/// Waits one second, plays the flawless or victory effect on the current map, and spawns the
	/// hero 0.25 s after the effect ends. Every step checks again that the board is still on the
	/// world map.
	/// </summary>
	IEnumerator CR_WorldMap_ShowWin()
	{
		if(m_gamePortion == GamePortion.kOnWorldMap)
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		if(m_gamePortion == GamePortion.kOnWorldMap)
		{
			ParticleSystem2DManager.ParticleSystemPointer ptr = new ParticleSystem2DManager.ParticleSystemPointer();
			ParticleSystem2DManager.ParticleSystem mapParticleSystem = null;
			if(m_currentMapSpot.ClearedLevel((CreepWaves.StageDifficulty)m_levelID))
			{
				mapParticleSystem = ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_flawlessPS, ptr, m_currentMapSpot.m_map.transform, Vector3.zero, 0);
			}
			else
			{
				mapParticleSystem = ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_victoryPS, ptr, m_currentMapSpot.m_map.transform, Vector3.zero, 0);
			}
			
			// Polls each frame until the pointer's system is cleared. If the board leaves the
			// world map meanwhile, the particles are stopped and killed, and the spawn below is
			// then skipped.
			while(ptr.m_system != null)
			{
				if(m_gamePortion != GamePortion.kOnWorldMap)
				{
					ptr.m_system.StopAndKillParticles();
				}
				yield return null;
			}
			
			if(m_gamePortion == GamePortion.kOnWorldMap)
			{
				yield return new WaitForSeconds(0.25f);
				WorldMap_SpawnHero();
			}
		}
	}

	void WorldMap_PlaceHero()
	{
		if(m_gamePortion != GamePortion.kOnWorldMap)
		{
			return;
		}
		
		// Play modes start the hero at the current spot it will walk from. The open and center
		// modes place it at the farthest reached spot.
		if(m_positioningMode == eWorldMapPositioning.kNone || m_positioningMode == eWorldMapPositioning.kPlayNext || m_positioningMode == eWorldMapPositioning.kPlayAndOpenNext)
		{
			m_wmHero.Place(m_currentMapSpot, HeroesLoaded);
		}
		else
		{
			m_wmHero.Place(m_farthestMapSpot, HeroesLoaded);
		}
	}
	
	public void WorldMap_SpawnHero()
	{
		m_wmHero.PostLoadInit();
	}
	
	//Play the movement or animations to progress to the next map spot after a battle.
	public void WorldMap_MoveHero()
	{
		if(m_gamePortion != GamePortion.kOnWorldMap)
		{
			return;
		}
		
		// A walk starts only in the play modes and only when the current spot has a connected
		// curve. On arrival the walk calls WorldMap_MoveHeroFinished. All other cases skip both
		// the walk and the difficulty dialog.
		if(m_positioningMode == eWorldMapPositioning.kNone || m_positioningMode == eWorldMapPositioning.kPlayNext || m_positioningMode == eWorldMapPositioning.kPlayAndOpenNext)
		{
			if(m_currentMapSpot.m_connectedCurve != null)
			{
				m_moveToMapSpot = m_currentMapSpot;
				m_wmHero.StartWalking(WorldMap_MoveHeroFinished);
			}
			else
			{
				WorldMap_DifficultyNotified();
			}
		}
		else
		{
			WorldMap_DifficultyNotified();			
		}
	}
	
	public void WorldMap_MoveHeroFinished()
	{
		if(m_gamePortion != GamePortion.kOnWorldMap)
		{
			return;
		}
		
		// Needs m_moveToMapSpot.m_nextMapSpot to be non-null. A next marker that is still hidden
		// is revealed with a spawn effect, and the dialog step waits for that effect. Otherwise
		// the dialog step runs at once.
		if(m_moveToMapSpot != null && !m_wmSequencePlayed && !m_moveToMapSpot.m_nextMapSpot.m_map.gameObject.activeSelf)
		{
			ParticleSystem2DManager.ParticleSystemPointer ptr = new ParticleSystem2DManager.ParticleSystemPointer();
			ParticleSystem2DManager.ParticleSystem mapParticleSystem = ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_spawnHeroParticleSystem, ptr, 
                                                                                                                                        m_moveToMapSpot.m_nextMapSpot.m_map.transform, Vector3.zero, 0);
			m_moveToMapSpot.m_nextMapSpot.SetActive(true);
			StartCoroutine(CR_WorldMap_ShowNewMarker(mapParticleSystem));
		}
		else
		{
			WorldMap_MapSpotFinished();
		}
	}
	
	/// <summary>
	/// Polls each frame until the effect no longer points to a system, then waits 0.25 s before
	/// continuing the sequence.
	/// </summary>
	private IEnumerator CR_WorldMap_ShowNewMarker(ParticleSystem2DManager.ParticleSystem mapParticleSystem)
	{
		while(mapParticleSystem.m_pointedTo != null)
		{
			yield return null;
		}
		
		// just a little time lag before moving on
		yield return new WaitForSeconds(0.25f);
		WorldMap_MapSpotFinished();
	}
	
	public void WorldMap_MapSpotFinished()
	{
		if(m_gamePortion != GamePortion.kOnWorldMap)
		{
			return;
		}

		// if it hasn't been played, and it is a new world, then play the new world splash screen
		if(!m_wmSequencePlayed && BridafenGameboardUi.Singleton().m_wonLastFight && !BridafenGameboardUi.Singleton().m_wonPreviously)
		{
			// if the next one is in the next provice, then play the splash screen
			if(m_currentMapSpot.m_nextMapSpot == null || 
               m_currentMapSpot.m_provinceNumber != m_currentMapSpot.m_nextMapSpot.m_provinceNumber || 
				m_currentMapSpot.m_nextMapSpot == m_currentMapSpot)
			{
				// m_levelID 0 announces medium and 1 announces hard, in the current province's
				// title. The CollectionDef is looked up by the province number as a string. Format
				// argument 0 is the difficulty name and argument 1 is the province title. Closing
				// the dialog continues to WorldMap_DifficultyNotified.
				if(m_levelID == 0)
				{
					CollectionDef province = StaticDatatableManager.Singleton.GeTableObjPtr("CollectionDef", m_currentMapSpot.m_provinceNumber.ToString()) as CollectionDef;
					object[] tmp = new object[] { IdolLanguage.Get("liw.ui.med"), province.m_title};
					CUIManager.Singleton.EnableDialog(string.Format(IdolLanguage.Get("gb.difficulty.title"), tmp[0]), 
						string.Format(IdolLanguage.Get("gb.difficulty.msg"), tmp), 
						IdolLanguage.Get("gb.difficulty.ok"), WorldMap_DifficultyNotified);
				}
				else if(m_levelID == 1)
				{
					CollectionDef province = StaticDatatableManager.Singleton.GeTableObjPtr("CollectionDef", m_currentMapSpot.m_provinceNumber.ToString()) as CollectionDef;
					object[] tmp = new object[] { IdolLanguage.Get("liw.ui.hard"), province.m_title};
					CUIManager.Singleton.EnableDialog(string.Format(IdolLanguage.Get("gb.difficulty.title"), tmp[0]), 
						string.Format(IdolLanguage.Get("gb.difficulty.msg"), tmp), 
						IdolLanguage.Get("gb.difficulty.ok"), WorldMap_DifficultyNotified);
				}
				else
				{
					WorldMap_DifficultyNotified();
				}
			}
			else
			{
				WorldMap_DifficultyNotified();
			}
		}
		else
		{
			WorldMap_DifficultyNotified();
		}
	}
	
	/// <summary>
	/// Final step of the world-map sequence. GetWindow("LevelInfoWindow") must return a window
	/// here, and CacheWindows caches it.
	/// </summary>
	public void WorldMap_DifficultyNotified()
	{
		if(!m_wmSequencePlayed && !CWindowManager.Singleton.GetWindow("LevelInfoWindow").gameObject.activeSelf)
		{
			// The open modes advance to the next spot and publish it to LevelInfoWindow. The
			// window opens only while CommonUI is the current window. kPlayNext only advances, and
			// the center modes leave the spot unchanged.
			if(m_positioningMode == eWorldMapPositioning.kNone || m_positioningMode == eWorldMapPositioning.kOpenNext || m_positioningMode == eWorldMapPositioning.kPlayAndOpenNext)
			{
				m_currentMapSpot = m_currentMapSpot.m_nextMapSpot;
				LevelInfoWindow.s_mapSpot = m_currentMapSpot;
				
				// load the level select window
				if(CWindowManager.Singleton.CurrentWindow == CommonUI.s_commonUI)
				{
					CWindowManager.Singleton.OpenWindow("LevelInfoWindow");
				}
			}
			else if (m_positioningMode == eWorldMapPositioning.kPlayNext)
			{
				m_currentMapSpot = m_currentMapSpot.m_nextMapSpot;
			}
		}
		
		// These resets always run, so a later BuildingsLoaded centers on the current spot and no
		// win effect or dialog replays.
		m_positioningMode = eWorldMapPositioning.kCenterCurrent;
		m_wmSequencePlayed = true;
		BridafenGameboardUi.Singleton().m_wonLastFight = false;
		BridafenGameboardUi.Singleton().m_wonPreviously = false;
		BridafenGameboardUi.Singleton().m_flawlessPreviously = false;
	}
	
	public void DebugWinCamp()
	{
		EnterSetupMode();
	}
	
	/// <summary>
	/// Removes every child of the background panel, including the effects prefab. Unity destroys
	/// them at the end of the frame.
	/// </summary>
	void DestroyBGs()
	{
		foreach(Transform child in m_backgroundImagePanel.transform)
		{
			Destroy(child.gameObject);
		}
	}
	
	void CreateEffectsPrefab(PrefabData pfd)
	{
		GameObject prefab = pfd.m_prefabAsset.m_asset as GameObject;
		CUtilFunctions.InstantiateAsChild(m_backgroundImagePanel, prefab);
	}
	
	/// <summary>
	/// Adds one pixel-perfect background image under the panel. The pivot sets which edge or corner
	/// sits at the panel origin, so several images meet at the centre.
	/// </summary>
	UITexture CreateBg(ImageData imageData, string nameSuffix, UIWidget.Pivot pivot)
	{
		GameObject newObj = new GameObject("BgImage_" + nameSuffix);
		newObj.transform.parent = m_backgroundImagePanel;
		
		UITexture newTexture = newObj.AddComponent<UITexture>();
		newTexture.mainTexture = imageData.m_imageAsset.m_asset as Texture;
		newTexture.pivot = pivot;
		newTexture.MakePixelPerfect();
		
		// Note: We need to shift the images up a little for the far bg so it doesn't overlap the other layer.
		float shiftYAmt = 0.0f;
		// Images with a bottom pivot sit one unit lower on y than the others.
		if(pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomRight ||
			pivot == UIWidget.Pivot.BottomLeft)
		{
			shiftYAmt = -1.0f;
		}

		// set the position and depth
		newObj.transform.localPosition = new Vector3(0.0f, shiftYAmt, 200.0f);
		newTexture.depth = -5;
		
		// keep a pointer to it, cause we'll need to tex coords for it
		if(m_numBgTextures < m_bgTextures.Length)
		{
			m_bgTextures[m_numBgTextures++] = newTexture;
		}
		
		return newTexture;
	}
	
	/// <summary>
	/// Creates one, two or four background images by map style, plus an optional effects prefab,
	/// and records the images from index 0 again.
	/// </summary>
	void SetupBackground(MapData mapdata)
	{
		// there can be up to four layers of background
		m_numBgTextures = 0;
		switch(mapdata.m_mapStyle)
		{
		case MapData.MapStyle.kSingle:
			// create background 1, original image left as-is
			CreateBg(mapdata.m_mapImgLL, "LL", UIWidget.Pivot.Center);
			break;
		case MapData.MapStyle.kLeftAndRight:
			// create background 1, left-bottom 
			CreateBg(mapdata.m_mapImgLL, "LL", UIWidget.Pivot.Right);
			// create background 2, right-bottom
			CreateBg(mapdata.m_mapImgLR, "LR", UIWidget.Pivot.Left);
			break;
		case MapData.MapStyle.kUpAndDown:
			// Note: Y is flipped for textures
			// create background 1, left-bottom 
			CreateBg(mapdata.m_mapImgLL, "LL", UIWidget.Pivot.Top);
			// create background 2, left-top
			CreateBg(mapdata.m_mapImgUL, "UL", UIWidget.Pivot.Bottom);
			break;
		case MapData.MapStyle.kFour:
			// create background 1, left-bottom
			CreateBg(mapdata.m_mapImgLL, "LL", UIWidget.Pivot.TopRight);
			// create background 2, right-bottom
			CreateBg(mapdata.m_mapImgLR, "LR", UIWidget.Pivot.TopLeft);
			// create background 3, right-top
			CreateBg(mapdata.m_mapImgUL, "UL", UIWidget.Pivot.BottomRight);
			// create background 4, lest-top
			CreateBg(mapdata.m_mapImgUR, "UR", UIWidget.Pivot.BottomLeft);
			break;
		}
		
		// instantiate a prefab?
		if(mapdata.m_mapEffectsPrefab != null)
		{
			CreateEffectsPrefab(mapdata.m_mapEffectsPrefab);
		}
	}
	
	/// <summary>
	/// Runs once, and only after loading has finished. It makes this board the static instance and
	/// creates the two player slots with indices 0 and 1 before GameStart.
	/// </summary>
	void LateStart()
	{
		// if we aren't fully loaded, or we've already started, just return
		if(!m_loaded || m_lateStartDone)
			return;
		
		// remember that we did a late start
		m_lateStartDone = true;

		// set the gameboard as a static singleton
		s_gameBoard = this;

		m_players[0] = new PlayerData();
		m_players[1] = new PlayerData();
		m_players[0].m_playerIndex = 0;
		m_players[1].m_playerIndex = 1;
		
		
		GameStart();
	}

	// for debug
	public void StartDefaultBattle()
	{
		m_waves = null;
		m_waves = m_mapData.m_creepWaves[0];
		StartBattle();
	}

	// for debug
	public void StartBattle(int level)
	{
		m_waves = null;
		if(level >= 0)
		{
			m_levelID = level;
		}
		m_waves = m_mapData.m_creepWaves[m_levelID];
		StartBattle();
	}

	// check whether we are okay to start or not.
	public bool OkToStart(out string errorTitle, bool defaultStart)
	{
		errorTitle = null;
		return true;
	}

	/// <summary>
	/// With no waves chosen, it opens level select, or shows a dialog when the map has none. With
	/// waves chosen, it places the character select menu and starts the level coroutine, which
	/// calls BeginBattle.
	/// </summary>
	public void StartBattle()
	{
		if (m_waves == null)
		{
			if(m_mapData.m_creepWaves.Count > 0)
			{
				LevelSelectWindow.s_levelSelectWindow.OpenLevelSelect(m_mapData.m_creepWaves);
			}
			else
			{
				CUIManager.Singleton.EnableDialog("Levels", "There are no levels on this map.", "OK");
			}
		}
		else
		{
			//	build the chooser
			m_charSelectMenu = CWindowManager.Singleton.GetWindow("CharacterSelectMenu") as CharacterSelectMenu;
			
			// In multiplayer the menu goes under the multiplayer board UI, and both sides' minion
			// timers restart at zero.
			if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
			{
				// move the menu under the multiplayer UI
				m_charSelectMenu.transform.parent = BridafenGameboardUi.s_mpGameboardUI.transform;
				
				BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer = FixedPoint.zero;
				BridafenGlobalVariables.s_globalVariables.Opponent.m_minionTimer = FixedPoint.zero;
			}
			else
			{
				m_charSelectMenu.transform.parent = this.transform;
			}

			m_charSelectMenu.transform.localScale = Vector3.one;
			// Sets the menu's local y to -534 under the parent chosen above, at unit scale.
			m_charSelectMenu.transform.localPosition = Vector3.up * -534.0f;
			
			if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
			{
				m_charSelectMenu.m_parent = BridafenGameboardUi.s_mpGameboardUI.transform;
			}
			else
			{
				m_charSelectMenu.m_parent = this.transform;
			}
			StartCoroutine(BridafenGameFlow.Singleton.CR_StartLevel(m_waves, new BridafenGameFlow.boolCallback(BeginBattle)));
		}
	}

	public void ReturnToTown()
	{
		LoadNewBoard("WorldMap");
    }
}
