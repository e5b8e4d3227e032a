/*
 * Moves a panel on or off screen by the x or y scale of m_sliderDistance, either over several
 * frames at m_slideSpeed or all at once, and calls m_callback when it arrives. m_showing records
 * which side the panel is on. Showing moves in the direction whose enum value is the negation of
 * m_offScreenDir. Remaining distances accumulate, so a slide or jump started mid-slide adds to
 * what is left.
 */
using UnityEngine;

public delegate void FinishedSlidingDelegate( GameObject slider );

public class CSlidingUI : MonoBehaviour {

	public Transform m_sliderDistance;
	public eUIDirection m_offScreenDir = eUIDirection.kDown;
	public bool m_showing = true;
	public FinishedSlidingDelegate m_callback;
	public float m_slideSpeed = 100.0f;
	
	public bool m_sliding;
	float m_xDistanceRemaining;
	float m_yDistanceRemaining;
	float m_currentSpeed;
	
	public void Update()
	{
		if( m_sliding )
		{
			Vector3 pos = this.transform.localPosition;
			
			// Each axis moves by speed times frame time until the rest is smaller, then snaps
			// exactly: 200 down at -100 per second moves 50 per half-second frame until the final
			// remainder. The axis not being moved has 0 left and gains nothing.
			if( Mathf.Abs ( m_xDistanceRemaining ) > Mathf.Abs( Time.deltaTime * m_currentSpeed ) )
			{
				pos.x += Time.deltaTime * m_currentSpeed;	
				m_xDistanceRemaining -= Time.deltaTime * m_currentSpeed;
			}
			else
			{
				pos.x += m_xDistanceRemaining;
				m_xDistanceRemaining = 0.0f;
			}
			
			if( Mathf.Abs( m_yDistanceRemaining ) > Mathf.Abs( Time.deltaTime * m_currentSpeed ) )
			{
				pos.y += Time.deltaTime * m_currentSpeed;	
				m_yDistanceRemaining -= Time.deltaTime * m_currentSpeed;
			}
			else
			{
				pos.y += m_yDistanceRemaining;
				m_yDistanceRemaining = 0.0f;
			}
			this.transform.localPosition = pos;
			
			// The else branches set exact zeros, so this test passes and the callback fires once
			// per finished slide.
			if( m_xDistanceRemaining == 0f && m_yDistanceRemaining == 0f )
			{
				if( m_callback != null )
				{
					m_callback( this.gameObject );	
				}
				
				m_sliding = false;
			}
		}
	}
	
	/// <summary>
	/// Flips the side even while a slide is still under way.
	/// </summary>
	public void ToggleHideShow()
	{
		if( m_showing )
		{
			SlidePanel( m_offScreenDir );	
		}
		else
		{
			SlidePanel( (eUIDirection)((int)m_offScreenDir * -1) );
		}
		
		m_showing = !m_showing;
	}
	
	public void ToggleHideShow( bool shouldShow )
	{
		// Asking for the side the panel is already on does nothing, and no callback fires.
		if( shouldShow == m_showing )
		{
			return;	
		}
		
		
		if( !shouldShow )
		{
			SlidePanel( m_offScreenDir );	
		}
		else
		{
			SlidePanel( (eUIDirection)((int)m_offScreenDir * -1) );
		}
		
		m_showing = shouldShow;
	}
	
	public void OnHideShowClicked()
	{
		ToggleHideShow();
	}
	
	
	public void SlidePanel( eUIDirection dir )
	{
		switch( dir )
		{
			case eUIDirection.kUp:
			StartSlidingPanel( 0f, (m_sliderDistance.localScale.y ), m_slideSpeed );	
			break;
			case eUIDirection.kDown:
			StartSlidingPanel( 0f, ( m_sliderDistance.localScale.y ) * -1.0f, m_slideSpeed * -1.0f );	
			break;
			case eUIDirection.kLeft:
			StartSlidingPanel( ( m_sliderDistance.localScale.x ) * -1.0f, 0f, m_slideSpeed * -1.0f );	
			break;
			case eUIDirection.kRight:
			StartSlidingPanel( m_sliderDistance.localScale.x, 0f, m_slideSpeed );	
			break;
		}
	}
	
	void StartSlidingPanel( float xDistance, float yDistance, float speed )
	{
		m_xDistanceRemaining += xDistance;
		m_yDistanceRemaining += yDistance;
		m_currentSpeed = speed;
		m_sliding = true;
	}
	
	public void JumpPanel( bool shouldShow )
	{
		if( shouldShow == m_showing )
		{
			return;	
		}

		if( !shouldShow )
		{
			JumpPanel( m_offScreenDir );	
		}
		else
		{
			JumpPanel( (eUIDirection)((int)m_offScreenDir * -1) );
		}
		
		m_showing = shouldShow;
	}
	
	public void JumpPanel( eUIDirection dir )
	{
		switch( dir )
		{
			case eUIDirection.kUp:
			JumpPanel( 0f, ( m_sliderDistance.localScale.y ) );	
			break;
			case eUIDirection.kDown:
			JumpPanel( 0f, ( m_sliderDistance.localScale.y ) * -1.0f );	
			break;
			case eUIDirection.kLeft:
			JumpPanel( ( m_sliderDistance.localScale.x ) * -1.0f, 0f );	
			break;
			case eUIDirection.kRight:
			JumpPanel( m_sliderDistance.localScale.x, 0f );	
			break;
		}
	}
	
	public void JumpPanel( float xDist, float yDist )
	{
		Vector3 pos = this.transform.localPosition;
		// Adding the remaining distances lands the panel where an unfinished slide would have
		// ended.
		pos.x += xDist + m_xDistanceRemaining;
		pos.y += yDist + m_yDistanceRemaining;
		this.transform.localPosition = pos;
		m_xDistanceRemaining = 0.0f;
		m_yDistanceRemaining = 0.0f;
		m_sliding = false;
		
		if( m_callback != null )
		{
			m_callback( this.gameObject );	
		}
	}
}
