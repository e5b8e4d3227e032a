/*
 * Runs a level's sequence of creep waves and holds its map features. PostLoad gathers waves, hero
 * spots, shortcuts, collectors, intersections, blockers, passive events and alternative paths from
 * the children. Each tick the caller asks GetCreep for the next spawn. It starts paused, spawns
 * creeps from the current wave once the spawn time is reached, and then waits until every spawned
 * creep has been reported through CreepPassedThreshold. Only then does it move to the next wave,
 * scheduled TimeBetweenWaves later. The level reward supplies the tuning values, with fixed
 * defaults when it is missing.
 */
using DataEditor;
using System.Collections.Generic;
using UnityEngine;
using EngineData;
using System;

namespace RalveZo
{
    public class CreepWaves : EditableDataObject
    {
        public int m_levelNum;

        public enum StageDifficulty
        {
            kEasy,
            kMed,
            kHard
        }

        public StageDifficulty m_stageDifficulty;
        public LevelRewards m_levelReward;
        
        public int m_waveNumber;
        /// <summary>
        /// Start of the current wave's spawning clock. Time elapsed since this value drives spawn
        /// timing, and after a wave ends it marks when the next one begins.
        /// </summary>
        public FixedPoint m_nextSpawnTime = FixedPoint.Zero;
        public List<CreepWave> m_waves;
        /// <summary>
        /// Counter behind GetCreepNum, cleared by Reset.
        /// </summary>
        private int m_creepCount;

        private List<MapAlternativePath> m_alternativePaths;

        public List<MeleeSpot> m_meleeSpots;
        public List<RangedSpot> m_rangedSpots;

        public MapSpot m_mapSpot;

        /// <summary>
        /// Starts true, so GetCreep yields nothing until one of the unpause methods runs.
        /// </summary>
        private bool m_pause = true;

        public List<MapShortcut> m_shortCuts;

        public List<MapCollector> m_collectors;

        public List<MapIntersection> m_intersections;

        public List<MapObstruction> m_blockers;

        public List<MapPassiveEvent> m_passiveEvents;

        /// <summary>
        /// Set once the current wave has handed out all its creeps; GetCreep then waits on
        /// m_pendingCreepCount.
        /// </summary>
        private bool m_waitingForNextWave;
        /// <summary>
        /// Creeps spawned but not yet reported through CreepPassedThreshold.
        /// </summary>
        private int m_pendingCreepCount;

        public bool IsPaused  { get { return m_pause; } }

        /// <summary>
        /// Only sends a wave start message, and only while paused; the state change itself happens
        /// in UnpauseActual.
        /// </summary>
        public void Unpause()
        {
            if( m_pause)
            {
                WaveStartMessage.Send(0, FixedPoint.zero);
            }
        }
        /// <summary>
        /// Reset sets m_pause back to true, so the flag is cleared last. Releasing the clock makes
        /// the first wave eligible at once.
        /// </summary>
        public void UnpauseActual()
        {
            if( !m_pause)
            {
                return;
            }

            Reset(true);
            ReleaseNow(BridafenGameBoard.s_gameBoard.GameClock);
            m_pause = false;
        }

        /// <summary>
        /// Keeps wave progress and counters, and restarts the spawn clock at the current game time.
        /// </summary>
        public void UnpauseWithoutReset()
        {
            ReleaseNow(BridafenGameBoard.s_gameBoard.GameClock);
            m_pause = false;
        }

        public void PauseWithoutReset()
        {
            m_pause = true;
        }

        /// <summary>
        /// Without a level reward the defaults are 50 gold, 5 hearts, 20 between waves, scale One,
        /// FixedPoint.Point2 for both vulnerabilities, FixedPoint.Point3 per wave and a wave length
        /// of 10.
        /// </summary>
        public int StartingMoney
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_startGold;
                }

