/*
 * Blocks a placement spot. Toggle banishes any hero on the spot, hides the spot, plays the cover
 * animation and, when time-limited, starts a BasicEventHandler with m_obstructTime. Reset shows
 * the spot again, plays the cover backward on a cool-down or sets it to frame 0 otherwise, and on
 * a full reset re-registers the handler with the board.
 */
using UnityEngine;

namespace RalveZo
{
	public class SpotObstructor : MapEvent
	{
		private const float c_objSortFudge = -20.0f;
		public PlacementSpot m_targetSpot;
		public EngineData.SpriteAnimData m_coverAnim;
		public bool m_timeLimited;
		public FixedPoint m_obstructTime; // used only when m_timeLimited is set
		
		private GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;
		private BasicEventHandler m_handler;
		
		public override void InitDisplay(Transform parent, int index) {
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_targetSpot.m_position.ToVector2(), -1);
			m_attachedObject = new GameObject();
			m_attachedObject.name = "SwitchObject_" + index;
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			m_attachedObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			// The handler exists only for time-limited obstructors, so untimed ones stay blocked
			// until a Reset.
			if (m_timeLimited) {
				m_handler = m_attachedObject.AddComponent<BasicEventHandler>();
				m_handler.m_event = this;
			}
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_coverAnim);
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
		}
		
		public override void Toggle() {
			if (m_targetSpot != null) {
				if (m_targetSpot.m_occupied != null) {
					// Any occupying hero is removed before the spot is hidden.
					m_targetSpot.m_spot.BanishHero();
				}
				m_targetSpot.DisplaySpot(false);
				// start timed event
				if (m_timeLimited && m_handler != null) {
					m_handler.Activate(m_obstructTime);
				}
			}
			if (m_attachedSprite != null) {
				m_attachedSprite.PlayAnim(m_coverAnim, FixedPoint.One);
			}
		}
		
		public override void Unload() {
			if (m_attachedObject != null) {
				GameObject.Destroy(m_attachedObject);
			}
		}

		public override void Reset(bool coolDown = false)
		{
			if (m_targetSpot != null) {
				m_targetSpot.DisplaySpot(true);
			}
			if (m_attachedSprite != null) {
				if (coolDown) {
					m_attachedSprite.PlayAnim(m_coverAnim, FixedPoint.NegativeOne);
				} else {
					m_attachedSprite.SetFrame(0);
				}
			}
			if (m_handler != null) {
				m_handler.Deactivate();
				// A full reset adds the handler back to the board's list if it is not already
				// there.
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
}
