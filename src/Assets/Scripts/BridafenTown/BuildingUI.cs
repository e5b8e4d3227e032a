/*
 * Drives one town building on the board. It picks a project name from the building's type and
 * level and asks the asset manager to load it. When ProjectLoaded runs, it plays the building's
 * display animation, sets up the exclamation marker, and chooses between a mesh trigger collider
 * and an auto-sized box collider. Display and DisplayInactiveEventTower are a separate path that
 * plays animation data handed in by the caller instead of a loaded project. Clicks open the window
 * for the building's type, or a closed notice while it is locked. Update animates the marker as a
 * small gravity bounce whenever ShowBuildingAlert has turned it on.
 */
using UnityEngine;
using DataEditor;
using EngineData;
using System.Collections.Generic;

public class BuildingUI : MonoBehaviour
{
 public delegate void BuildingLoadedDelegate(BuildingLoadData loadData);
  /// <summary>
  /// Range of the upward launch speed of the alert marker, in units per second, picked anew for
  /// each bounce.
  /// </summary>
  const float c_minBounce = 40f;
  const float c_maxBounce = 100f;
  /// <summary>
  /// Range in seconds of the pause on the ground between bounces.
  /// </summary>
  const float c_minBounceDelay = .2f;
  const float c_maxBounceDelay = .6f;
  /// <summary>
  /// Downward acceleration while bouncing. A launch at c_maxBounce rises 100*100/(2*100) = 50 units
  /// and lands after 2 seconds; a launch at c_minBounce rises 8 units and lands after 0.8 seconds.
  /// </summary>
  const float c_bounceGravity = -100;
  /// <summary>
  /// kIdle counts down m_bounceTimer on the ground; kBouncing integrates height and speed until the
  /// marker falls back below zero.
  /// </summary>
  enum BounceState
  {
    kIdle,
    kBouncing,
  }
  public RalveZo.Building m_building;
  IMAnimatedSprite m_buildingSprite;
  BoxCollider m_collider;
  public SimpleDragPanel m_dragPanel;
  string m_projectName;
  ProjectObject m_project;
  public IMAnimatedSprite m_exclamationSprite;
  /// <summary>
  /// Handed to the asset manager as the load parameter and filled in by ProjectLoaded.
  /// ProjectLoaded also reads this field directly, so it must be the same object that comes back as
  /// the callback's param.
  /// </summary>
  BuildingLoadData m_loadData = new BuildingLoadData();
  SpriteAnimData m_animData;
  bool m_showingAlert = false;
  bool m_loadedData = false;
  /// <summary>
  /// Single slot for the caller's completion callback. Each RequestBuildingLoad replaces it, and
  /// ProjectLoaded invokes it on both the success and the missing-data path.
  /// </summary>
  BridafenGameFlow.callback m_buildingLoadedCB;
  public enum LoadStatus
  {
    kIdle,
    kLoading,
    kLoaded,
    kLoadError
  }
  
  // Use this for initialization
  void Awake()
  {
    // The sprite is created if absent, so later code can rely on m_buildingSprite being set.
    m_buildingSprite = gameObject.GetComponent<IMAnimatedSprite>();
    if ( m_buildingSprite == null ) {
      m_buildingSprite = gameObject.AddComponent<IMAnimatedSprite>();
    }
    m_collider = gameObject.GetComponent<BoxCollider>();
  }

  void Start()
  {
    // Only fits the collider to a sprite that already exists at start; loaded buildings resize
    // again in ProjectLoaded.
    if ( m_buildingSprite.Sprite != null ) {
      m_buildingSprite.Sprite.ResizeCollider();
    }
    
  }

  /// <summary>
  /// Takes the point into board-local space and negates the board's y-to-z mapping, so the sort
  /// depth follows how far up the board the point sits.
  /// </summary>
  public static float BuildingPosToDepth(Vector3 pos)
  {
    Vector3 localPos = BridafenGameBoard.s_gameBoard.transform.InverseTransformPoint(pos);
 
    float depth = -BridafenGameBoard.BoardYtoZ(localPos.y);
   
    return depth;
  }