                return 50;
            }
        }

        public int Hearts
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_hearts;
                }

                return 5;
            }
        }

        public FixedPoint TimeBetweenWaves
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_timeBetweenWaves;
                }
                return 20;
            }
        }

        /// <summary>
        /// Live events, networked games and non-easy stages use the reward's scale as is. An
        /// offline easy stage multiplies it by the player's story difficulty until the map spot's
        /// win-easy flag is set, and by the spot's saved multiplier after that; for example, scale
        /// 2 with multiplier 0.5 gives 1.
        /// </summary>
        public FixedPoint DifficultyScale
        {
            get
            {
                if( m_levelReward != null)
                {
                    if( BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
                    {
                        return m_levelReward.m_difficultyScale;
                    }
                    if( m_stageDifficulty == StageDifficulty.kEasy && !BridafenGlobalVariables.s_globalVariables.m_networkEnabled)
                    {
                        bool isWonEasily = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winEasyFlag.GetBool();
                        if (!isWonEasily)
                        {
                            return m_levelReward.m_difficultyScale * BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_storyDifficulty;
                            
                        }
                        return m_levelReward.m_difficultyScale * BridafenGameBoard.s_gameBoard.m_currentMapSpot.GetSavedDifficultyMultiplier();
                    }
                    else
                    {
                        return m_levelReward.m_difficultyScale;
                    }
                }

                return FixedPoint.One;
            }
        }

        public FixedPoint VulnerabilityPercentage
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_vulnerabilityPercentage;
                }

                return FixedPoint.Point2;
            }
        }

        public FixedPoint BonusVulnerabilityPercentage
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_bonusVulnerabilityPercentage;
                }

                return FixedPoint.Point2;
            }
        }

        public FixedPoint DifficultyPerWave
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_difficultyPerWave;
                }

                return FixedPoint.Point3;
            }
        }

        public FixedPoint WaveTimeLength
        {
            get
            {
                if (m_levelReward != null)
                {
                    return m_levelReward.m_waveTimeLength;
                }
                return 10;
            }
        }

        /// <summary>
        /// Always clears the counters and every wave's spawns and leaves the set paused. Map
        /// features are reset as well unless creepOnly is true.
        /// </summary>
        public void Reset( bool creepOnly = false)
        {
            m_waveNumber = 0;
            m_nextSpawnTime = FixedPoint.Zero;
            m_pause = true;
            m_creepCount = 0;
            m_pendingCreepCount = 0;
            m_waitingForNextWave = false;  
            
            for( int i = 0; i < m_waves.Count; ++i)
            {
                CreepWave wave = m_waves[ i];
                if( wave != null)
                {
                    wave.Reset();
                }
            } 

            if( !creepOnly)
            {
                for( int i = 0; i < m_shortCuts.Count; ++i)
                {
                    m_shortCuts[i].Reset( false);
                }

                for( int i = 0; i < m_collectors.Count; ++i)
                {
                    m_collectors[i].Reset( false);
                }

                for( int i = 0; i < m_intersections.Count; ++i)
                {
                    m_intersections[i].Reset();
                }

                for( int i = 0; i < m_blockers.Count; ++i)
                {
                    m_blockers[i].Reset( false);
                }  

                for( int i = 0; i < m_passiveEvents.Count; ++i)
                {
                    m_passiveEvents[i].Reset( false);
                } 
            }
        }

        /// <summary>
        /// True immediately when there are no waves.
        /// </summary>
        public bool WavesDone()
        {
            return m_waveNumber >= m_waves.Count;
        }

        /// <summary>
        /// Each spawned creep is expected to report here once; the next wave cannot start while
        /// this count stays above zero.
        /// </summary>
        public void CreepPassedThreshold()
        {
            m_pendingCreepCount -= 1;
        }

        /// <summary>
        /// Uses the first alternative-path entry whose primary path matches and stores its choice
        /// in cp.m_activePath. Otherwise it returns the authored path and leaves the active path
        /// unchanged.
        /// </summary>
        public CreepPath GetAlternativePath(CreepPosition cp)
        {
            for (int i = 0; i < m_alternativePaths.Count; i++)
            {
                if (m_alternativePaths[i].m_primaryPath == cp.m_path)
                {
                    cp.m_activePath = m_alternativePaths[i].GetActivePath();
                    return cp.m_activePath;
                }
            }
            return cp.m_path;
        }

        /// <summary>
        /// waveNumber reports the wave index as it was before any advance made in this call.
        /// </summary>
        public CreepPosition GetCreep( FixedPoint currentTime, out int waveNumber )
        {
            waveNumber = m_waveNumber;

            if( m_pause)
            {
                return null;
            }

            if( m_waitingForNextWave)
            {
                if (m_pendingCreepCount <= 0)
                {
                    // Advances only after every spawned creep of the finished wave has passed; the
                    // UI is then told the next wave's paths and countdown.
                    ++m_waveNumber;

                    m_nextSpawnTime = currentTime + TimeBetweenWaves;

                    // Display update for next wave pending
                    if( m_waveNumber < m_waves.Count)
                    {
                        CreepWave nextWave = m_waves[ m_waveNumber];

                        BridafenGameboardUi.Singleton().NextWaveAvailable( nextWave.GetLocators( this), TimeBetweenWaves, false);
                    }
                    m_waitingForNextWave = false;
                }
                return null;
            }

            if( m_waveNumber < m_waves.Count)
            {
                // This is negative until the scheduled spawn time, so nothing spawns during the
                // gap between waves.
                FixedPoint waveTimeLength = currentTime - m_nextSpawnTime;
                CreepWave wave = m_waves[ m_waveNumber];
                // A wave is marked finished one call after its last creep is handed out, and that
                // call returns null.
                if( wave.m_numRamaining == 0)
                {
                    m_waitingForNextWave = true;
                } else if( waveTimeLength > 0)
                {
                    // Elapsed time is divided by the wave length so that offsets are fractions of
                    // the wave; with length 10 and 4 elapsed, offsets below 0.4 are eligible.
                    CreepPosition cp = wave.GetCreep( waveTimeLength/WaveTimeLength);
                    if (cp != null)
                    {
                        m_pendingCreepCount += 1;
                        // Fixes the creep's active path at spawn time.
                        GetAlternativePath(cp);
                    }
                    return cp;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0, 1, 2 and so on in call order, starting over after Reset.
        /// </summary>
        public int GetCreepNum()
        {
            int creepNum = m_creepCount;
            m_creepCount += 1;
            return creepNum;
        }

        /// <summary>
        /// True during the countdown before the scheduled spawn time, while waves remain.
        /// </summary>
        public bool WaitingForNextWave( FixedPoint currentTime)
        {
            return currentTime < m_nextSpawnTime && !WavesDone();
        }

        /// <summary>
        /// While paused it reports the full gap; otherwise it goes negative once the spawn time has
        /// passed.
        /// </summary>
        public FixedPoint TimeUntilNextWave( FixedPoint currentTime)
        {
            if (m_pause)
            {
                return TimeBetweenWaves;
            }
            return m_nextSpawnTime - currentTime;
        }

        public void ReleaseNow( FixedPoint currentTime)
        {
            m_nextSpawnTime = currentTime;
        }
        

        public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);

            m_waveNumber = 0;
            m_nextSpawnTime = FixedPoint.Zero;

            m_meleeSpots = GetChildrenOfType<MeleeSpot>();
            m_rangedSpots = GetChildrenOfType<RangedSpot>();
            m_waves = GetChildrenOfType<CreepWave>();
            m_shortCuts = GetChildrenOfType<MapShortcut>();
            m_collectors = GetChildrenOfType<MapCollector>();
            m_intersections = GetChildrenOfType<MapIntersection>();
            m_blockers = GetChildrenOfType<MapObstruction>();
            m_passiveEvents = GetChildrenOfType<MapPassiveEvent>();
            m_alternativePaths = GetChildrenOfType<MapAlternativePath>();
        }

        /// <summary>
        /// Picks the nearest collector that needs voxels and whose radius contains pos, comparing
        /// squared distances; on equal distances the earlier collector wins.
        /// </summary>
        public MapCollector GrabbyShortcut(Fixed2 pos)
        {
            if (m_collectors == null)
            {
                return null;
            }

            MapCollector retv = null;
            Fixed32 minDistanceSq = Fixed32.MaxValue;

            for (int i = 0; i < m_collectors.Count; i++)
            {
                MapCollector collector = m_collectors[i];
                if (!collector.NeedsVoxels())
                {
                    continue;
                }
                Fixed32 calcedDistanceSq = Fixed2.DistanceSq(pos, collector.m_collectionRadius.m_position);
                Fixed32 distanceSq = collector.m_collectionRadius.m_radius * collector.m_collectionRadius.m_radius;
                if (calcedDistanceSq <= distanceSq &&
                    calcedDistanceSq < minDistanceSq)
                {
                    minDistanceSq = calcedDistanceSq;
                    retv = collector;
                }
            }
            return retv;
        }

        /// <summary>
        /// The first shortcut in child order that grabs the creep wins, so list order decides
        /// overlaps.
        /// </summary>
        public MapShortcut SwitchToShortcut(BridafenCreep dc)
        {
            if( m_shortCuts == null)
            {
                return null;
            }
            for( int i = 0; i < m_shortCuts.Count; ++i)
            {
                MapShortcut shortcut = m_shortCuts[i];
                if( shortcut.GrabCreep( dc))
                {
                    return shortcut;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first intersection whose radius strictly contains pos; a point exactly on
        /// the edge does not count.
        /// </summary>
        public MapIntersection EnterIntersection(Fixed2 pos)
        {
            if (m_intersections == null)
            {
                return null;
            }

            for (int i = 0; i < m_intersections.Count; i++)
            {
                MapIntersection mapIntersection = m_intersections[i];
                Fixed32 distanceSq = mapIntersection.m_position.m_radius * mapIntersection.m_position.m_radius;
                if (Fixed2.DistanceSq(pos, mapIntersection.m_position.m_position) < distanceSq)
                {
                    return mapIntersection;
                }
            }
            return null;
        }
        /// <summary>
        /// As with shortcuts, the first blocker in list order that grabs the creep is returned.
        /// </summary>
        public MapObstruction ObstructPath(BridafenCreep dc)
        {
            if (m_blockers == null)
            {
                return null;
            }
            for (int i = 0; i < m_blockers.Count; i++)
            {
                MapObstruction mapObstruction = m_blockers[i];
                if (mapObstruction.GrabCreep(dc))
                {
                    return mapObstruction;
                }
            }
            return null;
        }
    }
}
