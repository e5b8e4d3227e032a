/*
 * A placement spot that serves either ranged or support heroes, depending on m_allowedTypes.
 * Attaching sets the matching spot type. The ghost faces the best friend point for support, or the
 * best enemy point between the minimum and maximum radius for ranged. Support spots use the
 * support animations when they exist and fall back to the base ones otherwise.
 */
using UnityEngine;

namespace RalveZo {
	public class RangedSpot : PlacementSpot
	{
		public enum AllowedTypes
		{
			kRanged,
			kSupport
		}

		public float m_minRadius;
		public float m_maxRadius;
		public AllowedTypes m_allowedTypes = AllowedTypes.kRanged;
		public override bool Registerable { get { return true; } }

		public override void AttachIndicator(GameObject spotPrefab, Transform parent)
		{
			base.AttachIndicator(spotPrefab, parent);
			// The base must have created m_spot first. Anything other than support is treated as
			// ranged.
			if (m_allowedTypes == AllowedTypes.kSupport)
			{
				m_spot.m_spotType = Spot.SpotLocation.Support;
			}
			else
			{
				m_spot.m_spotType = Spot.SpotLocation.Ranged;
			}

            m_spotSprite.gameObject.name = "RangedSpot";
			PlayActiveAnim();
		}

		public override void DisplayGhost(CharacterData cd)
		{
			double xAdjust = 0.1;

			m_ghostSprite.gameObject.SetActive(true);
			Fixed2 targetPoint = new Fixed2((FixedPoint)(int)xAdjust, (FixedPoint)(-1));
			if (m_allowedTypes == AllowedTypes.kSupport)
			{
				targetPoint = BridafenRanged.GetBestFriendPoint(m_position);
			}
			else
			{
				// Radii are cut to integers before squaring, so 3.7 becomes 3, which gives 9.
				Fixed32 radiusSquar = (Fixed32)(int)m_minRadius * (Fixed32)(int)m_minRadius;
				Fixed32 farRadiusSquar = (Fixed32)(int)m_maxRadius * (Fixed32)(int)m_maxRadius;
				targetPoint = BridafenRanged.GetBestEnemyPoint(m_position, radiusSquar, farRadiusSquar, (FixedPoint)(int)m_minRadius, (FixedPoint)(int)m_minRadius, m_isLocal);
			}
			m_ghostSprite.PlayAnimWithFacing(cd.m_idleAnim, targetPoint, FixedPoint.one);
			m_ghostSprite.Scale = new Fixed2(BridafenCharacter.s_testCharacterScale, BridafenCharacter.s_testCharacterScale);
			Color c = Color.white;
			c.a = 0.25f;
			m_ghostSprite.color = c;
			Vector3 vect = BridafenGameBoard.s_gameBoard.FixedToWorld(m_position, -1.0f);
			vect.y += cd.m_yAdjust * BridafenCharacter.s_testCharacterScale.ToFloat();
			vect.z = BridafenGameBoard.BoardYtoZ(vect.y);
			m_ghostSprite.transform.localPosition = vect;

		}

		public override void PlayActiveAnim()
		{
			// A missing support animation falls back to the shared active animation.
			if (m_allowedTypes == AllowedTypes.kSupport && BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_supportActiveSpotAnim != null)
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_supportActiveSpotAnim, FixedPoint.one);
			}
			else
			{
				base.PlayActiveAnim();
			}
		}
		public override void PlayInactiveAnim()
		{
			if (m_allowedTypes == AllowedTypes.kSupport && BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_supportInactiveSpotAnim != null)
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_supportInactiveSpotAnim, FixedPoint.one);
			}
			else
			{
				base.PlayInactiveAnim();
			}
		}
		public override void PlayColoredAnim()
		{
			// The map's ranged sprite, if set, is used for both ranged and support spots before
			// the global per-type defaults.
			MapData data = GetAncestor(typeof(MapData)) as MapData;
			if (m_spotAnimOverride != null)
			{
				m_spotSprite.PlayAnim(m_spotAnimOverride, 1);
			}
			else if (data.m_rangedSpotSprite != null)
			{
				m_spotSprite.PlayAnim(data.m_rangedSpotSprite, 1);
			}
			else if (m_allowedTypes == AllowedTypes.kRanged)
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.GetRangedSpotAnimData(), 1);
			}
			else
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_supportSpotAnim, 1);
			}
		}
	}
}
