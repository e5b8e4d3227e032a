/*
 * Keeps this panel's depth at m_refPanel's depth plus m_depthIncrement, checked on enable and when
 * SetRefPanel assigns a new reference after Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class CPanelDepthDependency : MonoBehaviour {

	public UIPanel m_refPanel;
	UIPanel m_myPanel;
	public int m_depthIncrement = 1;
	
	void Awake()
	{
		m_myPanel = GetComponent<UIPanel>();
	}
	
	void OnEnable()
	{
		if( m_refPanel != null && m_myPanel.depth != ( m_refPanel.depth + m_depthIncrement ) )
        {
            m_myPanel.depth = m_refPanel.depth + m_depthIncrement;
        }
	}
	
	public void SetRefPanel( UIPanel panel )
	{
		m_refPanel = panel;
		if( m_myPanel != null )
		{
			OnEnable();
		}
	}
}
