/*
 * Lets legacy Animation components under this object pause and resume along with the base Mecanim
 * pause. SetupPause records the speed of every animation state once. SetupPrePause sets each
 * state's speed to zero, and LoadPostPause writes the recorded speeds back. Each override calls
 * its base first, so the base pause work runs before these steps.
 */
using UnityEngine;

public abstract class CPauseAnimation : CPauseMecanim
{
    public class CPausableAnim
    {
        public Animation m_anim = null;

        public float[] m_speeds = null;
    }

    private CPausableAnim[] m_pausableAnims = null;

    protected override void SetupPause()
    {
        base.SetupPause();

        Animation[] anims = GetComponentsInChildren<Animation>();

        int i = 0;

        if(anims != null && anims.Length > 0)
        {
            m_pausableAnims = new CPausableAnim[anims.Length];

            for(int a = 0; a < m_pausableAnims.Length; a++)
            {
                m_pausableAnims[a] = new CPausableAnim();
                m_pausableAnims[a].m_anim = anims[a];

                // One slot per clip. LoadPostPause relies on the Animation listing its states in
                // the same order each time, so index i maps back to the same state's speed.
                m_pausableAnims[a].m_speeds = new float[m_pausableAnims[a].m_anim.GetClipCount()];

                i = 0;

                foreach(AnimationState state in m_pausableAnims[a].m_anim)
                {
                    m_pausableAnims[a].m_speeds[i] = state.speed;
                    i++;
                }
            }
        }
    }
    
    protected override void SetupPrePause()
    {
        base.SetupPrePause();

        // Null when SetupPause found no Animation or has not run yet; in that case pausing does
        // only the base work.
        if(m_pausableAnims != null && m_pausableAnims.Length > 0)
        {
            for(int a = 0; a < m_pausableAnims.Length; a++)
            {
                foreach(AnimationState state in m_pausableAnims[a].m_anim)
                {
                    state.speed = 0;
                }
            }
        }
    }

    protected override void LoadPostPause()
    {
        base.LoadPostPause();

        if(m_pausableAnims != null && m_pausableAnims.Length > 0)
        {
            int i = 0;

            for(int a = 0; a < m_pausableAnims.Length; a++)
            {
                i = 0;

                foreach(AnimationState state in m_pausableAnims[a].m_anim)
                {
                    state.speed = m_pausableAnims[a].m_speeds[i];
                    i++;
                }
            }
        }
    }
}
