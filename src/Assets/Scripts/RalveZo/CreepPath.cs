/*
 * A Bezier path that creeps travel, with a list of the creeps currently on it. On load it walks
 * along the curve to find the first point whose look-back position lies inside the safe screen
 * area while the point itself is outside both bottom UI corner zones. That point and a heading are
 * stored as the path's start. TickUpdate reorders the creep list by path progress each tick, and
 * ResetTraffic empties it.
 */
using DataEditor;
using System.Collections.Generic;
using UnityEngine;

namespace RalveZo
{
    public class CreepPath : BezierPath2D
    {
        public bool m_hasStartingPoint;
        public bool m_hasFinishPoint;

        /// <summary>
        /// Start point and unit heading, set by PostLoad and possibly overwritten later by a wave
        /// icon locator.
        /// </summary>
        public Fixed2 m_startPos;
        public Fixed2 m_direction;
        /// <summary>
        /// Creeps on this path; TickUpdate keeps it ordered by PathValue.
        /// </summary>
        public LinkedList< BridafenCreep> m_creepsList;
       
        private int  m_waveIndex;


        public override bool Registerable
        {
            get
            {
                return true;
            }
        }

        public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);

            m_creepsList = new LinkedList<BridafenCreep>();

            bool foundNextPoint = true;

            Bounds bound = BridafenGlobalVariables.s_globalVariables.m_safeScreenBounds;
     
            Bounds buttonBound;
            buttonBound = new Bounds();
            Bounds buttonBound2;
            buttonBound2 = new Bounds();
            // Each corner zone is 245 by 155 units (203 + 42 wide, 113 + 42 tall), anchored at the
            // bottom-left and bottom-right corners of the safe bounds.
            buttonBound.min = bound.min;
            buttonBound.max = bound.min + c_UiBottomLeftZone;
            buttonBound2.min = new Vector3(bound.max.x - c_UiBottomRightZone.x, bound.min.y, bound.min.z);
            buttonBound2.max = new Vector3(bound.max.x, bound.min.y + c_UiBottomRightZone.y, bound.min.z);

            PathingInfo pi = new PathingInfo();
            InitPathInfo( pi ,FixedPoint.Zero);

            Fixed2 oldPos = pi.m_point;

            BezierPath2D curPath = this;

            float gameScale = BridafenGameBoard.s_gameBoard.transform.localScale.x;

            // The test point sits this far back along the tangent; at game scale 2 that is 50 path
            // units, which is 100 screen units after scaling.
            float tangentDistance = 100.0f/gameScale;

            // If no point qualifies before the end of the path, m_startPos and m_direction keep
            // their previous values.
            while( foundNextPoint && !pi.m_endReached)
            {
                curPath = curPath.GetNextPoint( pi, 10);
                Vector3 screenPos = ((pi.m_point.ToVector2() - pi.m_tangent.ToVector2() * tangentDistance) * gameScale);
                if (bound.Contains( screenPos) &&
                    !buttonBound.Contains( pi.m_point.ToVector3() * gameScale) &&
                    !buttonBound2.Contains( pi.m_point.ToVector3() * gameScale))
                {
                    m_startPos = pi.m_point;
                    // When the first qualifying point is the curve start itself, there is no
                    // displacement to normalise, so the tangent is used instead.
                    if( pi.m_point == oldPos)
                    {
                        m_direction = pi.m_tangent;
                    }else
                    {
                        m_direction = pi.m_point - oldPos;
                        m_direction.Normalize();
                    }
                    foundNextPoint = false;
                }
            }
        }

        public void ResetTraffic()
        {
            while( m_creepsList.First != null)
            {
                m_creepsList.RemoveFirst();
            }
        }

        /// <summary>
        /// True when this path's owner is the local player.
        /// </summary>
        public bool m_isLocal { get { return m_playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex; } }

        private static Vector3 c_UiBottomLeftZone = new Vector3( 121f + 42f + 40f, 69f + 42f + 2f, 0) + new Vector3( 42f, 42f, 0f);

        private static Vector3 c_UiBottomRightZone = new Vector3( 121f + 42f + 40f, 69f + 42f + 2f, 0) + new Vector3( 42f, 42f, 0f);

        private BetterList<LinkedListNode< BridafenCreep> > m_sortList = new BetterList<LinkedListNode<BridafenCreep>>();
        public int m_playerIndex;

        /// <summary>
        /// Pulls every node off the list into the reused buffer, then sorts it so that each pass
        /// leaves the highest remaining PathValue in slot i, with ties going to the lowest
        /// CreepNum. Each slot is pushed onto the front, so the final list runs from lowest to
        /// highest PathValue: values 5, 9, 7 end up as 5, 7, 9.
        /// </summary>
        public void TickUpdate()
        {
            m_sortList.Clear();
            while( m_creepsList.First != null)
            {
                LinkedListNode<BridafenCreep> creepNode = m_creepsList.First;
                // The node has to be detached here before it can be added back to the list below.
                m_creepsList.RemoveFirst();
                m_sortList.Add( creepNode);
            }

            if( m_sortList.size > 0)
            {
                for( int i = 0; i < m_sortList.size - 1; ++i)
                {
                    for( int j = i + 1; j < m_sortList.size; ++j)
                    {
                        if( m_sortList.buffer[ i].Value.PathValue < m_sortList.buffer[ j].Value.PathValue)
                        {  
                            LinkedListNode<BridafenCreep> swap = m_sortList.buffer[ i];
                            m_sortList.buffer[ i] = m_sortList.buffer[ j];
                            m_sortList.buffer[ j] = swap;
                        }else if( m_sortList.buffer[ i].Value.PathValue == m_sortList.buffer[ j].Value.PathValue && m_sortList.buffer[ i].Value.CreepNum > m_sortList.buffer[ j].Value.CreepNum)
                        {
                            LinkedListNode<BridafenCreep> swap = m_sortList.buffer[ i];
                            m_sortList.buffer[ i] = m_sortList.buffer[ j];
                            m_sortList.buffer[ j] = swap;
                        }
                    }
                    m_creepsList.AddFirst( m_sortList.buffer[ i]);
                }

                // The last slot holds the smallest value and goes in front; this also covers a
                // single creep, where the loop never runs.
                m_creepsList.AddFirst( m_sortList.buffer[ m_sortList.size- 1]);
            }
        }

    }
}
