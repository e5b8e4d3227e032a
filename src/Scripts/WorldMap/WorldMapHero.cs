/*
 * Shows the player's hero as an animated sprite on the world map and walks it along a curve from
 * its map spot toward the next spot. Place sets the start point from the spot's connected curve,
 * picks a hero (the selected hero if the player owns it, otherwise the first camped hero) and
 * requests its assets; HeroLoaded then calls AssignHero, which takes a pooled sprite and positions
 * it. Update moves nothing until PostLoadInit has marked the data loaded and StartWalking has set
 * the end point. Update then steps along the curve each frame until it passes the end, and fires
 * the done callback. Unload releases the sprite and hero assets and clears placement state.
 */
using System.Collections.Generic;
using UnityEngine;
using RalveZo;


public class WorldMapHero : MonoBehaviour
{
    /// <summary>
    /// Sprite scale on the map; it also scales the character's m_yAdjust, so the vertical lift
    /// shrinks with the sprite, e.g. an m_yAdjust of 40 lifts the sprite by 24.
    /// </summary>
    const float c_scaleFactor = 0.6f;
    const float c_mapSortFudge = 38f;  // keeps character above markers on world map

    public MapSpot              m_mapSpot = null;
    public CharacterData        m_assignedCharacterData = null;
    /// <summary>
    /// Curve distance per unit of TickManager.deltaTimeFP; Update multiplies the two to get each
    /// frame's travel.
    /// </summary>
    FixedPoint                  m_walkSpeed = (FixedPoint)100;

    IMAnimatedSprite            m_characterSprite = null;

    /// <summary>
    /// Init creates an empty load record; AssignHero replaces it with the record from the finished
    /// load, which PositionHero then reads for the y adjust and the hero.
    /// </summary>
    HeroAssetManager.HeroLoadData m_loadData            = null;
    CHeroItem                   m_hero                  = null;
    [HideInInspector]
    public  bool                m_loadingHero           = false;
    /// <summary>
    /// Set only by PostLoadInit and cleared by Unload; Update moves nothing until it is true.
    /// </summary>
    bool                        m_loadedData            = false;
    bool                        m_initialized           = false;
    /// <summary>
    /// True from Place until PostLoadInit or Unload clears it; SetupPathingInfo needs it to be
    /// true.
    /// </summary>
    public  bool                m_placed                = false;
    bool                        m_pathingSet            = false;

    BridafenGameFlow.callback       m_loadedCB              = null;

    bool                        m_walking               = false;
    BridafenGameFlow.callback       m_doneWalkingCB         = null;
    /// <summary>
    /// Current progress along the curve as a segment index plus parameter; Update compares it with
    /// m_endPathingInfo to detect arrival.
    /// </summary>
    PathingInfo                 m_pathingInfo           = null;
    PathingInfo                 m_endPathingInfo        = null;

    Fixed2                      m_currPos               = Fixed2.zero;
    Fixed2                      m_targetPoint           = Fixed2.zero;
    Fixed2                      m_endPoint              = Fixed2.zero;
    /// <summary>
    /// Facing passed to the sprite animations; each walking step recomputes it from the movement
    /// vector.
    /// </summary>
    protected   Fixed2          m_animDirection         = Fixed2.zero;

    public bool LoadedData
    {
        get { return m_loadedData; }
    }

    public bool Walking
    {
        get { return m_walking; }
    }
  
    void Start()
    {
        Init();
    }
    
    /// <summary>
    /// Runs its body only once. Place calls it as well, so placement works even if Start has not
    /// run yet.
    /// </summary>
    public virtual void Init()
    {
        if(m_initialized)
        {
            return;
        }
        
        m_pathingInfo = new PathingInfo();
        m_endPathingInfo = new PathingInfo();
        
        m_loadData = new HeroAssetManager.HeroLoadData();
        
        m_initialized = true;
    }

