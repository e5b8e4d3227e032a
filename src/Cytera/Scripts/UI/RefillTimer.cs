/*
 * Shows the player's energy as "current / max", an optional fill bar and an optional mm:ss
 * countdown to the next energy point. It also keeps a local energy-full notification in step with
 * the player data. Every instance registers itself in a shared static list on Awake and leaves it
 * on OnDestroy, so the static methods can reach all live timers. Update polls the player data each
 * frame and rewrites labels only when the shown values change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class RefillTimer : MonoBehaviour
{
	public UILabel		m_timer;
	public UILabel		m_energy;
	public HealthBar	m_bar;
	
	public   static     List<RefillTimer> s_instances = new List<RefillTimer>();
	
	private DateTime	m_startTime;
	public 	int			m_currentEnergy;
	public 	int			m_deltaTime;
	
	[HideInInspector]
	public bool			m_needsRefresh;
	
	private int			m_displayEnergy = -1;
	private string		m_displayTime = string.Empty;
	
	/// <summary>
	/// Write-only; the stored time is shifted back by the account's delta time.
	/// </summary>
	public DateTime StartTime { 
		set { 
			m_startTime = value.Subtract( IMGameFace.m_account.m_deltaTime );
		}
	}
	
	private void Awake()
	{
		// Only the first instance to wake refreshes the notification, before it is added to the
		// list.
		if( s_instances.Count == 0 )
			UpdateNotification();

		s_instances.Add( this );
		m_deltaTime = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_energyRefilRateInSec;
	}
	
	public void OnEnable()
	{
		Update();
	}
	
	private void Update()
	{
		var numEnergy = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy;

		m_currentEnergy = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy;
		
		// At or above max, the display is pinned to full and the timer is hidden; resetting
		// m_displayEnergy to -1 makes the next partial value differ from it, so the label is
		// rewritten.
		if( (m_currentEnergy >= numEnergy || m_displayEnergy >= numEnergy) )
		{
			m_energy.text = numEnergy + " / " + numEnergy;
			m_displayEnergy = -1;
			
			if( m_bar != null )
				m_bar.SetHealth( 1f );

			if( m_timer != null )
				m_timer.gameObject.SetActive( false );
				
			return;
		}
		
		if( m_currentEnergy != m_displayEnergy )
		{
			m_displayEnergy = m_currentEnergy;
			m_energy.text = m_displayEnergy.ToString() + " / " + numEnergy;
			if( m_bar != null )
				m_bar.SetHealth( (float)m_displayEnergy / (float)numEnergy );
		}
		
		if( m_timer != null )
		{
			var t = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.TimeToNextEnergy;
			var ts = new TimeSpan( 0, 0, t );
			// Whole hours fold into the minutes field, so 3725 seconds shows as 62:05.
			var time = string.Format("{0:00}:{1:00}", Math.Floor(ts.TotalMinutes), ts.Seconds);
		
			if( !m_displayTime.Equals( time ) )
			{
				m_displayTime = time;
				m_timer.gameObject.SetActive( true );
				m_timer.text = m_displayTime;
			}
		}
	}
	
	public static void UpdateEnergy()
	{
		foreach( var i in s_instances )
		{
			// Only instances whose own active flag is set are marked.
			if( i.gameObject.activeSelf == true )
				i.m_needsRefresh = true;
		}
		
		UpdateNotification();
	}
	
	public static void UpdateNotification()
	{
		var rechargeTime = System.Convert.ToDateTime(BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_rechargeTime);

		var curTimeSpan = TimeSpan.Zero;

		if( BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy < BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy
				 && rechargeTime != DateTime.MinValue)
		{
			// With a 300-second refill, max 10 and current 7, the notification fires after 900
			// seconds.
			curTimeSpan = new TimeSpan( 0, 0, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_energyRefilRateInSec * (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy - BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy) );
		}
		
		// A zero span means energy is full or there is no recharge time, so any pending
		// notification is cancelled.
		if( curTimeSpan != TimeSpan.Zero )
		{
			CNotificationManager.Singleton.ScheduleNotification( curTimeSpan, IdolLanguage.Get("notif.energy.title"), 
			       IdolLanguage.Get("notif.energy.msg"), IdolLanguage.Get("notif.energy.ticker"), 
			       string.Empty, eNotificationReplaceOption.kEither );
		}
		else
		{
			CNotificationManager.Singleton.CancelNotification( curTimeSpan, IdolLanguage.Get("notif.energy.title"), 
			       IdolLanguage.Get("notif.energy.msg"), IdolLanguage.Get("notif.energy.ticker"),
			       string.Empty);
		}
	}
	
	public void OnDestroy()
	{
		s_instances.Remove( this );
	}
}
