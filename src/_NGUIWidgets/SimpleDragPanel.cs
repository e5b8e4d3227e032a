using UnityEngine;

/**
 * Lets the finger drag this object (the game board) about, keeping the map on screen:
 * m_mapSize scaled by m_scale may not leave a gap at any side of the reference screen.
 * */
public class SimpleDragPanel : MonoBehaviour {

	public Vector2 m_mapSize;

	[HideInInspector]
	public Vector3 m_scale = Vector3.one;
	[HideInInspector]
	public float m_dragLimitX;
	[HideInInspector]
	public float m_dragLimitY;
	/** Set while a zoom moves the board itself. */
	[HideInInspector]
	public bool m_lateUpdateDisabled = false;

	bool m_inputEnabled = true;
	bool m_pressed = false;
	Vector3 m_lastPos;

	public void EnableInput(bool inputEnabled) {
		m_inputEnabled = inputEnabled;
		m_pressed &= inputEnabled;
	}

	public void Press(bool pressed) {
		m_pressed = pressed && m_inputEnabled && enabled;
		m_lastPos = Input.mousePosition;
	}

	/** Follows the finger since the last press or drag. */
	public void Drag() {
		if(!m_pressed) {
			return;
		}
		Vector3 pos = Input.mousePosition;
		Vector3 delta = (pos - m_lastPos) * UIRoot.GetPixelSizeAdjustment(gameObject);
		m_lastPos = pos;
		delta.z = 0f;
		transform.localPosition += delta;
		ManualLateUpdate();
	}

	public void SetDragLimits() {
		GeneralGlobalVariables gv = GeneralGlobalVariables.s_generalGLobalVariables;
		m_dragLimitX = Mathf.Max(0f, (m_mapSize.x * m_scale.x - gv.m_refWidth) * 0.5f);
		m_dragLimitY = Mathf.Max(0f, (m_mapSize.y * m_scale.y - gv.m_refHeight) * 0.5f);
	}

	void LateUpdate() {
		if(!m_lateUpdateDisabled) {
			ManualLateUpdate();
		}
	}

	/** Brings the board back within the limits. */
	public void ManualLateUpdate() {
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Clamp(pos.x, -m_dragLimitX, m_dragLimitX);
		pos.y = Mathf.Clamp(pos.y, -m_dragLimitY, m_dragLimitY);
		transform.localPosition = pos;
	}
}
