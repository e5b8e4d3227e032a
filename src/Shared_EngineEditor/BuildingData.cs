/*
 * Editable data record for a building's display: a name, a display animation, two particle systems
 * and a vertical adjust that SetYAdjust derives from the animation frames.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class BuildingData : EditableDataObject
    {
        public static bool  s_useMedResVoxels = false;
        public string               m_name        = null;
        public SpriteAnimData       m_displayAnim = null;
        public int                  m_yAdjust     = 40;  // adjust for when the sprite has transparency on top

        // particle systems
        public ParticleSystemData   m_particleSystem1;
        public ParticleSystemData   m_particleSystem2;
        
        /// <summary>
        /// Takes the smallest bottom padding over all frames, then applies integer 3/4; e.g.
        /// paddings 12, 8 and 10 give 8*3/4 = 6. With no animation the current value is scaled
        /// instead, so 40 becomes 30.
        /// </summary>
        public virtual void SetYAdjust()
        {
            if(m_displayAnim != null)
            {
                AtlasSpriteData frameData = m_displayAnim.GetFrame(0);

                m_yAdjust = frameData.m_paddingBottom;
                for(int i = 1; i < m_displayAnim.m_numFrames; ++i)
                {
                    frameData = m_displayAnim.GetFrame(i);
                    if(frameData.m_paddingBottom < m_yAdjust)
                    {
                        m_yAdjust = frameData.m_paddingBottom;
                    }
                }
            }
            
            m_yAdjust *= 3;
            m_yAdjust /= 4;
        }
    }
}