  /// <summary>
  /// Completion handler for LoadProject; param is the BuildingLoadData passed in
  /// RequestBuildingLoad.
  /// </summary>
  void ProjectLoaded(ProjectObject po, object param)
  {
    BuildingLoadData loadData = (BuildingLoadData)param;
    m_project = po;

    RalveZo.BuildingData data = po.GetChild(typeof(RalveZo.BuildingData)) as RalveZo.BuildingData;
    if ( data != null ) {
      data.SetYAdjust();
      //update the building with this data and start playing the animation
      loadData.m_project = po;
      loadData.m_buildingData = data;
      // Reads through m_loadData rather than the local loadData; these are the same data only when
      // param is m_loadData.
      m_buildingSprite.PlayAnim(m_loadData.m_buildingData.m_displayAnim,FixedPoint.One);
      // The marker's local position is the offset from the building's spot to the exclamation
      // spot. For example, a building at (100, 50) with the marker at (110, 120) gives (10, 70).
      m_exclamationSprite.transform.localPosition = m_building.m_exclamationPosition.m_position.ToVector2() - m_building.m_position;
      m_exclamationSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_exclamationAnim, FixedPoint.One);
      // Hidden here; ShowBuildingAlert right after switches it on only when an alert is due.
      m_exclamationSprite.gameObject.SetActive(false);

      
      ShowBuildingAlert();
    }
    else {
      // A project without BuildingData still notifies the caller, so whatever waits on this
      // building can go on; the depth and collider setup below is skipped.
      DebugConsole.LogError("Building not loaded + " + po.m_loadedAsset.m_assetPathStr);
      if ( m_buildingLoadedCB != null ) {
        m_buildingLoadedCB();
      }
      return;
    }
    
    m_buildingSprite.Depth = 1;
    m_exclamationSprite.Depth = 2;

    MeshCollider collider = gameObject.GetComponent<MeshCollider>();
    BoxCollider bc = gameObject.GetComponent<BoxCollider>();

    // A display animation with exactly one collision shape gets a mesh trigger built from it, and
    // the box collider is switched off. Zero shapes, several shapes or a null list fall back to a
    // box collider sized from the sprite. This object must carry a BoxCollider for either branch.
    if ( m_loadData.m_buildingData.m_displayAnim.m_animCollisions != null && 
         m_loadData.m_buildingData.m_displayAnim.m_animCollisions.Count == 1) {
      if ( collider == null ) {
        collider = gameObject.AddComponent<MeshCollider>();
      }
      
      Mesh mesh = new Mesh();
      AnimCollision ac = m_loadData.m_buildingData.m_displayAnim.m_animCollisions[0];
      mesh.vertices = ac.m_collisVerts;
      mesh.triangles = ac.m_collisTriangles;

      collider.isTrigger = true;
      collider.sharedMesh = mesh;

      collider.enabled = true;
      bc.enabled = false;
    }
    else {
      if ( collider != null ) {
        collider.enabled = false;
      }
      
      m_buildingSprite.Sprite.autoResizeBoxCollider = true;
      m_buildingSprite.Sprite.ResizeCollider();
      bc.enabled = true;
    }
    
