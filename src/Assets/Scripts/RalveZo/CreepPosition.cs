/*
 * One authored creep spawn inside a wave. PostLoad splits the editor offset into a spawn-time
 * offset (y) and a curve offset (x), clears the spawned flag, and starts the active path as the
 * authored path. The wave set may later swap in an alternative path.
 */
using DataEditor;
using UnityEngine;

namespace RalveZo
{
    public class CreepPosition : EditableDataObject
    {
        public Fixed2 m_positionOffset;
        public CreepPath m_path;
        public CreepPath m_activePath;

        public bool m_spawned;

        public CreepCharacterData m_creepDef;

        public enum CreepType
        {
            kSmallFlyer,
            kBigFlyer,
            kCrawler1,
            kCrawler2,
            kCrawler3,
            kMelee1,
            kMelee2,
            kArcher,
            kHealer,
            kCaster1,
            kCaster2,
            kSubBoss1,
            kSubBoss2,
            kBoss
        };

        public CreepType m_creepType;

        public FixedPoint m_timeOffset;
        public FixedPoint m_curveOffset;

        public override void PostLoad (Transform parent)
        {
            base.PostLoad(parent);

            m_timeOffset = m_positionOffset.y;
            m_curveOffset = m_positionOffset.x;
            m_spawned = false;

            m_activePath = m_path;
        }
    }
}
