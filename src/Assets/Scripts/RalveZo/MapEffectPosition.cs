/*
 * Runs one particle effect at a map position, optionally stretched toward a second position.
 * StartEffect kills any running system and creates a new one through the shared particle manager;
 * StopEffect kills the running system.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class MapEffectPosition : EditableDataObject
    {
        public ParticleSystemData m_particleSystem;

        public MapRadius m_mapPosition;
        public MapRadius m_mapPosition2;
        public override bool Registerable
        {
            get
            {
                return true;
            }
        }
        private ParticleSystem2DManager.ParticleSystemPointer m_runningSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();

        public void StartEffect()
        {
            if (m_runningSystemPointer.m_system != null)
            {
                m_runningSystemPointer.m_system.StopAndKillParticles();
            }
            ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_particleSystem, m_runningSystemPointer, null, m_mapPosition.m_position.ToVector2(), 0);
            // With a second position the system spans from the first position to the second; from
            // (0,0) to (30,40) that is length 50 and direction (0.6, 0.8).
            if (m_mapPosition2 != null)
            {
                Vector2 d = m_mapPosition2.m_position.ToVector2() - m_mapPosition.m_position.ToVector2();
                m_runningSystemPointer.m_system.m_length = d.magnitude;
                m_runningSystemPointer.m_system.m_direction = d.normalized;
            }
        }

        public void StopEffect()
        {
            // The pointer keeps its system after stopping, and StartEffect kills it again before
            // creating a new one.
            if (m_runningSystemPointer.m_system != null)
            {
                m_runningSystemPointer.m_system.StopAndKillParticles();
            }
        }
    }
}
