/*
 * Holds the battle/town board's shared state and the logic that switches it between the world map,
 * town, tutorial battles, normal battles and event levels. Awake registers the instance as
 * s_gameBoard and picks a starting load from the tutorial step. Each Load method sets
 * m_gamePortion, the current map name, the tick speed and the message-pump/network state, then
 * calls UnloadAssets before LoadAssets (or the endless dungeon loader), so the old board is torn
 * down before the new one is built. Start scales the board and attaches the radial menus.
 * FixedToWorld turns board positions into world positions whose z depends on y.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RalveZo;
using DataEditor;

public partial class BridafenGameBoard : CWindow
{
	public const float c_boardZ = 60f;
	public const float c_underEffectsZ = 500f;
	public const float c_towerZ = -2f;
	public const float c_creepZ = 400f;
	public const float c_flyerZ = 300f;
	
	public UICamera m_camera;
	
	public Transform m_backgroundImagePanel;
	
	// Containers
	public Transform m_creepsContainer;
	public Transform m_heroesContainer;
    public Transform m_towersContainer;
	public Transform m_debugContainer;
    public Transform m_miscDisplayContainer;
    public Transform m_campsContainer;
	public Transform m_generalContainer;
	public Transform m_overlayContainer;
	public Transform m_particlesContainer;
	public Transform m_deckContainer;
	public Transform m_aoeContainer;
	
	public BridafenGameboardUi m_ui;
	public Transform m_curveCoordinateSystem;
	public SimpleDragPanel m_boardDragPanel;
	public Camp m_campPrefab;

    public BuildingUI m_buildingPrefab;
    public GameObject m_AOEPrefab;
	public Map m_mapPrefab;
	public FBFriendImage m_mapFriend;
	public UILabel m_mapLabelPrefab;
	public PinchZoom m_pinchZoom;
    public TapZoom m_tapZoom;
	
	// Ranged radius
	public UISprite m_rangedRadius;
	
	public UISprite m_highlightSprite;
	/// <summary>
	/// Built in the field initializer, so the pointer exists before Awake or any load code runs.
	/// </summary>
	ParticleSystem2DManager.ParticleSystemPointer m_highlightParticleSystem = new ParticleSystem2DManager.ParticleSystemPointer();
	
	public SocialIcon m_socialIcon;
	
	[HideInInspector]
	public Spot m_highlightedSpot;
	
	public EventSpot m_eventSpot;
	
	public GameObject m_rangeGO;
	
	public MinionTouch m_minionTouch;
	
	public bool m_onOpenStartBattle = false;
	public bool m_onOpenDefaultBattle = false;
	
	private int m_nextId = 0;
	public List<CampSpot> m_campSpots;
	
	public List<Building> m_buildings;
	
	public List<LeaderboardEntry> m_leaderboardEntries;
	public LeaderboardEntry m_leaderboardPlayerEntry;
	public int m_leaderboardPlayerIdx = 0;
	public const int c_maxCamps = 10;
	
	public WorldMapHero m_wmHero;
	public List<MapSpot> m_mapSpots;
	public MapSpot m_currentMapSpot;
	public MapSpot m_moveToMapSpot;
	public MapSpot m_farthestMapSpot;

    public bool[] m_provinceMedUnlocked;
    public bool[] m_provinceHardUnlocked;
    public static int s_numProvinces = 6;
	
	[HideInInspector]
	public bool m_wmSequencePlayed = false;
	
    private DataEditor.ProjectObject m_project;

    private DataEditor.ProjectObject m_damagedProject;

    private DataEditor.ProjectObject m_activeEventProject;

    private DataEditor.ProjectObject m_eventSpotProject;
	
	public GamePortion m_gamePortion;
	
	public GamePortionStatus m_gamePortionStatus;
	
	public bool m_collectingCoin = false;
	
	

    public CrcDataTest m_crcTest;

    public CharacterSelectMenu m_charSelectMenu;
	
	public CampSelectWindow m_heroDetails;
	
	
	public DetailRadialMenu m_characterSellMenu;
	private UILabel m_sellText;
	
	
	public bool m_rateUsMapspot = false;
	
	private bool m_windowsCached = false;
	
	[HideInInspector]
	public bool m_selectingSupport;
	
	public bool m_cheatMode = false;
	
	// PvP data
	
	public int m_pvpReceipt;
	public int m_pvpGameID;
	public int m_pvpOpponentID;
	public int m_pvpOpponentHeroDeckID;
	public int m_pvpOpponentMinionDeckID;
	public string m_pvpMapName;
	
	public bool m_pvpBulkLoad = false;

    private static float s_invHeight = 0.00260416f;

	
	// PVP Data End
	
	// Object Pools
	public static BridafenGameBoard s_gameBoard = null;
	
    [HideInInspector]
    public GameObjectPoolManager m_creepManager;
	[HideInInspector]
	public GameObjectPoolManager m_meleeManager;
	[HideInInspector]
	public GameObjectPoolManager m_rangedManager;
	[HideInInspector]
	public GameObjectPoolManager m_minionManager;
	[HideInInspector]
	public GameObjectPoolManager m_deckManager;
	[HideInInspector]
	public GameObjectPoolManager m_healthManager;
	[HideInInspector]
	public GameObjectPoolManager m_minionTimerManager;
	[HideInInspector]
	public GameObjectPoolManager m_projectileManager;
	[HideInInspector]
	public GameObjectPoolManager m_coinManager;
	[HideInInspector]
	public GameObjectPoolManager m_campManager;
	[HideInInspector]
	public GameObjectPoolManager m_mapFlagManager;
    public GameObjectPoolManager m_mapFlagLabelManager;
	public GameObjectPoolManager m_mapFriendManager;
    public CObjectPool<StatusEffect> m_statusManager;
	[HideInInspector]
	public GameObjectPoolManager m_buildingManager;
	[HideInInspector]
	public GameObjectPoolManager m_aoeRangeManager;

	
    private bool m_inputBusy;

    private TickManager.ProcessTickDelegate m_tickDelegate;

	private TextAsset m_mapDataAsset;
	public MapData m_mapData;
	public CreepWaves m_waves;
	public int m_levelID;
	public int m_eventID;
	
	public List<BridafenCreep> m_activeCreeps = new List<BridafenCreep>();
	private List<BridafenCreep> m_removingCreepsNextFrame = new List<BridafenCreep>();
	private List<BridafenCreep> m_removingCreeps = new List<BridafenCreep>();
	
	public List<BridafenMelee> m_activeMelees = new List<BridafenMelee>();
	private List<BridafenMelee> m_removingMelees = new List<BridafenMelee>();
	
	public List<BridafenRanged> m_activeRanged = new List<BridafenRanged>();
	private List<BridafenRanged> m_removingRanged = new List<BridafenRanged>();
	
	public List<BridafenHero> m_activeHeroes = new List<BridafenHero>();
	public List<BridafenHero> m_activePlayerHeroes = new List<BridafenHero>();
	public List<BridafenHero> m_activeOpponentHeroes = new List<BridafenHero>();
	
	public List<BridafenMinion> m_activeMinions = new List<BridafenMinion>();
	private List<BridafenMinion> m_removingMinions = new List<BridafenMinion>();

	
	public List<BridafenProjectile> m_activeProjectiles = new List<BridafenProjectile>();
	private List<BridafenProjectile> m_removingProjectiles = new List<BridafenProjectile>();
	
	public List<SpecialPower> m_specialPowers = new List<SpecialPower>();

    public List<Coin> m_activeCoins = new List<Coin>();
	private List<Coin> m_removingCoins = new List<Coin>();
	
	public List<StatusEffect> m_activeStatus = new List<StatusEffect>();
	private List<StatusEffect> m_removingStatus = new List<StatusEffect>();
	
	
	public List<MapEventHandler> m_mapEventHandlers = new List<MapEventHandler>();
	public List<MapDummy> m_mapDummies = new List<MapDummy>();
	
	/// <summary>
	/// Values are stored as object, so any lookup must cast back to the concrete type.
	/// </summary>
	public Dictionary<int, object> m_activeObjectIdDict = new Dictionary<int, object>();
	
	public List<TutorialEntry> m_tutorialEntries = new List<TutorialEntry>();
	
	public eWorldMapPositioning m_positioningMode = eWorldMapPositioning.kCenterFarthest;
	
	public PlayerData[] m_players = new PlayerData[2];
	
	/// <summary>
	/// Starts true, so IsGameOver reports true until a game sets it otherwise.
	/// </summary>
	private bool m_gameOver = true;
	public bool m_inputEnabled = true;
	
	
	public List<AoEMinionUI> m_activeAOEs = new List<AoEMinionUI>();
	
	// level info
	public bool m_minionWavesEnabled = true;
	
	// minion wave logic
	public MinionWaves m_minionWaves = new MinionWaves();
    
    public List<CActiveHeroItem> m_heroDeck = new List<CActiveHeroItem>();
    public List<CActiveMinionItem> m_minionDeck = new List<CActiveMinionItem>();
    
	public bool m_creepsEnabled = true;
    public bool m_creepsStarted = true;
	public bool m_creepsCountDownStarted = true;
    /// <summary>
    /// Countdown lengths are FixedPoint values assigned from integer literals through its implicit
    /// conversion.
    /// </summary>
    public FixedPoint m_creepsCountDownLength = 60;
    public FixedPoint m_creepsCountDownTimer = FixedPoint.Zero;
	
	public bool m_gameCountDownEnabled = true;
    public FixedPoint m_gameCountDownLength = 300;
    public FixedPoint m_gameCountDownTimer = FixedPoint.Zero;
    private FixedPoint m_gameOverTickLength = 2;
    private FixedPoint m_gameOverTickTimer = FixedPoint.Zero;
    private FixedPoint m_gameClock = FixedPoint.Zero;
	
	public bool m_waveStartSent = false;
	int m_waveStartSentSyncCount = 0;

	// mode for ticking after level is won
	public bool m_gameOverTickMode = false;
	private bool m_gameOverTickModeLocalWinner = false;
	
	// minion waves setup
	[HideInInspector]
	public bool m_minionWavesReady;
	
	int m_minionWavesReadySyncCount = 0;
	
	bool m_minionWavesEnded = false;
	int m_minionWavesEndedSyncCount = 0;
	
	public bool m_limitNumHeroesMode = true;
	public int m_mpHeroLimit = 5;
	
	[HideInInspector]
	public bool m_gamePauseBetweenWaves = true;
	public FixedPoint m_pauseTimer = 0;
	public FixedPoint m_pauseAmount = 60;
	
	bool m_gameUiPause = false;
	
	public bool m_questDeathRecover = false;
	public int m_minionWaveNumber = 0;
	
	public FixedPoint m_minionTimeMultiplier = 1;
	public FixedPoint m_maxMultiplier = 5;
	
	bool m_gameCountDownPaused = false;
	
	private int m_gamePendingMinions;
	
	public FixedPoint GameClock {
	    get { return m_gameClock; }
	}
	
	public bool CountDownPaused {
		get { return m_gameCountDownPaused; }
	}
	
	// levelMode
	public eLevelMode m_levelMode;
	public eLevelType m_levelType;
	
	[HideInInspector]
	public bool inPvPTutorial = false;
	[HideInInspector]
	public int wizardID = 21;
	[HideInInspector]
	public int wizardDeckID = 1;
	[HideInInspector]
    public int wizardMinionDeckID = 1; 
	
	private UITexture[] m_bgTextures = new UITexture[4];
	private float D = 10f;
	
	public string CRC_string = string.Empty;

	// Transformation offsets
	private Vector3 m_worldToBoardTranslate;
	private Vector3 m_worldToBoardScale;
	
	private Vector3 m_boardToWorldScale;
	private Vector3 m_preScaleTranslate;
	private Vector3 m_gridScale;
	
	private Vector2 m_worldToBoardTranslate2d;
	private Vector2 m_boardToWorldScale2d;
	private Vector2 m_preScaleTranslate2d;
	
	// scoring
	[HideInInspector]
	public int m_monsterScore = 0;
	
	
	private MouseState m_mouseState = MouseState.kIdle;
	
	private bool m_loaded = false;
	
	private MonoBehaviour m_parentBehaviorForLoading = null;
	
	private int m_heroLoadCount = 0;
	private int m_buildingLoadedCount;
	
	private int m_numBgTextures = 0;
	
	private bool m_lateStartDone = false;
	
	private bool m_gameStarted = false;
	
	
	public static string s_tutoSpot = null;
	
	public MeleeSpot m_lastPlacedMeleeSpot = null;
	public RangedSpot m_lastPlacedRangedSpot = null;
	
	GameBoardMode m_boardMode = GameBoardMode.kSelectMode;
	bool m_nextFrameClearCoin = false;
    private static FixedPoint s_timeBetweenMinions = 1;

    #region Debug

    bool DBG_CRC = false;

    int DBG_CRC_FC = 0; 

    #endregion


    private bool m_forceGameOver;
    private bool m_forceQuit;
    private bool m_disconnectFlag;
    private bool m_disconnectSurrender;
    private bool m_openPauseOnResume = false;
    private System.DateTime m_pauseTime;
    
    /// <summary>
    /// Always reports kBase; the setter ignores its value, so assigning WindowType has no effect.
    /// </summary>
    public override eWindowType WindowType {
		get {
			return eWindowType.kBase;
		}
		set {
		
		}
	}
    
	public int NumPlayerActiveHeroes {
	    get {
	        return m_activePlayerHeroes.Count;
	    }
	}
	
	public int NumOpponentActiveHeroes {
	    get {
	        return m_activeOpponentHeroes.Count;
	    }
	}
	
	public bool IsGameOver {
	    get {
	        return m_gameOver;
	    }
	}
	
	/// <summary>
	/// Updates the flag and forwards the same value to the drag panel, so board panning is switched
	/// together with input.
	/// </summary>
	public void EnableInput(bool enabled) {
	    m_inputEnabled = enabled;
	    m_boardDragPanel.EnableInput(enabled);
	}
	
	/// <summary>
	/// The two negative signs cancel, so z = y * s_invHeight * 800, about y * 2.0833; e.g. y = 100
	/// gives z ≈ 208.3. Higher board y therefore gives a larger z.
	/// </summary>
	public static float BoardYtoZ(float y) {
	    return -y * s_invHeight * -800f;
	}
	
	/// <summary>
	/// Instance wrapper around the static BoardYtoZ for callers that need a non-static method; the
	/// results are identical.
	/// </summary>
	public float BoardYtoZNonStatic(float y) {
	    return BoardYtoZ(y);
	}
	
    /// <summary>
    /// Converts to Vector2 and delegates, so both overloads apply the same offset and depth rule.
    /// </summary>
    public Vector3 FixedToWorld(Fixed2 pos, float zFudge) {
        return FixedToWorld(pos.ToVector2(), zFudge);
    }

    /// <summary>
    /// pos is a struct parameter, so adding the offsets changes only this local copy. The curve
    /// coordinate system's local x/y are added first, then z is taken from the offset y minus
    /// zFudge; e.g. pos (10,50), origin (0,50), zFudge 0 gives (10,100,≈208.3), and a larger zFudge
    /// lowers z.
    /// </summary>
    public Vector3 FixedToWorld(Vector2 pos, float zFudge) {
        pos.x += m_curveCoordinateSystem.transform.localPosition.x;
        pos.y += m_curveCoordinateSystem.transform.localPosition.y;
        
        // The implicit Vector2→Vector3 conversion sets z to 0; it is overwritten on the next line.
        Vector3 vec = pos;
        vec.z = BoardYtoZ(pos.y) - zFudge;
        
        return vec;
    }
	
	void Click() {
		Debug.Log("Click");
	}
	
    public bool UiPause {
        get {
            return m_gameUiPause;
        }
        set {
            m_gameUiPause = value;
        }
    }
	
	// Use this for initialization
	public override void Awake ()
	{
		// s_gameBoard is set before any load runs because LoadTutorialBattle writes
		// m_currentMapSpot through s_gameBoard.
		base.Awake ();
		s_gameBoard = this;
		
        ParticleSystem2DManager.s_particleSystem2DManager.Initialize(m_particlesContainer.transform);
		// Helper object that copies the ranged-radius sprite's rotation.
		m_rangeGO = new GameObject();
		m_rangeGO.transform.localRotation = m_rangedRadius.transform.localRotation;
		
		m_socialIcon.gameObject.SetActive(false);
		
		m_gamePauseBetweenWaves = true;
		
		// The event spot lives on a runtime-created object under the deck container at unit scale
		// and starts inactive.
		GameObject g = new GameObject();
		g.name = "Event Spot Object";
		g.transform.parent = m_deckContainer;
		g.transform.localScale = Vector3.one;
		m_eventSpot = g.AddComponent<EventSpot>();
		m_eventSpot.gameObject.SetActive(false);


        gameObject.AddComponent<CoroutineScheduler>();

        // Resets the PvP tutorial values to the same defaults as their field initializers each
        // time the board wakes.
        inPvPTutorial = false;
		wizardID = 21;
		wizardDeckID = 1;
		wizardMinionDeckID = 1;
		
		// A tutorial step below 255 loads a tutorial battle; 255 or more loads the town, which
		// sets the map to "WorldMap". The global variables object is passed as the parent
		// behaviour.
		int tutorialStep = BridafenGlobalVariables.s_globalVariables.TutorialStep;
		
		// load town if step is at done tutorial
		if(tutorialStep < 255) {
	    	LoadTutorialBattle(BridafenGlobalVariables.s_globalVariables);
		} else {
			LoadTown(BridafenGlobalVariables.s_globalVariables);
		}
	}
	
	/// <summary>
	/// In the editor a fixed id list is returned. Otherwise the first up to 25 friends' fbids are
	/// joined with commas; e.g. 30 friends give 25 ids and 24 commas. friends[0] is read
	/// unconditionally, so the list must hold at least one entry; CR_CheckFriends only calls this
	/// when the count is above zero.
	/// </summary>
	public string GetFriendsList() {
		if(Application.isEditor) {	
			return "100001,100002,100003,100004,100005,100006,100007,100008";
		}
		
		List<FBFriend> friends = BridafenGameFlow.Singleton.m_fbFriends;
		int num = Mathf.Min(friends.Count, 25);
		
		string ret = friends[0].m_fbid;
		
		for(int i = 1; i < num; ++i) {
			ret += "," + friends[i].m_fbid;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Same joining rule as GetFriendsList, but with the numeric m_id values and a different editor
	/// list.
	/// </summary>
	public string GetFriendsIDList() {
		if(Application.isEditor) {	
			return "336,337";
		}
		
		List<FBFriend> friends = BridafenGameFlow.Singleton.m_fbFriends;
		int num = Mathf.Min(friends.Count, 25);
		string ret = friends[0].m_id.ToString();
		
		for(int i = 1; i < num; ++i) {
			ret += "," + friends[i].m_id;
		}
		
		return ret;
	}
	
	
	/// <summary>
	/// Endless polling loop: waits m_checkFriends seconds, and if there are friends, posts the list
	/// to SelectFBFriends.php and applies any "checkin" data in the results.
	/// </summary>
	IEnumerator CR_CheckFriends() {
		
		
		while(true) {
			yield return new WaitForSeconds(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_checkFriends);
			
			if( BridafenGameFlow.Singleton.m_fbFriends.Count > 0 ) {
				string URL = IMGameFace.m_gameServerURL+"SelectFBFriends.php";
				WWWForm form = new WWWForm();
				form.AddField("friends", GetFriendsList());
				WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
				StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

				// Yielding null re-checks completion once per frame until the request finishes.
				while(!ri.m_finished) {
					yield return null;
				}
				if(ri.m_status != WWWManager.SUCCESS) {
					DebugConsole.Log("Error - "+ri.m_json);
					// On failure the error is logged and the loop goes back to the wait, so the
					// next attempt comes one interval later.
					continue;
				}
				
				for(int i = 0; i < ri.m_results.Count; i++) {
					// Each result entry is read as a Hashtable; only entries with a "checkin"
					// table are used.
					Hashtable ht = ri.m_results[i] as Hashtable;
					if(ht.ContainsKey("checkin")) {
						Hashtable cht = ht["checkin"] as Hashtable;
						
						
						if(cht.ContainsKey("tempCurrency2")) {
							// Convert.ToInt32 accepts a boxed number or a numeric string; zero or
							// negative values leave the stored currency and the news alert
							// unchanged.
							int tc = Convert.ToInt32(cht["tempCurrency2"]);
							if(tc > 0) {
								BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 = tc;
								BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kNews, true);
							}
						}
						
						
						if(cht.ContainsKey("socialUpdate")) {
							int su = Convert.ToInt32(cht["socialUpdate"]);
							if(su > 0) {
								// A positive socialUpdate reloads social data; SocialUpdated runs
								// when that load reports back.
								StartCoroutine(PlayerDatatableManager.Singleton.LoadSocial(new PlayerDatatableManager.LoadedPlayerCallback(SocialUpdated)));
							}
						}
					}
				}
			 }
		 }
	}

	/// <summary>
	/// Only a successful social load raises the social camp alert and refreshes the icons; a
	/// failure changes nothing.
	/// </summary>
	private void SocialUpdated(bool success) {
		if(success) {
			BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kSocialCamp, true);
			UpdateAlertIcons();
		}
	}
	
	/// <summary>
	/// Loads with the current portion and map unchanged and without unloading first; the parent
	/// behaviour is always replaced here.
	/// </summary>
	public void LoadBoard(MonoBehaviour parentBehavior) {
		m_parentBehaviorForLoading = parentBehavior; 
		LoadAssets();
		
		// The dynamic tutorial coroutine runs on the TutorialManager itself and is skipped when
		// there is none.
		if(TutorialManager.Singleton() != null)
			TutorialManager.Singleton().StartCoroutine(TutorialManager.Singleton().CR_HandleDynamicallyTriggeredTutorialEntries());
	}
	
	public void LoadTown(MonoBehaviour parentBehavior = null) {
		// A null argument keeps the previously stored parent behaviour.
		if(parentBehavior != null) {
			m_parentBehaviorForLoading = parentBehavior;
		}
		// The old board is unloaded before the map name and portion change, and assets load only
		// after both are set.
		UnloadAssets();
		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "WorldMap";
		
		m_gamePortion = GamePortion.kOnWorldMap;
		
		LoadAssets();
		if(TutorialManager.Singleton() != null)
			TutorialManager.Singleton().StartCoroutine(TutorialManager.Singleton().CR_HandleDynamicallyTriggeredTutorialEntries());
	}
	
	public void LoadTutorialBattle (MonoBehaviour parentBehavior = null) {
        // Tutorial mode is flagged and a TutorialManager is added before any loading takes place.
        BridafenGlobalVariables.s_globalVariables.m_inTutorial = true;
        BridafenGlobalVariables.s_globalVariables.gameObject.AddComponent<TutorialManager>();
		
		if(parentBehavior != null) {
			m_parentBehaviorForLoading = parentBehavior;
		}
		UnloadAssets();
		
		m_gamePortion = GamePortion.kInBattle;
		
		int tutLevel = BridafenGlobalVariables.s_globalVariables.TutorialStep;
		
		// Steps 0–2 choose "Map_00_0N" and the matching tutorial map spot; e.g. step 1 gives
		// "Map_00_01" and m_tutorialMapSpot1. Any other step falls back to "WorldMap" and
		// overrides the kInBattle portion set above.
		switch(tutLevel) {
		case 0: BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "Map_00_00";
				s_gameBoard.m_currentMapSpot = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot0;
				break;
		case 1: BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "Map_00_01";
			s_gameBoard.m_currentMapSpot = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot1;
			break;
		case 2: BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "Map_00_02";
				s_gameBoard.m_currentMapSpot = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot2;
				break;
		default: BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "WorldMap";
				 m_gamePortion = GamePortion.kOnWorldMap;
				 break;
		}
		
		// For steps 0–2 the existing message pump is destroyed and networking is disabled; a new
		// pump is instantiated only if s_messagePump is null after that.
		if(tutLevel >= 0 && tutLevel < 3) {
			MessagePump.Destroy();
			BridafenGlobalVariables.s_globalVariables.m_networkEnabled = false;
			if(MessagePump.s_messagePump == null)
				Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab);
		}
		
		// The five battle-related windows are cached by name before the assets load.
		CWindowManager.Singleton.CacheWindow("BridafenGameBoardUi");
		CWindowManager.Singleton.CacheWindow("MPGameBoardUI");
		CWindowManager.Singleton.CacheWindow("CharacterSelectUI");
		CWindowManager.Singleton.CacheWindow("AchievementPopup");
		CWindowManager.Singleton.CacheWindow("BuildingClosedWindow");
		
		LoadAssets();
		if(TutorialManager.Singleton() != null)
			TutorialManager.Singleton().StartCoroutine(TutorialManager.Singleton().CR_HandleDynamicallyTriggeredTutorialEntries());
	}
	
	/// <summary>
	/// Marks the status as loading. The world-map check runs before m_gamePortion is reassigned, so
	/// the icon managers are unloaded only when leaving the world map.
	/// </summary>
	public void LoadNewBoard(string map) {
		m_gamePortionStatus = GamePortionStatus.kLoading;

		
		if(m_gamePortion == GamePortion.kOnWorldMap) {
			HeroIconManager.s_heroIconManager.UnloadAll();
			MinionIconManager.s_minionIconManager.UnloadAll();
		}
		// "Town" must match exactly (speed 1), any name containing "WorldMap" gives the world map
		// (speed 1.5, intro sequence re-armed), and anything else, e.g. "Map_03_02", is a battle
		// at the configured 1x speed.
		if(map == "Town") {
			m_gamePortion = GamePortion.kInTown;
			TickManager.s_tickManager.m_speedFactor = 1f;
		} else if(map.Contains("WorldMap")) {
			m_gamePortion = GamePortion.kOnWorldMap;
			m_wmSequencePlayed = false;
			TickManager.s_tickManager.m_speedFactor = 1.5f;
		} else {
			m_gamePortion = GamePortion.kInBattle;
			TickManager.s_tickManager.m_speedFactor = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;
		}
		
			// Outside battle the pump is destroyed and networking turned off. In battle a pump is
			// created only when none exists and networking is disabled, so a networked battle gets
			// no new pump here.
			if(m_gamePortion != GamePortion.kInBattle) {
				MessagePump.Destroy();
				BridafenGlobalVariables.s_globalVariables.m_networkEnabled = false;
			} else {
				if(MessagePump.s_messagePump == null && !BridafenGlobalVariables.s_globalVariables.m_networkEnabled) {
					Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab);
				}
			}
		
		// Every case except a multiplayer battle closes the last window, shows LoadingScreen and
		// resets the single-player battle flags, the local player index and the test scales to
		// one. A multiplayer battle only opens PvPLoadingScreen and keeps those values.
		if(m_levelMode != eLevelMode.kMultiplayer || m_gamePortion != GamePortion.kInBattle) {
			CWindowManager.Singleton.CloseLastWindow();
				CWindowManager.Singleton.OpenWindow("LoadingScreen");
			s_gameBoard.m_questDeathRecover = true;
			s_gameBoard.m_gamePauseBetweenWaves = false;
			s_gameBoard.m_limitNumHeroesMode = false;
			s_gameBoard.m_minionWavesEnabled = false;
            s_gameBoard.m_creepsEnabled = true;
			BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 0;

			BridafenCharacter.s_testCharacterScale = FixedPoint.one;
			BridafenCharacter.s_testCreepScale = FixedPoint.one;
			BridafenCharacter.s_testMinionScale = FixedPoint.one;
		} else {
			CWindowManager.Singleton.OpenWindow("PvPLoadingScreen");
		}
		
		
		// The unload happens after the loading screen is shown. An empty map name still unloads
		// and records the empty map, but skips LoadAssets.
		UnloadAssets();
		
		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = map;
		if(map.Length > 0) {
			LoadAssets();
		}
		
		if(TutorialManager.Singleton() != null)
			TutorialManager.Singleton().StartCoroutine(TutorialManager.Singleton().CR_HandleDynamicallyTriggeredTutorialEntries());
	
	}
	
	/// <summary>
	/// Always loads a battle with networking off. A pump is created if missing but never destroyed
	/// here, and the last window is closed in every mode.
	/// </summary>
	public void LoadNewEventBoard() {
		m_gamePortionStatus = GamePortionStatus.kLoading;
		
		
		if(m_gamePortion == GamePortion.kOnWorldMap) {
			HeroIconManager.s_heroIconManager.UnloadAll();
			MinionIconManager.s_minionIconManager.UnloadAll();
		}

		BridafenGlobalVariables.s_globalVariables.m_networkEnabled = false;
		if(MessagePump.s_messagePump == null) {
			Instantiate(BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab);
		}
		m_gamePortion = GamePortion.kInBattle;
		TickManager.s_tickManager.m_speedFactor = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;
		
		CWindowManager.Singleton.CloseLastWindow();
		if(m_levelMode != eLevelMode.kMultiplayer)
			CWindowManager.Singleton.OpenWindow("LoadingScreen");
		else
			CWindowManager.Singleton.OpenWindow("PvPLoadingScreen");
		
		// After unloading and dropping web images, level construction is handed to the endless
		// dungeon's LoadLevel instead of LoadAssets; the current map name is not changed here.
		UnloadAssets();
		
		WebImageManager.Singleton.Unload();
		
		BridafenGlobalVariables.s_globalVariables.m_endlessDungeon.LoadLevel();
		
		if(TutorialManager.Singleton() != null)
			TutorialManager.Singleton().StartCoroutine(TutorialManager.Singleton().CR_HandleDynamicallyTriggeredTutorialEntries());
		
	}
    
    // Use this for initialization
    public override void Start ()
    {
        base.Start();
		
		// Checks in with the game flow as soon as the board starts.
		BridafenGameFlow.Singleton.Checkin(false);

		// The board scale is the larger of 768/879 (≈0.874) and refWidth/1280; e.g. refWidth 1024
		// gives 0.8, raised to ≈0.874, while 1920 gives 1.5.
		float minScale = 768f/879f;
		float toDimensionRatio = (BridafenGlobalVariables.s_globalVariables.m_refWidth)/1280f;
		

		// fix scaling little bit
		
		float newScale = Mathf.Max(minScale, toDimensionRatio);
		
		
		
		base.transform.localScale = Vector3.one * newScale;

        // The drag limits are set only after the board's final scale has been applied.
        m_boardDragPanel.SetDragLimits();
		
		
		#region Debug
		
		// CRC Testing
		m_crcTest = new CrcDataTest("CrcTestData_"+BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex.ToString() +".txt",
											BridafenGlobalVariables.s_globalVariables.m_enableDebugLogs);
		
		// The debug console command "rs" calls SetRadialSize.
		DebugConsole.RegisterCommand("rs", SetRadialSize);
		
		#endregion
		
		BridafenGlobalVariables.s_globalVariables.PlayGlobalMusic(0);
		
		
		float dpi = Screen.dpi;
		float scale = 1f;
		
		// In multiplayer the menu hangs under the MP gameboard UI, otherwise under the board, and
		// m_parent repeats the same choice. The menu sits 534 units below its parent's origin at
		// unit scale.
		m_charSelectMenu = CWindowManager.Singleton.GetWindow("CharacterSelectMenu") as CharacterSelectMenu;
		if(s_gameBoard.m_levelMode == eLevelMode.kMultiplayer) {
			m_charSelectMenu.transform.parent = BridafenGameboardUi.s_mpGameboardUI.transform;
		} else {
			m_charSelectMenu.transform.parent = transform;
		}
		m_charSelectMenu.transform.localScale = Vector3.one;
		m_charSelectMenu.transform.localPosition = Vector3.up * -534;
		
		
		if(s_gameBoard.m_levelMode == eLevelMode.kMultiplayer) {
			m_charSelectMenu.m_parent = BridafenGameboardUi.s_mpGameboardUI.transform;
		} else {
			m_charSelectMenu.m_parent = transform;
		}
		// The menu is initialised with 16 radial items before the first item's background is read.
		m_charSelectMenu.Initialize(16);
		float charBgHeight = ((CharacterRadialItem)m_charSelectMenu.m_radialItems[0]).m_charBackground.height;
		
		// Screen.dpi is 0 when Unity cannot tell, which keeps the scale at 1. Otherwise the scale
		// is 3.07 divided by the screen height in inches, clamped to 1–1.45; e.g. 480 px at 160
		// dpi is 3.0 in, giving ≈1.023, while 1536 px at 264 dpi (≈5.8 in) gives 1.
		if(dpi > 1f) {
			scale = Mathf.Min(1.45f, Mathf.Max(3.07f / (Screen.height / dpi), 1f));
		}
		
		m_charSelectMenu.Scale = scale;
		
		DebugConsole.Log("Radial Size = " + scale);
		
		
		// The sell menu is attached to the board at the origin and unit scale and then
		// initialised.
		m_characterSellMenu = CWindowManager.Singleton.GetWindow("CharacterSellMenu") as DetailRadialMenu;
		
		
		
		
		m_characterSellMenu.transform.parent = gameObject.transform;
		m_characterSellMenu.transform.localScale = Vector3.one;
		m_characterSellMenu.transform.localPosition = Vector3.zero;
		m_characterSellMenu.m_parent = transform;
		m_characterSellMenu.Initialize();
		
		// Inactive children are included, and the fourth item's label becomes the sell text, so at
		// least four DetailRadialItems must exist.
		DetailRadialItem[] radialItems = m_characterSellMenu.gameObject.GetComponentsInChildren<DetailRadialItem>(true);
		
		m_sellText = radialItems[3].m_label;
		
		// The explicit cast throws if the "ActiveCharacterSelectUI" window is not a
		// CampSelectWindow. The window is then placed under the board at the origin and unit
		// scale.
		m_heroDetails = (CampSelectWindow)CWindowManager.s_windowManager.GetWindow("ActiveCharacterSelectUI");
		m_heroDetails.transform.parent = gameObject.transform;
		m_heroDetails.transform.localScale = Vector3.one;
		m_heroDetails.transform.localPosition = Vector3.zero;
	}
}