    /// <summary>
    /// Returns the player's selected hero id only when a hero with that id is in the player's hero
    /// list. Otherwise it logs an error and returns -1, which Place treats as a signal to use a
    /// camped hero instead.
    /// </summary>
    public int GetHeroId()
    {
        List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.m_heroes;

        for(int i = 0; i < heroes.Count; ++i)
        {
            if(heroes[i].m_id == BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hero)
            {
                return heroes[i].m_id;
            }
        }
        
        DebugConsole.LogError("NO SOCIAL HERO FOUND");
        
        return -1;
    }

    /// <summary>
    /// A null spot returns at once without calling cb. Otherwise cb is stored and fires either when
    /// the hero load completes or right away when no hero can be found; in that second case Unload
    /// also clears the m_mapSpot and m_placed values that were just set.
    /// </summary>
    public void Place(MapSpot spot, BridafenGameFlow.callback cb)
    {
        if(spot == null)
        {
            return;
        }
        
        Init();
        
        m_loadedCB = cb;

        m_mapSpot = spot;

        m_placed = true;
        
        // set the current position to the spline start
        m_pathingInfo.m_currentSegmentIndex = m_mapSpot.m_connectedCurveIndex;
        m_pathingInfo.m_segmentT =            m_mapSpot.m_connectedCurveParameter;

        // The start position is the curve point at the spot's segment index and parameter, not the
        // spot's own m_position.
        m_currPos = m_mapSpot.m_connectedCurve.GetPoint(m_pathingInfo);
        m_mapSpot.m_connectedCurve.GetNextPoint(m_pathingInfo, FixedPoint.Zero);
        transform.localPosition = m_currPos.ToVector2();
        
        SetupPathingInfo();

        // Prefer the selected hero; when the id is -1, fall back to the first camped slot that
        // yields a non-null Hero.
        int heroId = GetHeroId();
        
        if (heroId != -1)
        {
            CHeroItem hero = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByID(heroId);
                
            if (hero != null)
            {
                HeroAssetManager.Singleton.RequestHero(m_loadData, HeroLoaded, hero);
            }
            else
            {
                Unload();

                if(m_loadedCB != null)
                    m_loadedCB();
            }
        }
        else
        {
            CActiveHeroItem[] heroArr = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes;

            CHeroItem hero = null;
            // The loop condition ends the search as soon as hero becomes non-null, so later slots
            // are not examined.
            for(int i = 0; hero == null && i < heroArr.Length; ++i)
            {
                if(heroArr[i] != null)
                    hero = heroArr[i].Hero;
            }

            if(hero != null)
            {
                HeroAssetManager.Singleton.RequestHero(m_loadData, HeroLoaded, hero);
            }
            else
            {
                Unload();

                if(m_loadedCB != null)
                    m_loadedCB();
            }
        }
    }
    
    /// <summary>
    /// Load completion callback: it assigns the hero only on kLoaded, but invokes the placement
    /// callback on success and failure alike, so callers are not left waiting after a failed load.
    /// </summary>
    void HeroLoaded(HeroAssetManager.HeroLoadData loadData)
    {
        m_loadingHero = false;
        
        if(loadData.m_loadStatus == HeroAssetManager.LoadStatus.kLoaded)
        {
            AssignHero(loadData);
        }
        else
        {
            DebugConsole.LogError("Hero Wasn't loaded");
        }
        
        if(m_loadedCB != null)
            m_loadedCB();
    }

    /// <summary>
    /// Any hero or sprite already held is unloaded first. A sprite is then taken from the deck
    /// manager's pool, given the idle animation, scale and auto-sort, and positioned.
    /// </summary>
    public void AssignHero(HeroAssetManager.HeroLoadData loadData)
    {
        if(m_hero != null || m_characterSprite != null)
        {
            Unload();
        }
                
        m_loadData = loadData;
        m_assignedCharacterData = loadData.m_characterData;
        m_characterSprite = BridafenGameBoard.s_gameBoard.m_deckManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_animatedSpritePrefab.gameObject, true).GetComponent<IMAnimatedSprite>();

