/*
 * Manages one camp spot on the town board. Place positions it from a CampSpot, reads ownership and
 * the saved hero id, and asks the hero asset manager for that hero. HeroLoaded then calls
 * AssignHero, which takes a sprite from the board's pool, and finally runs the caller's callback.
 * PostLoadInit starts the spot animation once global data is ready and the camp has been placed.
 * Press and click handlers open windows by camp type and ownership, and Update passes drags to the
 * panel once the pointer has moved far enough.
 */
using UnityEngine;
using DataEditor;
using EngineData;

public class Camp : MonoBehaviour
{
  enum DragMode
  {
    kNormal,
    kDragging,
  }

  const float c_dragPressTime = .4f;
  const float c_campSortFudge = 0f;
  const float c_campHeroSortFudge = 0f;

  public const int c_maxLevelsPerCamp = 2;
  public GameObject m_characterPosition;
  public GameObject m_campPosition;
  public BoxCollider m_collider;
  public RalveZo.CampSpot m_campSpot;
  // not to be confused - this will not be the drag panel that represents the board.
  SimpleDragPanel m_draggablePanel;
  /// <summary>
  /// Read live from the global game settings on every access.
  /// </summary>
  int[] s_campCost { get { return BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts; } }
  public bool m_activeCamp = false;
  public bool m_enabled = false;
  
  public int m_activeLevel = 0;
  
  /// <summary>
  /// Last camp activated through SetActiveCamp; CampClicked compares enemy camp numbers against it.
  /// </summary>
  public static Camp s_activeCamp = null;
  /// <summary>
  /// Shared by all camps and built only once, by the first Awake.
  /// </summary>
  static float[,] s_statusLocations;
  
  [HideInInspector]
  public RalveZo.CharacterData m_assignedCharacterData;
  
  int m_costLevel;
  IMAnimatedSprite m_characterSprite;
  IMAnimatedSprite m_campSprite;
  HeroAssetManager.HeroLoadData m_loadData;
  CHeroItem m_hero;
  
  public bool m_loadingHero = false;
  Vector2 m_pressStart = Vector2.zero;
  static int[] s_postStartY = {65,110,110,110};
  
  bool m_initialized;
  bool m_buttonPressed = false;
  bool m_dragPassthrough = false;
  bool m_placed = false;
  BridafenGameFlow.callback m_heroLoadedCB;
  bool m_loadedData = false;
  Vector2 CP = new Vector2(100,100);
  
  
  /// <summary>
  /// A camp set here still accepts presses while board input is disabled.
  /// </summary>
  public static Camp s_tutorialActivatedCamp = null;
  
  public SimpleDragPanel DragPanel
  {
    set {m_draggablePanel = value;}
  }
  /// <summary>
  /// Setting only requests the load, and m_loadingHero stays true until HeroLoaded; the getter
  /// returns the current hero until AssignHero replaces it.
  /// </summary>
  public CHeroItem Hero
  {
    set
    {
      m_loadingHero = true;
      HeroAssetManager.Singleton.RequestHero(m_loadData, HeroLoaded, value);
    }
    get
    {
      return m_hero;
    }
  }
  // Use this for initialization
  void Awake()
  {
    if ( s_statusLocations == null ) {
      s_statusLocations = new float[20,20];
      for ( int i = 0; i < 20; i++ ) {
        for ( int j = 0; j < 20; j++ ) {
          // Every row holds the same values, 140 minus 5 per column: column 0 is 140, column 3 is
          // 125 and column 19 is 45.
          s_statusLocations[i,j] = 140 - 5*j;
        }
      }
    }
  }
  
  void Start()
  {
    Init();
  }
  
  /// <summary>
  /// Activating makes this the static active camp and resets m_activeLevel for a player-owned spot.
  /// Deactivating clears only the instance flag and leaves s_activeCamp unchanged.
  /// </summary>
  public void SetActiveCamp(bool active)
  {
    m_activeCamp = active;
    if (m_activeCamp)
    {
      s_activeCamp = this;
      if (m_campSpot.m_playerOwned)
      {
        m_activeLevel = 0;
      }
    }
  }
  
  public static float CampPosToDepth(Vector3 pos)
  {
    Vector3 localPos = BridafenGameBoard.s_gameBoard.transform.InverseTransformPoint(pos);
    
    float depth = -BridafenGameBoard.BoardYtoZ(localPos.y);
    
    return depth;
  }
  