          if ( m_buildingLoadedCB != null ) {
        m_buildingLoadedCB();
      }

  }

  /// <summary>
  /// Positions the building and plays the supplied animation only at level 1; at any other level no
  /// animation is started here.
  /// </summary>
  public void DisplayInactiveEventTower(SpriteAnimData sad)
  {
    m_buildingSprite.Depth = 1;

    bool displayAnimFound = false;
    
    Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_building.m_position, -1f); 
    transform.localPosition = pos;
    
    if ( m_building.GetLevel() == 1 ) {
      m_animData = sad;
      m_buildingSprite.PlayAnim(sad, FixedPoint.One);
      displayAnimFound = true;
      m_buildingSprite.Depth = 1;
    }
  }
  
  /// <summary>
  /// Shows a building from animation data that is already loaded, instead of a project load. At
  /// level 0 it searches sad for the entry whose m_nodeName equals the building's destroyedAnim.
  /// </summary>
  public void Display(List<SpriteAnimData> sad)
  {
    m_buildingSprite.Depth = 1;
    
    bool displayAnimFound = false;
    if ( m_building.GetLevel() == 0 && sad != null ) {
      for ( int i = 0; i < sad.Count; i++ ) {
        if ( sad[i].m_nodeName.Equals(m_building.destroyedAnim) ) {
          m_animData = sad[i];
          m_buildingSprite.PlayAnim(sad[i], FixedPoint.One);
          displayAnimFound = true;
          break;
        }
      }
      m_buildingSprite.Depth = 1;
    }
    
    
    // Reached when no destroyed animation was played, that is at any level above 0, with a null
    // list, or with no name match; a UIWidget is then added or re-enabled at depth 10.
    if ( !displayAnimFound ) {
      UIWidget widget = gameObject.GetComponent<UIWidget>();
      if ( widget == null ) {
        widget = gameObject.AddComponent<UIWidget>();
      }
      widget.enabled = true;
      widget.depth = 10;
    }


    m_exclamationSprite.transform.localPosition = m_building.m_exclamationPosition.m_position.ToVector2() - m_building.m_position;
    m_exclamationSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_exclamationAnim, FixedPoint.One);
    m_exclamationSprite.gameObject.SetActive(false);
    m_exclamationSprite.Depth = 2;

    ShowBuildingAlert();

    Vector3 bpos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_building.m_position, -1f); 
    transform.localPosition = bpos;
    
    MeshCollider collider = gameObject.GetComponent<MeshCollider>();
    BoxCollider bc = gameObject.GetComponent<BoxCollider>();
    
    // A collision polygon on the building becomes a mesh trigger and the box collider is disabled.
    // Without one, the box collider is sized from the sprite.
    if ( m_building.m_collisPoly != null ) {
      if ( collider == null ) {
        collider = gameObject.AddComponent<MeshCollider>();
      }

      
      Mesh mesh = new Mesh();
      CollisPoly collis = m_building.m_collisPoly;
      // Shifts the polygon by the position just given to this transform so it is relative to the
      // building. The vertices are changed in place in m_building.m_collisPoly.
      for ( int i = 0; i < collis.m_collisVerts.Length; i++ ) {
        collis.m_collisVerts[i] -= bpos;
      }

      mesh.vertices = collis.m_collisVerts;
      mesh.triangles = collis.m_collisTriangles;
      
      collider.isTrigger = true;
      collider.sharedMesh = mesh;

      collider.enabled = true;
      bc.enabled = false;
    }
    else {
      if ( collider != null ) {
        collider.enabled = false;
      }
      
      m_buildingSprite.Sprite.autoResizeBoxCollider = true;
      m_buildingSprite.Sprite.ResizeCollider();
      bc.enabled = true;
    }
    
    // Depth is taken after the move above, and the marker sorts one step above its building.
    m_buildingSprite.m_sortDepth = BuildingPosToDepth(m_buildingSprite.transform.position);
    m_exclamationSprite.m_sortDepth = m_buildingSprite.m_sortDepth+1;
  }

  /// <summary>
  /// Returns without loading or storing cb until global data is loaded. The project name is the
  /// type name plus the level as two digits: a level 3 castle loads "Castle03" and a level 12 store
  /// "Store12", while the recruiter always loads "Recruiter00". A type not listed starts no load,
  /// so cb is neither stored nor called.
  /// </summary>
  public void PostLoadInit(BridafenGameFlow.callback cb)
  {
    if ( !BridafenGlobalVariables.s_globalVariables.m_dataLoaded ) {
      return;
    }
    m_loadedData = true;
  
    string path;
    int level = m_building.GetLevel();
    switch(m_building.m_buildingType) {
      case RalveZo.Building.BuildingType.kBarracks:
        path = "Barracks" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kCastle:
        path = "Castle" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kEventTower:
        path = "EventTower" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kRecruiter:
        path = "Recruiter00";
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kSilo:
        path = "Silo" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kSocialCamp:
        path = "SocialCamp" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kStore:
        path = "Store" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kAchievements:
        path = "Achievements" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kCollection:
        path = "Collection" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
      case RalveZo.Building.BuildingType.kNews:
        path = "News" + level.ToString("00");
        RequestBuildingLoad(path,cb);
        break;
    }
    // These depths use the transform's position from before the move below.
    m_buildingSprite.m_sortDepth = BuildingPosToDepth(m_buildingSprite.transform.position);
    m_exclamationSprite.m_sortDepth = m_buildingSprite.m_sortDepth+1;

    Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_building.m_position, -1f); 
    transform.localPosition = pos;

    
    
  }

  /// <summary>
  /// Stores the name and callback, then starts the load with ProjectLoaded as the completion
  /// handler and m_loadData as its parameter.
  /// </summary>
  void RequestBuildingLoad(string path, BridafenGameFlow.callback cb)
  {
    m_projectName = path;
    m_buildingLoadedCB = cb;

    DataEditor.Ptr<ProjectObject> ptr = new Ptr<ProjectObject>();
    
    CAssetManager.Singleton.LoadProject(path, ProjectLoaded, ref ptr, transform, m_loadData);
  }

  /// <summary>
  /// Stops both sprites and turns off their auto-sorting; m_project and the colliders are left as
  /// they are.
  /// </summary>
  public void Unload()
  {
    m_animData = null;
    m_buildingSprite.Unload();
    m_buildingSprite.StopAnim();
    m_buildingSprite.AutoSort = false;
    m_exclamationSprite.AutoSort = false;
    m_exclamationSprite.StopAnim();
  }
  /// <summary>
  /// NGUI click message. Buildings above level 0, and the recruiter at any level, open their type's
  /// window and play the click sound. Other level-0 buildings show BuildingClosedWindow with a
  /// localized lock message.
  /// </summary>
  void OnClick()
  {                
 
    int buildingLevel = m_building.GetLevel();
    
    if ( buildingLevel > 0 || m_building.m_buildingType == RalveZo.Building.BuildingType.kRecruiter ) {
      switch(m_building.m_buildingType) {
        case RalveZo.Building.BuildingType.kBarracks:
          BridafenState.Singleton.m_currentUIHeroState = BridafenState.UIHeroState.Info;
          CWindowManager.s_windowManager.OpenWindow("InventoryWindow");
          break;
        case RalveZo.Building.BuildingType.kCastle:
          CWindowManager.Singleton.OpenWindow("CastleWindow");
          break;
        case RalveZo.Building.BuildingType.kEventTower:
          // With no event running, the tower acts as closed: the notice opens with the no-event
          // text and the event window's event is unloaded.
          if ( !BridafenState.Singleton.eventActive ) {
            string text = IdolLanguage.Get("town.lock.noevent");
                CWindowManager.s_windowManager.OpenWindow("BuildingClosedWindow");
                // The window is opened first and then fetched to set its text.
                BuildClosedWindow bcw1 = (BuildClosedWindow)CWindowManager.Singleton.GetWindow("BuildingClosedWindow");
                bcw1.Text = text;
                EventWindow.s_eventWindow.UnloadEvent();
          }
          else {
            CWindowManager.s_windowManager.OpenWindow("EventWindow");
          }
          break;
        case RalveZo.Building.BuildingType.kRecruiter:
            CWindowManager.s_windowManager.OpenWindow("RecruiterWindowNew");
          break;
        case RalveZo.Building.BuildingType.kSilo:
          CWindowManager.s_windowManager.OpenWindow("VaultPopup");
          break;
        case RalveZo.Building.BuildingType.kSocialCamp:
          // The social window's state is set before it opens, so it opens in selection mode.
          SocialInventoryWindow sw = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
          sw.m_socialState = SocialInventoryWindow.SocialWindowState.kSelect;
          CWindowManager.s_windowManager.OpenWindow("SocialWindow");
          break;
        case RalveZo.Building.BuildingType.kStore:
          CWindowManager.s_windowManager.OpenWindow("StoreWindow");
          break;
        case RalveZo.Building.BuildingType.kAchievements:
          CWindowManager.s_windowManager.OpenWindow("AchievementsWindow");
          break;
        case RalveZo.Building.BuildingType.kCollection:
          CWindowManager.s_windowManager.OpenWindow("CollectionWindow");
          break;
        case RalveZo.Building.BuildingType.kNews:
          CWindowManager.s_windowManager.OpenWindow("InfoMsgWindow");
          break;
      }
      // The click sound plays only on the unlocked path.
      if ( m_building.m_onClickSFX != null ) {
        m_building.m_onClickSFX.Play();
      }
    }
    else {
      string text = string.Empty;
      switch(m_building.m_buildingType) {
        case RalveZo.Building.BuildingType.kBarracks:
                text = IdolLanguage.Get("town.lock.inv");
          break;
        case RalveZo.Building.BuildingType.kCastle:
                text = IdolLanguage.Get("town.lock.castle");
          break;
        case RalveZo.Building.BuildingType.kEventTower:
                text = IdolLanguage.Get("town.lock.event");
          break;
        // The recruiter never reaches this branch, because the outer condition lets it through at
        // any level.
        case RalveZo.Building.BuildingType.kRecruiter:
                text = "Shouldn't Get Here";
          break;
        case RalveZo.Building.BuildingType.kSilo:
                text = IdolLanguage.Get("town.lock.vault");
          break;
        case RalveZo.Building.BuildingType.kSocialCamp:
                text = "Shouldn't get here.";
          break;
        case RalveZo.Building.BuildingType.kStore:
                text = "Shouldn't get here.";
          break;
        case RalveZo.Building.BuildingType.kAchievements:
                text = IdolLanguage.Get("town.lock.achieve");
          break;
        case RalveZo.Building.BuildingType.kCollection:
                text = IdolLanguage.Get("town.lock.coll");
          break;
        case RalveZo.Building.BuildingType.kNews:
                text = IdolLanguage.Get("town.lock.news");
          break;
      }
      CWindowManager.s_windowManager.OpenWindow("BuildingClosedWindow");
      BuildClosedWindow bcw = (BuildClosedWindow)CWindowManager.Singleton.GetWindow("BuildingClosedWindow");
      bcw.Text = text;
    }

  }

  /// <summary>
  /// Drag and press go to m_dragPanel only while this component is enabled, so a drag that starts
  /// on a building still moves that panel.
  /// </summary>
  void OnDrag()
  {
    if ( enabled )  {
      m_dragPanel.Drag();
    }
  }

  void OnPress(bool isPressed)
  {
    if ( enabled ) {
      m_dragPanel.Press(isPressed);
    }
  }

  /// <summary>
  /// An alert needs both a request and a level above 0. The recruiter ignores both and uses the
  /// global recruiter flag.
  /// </summary>
  public void ShowBuildingAlert()
  {
    bool show = m_building.AlertRequested() && m_building.GetLevel() > 0;
    if ( m_building.m_buildingType == RalveZo.Building.BuildingType.kRecruiter ) {
      show = BridafenGlobalVariables.s_globalVariables.m_showRecruiterAlert;
    }
    m_showingAlert = show;
    m_exclamationSprite.gameObject.SetActive(show);
    // set some random delay in display
    if ( show ) {
      // The first bounce waits 0 to 4 seconds, so markers shown at the same moment start at
      // different times.
      m_bounceTimer = Random.Range(0,4f);
      m_bounceHeight = 0f;
      m_state = BounceState.kIdle;
    }
  }

  BounceState m_state;
  float m_bounceTimer;
  float m_bounceHeight;
  float m_bounceSpeed;
  void Update()
  {
    if ( m_showingAlert ) {
      if ( m_state == BounceState.kIdle ) {
        m_bounceTimer -= Time.deltaTime;
        if ( m_bounceTimer < 0 ) {
          m_state = BounceState.kBouncing;
          m_bounceSpeed = Random.Range(c_minBounce,c_maxBounce);
          m_bounceHeight = 0;
        }
      }
      else {
        // Half the gravity step is applied before the move and half after, so each frame's height
        // change uses the average speed. At 60 fps with speed 100, the speed first drops to about
        // 99.17 and the height grows by about 1.65.
        m_bounceSpeed += c_bounceGravity * Time.deltaTime/2;
        m_bounceHeight +=  m_bounceSpeed * Time.deltaTime;
        m_bounceSpeed += c_bounceGravity * Time.deltaTime/2;
        // Landing clamps the height to 0 and schedules the next bounce after 0.2 to 0.6 seconds.
        if ( m_bounceHeight < 0 ) {
          m_bounceHeight = 0;
          m_bounceTimer = Random.Range(c_minBounceDelay,c_maxBounceDelay);
          m_bounceHeight = 0;
          m_state = BounceState.kIdle;
        }
      }
      // Same resting offset as in ProjectLoaded and Display, raised by the current bounce height.
      Vector2 pos = m_building.m_exclamationPosition.m_position.ToVector2() - m_building.m_position;
      pos.y += m_bounceHeight;
          m_exclamationSprite.transform.localPosition = pos;

    }
  }

  /// <summary>
  /// Carries load state from RequestBuildingLoad through the asset manager to ProjectLoaded, which
  /// fills in the project and building data.
  /// </summary>
  public class BuildingLoadData
  {
    public BuildingUI.BuildingLoadedDelegate m_loadedDelegate;
    public LoadStatus m_loadStatus = LoadStatus.kIdle;
    public RalveZo.BuildingData m_buildingData;
    public ProjectObject m_project;
    internal int m_defId;
    public void Clear()
    {
    }
  };
}
