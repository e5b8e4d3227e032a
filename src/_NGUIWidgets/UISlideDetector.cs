using UnityEngine;

/**
 * Once armed (Init), a finger sliding m_slideDistance screen pixels over this collider tells the window
 * above it StartSlide, then StartEvolution, and disarms.
 * */
public class UISlideDetector : MonoBehaviour {

	public float m_slideDistance = 100f;

	Vector2 m_slid;
	bool m_armed = false;

	public void Init() {
		m_slid = Vector2.zero;
		m_armed = true;
	}

	void OnPress(bool pressed) {
		m_slid = Vector2.zero;
	}

	void OnDrag(Vector2 delta) {
		if(!m_armed) {
			return;
		}
		m_slid += delta;
		if(m_slid.magnitude >= m_slideDistance) {
			m_armed = false;
			CWindow window = NGUITools.FindInParents<CWindow>(gameObject);
			window.SendMessage("StartSlide");
			window.SendMessage("StartEvolution");
		}
	}
}
