/*
 * A trap on a placement spot that, when toggled, applies a status effect to the spot's occupant,
 * spawns a particle effect and plays sounds. InitDisplay creates the trap sprite. Toggle calls
 * ActivateTrap directly, and Reset only rewinds the sprite to frame 0 on a full reset.
 */
using UnityEngine;

namespace RalveZo
{
	public class SpotTrap : MapEvent
	{
		private const float c_objSortFudge = -20.0f;
		private const float c_trapEffectLineDist = 10.0f; // Distance to extend the effect lines away from the trap itself.
		public PlacementSpot m_targetSpot;
		public EngineData.SpriteAnimData m_trapAnim;
		public StatusEffectData m_statusEffect;
		public FixedPoint m_statusValue;
		public EngineData.ParticleSystemData m_effect;
		public float m_effectTime;
		public EditorSoundSelect m_attackSFX;
		public EditorSoundSelect m_startAttackSound;
		private GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;
		/// <summary>
		/// Vector3.forward is (0, 0, 1), so the particle direction points along z rather than
		/// across the board.
		/// </summary>
		private UnityEngine.Vector3 c_trapEffectDir = Vector3.forward;

		public override void InitDisplay(Transform parent, int index) {
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_targetSpot.m_position, -1);
			m_attachedObject = new GameObject();
			m_attachedObject.name = "SwitchObject_" + index;
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			m_attachedObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_trapAnim);
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
		}
		
		public void ActivateTrap() {
			if (m_targetSpot != null && m_targetSpot.m_occupied != null) {
				// Only an occupied spot gets the status effect; particles and sounds play either
				// way.
				m_targetSpot.m_occupied.StatusEffected(m_statusEffect,m_statusValue,FixedPoint.One);
			}
			// Add the particles!
			if (m_effect != null) {
				Vector3 dir = c_trapEffectDir;
				// The 2D spot position becomes a Vector3, and z is then cleared explicitly.
				Vector3 pos = m_targetSpot.m_position.ToVector2();
				pos.z = 0.0f;
				ParticleSystem2DManager.ParticleSystem particles = ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_effect, null, null, pos);
				if (particles != null) {
					particles.m_direction = dir;
					particles.m_length = c_trapEffectLineDist;
					// The depth delegate is cached in a static field on first use and shared by
					// every SpotTrap.
					if (s_particleYToZdelegate == null)
					{
						s_particleYToZdelegate = BridafenGameBoard.s_gameBoard.BoardYtoZNonStatic;
					}
					particles.m_boardYtoZDelegate = s_particleYToZdelegate;
				}
				// every emitter will have the effects range increased
				for (int i = 0; i < m_effect.m_emitters.Count; ++i)
				{
					// Changes the emitters in the shared effect data, so every later use of
					// m_effect gets this lifetime.
					m_effect.m_emitters[i].m_startLifetime = new Vector2(m_effectTime, m_effectTime);
				}
			}
			if (m_startAttackSound != null)
			{
				m_startAttackSound.Play();
			}
			if (m_attackSFX != null)
			{
				// The loop count is the effect time truncated, e.g. 3.7 gives 3.
				m_attackSFX.m_loopCount = (int)m_effectTime;
				m_attackSFX.Play ();
			}
		}

		private static ParticleSystem2DManager.BoardYtoZDelegate s_particleYToZdelegate = null;
		
		public override void Toggle() {
			ActivateTrap();
		}
		
		public override void Unload() {
			if (m_attachedObject != null) {
				GameObject.Destroy(m_attachedObject);
			}
		}

		public override void Reset(bool coolDown = false)
		{
			if (m_attachedSprite != null) {
				// A cool-down reset leaves the sprite as it is.
				if (!coolDown) {
					m_attachedSprite.SetFrame(0);
				}
			}

		}
	}
}
