/*
 * A map event that switches creeps between a primary and an alternative creep path, with a bridge
 * sprite that shows while the event is active. InitDisplay places the sprite and walks the primary
 * path in steps of 10 to find where it first enters the danger zone, keeping that point's segment
 * parameter as the turn-back point. Toggle flips the active flag and shows or hides the sprite. It
 * then damages every active creep inside the danger zone and moves creeps still before the
 * turn-back point onto the alternative path when that path has become the active one.
 * GetActivePath turns the flag and toggle type into a path, and Reset restores the starting state.
 */
using UnityEngine;

namespace RalveZo
{
	public class MapAlternativePath : MapEvent
	{
		/// <summary>
		/// Added to the depth from BoardYtoZ, so the sprite's sort depth is 20 below that of its
		/// board row.
		/// </summary>
		private const float c_objSortFudge = -20f;
		public enum ToggleType
		{
			kPrimaryWhenActive,
			kPrimaryWhenInactive
		}
		public enum StartType
		{
			kStartActive,
			kStartInactive
		}
		public CreepPath m_primaryPath;
		public CreepPath m_alternativePath;
		public MapRadius m_dangerZone;
		public EditorSoundSelect m_explodeSound;
		public Color32[] m_voxelColors;
		public Color32[] m_voxelPositions;
		public ToggleType m_toggleType;
		public StartType m_startType;
		public EngineData.SpriteAnimData m_bridgeAnim;
		public MapRadius m_bridgePosition;
		public float m_voxelScale = 1.0f;

		private GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;
		private bool m_active;
		/// <summary>
		/// Segment parameter of the first sampled primary-path point inside the danger zone; it
		/// stays zero when no sample falls inside, so only creeps at segmentT &lt;= 0 can be
		/// redirected.
		/// </summary>
		private FixedPoint m_turnBackPoint = FixedPoint.Zero;

		public override void InitDisplay(Transform parent, int index)
		{
			// Display setup runs once per instance; later calls keep the existing sprite.
			if (m_initialized)
			{
				return;
			}

			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_bridgePosition.m_position, -1);


			m_attachedObject = new GameObject();
			m_attachedObject.name = "AlternativePathObject_" + index;
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			m_attachedObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_bridgeAnim);
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
			m_attachedSprite.Depth = -1;

			// The initial active state comes from the start type; Reset uses the same rule.
			m_active = m_startType == StartType.kStartActive;

			// determine if the primary path should change at a certain point because it crosses the danger zone
			PathingInfo pathInfo = new PathingInfo();
			BezierPath2D primaryPath = m_primaryPath;
			bool moreSegments = true;
			// Distances are compared squared, so a radius of 5 gives a threshold of 25 against
			// DistanceSq.
			Fixed32 dangerZone = m_dangerZone.m_radius * m_dangerZone.m_radius;
			// Stops at the first sample inside the zone or when the path reports its end.
			while (moreSegments && !pathInfo.m_endReached) {
				// GetNextPoint advances pathInfo and returns the path to keep sampling from, so
				// the walk can continue onto following segments.
				primaryPath = primaryPath.GetNextPoint(pathInfo, 10);
				Fixed32 distSqr = Fixed2.DistanceSq(pathInfo.m_point,m_dangerZone.m_position);
				if (distSqr < dangerZone) {
					m_turnBackPoint = pathInfo.m_segmentT;
					moreSegments = false;
				}
			}
		}

		public override void Toggle()
		{
			m_active = !m_active;
			if (m_explodeSound != null)
			{
				m_explodeSound.Play();
			}


			// The bridge sprite is visible exactly while m_active is true.
			if(!m_active)
			{
				if (m_attachedObject != null) {
					m_attachedObject.SetActive(false);
				}
			} else {
				if (m_attachedObject != null) {
					m_attachedObject.SetActive(true);
				}
			}
			// now do something with all the creeps on the bridge
			Fixed32 dangerZone = m_dangerZone.m_radius * m_dangerZone.m_radius;
			for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; ++i) {
				BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
				Fixed32 distCreep = Fixed2.DistanceSq(creep.m_currPos,m_dangerZone.m_position);
				if (distCreep < dangerZone)
				{
					Fixed2 damageDirection = creep.m_currPos - m_dangerZone.m_position;
					FixedPoint fixedDir = FixedPoint.One;
					// Damage is twice the creep's current health, e.g. health 30 gives 60.
					Fixed32 damage = creep.m_health * Fixed32.Two;
					creep.Damaged(damage, damageDirection, null, fixedDir, false, true, FixedPoint.One);
				}
				// GetActivePath reads m_active after the flip, so creeps are redirected only when
				// this toggle made the alternative path active, and only if they are on the
				// primary path and have not passed the turn-back point.
				if (GetActivePath() == m_alternativePath && creep.m_path == m_primaryPath && creep.m_pathingInfo.m_segmentT <= m_turnBackPoint) {
					creep.TakeAlternativePath(m_alternativePath);
				}
			}
		}

		/// <summary>
		/// Active with kPrimaryWhenActive gives the primary path, inactive gives the alternative;
		/// kPrimaryWhenInactive reverses both cases.
		/// </summary>
		public CreepPath GetActivePath() {
			if (m_active) {
				return m_toggleType == ToggleType.kPrimaryWhenActive ? m_primaryPath : m_alternativePath;
			} else {
				return m_toggleType == ToggleType.kPrimaryWhenActive ? m_alternativePath : m_primaryPath;
			}
		}

		public override void Unload()
		{
			if (m_attachedObject != null) {
				GameObject.Destroy(m_attachedObject);
			}
		}

		public override void Reset(bool coolDown = false)
		{
			m_active = m_startType == StartType.kStartActive;

			if (m_attachedObject != null) {
				m_attachedObject.SetActive(m_active);
			}
		}
	}
}
