/*
 * Holds one map's layout data and drives its runtime pieces. PostLoad collects the child waves,
 * creep paths, effect positions and animation positions into lists, and lets each wave icon
 * locator rewrite its own path's start point and heading. PostLoadLate then spawns every map
 * animation under the game board's deck container, and Unload stops the effects and tears those
 * animations down. ActivateSpots reads the board's hero deck, gold and hero-limit state to enable
 * or disable the hero spots of the active wave set. CalcDisplayOffset shifts the display of
 * non-local content by the prototype's offsets.
 */
using DataEditor;
using EngineData;
using UnityEngine;
using System.Collections.Generic;

namespace RalveZo
{
    public class MapData : EditableDataObject
    {
        public int m_mapSizeX = 1280;
        public int m_mapSizeY = 879;
        public MapStyle m_mapStyle = MapStyle.kSingle;
        public int m_mapNum;
        public ImageData m_mapImgLL;
        public ImageData m_mapImgLR;
        public ImageData m_mapImgUL;
        public ImageData m_mapImgUR;
        public PrefabData m_mapEffectsPrefab;
        public PrototypeData m_prototypeData;
        public SpriteAnimData m_meleeSpotSprite;
        public SpriteAnimData m_rangedSpotSprite;
        
        public bool                     m_scrollable;

        /// <summary>
        /// The wave set whose spots ActivateSpots works on; when it is null, ActivateSpots computes
        /// its flags but touches no spot.
        /// </summary>
        public CreepWaves m_activeWaves;
        public List< CreepWaves>        m_creepWaves;

        public List< CreepPath>         m_creepPaths;
        public List<MapEffectPosition> m_mapEffects;
        public List<MapAnimPosition> m_mapAnims;

        public enum MapStyle
        {
            kSingle,
            kLeftAndRight,
            kUpAndDown,
            kFour
        }

		public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);

            // These lists must be filled here because PostLoadLate, Unload, StopEffects and
            // ResetTraffic iterate them directly.
            m_creepWaves = GetChildrenOfType<CreepWaves>();

            m_creepPaths = GetChildrenOfType<CreepPath>();

            // Runs after the paths are collected; each locator overwrites the start position and
            // direction of the path it references.
            InitWaveLocators();

            m_mapEffects = GetChildrenOfType<MapEffectPosition>();
            m_mapAnims = GetChildrenOfType<MapAnimPosition>();

        }

        public override void PostLoadLate()
        {
            base.PostLoadLate();

            // Animations are parented to the board's deck container, so the game board must
            // already exist when this late pass runs.
            GameObject  container = BridafenGameBoard.s_gameBoard.m_deckContainer.gameObject;  
            for( int i = 0; i < m_mapAnims.Count; ++i)
            {
                m_mapAnims[i].Play( container);
            }
        }
        public override void Unload ()
        {
            // Effects are stopped first; each animation then destroys its own sprite object.
            StopEffects();
            for( int i = 0; i < m_mapAnims.Count; ++i)
            {
                m_mapAnims[i].Unload();
            }
        }

        public void StartEffects(GameObject container)
        {
            for (int i = 0; i < m_mapEffects.Count; i++)
            {
                m_mapEffects[i].StartEffect();
            }
        }

        public void StopEffects()
        {
            for (int i = 0; i < m_mapEffects.Count; i++)
            {
                m_mapEffects[i].StopEffect();
            }
        }

        void InitWaveLocators()
        {
            List <WaveIconLocator> locators = GetChildrenOfType<WaveIconLocator>();
            for( int i = 0; i < locators.Count; i++)
            {
                locators[i].OverWritePath();
            }
        }



        public void ResetTraffic()
        {
            for( int i = 0; i < m_creepPaths.Count; ++i)
            {
                CreepPath path = m_creepPaths[i];
                path.ResetTraffic();
            }
        }

        /// <summary>
        /// A spot is enabled only when the player can afford a camp and the deck holds an unplaced
        /// hero of that spot's type. The gold test compares the player's gold with the camp cost at
        /// that player's cost level. In limited-heroes mode gold is ignored, and the player must
        /// instead be under the hero limit before creeps have started.
        /// </summary>
        public void ActivateSpots(int playerIndex)
		{
            bool haveMeleHero = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists( delegate(CActiveHeroItem a) { return !a.m_placed && a.Hero.m_data.SpotType == Spot.SpotLocation.Melee; } );
            bool haveRangedHero = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists( delegate(CActiveHeroItem a) { return !a.m_placed && a.Hero.m_data.SpotType == Spot.SpotLocation.Ranged; } );
            bool haveSupportHero = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists( delegate( CActiveHeroItem a) { return !a.m_placed && a.Hero.m_data.SpotType == Spot.SpotLocation.Support; } );
            bool haveEnoughGold = BridafenGameBoard.s_gameBoard.m_players[ playerIndex].m_gold >= BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts[ CActiveHeroItem.CostLevel[ playerIndex]];
            if( BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode)
            {
                haveEnoughGold = true;
                if( BridafenGameBoard.s_gameBoard.NumPlayerActiveHeroes >= BridafenGameBoard.s_gameBoard.m_mpHeroLimit ||
                    BridafenGameBoard.s_gameBoard.m_creepsStarted)
                {
                    haveEnoughGold = false;
                }
            }

            if( m_activeWaves != null)
            {
                for( int i = 0; i < m_activeWaves.m_meleeSpots.Count; ++i)
                {
                    if( m_activeWaves.m_meleeSpots[ i].m_playerIndex == playerIndex)
                    {
                        // Every matching spot belongs to playerIndex, so this in-place and turns
                        // the flag off for this and all later spots unless playerIndex is the
                        // local player.
                        haveEnoughGold &= BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == m_activeWaves.m_meleeSpots[ i].m_playerIndex;
                        m_activeWaves.m_meleeSpots[ i].ActivateSpot( haveEnoughGold && haveMeleHero);
                    }
                } 

                for( int i = 0; i < m_activeWaves.m_rangedSpots.Count; ++i)
                {
                    if( m_activeWaves.m_rangedSpots[ i].m_playerIndex == playerIndex)
                    {
                        // Spots in the ranged list are split by their own type. Support spots skip
                        // the local-player check and use the flag as left by earlier spots. Spots
                        // of any other type are not touched.
                        if( m_activeWaves.m_rangedSpots[ i].m_spot.m_spotType == Spot.SpotLocation.Ranged)
                        {
                            haveEnoughGold &= BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == m_activeWaves.m_rangedSpots[ i].m_playerIndex;
                            m_activeWaves.m_rangedSpots[ i].ActivateSpot( haveEnoughGold && haveRangedHero);
                        }else if( m_activeWaves.m_rangedSpots[ i].m_spot.m_spotType == Spot.SpotLocation.Support)
                        {
                            m_activeWaves.m_rangedSpots[ i].ActivateSpot( haveEnoughGold && haveSupportHero);
                        }
                    }
                } 
            }
		}


        /// <summary>
        /// Local content is never shifted. For remote content with m_xOffset 100 and m_yOffset 50
        /// the result is (-100, 50, 0); with no prototype data it is zero.
        /// </summary>
        public static Vector3 CalcDisplayOffset( bool isLocal)
        {
            PrototypeData prototypeData = BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData;

            if( prototypeData == null)
            {
                return Vector3.zero;
            }

            return isLocal ? Vector3.zero : Vector3.up * prototypeData.m_yOffset + Vector3.left * prototypeData.m_xOffset;
        }
    }
}
