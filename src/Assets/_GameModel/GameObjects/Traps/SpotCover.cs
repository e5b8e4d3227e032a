/*
 * Keeps a placement spot hidden under a cover sprite until the event fires. InitDisplay places the
 * cover on the spot and hides the spot. Toggle hides the cover, shows the spot again and plays the
 * global build particle effect at the spot's position. Reset puts the cover back and hides the
 * spot again, whatever the coolDown argument is.
 */
using UnityEngine;

namespace RalveZo
{
	public class SpotCover : MapEvent
	{
		private const float c_objSortFudge = -20.0f;
		public PlacementSpot m_blockedSpot;
		public EngineData.SpriteAnimData m_coverAnim;
		private GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;
		
		public override void InitDisplay(Transform parent, int index) {
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_blockedSpot.m_position.ToVector2(), -1);
			m_attachedObject = new GameObject();
			m_attachedObject.name = "SwitchObject_" + index;
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			m_attachedObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_coverAnim);
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
			if (m_blockedSpot != null) {
				m_blockedSpot.DisplaySpot(false);
			}
		}
		
		public override void Toggle() {
			if (m_attachedObject != null) {
				m_attachedObject.SetActive(false);
			}
			if (m_blockedSpot != null) {
				m_blockedSpot.DisplaySpot(true);
				// The particle effect uses the spot object's local position, with z cleared.
				Vector3 pos = m_blockedSpot.m_spot.transform.localPosition;
				pos.z = 0f;
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubeBuiltParticleSystem,
				                                                               null, null, pos);
			}
		}
		
		public override void Unload() {
			if (m_attachedObject != null) {
				GameObject.Destroy(m_attachedObject);
			}
		}
		
		/// <summary>
		/// Restores the covered state on both full and cool-down resets.
		/// </summary>
		public override void Reset(bool coolDown = false) {
			if (m_attachedObject != null) {
				m_attachedObject.SetActive(true);
			}
			if (m_blockedSpot != null) {
				m_blockedSpot.DisplaySpot(false);
			}
		}
	}
}