        // In active-path or play-next positioning the hero faces from its spot toward the next
        // spot; otherwise it uses a fixed facing of one tenth right and one down.
        if (BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kActivePath || BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kPlayNext)
        {
            m_animDirection = m_mapSpot.m_nextMapSpot.m_position - m_mapSpot.m_position;
            m_animDirection.Normalize();
        }
        else
        {
            m_animDirection = new Fixed2(FixedPoint.FromTenths(1), FixedPoint.NegativeOne);
        }

        // Animation speed is 1, or 1.5 while walking, which matches the speed StartWalking uses.
        FixedPoint animSpeed = FixedPoint.One;
        if (m_walking)
        {
            animSpeed += FixedPoint.Point5;
        }
        
        m_characterSprite.PlayAnimWithFacing(m_assignedCharacterData.m_idleAnim, m_animDirection, animSpeed);

        m_characterSprite.Scale = Fixed2.FromVector2(Vector2.one * c_scaleFactor);
        m_characterSprite.AutoSort = true;
        PositionHero();
    }
    
    /// <summary>
    /// Converts the current fixed position to world space, raises it by m_yAdjust times 0.6 and
    /// sets z to 0. Sort depth comes from the resulting position plus c_mapSortFudge.
    /// </summary>
    public void PositionHero()
    {
        Vector3 displayPos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_currPos.ToVector2(), -1f);
        
        if (m_loadData != null)
            displayPos.y += m_loadData.m_characterData.m_yAdjust * c_scaleFactor;
        
        displayPos.z = 0;
        
        m_characterSprite.transform.localPosition = displayPos;
        
        m_characterSprite.m_sortDepth = BuildingUI.BuildingPosToDepth(m_characterSprite.transform.position) + c_mapSortFudge;
        
        // Caches the loaded hero so that Unload can release its assets by definition id.
        if(m_hero != m_loadData.m_hero)
            m_hero = m_loadData.m_hero;
    }
    
    /// <summary>
    /// Unpauses the tick manager, stores cb to be called on arrival, and plays the idle animation
    /// at 1.5 speed while walking.
    /// </summary>
    public void StartWalking(BridafenGameFlow.callback cb)
    {
        TickManager.s_tickManager.Unpause();
        
        m_doneWalkingCB = cb;
        
        m_walking = true;
        if(m_characterSprite != null && m_assignedCharacterData != null)
        {
            m_characterSprite.PlayAnimWithFacing(m_assignedCharacterData.m_idleAnim, m_animDirection, FixedPoint.OnePoint5);
        }
        
        // The end point is set only while m_placed is still true. Because PostLoadInit and Unload
        // clear m_placed, call StartWalking after Place and before PostLoadInit, or before Place,
        // whose own SetupPathingInfo call then sees the walking flag.
        SetupPathingInfo();
    }

    /// <summary>
    /// Computes the end target from the next map spot's curve index and parameter, and marks
    /// pathing as ready for Update.
    /// </summary>
    public void SetupPathingInfo()
    {
        if(m_walking && m_placed)
        {
            MapSpot endSpot = m_mapSpot.m_nextMapSpot;

            // set the ending position to the curve end
            m_endPathingInfo.m_currentSegmentIndex = endSpot.m_connectedCurveIndex;
            m_endPathingInfo.m_segmentT =            endSpot.m_connectedCurveParameter;

            m_endPoint = endSpot.m_connectedCurve.GetPoint(m_endPathingInfo);

            m_pathingSet = true;
        }
    }
    
    /// <summary>
    /// Moves the hero only when it is walking, the data is loaded, pathing is set and a sprite
    /// exists.
    /// </summary>
    public void Update()
    {
        if(m_walking && m_loadedData && m_pathingSet && m_characterSprite != null)
        {
            // Arrival compares curve progress segment first, then parameter. For an end at segment
            // 2, t 0.4: segment 2 at t 0.45 ends the walk, while segment 1 at t 0.9 keeps walking.
            // Because the test is strictly greater, an exactly equal t takes one more step.
            if(m_pathingInfo.m_currentSegmentIndex > m_endPathingInfo.m_currentSegmentIndex ||
              (m_pathingInfo.m_currentSegmentIndex == m_endPathingInfo.m_currentSegmentIndex && m_pathingInfo.m_segmentT > m_endPathingInfo.m_segmentT))
            {
                m_walking = false;
                m_animDirection = new Fixed2(FixedPoint.Point1, FixedPoint.NegativeOne);
                m_characterSprite.PlayAnimWithFacing(m_assignedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
                // Snaps to the exact end point, discarding any overshoot from the last step,
                // before the done callback fires.
                m_currPos = m_endPoint;
                
                if(m_doneWalkingCB != null)
                    m_doneWalkingCB();
            }
            else
            {
                // do the repositioning
                FixedPoint distanceTraveled = (m_walkSpeed * TickManager.deltaTimeFP);
                // Travel is speed times tick delta, e.g. a speed of 100 and a delta of 0.02
                // advance 2 units along the curve.
                m_mapSpot.m_connectedCurve.GetNextPoint(m_pathingInfo, distanceTraveled);
                // The facing is computed before m_currPos is updated, so it points from the old
                // position to the new one.
                m_animDirection = m_pathingInfo.m_point - m_currPos;
                m_animDirection.Normalize();
                m_characterSprite.m_facingDir = m_animDirection;
                m_currPos = m_pathingInfo.m_point;
            }

            // update the position of the sprite
            Vector3 displayPos = WorldToDisplayPosition(m_currPos.ToVector3());
            // The display position here comes from WorldToDisplayPosition, which halves z;
            // PositionHero sets z to 0 instead.
            m_characterSprite.transform.localPosition = displayPos;
            m_characterSprite.m_sortDepth = BuildingUI.BuildingPosToDepth(m_characterSprite.transform.position) + c_mapSortFudge;
        }
    }

    /// <summary>
    /// Converts a fixed position to display space: applies the board transform, lifts y by the
    /// character's m_yAdjust times 0.6, and halves z.
    /// </summary>
    public Vector3 WorldToDisplayPosition(Vector3 pos)
    {
        Vector3 displayPos = BridafenGameBoard.s_gameBoard.FixedToWorld(pos, -1f);
        
        if (m_assignedCharacterData != null)
            displayPos.y += m_assignedCharacterData.m_yAdjust * c_scaleFactor;
        
        displayPos.z *= 0.5f;

        return displayPos;
    }

    /// <summary>
    /// Subtracts the scaled y adjust and applies no other conversion.
    /// </summary>
    public Vector3 DisplayToWorldPosition(Vector3 pos)
    {
        if (m_assignedCharacterData != null)
            pos.y -= m_assignedCharacterData.m_yAdjust * c_scaleFactor;

        return pos;
    }

    /// <summary>
    /// Marks the data loaded only when global data has loaded and the hero has been placed, then
    /// clears m_placed, so a second call does nothing until Place runs again.
    /// </summary>
    public void PostLoadInit()
    {
        if(BridafenGlobalVariables.s_globalVariables.m_dataLoaded && m_placed)
        {
            // if we had post load stuff, do it here
            m_loadedData = true;
            m_placed = false;
        }
    }

    /// <summary>
    /// Releases hero assets by definition id and returns the sprite to the pool after resetting its
    /// animation, sorting and scale. It then clears the spot and the loaded, pathing and placed
    /// flags so Place can start afresh.
    /// </summary>
    public void Unload()
    {
        if(m_assignedCharacterData != null)
        {
            m_assignedCharacterData = null;
        }

        if(m_hero != null)
        {
            HeroAssetManager.Singleton.UnloadHero(m_hero.m_defID);
            
            m_hero = null;
        }

        if(m_characterSprite != null)
        {
            m_characterSprite.StopAnim();
            m_characterSprite.AutoSort = false;
            m_characterSprite.Scale   = Fixed2.One;
            BridafenGameBoard.s_gameBoard.m_deckManager.ReleaseObject(m_characterSprite.gameObject);
            
            m_characterSprite = null;
        }

        m_mapSpot = null;

        m_loadedData = false;
        m_pathingSet = false;
        m_placed = false;
    }
}
