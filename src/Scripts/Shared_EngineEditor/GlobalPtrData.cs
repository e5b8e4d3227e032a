/*
 * Editable data record holding references to quest flags, tutorial map spots and a linked chain of
 * per-camp flag entries, with two lookups over them. GetQuestFlag searches the children of
 * m_questFlags by node name, but only once the global flag data has loaded. IsCampUnlocked walks
 * the HeroFlagPtrData chain starting at m_heroFlagData to find the flag for a camp index, and
 * falls back to an index limit when no entry matches.
 */
using System;
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class GlobalPtrData : EditableDataObject
    {
        public QuestFlagsData m_questFlags;
        public QuestFlagData m_castleQuestFlag;
        public QuestFlagData m_barracksQuestFlag;
        public QuestFlagData m_achievementQuestFlag;
        public QuestFlagData m_eventTowerQuestFlag;
        public QuestFlagData m_siloQuestFlag;
        public QuestFlagData m_storeQuestFlag;
        public QuestFlagData m_collectionQuestFlag;
        public QuestFlagData m_newsQuestFlag;
        public QuestFlagData m_socialCampQuestFlag;

        public QuestFlagsData m_DownloadQuestFlags;
        public QuestFlagsData m_creepCollectionQuestFlags;

        public MapSpot m_tutorialMapSpot0;
        public MapSpot m_tutorialMapSpot1;
        public MapSpot m_tutorialMapSpot2;


        public QuestFlagData m_sellMenuUnlockedFlag;
        public QuestFlagData m_evolutionUnlockedFlag;
        
        public QuestFlagData m_supportTutorialCompletedFlag;
        public QuestFlagData m_evolutionTutorialCompletedFlag;
        public QuestFlagData m_empoweringTutorialCompletedFlag;
        public QuestFlagData m_deadHeroTutorialCompletedFlag;
        public QuestFlagData m_pvpTutorialCompletedFlag;

        public HeroFlagPtrData m_heroFlagData;
        
        /// <summary>
        /// Camp indices below this limit count as unlocked when no chain entry covers them.
        /// </summary>
        private int c_allowedCamps = 10;

        /// <summary>
        /// Returns null while the global flags are missing or not yet loaded, so null means either
        /// "not loaded" or "no match". Otherwise it returns the first QuestFlagData child whose
        /// node name equals name, and any later duplicates are never reached.
        /// </summary>
        public QuestFlagData GetQuestFlag(string name)
        {
            if(BridafenGlobalVariables.s_globalVariables.m_globalFlags == null ||
                !BridafenGlobalVariables.s_globalVariables.m_globalFlags.DataLoaded)
            {
                return null;
            }

            for(int i = 0; i < m_questFlags.m_children.Count; ++i)
            {
                // A child of another type yields null from the as cast and is skipped.
                QuestFlagData flag = m_questFlags.m_children[i] as QuestFlagData;

                if(flag != null && flag.m_nodeName.Equals(name))
                {
                    return flag;
                }
            }

            return null;
        }


        /// <summary>
        /// A matching chain entry decides the result from its flag even below the limit; for
        /// example, an entry for camp 3 whose flag is false locks camp 3. With no entry, camp 12 is
        /// locked, while camp 4 or any negative index is unlocked.
        /// </summary>
        public bool IsCampUnlocked(int campIndex)
        {
            // Follows m_nextHeroFlag until null, and the first entry with a matching index wins.
            for(HeroFlagPtrData heroFlag = m_heroFlagData; heroFlag != null; heroFlag = heroFlag.m_nextHeroFlag)
            {
                if(heroFlag.m_heroSpotIndex == campIndex)
                {
                    return heroFlag.m_heroSpotFlag.GetBool();
                }
            }
            
            if(campIndex < c_allowedCamps)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One node in a singly linked list that maps a camp index to its quest flag, reached from
    /// GlobalPtrData.m_heroFlagData.
    /// </summary>
    public class HeroFlagPtrData : EditableDataObject
    {
        public int m_heroSpotIndex;
        
        public QuestFlagData m_heroSpotFlag;

        public HeroFlagPtrData m_nextHeroFlag = null;

        public override bool Registerable
        {
            get  { return true; }
        }
    }
}
