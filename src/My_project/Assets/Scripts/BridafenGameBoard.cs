/*
 * Runs one battle on the board from start to finish. BeginBattle resets the waves, ticks, players
 * and object ids, then opens the UI for the current mode. EndBattle closes the battle UI, opens a
 * screen chosen by mode and puts the board back into setup mode. The spawn methods place heroes
 * and minions and record them in the active lists and the id dictionary. The Release methods only
 * add objects to removal lists, while ReleaseAll returns every pooled object at once and clears
 * all of those lists. SpotClick, Update and the time-speed methods turn player input into menus,
 * the pause screen and changes to the shared TickManager speed factor.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public partial class BridafenGameBoard : CWindow
{
	void BeginBattle(bool success)
	{
		m_crcTest.Reset();
		DBG_CRC = false;
		
		// When the battle failed to begin, only the CRC test state has been reset at this point.
		// The board switches to WorldMap and none of the setup below runs.
		if(!success)
		{
			LoadNewBoard("WorldMap");
			return;
		}

		List<RalveZo.TutorialEntryData> tutorialEntries = m_mapData.GetChildrenOfType<RalveZo.TutorialEntryData>();
		// Tutorial entries are added only when the map has some and the global tutorial flag is
		// set. The loop runs backwards, so with three entries they are added as 2, 1, 0, and only
		// entry 0, the last one added, is shown.
		if (tutorialEntries.Count > 0 && BridafenGlobalVariables.s_globalVariables.m_inTutorial)
		{
			for (int i = tutorialEntries.Count - 1; i >= 0; i--)
			{
				RalveZo.TutorialEntryData entryData = tutorialEntries[i];
				TutorialEntry entry = TutorialManager.CreateEntryFromData(entryData);
				TutorialManager.Singleton().AddEntry(entry);
				m_tutorialEntries.Add(entry);

				if (i == 0)
				{
					TutorialManager.ShowTutorial(entry.m_id);
				}
			}
		}

		m_forceGameOver = false;
		m_forceQuit = false;

		// Open windows depending on mode
		m_gameOver = false;

		CWindowManager.Singleton.CloseWindow("HeroModificationWindow");
		CWindowManager.Singleton.CloseWindow("InventoryWindow");

		// Multiplayer tells the PvP loading screen it may close and opens MPGameBoardUI. Every
		// other mode opens the single-player board UI.
		if(m_levelMode == eLevelMode.kMultiplayer)
		{
			// Close the loading screen
			PvPLoadingScreen.s_loadingScreen.ReadyToClose();
			CWindowManager.s_windowManager.OpenWindow("MPGameBoardUI");
		}
		else
        {
            CWindowManager.s_windowManager.OpenWindow("BridafenGameBoardUi");
		}

		CWindowManager.Singleton.OpenWindow("CharacterSelectMenu");
		CommonUI.s_commonUI.Hide();

		TickManager.s_tickManager.ResetTicks();

		// Reset Traffique
		m_mapData.m_activeWaves = m_waves;
		m_mapData.ResetTraffic();
		m_waves.Reset(false);
		m_minionWaves.Reset();

		// The id dictionary and m_nextId are cleared here, before EnableSpots calls
		// GetIDRegisterNewObject for every spot.
		m_activeObjectIdDict.Clear();

		// Reset ids
		m_nextId = 0;
		
		// Set speed
		TickManager.s_tickManager.m_speedFactor = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;

		// Start time
		m_gameClock = FixedPoint.Zero;

		// Make sure all spots are displayed
		EnableSpots();

		// Player spots
		SetupWaves(true);

		SetupDeck();

		BridafenGlobalVariables.s_globalVariables.RegisterMultiplayerObjects();

		// In multiplayer, creeps do not start at once: a countdown starts with its timers at zero
		// and game-over tick mode on. In other modes creeps start immediately and there is no
		// countdown.
		if(m_levelMode == eLevelMode.kMultiplayer)
		{
			m_creepsCountDownStarted = true;
			m_creepsStarted = false;
			m_creepsCountDownTimer = FixedPoint.Zero;
            m_gameCountDownTimer = FixedPoint.Zero;
            m_gameCountDownEnabled = true;
			m_gameOverTickMode = true;
		}
		else
		{
			m_creepsCountDownStarted = false;
			m_creepsStarted = true;
			m_gameCountDownEnabled = false;
			m_gameOverTickMode = false;
		}

		m_waveStartSent = false;
		m_waveStartSentSyncCount = 0;
		m_gameCountDownPaused = false;

        m_minionWavesReadySyncCount = 0;
        m_minionWavesReady = false;
		m_minionWavesEndedSyncCount = 0;
		m_minionWavesEnded = false;

		m_gamePendingMinions = 0;

		m_gameOverTickTimer = FixedPoint.Zero;

		if (m_gamePauseBetweenWaves)
		{
			// We must clear the prepare minion waves if we want to support wave pausing
			// This is due to the fact that the wave index number MUST match whats on the other client's gameboard
			m_minionWaves.Clear();
		}

		// Puts the wave selection window back to wave 0, but only if that window exists.
		if (m_minionWavesEnabled)
		{
        	MinionWaveSelection ms = (MinionWaveSelection)CWindowManager.Singleton.GetWindow("MinionWaveSelection");
			if (ms != null)
			{
				ms.WaveNum = 0;
			}
		}

		// Resets each shortcut, collector, intersection, blocker and passive event of the active
		// waves. Intersections are the only ones whose Reset takes no argument.
		for (int i = 0; i < m_mapData.m_activeWaves.m_shortCuts.Count; i++)
		{
			 m_mapData.m_activeWaves.m_shortCuts[i].Reset(false);
		}
		
		for (int i = 0; i < m_mapData.m_activeWaves.m_collectors.Count; i++)
		{
			 m_mapData.m_activeWaves.m_collectors[i].Reset(false);
		}

		for (int i = 0; i < m_mapData.m_activeWaves.m_intersections.Count; i++)
		{
			 m_mapData.m_activeWaves.m_intersections[i].Reset();
		}
		
		for (int i = 0; i < m_mapData.m_activeWaves.m_blockers.Count; i++)
		{
			 m_mapData.m_activeWaves.m_blockers[i].Reset(false);
		}

		for (int i = 0; i < m_mapData.m_activeWaves.m_passiveEvents.Count; i++)
		{
			 m_mapData.m_activeWaves.m_passiveEvents[i].Reset(false);
		}
		// Setup Players
		m_monsterScore = 0;
		// m_players is indexed from 0 to numberOfPlayers - 1, so it must hold two entries in
		// multiplayer.
		int numberOfPlayers = 1;

		if(m_levelMode == eLevelMode.kMultiplayer)
		{
			numberOfPlayers = 2;
		}

		for(int i = 0; i < numberOfPlayers; i++)
		{
			// Gold, score gold and health are set to zero first, so the starting money and hearts
			// from m_waves are applied on top of zero.
			m_players[i].m_gold = 0;
			m_players[i].m_scoreGold = 0;
			m_players[i].AddMoney(m_waves.StartingMoney, true);
	
			m_players[i].m_health = 0;
			m_players[i].SetBaseHealth(m_waves.Hearts);
			
			s_gameBoard.m_mapData.ActivateSpots(i);
		}

		m_boardMode = BridafenGameBoard.GameBoardMode.kPlay;

		// Game Override
		if(m_cheatMode)
		{
			// FromThousandths(1) sets both difficulty values to 0.001 while cheat mode is on.
			m_waves.m_levelReward.m_difficultyScale = FixedPoint.FromThousandths(1);
			m_waves.m_levelReward.m_difficultyPerWave = FixedPoint.FromThousandths(1);
			m_players[0].RemoveHealth(-30000);
		}

		// m_waves.m_waves must have at least one wave. Its paths and the time between waves are
		// passed to the board UI.
		RalveZo.CreepWave firstWave = m_waves.m_waves[0];
		RalveZo.CreepPath[] paths = firstWave.GetLocators(m_waves);
		BridafenGameboardUi.Singleton().NextWaveAvailable(paths, m_waves.TimeBetweenWaves, true);
	}

	public void EndBattle()
	{
		// EndBattle does nothing unless the game portion is kInBattle.
		if(m_gamePortion != GamePortion.kInBattle)
		{
			return;
		}

		BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero = null;

		CWindowManager.Singleton.CloseWindow("MPGameBoardUI");
		CWindowManager.Singleton.CloseWindow("BridafenGameBoardUi");
		m_charSelectMenu.CloseForReal();
		
		// Event mode reopens EventWindow on its level-select state, and the cast expects that
		// window to exist. Multiplayer disconnects from Photon and opens PvPWindow. Every other
		// mode opens EndBattleUi.
		switch(m_levelMode)
		{
		case eLevelMode.kEvent:
			EventWindow eventWindow = (EventWindow)CWindowManager.Singleton.GetWindow("EventWindow");
			eventWindow.WindowMode = EventWindow.WindowState.kLevelSelectWindow;
			CWindowManager.Singleton.OpenWindow("EventWindow");
			break;

		case eLevelMode.kMultiplayer:
			PhotonNetwork.Disconnect();
			CWindowManager.Singleton.OpenWindow("PvPWindow");
			break;

		default:
			CWindowManager.Singleton.OpenWindow("EndBattleUi");			
			break;
		}

		// The opponent's dead heroes are cleared before the opponent itself is cleared.
		if(BridafenGlobalVariables.s_globalVariables.Opponent != null)
		{
			BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Clear();
			BridafenGlobalVariables.s_globalVariables.ClearOpponent();
		}

		// Clear player battle stuff
		BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Clear();

		// Reset Spots
		EnableSpots();
		// This is the same spot, camp and wave reset that EnterSetupMode performs.
		SetupCamps(false, -1);
		SetupWaves(false);

		TickManager.s_tickManager.m_speedFactor = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;

		m_boardMode = BridafenGameBoard.GameBoardMode.kSetup;

		// These flags return to their default values so the next battle starts from them.
		m_creepsEnabled = true;
		m_questDeathRecover = true;
		m_limitNumHeroesMode = false;
	}

	public void EnterSetupMode()
	{
		m_waves = null;
		
		// m_levelID indexes m_creepWaves, so it must be in range. If the map has no creep waves,
		// m_waves stays null and EnableSpots then shows every spot as inactive.
		if(m_mapData.m_creepWaves != null && m_mapData.m_creepWaves.Count > 0)
		{
			m_waves = m_mapData.m_creepWaves[m_levelID];
			m_mapData.m_activeWaves = m_mapData.m_creepWaves[m_levelID];
		}

		// Reset Spots
		EnableSpots();
		SetupCamps(false, -1);
		SetupWaves(false);

		m_boardMode = BridafenGameBoard.GameBoardMode.kSetup;
	}

	void SettingsClicked()
	{
	}

	void ResumeClicked()
	{
	}

	void MainMenuClicked()
	{
		// Application.LoadLevel loads the Setup scene by name.
		Application.LoadLevel("Setup");
	}

	public void GameStart()
	{
		// The ticks are reset before the handler is installed and the manager unpaused, so the
		// first handled tick counts from zero.
		TickManager.s_tickManager.ResetTicks();
		TickManager.s_tickManager.SetTickHandler(m_tickDelegate);
		TickManager.s_tickManager.Unpause();

		m_gameStarted = true;
	}

	public void EnableSpots()
	{
		// Setup Waves
		if(m_mapData.m_creepWaves.Count > 0)
		{
			RalveZo.CreepWaves waves = m_mapData.m_activeWaves;
			
			for(int i = 0; i < waves.m_meleeSpots.Count; i++)
			{
				// active is true only when the board's m_waves is the same object as the map's
				// active waves. It is the same value on every pass of the loop.
				bool active = false;
				
				if(m_waves != null && m_waves == waves)
				{
					active = true;
				}

				waves.m_meleeSpots[i].DisplaySpot(active);
				// Every call registers each spot again and overwrites its m_ID with the new id.
				waves.m_meleeSpots[i].m_spot.m_ID = GetIDRegisterNewObject(waves.m_meleeSpots[i].m_spot);
			}
			
			for(int i = 0; i < waves.m_rangedSpots.Count; i++)
			{
				bool active = false;
				
				if(m_waves != null && m_waves == waves)
				{
					active = true;
				}
				
				waves.m_rangedSpots[i].DisplaySpot(active);
				waves.m_rangedSpots[i].m_spot.m_ID = GetIDRegisterNewObject(waves.m_rangedSpots[i].m_spot);
			}
		}
	}

	public void DisableSpots(int campNum)
	{
		foreach(RalveZo.CampSpot spot in m_campSpots)
		{
			if(spot.m_campNum < campNum)
			{
				continue;
			}
		}
	}

	/// <summary>
	/// Returns the first kSocialCamp spot in list order. It returns null when m_campSpots is null
	/// or no such spot exists.
	/// </summary>
	public RalveZo.CampSpot GetSocialCamp()
	{
		if(m_campSpots != null)
		{
			for(int i = 0; i < m_campSpots.Count; i++)
			{
				RalveZo.CampSpot spot = m_campSpots[i];
				
				if(spot.m_campType == RalveZo.CampSpot.CampType.kSocialCamp)
				{
					return spot;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Camps are matched by comparing their hero with ==, and spots without a camp are skipped.
	/// Unlike GetSocialCamp, this method does not check m_campSpots for null.
	/// </summary>
	public RalveZo.CampSpot GetCamp(CHeroItem hero)
	{
		for(int i = 0; i < m_campSpots.Count; i++)
		{
			if(m_campSpots[i].m_camp != null && m_campSpots[i].m_camp.Hero == hero)
			{
				return m_campSpots[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns false with a warning until the global data has loaded.
	/// </summary>
	public bool DeckHasEmptyCamp(CDeck deck)
	{
		if(BridafenGlobalVariables.s_globalVariables.m_globalPtrData == null || BridafenGlobalVariables.s_globalVariables.m_globalFlags == null || !BridafenGlobalVariables.s_globalVariables.m_globalFlags.DataLoaded)
        {
            DebugConsole.LogWarning("Can't camp... Global data not loaded");
            return false;
        }

        for (int i = 0; i < c_maxCamps; ++i)
        {
			if(BridafenGlobalVariables.s_globalVariables.m_globalPtrData.IsCampUnlocked(i))
			{
				// A camp counts as empty by count, not by content: an unlocked index i is empty
				// when the deck has i or fewer ids. For example, with camps 0 to 2 unlocked and
				// two deck ids, i = 2 returns true.
				if(deck.m_deckIDs == null || deck.m_deckIDs.Count <= i)
				{
            		return true;
				}
			}
        }
		
		return false;
	}

	/// <summary>
	/// Counts the unlocked camp indices from 0 to c_maxCamps - 1. Unlike DeckHasEmptyCamp, it has
	/// no data-loaded guard.
	/// </summary>
	public int NumUnlockedCamps()
	{
		int n = 0;

		for(int i = 0; i < c_maxCamps; i++)
		{
			if(BridafenGlobalVariables.s_globalVariables.m_globalPtrData.IsCampUnlocked(i))
			{
				n++;
			}
		}

		return n;
	}

	public void SpotClick( Spot s )
	{
		// Clicks are handled only in play mode and only while the sell menu's timer is not
		// running.
		if(boardMode == BridafenGameBoard.GameBoardMode.kPlay && !m_characterSellMenu.TimerRunning)
		{
			if(s.m_placementSpot.m_occupied != null)
			{
				if(!BridafenGameBoard.s_gameBoard.m_selectingSupport)
				{
					m_characterSellMenu.m_locator = s.gameObject;
					foreach (DetailRadialItem target in m_characterSellMenu.m_radialItems)
					{
						target.m_go = s.gameObject;
					}
					m_characterSellMenu.SetSupport(s.m_spotType == Spot.SpotLocation.Support);
					m_sellText.text = s.m_campHero.GetSell(true).ToString();
					m_characterSellMenu.m_hero = s.m_campHero.Hero;
					m_characterSellMenu.CurrentSpot = s;
					m_characterSellMenu.m_character = s.m_placementSpot.m_occupied;
					// A read-only info panel opens for a non-local spot before creeps start, or
					// for any spot once creeps have started in multiplayer. Otherwise the sell
					// menu opens. For example, a local spot in single-player after creeps start
					// opens the sell menu.
					if ((!s.m_isLocal && !BridafenGameBoard.s_gameBoard.m_creepsStarted) ||
						(BridafenGameBoard.s_gameBoard.m_creepsStarted && (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)))
					{
						ShowNonLocalInfo(s);
					}
					else
					{
						CWindowManager.Singleton.OpenWindow("CharacterSellMenu");
					}
				}
				else
				{
					m_characterSellMenu.SelectTarget(s);
				}
			}
			else if(s.m_isLocal)
			{
				// Check if enough places are available
				if(s_gameBoard.m_limitNumHeroesMode &&
				   (s_gameBoard.m_creepsStarted || s_gameBoard.NumPlayerActiveHeroes >= s_gameBoard.m_mpHeroLimit))
				{
					return;
				}

				if((m_levelMode == eLevelMode.kMultiplayer) && (s_gameBoard.m_charSelectMenu.m_placedHeroCount >= s_gameBoard.m_mpHeroLimit))
				{
					return;
				}

				if(!BridafenGameBoard.s_gameBoard.m_selectingSupport)
				{
					// When s_tutoSpot is null any spot opens the select menu. Otherwise only the
					// spot whose node name equals it does.
					if(s_tutoSpot == null || s.m_placementSpot.m_nodeName.Equals(s_tutoSpot))
					{
						m_charSelectMenu.CurrentSpot = s;
						CWindowManager.Singleton.OpenWindow("CharacterSelectMenu");
					}
				}
			}
		}
	}

	void ShowNonLocalInfo(Spot s)
	{
		// Returns early when the spot has no camp hero or the camp hero has no hero item.
		if(s.m_campHero == null || s.m_campHero.Hero == null) return;

		CampSelectWindow heroDetails = BridafenGameBoard.s_gameBoard.m_heroDetails;
		DetailRadialMenu sellMenu = BridafenGameBoard.s_gameBoard.m_characterSellMenu;

		m_heroDetails.m_item = s.m_campHero.Hero;
		m_heroDetails.m_character = s.m_placementSpot.m_occupied;

		CWindowManager.Singleton.EnableCollider(CloseCharInfo);
		CWindowManager.Singleton.OpenWindow("ActiveCharacterSelectUI");
		heroDetails.m_reenableCollider = true; // have to manuall enable/disable b/c npgui isn't an active window

		Vector3 pos = s.transform.localPosition;
		
		float width = heroDetails.m_background.width * 0.5f;

		float dist = sellMenu.m_detailPadding * 3;
		// The panel goes to the left of the spot unless that would cross the left edge at
		// -(refWidth*0.5/scale.x). For example, with refWidth 1024, scale 1, width 200 and padding
		// 10: dist is 30, and a spot at x=-300 gives -530 < -512, so the panel moves right to
		// -170. A spot at x=0 moves left to -130.
		if(pos.x - heroDetails.m_background.width - dist < -(BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f / transform.localScale.x))
		{
			pos.x += dist + width;
			heroDetails.m_parentSide = 1;
		}
		else
		{
			heroDetails.m_parentSide = -1;
			pos.x -= dist + width;
		}
		
		heroDetails.transform.localPosition = pos;

	    if (s_gameBoard.m_rangedRadius != null)
	    {
	        Vector3 localPos = s.transform.localPosition;
			// The range ring is drawn for heroes that are neither ranged nor healer, with a
			// diameter of twice rangeMax truncated to int. For ranged and healer heroes the ring
			// is hidden.
			if (s.m_campHero.Hero.m_data.m_charType != (int)eCharType.kRanged &&
	        	s.m_campHero.Hero.m_data.m_charType != (int)eCharType.kHealer)
			{
				s_gameBoard.DisplayRange(localPos, (int)s.m_placementSpot.m_occupied.m_rangeMax * 2);
			}
			else
			{
				s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
			}
	    }

		// pos is reloaded because it was shifted for the panel, and the highlight must sit on the
		// spot itself.
		pos = s.transform.localPosition;
		s_gameBoard.DisplayHighlight(pos, s);
	}

	public bool CloseCharInfo()
	{
		// This is the callback passed to EnableCollider in ShowNonLocalInfo. It hides the range
		// ring and the highlight, then closes the info window.
		s_gameBoard.CloseRangeAndHighlight();
		CWindowManager.Singleton.CloseWindow("ActiveCharacterSelectUI");
        Debug.Log("Close");
		return true;
	}

	public Vector3 MouseToWorld()
	{
		Transform boardTransform = transform;
		float distance = D;
		// A ray is cast through the mouse from UICamera.currentCamera and sampled at distance D in
		// board-local space. Storing the point as a Vector2 drops z, so the returned Vector3 has z
		// = 0.
		Ray ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
		Vector2 pos = boardTransform.InverseTransformPoint(ray.GetPoint(distance));
		
		return pos;
	}

	public Vector2 MouseToScreen()
	{
		Vector3 aPos = Input.mousePosition;
		// The mouse position is offset from the screen center and scaled component-wise. For
		// example, mouse (600,400), center (512,384) and inverse scale (0.5,0.5) give (44,8).
		// Returning it as a Vector2 drops z.
		aPos -= GeneralGlobalVariables.s_generalGLobalVariables.m_screenCenter;
		aPos.Scale(GeneralGlobalVariables.s_generalGLobalVariables.m_invScreenScale);
		return aPos;
	}

	public void GameOver()
	{
		// Pooled objects are released first, and then the occupancy of the wave spots is cleared.
		ReleaseAll();

		EmptyAllSpots();
	}

	void EmptyAllSpots()
	{
		// Only the melee and ranged spots of the active waves are emptied. Camp spots are left as
		// they are.
		RalveZo.CreepWaves waves = m_mapData.m_activeWaves;

		// Wave Spots
		for(int i = 0; i < waves.m_meleeSpots.Count; i++)
		{
			 waves.m_meleeSpots[i].m_occupied = null;
			 waves.m_meleeSpots[i].m_spot.Clear();
		}
		
		for(int i = 0; i < waves.m_rangedSpots.Count; i++)
		{
			 waves.m_rangedSpots[i].m_occupied = null;
			 waves.m_rangedSpots[i].m_spot.Clear();
		}
	}

	/// <summary>
	/// Releases everything at once, unlike the Release methods below, which only add to removal
	/// lists. Each active list is returned to its pool and cleared, and the pending removal lists
	/// are cleared as well.
	/// </summary>
	void ReleaseAll()
	{
		// Release everything currently active
		for(int i = 0; i < m_activeCreeps.Count; i++)
		{
			BridafenCreep creep = m_activeCreeps[i];
			creep.Despawn();
			
			// Minions live in m_activeCreeps but came from the minion pool, so the type decides
			// which pool gets them back.
			if(creep is BridafenMinion)
			{
				m_minionManager.ReleaseObject(creep.m_gopo);
			}
			else
			{
				m_creepManager.ReleaseObject(creep.m_gopo);
			}
		}
		m_activeCreeps.Clear();
		m_removingCreeps.Clear();
		m_removingCreepsNextFrame.Clear();
		
		for(int i = 0; i < m_activeRanged.Count; i++)
		{
			BridafenRanged creep = m_activeRanged[i];
			creep.Despawn();
			m_rangedManager.ReleaseObject(creep.m_gopo);
		}
		
		m_activeRanged.Clear();
		m_removingRanged.Clear();
		
		for(int i = 0; i < m_activeMelees.Count; i++)
		{
			BridafenMelee creep = m_activeMelees[i];
			creep.Despawn();
			m_meleeManager.ReleaseObject(creep.m_gopo);
		}
		
		m_activeMelees.Clear();
		m_removingMelees.Clear();
		
		for(int i = 0; i < m_activeProjectiles.Count; i++)
		{
			BridafenProjectile p = m_activeProjectiles[i];
			m_projectileManager.ReleaseObject(p.GetComponent<GameObjectPoolObject>());
		}
		
		m_activeProjectiles.Clear();
		m_removingProjectiles.Clear();

		for(int i = 0; i < m_activeCoins.Count; i++)
		{
			Coin c = m_activeCoins[i];
			m_coinManager.ReleaseObject(c.GetComponent<GameObjectPoolObject>());
		}
		
		m_activeCoins.Clear();
		m_removingCoins.Clear();

		for(int i = 0; i < m_activeAOEs.Count; i++)
		{
			AoEMinionUI status = m_activeAOEs[i];
			m_aoeRangeManager.ReleaseObject(status.gameObject.GetComponent<GameObjectPoolObject>());
		}
		
		m_activeAOEs.Clear();

		for(int i = 0; i < m_activeStatus.Count; i++)
		{
			StatusEffect status = m_activeStatus[i];
			// Status effects go back through FreeObject, not ReleaseObject.
			m_statusManager.FreeObject(status);
		}
		
		m_activeStatus.Clear();
		m_removingStatus.Clear();

		m_mapEventHandlers.Clear();
		m_mapDummies.Clear();

		m_activeHeroes.Clear();

		m_activePlayerHeroes.Clear();
		m_activeOpponentHeroes.Clear();

		BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Clear();
		if(BridafenGlobalVariables.s_globalVariables.Opponent != null)
		{
			BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Clear();
		}

		if(m_healthManager != null) m_healthManager.ReleaseAllObjects(BridafenGlobalVariables.s_globalVariables.m_healthPrefab.gameObject);
		if(m_minionTimerManager != null) m_minionTimerManager.ReleaseAllObjects(BridafenGlobalVariables.s_globalVariables.m_minionTimerPrefab.gameObject);

		VoxelManager.s_voxelManager.ReleaseAll();

		// The id dictionary is cleared last, after every registered object has been dropped.
		m_activeObjectIdDict.Clear();
	}

	public void ReleaseCreep(BridafenCreep creep)
	{
		// Creeps go to the next-frame removal list. Melees, ranged heroes, statuses and
		// projectiles go to their plain removal lists.
		m_removingCreepsNextFrame.Add(creep);
	}
	
	public void ReleaseMelee(BridafenMelee creep)
	{
		m_removingMelees.Add(creep);
	}
	
	public void ReleaseRanged(BridafenRanged creep)
	{
		m_removingRanged.Add(creep);
	}
	
	public void ReleaseStatus(StatusEffect status)
	{
		m_removingStatus.Add(status);
	}
	
	public void ReleaseProjectile(BridafenProjectile p)
	{
		m_removingProjectiles.Add(p);
	}

	void Update()
	{
        // LateStart is called every frame.
        LateStart();

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape opens the pause menu only when all of these hold: no tutorial entry is
            // paused, the board UI is the current window, its input blocker is inactive, the pause
            // menu is not already open, and the select menu is absent or neither open nor closing.
            if (TutorialManager.Singleton() == null || TutorialManager.Singleton().m_activeEntry == null || !TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused())
            {
                if (CWindowManager.Singleton.CurrentWindow == BridafenGameboardUi.Singleton() &&
                    !BridafenGameboardUi.Singleton().m_inputBlocker.gameObject.activeSelf && !CWindowManager.Singleton.IsWindowOpen("PauseMenu") )
                {
					if ((m_charSelectMenu == null) || (m_charSelectMenu != null && !m_charSelectMenu.IsOpen && !m_charSelectMenu.IsClosing))
                		CWindowManager.Singleton.OpenWindow("PauseMenu");
                }
            }
        }
	}

	public void SpawnMelee(BridafenHero melee, RalveZo.PlacementSpot spot, CActiveHeroItem ahi)
	{
		// Any hero already on the spot is removed from the board, and the spot is cleared before
		// the new hero takes it.
		if(spot.m_occupied)
		{
			spot.m_occupied.RemoveFromBoard();
			
			spot.m_occupied = null;
			spot.m_spot.Clear();
		}

		melee.m_heroItem = ahi.Hero;
		melee.m_characterData = ahi.m_characterData;
		// m_isLocal must be set before the lists below, because it decides whether the hero joins
		// the player or the opponent hero list.
		melee.m_isLocal = ahi.m_isLocal;
		melee.Spawned(spot);

		spot.m_occupied = melee;
		m_lastPlacedMeleeSpot = spot as RalveZo.MeleeSpot;
		
		m_activeMelees.Add(melee as BridafenMelee);

		m_activeHeroes.Add(melee);
		if(melee.m_isLocal)
		{
			m_activePlayerHeroes.Add(melee);
		}
		else
		{
			m_activeOpponentHeroes.Add(melee);
		}

		melee.m_ID = GetIDRegisterNewObject(melee);

		// Show hp bar for both players in multiplayer mode
		if(m_levelMode == eLevelMode.kMultiplayer)
		{
			melee.m_alwaysShowHealth = true;
		}
		else
		{
			melee.m_alwaysShowHealth = false;
		}
	}

	public void SpawnRanged(BridafenHero ranged, RalveZo.PlacementSpot spot, CActiveHeroItem ahi)
	{
		// Works the same way as SpawnMelee but uses the ranged list and m_lastPlacedRangedSpot.
		if(spot.m_occupied)
		{
			spot.m_occupied.RemoveFromBoard();
			
			spot.m_occupied = null;
			spot.m_spot.Clear();
		}

		ranged.m_heroItem = ahi.Hero;
		ranged.m_characterData = ahi.m_characterData;
		ranged.m_isLocal = ahi.m_isLocal;
		ranged.Spawned(spot);

		spot.m_occupied = ranged;
		m_lastPlacedRangedSpot = spot as RalveZo.RangedSpot;
		
		m_activeRanged.Add(ranged as BridafenRanged);

		m_activeHeroes.Add(ranged);
		if(ranged.m_isLocal)
		{
			m_activePlayerHeroes.Add(ranged);
		}
		else
		{
			m_activeOpponentHeroes.Add(ranged);
		}

		ranged.m_ID = GetIDRegisterNewObject(ranged);

		// Show hp bar for both players in multiplayer mode
		if(m_levelMode == eLevelMode.kMultiplayer)
		{
			ranged.m_alwaysShowHealth = true;
		}
		else
		{
			ranged.m_alwaysShowHealth = false;
		}
	}

	public void SpawnMinion(CActiveMinionItem ami)
	{
		BridafenMinion minion = s_gameBoard.m_minionManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_minionPrefab.gameObject, true).GetComponent<BridafenMinion>();
		minion.m_minionItem = ami.MinionItem;
		minion.m_characterData = ami.m_characterData;
		// The minion's local flag is the inverse of the item's flag. The minion is added to
		// m_activeCreeps, so ReleaseAll returns it to the minion pool.
		minion.m_isLocal = !ami.m_isLocal;
	
		minion.Spawned();
		m_activeCreeps.Add(minion);

		minion.m_ID = GetIDRegisterNewObject(minion);
		
		minion.m_alwaysShowHealth = false;
	}

	public void DisplaySocial(BridafenHero hero)
	{
		m_socialIcon.SetHero(hero);
		// Passing null hides the social icon.
		m_socialIcon.gameObject.SetActive(hero != null);
	}

	public BridafenGameBoard.GameBoardMode boardMode
	{
		get
		{
			return m_boardMode;
		}
	}

	public void SpeedUpTime()
	{
		// Raises the speed by 0.25 with no upper bound. The overload below sets the speed
		// directly.
		TickManager.s_tickManager.m_speedFactor += 0.25f;
	}

	public void SpeedUpTime(float newSpeed)
	{
		TickManager.s_tickManager.m_speedFactor = newSpeed;
	}

	public void SlowDownTime()
	{
		float step = TickManager.s_tickManager.m_speedFactor;
		step -= 0.25f;
		// The speed is lowered by 0.25 but never below speed1x. For example, with speed1x 1, a
		// speed of 1.5 becomes 1.25 and a speed of 1.1 becomes 1.
		step = Mathf.Max(step, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x);
		TickManager.s_tickManager.m_speedFactor = step;
	}
	
	public void ResetTimeSpeed()
	{
		TickManager.s_tickManager.m_speedFactor = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;
	}

	IEnumerator CR_ClearCollecting()
	{
		// Clears m_collectingCoin after waiting two frames. It only runs when started as a
		// coroutine.
		yield return null;
		yield return null;
		m_collectingCoin = false;
	}
}
