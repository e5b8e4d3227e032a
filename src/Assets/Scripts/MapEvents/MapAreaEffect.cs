/*
 * Applies a status effect to ground creeps on one path while they are between two points on it.
 * InitDisplay finds where each MapRadius meets the path as a segment index and T, orders the two
 * into start and end, and creates a GameObject with an UntimedEventHandler and, optionally, an
 * animated sprite. While active, TickUpdate tests each creep's path position against that span and
 * applies the effect, recording per creep the game-clock time when the effect expires. Toggle and
 * Reset drive the active flag, the handler and the animation from m_startType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalveZo
{
	public class MapAreaEffect : MapPassiveEvent
	{
		public enum StartType
		{
			kStartActive, kStartInactive,
		}

		public CreepPath m_path;
		public StatusEffectData m_statusEffect;
		public FixedPoint m_statusValue;
		public MapRadius m_point0;
		public MapRadius m_point1;
		public MapAreaEffect.StartType m_startType;

		public MapRadius m_visualLocation;
		public EngineData.SpriteAnimData m_effectAnim;

		/// <summary>
		/// Offset added to the sort depth derived from the sprite's board Y.
		/// </summary>
		private const float c_objSortFudge = -20.0f;
		/// <summary>
		/// Starts true; Reset sets it from m_startType.
		/// </summary>
		private bool m_active = true;

		/// <summary>
		/// The span between start and end is filled by InitDisplay, and a creep counts as inside
		/// only when it is strictly after the start and strictly before the end.
		/// </summary>
		private int startSegmentIndex;
		private FixedPoint startSegmentT;
		private int endSegmentIndex;
		private FixedPoint endSegmentT;

		private GameObject m_attachedObject;
		private IMAnimatedSprite m_effectSprite;
		private UntimedEventHandler m_handler;

		/// <summary>
		/// Maps a creep number to the game-clock time when its applied effect runs out; Reset
		/// clears it.
		/// </summary>
		private Dictionary<int, FixedPoint> m_creepWaitToShoot = new Dictionary<int, FixedPoint>();

		public MapAreaEffect()
		{
		}

		public override void InitDisplay(UnityEngine.Transform parent, int index)
		{
			// Guard so a second call creates no second object or handler.
			if (m_initialized)
			{
				return;
			}
			
			m_initialized = true;
			
			int segIndex = 0;
			FixedPoint segT = FixedPoint.Zero;
			pathRadIntersection(m_path, m_point0, out startSegmentIndex, out startSegmentT, true);
			pathRadIntersection(m_path, m_point1, out segIndex, out segT, true);
			
			// Compares the segment index first and T second, so the start is the earlier point
			// along the path. For point0 at (3, 0.2) and point1 at (1, 0.8), the start becomes (1,
			// 0.8) and the end (3, 0.2).
			if(startSegmentIndex > segIndex || (startSegmentIndex == segIndex && startSegmentT > segT))
			{
				endSegmentIndex = startSegmentIndex;
				endSegmentT = startSegmentT;
				
				startSegmentIndex = segIndex;
				startSegmentT = segT;
			}
			else
			{
				endSegmentIndex = segIndex;
				endSegmentT = segT;
			}
			
			
			m_attachedObject = new GameObject();
			m_attachedObject.name = "AreaEffectObject_" + index.ToString();

			m_handler = m_attachedObject.AddComponent<UntimedEventHandler>();
			m_handler.m_event = this;

			if (m_effectAnim != null && m_visualLocation != null)
			{
				Vector3 worldPos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_visualLocation.m_position, -1.0f);
				
				m_effectSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
				
				CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
				
				worldPos.z = 900.0f;
				m_effectSprite.transform.localPosition = worldPos;
				
				m_effectSprite.PlayAnim(m_effectAnim, FixedPoint.Zero);
				m_effectSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(worldPos.y) + c_objSortFudge;
				m_effectSprite.Depth = -1;
			}
		}

		/// <summary>
		/// Walks the path from its beginning with a fresh PathingInfo in steps of 10. The first
		/// loop stops at the first sample whose squared distance is under radius squared. With
		/// findCenter, it keeps stepping while each sample is still inside and closer, and stops at
		/// the first sample that is not, so it returns a locally closest sample. If no sample
		/// enters the radius before the path ends, it returns index 0 and T 0.
		/// </summary>
		protected void pathRadIntersection(BezierPath2D path, MapRadius rad, out int segmentIndex, out FixedPoint segmentT, bool findCenter = true)
		{
			PathingInfo pathInfo = new PathingInfo();
			BezierPath2D pathSeg = path;

			FixedPoint atT = FixedPoint.Zero;
			int atIndex = 0;
			bool inside = true;

			pathInfo.m_endReached = false;

			Fixed32 minDist = Fixed32.Zero;
			// Squared so it compares directly with DistanceSq; a radius of 5 gives 25.
			Fixed32 maxDist = ((Fixed32)rad.m_radius * (Fixed32)rad.m_radius);

			// enter the inside of the radius
			while (inside && !pathInfo.m_endReached)
			{
				pathSeg = pathSeg.GetNextPoint(pathInfo, (FixedPoint)10);
				Fixed32 dist = Fixed2.DistanceSq(pathInfo.m_point, rad.m_position);

				if (dist < maxDist)
				{
					minDist = dist;

					atT = pathInfo.m_segmentT;
					atIndex = pathInfo.m_currentSegmentIndex;
					inside = false;
				}
			}

			// go as far inside as you can
			if (!inside && findCenter)
			{
				bool breakSearch = false;

				while (!breakSearch && !pathInfo.m_endReached)
				{
					pathSeg = pathSeg.GetNextPoint(pathInfo, (FixedPoint)10);
					Fixed32 dist = Fixed2.DistanceSq(pathInfo.m_point, rad.m_position);

					if (dist < maxDist && dist < minDist)
					{
						minDist = dist;

						atT = pathInfo.m_segmentT;
						atIndex = pathInfo.m_currentSegmentIndex;
					}
					else
					{
						breakSearch = true;
					}
				}
			}

			segmentIndex = atIndex;
			segmentT = atT;
		}

		public override void TickUpdate()
		{
			if(!m_active)
			{
				return;
			}

			// we don't use distance movement, but we use segments!
			for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; i++)
			{
				BridafenCreep target = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
				
				// Flying creeps and creeps on other paths are never affected.
				if (target.m_pathWalkerCharacterData.m_isFlyer)
				{
					continue;
				}

				if (target.m_path != m_path)
				{
					continue;
				}

				FixedPoint waitTime;
				// A creep is skipped only while its recorded time is still ahead and it still
				// carries the effect. If the effect is gone early, the creep is affected again at
				// once.
				if (m_creepWaitToShoot.TryGetValue(target.CreepNum, out waitTime) &&
				    waitTime > BridafenGameBoard.s_gameBoard.GameClock)
				{
					if (target.ContainsStatusEffect(m_statusEffect))
					{
						continue;
					}
				}

				bool inArea = false;
				// For a start of (2, 0.5) and an end of (4, 0.3), a creep at segment 3 with any T
				// is inside, (4, 0.2) is inside, (2, 0.6) is inside and (2, 0.4) is outside.
				if (target.m_pathingInfo.m_currentSegmentIndex > startSegmentIndex)
				{
					if (target.m_pathingInfo.m_currentSegmentIndex < endSegmentIndex)
					{
						inArea = true;
					}

					if (!inArea && target.m_pathingInfo.m_currentSegmentIndex == endSegmentIndex &&
						target.m_pathingInfo.m_segmentT < endSegmentT)
					{
						inArea = true;
					}
				}
				else if (target.m_pathingInfo.m_currentSegmentIndex == startSegmentIndex &&
				         target.m_pathingInfo.m_segmentT > startSegmentT)
				{
					if (target.m_pathingInfo.m_currentSegmentIndex < endSegmentIndex)
					{
						inArea = true;
					}

					if (!inArea && target.m_pathingInfo.m_currentSegmentIndex == endSegmentIndex &&
						target.m_pathingInfo.m_segmentT < endSegmentT)
					{
						
						inArea = true;
					}					
				}

				if (inArea)
				{
					// Records the expiry time and then applies the effect, with m_statusValue as
					// the value and a magnitude of One.
					m_creepWaitToShoot[target.CreepNum] = BridafenGameBoard.s_gameBoard.GameClock + m_statusEffect.m_duration;
					target.StatusEffected(m_statusEffect, (Fixed32)m_statusValue, FixedPoint.One);
				}
			}
		}

		public override void Unload()
		{
			if (m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
			}
		}

		public override void Toggle()
		{
			// The sign follows the state before the flip. Leaving the start state plays the
			// animation forward (+1), and returning to the start state plays it backward (-1), for
			// both start types.
			if (m_effectAnim != null && m_visualLocation != null)
			{
				FixedPoint magnitude = FixedPoint.One;
				
				switch (m_startType)
				{
					case MapAreaEffect.StartType.kStartInactive:
					{
						if(m_active)
						{
							magnitude = -FixedPoint.One;
						}
						else
						{
							magnitude = FixedPoint.One;
						}
						
						break;
					}
					
					default:
					{
						m_handler.Activate();
						
						if(m_active)
						{
							magnitude = FixedPoint.One;
						}
						else
						{
							magnitude = -FixedPoint.One;
						}

						break;
					}
				}
				
				m_effectSprite.PlayAnim(m_effectAnim, magnitude);
			}

			// Flipped only after the animation choice, which reads the old value.
			m_active = !m_active;
			
			if (m_handler != null)
			{
				if (m_active)
				{
					m_handler.Activate();
				}
				else
				{
					m_handler.Deactivate();
				}
			}
		}

		public override void Reset(bool coolDown = false)
		{
			// Clears every creep's wait time, so all creeps in the span are affected on the next
			// active tick.
			m_creepWaitToShoot.Clear();

			if (m_handler != null)
			{
				// A cooldown reset skips registration, and the Contains check keeps the handler
				// from being listed twice on the board.
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler))
				{
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
				
				switch (m_startType)
				{
				case MapAreaEffect.StartType.kStartInactive:
					m_handler.Deactivate();
					break;
					
				default:
					m_handler.Activate();
					break;
				}
			}
			
			if (m_effectAnim != null && m_visualLocation != null)
			{
				// On a cooldown reset, the animation plays backward only when the effect is away
				// from its start state. A full reset plays it with magnitude zero instead.
				if(coolDown)
				{
					bool needsToCoolDown = false;

					switch (m_startType)
					{
						case MapAreaEffect.StartType.kStartInactive:
						{
							if(m_active)
							{
								needsToCoolDown = true;
							}
							
							break;
						}
						
						default:
						{
							if(!m_active)
							{
								needsToCoolDown = true;
							}
							
							break;
						}
					}

					if(needsToCoolDown)
					{
						m_effectSprite.PlayAnim(m_effectAnim, -FixedPoint.One);
					}
				}
				else
				{
					m_effectSprite.PlayAnim(m_effectAnim, FixedPoint.Zero);
				}
			}
			
			// m_active is restored last because the cooldown check above reads its value before
			// the reset.
			switch (m_startType)
			{
				case MapAreaEffect.StartType.kStartInactive:
				{
					m_active = false;
					break;
				}

				default:
				{
					m_active = true;
					break;
				}
			}
		}
	}
}
