/*
 * A placement spot for melee heroes. It adds a radius and a bitmask of allowed attack directions:
 * bit 0 is left, 1 up, 2 right and 3 down. The default 255 allows all four. Attaching tags the
 * spot as melee. The ghost faces the best melee target point, and the coloured animation comes
 * from the spot override, then the map's melee sprite, then the global default.
 */
using UnityEngine;

namespace RalveZo {
	public class MeleeSpot : PlacementSpot
	{
		public float m_radius;
		/// <summary>
		/// For example, 5 allows only left and right.
		/// </summary>
		public byte m_allowedAttackDirections = 255;
		public override bool Registerable { get { return true; } }

		public bool LeftAllowed()
		{
			return ((m_allowedAttackDirections & 0x1) > 0);
		}

		public bool UpAllowed()
		{
			return ((m_allowedAttackDirections & 0x2) > 0);
		}

		public bool RightAllowed()
		{
			return ((m_allowedAttackDirections & 0x4) > 0);
		}

		public bool DownAllowed()
		{
			return ((m_allowedAttackDirections & 0x8) > 0);
		}

		public override void AttachIndicator(GameObject spotPrefab, Transform parent)
		{
			base.AttachIndicator(spotPrefab, parent);
			// Runs after the base has created m_spot and m_spotSprite, which are needed here.
			m_spot.m_spotType = Spot.SpotLocation.Melee;
			m_spotSprite.gameObject.name = "MeleeSpot";
			PlayActiveAnim();
		}

		public override void DisplayGhost(CharacterData cd)
		{
			double xAdjust = 0.1;

			m_ghostSprite.gameObject.SetActive(true);
			Fixed2 loc = new Fixed2((FixedPoint)(int)xAdjust, (FixedPoint)(-1));
			loc = BridafenMelee.GetBestTargetPoint(this, m_isLocal);
			m_ghostSprite.PlayAnimWithFacing(cd.m_idleAnim, loc, FixedPoint.one);
			m_ghostSprite.Scale = new Fixed2(BridafenCharacter.s_testCharacterScale, BridafenCharacter.s_testCharacterScale);
			Color c = Color.white;
			c.a = 0.25f;
			m_ghostSprite.color = c;
			Vector3 vect = BridafenGameBoard.s_gameBoard.FixedToWorld(m_position, -1.0f);
			// Raises the ghost by the character's y adjustment at test scale, then derives z from
			// the adjusted y.
			vect.y += cd.m_yAdjust * BridafenCharacter.s_testCharacterScale.ToFloat();
			vect.z = BridafenGameBoard.BoardYtoZ(vect.y);
			m_ghostSprite.transform.localPosition = vect;
		}

		public override void PlayColoredAnim()
		{
			// The map's own melee sprite, if set, takes precedence over the global default.
			MapData data = GetAncestor(typeof(MapData)) as MapData;
			if (m_spotAnimOverride != null)
			{
				m_spotSprite.PlayAnim(m_spotAnimOverride, 1);
			}
			else if ( data.m_meleeSpotSprite != null )
			{
				m_spotSprite.PlayAnim(data.m_meleeSpotSprite, 1);
			} else { 
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.GetMeleeSpotAnimData(), 1);
			}
		}

	}
}
