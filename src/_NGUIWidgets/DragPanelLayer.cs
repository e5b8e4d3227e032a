/*
 * Offsets this transform by m_scale times how far m_parentTransform has moved from its start, so
 * with 0.05 a 100-unit parent shift moves it 5 units.
 */
using UnityEngine;

public class CDragPanelLayer : MonoBehaviour {
	
	public Transform m_parentTransform;
	Vector3 m_parentStartPos; 
	Vector3 m_startPos;
	public float m_scale = 0.05f;
	
	public void Awake()
	{
		m_parentStartPos = m_parentTransform.localPosition;
		m_startPos = this.transform.localPosition;
	}
	
	public void Update()
	{
		Vector3 parentDiff = m_parentTransform.localPosition - m_parentStartPos;
		
		this.transform.localPosition = parentDiff * m_scale + m_startPos;
	}
}
