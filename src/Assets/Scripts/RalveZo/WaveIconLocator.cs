/*
 * Overrides a creep path's displayed start point and heading with editor-placed markers; the map
 * calls OverWritePath during load.
 */
using DataEditor;
using UnityEngine;

namespace RalveZo
{
    public class WaveIconLocator : EditableDataObject
    {
        public MapRadius m_positionRad;
        public MapRadius m_directionRad;

        public CreepPath m_path;

        public override bool Registerable
        {
            get
            {
                return true;
            }
        }

        public void OverWritePath()
        {
            m_path.m_startPos = m_positionRad.m_position;
            // The heading points from the direction marker to the position marker: a position at
            // (10,0) and a direction marker at (0,0) give (1,0).
            m_path.m_direction = m_positionRad.m_position - m_directionRad.m_position;
            m_path.m_direction.Normalize();
        }
    }
}
