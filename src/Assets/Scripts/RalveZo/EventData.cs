/*
 * Event settings that hold a seed and the event's map spots. GetMapProjectLocation picks a map
 * project location for a level from those spots, and the pick is the same for a given seed and
 * level.
 */
using DataEditor;
using EngineData;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RalveZo
{
    public class EventData : EditableDataObject
    {
        public int m_seed;
        public List<MapSpot> m_mapSpots;

        public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);
            m_mapSpots = GetChildrenOfType<MapSpot>();
        }

        public override void PostLoadLate()
        {
            base.PostLoadLate();

            GameObject  container = BridafenGameBoard.s_gameBoard.m_deckContainer.gameObject;
        }

        public override void Unload ()
        {
        }

        public void StartEffects(GameObject container)
        {
        }

        /// <summary>
        /// Reseeds the shared Unity generator, which also affects any other caller of it. It then
        /// draws lvl values to advance the sequence and picks an index in [start, start + 2). For
        /// lvl 25, start is min(6, 24 / 10) = 2, so the spot used is index 2 or 3.
        /// </summary>
        public string GetMapProjectLocation(int lvl)
        {
            UnityEngine.Random.seed = m_seed;

            float f = 0;
            int start = Mathf.Min(6, (lvl - 1)/10);
            int end = start + 2;
            for (int i = 0; i < lvl; ++i)
            {
                f = UnityEngine.Random.value;
            }

            int n = UnityEngine.Random.Range(start, end);
            return m_mapSpots[n].m_mapProjectLocation;
        }
    }
}
