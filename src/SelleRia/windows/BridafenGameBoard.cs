/*
 * Handles the game board's battle events, deck setup, map movement and app pause handling. A creep
 * that dies drops a pooled coin whose value is scaled by a fixed-point factor. A coin that is
 * collected, or a reward awarded directly, credits that player and reactivates their map spots. A
 * creep that arrives costs its owner one health point and, for the local player, replays the
 * rotation tweens and screen flash. SetupDeck fills the hero and minion decks from the player's
 * camped items, then rebuilds minion waves. Attack/defense mode decides which local player index
 * gets which deck. Released-minion events find their item through the integer id that
 * GetIDRegisterNewObject handed out.
 */
using DataEditor;
using RalveZo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BridafenGameBoard : CWindow
{
    /// <summary>
    /// Scales the creep's reward, spawns a coin carrying that value for the creep's side, and adds
    /// a score bonus that shrinks the longer the creep lived.
    /// </summary>
    public void CreepDied(BridafenCreep creep, FixedPoint moneyScale)
    {
        int reward = creep.GetReward();
        // The reward is multiplied in fixed point before conversion back to int, e.g. reward 10
        // with moneyScale 1.5 gives 15.
        reward = (((FixedPoint)reward) * moneyScale).ToInt();

        Coin coin = m_coinManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_coinPrefab.gameObject, true).GetComponent<Coin>();
        // The coin is tagged with the creep's player index, so CoinCollected later credits that
        // same player.
        int index = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(creep.m_isLocal);
        coin.SpawnCoin(creep.m_currPos.ToVector2(), reward, index);
        m_activeCoins.Add(coin);

        // Ticks alive are the current game clock in ticks minus the creep's spawn tick. Each tick
        // counts as seven thousandths in the seconds value below.
        int ticksSinceSpawn = TickManager.SecondsToTicks(s_gameBoard.GameClock) - creep.m_spawnTime;
        FixedPoint timeToKillInSeconds = (FixedPoint.FromInt(ticksSinceSpawn)) * (FixedPoint.FromThousandths(7));
        // Score is 1000 minus walk speed times time alive, floored at zero. E.g. 100 ticks gives
        // 0.7; at speed 2 that is 1.4, which rounds to 1 and adds 999.
        m_monsterScore += Mathf.Max(0,1000 - FixedPoint.RoundToInt(creep.GetWalkSpeed() * timeToKillInSeconds));

    }

    /// <summary>
    /// Credits money straight to a player without a coin, shows the amount and reactivates that
    /// player's spots.
    /// </summary>
    public void AwardCoins(Vector2 pos, int reward, int index)
    {
        m_players[index].AddMoney(reward);
        // Dividing by the board's x scale turns the position into unscaled board units before it
        // is passed to the reward display. A scale of 2 halves the coordinates.
        pos /= this.transform.localScale.x;

        BridafenGameboardUi.Singleton().DisplayReward(reward, pos);
        s_gameBoard.m_mapData.ActivateSpots(index);
    }

    /// <summary>
    /// Credits the coin's stored value to the given player and shows it at the coin's own position,
    /// which is not rescaled as it is in AwardCoins.
    /// </summary>
    public void CoinCollected(Coin coin, int index)
    {
        m_players[index].AddMoney(coin.m_value);

        BridafenGameboardUi.Singleton().DisplayReward(coin.m_value, coin.m_currPos);

        s_gameBoard.m_mapData.ActivateSpots(index);
    }

    /// <summary>
    /// Only adds the coin to m_removingCoins; m_activeCoins is not changed here.
    /// </summary>
    public void FreeCoin(Coin coin)
    {
        m_removingCoins.Add(coin);
    }

    /// <summary>
    /// A creep reaching the end costs the player on its side one health point. The heartbeat sound
    /// and shake effects play only when that creep is local.
    /// </summary>
    public void CreepArrived(BridafenCreep creep)
    {
        if (creep.m_isLocal)
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound( "UI_HeartBeat", 0);
        }


        int index = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(creep.m_isLocal);

        m_players[index].RemoveHealth(1);
        // The creep is released right after the health loss, before any effects start.
        ReleaseCreep(creep);

        // Each of the three objects may or may not carry a TweenDegRotation. Each tween found is
        // rewound before playing, so a shake already in progress starts again from the beginning.
        if (creep.m_isLocal)
        {
            TweenDegRotation tdr = BridafenGameboardUi.Singleton().gameObject.GetComponent<TweenDegRotation>();
            if (tdr != null)
            {
                tdr.ResetToBeginning();
                tdr.Play();
            }

            tdr = s_gameBoard.m_curveCoordinateSystem.gameObject.GetComponent<TweenDegRotation>();
            if (tdr != null)
            {
                tdr.ResetToBeginning();
                tdr.Play();
            }

            tdr = s_gameBoard.m_backgroundImagePanel.gameObject.GetComponent<TweenDegRotation>();
            if (tdr != null)
            {
                tdr.ResetToBeginning();
                tdr.Play();
            }

            // The flash object is activated before its tween is reset and played, so it shows even
            // if it was hidden when the last flash ended.
            BridafenGameboardUi.Singleton().m_flash.gameObject.SetActive(true);
            BridafenGameboardUi.Singleton().m_flash.ResetToBeginning();
            BridafenGameboardUi.Singleton().m_flash.Play();
        }
    }

    /// <summary>
    /// Starts the delayed shake coroutine. Unity's StartCoroutine needs this component's GameObject
    /// to be active.
    /// </summary>
    public void WaitForScreenShake()
    {
        StartCoroutine(CR_WaitForScreenShake());
    }

    /// <summary>
    /// Waits half a second of scaled time, then replays the same rotation tweens and flash as a
    /// local creep arrival.
    /// </summary>
    IEnumerator CR_WaitForScreenShake()
    {
        yield return new WaitForSeconds(.5f);

        TweenDegRotation tdr = BridafenGameboardUi.Singleton().gameObject.GetComponent<TweenDegRotation>();
        if (tdr != null)
        {
            tdr.ResetToBeginning();
            tdr.Play();
        }

        tdr = s_gameBoard.m_curveCoordinateSystem.gameObject.GetComponent<TweenDegRotation>();
        if (tdr != null)
        {
            tdr.ResetToBeginning();
            tdr.Play();
        }

        tdr = s_gameBoard.m_backgroundImagePanel.gameObject.GetComponent<TweenDegRotation>();
        if (tdr != null)
        {
            tdr.ResetToBeginning();
            tdr.Play();
        }

        BridafenGameboardUi.Singleton().m_flash.gameObject.SetActive(true);
        BridafenGameboardUi.Singleton().m_flash.ResetToBeginning();
        BridafenGameboardUi.Singleton().m_flash.Play();
    }

    /// <summary>
    /// Clears the tick manager's handler by passing null, then asks Unity to unload assets no
    /// longer referenced.
    /// </summary>
    void OnDestroy()
    {
        TickManager.s_tickManager.SetTickHandler(null);

        Resources.UnloadUnusedAssets();
    }


    void SetupCamps(bool startingBattle, int campNum = -1)
    {
    }

    /// <summary>
    /// Rebuilds minion waves from the player's wave arrays when waves are enabled. Passing
    /// shouldClear discards existing waves first; otherwise new waves are appended.
    /// </summary>
    public void SetupMinionWaves(bool shouldClear)
    {
        if (shouldClear)
        {
            m_minionWaves.Clear();
        }

        if (m_minionWavesEnabled)
        {
            List<CActiveMinionItem[]> waves = BridafenGlobalVariables.s_globalVariables.Player.m_minionWaves;

            for (int i = 0; i < waves.Count; i++)
            {
                List<MinionPosition> minionPositions = new List<MinionPosition>();

                for (int j = 0; j < waves[i].Length; j++)
                {
                    if (waves[i][j] != null)
                    {
                        MinionPosition minionPosition = new MinionPosition();
                        minionPosition.m_minion = waves[i][j];
                        if (minionPosition.m_minion == null)
                        {
                            continue;
                        }
                        // The offset comes from the slot index j, not from how many minions were
                        // kept, so gaps keep their timing. Slots 0 and 2 filled give offsets 0 and
                        // 2 × s_timeBetweenMinions.
                        minionPosition.m_offset = (FixedPoint)j * s_timeBetweenMinions;
                        minionPosition.m_released = false;
                        minionPositions.Add(minionPosition);
                    }
                }

                // A wave whose slots are all null adds nothing.
                if (minionPositions.Count > 0)
                {
                    m_minionWaves.AddWave(minionPositions);
                }
            }
        }
    }

    /// <summary>
    /// Calls ResetCosts on every non-null camped hero.
    /// </summary>
    void SetupWaves(bool startingBattle)
    {
        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes.Length; i++)
        {
            CActiveHeroItem hero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
            if (hero!=null)
            {
                hero.ResetCosts();
            }
        }
    }

    /// <summary>
    /// Fills m_heroDeck and m_minionDeck from the player's camped items, resets their placed and
    /// selected flags, and sends match-start analytics. It then rebuilds the minion waves.
    /// </summary>
    void SetupDeck()
    {
        m_heroDeck.Clear();
        int start = 0;
        int end = c_maxCamps;

        // With no m_waves this returns after only the hero deck is cleared; the minion deck and
        // minion waves keep their earlier content.
        if (m_waves == null)
        {
            return;
        }

        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_Start", "Player Rank", BridafenGlobalVariables.s_globalVariables.Player.PVPLevel.ToString());

        CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;

        // In attack/defense levels, local player index 1 gets no heroes. Every other level or
        // index gets the full hero deck.
        if (s_gameBoard.m_levelType != eLevelType.kAttDef || BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex != 1)
        {
            CActiveHeroItem activeHero = null;
            for (int i = start; i <= end; i++)
            {
                // Each camped hero entry is read without a null check, so every entry in the range
                // must exist. Only entries with an assigned Hero join the deck.
                activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
                if (activeHero.Hero != null)
                {
                    activeHero.m_placed = false;
                    activeHero.m_selected = false;
                    m_heroDeck.Add(activeHero);

                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Popular Heroes", activeHero.Hero.m_data.ID.ToString());
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_Start", "PvP Heroes", activeHero.Hero.m_data.ID.ToString());
                }
            }

            // The social hero is optional and is appended after all camped heroes.
            activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero;
            if (activeHero != null && activeHero.Hero != null)
            {
                activeHero.m_placed = false;
                activeHero.m_selected = false;
                m_heroDeck.Add(activeHero);

                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Popular Social Heroes", activeHero.Hero.m_data.ID.ToString());
            }
        }

        m_minionDeck.Clear();

        start = 0;
        end = BridafenGlobalVariables.s_globalVariables.Player.m_campedMinions.Length;

        if (m_waves == null)
        {
            return;
        }

        // Mirror of the hero rule: in attack/defense levels, local player index 0 gets no minions.
        if (s_gameBoard.m_levelType != eLevelType.kAttDef || BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex != 0)
        {
            CActiveMinionItem activeMinion = null;
            for (int i = start; i < end; i++)
            {
                activeMinion = BridafenGlobalVariables.s_globalVariables.Player.m_campedMinions[i];

                if (activeMinion.MinionItem != null)
                {
                    activeMinion.m_placed = false;
                    m_minionDeck.Add(activeMinion);

                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_Start", "PvP Minions", activeMinion.MinionItem.m_data.ID.ToString());
                }
            }
        }

        // Waves are rebuilt with clearing on, replacing any left from a previous match.
        SetupMinionWaves(true);

        // Dead hero lists are emptied for the player and, when one is set, the opponent.
        if (BridafenGlobalVariables.s_globalVariables.Opponent != null)
        {
            BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Clear();
        }
        BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Clear();

        // Attack/defense player 0 keeps no minion waves either, matching the empty minion deck
        // above.
        if (s_gameBoard.m_levelType == eLevelType.kAttDef && BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0)
        {
            m_minionWaves.Clear();
        }
    }

    public void LoadTutorialHeroes()
    {
        int[] waveHeros = new int[16]
        { 
            218, // general nagan - beginners tutorial - melee - set date sep 2013
            80, // queen of bears - beginners tutorial - melee
            227, // king gilsl - beginners tutorial - melee
            
            1, // nagan - add to match 3
            17, // gilla - add to match 3
            
            13, // riza - completed tutorial already
            20, // queen anemone - completed tutorial already
            15, // chloe - completed tutorial already
            11, // queen bee - completed tutorial already
            239, // queen spinx - completed tutorial already
            
            163, // granny - p3 tutorial
            16, // gilla third - p3 tutorial
            241, // sphinx mummy - p3 tutorial
            164, // granny third - p3 tutorial
            152, // dracovich - p3 tutorial
            147, // blaze - p3 tutorial
        };

        //Nagan
        CHeroItem hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByDef(1);
        // Hero load requests are made only when the player owns the def and the target camp slot
        // has no hero. Each request gets a new HeroLoadData and reports back through
        // HeroLoadedForTutorialBattle.
        if (hero != null)
        {
            CActiveHeroItem activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[0];
            if (activeHero.Hero == null)
            {
                HeroAssetManager.Singleton.RequestHero(new HeroAssetManager.HeroLoadData(), HeroLoadedForTutorialBattle, hero);
            }
        }

        //Gilla
        hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByDef(17);
        if (hero != null)
        {
            CActiveHeroItem activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[1];
            if (activeHero.Hero == null)
            {
                HeroAssetManager.Singleton.RequestHero(new HeroAssetManager.HeroLoadData(), HeroLoadedForTutorialBattle, hero);
            }
        }

        //Gilla
        hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByDef(17);
        if (hero != null)
        {
            CActiveHeroItem activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[2];
            if (activeHero.Hero == null)
            {
                HeroAssetManager.Singleton.RequestHero(new HeroAssetManager.HeroLoadData(), HeroLoadedForTutorialBattle, hero);
            }
        }

        // The fourth camp slot is requested only once the tutorial has reached the pin-window step
        // or later.
        if (BridafenGlobalVariables.s_globalVariables.TutorialStep >= (int)eTutorialStep.P3ClickPinToOpenPinWindow)
        {
            hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByDef(1);
            if (hero != null)
            {
                CActiveHeroItem activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[3];
                if (activeHero.Hero == null)
                {
                    HeroAssetManager.Singleton.RequestHero(new HeroAssetManager.HeroLoadData(), HeroLoadedForTutorialBattle, hero);
                }
            }
        }

        // Camped heroes are then assigned from the IDs in deck 0, up to c_maxCamps or the deck's
        // length, whichever is smaller.
        int campDeckToUse = 0;
        CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[campDeckToUse];
        CActiveHeroItem aHero = null;
        for (int i = 0; i < c_maxCamps && i < deck.m_deckIDs.Count; i++)
        {
            aHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
            CHeroItem aHeroItem = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByID(deck.m_deckIDs[i]);
            aHero.Hero = aHeroItem;
        }
    }

    /// <summary>
    /// Load callback for tutorial heroes. A successful load fills the camp slot whose index equals
    /// the current hero deck size, then appends it, so successive loads go to slots 0, 1, 2 and so
    /// on.
    /// </summary>
    void HeroLoadedForTutorialBattle(HeroAssetManager.HeroLoadData loadData)
    {
        if (loadData.m_loadStatus == HeroAssetManager.LoadStatus.kLoaded)
        {
            CActiveHeroItem activeHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[m_heroDeck.Count];
            activeHero.AssignHero(loadData);
            activeHero.m_placed = false;
            activeHero.m_selected = false;
            m_heroDeck.Add(activeHero);
        }
        else
        {
            // A failed load is only logged and does not add to the deck. The next success
            // therefore reuses the same slot index.
            DebugConsole.LogError("Hero Wasn't loaded");
        }
    }

    /// <summary>
    /// Removes the id from every hero deck, then saves all hero decks once after the loop.
    /// </summary>
    public void RemoveFromCamps(int id)
    {
        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count; i++)
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i].RemoveFromDeck(id);
        }
        BridafenGlobalVariables.s_globalVariables.Player.SaveHeroDecks();
    }

    /// <summary>
    /// Same as RemoveFromCamps, but for minion decks and the minion save.
    /// </summary>
    public void RemoveFromMinionCamps(int id)
    {
        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks.Count; i++)
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i].RemoveFromDeck(id);
        }
        BridafenGlobalVariables.s_globalVariables.Player.SaveMinionDecks();
    }

    /// <summary>
    /// Calls ClearCamp on each hero deck.
    /// </summary>
    public void ClearCamps()
    {
        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count; i++)
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i].ClearCamp();
        }
    }

    /// <summary>
    /// Reports the click to the window manager, then opens the inventory in selection mode.
    /// </summary>
    public void SwapHero()
    {
        CWindowManager.Singleton.ColliderClicked();
        CommonUI.s_commonUI.OpenInventoryForSelection();
    }

    /// <summary>
    /// Copies the last selected camp's hero into the shared state before the modification window
    /// opens, so that window can read it from BridafenState.
    /// </summary>
    public void UpgradeHero()
    {
        CWindowManager.Singleton.ColliderClicked();
        Camp lastSelectedCamp = BridafenState.Singleton.m_lastSelectedCamp;
        BridafenState.Singleton.m_currentSelectedHero = lastSelectedCamp.Hero;
        CWindowManager.Singleton.OpenWindow("HeroModificationWindow");
    }

    /// <summary>
    /// Opens level select for the last selected camp, then plays the enemy camp sound.
    /// </summary>
    public void SelectMission()
    {
        CWindowManager.Singleton.ColliderClicked();
        Camp camp = BridafenState.Singleton.m_lastSelectedCamp;
        LevelSelectWindow.s_levelSelectWindow.OpenLevelSelect(camp);
        BridafenGlobalVariables.s_globalVariables.PlayGlobalSound( "UI_Camp_Enemy", 0);
    }

    /// <summary>
    /// Tweens the board so that pos, in board units scaled by the board's x scale, sits at a
    /// fraction of the screen size. Screen 1000×600, location (0.5,0.5), pos (100,50) and scale 2
    /// give a target of (−700,−400).
    /// </summary>
    public void MoveLocalPosition(Vector2 pos, Vector2 location)
    {
        Vector2 tempLoc = pos;
        float scale = this.transform.localScale.x;

        // Convert from pixels to scaled size
        tempLoc.x = -Screen.width * (location.x) - (tempLoc.x * (scale));
        tempLoc.y = -Screen.height * (location.y) - (tempLoc.y * (scale));

        TweenPosition tp = TweenPosition.Begin(gameObject, 0.5f, tempLoc);
        tp.method = UITweener.Method.EaseInOut;
    }

    /// <summary>
    /// Tweens the board back inside bounds that come from half the reference resolution, reduced by
    /// the bottom-left and top-right margins and shifted by pos times the scale. The clamp is
    /// applied to the current local position.
    /// </summary>
    public void MoveBoundLocalPosition(Vector2 pos, Vector2 sizeBL, Vector2 sizeTR)
    {
        Vector2 tempLoc = pos;
        Vector2 position = this.transform.localPosition;
        Vector2 min = new Vector2(BridafenGlobalVariables.s_globalVariables.m_refWidth, BridafenGlobalVariables.s_globalVariables.m_refHeight);
        Vector2 max = new Vector2(BridafenGlobalVariables.s_globalVariables.m_refWidth, BridafenGlobalVariables.s_globalVariables.m_refHeight);

        min *= 0.5f;
        max *= 0.5f;
        min -= sizeBL;
        max -= sizeTR;

        Vector2 p, n;

        float scale = this.transform.localScale.x;

        // Convert from screen space to transform
        p.x = -min.x - tempLoc.x * (scale);
        p.y = -min.y - tempLoc.y * (scale);
        n.x = +max.x - tempLoc.x * (scale);
        n.y = +max.y - tempLoc.y * (scale);

        tempLoc = position;

        if (position.x < p.x)
        {
            tempLoc.x = p.x;
        }

        // The upper check runs after the lower one, so if a limit pair crosses, the upper limit
        // wins. A position of (600,0) inside the example limits moves to (512,0).
        if (position.x > n.x)
        {
            tempLoc.x = n.x;
        }

        if (position.y < p.y)
        {
            tempLoc.y = p.y;
        }

        if (position.y > n.y)
        {
            tempLoc.y = n.y;
        }

        TweenPosition tp = TweenPosition.Begin(gameObject, 0.5f, tempLoc);
        tp.method = UITweener.Method.EaseInOut;
    }

    /// <summary>
    /// Reads battle timing lengths from game settings and, if requested, starts the pending battle
    /// once. It then refreshes world map state, effects, the tower effect and event rewards.
    /// </summary>
    public override void OnOpen()
    {
        m_gameCountDownLength = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpGameLength;
        m_creepsCountDownLength = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpHeroPlacementLength;
        m_pauseAmount = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpMinionSelectionLength;

        // Both start flags are cleared before the battle starts, so the next open will not start
        // it again.
        if (m_onOpenStartBattle)
        {
            m_onOpenStartBattle = false;
            if (m_onOpenDefaultBattle)
            {
                m_onOpenDefaultBattle = false;
                StartDefaultBattle();
            }
            else
            {
                StartBattle();
            }
        }

        if (m_gamePortion == GamePortion.kOnWorldMap)
        {
            CampUncamped();
            UpdateAlertIcons();

            // The win sequence coroutine runs only if it has not played yet. The hero must also be
            // walking without loaded data, in middle or play-next positioning.
            if (!m_wmSequencePlayed)
            {
                if (m_positioningMode == eWorldMapPositioning.kMiddle || m_positioningMode == eWorldMapPositioning.kPlayNext)
                {
                    if (m_wmHero != null && m_wmHero.Walking && !m_wmHero.LoadedData)
                    {
                        StartCoroutine(CR_WorldMap_ShowWin());
                    }
                }
            }
        }



        m_mapData.StartEffects(this.m_campsContainer.gameObject);

        int towerLevel = BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kEventTower);
        // The tower particle effect stops if no event is active or the event tower is at level 0.
        if (!BridafenState.Singleton.eventActive || towerLevel == 0)
        {
            StopTowerParticleEffect();
        }

        // Caches the UI root's x scale in s_invHeight.
        s_invHeight = CUIManager.Singleton.m_root.transform.localScale.x;

        if (BridafenState.Singleton.eventRewardsWaiting)
        {
            DisplayEventRewards();
        }
    }

    /// <summary>
    /// Stops map effects before the base window close runs.
    /// </summary>
    public override void Close()
    {
        m_mapData.StopEffects();

        DebugConsole.Log("Close Gameboard");
        base.Close();
    }

    /// <summary>
    /// Shows the range sprite centred at pos as a square, w units on each side.
    /// </summary>
    public void DisplayRange(Vector3 pos, int w)
    {
        m_rangedRadius.gameObject.SetActive(true);
        m_rangedRadius.height = w;
        m_rangedRadius.width = w;
        m_rangedRadius.transform.localPosition = pos;
    }

    /// <summary>
    /// Takes an AoE sprite from the pool, tracks it, and grows it from 8 units to w. Enabling both
    /// tweens at the end starts them.
    /// </summary>
    public void DisplayAOERange(Vector3 pos, int w)
    {
        UISprite effects = m_aoeRangeManager.GetNextObject(m_AOEPrefab, true).GetComponent<UISprite>();
        m_activeAOEs.Add(effects.gameObject.GetComponent<AoEMinionUI>());
        effects.gameObject.SetActive(true);

        effects.transform.localPosition = pos;

        TweenWidth tw = effects.gameObject.GetComponent<TweenWidth>();
        TweenHeight th = effects.gameObject.GetComponent<TweenHeight>();

        tw.from = 8;
        tw.to = w;

        th.from = 8;
        th.to = w;

        tw.enabled = true;
        th.enabled = true;
    }

    /// <summary>
    /// Stores the spot and shows a tinted highlight that pops from near-zero scale to full size
    /// over a quarter second.
    /// </summary>
    public void DisplayHighlight(Vector3 pos, Spot spot)
    {
        m_highlightedSpot = spot;

        if (m_highlightedSpot != null)
        {
            m_highlightedSpot.m_placementSpot.PlayColoredAnim();
            // The tint is indexed by character type minus one in s_heroColors. Any other spot type
            // keeps the previous tint.
            switch (m_highlightedSpot.m_spotType)
            {
                case Spot.SpotLocation.Melee:
                    m_highlightSprite.color = HeroDisplay.s_heroColors[(int)eCharType.kMelee - 1];
                    break;

                case Spot.SpotLocation.Ranged:
                    m_highlightSprite.color = HeroDisplay.s_heroColors[(int)eCharType.kRanged - 1];
                    break;

                case Spot.SpotLocation.Support:
                    m_highlightSprite.color = HeroDisplay.s_heroColors[(int)eCharType.kHealer - 1];
                    break;
            }
        }
        else
        {
            m_highlightSprite.color = Color.white;
        }

        m_highlightSprite.gameObject.SetActive(true);

        m_highlightSprite.transform.localPosition = pos;

        TweenScale ts = TweenScale.Begin(m_highlightSprite.gameObject, 0.25f, Vector3.one);
        ts.from = Vector3.one * 0.001f;
        
        // Scale is set directly as well as in the tween's from value, so the first rendered frame
        // is already tiny.
        m_highlightSprite.transform.localScale = Vector3.one * 0.001f;

        // The highlight particle system is created only when none exists, so later highlights
        // reuse it.
        if (m_highlightParticleSystem.m_system == null)
        {
            ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_uiSpotParticleSystem, m_highlightParticleSystem, null, m_highlightSprite.transform.localPosition, null, 1000, 0);
        }
    }

    /// <summary>
    /// Reactivates the stored spot, hides the highlight and range sprites, and stops the particle
    /// system if one exists. m_highlightedSpot itself is not cleared.
    /// </summary>
    public void CloseRangeAndHighlight()
    {
        if (m_highlightedSpot != null)
        {
            m_highlightedSpot.m_placementSpot.ActivateSpot();
        }

        m_highlightSprite.gameObject.SetActive(false);

        if ( m_highlightParticleSystem.m_system != null )
        {
            m_highlightParticleSystem.m_system.Stop();
        }

        m_rangedRadius.gameObject.SetActive(false);
    }

    /// <summary>
    /// Store options are set on the store window before it opens; DisplayItems false is used for
    /// the gold view.
    /// </summary>
    public void OpenStoreToGold()
    {
        StoreWindow store = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        store.DisplayItems = false;
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Opens the store's item view on the entry keyed "energy".
    /// </summary>
    public void OpenStoreToEnergy()
    {
        StoreWindow store = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        store.DisplayItems = true;
        store.m_itemToOpenTo = "energy";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Opens the store's item view on the entry keyed "blue".
    /// </summary>
    public void OpenStoreToBlueCubes()
    {
        StoreWindow store = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        store.DisplayItems = true;
        store.m_itemToOpenTo = "blue";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Works out per-province difficulty unlocks. All provinces start unlocked; medium locks if any
    /// spot lacks an easy win, and hard locks if any spot lacks a medium win.
    /// </summary>
    public void SetLocks()
    {
        if (m_mapSpots != null && m_mapSpots.Count > 0)
        {
            // The arrays are allocated only when missing or empty; otherwise the existing arrays
            // are reused.
            if (m_provinceMedUnlocked == null || m_provinceMedUnlocked.Length == 0)
            {
                m_provinceMedUnlocked = new bool[s_numProvinces];
                m_provinceHardUnlocked = new bool[s_numProvinces];
            }

            for (int i = 0; i < s_numProvinces; i++)
            {
                m_provinceHardUnlocked[i] = true;
                m_provinceMedUnlocked[i] = true;
            }

            for (int i = 0; i < m_mapSpots.Count; i++)
            {
                // Spots whose province number is not below s_numProvinces are ignored. If province
                // 2 has one spot with only easy won and one with nothing won, both its medium and
                // hard stay locked.
                if (m_mapSpots[i].m_provinceNumber < s_numProvinces)
                {
                    if (!m_mapSpots[i].m_winEasyFlag.GetBool())
                    {
                        m_provinceMedUnlocked[m_mapSpots[i].m_provinceNumber] = false;
                    }

                    if (!m_mapSpots[i].m_winMedFlag.GetBool())
                    {
                        m_provinceHardUnlocked[m_mapSpots[i].m_provinceNumber] = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this on focus loss (pause true) and return (pause false). Outside multiplayer it
    /// works with the pause menu. In multiplayer it leaves the Photon room and ends or flags the
    /// match as a disconnect.
    /// </summary>
    public void OnApplicationPause( bool pause )
    {
        if ( pause )
        {
            if ( m_levelMode != eLevelMode.kMultiplayer )
            {
                if (m_gamePortion == GamePortion.kInBattle)
                {
                    // If the pause window is already open remember not to reopen it
                    m_openPauseOnResume = !UiPause;
                    UiPause = true;
                }
                else
                {
                    m_openPauseOnResume = false;
                }

                // Records when the pause began, for the one-hour checkin test on resume.
                m_pauseTime = DateTime.Now;
            }
            else
            {
                if (inPvPTutorial)
                {
                    DebugConsole.Log("Game pause during pvp tutorial, do nothing");
                    return;
                }

                // Leaves the room before the in-battle and loading checks below run.
                PhotonNetwork.LeaveRoom();

                // Check if in battle
                if ( TutorialUtilities.GameIsInBattlePortion() && s_gameBoard.gameObject.activeSelf )
                {
                    DebugConsole.Log("Paused while in battle");
                    if (m_disconnectFlag)
                    {
                        DebugConsole.Log("Already disconnected, do nothing");
                    }
                    else if (MessagePump.s_messagePump != null && MessagePump.s_messagePump.WaitingOnReadyToStart())
                    {
                        DebugConsole.Log("Waiting on opponent. force quit and disconnect");
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.disconnect"), IdolLanguage.Get("pvp.popup.disconnected"), "OK");
                        ForceQuit();
                        ReadyToStart();
                    }
                    else if (m_gameOver)
                    {
                        DebugConsole.Log("Game is already over. do nothing");
                    }
                    else
                    {
                        DebugConsole.Log("Force quit and pop disconnect modal");
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.disconnect"), IdolLanguage.Get("pvp.popup.disconnected"), "OK");
                        ForceQuit();
                    }
                }
                else if ( PvPLoadingScreen.s_loadingScreen.gameObject.activeSelf )
                {
                    DebugConsole.Log("Paused while loading opponent info for PvP");

                    // BackOut is attached as the dialog callback only while the versus panel is
                    // hidden.
                    if (PvPLoadingScreen.s_loadingScreen.m_vs.gameObject.activeSelf)
                    {
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.disconnect"), IdolLanguage.Get("pvp.popup.disconnected"), "OK");
                    }
                    else
                    {
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.disconnect"), IdolLanguage.Get("pvp.popup.disconnected"), "OK", BackOut);
                    }
                    ForceQuit();
                }
            }
        }
        else
        {
            if ( m_levelMode != eLevelMode.kMultiplayer )
            {
                // The pause menu reopens only if this pause opened it. The tutorial must not be in
                // a paused state, the gameboard UI must be current and its input blocker inactive.
                if ( m_openPauseOnResume )
                {
                    if ( TutorialManager.Singleton() == null || TutorialManager.Singleton().m_activeEntry == null || !TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused())
                    {
                        if ( CWindowManager.Singleton.CurrentWindow == BridafenGameboardUi.Singleton() && !BridafenGameboardUi.Singleton().m_inputBlocker.gameObject.activeSelf)
                        {
                            CWindowManager.Singleton.OpenWindow("PauseMenu");
                        }
                    }
                }
            }
            else if (inPvPTutorial)
            {
                DebugConsole.Log("Game resume during pvp tutorial, do nothing");
            }
            else
            {
                DebugConsole.Log("Game resume during pvp");

                // Resuming mid-battle sets both disconnect flags rather than acting at once.
                if (TutorialUtilities.GameIsInBattlePortion() && s_gameBoard.gameObject.activeSelf)
                {
                    DebugConsole.Log("was already in battle when resumed");
                    m_disconnectFlag = true;
                    m_disconnectSurrender = true;
                }
                else
                {
                    DebugConsole.Log("still loading data when resumed");
                    if (m_pvpBulkLoad)
                    {
                        DebugConsole.Log("bulk loading of pvp, let finish");
                        m_disconnectFlag = true;
                        m_disconnectSurrender = true;
                    }
                    else
                    {
                        //unless IN PVPWINDOW, declare a loss, otherwise do it 
                        PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow("PvPWindow") as PVPWindow;
                        // The surrender load happens only if there is no PvP window or it is still
                        // looking for games.
                        if (pvpWindow == null || pvpWindow.IsLookingForGames())
                        {
                            if (!string.IsNullOrEmpty(m_pvpMapName))
                            {
                                DebugConsole.Log("Game Pause to load map and surrender");
                                if (BridafenGlobalVariables.s_globalVariables.Opponent == null)
                                {
                                    DebugConsole.Log("game pause resume had player loaded, loading map");
                                    Ptr<ProjectObject> project = new Ptr<ProjectObject>();
                                    // Both branches load the PvP map with
                                    // PlayerDisconnectedCallBack as the completion callback, then
                                    // set the disconnect flags.
                                    CAssetManager.Singleton.LoadProject(m_pvpMapName, PlayerDisconnectedCallBack, ref project, this.transform);
                                }
                                else
                                {
                                    DebugConsole.Log("game pause resume did not have other player loaded");
                                    Ptr<ProjectObject> project = new Ptr<ProjectObject>();
                                    CAssetManager.Singleton.LoadProject(m_pvpMapName, PlayerDisconnectedCallBack, ref project, this.transform);
                                }
                                m_disconnectFlag = true;
                                m_disconnectSurrender = true;
                            }
                            else
                            {
                                DebugConsole.Log("Game Pause to return back to pvp window");
                                if (pvpWindow == null)
                                {
                                    DebugConsole.Log("Error: do not have pvpmapname nor is there an open pvpwindow");
                                }
                            }
                        }
                    }
                }

            }


            // Outside battle, a gap of more than one hour since m_pauseTime triggers
            // Checkin(true); 61 minutes gives 1.02 hours.
            if (m_gamePortion != GamePortion.kInBattle)
            {
                // If it was more than an hour call checkin
                if ((DateTime.Now - m_pauseTime).TotalHours > 1)
                {
                    BridafenGameFlow.Singleton.Checkin(true);
                }
            }
        }
    }

    /// <summary>
    /// Dialog callback that forces the PvP loading screen back, but only while that screen is
    /// active.
    /// </summary>
    public void BackOut()
    {
        if (PvPLoadingScreen.s_loadingScreen.gameObject.activeSelf)
        {
            PvPLoadingScreen.s_loadingScreen.ForceBack();
        }
    }

    /// <summary>
    /// Only writes a log line here.
    /// </summary>
    public void DisplayEventRewards()
    {
        DebugConsole.Log("You have Event Rewards");
    }

    /// <summary>
    /// Hands out sequential ids starting from m_nextId. If m_nextId is 5, this returns 5 and leaves
    /// 6 for the next call. Dictionary.Add throws if the id is already registered.
    /// </summary>
    public int GetIDRegisterNewObject(object o)
    {
        int id = m_nextId;
        m_activeObjectIdDict.Add(id, o);
        m_nextId++;
        return id;
    }

    /// <summary>
    /// Resolves a minion by registered id, assigns it to the player and spawns it. Wave minions
    /// spawn only when waves are enabled. Other minions spawn only when the owner's minion timer
    /// covers their time cost.
    /// </summary>
    public void ReleasedMinion(int playerIndex, int minionId, bool isMinionWave)
    {
        Debug.Log("=====================Released Minion Triggered " + playerIndex + " " + minionId + " Frame " + TickManager.TimeInTicks);
        // The Dictionary indexer throws if the id was never registered. The as-cast yields null
        // for objects that are not minion items, and those are ignored.
        CActiveMinionItem minionItem = m_activeObjectIdDict[minionId] as CActiveMinionItem;

        if (minionItem != null)
        {
            minionItem.MinionItem.m_playerIndex = playerIndex;

            if (isMinionWave)
            {
                if (m_minionWavesEnabled)
                {
                    s_gameBoard.SpawnMinion(minionItem);

                    if (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex)
                    {
                        // Only the local player's pending count goes down when its wave minion
                        // spawns.
                        m_gamePendingMinions--;
                    }
                }
            }
            else
            {
                if (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex)
                {
                    // Spending is all or nothing: a timer of 10 against a cost of 4 leaves 6 and
                    // spawns, while a timer of 3 spawns nothing.
                    if (BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer >= minionItem.MinionItem.m_time)
                    {
                        BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer -= minionItem.MinionItem.m_time;
                        s_gameBoard.SpawnMinion(minionItem);
                    }
                }
                else
                {
                    // Minions for the other index are charged against the Opponent's timer in the
                    // same way.
                    if (BridafenGlobalVariables.s_globalVariables.Opponent.m_minionTimer >= minionItem.MinionItem.m_time)
                    {

                        BridafenGlobalVariables.s_globalVariables.Opponent.m_minionTimer -= minionItem.MinionItem.m_time;
                        s_gameBoard.SpawnMinion(minionItem);
                    }
                }
            }
        }
    }
}
