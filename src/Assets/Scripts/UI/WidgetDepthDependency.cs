using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class CWidgetDepthDependency : MonoBehaviour {

	public UIWidget m_refWidget;

	/** Private. You want to move away from making the depth of back elements hard coded.
	 * Just use one element to control the depth. And then this script will calculate the depth.
	 * */
	UIWidget m_myWidget;
	CWidgetDepthDependency m_refWidgetsDependency;

	/** Depth increment over the reference object's depth. */
	public int m_depthIncrement = 1;

	/** Have we finished calculating depth? */
	bool m_set = false;

	/** Are we totally done. */
	public bool Set {
		get { return m_set; }
	}

	// Use this for initialization
	void Awake () {
		m_myWidget = GetComponent<UIWidget>();

		if(m_refWidget != null) {
			m_refWidgetsDependency = m_refWidget.GetComponent<CWidgetDepthDependency>();
		}
	}

	// For reusing depth dependencies
	void OnEnable() {
		// Re-enabling forces a recalculation, so pooled widgets pick up their new reference.
		m_set = false;
	}
	
	// Update the depth at LateUpdate because the recalculation of panel depths happens at LateUpdate.
	// At least, we need the panel depth to happen first, then we can set depth.
	void LateUpdate () {
		if(!m_set)
			UpdateDepth();
	}

	/** Sets the widget from which its for us, so we can reuse the prefab for a different one. 
	 * Resets the depth again.
	 */
	public void SetRefWidget(UIWidget widget) {
		m_refWidget = widget;
		if(m_refWidget != null) {
			m_refWidgetsDependency = m_refWidget.GetComponent<CWidgetDepthDependency>();
		}

		m_set = false;
	}

	public void UpdateDepth() {
		m_set = false;
		if(m_myWidget.panel != null && m_refWidget != null) {
			// Waits until the reference's own dependency has resolved, so chains settle front to
			// back over frames.
			if(m_refWidgetsDependency == null || m_refWidgetsDependency.Set) {
				if(m_myWidget.raycastDepth != m_refWidget.raycastDepth+m_depthIncrement) {
					// Converts the target raycast depth back to a depth within this panel, taken
					// as panel depth times 1000 plus depth. Reference 2005, panel 2, increment 1:
					// 2005 - 2000 + 1 = 6.
					m_myWidget.depth = m_refWidget.raycastDepth - m_myWidget.panel.depth*1000 + m_depthIncrement;
				}
				m_set = true;
			}
		}
	}
}
