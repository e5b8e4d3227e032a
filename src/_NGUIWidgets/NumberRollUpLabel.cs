/*
 * Counts a label up from 0 to m_finalNum at about m_speed units per second, plays m_sound every 15
 * units and calls m_callback once on arrival; CompleteTally jumps straight to the end.
 */
using UnityEngine;

public class CNumberRollUpLabel : MonoBehaviour {

	[HideInInspector]
	public int m_currentNum;
	[HideInInspector]
	public int m_finalNum;
	[HideInInspector]
	public UILabel m_label;
	public CSoundSelect m_sound;
	public float m_speed;
	public OKPressedCallback m_callback;
	
	int m_prevSoundNum;
	
	public void OnEnable()
	{
		m_label = GetComponent<UILabel>();
		if( m_label == null )
		{
			enabled = false;	
			return;
		}
		
		
		m_prevSoundNum = -1;
		m_currentNum = 0;
		// The format groups thousands, so 12345 shows as 12,345 and 0 shows as 0.
		m_label.text = string.Format("{0:#,###0}", m_currentNum );
	}
	
	public void Update()
	{
		
		if( m_currentNum != m_finalNum )
		{
			if( m_currentNum < m_finalNum )
			{
				// Rounding up adds at least 1 per frame: speed 300 at 0.016 s per frame adds 4.8,
				// rounded to 5.
				m_currentNum += Mathf.CeilToInt(m_speed * Time.deltaTime);
				m_label.text = string.Format("{0:#,###0}", m_currentNum );
			}
			if ( m_currentNum >= m_finalNum )
			{
				m_currentNum = m_finalNum;
				m_label.text = string.Format("{0:#,###0}", m_currentNum );
				
				if( m_callback != null )
				{
					m_callback();	
					m_callback = null;
				}
			}

			// At most one sound plays per frame, even if several 15-unit steps pass at once.
			int currentSoundNum = m_currentNum / 15;
			if( currentSoundNum > m_prevSoundNum )
			{
				m_prevSoundNum = currentSoundNum;
				
				if( m_sound != null )
				{
					m_sound.Play();	
				}
			}
		}
	}

	
	public void CompleteTally()
	{
		m_currentNum = m_finalNum;
		m_label.text = string.Format("{0:#,###0}", m_currentNum );
		
		if( m_callback != null )
		{
			m_callback();	
			m_callback = null;
		}
	}
}
