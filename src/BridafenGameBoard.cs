/*
 * Applies battle events to the board: wave starts, tower placement, upgrades and sales, support
 * targets, minion waves, surrender and PvP setup. Each event names its objects by integer ID,
 * which is resolved through m_activeObjectIdDict with an "as" cast, so an ID of the wrong type
 * leaves the handler doing nothing. In multiplayer, wave and minion events are gated by counters
 * that let the game act only on the second call, or on the first in the PvP tutorial, and then
 * reset to zero. SetPVPServerData stores m_pvpMapName, which the disconnect handler later uses to
 * load the map and finish the battle through PlayerDisconnectedCallBack and ReadyToStart.
 */
using UnityEngine;
using System.Collections.Generic;
using DataEditor;

public partial class BridafenGameBoard : CWindow
{    
    public enum GameBoardMode
    {
        kSetup,
        kPlay,
        kSelectMode,
        kMapEditor,
    }
    private enum MouseState
    {
        kIdle,
        kPressed,
        kDraggingTower,
        kTowerEditing,
        kDraggingSpecial,
        
    }

    /// <summary>
    /// In multiplayer the wave begins only when m_waveStartSentSyncCount reaches 2, or on any call
    /// in the PvP tutorial. In single player the waves are unpaused at once and no counter is used.
    /// </summary>
    public void WaveStartRecieved(int waveIndex)
    {
        Debug.Log("=====================Wave Start Triggered " + waveIndex + " on tick " + TickManager.TimeInTicks);
        
        if (m_levelMode == eLevelMode.kMultiplayer)
        {
            m_waveStartSentSyncCount++;
            // Example: the first call moves the counter from 0 to 1 and does nothing else. The
            // second call moves it to 2 and runs this block, which sets the counter back to 0 at
            // the end.
            if (m_waveStartSentSyncCount == 2 || inPvPTutorial)
            {
                // In the tutorial, the opponent's placement is simulated here. This happens only
                // when the opponent's first camped-hero slot is filled.
                if (inPvPTutorial && BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes[0] != null)
                {
                    CActiveHeroItem activeHero = null;
                    if (activeHero == null)
                    {
                        // Each hero that does not match resets activeHero to null, so the loop
                        // ends with either the first Ranged hero or null.
                        for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes.Length; ++i)
                        {
                            activeHero = BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes[i];
                            if (activeHero != null && activeHero.Hero.m_data.SpotType == Spot.SpotLocation.Ranged)
                                break;
                            activeHero = null;
                        }
                    }
                    if (activeHero != null)
                    {
                        int playerAreaId = -1;
                        if (activeHero.Hero.m_data.SpotType == Spot.SpotLocation.Ranged)
                        {
                            // Takes the first ranged spot that is not the local player's and is
                            // not occupied. If there is none, playerAreaId stays -1 and nothing is
                            // placed.
                            for (int i = 0; i < m_mapData.m_activeWaves.m_rangedSpots.Count; ++i)
                            {
                                if (m_mapData.m_activeWaves.m_rangedSpots[i].m_playerIndex != BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex && !m_mapData.m_activeWaves.m_rangedSpots[i].m_occupied)
                                {
                                    playerAreaId = m_mapData.m_activeWaves.m_rangedSpots[i].m_spot.m_ID;
                                    break;
                                }
                            }
                        }
                        if (playerAreaId != -1)
                        {
                            // Placement goes through AddedTower, so the same gold, placed and
                            // occupied checks apply as for any other placement.
                            s_gameBoard.AddedTower(BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false), activeHero.m_ID, playerAreaId);
                        }
                    }
                }
                // Clears the countdown, closes the character select menu and activates spots for
                // player indices 0 and 1.
                m_creepsStarted = true;
                m_creepsCountDownStarted = false;
                s_gameBoard.m_charSelectMenu.CloseForReal();
                s_gameBoard.m_mapData.ActivateSpots(0);
                s_gameBoard.m_mapData.ActivateSpots(1);
                // When m_gamePauseBetweenWaves is set, neither creeps nor minion waves are started
                // by this call.
                if (!m_gamePauseBetweenWaves)
                {
                    if (m_creepsEnabled)
                    {
                        s_gameBoard.m_waves.UnpauseActual();
                    }
                    if (m_minionWavesEnabled)
                    {
                        m_minionWaves.StartWaves(m_gameClock);
                    }
                }
                // Clears the sent flag and the counter so the next wave needs a new pair of calls.
                m_waveStartSent = false;
                m_waveStartSentSyncCount = 0;
                // Heroes update their alpha after the spots are activated and the wave has begun.
                for (int i = 0; i < m_activeHeroes.Count; ++i)
                {
                    m_activeHeroes[i].SetCharacterAlpha();
                }

            }

        }
        else//single player
        {
            s_gameBoard.m_waves.UnpauseActual();
        }
    }
    /// <summary>
    /// Places the hero with ID towerItemId on the spot with ID locationId for playerIndex. If
    /// either lookup gives null, the call is ignored.
    /// </summary>
    public void AddedTower(int playerIndex, int towerItemId, int locationId)
    {
        Debug.Log("=====================Added Tower Triggered " + playerIndex + " " + towerItemId + " " + locationId + " on tick " + TickManager.TimeInTicks);
        CActiveHeroItem heroItem = m_activeObjectIdDict[towerItemId] as CActiveHeroItem;
        Spot location = m_activeObjectIdDict[locationId] as Spot;
        bool myPlayer = (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex);
        if (heroItem != null && location != null)
        {
            // Three conditions must all hold: the player can afford the cost, which depends on
            // whether this is the local player, the hero is not already placed, and the spot's
            // placement slot is empty. Example: gold 50 and cost 60 rejects the placement and
            // clears the hero's selection.
            if (m_players[playerIndex].m_gold >= heroItem.GetCost(myPlayer) && !heroItem.m_placed && location.m_placementSpot.m_occupied == null)
            {
                location.SetHero(heroItem, myPlayer);
            }
            else
            {
                Debug.Log("Tower not addd");
                heroItem.m_selected = false;
            }
        }
    }
    /// <summary>
    /// The upgrade type arrives as the name of an enum member. Enum.IsDefined on a string matches
    /// exact, case-sensitive names only, so an unknown name is ignored. kHealth reads the health
    /// level, and every other type reads the damage level.
    /// </summary>
    public void UpgradedTower(int playerIndex, int towerId, string upgradeTypeValue)
    {
        Debug.Log("=====================Upgraded Tower Triggered " + playerIndex + " " + towerId+" "+upgradeTypeValue);
        BridafenHero hero = m_activeObjectIdDict[towerId] as BridafenHero;
        BridafenHero.UpgradeStatType upgradeType = BridafenHero.UpgradeStatType.kDamage;

        bool validType = System.Enum.IsDefined(typeof(BridafenHero.UpgradeStatType), upgradeTypeValue);
        bool myPlayer = (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex);
        if (hero != null && validType)
        {
            upgradeType = (BridafenHero.UpgradeStatType)System.Enum.Parse(typeof(BridafenHero.UpgradeStatType), upgradeTypeValue);
            int upgradeLvl;
            switch (upgradeType)
            {
                case BridafenHero.UpgradeStatType.kHealth:
                    upgradeLvl = hero.m_battleHealthLvl;
                    break;
                default:
                    upgradeLvl = hero.m_battleDamageLvl;
                    break;

            }
            // The level must be below the number of upgrade values, and the gold must cover
            // m_upgradeCosts at that level. Example: level 2 with a cost of 100 there and 120 gold
            // upgrades the hero. At the last level, nothing happens.
            if (upgradeLvl < BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals.Length && m_players[playerIndex].m_gold >= BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[upgradeLvl])
            {
                hero.UpgradeHero(upgradeType,myPlayer);
            }
            else
            {
            }
        }
    }

    /// <summary>
    /// Selling is handed to the hero's spot through SellHeroActual. It happens only when the hero,
    /// its placement spot and that spot's m_spot all exist.
    /// </summary>
    public void SoldTower(int playerIndex, int towerId)
    {
        Debug.Log("=====================Sold Tower Triggered " + playerIndex + " " + towerId);
        BridafenHero hero = m_activeObjectIdDict[towerId] as BridafenHero;
        bool myPlayer = (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex);

        if (hero != null && hero.GetPlacementSpot() != null && hero.GetPlacementSpot().m_spot != null)
        {
            hero.GetPlacementSpot().m_spot.SellHeroActual( myPlayer);
        }

    }

    /// <summary>
    /// The support must resolve to a BridafenRanged and the target to a BridafenHero. Otherwise no
    /// friend is set.
    /// </summary>
    public void SupportTargetSelected(int playerIndex, int supportId, int targetId)
    {
        Debug.Log("=====================Support Target Selected Triggered from " + playerIndex + " " + supportId + " " + targetId + " on tick " + TickManager.TimeInTicks);
        BridafenRanged support = m_activeObjectIdDict[supportId] as BridafenRanged;
        BridafenHero target = m_activeObjectIdDict[targetId] as BridafenHero;

        if (support != null && target != null)
        {
                support.SetFriend(target);
           
        }
    }
    /// <summary>
    /// Passes the opponent's player and deck IDs to the game flow, which fetches that opponent's
    /// minions.
    /// </summary>
    public void LoadOtherPlayer(int playerID, int mdID)
    {
        Debug.Log("=====================OtherPlayerLoaded Triggered ");
        BridafenGameFlow.Singleton.GetOpponentMinions(playerID, mdID);
    }
    
    /// <summary>
    /// Shows the opponent's questors for the given player and deck through the PvPWindow.
    /// </summary>
    public void LoadOtherQuestors(int playerID, int deckID)
    {
        PVPWindow p = CWindowManager.Singleton.GetWindow("PvPWindow") as PVPWindow; 
        p.ShowQuestors(playerID, deckID);
    }
    /// <summary>
    /// Starts the battle. Both disconnect paths also call this so the battle can go on without the
    /// opponent.
    /// </summary>
    public void ReadyToStart()
    {
        StartBattle();
    }
    /// <summary>
    /// Uses the same two-call gate as a wave start. Once it passes, it resumes the countdown,
    /// clears the ended flag, unpauses creeps without resetting them, and starts minion waves on
    /// m_gameClock.
    /// </summary>
    public void MinionWaveReady(int playerIndex)
    {
        Debug.Log("=====================Minion Wave Ready Triggered from " + playerIndex + " on tick " + TickManager.TimeInTicks);
        m_minionWavesReadySyncCount++;
        if (m_minionWavesReadySyncCount == 2 || inPvPTutorial)
        {
            m_minionWavesReadySyncCount = 0;
            m_gameCountDownPaused = false;
            m_minionWavesEnded = false;
            if (m_creepsEnabled)
            {
                m_waves.UnpauseWithoutReset();
            }
            if (m_minionWavesEnabled)
            {
                m_minionWaves.StartWaves(m_gameClock);
            }
        }
        // This sits outside the counter check. In the tutorial it releases the opponent's first
        // camped minion on every call, as long as that slot is filled.
        if (inPvPTutorial && BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions[0] != null)
        {
            s_gameBoard.ReleasedMinion(BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false), BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions[0].m_ID, true);
        }

    }

    /// <summary>
    /// After the second call, or the first in the tutorial, this pauses the countdown, restarts the
    /// pause timer from m_pauseAmount and reopens the minion wave selection.
    /// </summary>
    public void MinionWaveEnded(int playerIndex)
    {
        Debug.Log("=====================Minion Wave Ended Triggered from " + playerIndex + " on tick " + TickManager.TimeInTicks);
        m_minionWavesEndedSyncCount++;
        if (m_minionWavesEndedSyncCount == 2 || inPvPTutorial)
        {
            m_minionWavesEndedSyncCount = 0;
            m_gameCountDownPaused = true;
            m_minionWavesReady = false;
            m_pauseTimer = m_pauseAmount;
            MinionWaveSelection minionSelect = (MinionWaveSelection)CWindowManager.Singleton.GetWindow("MinionWaveSelection");
            if (minionSelect != null)
            {
                // The wave number is raised before the window opens again, so the window shows the
                // next wave.
                minionSelect.WaveNum++;
            }
            CWindowManager.Singleton.OpenWindow("MinionWaveSelection");
            RalveZo.CreepWave wave = m_waves.m_waves[0];
            // The next wave is announced with the map's dummy icon path and the waves' time
            // between waves.
            BridafenGameboardUi.Singleton().NextWaveAvailable(new RalveZo.CreepPath[] { m_mapData.m_prototypeData.m_dummyIconPath }, m_waves.TimeBetweenWaves, true);
        }
    }

    /// <summary>
    /// Looks up the minion by ID and passes it the power name unchanged.
    /// </summary>
    public void ActivateMinion(int playerIndex, int minionID, string power)
    {
        string kLogString = "=====================Activate Minion Triggered from " + playerIndex + " " + minionID + " " + power + " on tick " + TickManager.TimeInTicks;
        Debug.Log(kLogString);
        BridafenMinion minion = m_activeObjectIdDict[minionID] as BridafenMinion;

        minion.ActivePower(power);
    }

    /// <summary>
    /// Ends the game for either player. Only a surrender carrying the local player's own index also
    /// sets m_forceQuit.
    /// </summary>
    public void PlayerSurrendered(int playerIndex)
    {
        Debug.Log("=====================Player Surrendered " + playerIndex);
        bool serverMessage = (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex);
        if (serverMessage)
        {
            m_forceQuit = true;
        }
        m_forceGameOver = true;
        m_creepsEnabled = true;
        m_questDeathRecover = true;
        m_limitNumHeroesMode = false;
        // The tick manager is unpaused only if it is paused, so the forced game over can run.
        if (TickManager.s_tickManager.Paused)
            TickManager.s_tickManager.Unpause();
        if(BridafenGlobalVariables.s_globalVariables.m_inTutorial)
            TutorialManager.Singleton().m_userWonLastBattle = true;
    }
    
    /// <summary>
    /// Stores the receipt, game ID and map name. The disconnect handler later checks m_pvpMapName
    /// to decide whether the map can still be loaded.
    /// </summary>
    public void SetPVPServerData(string map, int receipt, int gameid, bool master = false)
    {
        m_pvpReceipt = receipt;
        m_pvpGameID = gameid;
        m_pvpMapName = map;
        if (!inPvPTutorial)
        {
            // Only the master sends the game data message.
            if (master)
            {
                MessagePump.s_messagePump.SendGameDataMessage(map, receipt, gameid);
            }
            // During a bulk load the network is switched on and the opponent's questors load
            // directly from the stored opponent IDs. Otherwise a questor message is sent.
            if (m_pvpBulkLoad)
            {
                MessagePump.s_messagePump.m_networkActive = true;
                LoadOtherQuestors(m_pvpOpponentID, m_pvpOpponentHeroDeckID);
            }
            else
            {
                s_gameBoard.SendQuestorMessage();
            }
        }
        else //pvp tutorial
        {
            // The tutorial opponent is always the wizard IDs, and no messages are sent.
            m_pvpOpponentID = wizardID;
            m_pvpOpponentHeroDeckID = wizardDeckID;
            m_pvpOpponentMinionDeckID = wizardMinionDeckID;
            LoadOtherQuestors(wizardID, wizardDeckID);
        }
    }
    /// <summary>
    /// Photon callback for a remote player leaving. It branches on whether the battle is running
    /// and the board is active. m_disconnectFlag records that a disconnect has already been
    /// handled.
    /// </summary>
    private void OnPhotonPlayerDisconnected()
    {
        DebugConsole.Log("Received Player Disconnect in BridafenGameboard");
        if (!TutorialUtilities.GameIsInBattlePortion() || !s_gameBoard.gameObject.activeSelf)
        {
            DebugConsole.Log("received disconnect while not in battle");
            // While a bulk load is still running, the disconnect is only recorded and the load is
            // left to finish.
            if (m_pvpBulkLoad)
            {
                DebugConsole.Log("bulk loading of pvp, let finish");
                m_disconnectFlag = true;
            }
            else if (!string.IsNullOrEmpty(m_pvpMapName) ) //bulk loading succeeded
            {
                DebugConsole.Log("received disconnect with pvp map name");
                if (BridafenGlobalVariables.s_globalVariables.Opponent == null)
                {
                    DebugConsole.Log("recv disco opponent is not null");
                    Ptr<ProjectObject> pop = new Ptr<ProjectObject>();
                    CAssetManager.Singleton.LoadProject(m_pvpMapName, PlayerDisconnectedCallBack, ref pop, this.transform);
                }
                else
                {
                    DebugConsole.Log("recv disco opponent is null what do?");
                    Ptr<ProjectObject> pop = new Ptr<ProjectObject>();
                    CAssetManager.Singleton.LoadProject(m_pvpMapName, PlayerDisconnectedCallBack, ref pop, transform);
                }
                m_disconnectFlag = true;
            }
            else//bulk loading failed
            {
                // With no map name and no bulk load, the only step left is to reset the PvP
                // window, if one is open.
                DebugConsole.Log("received disconnect before pvp init");
                PVPWindow p = CWindowManager.Singleton.GetWindow("PvPWindow") as PVPWindow;
                if (p == null)
                    DebugConsole.Log("Error: do not have pvpmapname nor is there an open pvpwindow");
                else
                    p.DisconnectReset();
            }
        }
        else
        {
            DebugConsole.Log("received disconnect while in battle");

            // If the game is still waiting for ready-to-start and this is the first disconnect,
            // the battle starts at once.
            if (MessagePump.s_messagePump != null && MessagePump.s_messagePump.WaitingOnReadyToStart() && !m_disconnectFlag)
            {
                DebugConsole.Log("recv disconnect while waiting for ReadToStart");
                ReadyToStart();
                m_disconnectFlag = true;
            }
            else if (!m_gameOver && !m_disconnectFlag)
            {
                DebugConsole.Log("full game over from battle due to disconnect");
                m_gameOver = true;


                BridafenGameboardUi.Singleton().ShowWinner(true, 0);
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.opponent"), IdolLanguage.Get("pvp.popup.disconnectedOpponent") , "OK", (OKPressedCallback)null);


                // Sets every download trigger under the waves. A version check starts only if at
                // least one trigger exists.
                List<RalveZo.DownloadTrigger> downloadTriggers = m_waves.GetChildrenOfType<RalveZo.DownloadTrigger>();
                foreach (RalveZo.DownloadTrigger d in downloadTriggers)
                {
                    d.m_downloadFlag.SetBool(true);
                }
                if (downloadTriggers.Count > 0)
                {
                    StartCoroutine(CBundleManifester.Singleton.CheckVersions(null));
                }
                MinionWaveSelection minionSelect = CWindowManager.s_windowManager.GetWindow("MinionWaveSelection") as MinionWaveSelection;
                if (minionSelect != null)
                {
                    minionSelect.CloseWindow();
                }
            }
            else
            {
                m_disconnectFlag = true;
            }
            // Every in-battle branch ends by disconnecting from Photon.
            PhotonNetwork.Disconnect();
        }

    }

    /// <summary>
    /// Takes the MapData child of the loaded project as the board's map data. It creates a message
    /// pump if none exists and the network is disabled. It then switches ticks to lock-step before
    /// ReadyToStart starts the battle.
    /// </summary>
    void PlayerDisconnectedCallBack(ProjectObject po, object param = null)
    {
        m_mapData = po.GetChild(typeof(RalveZo.MapData)) as RalveZo.MapData;
        DebugConsole.Log("player disconnected callback");
        if (MessagePump.s_messagePump == null && !BridafenGlobalVariables.s_globalVariables.m_networkEnabled)
        {
            Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab);
        }
        TickManager.s_tickManager.SetMode(TickManager.TickManagerMode.kLockStep); //might be redundant
        ReadyToStart();
        m_disconnectFlag = true;
    }
}
