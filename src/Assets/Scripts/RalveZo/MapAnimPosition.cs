/*
 * Places one sprite animation on the map. Play builds a child object at the map position with a
 * depth-sorted animated sprite. Stop freezes the sprite by zeroing its rate, and Unload destroys
 * the object.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class MapAnimPosition : EditableDataObject
    {
        public SpriteAnimData m_animation;

        public MapRadius m_mapPosition;
        public float m_sortFudge;

        IMAnimatedSprite m_sprite;
        private ParticleSystem2DManager.ParticleSystem m_runningSystem;

        public
        void Play(GameObject parent)
        {
            GameObject gameObj = new GameObject( m_nodeName);
            CUtilFunctions.ParentAndZeroTransforms(gameObj, parent);
            gameObj.transform.localPosition = m_mapPosition.m_position.ToVector2();
            m_sprite = gameObj.AddComponent<IMAnimatedSprite>();

            // Depth comes from the world position after parenting, plus the authored fudge value.
            m_sprite.m_sortDepth = BuildingUI.BuildingPosToDepth( m_sprite.transform.position) + m_sortFudge;
            m_sprite.PlayAnim( m_animation, FixedPoint.One);
            m_sprite.AutoSort = true;
        }

        public void Stop()
        {
            if( m_sprite != null)
            {
                m_sprite.m_animRate = FixedPoint.Zero;
            }
        }

        public override void Unload()
        {
            base.Unload();
            // Clearing the reference makes a second Unload do nothing.
            if( m_sprite != null)
            {
                m_sprite.gameObject.SetActive(false);
                m_sprite.AutoSort = false;
                GameObject.Destroy(m_sprite.gameObject);
                m_sprite = null;
            }
        }
    }
}
