using System.Collections.Generic;
using UnityEngine;

namespace EngineData
{
    /// <summary>
    /// Data asset for one particle effect; its emitters come from its child objects.
    /// </summary>
    public class ParticleSystemData : DataEditor.EditableDataObject
    {
        public List<ParticleEmitterData> m_emitters;

        public override bool Registerable
        {
            get { return true; }
        }

        /// <summary>
        /// Emitters are gathered before base.PostLoad runs. ParticleSystem.Start pairs pooled
        /// emitters with this list by index.
        /// </summary>
        public override void PostLoad(Transform parent)
        {
            m_emitters = GetChildrenOfType<ParticleEmitterData>();
            base.PostLoad(parent);
        }
    }
}

namespace EngineData
{
    public class ParticleEmitterData : DataEditor.EditableDataObject
    {
        public Vector3          m_pos;
        public float            m_angle; // degrees
        public float            m_cosAngle;  // for velocity dir rotation
        public float            m_sinAngle;
        public SpriteAnimData   m_particleAnim;
        public Vector2          m_startDelay; // emitter delay from event trigger
        /// <summary>
        /// Only the y component is checked for zero at runtime.
        /// </summary>
        public Vector2          m_emitterLifetime; // 0 = infini
        public int              m_maxLifetimeParticles; // 0 = infini
        public Vector2          m_startLifetime; // per particle
        public Vector2          m_startSpeed;
        public Vector2          m_startAngle; // per particle
        public Vector2          m_angleSpeed; // per particle

        // pivot
        public enum Pivot
        {
            kCenter,
            kBottom,
        };
        public Pivot            m_pivot;

        public enum Coordinates
        {
            kWorld,
            kLocal,
            kWorldInheritVeolcity,
        };
        public Coordinates      m_coordinates;

        public enum EmitShape
        {
            kBox,
            kCone,
            kCircle,
            kRectangle,
            kLineSeg,
        };
        public EmitShape        m_emitShape;
        public bool             m_outDir; // shape dir: true = out, false = towards center
        public bool             m_faceDir; // rotate to point direction
        public Vector2          m_emitCone;
        public Vector3          m_emitBox;
        public Vector2          m_startSize;
        public Vector2          m_sizeOverLifeScale;
        /// <summary>
        /// Caps the curve-driven scale on each axis separately.
        /// </summary>
        public Vector2          m_sizeOverLifeMax;
        public AnimCurveData    m_sizeOverLife;
        /// <summary>
        /// Cast to int and drawn with an exclusive upper end, then wrapped by the animation's frame
        /// count.
        /// </summary>
        public Vector2          m_startFrame;
        public Vector2          m_numAnimLoops;
        public AnimCurveData    m_frameOverLife; // frame anim speed over lifetime, sets frame based on time (for those longer 3 frame, timed attack, anims)
        public ColorCurveData   m_colorOverLife;
        public float            m_gravity;
        /// <summary>
        /// Applied once per step without deltaTime, so 0.1 removes 10% of the speed every frame.
        /// </summary>
        public float            m_drag; // linear drag, should use it for smoke
        /// <summary>
        /// Particles per second. Each gap is 1 over a fresh draw from this range.
        /// </summary>
        public Vector2          m_emissionRate;

        /// <summary>
        /// Caches the trig for cone directions; edit m_angle after load and this must run again. 90
        /// degrees gives cos 0, sin 1.
        /// </summary>
        public override void PostLoad(Transform parent)
        {
            m_cosAngle = Mathf.Cos(m_angle*Mathf.Deg2Rad);
            m_sinAngle = Mathf.Sin(m_angle*Mathf.Deg2Rad);
        }
    }
}
