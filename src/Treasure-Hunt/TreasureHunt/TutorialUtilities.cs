/*
 * Static yes/no checks for a tutorial system, each answered by sampling live game state: the board
 * singleton, the window manager, named scene objects and UI tweens. Most of them only read state,
 * and many are built from others, either as negations or by combining a condition with
 * BattleStillInProgress. Four timed checks keep static accumulators that add Time.deltaTime on
 * each call while their condition holds and reset to zero when it fails, so they measure real time
 * only if polled once per frame. Many methods dereference the board, window manager and tutorial
 * manager singletons directly and need them to exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialUtilities 
{
	/// <summary>
	/// Seconds HeroesHaveBeenPlacedIdle must see a placed hero during a battle before it returns
	/// true.
	/// </summary>
	private static float s_heroesPlacedIdleTimeBeforePrompt = 2.0f;
	/// <summary>
	/// Running total for HeroesHaveBeenPlacedIdle, zeroed whenever its condition fails or it fires.
	/// </summary>
	private static float s_heroesPlacedAndIdle = 0.0f;

	/// <summary>
	/// Running total for ShouldPromptPlayerToPlaceSecondHero; its 5-second threshold is written
	/// inline rather than in a field.
	/// </summary>
	private static float s_timePlayerHasHadEnoughMoneyToPlaceSecondHero = 0.0f;

	/// <summary>
	/// Seconds the first collector must stay primed before CollectorFullAndIdle fires.
	/// </summary>
	private static float s_collectorMinIdleTimeBeforePrompt = 8.0f;
	private static float s_collectorTimeFullAndIdle = 0.0f;

	/// <summary>
	/// Seconds the town must stay loaded and ready before GameIsInTownIdle fires.
	/// </summary>
	private static float s_gameIsInTownIdleTimeBeforePrompt = 5.0f;
	private static float s_gameIsInTownIdle = 0.0f;

    ///-------------------------------------------------------------------
    ///
    ///in battle queries   
    ///                
	///-------------------------------------------------------------------

	public static bool AnyHeroesHaveBeenPlaced()
	{
		// NoHeroesHaveBeenPlaced also requires BattleStillInProgress, so this is true when a spot
		// is occupied and also when the battle is no longer in progress.
		return !NoHeroesHaveBeenPlaced();
	}
	
    //if you want help once you deselect your camped minion, then use this (the tutorial asks for this)
	public static bool AnyHeroesHaveBeenPlacedOrUnselected()
	{
        bool ret = !NoHeroesHaveBeenPlaced();

        // Also true whenever the character select menu is not fully open, whether it is closed,
        // inactive or still tweening.
        ret |= !ViewingCharacterSelectMenu();
       
        return ret;
	}

    public static bool AnyHeroesHaveBeenSelected()
    {
        bool ret = false;

        // The result comes from the last checked radial item, so an earlier match is overwritten
        // by a later checked one. That item counts only if its object has a UIButton, through
        // UnityEngine.Object's implicit bool conversion.
        for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems.Length; ++i)
        {
            CharacterRadialItem radialItem = BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems[i] as CharacterRadialItem;
            if (radialItem.IsChecked)
            {
                ret = radialItem.gameObject.GetComponent<UIButton>();
            }
        }

        return ret;
    }

    public static bool AnyHeroesHaveBeenSelectedOrUnselected()
    {
        bool ret = false;

        for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems.Length; ++i)
        {
            CharacterRadialItem radialItem = BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems[i] as CharacterRadialItem;
            if (radialItem.IsChecked)
            {
                ret = radialItem.gameObject.GetComponent<UIButton>();
            }
        }

        // Also true while the select menu is closing or not open, so leaving the menu counts as
        // well as selecting a hero.
        return ret || (BridafenGameBoard.s_gameBoard.m_charSelectMenu.IsClosing) || (!BridafenGameBoard.s_gameBoard.m_charSelectMenu.IsOpen);
    }

    public static bool NoHeroesHaveBeenPlaced()
    {
        bool ret = true;
 
        // With no active waves there are no spots to inspect, and the answer depends on
        // BattleStillInProgress alone.
        RalveZo.CreepWaves currentWave = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
        
        if (currentWave != null)
        {
            ret = true;
            // Melee spots are scanned first, and the ranged scan runs only if no melee spot is
            // occupied. Any occupied spot of either kind makes the result false.
            for (int i = 0; i < currentWave.m_meleeSpots.Count; i++)
            {
                if (currentWave.m_meleeSpots[i].m_occupied)
                {
                    ret = false;
                    break;
                }
            }
            if (ret)
            {
                for (int i = 0; i < currentWave.m_rangedSpots.Count; i++)
                {
                    if (currentWave.m_rangedSpots[i].m_occupied)
                    {
                        ret = false;
                    }
                }
            }
        }
        // The final AND makes this false once the game is over with the board UI active, even if
        // no hero was placed.
        return ret && BattleStillInProgress();
    }

    public static bool MaxHeroesHaveBeenPlaced()
    {
        // "Max" is judged by affordability: the current gold cannot cover the cheapest camped
        // hero.
        bool ret = !(PlayerHasEnoughGoldForAnotherHero());
        return ret && BattleStillInProgress();
    }

    public static bool MaxHeroesHaveBeenPlaced2()
    {
        bool ret = !(PlayerHasEnoughGoldForAnotherHero());
        // Additionally requires exactly one active hero on the board.
        ret &= (BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 1);
        return ret && BattleStillInProgress();
    }

    public static bool HeroesHaveBeenPlacedIdle()
    {
        bool ret = false;

        // Any active hero counts as placed, and the timer below runs only while that and
        // BattleStillInProgress both hold.
        ret = BridafenGameBoard.s_gameBoard.m_activeHeroes.Count >= 1;
        ret = ret && BattleStillInProgress();

        if (ret)
        {
            s_heroesPlacedAndIdle += Time.deltaTime;
        }
        else
        {
            s_heroesPlacedAndIdle = 0.0f;
        }

        // The total must be strictly greater than 2.0 seconds. At 60 fps (deltaTime about 0.0167)
        // this fires after roughly 120 consecutive calls, then resets, so the next true needs
        // another full 2 seconds.
        if (s_heroesPlacedAndIdle > s_heroesPlacedIdleTimeBeforePrompt)
        {
            s_heroesPlacedAndIdle = 0.0f;
            return true;
        }
        return false;
    }

    public static bool WaitingForNextWave()
    {
        return BridafenGameBoard.s_gameBoard.m_waves.WaitingForNextWave(BridafenGameBoard.s_gameBoard.GameClock);
    }

    public static bool WaitingForWaveStartAndHeroesPlaced()
    {
        // Three checks run in turn: time remains before the next wave, the wave start has not been
        // sent, and the player's active heroes equal the smaller of the hero limit and the deck
        // size. For example, a limit of 3 with a 2-hero deck requires exactly 2 heroes placed.
        bool ret = BridafenGameBoard.s_gameBoard.m_waves.TimeUntilNextWave(BridafenGameBoard.s_gameBoard.GameClock) > FixedPoint.Zero;
        if (ret)
        {
            ret = !BridafenGameBoard.s_gameBoard.m_waveStartSent;
        }
        if (ret)
        {
            ret = BridafenGameBoard.s_gameBoard.NumPlayerActiveHeroes == Mathf.Min(BridafenGameBoard.s_gameBoard.m_mpHeroLimit, BridafenGameBoard.s_gameBoard.m_heroDeck.Count);
        }
        return ret;
    }

    public static bool PlayerHasEnoughGoldForAnotherHero()
    {
        // Cost starts at int.MaxValue so Min finds the cheapest non-null camped hero. With costs
        // 50 and 30 and 40 gold, cost becomes 30 and the result is true. With no camped heroes,
        // cost stays int.MaxValue and the check holds only if gold equals int.MaxValue.
        int cost = int.MaxValue;
        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes.Length; ++i)
        {
            CActiveHeroItem hero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
            if (hero != null)
            {
                cost = Mathf.Min(cost,hero.GetCost(true));
            }
        }

        // Gold is read from the first player on the board.
        return BridafenGameBoard.s_gameBoard.m_players[0].m_gold >= cost;
    }

    public static bool ShouldPromptPlayerToPlaceSecondHero()
    {
        bool ret = false;
        if (PlayerHasEnoughGoldForAnotherHero()
            && BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 1)
        {
            s_timePlayerHasHadEnoughMoneyToPlaceSecondHero += Time.deltaTime;
			// Unlike the other timers, this one is not reset when it passes 5 seconds. It keeps
			// returning true on every call until the gold or hero-count condition fails.
			if(s_timePlayerHasHadEnoughMoneyToPlaceSecondHero > 5.0f)
			{
				ret = true;
			}
        }
        else
        {
            s_timePlayerHasHadEnoughMoneyToPlaceSecondHero = 0.0f;
        }
        return ret;
    }

	public static bool AwardWindowOpened()
	{
		bool ret = false;
		// The popup is found by name and counts as open only when it is active in the hierarchy
		// and the tutorial manager records a win.
		GameObject obj = GameObject.Find("RewardsPopup");
		if(obj != null)
		{
			ret = obj.activeInHierarchy && TutorialManager.Singleton().m_userWonLastBattle;
		}
		return ret;
	}
	public static bool AwardWindowClosed()
	{
		// This negates the win-only check, so a popup showing after a loss also reads as closed.
		return !AwardWindowOpened();
	}
	
	
	public static bool AwardWindowOpenedOutOfBattle()
	{
		bool ret = false;
		GameObject obj = GameObject.Find("RewardsPopup");
		if(obj != null)
		{
			// Ignores the battle outcome, unlike AwardWindowOpened.
			ret = obj.activeInHierarchy;
		}
		return ret;
	}
	public static bool AwardWindowClosedOutOfBattle()
	{
		return !AwardWindowOpenedOutOfBattle();
	}

	public static bool ResultsAndAwardWindowClosed()
	{
		// Both must hold: the result board has not finished sliding in, and the win-only award
		// check is false.
		return !ResultsWindowOpened() && AwardWindowClosed();
	}
	
	public static bool HaveNoHeroesBeenPlacedForTooLong()
	{
		// Reports only BattleStillInProgress; no placement or elapsed time is checked.
		return BattleStillInProgress();
	}

	public static bool BattleHasntStarted()
	{
		// Requires the wave system to be paused as well as the battle being in progress.
		return BridafenGameBoard.s_gameBoard.m_waves.IsPaused && BattleStillInProgress();
	}

	public static bool CollectorFull()
	{
		bool ret = false;
		// Reads m_activeWaves without a null check, so active waves must exist. Only the first
		// collector is examined, and an empty list gives false.
		List<RalveZo.MapCollector> collectors = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_collectors;
		
		if (collectors.Count > 0)
		{
			ret = collectors[0].State == RalveZo.MapCollector.SwitchState.kPrimed;
		}
		
		return ret;
		
	}
	
    // expanding the collector tutorial to include the red shortcut
    public static bool RedCollectorFilled()
    {
        bool ret = false;
        // Every link of the chain is checked, and the result is false when the map data, the
        // active waves or the shortcut list is missing.
        if (BridafenGameBoard.s_gameBoard.m_mapData != null && BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves != null && BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_shortCuts != null)
        {
            List<RalveZo.MapShortcut> leftShortcut = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_shortCuts;
            for (int i = 0; i < leftShortcut.Count; ++i)
            {
                // Becomes true as soon as any shortcut in the list is usable.
                if (leftShortcut[i].usable)
                {
                    ret = true;
                    break;
                }
            }
        }

        return ret;        
    }

	public static bool CollectorFullAndIdle()
	{
        // Uses the same accumulate-and-reset scheme as HeroesHaveBeenPlacedIdle with an 8-second
        // threshold. Because the total resets after firing, a collector that stays primed prompts
        // again every 8 seconds.
        if (CollectorFull())
        {
            s_collectorTimeFullAndIdle += Time.deltaTime;
        }
		else
        {
            s_collectorTimeFullAndIdle = 0.0f;
        }

		if(s_collectorTimeFullAndIdle > s_collectorMinIdleTimeBeforePrompt)
		{
            s_collectorTimeFullAndIdle = 0.0f;
			return true;
		}
		return false;
	}

	/// <summary>
	/// True whenever the board UI object is inactive; while it is active, true only while the board
	/// reports the game is not over.
	/// </summary>
	public static bool BattleStillInProgress()
	{
		// Seems to be true outside of battles during character selection and such.
		return !BridafenGameboardUi.Singleton().gameObject.activeInHierarchy || !BridafenGameBoard.s_gameBoard.IsGameOver;
	}

    public static bool GameIsInBattlePortion()
    {
		// Needs both the battle portion and its loaded-and-ready status, so it is false while the
		// battle is still loading.
		return (BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kInBattle 
            && BridafenGameBoard.s_gameBoard.m_gamePortionStatus == GamePortionStatus.kLoadedAndReady);
    }
	public static bool EndBattleUiIsOpen()
	{				
		// The window is looked up through the window manager and counts as open only when active
		// and the last battle was won.
		EndBattleUi ui = CWindowManager.Singleton.GetWindow("EndBattleUi") as EndBattleUi;
				
		bool ret = false;
		if (ui != null)
		{
			ret = ui.gameObject.activeInHierarchy && TutorialManager.Singleton().m_userWonLastBattle;
		}
		return ret;
	}	
	
	public static bool SecondHeroHasBeenPlaced()
	{       
        // Requires exactly two active heroes, so three or more gives false.
        bool ret = BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 2;
        return ret;
	}
	
    //if you want help once you deselect your camped minion, then use this (the tutorial asks for this)
	public static bool SecondHeroHasBeenPlacedOrUnselected()
	{
        bool ret = BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 2;
        // Also true whenever the character select menu is not fully open.
        ret |= !ViewingCharacterSelectMenu();
		return ret;
	}
    ///-------------------------------------------------------------------
    ///
    ///Battle openned queries   
    ///                
	///-------------------------------------------------------------------
    public static bool BattleHasLoaded()
    {
        bool ret = false;
        BridafenGameboardUi ui = BridafenGameboardUi.Singleton();
		// A missing board UI singleton reads as not loaded.
		if (ui != null)
		{
			ret = ui.gameObject.activeInHierarchy;
		}
		return ret;
    }

	public static bool HeroAwardWindowOpened()
	{
		RewardPopup rp = CWindowManager.Singleton.GetWindow("RewardsPopup") as RewardPopup;		
		bool ret = false;
		if (rp != null)
		{
			// Counts as open when the popup exists in the window manager, is on its heroes stage
			// and the last battle was won. Its active state is not checked.
			ret = (rp.GetDisplayState() == RewardPopup.DisplayState.kHeroes) && TutorialManager.Singleton().m_userWonLastBattle;
		}
		return ret;
	}	
	
	public static bool QubeAwardWindowOpened()
	{
		RewardPopup rp = CWindowManager.Singleton.GetWindow("RewardsPopup") as RewardPopup;		
		bool ret = false;
		if (rp != null)
		{
			// Same test as HeroAwardWindowOpened, but for the cubes stage.
			ret = (rp.GetDisplayState() == RewardPopup.DisplayState.kCubes) && TutorialManager.Singleton().m_userWonLastBattle;
		}
		return ret;
	}
	
	public static bool ResultsWindowOpened()
	{
        bool ret = false;
        BridafenGameboardUi ui = BridafenGameboardUi.Singleton();
		if (ui != null && ui.m_menu.gameObject.activeInHierarchy)
        {     
            // resultBoard uses scales to slide into position           
            TweenScale tweenScale = ui.m_menu.GetComponent<TweenScale>();
            // Without a TweenScale the result stays false. Otherwise the board counts as open only
            // once the tween's value reaches its target, so it reads as closed mid-slide; Unity's
            // Vector3 == allows a small tolerance.
            if (tweenScale != null)
            {
                ret = tweenScale.value == (Vector3)tweenScale.to;
            }
        }
        return ret;
	}
	public static bool VictoryScreenShowing()
	{
		return ResultsWindowOpened() && TutorialManager.Singleton().m_userWonLastBattle;
	}
	public static bool SummoningCubesShowing()
	{
		RewardPopup rp = CWindowManager.Singleton.GetWindow("RewardsPopup") as RewardPopup;		
		// Requires the popup to be active, unlike the hero and cube checks, and ignores the battle
		// outcome.
		if (rp != null && rp.gameObject.activeInHierarchy)
		{
			return (rp.GetDisplayState() == RewardPopup.DisplayState.kSummon);
		}
		else
		{
			return false;
		}
	}
	public static bool DefeatScreenShowing()
	{
		// Same sliding-board test as VictoryScreenShowing, but for a loss.
		return ResultsWindowOpened() && !TutorialManager.Singleton().m_userWonLastBattle;
	}

		
	public static bool EndBattleUiIsClosed()
	{
		// Because this negates EndBattleUiIsOpen, it is also true when the window is missing or
		// the user lost.
		return !EndBattleUiIsOpen();		
	}

	public static bool RetryBattleUiIsClosed()
	{
		EndBattleUi ui = CWindowManager.Singleton.GetWindow("EndBattleUi") as EndBattleUi;		
		
        bool ret = false;
		if (ui != null)
		{
            // True only when the window exists, is inactive and the last battle was lost.
            ret = !ui.gameObject.activeInHierarchy && !TutorialManager.Singleton().m_userWonLastBattle;
		}
		return ret;
	}
    public static bool BattleStillInProgressAndSecondHeroNotPlaced()
    {
        return BattleStillInProgress() && !SecondHeroHasBeenPlaced();
    }


	///-------------------------------------------------------------------
	///
	/// Minion Attack Level
	///                
	///-------------------------------------------------------------------

	public static bool ShortcutBlocked()
	{
		bool ret = false;
		List<RalveZo.MapShortcut> leftShortcut = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_shortCuts;
        if (leftShortcut.Count > 0)
        {
            // "Blocked" means the first shortcut is not usable; with no shortcuts the result is
            // false.
            ret = !leftShortcut[0].usable;
        }
		return ret;
	}

	///------------
	///Post Tutorial
	///------------
	public static bool TutorialGachaRecieved()
	{
        // Any open rewards popup counts, whatever stage it shows.
        return CWindowManager.Singleton.IsWindowOpen("RewardsPopup");        
	}
	///-------------------------------------------------------------------
	///
	/// Biome Select
	///                
	///-------------------------------------------------------------------

	public static bool GameIsInRecruiterPortion()
	{
		return RecruiterWindow.s_recruiterWindow.gameObject.activeInHierarchy;
	}
	
	public static bool GameIsInRecruiterPortion2()
	{
		// Additionally waits for the recruiter's images to finish loading.
		return RecruiterWindow.s_recruiterWindow.gameObject.activeInHierarchy && RecruiterWindow.s_recruiterWindow.m_imagesLoaded;
	}

    public static bool LevelWon(int province, int level)
    {
        bool ret = false;
        if (GameIsInWorldMapPortion())
        {
            // Province and level are zero-padded to two digits, so province 1, level 3 gives
            // WinFlag_01_03_Easy. The flag is checked only on the world map, and a missing flag
            // reads as not won.
            string flagStr = "WinFlag_" + province.ToString("D2")+"_"+level.ToString("D2")+"_Easy";
            EngineData.QuestFlagData flag = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag(flagStr);
            if (flag != null)
            {
				ret = flag.GetBool();
            }
        }
        return ret;
    }
	///-------------------------------------------------------------------
	///
	///game state queries   
	///                
	///-------------------------------------------------------------------
	public static bool GameIsInTownPortion()
	{
		bool inTown = (BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kInTown);
		// Both the town portion and its loaded-and-ready status are needed.
		bool ready = (BridafenGameBoard.s_gameBoard.m_gamePortionStatus == GamePortionStatus.kLoadedAndReady);				
		
		return inTown && ready;
	}

	public static bool GameIsInTownIdle()
	{
		bool ret = false;
		
		// Uses the same timer scheme with a 5-second threshold: each call adds deltaTime while the
		// town is ready, and the total fires and resets once past 5 seconds.
		ret = GameIsInTownPortion();
		
		if(ret)
		{
			s_gameIsInTownIdle += Time.deltaTime;
		}
		else
		{
			s_gameIsInTownIdle = 0.0f;
		}

		if(s_gameIsInTownIdle > s_gameIsInTownIdleTimeBeforePrompt)
		{
			s_gameIsInTownIdle = 0.0f;
			return true;
		}
		
		return false;
	}
	public static bool GameIsInWorldMapPortion()
	{
		bool ret = BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kOnWorldMap;
		bool ready = BridafenGameBoard.s_gameBoard.m_gamePortionStatus == GamePortionStatus.kLoadedAndReady;
				
		return ret && ready;
	}
	
	public static bool ViewingCharacterInfoScreen()
	{
        return CWindowManager.Singleton.IsWindowOpen("HeroModificationWindow");
    }

    public static bool HeroUncamped()
    {
		// Only camp spot index 1 is inspected; HeroCamped is its exact opposite.
		return BridafenGameBoard.s_gameBoard.m_campSpots[1].m_camp.Hero == null;
	}


    public static bool HeroCamped()
    {
		return BridafenGameBoard.s_gameBoard.m_campSpots[1].m_camp.Hero != null;
	}

	public static bool ViewingInventoryScreen()
	{
		return CWindowManager.Singleton.IsWindowOpen("InventoryWindow");
	}

    public static bool NotViewingInventoryScreen()
    {        
		return !ViewingInventoryScreen();
	}

    public static bool ViewingEvolutionSelectScreen()
    {        
		// Uses the same InventoryWindow as ViewingInventoryScreen but judges it by its active
		// state rather than by IsWindowOpen.
		InventoryWindow ui = CWindowManager.Singleton.GetWindow("InventoryWindow") as InventoryWindow;
        bool ret = false;
        if(ui != null)
        {
            ret = ui.gameObject.activeInHierarchy;
        }
        return ret;
	}

    public static bool NotViewingEvolutionSelectScreen()
    {
		return !ViewingEvolutionSelectScreen();
	}

    public static bool ViewingEvolutionScreen()
    {
		return CWindowManager.Singleton.IsWindowOpen("EvolutionResultsWindow");
	}

    public static bool NotViewingEvolutionScreen()
    {
		return !ViewingEvolutionScreen();
	}


	public static bool ViewingEmpoweringMenu()
	{
		bool ret = false;
		// The sell menu counts as viewed only when it is active and its TweenScale is disabled,
		// which is taken as the scale animation having stopped. If there is no TweenScale, the
		// result is false.
		if (BridafenGameBoard.s_gameBoard.m_characterSellMenu.gameObject.activeInHierarchy)
		{
			TweenScale scale = BridafenGameBoard.s_gameBoard.m_characterSellMenu.gameObject.GetComponent<TweenScale>();
			if (scale != null)
			{
				ret = !scale.enabled;
			}
		}
		return ret;
	}


	public static bool ViewingCharacterSelectMenu()
	{
		bool ret = false;
        // Checks activeSelf rather than activeInHierarchy, together with the menu's IsOpen flag. A
        // disabled TweenPosition then marks the slide as finished.
        if (BridafenGameBoard.s_gameBoard.m_charSelectMenu.gameObject.activeSelf && BridafenGameBoard.s_gameBoard.m_charSelectMenu.IsOpen)
        {
            TweenPosition tp = BridafenGameBoard.s_gameBoard.m_charSelectMenu.gameObject.GetComponent<TweenPosition>();
            if (tp != null)
            {
                ret = !tp.enabled;
            }
        }
		return ret;
	}
	public static bool ViewingPvPWindow()
	{		
		return CWindowManager.Singleton.IsWindowOpen("PvPWindow");
	}

	public static bool ViewingMinionWaveSelection()
	{
		return CWindowManager.Singleton.IsWindowOpen("MinionWaveSelection");
	}

	public static bool MinionPlaced()
	{
		bool ret = false;
		MinionWaveSelection minWin = CWindowManager.Singleton.GetWindow("MinionWaveSelection") as MinionWaveSelection;
		if (minWin != null)
		{
			// True once at least one minion is selected in the wave selection window.
			ret = minWin.SelectedMinionCount() > 0;
		}
		return ret;
	}
	public static bool ViewingMinionWaveSelectionSecondWave()
	{
		bool ret = CWindowManager.Singleton.IsWindowOpen("MinionWaveSelection");
		if (ret)
		{
			MinionWaveSelection minWin = CWindowManager.Singleton.GetWindow("MinionWaveSelection") as MinionWaveSelection;

			if (minWin != null)
			{
				// The window must be open and on wave 2; if the window lookup fails, the result is
				// false.
				ret = minWin.WaveNum == 2;
			}
			else
			{
				ret = false;
			}
		}
		return ret;
	}
	public static bool ViewingMinionWaveSelectionAndAllMinionsSet()
	{
		bool ret = CWindowManager.Singleton.IsWindowOpen("MinionWaveSelection");
		if(ret)
		{
			MinionWaveSelection minWin = CWindowManager.Singleton.GetWindow("MinionWaveSelection") as MinionWaveSelection;

			if(minWin != null)
			{
				// Delegates to the window's own AllMinionsSet once the window is confirmed open.
				ret = minWin.AllMinionsSet();
			}
			else
			{
				ret = false;
			}
		}
		return ret;
	}
}
