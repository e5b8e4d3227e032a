/*
 * A single wave whose children are creep spawn positions. Reset counts them all as remaining and
 * clears their spawned flags. GetCreep hands them out one at a time as the normalised wave time
 * passes their time offsets. GetLocators lists the distinct paths they will use.
 */
using DataEditor;
using System.Collections.Generic;
using UnityEngine;

namespace RalveZo
{
    public class CreepWave : EditableDataObject
    {
        public int m_numRamaining;
        public int m_waveIndex;

        /// <summary>
        /// Returns at most one creep per call: the first unspawned child, in order, whose offset is
        /// below waveTime. The caller passes elapsed time divided by wave length, so with length 10
        /// and 5 elapsed only offsets under 0.5 qualify.
        /// </summary>
        public CreepPosition GetCreep( FixedPoint waveTime)
        {
            for (int i = 0; i < m_children.Count; ++i)
            {
                EditableDataObject edo = m_children[i];
                CreepPosition cp = edo as CreepPosition;
                
                if ( !cp.m_spawned && cp.m_timeOffset < waveTime)
                {
                    cp.m_spawned = true;
                    
                    m_numRamaining -= 1;

                    return cp;
                }
            }
            return null;
        }

        public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);
            Reset();
        }

        public void Reset()
        {
            m_numRamaining = m_children.Count;
            for( int i = 0; i < m_children.Count; ++i)
            {
                CreepPosition cp = m_children[ i] as CreepPosition;
                cp.m_spawned = false;
            }
        }

        /// <summary>
        /// Each lookup may also set that creep's active path. The set drops duplicate paths, and
        /// the array order follows the set's order.
        /// </summary>
        public CreepPath[] GetLocators(CreepWaves waves)
        {
            HashSet<CreepPath> l = new HashSet<CreepPath>();

            for( int i = 0; i < m_children.Count; ++i)
            {
                CreepPosition cp = m_children[ i] as CreepPosition;
                if( cp != null)
                {
                    CreepPath p = waves.GetAlternativePath(cp);
                    l.Add( p);
                }
            }
            CreepPath[] arr = new CreepPath[ l.Count];
            l.CopyTo( arr);
            return arr;
        }
    }
}
