/*
 * Shows a message and optional sprite, either sliding in through CSlidingUI or just activating the
 * object, and hides it again after m_timeShown seconds. The timer is started by DoneSliding, the
 * slider's finish callback, so without a slider nothing hides the notification automatically.
 */
using UnityEngine;

public class CNotificationUI : MonoBehaviour {
	
	public CSlidingUI m_slider;
	public UILabel 	 m_label;
	public UISprite	 m_sprite;
	public float m_timeShown;
	CTimer m_timer;
	
	public void Awake()
	{
		m_timer = new CTimer();
		m_timer.Init( m_timeShown );
		
		if( m_slider == null )
		{
			m_slider = GetComponentInChildren<CSlidingUI>();
		}
		
		// DoneSliding runs after every finished slide, hide included; the HideNotification that
		// follows then does nothing, because ToggleHideShow(false) returns when already hidden.
		if( m_slider != null )
		{
			m_slider.m_callback = DoneSliding;	
		}
		
		if( m_label == null )
		{
			m_label = GetComponentInChildren<UILabel>();
		}
	}
	
	public void Update()
	{
		if( m_timer.Running )
		{
			m_timer.Update( Time.deltaTime );
			if( m_timer.IsElapsed )
			{
				HideNotification();
				m_timer.Reset();
			}
		}
	}
	
	public void ShowNotification( string message, string spriteName )
	{	
		//set the sprite name if there is one
		if( m_sprite != null )
		{
			// An empty name hides the sprite object instead of setting it.
			if( spriteName != string.Empty )
			{
				m_sprite.spriteName = spriteName;
				m_sprite.gameObject.SetActive( true );	
			}
			else
			{
				m_sprite.gameObject.SetActive( false );		
			}
		}
		
		if( m_label != null )
		{
			m_label.text = message;
		}
		
		//then turn us on 
		if( m_slider != null )
		{
			m_slider.ToggleHideShow( true );	
		}
		else
		{
			this.gameObject.SetActive( true );
		}
	}
	
	public void HideNotification()
	{
		if( m_slider != null )
		{
			m_slider.ToggleHideShow( false );	
		}
		else
		{
			this.gameObject.SetActive( false );	
		}
	}
	
	public void TurnOffNotification()
	{
		if( m_slider != null )
		{
			// Moves straight off screen without sliding.
			m_slider.JumpPanel ( false );	
		}
		else
		{
			this.gameObject.SetActive( false );
		}
	}
	
	public void DoneSliding( GameObject slider )
	{
		m_timer.Start();
	}
}
