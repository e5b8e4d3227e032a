/*
 * Runs PvP matchmaking over Photon and hands a found match to the shared game board. Opening the
 * window sets the board up for a multiplayer match, sends Photon's callback messages to this
 * window and the board, and requests PvP data that enables the Play button. A confirmed search
 * publishes the local player's id and deck ids as player properties, connects, and sets the lobby
 * mode that Update polls every frame. Update scans for a one-player room whose level window covers
 * the player, and joins it or creates its own room with a timed lifetime. After an opponent
 * arrives, the host starts the game; the match loads only after StartGame has been called twice,
 * which m_readyToStart tracks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon;
using ExitGames.Client.Photon;

public class PVPWindow : CModalWindow
{
    private const int c_maxHeroes = 10;
    private const int c_initialRankSearch = 1;

    private string[] m_mapList = new string[] { "Default Map", "Few Spots", "Moderate Spots", "Many Spots" };
    private string[] m_mapNames = new string[] { "PT_00_Map_02", "PT_00_Map_06", "PT_00_Map_04", "PT_00_Map_05" };

    public PvPMainScreenUI m_mainScreen;
    public PvPRules m_rules;
    public UIButton m_PlayButton;
    public UIButton m_ChooseMinions;

    /// <summary>
    /// Set true by a successful CreateRoom and false by JoinRoom; OnJoinedRoom and Connected branch
    /// on it, so only the creator of a room starts the game and instantiates the message pump.
    /// </summary>
    public bool m_gameHost = false;

    private int m_mapToggle = 0;
    private string m_selectedMap;
    /// <summary>
    /// Counts CreateRoom calls in the current search; once it exceeds m_retryCount the search stops
    /// with a match-not-found dialog. FindGamePressed, a join, a host start and FailToStart all
    /// reset it to zero.
    /// </summary>
    private int m_attempts = 0;
    /// <summary>
    /// Lifetime of a created room, drawn at random between m_minPVPTime and m_maxPVPTime. Update
    /// lowers it by TickManager.deltaTime while in kCreatedRoom and leaves the room once it drops
    /// below zero.
    /// </summary>
    private float m_roomTime = 0;
    /// <summary>
    /// Published as the room's AddLvls value, the level tolerance other searchers test against. It
    /// is reset to 1 on open and grows by m_pvpExpand after each room this client creates.
    /// </summary>
    private int m_numRooms = 0;
    /// <summary>
    /// Times the search from FindGameConfirmed until a match; JoinRoom or Connected stops it and
    /// tags the rounded elapsed time as an analytics event.
    /// </summary>
    private CTimer m_timer;
    /// <summary>
    /// StartGame needs two calls: the first only sets this flag, and the second closes the window
    /// and loads the opponent. Only OnOpen clears it.
    /// </summary>
    private bool m_readyToStart = false;
    /// <summary>
    /// Written by ShowQuestors; the opponent id and minion deck id below come from StartGame(int,
    /// int) and go to LoadOtherPlayer.
    /// </summary>
    private int m_oppQuestorDeckID;
    private int m_oppMinionDeckID;
    private int m_oppID;
    private LobbyMode m_lobbyMode = LobbyMode.kIdle;
    /// <summary>
    /// Counts Update calls spent in kJoinedARoom, not seconds; past 450 the joiner gives up on the
    /// room.
    /// </summary>
    private int m_timeoutCount = 0;

    /// <summary>
    /// Update acts only on kFindingGame, kJoinedARoom and kCreatedRoom, and kJoiningRoom is an
    /// explicit no-op; the other values only record progress for mode and IsLookingForGames.
    /// </summary>
    public enum LobbyMode
    {
        kIdle = 0,
        kWaitingtoJoin,
        kWaitingForOpponent,
        kJoiningRoom,
        kJoinedARoom,
        kConfirmedConnection,
        kWaitingForQuestors,
        kSelectingMinions,
        kReadyToStart,
        kWaitingToStart,
        kPlaying,
        kCreatingRoom,
        kCreatedRoom,
        kFindingGame
    }

    /// <summary>
    /// Lobby mode getter
    /// </summary>

    public LobbyMode mode
    {
        get { return m_lobbyMode; }
    }

    /* Awake
     */
    public override void Awake ()
    {
        base.Awake ();
    }

    /* OnOpen
   */
    public override void OnOpen()
    {
        // Each opening starts the search with a level tolerance of 1.
        m_numRooms = 1;        
        m_readyToStart = false;

        m_mainScreen.Setup ();
        OpenMainScreen ();
        
        m_attempts = 0;
        // Stays disabled until GetPVPData at the end of this method calls ReceivedData.
        m_PlayButton.isEnabled = false;

        
        // FindGameConfirmed writes these same board settings again and also sets multiplayer mode
        // and clears m_creepsStarted.
        BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kScale;
        BridafenGameBoard.s_gameBoard.m_questDeathRecover = false;
        BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves = true;
        BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode = true;
        BridafenGameBoard.s_gameBoard.m_mpHeroLimit = 5;
        BridafenGameBoard.s_gameBoard.m_minionWavesEnabled = true;
        BridafenGameBoard.s_gameBoard.m_creepsEnabled = false;
        BridafenGameBoard.s_gameBoard.DisconnectFlagged = false;
        BridafenGameBoard.s_gameBoard.DisconnectSurrender = false;
        // Only logs here; the connection is made later by FindGameConfirmed.
        if (!PhotonNetwork.connected)
        {
            DebugConsole.Log("Connecting to Photon");
        }

        // Photon delivers callbacks such as OnJoinedRoom by message to SendMonoMessageTargets;
        // putting this window and the board in the set is what lets the private On... methods
        // below run.
        HashSet<GameObject> targets = new HashSet<GameObject>();
        targets.Add(this.gameObject);
        targets.Add(BridafenGameBoard.s_gameBoard.gameObject);
        PhotonNetwork.SendMonoMessageTargets = targets;

        BridafenGameBoard.s_gameBoard.m_questDeathRecover = false;
        m_lobbyMode = LobbyMode.kIdle;
        CUIManager.Singleton.DisableDialog();
        // Asynchronous; ReceivedData runs when the data arrives and enables the Play button.
        BridafenGameFlow.Singleton.GetPVPData(ReceivedData);
    }

    /// <summary>
    /// Swaps the main screen for the rules panel; Back returns to the main screen while the main
    /// screen is inactive.
    /// </summary>
    public void OpenRules()
    {
        m_mainScreen.gameObject.SetActive(false);
        m_rules.gameObject.SetActive(true);
        m_rules.Open();
    }

    public void OpenMainScreen()
    {
        // The tutorial is shown at most once per session, because setting inPvPTutorial true makes
        // this condition fail on later calls.
        if ((BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.GetBool() == false)
        && (BridafenGlobalVariables.s_globalVariables.m_inTutorial)
        && (BridafenGlobalVariables.s_globalVariables.TutorialStep != 255) 
        && (BridafenGameBoard.s_gameBoard.inPvPTutorial == false))
        {
            BridafenGameBoard.s_gameBoard.inPvPTutorial = true;
            TutorialManager.ShowTutorial(1011);
        }
        m_mainScreen.gameObject.SetActive(true);
        m_mainScreen.Setup();
        m_rules.gameObject.SetActive(false);        
    }

    /// <summary>
    /// Callback for GetPVPData in OnOpen.
    /// </summary>
    public void ReceivedData()
    {
        m_PlayButton.isEnabled = true;
        m_mainScreen.DataUpdated();        
    }
    /* FindGamePressed
     */
    public void FindGamePressed()
    {
        m_attempts = 0;
        // The tutorial path skips both the energy check and the cube check and searches at once.
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
        {
            // With too little energy the search does not start; the dialog offers OpenStoreToItems
            // as one of its callbacks.
            if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy < BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpCost)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.title"),
                    "You do not have enough energy to play Qube Duels.  You can get some more at the Marqetplace.", 
                    IdolLanguage.Get("gb.start.ok"), IdolLanguage.Get("gb.click.store"), null, OpenStoreToItems, false);
            }
            else if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes) > BridafenGlobalVariables.s_globalVariables.Player.MaxCubes)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title1"), IdolLanguage.Get("gb.start.msg1"), "No", "Yes", null, FindGameConfirmed);
            }
            else
            {
                FindGameConfirmed();
            }           
        }
        else
        {
            FindGameConfirmed();
        }
    }

    /// <summary>
    /// Starts a search: it restarts the timer, sets the board up for multiplayer, publishes this
    /// player's ids, and connects. Once OnJoinedLobby sets kFindingGame, Update drives the rest of
    /// the search.
    /// </summary>
    public void FindGameConfirmed()
    {
        // The timer is reused across searches; Reset before Start makes the tagged time cover only
        // this search.
        if (m_timer != null)
        {
            m_timer.Reset();
        }
        else
        {
            m_timer = new CTimer();
        }
        m_timer.Start();
        
        BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kScale;
        BridafenGameBoard.s_gameBoard.m_questDeathRecover = false;
        BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves = true;
        BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode = true;
        BridafenGameBoard.s_gameBoard.m_mpHeroLimit = 5;
        BridafenGameBoard.s_gameBoard.m_minionWavesEnabled = true;
        BridafenGameBoard.s_gameBoard.m_creepsEnabled = false;
        BridafenGameBoard.s_gameBoard.m_levelMode = eLevelMode.kMultiplayer;
        BridafenGameBoard.s_gameBoard.m_creepsStarted = false;

        ExitGames.Client.Photon.Hashtable customProps = new ExitGames.Client.Photon.Hashtable();

        // Deck slot 0 is used for both kinds, the same hero deck LoadDeck(0) places below. If
        // either deck is null, nothing is published and the other side reads -1 ids.
        CDeck myHDeck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0];
        CDeck myMDeck = BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[0];
        if (myHDeck != null && myMDeck != null)
        {
            // The key strings must match those read from customProperties in OnJoinedRoom and
            // Connected.
            customProps.Add("playerID", IMGameFace.m_account.PlayerID);
            customProps.Add("questorDeckID", myHDeck.m_deckID);
            customProps.Add("minionDeckID", myMDeck.m_deckID);
            PhotonNetwork.player.SetCustomProperties(customProps);
            DebugConsole.Log("My data, id:" + IMGameFace.m_account.PlayerID.ToString() + " hdeckID:" + myHDeck.m_deckID + " mdeckID:" + myMDeck.m_deckID);
        }
        // The game version string separates players in Photon; the tutorial adds the player id and
        // a random value so that the tutorial player connects apart from everyone else.
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
        {
            UnityEngine.Debug.Log("Game Lobby " + IMGameFace.s_clientVersion);
            PhotonNetwork.ConnectUsingSettings(IMGameFace.s_clientVersion);
        }
        else
        {
            float oppVal = UnityEngine.Random.value;
            UnityEngine.Debug.Log("Game Lobby Tutorial " + IMGameFace.s_clientVersion + IMGameFace.m_account.PlayerID.ToString() + "_" + oppVal.ToString());
            PhotonNetwork.ConnectUsingSettings(IMGameFace.s_clientVersion + IMGameFace.m_account.PlayerID.ToString() + "_" + oppVal.ToString());
        }
        if (BridafenGameBoard.s_gameBoard.DisconnectFlagged)
        {
            BridafenGameBoard.s_gameBoard.DisconnectFlagged = false;
        }
        // Disabling Play while the loading screen is up stops a second search from starting.
        CWindowManager.Singleton.OpenWindow("PvPLoadingScreen");
        m_PlayButton.isEnabled = false;
        LoadDeck(0);        
    }

    /* OpenStoreToItems
     */
    public void OpenStoreToItems()
    {
        // The cast needs GetWindow to return a StoreWindow; DisplayItems and m_itemToOpenTo are
        // set before opening so the store opens on the energy item.
        StoreWindow storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        storeWindow.DisplayItems = true;
        storeWindow.m_itemToOpenTo = "energy";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /* MinionsSelected
     */
    public void MinionsSelected(int deckID)
    {
        // Loads the local minion deck and, in a live match without bulk load, sends its id through
        // the board. The first StartGame call below only arms m_readyToStart. In the tutorial, or
        // when room properties already gave the opponent's minion deck, the second call completes
        // at once using the board's stored opponent ids; otherwise loading waits for another
        // StartGame call.
        m_lobbyMode = LobbyMode.kReadyToStart;
        LoadMinion(deckID);
        if ((!BridafenGameBoard.s_gameBoard.inPvPTutorial) && (!BridafenGameBoard.s_gameBoard.m_pvpBulkLoad))
        {
            BridafenGameBoard.s_gameBoard.SendMinionMessage(deckID);
        }       

        StartGame();

        if ((BridafenGameBoard.s_gameBoard.inPvPTutorial) || (BridafenGameBoard.s_gameBoard.m_pvpBulkLoad))
        {            
            StartGame(BridafenGameBoard.s_gameBoard.m_pvpOpponentID, BridafenGameBoard.s_gameBoard.m_pvpOpponentMinionDeckID);           
        }
    }
    
    /* Start
     */
    void Start()
    {
    }

    public void StartGame()
    {
        DebugConsole.Log("Starting PVP");
        // Example: a first call finds false and sets true; a second call finds true, closes the
        // window and loads m_oppID with m_oppMinionDeckID. The flag stays true afterwards, so any
        // later call loads again.
        if (m_readyToStart == true)
        {
            CloseWindow();
            BridafenGameBoard.s_gameBoard.LoadOtherPlayer(m_oppID, m_oppMinionDeckID);
        }
        else
        {
            m_readyToStart = true;
        }
    }

    /// <summary>
    /// Records the opponent before the shared StartGame so that LoadOtherPlayer gets these ids when
    /// this is the second call.
    /// </summary>
    public void StartGame(int playerID, int deckID)
    {
        m_oppMinionDeckID = deckID;
        m_oppID = playerID;
        StartGame();
    }

    public void CreateRoom()
    {
        DebugConsole.Log("Creating a room - Lvl " + BridafenGlobalVariables.s_globalVariables.Player.PVPLevel + " in " + PhotonNetwork.lobby.Name);
        DebugConsole.Log("Lvl Diff - " + m_numRooms);
        // Example: with m_retryCount 3, calls seeing m_attempts 0 to 3 create rooms, and the fifth
        // call sees 4 > 3, shows the dialog and goes idle.
        if (m_attempts > BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_retryCount)
        {
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.pvpMatch"),
                                           IdolLanguage.Get("pvp.popup.matchNotFound"), "Ok", new OKPressedCallback(Backout));
            
            m_lobbyMode = LobbyMode.kIdle;
            return;
        }
        m_attempts++;
        // Only properties named in this list appear in the lobby room list, where CheckForRooms
        // reads Level and AddLvls.
        string[] roomPropsForLobby = new string[] { "Level", "AddLvls" };
        ExitGames.Client.Photon.Hashtable customProps = new ExitGames.Client.Photon.Hashtable();
        customProps.Add("Level", BridafenGlobalVariables.s_globalVariables.Player.PVPLevel);
        customProps.Add("AddLvls", m_numRooms);
        bool success = false;
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
        {
            // A live room is visible, open and holds 2 players; the tutorial room is hidden,
            // closed and holds 1, so no one can join it.
            success = PhotonNetwork.CreateRoom(null, true, true, 2, customProps, roomPropsForLobby);
        }
        else
        {           
            success = PhotonNetwork.CreateRoom(null, false, false, 1, customProps, roomPropsForLobby);
        }

        // Success means the request went out; OnCreatedRoom follows when the room exists.
        if (success)
        {
            m_lobbyMode = LobbyMode.kCreatingRoom;
            m_gameHost = true;
            // The room creator is player index 0; JoinRoom sets the joiner to 1.
            BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 0;
            m_roomTime = UnityEngine.Random.Range(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minPVPTime, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxPVPTime);
            // Because m_numRooms starts at 1, the expanding-search display begins with the second
            // room created.
            if (m_numRooms != 1)
            {
                PvPLoadingScreen.s_loadingScreen.ExpandingSearch();
            }
            // The room just created published the value before this increment; for example, with
            // m_pvpExpand 2 successive rooms publish AddLvls 1, 3, 5.
            m_numRooms += BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpExpand;
            // JoinRoom sets the same three scales, so host and joiner use equal values.
            BridafenCharacter.s_testCharacterScale = FixedPoint.Parse(".75");
            BridafenCharacter.s_testCreepScale = FixedPoint.Parse(".65");
            BridafenCharacter.s_testMinionScale = FixedPoint.Parse(".75");
        }
        else
        {
            // On a false return it drops the connection and reconnects with the plain client
            // version string.
            PhotonNetwork.Disconnect();
            PhotonNetwork.ConnectUsingSettings(IMGameFace.s_clientVersion);
        }
    }

    /// <summary>
    /// Update does nothing in kWaitingtoJoin, so the search pauses until a callback such as
    /// OnJoinedLobby sets a new mode.
    /// </summary>
    private void LeaveRoom()
    {
        DebugConsole.Log("Leaving room");
        PvPLoadingScreen.s_loadingScreen.m_vs.gameObject.SetActive(false);
        PhotonNetwork.LeaveRoom();
        m_lobbyMode = LobbyMode.kWaitingtoJoin;
    }


    /// <summary>
    /// Photon finds these private handlers by method name, so each name must match its callback
    /// exactly.
    /// </summary>
    void OnConnectedToPhoton()
    {
        DebugConsole.Log("This client has connected to a server");
        // The host later reads playerList names as the p1 and p2 it passes to StartPVPGame.
        PhotonNetwork.player.name = IMGameFace.m_account.PlayerID.ToString();
    }
    void OnDisconnectedFromPhoton()
    {
        DebugConsole.Log("This client has disconnected from the server");
        m_lobbyMode = LobbyMode.kIdle;
        // The error dialog is skipped once the loading screen's vs panel is showing.
        if ((PvPLoadingScreen.s_loadingScreen == null) || (PvPLoadingScreen.s_loadingScreen.m_vs.gameObject.activeSelf == false))
        {
            CUIManager.Singleton.EnableDialog("Connection", "There was a network error, please ensure that you have network connectivity before retrying", "Ok", Backout);
        }
    }

    private void Backout()
    {
        // Forces the loading screen back only when it exists and its vs panel is hidden; otherwise
        // the call is only logged.
        if ((PvPLoadingScreen.s_loadingScreen != null) && (PvPLoadingScreen.s_loadingScreen.m_vs.gameObject.activeSelf == false))
        {
            PvPLoadingScreen.s_loadingScreen.ForceBack();
        }
        else
        {
            DebugConsole.Log("Caught this while loading screen was inactive");
        }
    }

    void OnFailedToConnectToPhoton(StatusCode status)
    {
        DebugConsole.Log("Failed to connect to lobby server: " + status);
    }

    /// <summary>
    /// Only logs; the mode stays kCreatingRoom, which Update does not act on.
    /// </summary>
    void OnPhotonCreateRoomFailed()
    {
        
        DebugConsole.Log("A CreateRoom call failed, most likely the room name is already in use.");
    }

    /// <summary>
    /// In a live match, kCreatedRoom starts Update's countdown until an opponent arrives. The
    /// tutorial starts at once, with wizardID as the second player, then closes and hides the room.
    /// </summary>
    void OnCreatedRoom()
    {
        m_lobbyMode = LobbyMode.kCreatedRoom;
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial)
        {
            m_lobbyMode = LobbyMode.kWaitingForQuestors;
            BridafenGlobalVariables.s_globalVariables.m_networkEnabled = true;
            TickManager.s_tickManager.ResetTicks();
            DebugConsole.Log("Created a room");
            PhotonNetwork.Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab.gameObject.name, Vector3.zero, Quaternion.identity, 0);
            string p1 = PhotonNetwork.playerList[0].name;           
            string p2 = BridafenGameBoard.s_gameBoard.wizardID.ToString();
            BridafenGameFlow.Singleton.StartPVPGame(p1, p2);
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;
        }
    }

    /// <summary>
    /// The mode stays kJoiningRoom, which Update ignores, so no new scan runs until CR_FailDelay
    /// restores kFindingGame two seconds later.
    /// </summary>
    void OnPhotonJoinRoomFailed()
    {
        DebugConsole.Log("A JoinRoom call failed, most likely the room name does not exist or is full.");
        PvPLoadingScreen.s_loadingScreen.Reset();
        StartCoroutine(CR_FailDelay(LobbyMode.kFindingGame));
    }

    /// <summary>
    /// Applies the same reset-and-delayed-retry recovery as a failed join.
    /// </summary>
    public void DisconnectReset()
    {
        PvPLoadingScreen.s_loadingScreen.Reset();
        StartCoroutine(CR_FailDelay(LobbyMode.kFindingGame));
    }

    IEnumerator CR_FailDelay(LobbyMode mode)
    {
        yield return new WaitForSeconds(2.0f);
        m_lobbyMode = mode;
    }

    /// <summary>
    /// The host also gets this callback after creating its room, but handles its opponent in
    /// Connected. The joiner reads playerList[1]'s properties and turns on bulk load only when both
    /// deck ids are found; for example, a questorDeckID of 12 with no minionDeckID leaves deckID2
    /// at -1 and clears m_pvpBulkLoad.
    /// </summary>
    void OnJoinedRoom()
    {
        DebugConsole.Log("Joined the room, yo");
        if (m_gameHost == false)
        {
            m_lobbyMode = LobbyMode.kJoinedARoom;
            // Restarts Update's 450-call wait for this room.
            m_timeoutCount = 0;
            m_attempts = 0;
            
            ExitGames.Client.Photon.Hashtable customProps = PhotonNetwork.playerList[1].customProperties;
            int oppID = -1;
            int deckID1 = -1;
            int deckID2 = -1;
            if (customProps["playerID"] != null)
            {
                oppID = System.Convert.ToInt32(customProps["playerID"]);
            }
            if (customProps["questorDeckID"] != null)
            {
                deckID1 = System.Convert.ToInt32(customProps["questorDeckID"]);
            }
            if (customProps["minionDeckID"] != null)
            {
                deckID2 = System.Convert.ToInt32(customProps["minionDeckID"]);
            }
            if (deckID1 != -1 && deckID2 != -1)
            {
                BridafenGameBoard.s_gameBoard.m_pvpOpponentID = oppID;
                BridafenGameBoard.s_gameBoard.m_pvpOpponentHeroDeckID = deckID1;
                BridafenGameBoard.s_gameBoard.m_pvpOpponentMinionDeckID = deckID2;
                BridafenGameBoard.s_gameBoard.m_pvpBulkLoad = true;
            }
            else
            {
                BridafenGameBoard.s_gameBoard.m_pvpBulkLoad = false;
            }
        }
    }

    void OnLeftRoom()
    {
        DebugConsole.Log("Left a room");
    }

    /// <summary>
    /// Entering the lobby starts Update's room scanning.
    /// </summary>
    void OnJoinedLobby()
    {
        DebugConsole.Log("Joined Lobby - find game");
        BridafenGlobalVariables.s_globalVariables.m_networkEnabled = true;         
        m_lobbyMode = LobbyMode.kFindingGame;
    }

    void OnConnectedToMaster()
    {
        DebugConsole.Log("Connected to master");
    }
    
    /// <summary>
    /// Photon calls this when another player enters the room this client is in.
    /// </summary>
    void OnPhotonPlayerConnected()
    {
        Connected();
    }

    /// <summary>
    /// Stops and tags the search timer, marks the wait for questors, and resets ticks. Only the
    /// host then instantiates the message pump, reads the opponent's ids from playerList[1] as
    /// OnJoinedRoom does, starts the game with both player names, and closes the room.
    /// </summary>
    private void Connected()
    {
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                // TimeElapsed is rounded to the nearest whole number; for example 12.6 tags as
                // "13".
                int time = (int)(Mathf.Round(m_timer.TimeElapsed));
                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Timer", "FindMatchTime", time.ToString());
            }
            m_lobbyMode = LobbyMode.kWaitingForQuestors;
            BridafenGlobalVariables.s_globalVariables.m_networkEnabled = true;
            TickManager.s_tickManager.ResetTicks();
            DebugConsole.Log("Connected to a room");

            if (m_gameHost == true)
            {
                PhotonNetwork.Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab.gameObject.name, Vector3.zero, Quaternion.identity, 0);
                string p1 = PhotonNetwork.playerList[0].name;
                string p2 = PhotonNetwork.playerList[1].name;
                ExitGames.Client.Photon.Hashtable customProps = PhotonNetwork.playerList[1].customProperties;
                int oppID = -1;
                int deckID1 = -1;
                int deckID2 = -1;
                if (customProps["playerID"] != null)
                {
                    oppID = System.Convert.ToInt32(customProps["playerID"]);                  
                }
                if (customProps["questorDeckID"] != null)
                {
                    deckID1 = System.Convert.ToInt32(customProps["questorDeckID"]);
                }
                if (customProps["minionDeckID"] != null)
                {
                    deckID2 = System.Convert.ToInt32(customProps["minionDeckID"]);
                }
                if (deckID1 != -1 && deckID2 != -1)
                {
                    BridafenGameBoard.s_gameBoard.m_pvpOpponentID = oppID;
                    BridafenGameBoard.s_gameBoard.m_pvpOpponentHeroDeckID = deckID1;
                    BridafenGameBoard.s_gameBoard.m_pvpOpponentMinionDeckID = deckID2;
                    BridafenGameBoard.s_gameBoard.m_pvpBulkLoad = true;
                }
                else
                {
                    BridafenGameBoard.s_gameBoard.m_pvpBulkLoad = false;
                }
                
                m_attempts = 0;
                BridafenGameFlow.Singleton.StartPVPGame(p1, p2);
                // Closing and hiding the room stops a third player from finding or joining it.
                PhotonNetwork.room.open = false;
                PhotonNetwork.room.visible = false;
            }            
        }
    }    

    /// <summary>
    /// Records the opponent's questor deck and selects the current minion deck straight away. The
    /// tutorial requests the opponent's questors before MinionsSelected, while a live match
    /// requests them after it.
    /// </summary>
    public void ShowQuestors(int playerid, int deckID)
    {
        m_lobbyMode = LobbyMode.kSelectingMinions;
        m_oppQuestorDeckID = deckID;
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial)
        {
            BridafenGameFlow.Singleton.GetOpponentQuestors(playerid, deckID, GotQuestors);
        }
        MinionsSelected(BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck.m_deckID);
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
        {
            BridafenGameFlow.Singleton.GetOpponentQuestors(playerid, deckID, GotQuestors);
        }
    }

    /// <summary>
    /// Callback for GetOpponentQuestors; the keep-alive runs only outside the tutorial.
    /// </summary>
    public void GotQuestors()
    {
        UnityEngine.Debug.Log("Got Questors");
        if (PvPLoadingScreen.s_loadingScreen != null)
        {
            PvPLoadingScreen.s_loadingScreen.OpponentFound();
            if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
            {
                PvPLoadingScreen.s_loadingScreen.StarKeepAlive();
            }
        }
        m_lobbyMode = LobbyMode.kConfirmedConnection;
    }

    /* LoadDeck
     * puts the heroes of the given hero deck into the camped hero slots
     */
    public void LoadDeck(int deckID = 0)
    {
        CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[deckID];
        
        CActiveHeroItem item = null;
        for (int i = 0; i < deck.m_deckIDs.Count; ++i)
        {
            item = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
            CHeroItem heroItem = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByID(deck.m_deckIDs[i]);
            item.Hero = heroItem;
        }
    }

    public void LoadMinion(int deckID)
    {
        // Clearing first means minions from an earlier deck are not left in slots this deck does
        // not fill.
        BridafenGlobalVariables.s_globalVariables.Player.ClearMinions();
        CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.GetMinionDeck(deckID);
        System.Collections.Generic.List<CMinionItem> minionItems = BridafenGlobalVariables.s_globalVariables.Player.GetMinionsByDeck(deck);
        for (int i = 0; i < minionItems.Count; ++i)
        {
          BridafenGlobalVariables.s_globalVariables.Player.SetMinion(minionItems[i], i);
        }
    }

    /// <summary>
    /// Does nothing while disconnected. The created-room countdown uses TickManager.deltaTime, but
    /// the search timer advances by Time.deltaTime.
    /// </summary>
    void Update()
    {
        if (PhotonNetwork.connected == false)
        {
            return;
        }
        switch (m_lobbyMode)
        {
            // Runs every frame in this mode; each branch of CheckForRooms either changes the mode
            // or, when CreateRoom returns false, disconnects.
            case LobbyMode.kFindingGame:
                CheckForRooms();
                break;
            case LobbyMode.kJoiningRoom:
                break;
            case LobbyMode.kJoinedARoom:
                // For example, at 60 frames per second, 450 calls is about 7.5 seconds.
                m_timeoutCount++;
                if (m_timeoutCount > 450)
                {
                    // The room is closed and hidden before leaving so that no one else joins it.
                    PhotonNetwork.room.open = false;
                    PhotonNetwork.room.visible = false;
                    LeaveRoom();
                    PvPLoadingScreen.s_loadingScreen.Reset();
                }
                break;
            case LobbyMode.kCreatedRoom:
                // Once the random lifetime runs out, LeaveRoom moves the mode to kWaitingtoJoin.
                m_roomTime -= TickManager.deltaTime;
                if (m_roomTime < 0)
                {
                    LeaveRoom();
                }
                break;
        }
        if (m_timer != null)
        {
            m_timer.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Records the match time, makes this client player index 1 and not the host, and shows the
    /// opponent as found once the join request is sent, before OnJoinedRoom confirms it.
    /// </summary>
    public void JoinRoom(RoomInfo room)
    {
        if (m_timer != null)
        {
            m_timer.Stop();
            int time = (int)(Mathf.Round(m_timer.TimeElapsed));
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Timer", "FindMatchTime", time.ToString());
        }
        DebugConsole.Log("Joining a room");
        m_lobbyMode = LobbyMode.kJoiningRoom;
        m_gameHost = false;
        BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 1;
        PhotonNetwork.JoinRoom(room.name);
        if (PvPLoadingScreen.s_loadingScreen != null)
        {
            PvPLoadingScreen.s_loadingScreen.OpponentFound();
        }
        BridafenCharacter.s_testCharacterScale = FixedPoint.Parse(".75");
        BridafenCharacter.s_testCreepScale = FixedPoint.Parse(".65");
        BridafenCharacter.s_testMinionScale = FixedPoint.Parse(".75");
    }

    /// <summary>
    /// The tutorial skips the scan and always creates a room. Otherwise the first one-player room
    /// whose level window covers the player is joined. Example: a room with Level 10 and AddLvls 1
    /// accepts a searcher of level 11, since 10 &gt;= 11 - 1 and 10 &lt;= 11 + 1; a level-12
    /// searcher is refused.
    /// </summary>
    private void CheckForRooms()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        DebugConsole.Log("Checking for rooms - " + rooms.Length + " found");
        DebugConsole.Log("Tutorial = " + BridafenGameBoard.s_gameBoard.inPvPTutorial);
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial == false)
        {
            for (int i = 0; i < rooms.Length; i++)
            {
                RoomInfo m_room = rooms[i];
                // Rooms that are empty or full are skipped.
                if (m_room.playerCount == 1)
                {
                    ExitGames.Client.Photon.Hashtable customProps = m_room.customProperties;
                    int addLvls = 0;
                    // A missing AddLvls counts as 0, so only an exact level matches; a room
                    // without Level is never joined.
                    if (customProps["AddLvls"] != null)
                    {
                        addLvls = System.Convert.ToInt32(customProps["AddLvls"]);
                    }
                    if (customProps["Level"] != null)
                    {
                        int level = System.Convert.ToInt32(customProps["Level"]);
                        if (level >= (BridafenGlobalVariables.s_globalVariables.Player.PVPLevel - addLvls) && level <= (BridafenGlobalVariables.s_globalVariables.Player.PVPLevel + addLvls))
                        {
                            
                            JoinRoom(m_room);
                            return;

                        }
                    }
                }
            }
        }
        CreateRoom();
    }

    /// <summary>
    /// Returns to idle with a fresh attempt count, so IsLookingForGames turns false.
    /// </summary>
    public void FailToStart(int status)
    {
        m_lobbyMode = LobbyMode.kIdle;
        DebugConsole.LogWarning("Failed to start " + status);
        m_attempts = 0;
    }

    /* Back
     * Hide UI, go back to home.
     */
    public override void Back()
    {
        if (m_timer != null)
        {
            m_timer.Stop();
        }
        if (m_mainScreen.gameObject.activeSelf)
        {
            base.Back();
            m_lobbyMode = LobbyMode.kIdle;
            if (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby)
            {
                PhotonNetwork.LeaveLobby();
            }
            if (PhotonNetwork.connectionStateDetailed == PeerState.Joined || PhotonNetwork.connectionStateDetailed == PeerState.Joining)
            {
                PhotonNetwork.LeaveRoom();
            }
            if (BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kInBattle)
            {
                // GetInt returns 0 for a missing key, which selects "WorldMap"; a stored 2 selects
                // "WorldMap2".
                int map = PlayerPrefs.GetInt("WorldMap");
                if (map == 0)
                {
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
                }
                else
                {
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap" + map);
                }
            }
            m_mainScreen.UnloadUIProject();
        }
        else
        {
            OpenMainScreen();
        }
    }

    /// <summary>
    /// Fills the board's PvP receipt, game id and opponent id with random or fixed values, then
    /// calls FinishPVPGame.
    /// </summary>
    public void DBG_Test()
    {
        BridafenGameBoard.s_gameBoard.m_pvpReceipt = UnityEngine.Random.Range(0, int.MaxValue);
        BridafenGameBoard.s_gameBoard.m_pvpGameID = 5000;
        BridafenGameBoard.s_gameBoard.m_pvpOpponentID = UnityEngine.Random.Range(100, 500);
        BridafenGameFlow.Singleton.FinishPVPGame(true, 0, BridafenGameBoard.s_gameBoard.m_waves.m_levelReward, BridafenGameboardUi.s_mpGameboardUI.LootLoadedCallback);
    }

    /// <summary>
    /// True in every mode except kIdle, including the waiting and starting modes.
    /// </summary>
    public bool IsLookingForGames()
    {
        return m_lobbyMode != LobbyMode.kIdle;
    }
    
}
