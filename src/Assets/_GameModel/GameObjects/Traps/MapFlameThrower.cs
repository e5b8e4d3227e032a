/*
 * A map event that shoots flame particles along up to four fixed directions and applies a status
 * effect to creeps near those lines. InitDisplay creates the device sprite plus a
 * MapFlameThrowerHandler that points back at this object. Prime arms the device, and Toggle only
 * acts once armed: it subscribes BeginFire to the sprite's animation-complete callback and plays
 * the device animation. BeginFire passes the effect time to the handler, which calls Fire once and
 * then calls CheckCollisions each tick until its timer runs out and it calls Reset(true).
 * m_creepWaitToShoot makes a creep immune again until the status effect's duration has passed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RalveZo
{
	public class MapFlameThrower : MapEvent
	{
		private const float c_objSortFudge = -20f;
		/// <summary>
		/// A creep within 40 units of a direction's line is hit; the line ends are also pulled in
		/// by 40 units for the distance test.
		/// </summary>
		private const float c_lineWidth = 40f;
		public MapRadius m_positionRadius;
		public EngineData.SpriteAnimData m_deviceAnim;
		public EngineData.ParticleSystemData m_effect;
		public float m_effectTime;
		public EditorSoundSelect m_attackSFX;
		public EditorSoundSelect m_startAttackSFX;
		public StatusEffectData m_statusEffect;
		public Fixed32 m_statusValue;
		/// <summary>
		/// Bit i enables c_directions[i]; only bits 0 to 3 are read, so 0b0101 fires directions 0
		/// and 2.
		/// </summary>
		public byte m_attackDirections; // direction flag bits
		private IMAnimatedSprite m_deviceSprite;
		private GameObject m_deviceObject;
		/// <summary>
		/// Maps a creep number to the game clock time before which CheckCollisions ignores that
		/// creep.
		/// </summary>
		private Dictionary<int, FixedPoint> m_creepWaitToShoot = new Dictionary<int, FixedPoint>();
		private MapFlameThrowerHandler m_handler;
		private bool m_active;
		/// <summary>
		/// Unit-length direction vectors in two opposite pairs: 0 with 2, and 1 with 3.
		/// </summary>
		private Vector3[] c_directions = new Vector3[4]{new Vector3(-0.93969f,-0.34202f,0.0f),
			new Vector3(-0.66913f,0.74314f,0.0f),
			new Vector3(0.93969f,0.34202f,0.0f),
			new Vector3(0.66913f,-0.74314f,0.0f)};
		
		public override void InitDisplay(Transform parent, int index) {
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position.ToVector2(), -1);
			m_deviceObject = new GameObject();
			m_deviceObject.name = "SwitchObject_" + index;
			m_deviceSprite = m_deviceObject.AddComponent<IMAnimatedSprite>();
			m_deviceObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			// The handler sits on the device object and calls back into this flamethrower for
			// firing and collision checks.
			m_handler = m_deviceObject.AddComponent<MapFlameThrowerHandler>();
			m_handler.m_flameThrower = this;
			m_deviceSprite.transform.localPosition = pos;
			m_deviceSprite.PlayAnim(m_deviceAnim);
			m_deviceSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
			m_deviceSprite.Depth = -1;
		}
		
		public override void Toggle() {
			// Does nothing until Prime has set m_active; Reset clears it and removes the BeginFire
			// subscription again.
			if (m_active) {
				m_deviceSprite.AnimationCompleteCB += BeginFire;
				m_deviceSprite.PlayAnim(m_deviceAnim,FixedPoint.One);
			}
		}
		
		public void BeginFire() {
			m_handler.Activate(m_effectTime);
		}
		
		public void Fire() {
			if (m_effect != null) {
				// One particle system is created per enabled direction bit.
				for (int i = 0; i < c_directions.Length; ++i) {
					if ((m_attackDirections & (1 << i)) != 0) {
						Vector3 tileDirection = c_directions[i];
						Vector3 pos = m_positionRadius.m_position.ToVector3();
						pos.z = 0.0f;
						ParticleSystem2DManager.ParticleSystem particles = ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_effect, null, null, pos);
						if (particles != null) {
							particles.m_direction = tileDirection;
							// The visible length equals the radius, matching the line length that
							// CheckCollisions tests.
							particles.m_length = m_positionRadius.m_radius.ToFloat();
							// The depth delegate is cached in a static field on first use and then
							// shared by every instance.
							if (s_particleYToZdelegate == null)
							{
								s_particleYToZdelegate = BridafenGameBoard.s_gameBoard.BoardYtoZNonStatic;
							}
							particles.m_boardYtoZDelegate = s_particleYToZdelegate;
						}
					}
				}
			}
		}
		
		public void CheckCollisions() {
			if (m_statusEffect != null) { // If we don't have a status effect, we won't be doing anything to the creeps. We also don't want to allow lots of damage from firing continuously.
				Fixed32 dangerZone = m_positionRadius.m_radius * m_positionRadius.m_radius;
				for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; ++i) {
					BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
					FixedPoint waitTime;
					// Skips creeps whose wait time is still ahead of the game clock.
					if (m_creepWaitToShoot.TryGetValue(creep.CreepNum, out waitTime) && waitTime > BridafenGameBoard.s_gameBoard.GameClock) {
						continue;
					}
					Fixed2 creepPos = creep.m_currPos;
					Vector3 hitPosition = creepPos.ToVector3();
					// A coarse circle test around the device comes before the per-direction line
					// tests.
					if (Fixed2.DistanceSq(creepPos,m_positionRadius.m_position) <= dangerZone) {
						for (int d = 0; d < c_directions.Length; ++d) {
							if ((m_attackDirections & (1 << d)) != 0) {
								Vector3 dirVector = c_directions[d];
								Vector3 position = m_positionRadius.m_position.ToVector3();
								position.z = 0.0f;
								Vector3 lineEnd = position + dirVector * m_positionRadius.m_radius.ToFloat();
								Vector3 startWidth = position + dirVector * c_lineWidth;
								Vector3 endWidth = lineEnd - dirVector * c_lineWidth;
								// dirVector is unit length, so the dot product is the distance
								// along the line. For example, radius 200 and projection 100 give
								// lerp 0.5, which measures distance to the line's midpoint. Below
								// 0 the distance is measured to startWidth, and above 1 to
								// endWidth.
								float unclampedLerp = Vector3.Dot(hitPosition - position,dirVector);
								float lerp = unclampedLerp / m_positionRadius.m_radius.ToFloat();
								float dist = lerp < 0.0f ? Vector3.Distance(startWidth,hitPosition) :
									lerp > 1.0f ? Vector3.Distance(endWidth,hitPosition) :
									Vector3.Distance(position + lerp * (lineEnd - position),hitPosition);
								// Records the immunity time, applies the effect and breaks, so a
								// creep is affected at most once per call even when several
								// directions reach it.
								if (dist < c_lineWidth) {
									m_creepWaitToShoot[creep.CreepNum] = BridafenGameBoard.s_gameBoard.GameClock + m_statusEffect.m_duration;
									creep.StatusEffected(m_statusEffect,m_statusValue,FixedPoint.One);
									break;
								}
							}
						}
					}
				}
			}
		}
		
		private static ParticleSystem2DManager.BoardYtoZDelegate s_particleYToZdelegate = null;
	
		/// <summary>
		/// Arms the device for the next Toggle and spawns the global build particle effect at the
		/// device.
		/// </summary>
		public override void Prime() {
			m_active = true;
			
			if (m_deviceObject != null)
			{
				Vector3 pos = m_deviceObject.transform.localPosition;
				pos.z = 0f;
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubeBuiltParticleSystem,
				                                                               null, null, pos);
			}
		}

		public override void Unload() {
			if (m_deviceObject != null) {
				GameObject.Destroy(m_deviceObject);
			}
		}
		
		/// <summary>
		/// A cool-down after an active firing plays the device animation with NegativeOne;
		/// otherwise the sprite snaps to frame 0.
		/// </summary>
		public override void Reset(bool coolDown = false) {
			bool wasActive = m_active;
			m_active = false;
			m_creepWaitToShoot.Clear();
			if (m_deviceSprite != null) {
				m_deviceSprite.AnimationCompleteCB -= BeginFire;
				if (coolDown && wasActive) {
					m_deviceSprite.PlayAnim(m_deviceAnim,FixedPoint.NegativeOne);
				} else {
					m_deviceSprite.SetFrame(0);
				}
			}
			if (m_handler != null) {
				m_handler.Deactivate();
				// Only a full reset re-registers the handler with the board. The handler's own
				// timeout calls Reset(true), which never adds it.
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
}