  /// <summary>
  /// Player-owned camps other than battle and social camps report no hero. Otherwise the flag value
  /// minus one is returned, so a stored 5 gives hero 4 and a stored 0 gives -1.
  /// </summary>
  public int GetHeroId()
  {
    if ( m_campSpot.m_playerOwned && m_campSpot.m_campType != RalveZo.CampSpot.CampType.kBattle && m_campSpot.m_campType != RalveZo.CampSpot.CampType.kSocialCamp ) {
      return -1;
    }
    if ( m_campSpot.m_placedHeroIdFlag != null ) {
      return m_campSpot.m_placedHeroIdFlag.GetInt() - 1;
    }
    return -1;
  }
  
  /// <summary>
  /// Stores id+1 and saves at once; passing -1 writes 0, which GetHeroId reads back as no hero.
  /// </summary>
  void SetHeroId(int id)
  {
    if ( m_campSpot.m_placedHeroIdFlag != null ) {
      m_campSpot.m_placedHeroIdFlag.SetInt(id+1);
      m_campSpot.m_placedHeroIdFlag.SaveData();
    }
  }
  
  public void DisplayHero(bool display)
  {
    if ( m_hero != null ) {
      m_characterPosition.SetActive(display);
    }
  }
 
  /// <summary>
  /// Any hero already here is removed first. The collider grows to 100 by 110, centered 55 up, and
  /// RemoveHero shrinks it back to 100 by 60.
  /// </summary>
  public void AssignHero(HeroAssetManager.HeroLoadData loadData)
  {
    if ( m_hero != null ) {
      RemoveHero(false);
    }
    m_collider.center = Vector3.up * 55;
    m_collider.size = new Vector3(100,110,1);
    
    m_assignedCharacterData = loadData.m_characterData;
    
    // Pooled sprite; RemoveHero and Unload hand it back to the deck manager.
    m_characterSprite = BridafenGameBoard.s_gameBoard.m_deckManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_animatedSpritePrefab.gameObject, true).GetComponent<IMAnimatedSprite>();
    
    m_characterSprite.PlayAnimWithFacing(loadData.m_characterData.m_idleAnim, new Fixed2(FixedPoint.Point1,FixedPoint.NegativeOne), FixedPoint.One);
    
    Vector3 positionRelativeToSort = transform.localPosition;
    
    if ( loadData != null ) {
      // The hero stands at the camp's local position raised by the character's y adjustment, with
      // z recomputed from that raised y.
      positionRelativeToSort.y += loadData.m_characterData.m_yAdjust;
    }
    positionRelativeToSort.z = BridafenGameBoard.BoardYtoZ(positionRelativeToSort.y);
    
    m_characterSprite.transform.localPosition = positionRelativeToSort;
    
