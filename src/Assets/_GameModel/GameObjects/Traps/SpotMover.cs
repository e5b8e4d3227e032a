/*
 * Moves a placement spot between its original position and a second position, with a cover sprite
 * at each one. InitDisplay creates both sprites, records the original position, and adds a
 * BasicEventHandler pointing back at this event when m_timerType is set. Each Toggle plays the
 * cover forward where the spot leaves and backward where it arrives, moves the spot and its
 * display, and teleports any occupant. In timer mode, moving out starts the handler, and a
 * cool-down Reset then toggles back. A full Reset puts everything at the original position without
 * animation.
 */
using UnityEngine;

namespace RalveZo
{
	public class SpotMover : MapEvent
	{
		private const float c_objSortFudge = -20.0f;

		private enum SpotMoverState
		{
			kOriginalPos = 0,
			kNewPos
		}

		public PlacementSpot m_targetSpot;
		public EngineData.SpriteAnimData m_coverAnim;
		public MapRadius m_newSpotPos;
		public bool m_timerType; // False means trigger on event, true when m_timerValue passes.
		public FixedPoint m_timerValue;
		private GameObject m_originObject;
		private IMAnimatedSprite m_originSprite;
		private GameObject m_newObject;
		private IMAnimatedSprite m_newSprite;
		/// <summary>
		/// Taken in InitDisplay, because Toggle and Reset overwrite m_targetSpot.m_position and
		/// need it to return.
		/// </summary>
		private Fixed2 m_originPos;
		/// <summary>
		/// Defaults to kOriginalPos, the enum's zero value.
		/// </summary>
		private SpotMoverState m_state;
		private BasicEventHandler m_handler;

		public override void InitDisplay(Transform parent, int index) {
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_targetSpot.m_position, -1);
			m_originObject = new GameObject();
			m_originObject.name = "SpotMoverOrigin_" + index;
			m_originSprite = m_originObject.AddComponent<IMAnimatedSprite>();
			m_originObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			m_originSprite.transform.localPosition = pos;
			m_originSprite.PlayAnim(m_coverAnim);
			m_originSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
			
			pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_newSpotPos.m_position, -1);
			m_newObject = new GameObject();
			m_newObject.name = "SpotMoverTarget_" + index;
			m_newSprite = m_newObject.AddComponent<IMAnimatedSprite>();
			m_newObject.ParentAndZeroTransforms(parent.gameObject);
			pos.z = 900f;
			m_newSprite.transform.localPosition = pos;
			m_newSprite.PlayAnim(m_coverAnim);
			m_newSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;

			m_originPos = m_targetSpot.m_position;
			if (m_timerType) {
				m_handler = m_originObject.AddComponent<BasicEventHandler>();
				m_handler.m_event = this;
			}
		}
		
		public override void Toggle() {
			IMAnimatedSprite oldSprite;
			IMAnimatedSprite newSprite;
			Fixed2 newPos;
			SpotMoverState newState;
			if (m_state == SpotMoverState.kOriginalPos) {
				oldSprite = m_originSprite;
				newSprite = m_newSprite;
				newPos = m_newSpotPos.m_position;
				newState = SpotMoverState.kNewPos;
				// Only the move away from the origin starts the timer; the return trip does not.
				if (m_timerType && m_handler != null) {
					m_handler.Activate(m_timerValue);
				}
			} else {
				oldSprite = m_newSprite;
				newSprite = m_originSprite;
				newPos = m_originPos;
				newState = SpotMoverState.kOriginalPos;
			}
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(newPos, -1);
			pos.z = 900f;
			oldSprite.PlayAnim(m_coverAnim, FixedPoint.One);
			newSprite.PlayAnim(m_coverAnim, FixedPoint.NegativeOne);
			// The spot's logical position and its display object are both updated, then any
			// occupant follows.
			m_targetSpot.m_position = newPos;
			m_targetSpot.m_spot.gameObject.transform.localPosition = pos;
			if (m_targetSpot.m_occupied != null) {
				m_targetSpot.m_occupied.Teleport(newPos);
			}
			m_state = newState;
		}
		
		public override void Unload() {
			if (m_originObject != null) {
				GameObject.Destroy(m_originObject);
			}
			if (m_newObject != null) {
				GameObject.Destroy(m_newObject);
			}
		}
		
		public override void Reset(bool coolDown = false) {
			// A cool-down only toggles back when timed and currently moved out.
			if (coolDown && m_timerType && m_state == SpotMoverState.kNewPos) {
				Toggle();
			}
			if (!coolDown) {
				m_state = SpotMoverState.kOriginalPos;
				m_targetSpot.m_position = m_originPos;
				Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_originPos, -1);
				pos.z = 900f;
				m_targetSpot.m_spot.gameObject.transform.localPosition = pos;
				if (m_targetSpot.m_occupied != null) {
					// A full reset places the occupant's display directly instead of calling
					// Teleport.
					m_targetSpot.m_occupied.transform.localPosition = m_targetSpot.m_occupied.WorldToDisplayPosition(m_originPos);
				}
				if (m_originSprite != null) {
					m_originSprite.SetFrame(0);
				}
				if (m_newSprite != null) {
					// Leaves the origin sprite at its first frame and the target sprite at its
					// last frame.
					m_newSprite.SetFrame(m_newSprite.numFrames - 1);
				}
			}
			if (m_handler != null) {
				m_handler.Deactivate();
				// A full reset re-registers the handler if the board's handler list lacks it.
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
}
