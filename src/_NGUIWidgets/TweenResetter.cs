/*
 * Restarts a UITweener from its beginning each time this object is enabled, and disables itself if
 * no tween can be found.
 */
using UnityEngine;

public class CTweenResetter : MonoBehaviour {
	
	public UITweener m_tween;
	
	public void Awake()
	{
		if( m_tween == null )
		{
			m_tween = GetComponent<UITweener>();	
		}
		
		if( m_tween == null )
		{
			this.enabled = false;	
		}
	}
	
	public void OnEnable()
	{
		m_tween.ResetToBeginning();
		m_tween.enabled = true;
	}
}