    m_characterSprite.m_sortDepth = Camp.CampPosToDepth(m_characterSprite.transform.position);
    m_characterSprite.AutoSort = true;
    if ( m_campSpot.m_campType == RalveZo.CampSpot.CampType.kSocialCamp ) {
      NGUITools.UpdateWidgetCollider(m_campPosition);
    }
    else if (m_campSpot.m_campType == RalveZo.CampSpot.CampType.kBattle) {
      HeroData heroData = loadData.m_characterData.m_charDef as HeroData;
    }
    // The saved id and the player's hero for this camp number are rewritten only when the hero
    // actually changes.
    if ( m_hero != loadData.m_hero ) {
      m_hero = loadData.m_hero;
      SetHeroId(m_hero.m_id);
      BridafenGlobalVariables.s_globalVariables.Player.SetHero(m_hero,m_campSpot.m_campNum);
    }
  }
  
  /// <summary>
  /// Does nothing without assigned character data. With save true, the persisted id and player
  /// assignment are kept and only visuals and assets are released.
  /// </summary>
  public void RemoveHero(bool save = false)
  {
    if ( m_assignedCharacterData == null ) {
      return;
    }
    m_collider.center = Vector3.up * 25;
    m_collider.size = new Vector3(100,60,1);
    if (m_hero != null)
    {
      m_assignedCharacterData = null;
      m_characterSprite.AutoSort = false;
      m_characterSprite.StopAnim();
      BridafenGameBoard.s_gameBoard.m_deckManager.ReleaseObject(m_characterSprite.gameObject);
      m_characterSprite = null;
      HeroAssetManager.Singleton.UnloadHero(m_hero.m_defID);
      if ( !save ) {
        SetHeroId(-1);
        BridafenGlobalVariables.s_globalVariables.Player.RemoveHero(m_campSpot.m_campNum);
      }
      
      m_hero = null;
    }
  }
  
  /// <summary>
  /// Runs once; Start and Place both call it, so whichever comes first does the setup. It
  /// overwrites the public m_collider with the camp position's BoxCollider.
  /// </summary>
  public virtual void Init()
  {
    if ( m_initialized ) {
      return;
    }
    SimpleDragPanelContents spdc = m_campPosition.GetComponent<SimpleDragPanelContents>();
    spdc.draggablePanel = BridafenGameBoard.s_gameBoard.m_boardDragPanel;
    m_campSprite =  m_campPosition.GetComponent<IMAnimatedSprite>();
    
    if ( m_campSprite == null )
      m_campSprite = m_campPosition.AddComponent<IMAnimatedSprite>();
    m_campSprite.AlignBottom();
    m_collider = m_campPosition. GetComponent<BoxCollider>();
    m_loadData = new HeroAssetManager.HeroLoadData();
    
    m_initialized = true;
  }
  
  /// <summary>
  /// The caller's callback runs whether or not the hero loaded.
  /// </summary>
  void HeroLoaded(HeroAssetManager.HeroLoadData loadData)
    {
        m_loadingHero = false;
        if ( loadData.m_loadStatus == HeroAssetManager.LoadStatus.kLoaded ) {
            AssignHero(loadData);
        }
        else {
            DebugConsole.LogError("Hero Wasn't loaded");
        }
        if ( m_heroLoadedCB != null ) {
            m_heroLoadedCB();
        }
    }
  
  /// <summary>
  /// Ignored while board input is off, except on the tutorial camp; the press point lets Update
  /// tell a drag from a tap.
  /// </summary>
  public void CampPressed()  {
    if (!BridafenGameBoard.s_gameBoard.m_inputEnabled && this != s_tutorialActivatedCamp ) {  return;    }
    m_buttonPressed = true;
    m_pressStart = Input.mousePosition;
    if (m_draggablePanel != null) {
      m_draggablePanel.Press(true);
    }
  }
  
  public void CampReleased() {
    m_buttonPressed = false;
    m_dragPassthrough = false;
    if (m_draggablePanel != null) {
      m_draggablePanel.Press(false);
    }
  }
  /// <summary>
  /// Does nothing in play mode. For a spot the player doesn't own, level select opens only up to
  /// the active camp's number: with active camp 4, camps 3 and 4 respond and camp 5 does not.
  /// </summary>
  public void CampClicked() {
    if ( BridafenGameBoard.s_gameBoard.boardMode == BridafenGameBoard.GameBoardMode.kPlay ) {
      return;
    }
    if ( !m_campSpot.m_playerOwned ) {
      if ( m_campSpot.m_campNum <= Camp.s_activeCamp.m_campSpot.m_campNum ) {
        PostClicked();
      }
      
      return;
    }
    if (m_campSpot.m_campType == RalveZo.CampSpot.CampType.kRecruiter)
    {
      CWindowManager.Singleton.OpenWindow("RecruiterWindowNew");
      BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Camp_Recruiter");
      return;
    }
    else if (m_campSpot.m_campType == RalveZo.CampSpot.CampType.kEventTower) {
      EventWindow ew = (EventWindow)CWindowManager.Singleton.GetWindow("EventWindow");
      ew.WindowMode = EventWindow.WindowState.kMainWindow;
      CWindowManager.Singleton.OpenWindow("EventWindow");
      BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Camp_Event");
    }
    else {
      // Social and battle actions run only while the inventory window is inactive, and they first
      // record this camp as the last selected.
      if ( InventoryWindow.s_inventoryWindow.WindowMode == InventoryWindow.InventoryWindowMode.kInactive ) {
        BridafenState.Singleton.m_lastSelectedCamp = this;
        if (m_campSpot.m_campType  == RalveZo.CampSpot.CampType.kSocialCamp ) {
          CommonUI.s_commonUI.SocialCampClicked();
        }
        else if ( m_campSpot.m_campType == RalveZo.CampSpot.CampType.kBattle ) {
          if ( m_hero == null ) {
            CommonUI.s_commonUI.OpenInventoryForSelection();
          }
          else {
            CommonUI.s_commonUI.OpenHeroDetails(m_hero,this);
          }
        }
      }
    }
    
  }
  
  public void PostClicked() {
    if ( BridafenGameBoard.s_gameBoard.boardMode == BridafenGameBoard.GameBoardMode.kPlay ) {
      return;
    }
    LevelSelectWindow.s_levelSelectWindow.OpenLevelSelect(this);
    BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Camp_Enemy");
  }
  
  public void Disable()
  {
    m_enabled = false;
  }
  
  /// <summary>
  /// Each call rearms the callback and m_placed. Only battle and social camps go on to read
  /// ownership and load the saved hero. When the saved id matches none of the player's heroes, the
  /// camp is cleared and the callback runs without a load.
  /// </summary>
  public void Place(RalveZo.CampSpot cs, BridafenGameFlow.callback cb)
  {
    Init();
    m_heroLoadedCB = cb;
    Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(cs.m_position, -1f);
    transform.localPosition = pos;
    
    m_campSpot = cs;
    m_placed = true;
    if ( m_campSpot.m_campType != RalveZo.CampSpot.CampType.kBattle && m_campSpot.m_campType != RalveZo.CampSpot.CampType.kSocialCamp ) {
      return;
    }
    if ( m_campSpot.m_playerOwnsFlag != null ) {
      m_campSpot.m_playerOwned = m_campSpot.m_playerOwnsFlag.GetBool();
    }
    
    int heroId = GetHeroId();
    if ( heroId != -1 ) {
      CHeroItem hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByID(heroId);
      if ( hero != null ) {
        HeroAssetManager.Singleton.RequestHero(m_loadData, HeroLoaded, hero);
      }
      else {
        RemoveHero(false);
        if ( m_heroLoadedCB != null ) {
          m_heroLoadedCB();
        }
      }
    }
    else if ( m_heroLoadedCB != null ) {
      m_heroLoadedCB();
    }
  }
  
  /// <summary>
  /// Needs global data and a prior Place; clearing m_placed gives one run per Place. Setting
  /// m_loadedData enables drag handling in Update.
  /// </summary>
  public void PostLoadInit()
  {
    if ( !BridafenGlobalVariables.s_globalVariables.m_dataLoaded ) {
      return;
    }
    if ( !m_placed ) {
      return;
    }
    m_loadedData = true;
    m_campSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.GetHeroSpotAnimData(), FixedPoint.One);
    m_campSprite.m_sortDepth = Camp.CampPosToDepth(m_campSprite.transform.position);
    m_campSprite.Depth = 1;
    m_placed = false;
  }
  
  /// <summary>
  /// Returns the hero sprite to the pool but keeps the hero and its saved id.
  /// </summary>
  public void Unload()
  {
    m_campSprite.StopAnim();
    m_campSprite.AutoSort = false;
    if ( m_characterSprite != null ) {
      m_characterSprite.StopAnim();
      m_characterSprite.AutoSort = false;
      BridafenGameBoard.s_gameBoard.m_deckManager.ReleaseObject(m_characterSprite.gameObject);
    }
  }
  
  void Update()
  {
    if ( m_loadedData ) {
      // Drag applies only to an owned battle camp with a saved hero, while m_enabled is set and
      // the button is held.
      if ( m_buttonPressed && m_campSpot.m_playerOwned && m_campSpot.m_campType == RalveZo.CampSpot.CampType.kBattle && GetHeroId() != -1 && m_enabled ) {
        if ( !m_dragPassthrough) {
          Vector2 mousePosition = Input.mousePosition;
          // The threshold is 3*2.0 = 6 pixels from the press point. Once crossed, Drag is
          // forwarded every frame until CampReleased.
          if ( (mousePosition - m_pressStart).magnitude > 3*2.0f ) {
            m_dragPassthrough = true;
          }
        }
        if ( m_dragPassthrough  ) {
          if (m_draggablePanel != null) {
            m_draggablePanel.Drag();
          }
        }
      }
    }
  }
  
  public void EvolveClicked()
  {
  }
  /// <summary>
  /// Uses save=false, so the saved id and the player's hero for this camp are cleared.
  /// </summary>
  public void RemoveClicked()
  {
    RemoveHero();
    UIPopup.CloseActive();
  }
}
