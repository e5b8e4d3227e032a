/*
 * Loads, builds and tears down one map board, shared by the world map and battles. LoadAssets or
 * LoadEventAssets request the map project, and AssetLoadedCallback then reads its map data, sets
 * drag and zoom limits, creates the object pools and places the world-map flags and friend images.
 * Once quest flags are ready, QuestFlagsLoaded places buildings and camps, rebuilds the camp deck,
 * attaches wave indicators and requests the extra projects it needs. UnloadAssets returns those
 * pooled objects and unloads the same projects. The message helpers at the end report deck IDs
 * once loading is done.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using DataEditor;

public partial class BridafenGameBoard : CWindow
{
    /// <summary>
    /// Scales the character radial menu to a physical size in inches given in args[0]. For example,
    /// 0.5 inch on a 320 dpi screen with a 100 pixel background gives 0.5 * 320 / 100 = 1.6. The
    /// scale never drops below 1.
    /// </summary>
    public void SetRadialSize(string[] args)
    {
        // A missing args[0] throws, and so does text that is not a number; nothing has changed at
        // that point.
        float inchSize = Convert.ToSingle(args[0]);

        float radialItemSize = 1f;
        // The height of the first radial item's background is used as the unscaled size of every
        // item, so m_radialItems must hold at least one CharacterRadialItem.
        float radialGraphicsSize = (m_charSelectMenu.m_radialItems[0] as CharacterRadialItem).m_charBackground.height;

        // When the screen reports no usable dpi (0 or 1), the inch size cannot be converted to
        // pixels, so the scale stays at 1.
        if (UnityEngine.Screen.dpi > 1f)
        {
            radialItemSize = Mathf.Max(inchSize * UnityEngine.Screen.dpi / radialGraphicsSize, 1f);
        }

        DebugConsole.Log("New Size = " + radialItemSize.ToString());
        m_charSelectMenu.Scale = radialItemSize;
    }
    /// <summary>
    /// Returns every pooled object made by AssetLoadedCallback and QuestFlagsLoaded to its pool and
    /// unloads the projects they requested. The map project is unloaded last, followed by a sweep
    /// of unused assets.
    /// </summary>
    public void UnloadAssets()
    {
        ReleaseAll();
        if (m_campSpots != null)
        {
            for (int i = 0; i < m_campSpots.Count; i++)
            {
                RalveZo.CampSpot cs = m_campSpots[i];
                if (cs.m_camp != null)
                {
                    // The hero is removed and the drag panel detached before Unload and the pool
                    // release, so a reused camp keeps no hero or panel from this board.
                    cs.m_camp.RemoveHero(true);
                    cs.m_camp.DragPanel = null;
                    cs.m_camp.Unload();
                    m_campManager.ReleaseObject(cs.m_camp.gameObject);
                }
                cs.m_camp = null;
            }
        }
        // Junk is always loaded at the end of QuestFlagsLoaded, so it is unloaded here without a
        // null check.
        CAssetManager.Singleton.UnloadProject("Junk", null);

        if (m_damagedProject != null)
        {
            CAssetManager.Singleton.UnloadProject("DamagedBuildings", m_damagedProject);
            m_damagedProject = null;
        }

        if (m_buildings != null)
        {
            for (int i = 0; i < m_buildings.Count; i++)
            {
                RalveZo.Building building = m_buildings[i];
                building.m_buildingUI.Unload();
                m_buildingManager.ReleaseObject(building.m_buildingUI.gameObject);
                building.m_buildingUI = null;
            }
        }


        if (m_activeAOEs != null)
        {
            for (int i = 0; i < m_activeAOEs.Count; i++)
            {
                AoEMinionUI u = m_activeAOEs[i];
                // AOE visuals are pooled by their GameObjectPoolObject component, not by their
                // GameObject, unlike the other pools here.
                m_aoeRangeManager.ReleaseObject(u.gameObject.GetComponent<GameObjectPoolObject>());
            }
            m_activeAOEs.Clear();
        }

        // The event spot project is unloaded under the name stored in BridafenState, so that name
        // must still match the one EventSpotLoadedCallback's project was loaded with.
        if (m_eventSpotProject != null && BridafenState.Singleton.m_currentEventInfoWorldMapImageProjName != null)
        {
            CAssetManager.Singleton.UnloadProject(BridafenState.Singleton.m_currentEventInfoWorldMapImageProjName, m_eventSpotProject);
            m_eventSpotProject = null;
            m_eventSpot.Unload();
        }

        if (m_tutorialEntries != null)
        {
            // Entries are removed from the tutorial manager only when it still exists, but the
            // local list is cleared in either case so the entries are not removed twice.
            if (TutorialManager.Singleton() != null)
            {
                for (int i = 0; i < m_tutorialEntries.Count; ++i)
                {
                    TutorialManager.Singleton().RemoveEntry(m_tutorialEntries[i]);
                }
            }

            m_tutorialEntries.Clear();
        }

        if (m_mapData != null && m_mapData.m_activeWaves != null)
        {
            for (int i = 0; i < m_mapData.m_activeWaves.m_meleeSpots.Count; i++)
            {
                m_mapData.m_activeWaves.m_meleeSpots[i].Unload();
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_rangedSpots.Count; i++)
            {
                m_mapData.m_activeWaves.m_rangedSpots[i].Unload();
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_shortCuts.Count; i++)
            {
                m_mapData.m_activeWaves.m_shortCuts[i].Unload();
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_collectors.Count; i++)
            {
                m_mapData.m_activeWaves.m_collectors[i].Unload();
            }

            // In a live event the endless dungeon's own asset projects are unloaded along with the
            // active waves.
            if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
            {
                BridafenGlobalVariables.s_globalVariables.m_endlessDungeon.UnloadAssetProjects();
            }
        }

        if (m_mapSpots != null)
        {
            for (int i = 0; i < m_mapSpots.Count; i++)
            {
                RalveZo.MapSpot map = m_mapSpots[i];
                map.m_map.DragPanel = null;
                map.m_map.Unload();
                m_mapFlagManager.ReleaseObject(map.m_map.gameObject);
                // Each map flag has a separate label from its own pool, and both must be released
                // because AssetLoadedCallback takes them in pairs.
                m_mapFlagLabelManager.ReleaseObject(map.m_mapFlagLabel.gameObject);
                map.m_map = null;
            }
        }
        if (m_mapFriendManager != null)
        {
            // Releases every friend image taken for the map flags in AssetLoadedCallback in one
            // call.
            m_mapFriendManager.ReleaseAllObjects(m_mapFriend.gameObject);
        }
        m_wmHero.Unload();
        DestroyBGs();

        m_campSpots = null;
        m_mapSpots = null;
        if (m_activeEventProject != null)
        {
            CAssetManager.Singleton.UnloadProject("ActiveEventBuilding", m_activeEventProject);
            m_activeEventProject = null;
        }
        // The map project is unloaded under the current m_currentMap, so that value must still
        // name the map the board was loaded with.
        string projName = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap;
        CAssetManager.Singleton.UnloadProject(projName, m_project);
        // Run after every release above so that assets now without references can be freed.
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Same as LoadAssets, except that mapName is first stored as the player's current map, which
    /// the project name is then read from.
    /// </summary>
    public void LoadEventAssets(string mapName)
    {
        BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = mapName;
        Ptr<ProjectObject> proj = new Ptr<ProjectObject>();

        // A non-empty debug map filename overrides the requested map. It is cleared right after
        // being read, so it applies to one load only.
        if (!string.IsNullOrEmpty(BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename))
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename;
        }

        string projName = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap;
        BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename = null;

        // m_project stays null until AssetLoadedCallback stores the loaded project.
        m_project = null;
        CAssetManager.Singleton.LoadProject(projName, AssetLoadedCallback, ref proj, transform, null);
    }
    /// <summary>
    /// Requests the player's current map project; AssetLoadedCallback continues the setup once it
    /// has loaded. Web images are unloaded first.
    /// </summary>
    private void LoadAssets()
    {
        WebImageManager.Singleton.Unload();

        Ptr<ProjectObject> proj = new Ptr<ProjectObject>();

        if (!string.IsNullOrEmpty(BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename))
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename;
        }

        string projName = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap;
        BridafenGlobalVariables.s_globalVariables.m_debugLoadMapFilename = null;

        m_project = null;
        CAssetManager.Singleton.LoadProject(projName, AssetLoadedCallback, ref proj, transform, null);
    }
    /// <summary>
    /// Returns one creep for each stat ID among the active creeps, keeping the first one met and
    /// the original order. Returns null, not an empty list, when there are no active creeps.
    /// </summary>
    public List<BridafenCreep> GetUniqueActiveCreeps()
    {
        if (m_activeCreeps == null || m_activeCreeps.Count == 0)
        {
            return null;
        }
        List<BridafenCreep> creeps = new List<BridafenCreep>();

        for (int i = 0; i < m_activeCreeps.Count; i++)
        {
            BridafenCreep c = m_activeCreeps[i];

            bool dupFound = false;
            // A linear scan of the results found so far, so the cost grows with the square of the
            // creep count.
            for (int j = 0; j < creeps.Count; j++)
            {
                if (c.m_statData.ID.Equals(creeps[j].m_statData.ID))
                {
                    dupFound = true;
                    break;
                }
            }
            if (!dupFound)
            {
                creeps.Add(c);
            }
        }
        return creeps;
    }
    public List<RalveZo.MapHelp> GetActiveHelp()
    {
        // Reads from m_project, so this can only be called after AssetLoadedCallback has run.
        List<RalveZo.MapHelp> help = m_project.GetDescendentsOfType<RalveZo.MapHelp>();
        return help;
    }
    /// <summary>
    /// Called by the asset manager with the loaded map project. It sets up the board from the
    /// project's MapData, places the world-map flags and sets the board position. It then hands off
    /// to QuestFlagsLoaded, either at once or after the quest flags finish loading.
    /// </summary>
    public void AssetLoadedCallback(ProjectObject project, object param)
    {
        m_project = project;
        m_mapData = project.GetChild(typeof(RalveZo.MapData)) as RalveZo.MapData;

        SetupBackground(m_mapData);
        // The background stays hidden until QuestFlagsLoaded shows it again.
        m_backgroundImagePanel.gameObject.SetActive(false);

        m_waves = null;

        m_boardDragPanel.m_mapSize.x = m_mapData.m_mapSizeX;
        m_boardDragPanel.m_mapSize.y = m_mapData.m_mapSizeY;
        m_boardDragPanel.SetDragLimits();
        m_boardDragPanel.enabled = m_mapData.m_scrollable;
        // The collider is switched together with the drag panel, so touches on a fixed-size map do
        // not start a drag.
        BoxCollider collider = m_backgroundImagePanel.gameObject.GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.enabled = m_mapData.m_scrollable;
        }

        // The sprite sorter gets the opposite of the map's scrollable flag.
        IMSpriteSorter.Singleton().SetScrolling(!m_mapData.m_scrollable);

        m_pinchZoom.m_mapSize.x = m_mapData.m_mapSizeX;
        m_pinchZoom.m_mapSize.y = m_mapData.m_mapSizeY;

        // Each pool is created only when its field is null, so pools and their preloaded objects
        // are kept across map loads and reused, and only the counts of the first load apply.
        if (m_creepManager == null)
        {
            m_creepManager = new GameObjectPoolManager();
            m_creepManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_creepPrefab.gameObject, 100, m_creepsContainer);
        }

        if (m_minionManager == null)
        {
            m_minionManager = new GameObjectPoolManager();
            m_minionManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_minionPrefab.gameObject, 40, m_creepsContainer);
        }

        if (m_meleeManager == null)
        {
            m_meleeManager = new GameObjectPoolManager();
            m_meleeManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_meleePrefab.gameObject, 40, m_heroesContainer);
        }

        if (m_rangedManager == null)
        {
            m_rangedManager = new GameObjectPoolManager();
            m_rangedManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_rangedPrefab.gameObject, 40, m_heroesContainer);
        }

        if (m_deckManager == null)
        {
            m_deckManager = new GameObjectPoolManager();
            m_deckManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_animatedSpritePrefab.gameObject, 20, m_deckContainer);
        }

        if (m_healthManager == null)
        {
            m_healthManager = new GameObjectPoolManager();
            m_healthManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_healthPrefab.gameObject, 40, m_overlayContainer);
        }

        if (m_minionTimerManager == null)
        {
            m_minionTimerManager = new GameObjectPoolManager();
            // One minion timer is preloaded for each of the c_maxCamps camps that QuestFlagsLoaded
            // allows per building.
            m_minionTimerManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_minionTimerPrefab.gameObject, c_maxCamps, m_overlayContainer);
        }

        if (m_projectileManager == null)
        {
            m_projectileManager = new GameObjectPoolManager();
            m_projectileManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, 400, m_creepsContainer);
        }

        if (m_coinManager == null)
        {
            m_coinManager = new GameObjectPoolManager();
            m_coinManager.PreloadObject(BridafenGlobalVariables.s_globalVariables.m_coinPrefab.gameObject, 400, m_heroesContainer);
        }

        if (m_campManager == null)
        {
            m_campManager = new GameObjectPoolManager();
            m_campManager.PreloadObject(m_campPrefab.gameObject, 17, m_campsContainer);
        }

        if (m_buildingManager == null)
        {
            m_buildingManager = new GameObjectPoolManager();
            m_buildingManager.PreloadObject(m_buildingPrefab.gameObject, 11, m_campsContainer);
        }

        if (m_aoeRangeManager == null)
        {
            m_aoeRangeManager = new GameObjectPoolManager();
            m_aoeRangeManager.PreloadObject(m_AOEPrefab, 20, m_aoeContainer);
        }

        if (m_mapFlagManager == null)
        {
            m_mapFlagManager = new GameObjectPoolManager();
            m_mapFlagManager.PreloadObject(m_mapPrefab.gameObject, 61, m_deckContainer);
        }

        if (m_mapFriendManager == null)
        {
            m_mapFriendManager = new GameObjectPoolManager();
            m_mapFriendManager.PreloadObject(m_mapFriend.gameObject, 50, m_overlayContainer);
        }

        if (m_mapFlagLabelManager == null)
        {
            m_mapFlagLabelManager = new GameObjectPoolManager();
            m_mapFlagLabelManager.PreloadObject(m_mapLabelPrefab.gameObject, 61, m_overlayContainer);
        }

        // The board is reset to the origin before it may be moved to center a map spot further
        // down.
        transform.localPosition = Vector3.zero;
        m_mapSpots = m_mapData.GetChildrenOfType<RalveZo.MapSpot>();
        Vector3 pos = Vector3.zero;

        bool foundCurrent = false;
        if (m_mapSpots != null && m_mapSpots.Count > 0)
        {
            RalveZo.MapSpot lastStage = null;
            for (int i = 0; i < m_mapSpots.Count; i++)
            {
                RalveZo.MapSpot ms = m_mapSpots[i];
                // Every map spot gets one flag and one label from the pools, and the spot keeps
                // references to both so UnloadAssets can return them.
                Map newFlag = m_mapFlagManager.GetNextObject(m_mapPrefab.gameObject, true).GetComponent<Map>();
                UILabel newFlagLabel = m_mapFlagLabelManager.GetNextObject(m_mapLabelPrefab.gameObject, true).GetComponent<UILabel>();
                newFlag.Place(ms, newFlagLabel);
                newFlag.DragPanel = m_boardDragPanel;
                ms.m_map = newFlag;
                ms.m_mapFlagLabel = newFlagLabel;

                // A spot is unlocked when it is the first spot and not yet won, when the spot
                // before it was won, or when it was won itself. For spots A (won), B and C (not
                // won), A and B are active and C is not.
                bool active = (lastStage == null && !ms.m_winEasyFlag.GetBool()) || (lastStage != null && lastStage.m_winEasyFlag.GetBool()) || ms.m_winEasyFlag.GetBool();
                // Stays true once any spot numbered 12 or higher has been won.
                m_rateUsMapspot |= (ms.m_mapSpotNum >= 12 && ms.m_winEasyFlag.GetBool());
                // The farthest spot is the first unlocked spot not yet won. Before a current spot
                // is found, the last spot in a chain (its next spot is itself or null) also
                // counts, so a map with every spot won still ends on a farthest spot.
                if ((active && !ms.m_winEasyFlag.GetBool()) || (!foundCurrent && (ms.m_nextMapSpot == ms || ms.m_nextMapSpot == null)))
                {
                    m_farthestMapSpot = ms;
                    // In kCenterFarthest mode the farthest spot also becomes the current spot and
                    // the board position.
                    if (m_positioningMode == eWorldMapPositioning.kCenterFarthest)
                    {
                        pos = ms.m_position.ToVector3();
                        m_currentMapSpot = ms;
                        foundCurrent = true;
                        ms.SetActive(active || i == 0 || BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls);
                    }
                    else if (m_positioningMode == eWorldMapPositioning.kCenterFarthest || m_positioningMode == eWorldMapPositioning.kPlayNext)
                    {
                        // In kPlayNext mode the farthest spot is shown as inactive.
                        ms.SetActive(false);
                    }
                    else
                    {
                        ms.SetActive(active || i == 0 || BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls);
                    }
                }
                else
                {
                    ms.SetActive(active || i == 0 || BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls);
                }

                // Matching on province and stage numbers instead of by reference lets a current
                // spot kept from an earlier load be replaced by the matching spot of this load.
                if (m_currentMapSpot != null && ms.m_provinceNumber == m_currentMapSpot.m_provinceNumber && ms.m_stageNumber == m_currentMapSpot.m_stageNumber)
                {
                    m_currentMapSpot = ms;
                    foundCurrent = true;
                }
                lastStage = ms;
            }

            // Friend images are placed from depth 2 onward.
            FBFriendImage.s_depth = 2;
            for (int i = 0; i < BridafenGameFlow.Singleton.m_fbFriends.Count; i++)
            {
                // Friend progress is turned into a 0-based stage index, split into a column (stage
                // % 45) and a province (stage / 45), and then mapped onto this map's spot list.
                int friendStage = BridafenGameFlow.Singleton.m_fbFriends[i].m_levelProgress - 1;

                int col = friendStage % 45;
                int prov = friendStage / 45;
                // Friends are placed only when their province lies between the province numbers of
                // the first and last spots of this map.
                if (prov >= m_mapSpots[0].m_provinceNumber && prov <= m_mapSpots[m_mapSpots.Count - 1].m_provinceNumber)
                {
                    // Example: progress 50 gives stage 49, column 4 and province 1. Then 1 * 15 +
                    // 4 = 19, and 19 % 60 = 19, so the friend goes on m_mapSpots[19] if that index
                    // exists.
                    friendStage = prov * 15 + col;
                    friendStage %= 60;

                    if (friendStage >= 0 && friendStage < m_mapSpots.Count)
                    {
                        DebugConsole.Log("Place Friend " + BridafenGameFlow.Singleton.m_fbFriends[i].m_name + " " + friendStage);
                        FBFriendImage image = m_mapFriendManager.GetNextObject(m_mapFriend.gameObject, true).GetComponent<FBFriendImage>();
                        m_mapSpots[friendStage].m_map.AddFriend(BridafenGameFlow.Singleton.m_fbFriends[i], image);
                    }
                }
            }
            // Each flag refreshes its friend display once after all friends are added.
            for (int i = 0; i < m_mapSpots.Count; i++)
            {
                m_mapSpots[i].m_map.RefreshFriends();
            }
            // When the loop found no current spot, the mode is forced to kCenterFarthest and the
            // first spot becomes both the current and the farthest spot.
            if (m_currentMapSpot == null || foundCurrent == false)
            {
                m_positioningMode = eWorldMapPositioning.kCenterFarthest;
                pos = m_farthestMapSpot.m_position.ToVector3();
                m_currentMapSpot = m_farthestMapSpot;
                if (m_mapSpots != null && m_mapSpots.Count > 0)
                {
                    m_currentMapSpot = m_mapSpots[0]; ;
                    m_farthestMapSpot = m_mapSpots[0];
                    pos = m_currentMapSpot.m_position.ToVector3();
                }
                foundCurrent = true;
            }

            // Only on the world map is the board moved by -pos, which brings the chosen spot to
            // the container's origin.
            if (m_gamePortion == GamePortion.kOnWorldMap)
            {
                if (m_positioningMode == eWorldMapPositioning.kCenterCurrent)
                {
                    if (m_currentMapSpot != null)
                    {
                        pos = m_currentMapSpot.m_position.ToVector3();
                    }
                }
                else if (m_positioningMode == eWorldMapPositioning.kCenterFarthest || m_positioningMode == eWorldMapPositioning.kPlayNext)
                {
                    if (m_currentMapSpot != null)
                    {
                        pos = m_currentMapSpot.m_position.ToVector3();
                    }
                }
                else if (m_positioningMode == eWorldMapPositioning.kOpenNext)
                {
                    if (m_currentMapSpot != null)
                    {
                        // kOpenNext centers on the spot after the current one, so the current spot
                        // must have a next spot.
                        pos = m_currentMapSpot.m_nextMapSpot.m_position.ToVector3();
                    }
                }
                s_gameBoard.transform.localPosition = -pos;
            }
        }
        SetLocks();
        if (m_statusManager == null)
        {
            // The status effect pool is created once with 400 entries and kept across loads, like
            // the object pools.
            m_statusManager = new CObjectPool<StatusEffect>();
            m_statusManager.Init(400);
        }

        EngineData.QuestFlagsData flagsData;
        flagsData = project.GetChild(typeof(EngineData.QuestFlagsData)) as EngineData.QuestFlagsData;

        // A map without quest flag data goes on to QuestFlagsLoaded at once. Otherwise a coroutine
        // waits for the flags, so the rest of the setup happens on a later frame.
        if (flagsData == null)
        {
            QuestFlagsLoaded();
        }
        else
        {
            // The coroutine runs on m_parentBehaviorForLoading, because starting a coroutine needs
            // a MonoBehaviour.
            m_parentBehaviorForLoading.StartCoroutine(CR_WaitForQuestFlags(flagsData));
        }

        // Global track 1 plays in battle and track 0 everywhere else.
        if (m_gamePortion == GamePortion.kInBattle)
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalMusic(1);
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalMusic(0);
        }
        // The minion touch input is enabled only in multiplayer battles.
        m_minionTouch.gameObject.SetActive(m_gamePortion == GamePortion.kInBattle && m_levelMode == eLevelMode.kMultiplayer);
        if (m_levelMode == eLevelMode.kMultiplayer)
        {
            BridafenGameboardUi.Singleton().m_mpCurrentLocation = BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;
            if (s_gameBoard.m_mapData.m_prototypeData != null && s_gameBoard.m_mapData.m_prototypeData.m_cameraPos0 != null)
            {
                // In multiplayer the camera starts at a prototype camera position: player index 1
                // uses m_cameraPos0, any other index uses m_cameraPos1.
                Fixed2 loc = BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 1 ? s_gameBoard.m_mapData.m_prototypeData.m_cameraPos0.m_position : s_gameBoard.m_mapData.m_prototypeData.m_cameraPos1.m_position;
                s_gameBoard.transform.localPosition = loc.ToVector3();
            }
        }
    }

    /// <summary>
    /// Checks the flags once per frame and calls QuestFlagsLoaded as soon as DataLoaded is true. It
    /// has no timeout, so flags that never load leave the board only partly set up.
    /// </summary>
    IEnumerator CR_WaitForQuestFlags(EngineData.QuestFlagsData flags)
    {
        Debug.Log("Waiting for map quest flags to load from database");
        while (!flags.DataLoaded)
        {
            yield return null;
        }

        QuestFlagsLoaded();
    }

    public bool WaitingOnHeroes
    {
        get
        {
            // True only while the count is above 1. QuestFlagsLoaded raises the count by one
            // before starting the world map sequence.
            return m_heroLoadCount > 1;
        }
    }

    /// <summary>
    /// Second stage of loading, run once the map's quest flags are available. It creates building
    /// and camp objects, rebuilds the camp deck, attaches wave indicators and starts the extra
    /// project loads.
    /// </summary>
    public void QuestFlagsLoaded()
    {
        CacheWindows();

        m_backgroundImagePanel.gameObject.SetActive(true);

        // Setting the tick delegate here means GameUpdateTick only starts once the quest flags are
        // loaded.
        m_tickDelegate = GameUpdateTick;

        m_buildings = m_mapData.GetChildrenOfType<RalveZo.Building>();
        // The loaded count starts one higher than the number of buildings.
        m_buildingLoadedCount = m_buildings.Count + 1;
        List<RalveZo.CampSpot> campSpots;

        bool damagedBuildings = false;

        // All ten building types are set to level 1 before the buildings are read.
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kBarracks, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kSocialCamp, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kRecruiter, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kEventTower, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kCastle, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kSilo, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kStore, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kAchievements, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kCollection, 1);
        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(RalveZo.Building.BuildingType.kNews, 1);

        for (int i = 0; i < m_buildings.Count; i++)
        {
            RalveZo.Building building = m_buildings[i];
            BuildingUI buildingUI = m_buildingManager.GetNextObject(m_buildingPrefab.gameObject, true).GetComponent<BuildingUI>();
            buildingUI.m_building = building;
            buildingUI.name = building.m_nodeName;
            building.m_buildingUI = buildingUI;
            buildingUI.m_dragPanel = m_boardDragPanel;
            // A damaged building is any building except a recruiter that is at level 0. One such
            // building is enough to request the DamagedBuildings project further down.
            damagedBuildings = damagedBuildings || (buildingUI.m_building.GetLevel() == 0 && building.m_buildingType != RalveZo.Building.BuildingType.kRecruiter);

            campSpots = building.GetChildrenOfType<RalveZo.CampSpot>();
            // Each building keeps at most c_maxCamps camp spots; any extra spots at the end of its
            // list are dropped.
            while (campSpots.Count > c_maxCamps)
            {
                campSpots.RemoveAt(campSpots.Count - 1);
            }
            if (campSpots.Count > 0)
            {
                foreach (RalveZo.CampSpot cs in campSpots)
                {
                    // Social camp, recruiter and event tower buildings give camps of the same
                    // type; every other building gives battle camps.
                    cs.m_campType = building.m_buildingType == RalveZo.Building.BuildingType.kSocialCamp ? RalveZo.CampSpot.CampType.kSocialCamp
                        : building.m_buildingType == RalveZo.Building.BuildingType.kRecruiter ? RalveZo.CampSpot.CampType.kRecruiter
                        : building.m_buildingType == RalveZo.Building.BuildingType.kEventTower ? RalveZo.CampSpot.CampType.kEventTower : RalveZo.CampSpot.CampType.kBattle;
                }

                if (m_campSpots == null)
                {
                    // The first building's list becomes m_campSpots itself, and later buildings'
                    // lists are appended to it.
                    m_campSpots = campSpots;
                }
                else
                {
                    m_campSpots.AddRange(campSpots);
                }
            }
        }

        if (m_campSpots != null)
        {
            // Pairwise swaps move every non-social camp ahead of social camps and order the
            // non-social camps by m_campNum. For example [social 1, battle 3, battle 2] becomes
            // [battle 2, battle 3, social 1].
            for (int i = 0; i < m_campSpots.Count - 1; i++)
            {
                for (int j = i + 1; j < m_campSpots.Count; j++)
                {
                    if (m_campSpots[j].m_campType != RalveZo.CampSpot.CampType.kSocialCamp)
                    {
                        if (m_campSpots[i].m_campType == RalveZo.CampSpot.CampType.kSocialCamp || m_campSpots[j].m_campNum < m_campSpots[i].m_campNum)
                        {
                            RalveZo.CampSpot cs = m_campSpots[i];
                            m_campSpots[i] = m_campSpots[j];
                            m_campSpots[j] = cs;
                        }
                    }
                }
            }
        }

        if (m_campSpots != null && m_campSpots.Count > 0)
        {
            // The camp deck is hero deck 1 when the player has more than one hero deck; otherwise
            // a new deck is created and added below.
            CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count > 1 ? BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[1] : new CDeck();
            deck.ClearCamp();
            string defaultDecks = string.Empty;
            for (int i = 0; i < m_campSpots.Count; i++)
            {
                RalveZo.CampSpot cs = m_campSpots[i];
                // The flag stores a hero's database ID plus one, so 0 means no hero is placed. A
                // flag value of 5 adds hero 4.
                if (cs.m_placedHeroIdFlag != null && cs.m_placedHeroIdFlag.GetInt() > 0)
                {
                    int campHeroDatabaseID = cs.m_placedHeroIdFlag.GetInt() - 1;
                    deck.AddToDeck(campHeroDatabaseID);
                }
            }
            if (!BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Contains(deck))
            {
                BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Add(deck);
            }

            // the camps on the board
            for (int i = 0; i < m_campSpots.Count; i++)
            {
                RalveZo.CampSpot cs = m_campSpots[i];
                // Camps are taken from the pool in the sorted order, so the order of camp objects
                // follows the sort above.
                cs.m_camp = m_campManager.GetNextObject(m_campPrefab.gameObject, true).GetComponent<Camp>();
                cs.m_camp.name = cs.m_nodeName;
                cs.m_camp.DragPanel = m_boardDragPanel;
                cs.m_camp.Place(cs, null);
                cs.m_camp.PostLoadInit();
            }
        }

        // m_heroLoadCount is raised before the world map sequence starts, which makes
        // WaitingOnHeroes true.
        if (m_gamePortion == GamePortion.kOnWorldMap)
        {
            m_heroLoadCount++;
            WorldMap_StartSequence();
        }

        // The loop runs from the last child to the first so that indexes are not shifted by
        // removals. Children whose names contain "Messages" are kept.
        for (int i = m_debugContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = m_debugContainer.GetChild(i);
            if (!child.name.Contains("Messages"))
            {
                Destroy(child.gameObject);
            }
        }

        if (m_mapData.m_creepWaves.Count > 0)
        {
            // The active wave set is chosen by m_levelID, so m_levelID must be a valid index into
            // m_creepWaves.
            m_mapData.m_activeWaves = m_mapData.m_creepWaves[m_levelID];
            for (int i = 0; i < m_mapData.m_activeWaves.m_meleeSpots.Count; i++)
            {
                m_mapData.m_activeWaves.m_meleeSpots[i].AttachIndicator(BridafenGameboardUi.Singleton().m_spotPrefab, m_debugContainer);
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_rangedSpots.Count; i++)
            {
                m_mapData.m_activeWaves.m_rangedSpots[i].AttachIndicator(BridafenGameboardUi.Singleton().m_spotPrefab, m_debugContainer);
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_shortCuts.Count; i++)
            {
                m_mapData.m_activeWaves.m_shortCuts[i].InitDisplay(m_debugContainer, i);
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_collectors.Count; i++)
            {
                m_mapData.m_activeWaves.m_collectors[i].InitDisplay(m_debugContainer, i);
            }
            for (int i = 0; i < m_mapData.m_activeWaves.m_blockers.Count; i++)
            {
                m_mapData.m_activeWaves.m_blockers[i].InitDisplay(m_debugContainer, i);
            }

            for (int i = 0; i < m_mapData.m_activeWaves.m_passiveEvents.Count; i++)
            {
                m_mapData.m_activeWaves.m_passiveEvents[i].InitDisplay(m_debugContainer, i);
            }
        }

        // Y offsets and health bar positions are set for every creep type in the project before
        // setup mode starts.
        List<RalveZo.CreepCharacterData> creepDatas = m_project.GetChildrenOfType<RalveZo.CreepCharacterData>();
        for (int i = 0; i < creepDatas.Count; i++)
        {
            creepDatas[i].SetYAdjust();
            creepDatas[i].SetHealthLoc();
        }
        EnterSetupMode();

        // Drag and zoom limits are applied again after EnterSetupMode.
        m_boardDragPanel.m_mapSize.x = m_mapData.m_mapSizeX;
        m_boardDragPanel.m_mapSize.y = m_mapData.m_mapSizeY;
        m_boardDragPanel.SetDragLimits();
        m_pinchZoom.m_mapSize.x = m_mapData.m_mapSizeX;
        m_pinchZoom.m_mapSize.y = m_mapData.m_mapSizeY;

        m_loaded = true;

        // World map high scores are created only while the player's m_hs flag is false and the map
        // has spots.
        if (m_mapSpots.Count > 0 && BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hs == false)
        {
            GenerateWorldMapHighScores();
        }
        EditableDataObjectFactory.CheckForNullPointers();

        m_camera = CUtilFunctions.GetAncestor<UICamera>(gameObject);
        m_damagedProject = null;
        if (damagedBuildings)
        {
            Ptr<ProjectObject> project = new Ptr<ProjectObject>();
            CAssetManager.Singleton.LoadProject("DamagedBuildings", DamagedBuildingLoadedCallback, ref project, transform, null);
        }

        // With no event running, tower particles stop and the ActiveEventBuilding project is
        // requested for each event tower already built.
        if (!BridafenState.Singleton.eventActive)
        {
            StopTowerParticleEffect();
            for (int i = 0; i < m_buildings.Count; i++)
            {
                RalveZo.Building building = m_buildings[i];
                if (building.m_buildingType == RalveZo.Building.BuildingType.kEventTower && building.GetLevel() != 0)
                {
                    Ptr<ProjectObject> project = new Ptr<ProjectObject>();
                    CAssetManager.Singleton.LoadProject("ActiveEventBuilding", ActiveEventBuildingLoadedCallback, ref project, transform, null);
                }
            }
        }
        // The event spot image is loaded only on the world map, during an active event for this
        // map, with an event tower built and an image project named. In any other case an existing
        // event spot is unloaded and hidden.
        if (BridafenState.Singleton.eventActive
            && BridafenState.Singleton.m_currentEventInfo != null
            && m_gamePortion == GamePortion.kOnWorldMap
            && BridafenState.Singleton.m_currentEventInfo.m_worldMapName == BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap
            && BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(RalveZo.Building.BuildingType.kEventTower) > 0
            && BridafenState.Singleton.m_currentEventInfoWorldMapImageProjName != null
            )
        {
            Ptr<ProjectObject> project = new Ptr<ProjectObject>();
            CAssetManager.Singleton.LoadProject(BridafenState.Singleton.m_currentEventInfoWorldMapImageProjName, EventSpotLoadedCallback, ref project, transform, null);
        }
        else if (m_eventSpot != null)
        {
            m_eventSpot.Unload();
            m_eventSpot.gameObject.SetActive(false);
        }

        // Junk is always requested last; UnloadAssets unloads it by name without checking.
        Ptr<ProjectObject> junk = new Ptr<ProjectObject>();
        CAssetManager.Singleton.LoadProject("Junk", JunkLoadedCallback, ref junk, transform, null);
    }

    /// <summary>
    /// When networked, reports the IDs of the first hero deck and the first minion deck. Offline it
    /// sends the ready-to-start message instead. Both deck lists must have at least one deck when
    /// networked.
    /// </summary>
    public void SendGameLoadedMessage()
    {
        if (BridafenGlobalVariables.s_globalVariables.m_networkEnabled)
        {
            CDeck heroesDeck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0];
            CDeck creepsDeck = BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[0];

            MessagePump.s_messagePump.SendGameLoadedMessage(heroesDeck.m_deckID, creepsDeck.m_deckID);
        }
        else
        {
            MessagePump.s_messagePump.SendReadyToStartMessage();
        }
    }
    /// <summary>
    /// Sends the first hero deck's ID as the questor list, and does nothing when networking is off.
    /// </summary>
    public void SendQuestorMessage()
    {
        if (BridafenGlobalVariables.s_globalVariables.m_networkEnabled)
        {
            Debug.Log("Creating Questor List");
            CDeck heroesDeck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0];
            MessagePump.s_messagePump.SendQuestors(heroesDeck.m_deckID);
        }
    }
    public void SendMinionMessage(int deckID)
    {
        string decks = string.Empty;

        MessagePump.s_messagePump.SendMinions(deckID);
    }
    /// <summary>
    /// On the world map only: unloads the building UI of each event tower and the
    /// ActiveEventBuilding project, then starts the tower particle effect.
    /// </summary>
    public void ActivateEventTower()
    {
        if (m_gamePortion != GamePortion.kOnWorldMap)
        {
            return;
        }

        for (int i = 0; i < m_buildings.Count; i++)
        {
            RalveZo.Building building = m_buildings[i];
            if (building.m_buildingType == RalveZo.Building.BuildingType.kEventTower)
            {
                building.m_buildingUI.Unload();
            }
        }
        CAssetManager.Singleton.UnloadProject("ActiveEventBuilding", m_activeEventProject);
        m_activeEventProject = null;
        StartTowerParticleEffect();
    }
    /// <summary>
    /// The reverse of ActivateEventTower: it stops the particles and requests ActiveEventBuilding
    /// again, using the second loaded callback. It does nothing outside the world map.
    /// </summary>
    public void DeactivateEventTower()
    {
        if (m_gamePortion != GamePortion.kOnWorldMap)
        {
            return;
        }
        StopTowerParticleEffect();

        Ptr<ProjectObject> project = new Ptr<ProjectObject>();
        CAssetManager.Singleton.LoadProject("ActiveEventBuilding", ActiveEventBuildingLoadedCallback2, ref project, transform, null);
    }
}
