/*
 * Editable data record that gathers, in one place, references to sprite animations, particle
 * systems and two quest flags for map markers, world map spots, switches, rewards, victory effects
 * and hero powers. It has only public fields and no methods, so other code reads the fields
 * directly.
 */
using DataEditor;
using EngineData;
using UnityEngine;


namespace RalveZo
{
    public class GlobalAnimData : EditableDataObject
    {
        public SpriteAnimData m_coinAnim;
        public SpriteAnimData m_campDirtAnim;
        /// <summary>
        /// Fields with an explicit null initializer and fields without one both start as null,
        /// because they are reference-typed; the initializer changes nothing at runtime.
        /// </summary>
        public SpriteAnimData m_meleeSpotAnim            = null;
        public SpriteAnimData m_rangedSpotAnim           = null;
        public SpriteAnimData m_supportSpotAnim          = null;
        public SpriteAnimData m_inactiveSpotAnim         = null;
        public SpriteAnimData m_activeSpotAnim;
        public SpriteAnimData m_supportActiveSpotAnim    = null;
        public SpriteAnimData m_supportInactiveSpotAnim;
        public SpriteAnimData m_coveredSpotAnim          = null;
        public SpriteAnimData m_socialSpotAnim           = null;
        public SpriteAnimData m_worldMapAnim             = null;
        public SpriteAnimData m_worldMapAnimCleared      = null;
        public SpriteAnimData m_switchWireFrameAnim      = null;
        public SpriteAnimData m_switchAnim               = null;
        public SpriteAnimData m_goodSwitchPipAnim;
        public SpriteAnimData m_badSwitchPipAnim;
        public SpriteAnimData m_buttonSwitchPipAnim;
        public SpriteAnimData m_exclamationAnim;

        /// <summary>
        /// Two quest flag references sit among the visual assets and, like the rest, stay null
        /// until the data assigns them.
        /// </summary>
        public QuestFlagData  m_tutorialStepFlag         = null;
        public QuestFlagData  m_tutorialEvoDone          = null;

        // particle systems               
        public ParticleSystemData   m_testParticleSystem;
        /// <summary>
        /// Each particle system reference is independent, so m_victoryParticleSystem and
        /// m_victoryPS can point at different systems.
        /// </summary>
        public ParticleSystemData   m_fuseParticleSystem;
        public ParticleSystemData   m_evolveParticleSystem;
        public ParticleSystemData   m_behindParticleSystem;
        public ParticleSystemData   m_rewardParticleSystem;
        public ParticleSystemData   m_spawnHeroParticleSystem;
        public ParticleSystemData   m_cubeBuiltParticleSystem;
        public ParticleSystemData   m_cubesEarnedParticleSystem;
        public ParticleSystemData   m_levelUpParticleSystem;
        public ParticleSystemData   m_victoryParticleSystem;
        public ParticleSystemData   m_cardAwardedParticleSystem;
        public ParticleSystemData   m_victoryPS;
        public ParticleSystemData   m_flawlessPS;

        /// <summary>
        /// One particle system per power, ten fields in all, each set separately.
        /// </summary>
        public ParticleSystemData m_burstPower;
        public ParticleSystemData m_bubblePower;
        public ParticleSystemData m_reflectPower;
        public ParticleSystemData m_tauntPower;
        public ParticleSystemData m_teleportPower;
        public ParticleSystemData m_mirrorPower;
        public ParticleSystemData m_cloakPower;
        public ParticleSystemData m_auraPower;
        public ParticleSystemData m_priorityPower;
        public ParticleSystemData m_aoePower;

        /// <summary>
        /// Particle system for UI spots, kept separate from the map spot animations above.
        /// </summary>
        public ParticleSystemData m_uiSpotParticleSystem;
    }
}
