/*
 * Shows PvP energy as "current / max" text, a bar fill and a countdown to the next point, polling
 * player data every frame. Instances register in a static list. UpdateEnergy marks the active ones
 * for refresh and reschedules the local notification for when energy would be full.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPRefillTimer : MonoBehaviour
{
	public UILabel m_timer;
	public UILabel m_energy;
	
	public HealthBar m_bar;
	
	private System.DateTime m_startTime; 
	
	public int m_currentEnergy;
	/// <summary>
	/// A value of -1 means nothing is drawn yet, which forces the first redraw.
	/// </summary>
	int m_displayEnergy = -1;
	public int m_deltaTime;
	string m_displayTime = string.Empty;
	
	[HideInInspector]
	public bool m_needsRefresh;
	
	static public List<PvPRefillTimer> s_instances = new List<PvPRefillTimer>();
	
	public System.DateTime StartTime{ set{ m_startTime = value.Subtract(IMGameFace.m_account.m_deltaTime ); } } 
	
	void Awake()
	{
		// Only the first instance to wake schedules the notification, so extra instances don't
		// reschedule it.
		if ( s_instances.Count == 0 )
		{
			UpdateNotification();
		}
		
		s_instances.Add( this );
		
		m_deltaTime = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpEnergyRefilRateInSec;
	}
	
	public void OnEnable()
	{
		// Refreshes at once on enable, so stale values don't show for a frame.
		Update();
	}
	
	void Update()
	{
		int maxEnergy = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numPVPEnergy;
		m_currentEnergy = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy;
		
		// At full energy the text shows max / max and the timer is hidden. The display is reset to
		// -1 so the next drop below max redraws.
		if ( m_currentEnergy >= maxEnergy || m_displayEnergy >= maxEnergy )
		{
			m_energy.text = maxEnergy + " / " + maxEnergy;
			m_displayEnergy = -1;
			if ( m_bar != null )
				m_bar.SetHealth( 1f );
			
			if ( m_timer != null )
				m_timer.gameObject.SetActive( false );
		}
		else
		{
			// Redraws only on change; the bar fraction for 3 of 5 is 0.6.
			if ( m_currentEnergy != m_displayEnergy )
			{
				m_displayEnergy = m_currentEnergy;
				m_energy.text = m_displayEnergy.ToString() + " / " + maxEnergy;
				if ( m_bar != null )
					m_bar.SetHealth( (float)m_displayEnergy / (float)maxEnergy );
			}
			
			if ( m_timer != null )
			{
				int timeLeft = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.TimeToNextPvPEnergy;
				
				// Minutes come from the floor of total minutes, so they can pass 59: 125 s shows
				// "02:05", and 3700 s shows "61:40".
				System.TimeSpan t = new System.TimeSpan( 0, 0, timeLeft );
				
				string s = string.Format( "{0:00}:{1:00}", 
				                         System.Math.Floor(t.TotalMinutes ),
				                         t.Seconds );
				
				// The label is written only when the text actually changes.
				if ( m_displayTime.Equals( s ) == false )
				{
					m_displayTime = s;
					m_timer.transform.gameObject.SetActive( true );
					
					m_timer.text = m_displayTime;
				}
			}
		}
	}
	
	static public void UpdateEnergy()
	{
		for ( int i = 0; i < s_instances.Count; ++i )
		{
			if ( s_instances[ i ].gameObject.activeSelf )
			{
				s_instances[ i ].m_needsRefresh = true;
			}
		}
		UpdateNotification();
	}
	
	static public void UpdateNotification()
	{
		// An unset recharge time equal to DateTime.MinValue counts as nothing to schedule.
		System.DateTime rechargeDateTime = System.Convert.ToDateTime( BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpRechargeTime );
		
		System.TimeSpan t = System.TimeSpan.Zero;
		
		if ( BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy < BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numPVPEnergy &&
		    rechargeDateTime != System.DateTime.MinValue )
		{
			// Time until full is the refill rate times the missing points. For example, a 600 s
			// rate with max 5 and current 2 gives 1800 s; a zero result cancels the notification
			// instead.
			t = new System.TimeSpan( 0, 0, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpEnergyRefilRateInSec * ( BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numPVPEnergy - BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy ) );
		}
		
		if ( t != System.TimeSpan.Zero )
		{
			CNotificationManager.Singleton.ScheduleNotification( t, IdolLanguage.Get( "notif.pvp.title" ), IdolLanguage.Get( "notif.pvp.msg" ), IdolLanguage.Get( "notif.pvp.ticker" ), string.Empty, eNotificationReplaceOption.kEither );
		}
		else
		{
			CNotificationManager.Singleton.CancelNotification( t, IdolLanguage.Get( "notif.pvp.title" ), IdolLanguage.Get( "notif.pvp.msg" ), IdolLanguage.Get( "notif.pvp.ticker" ), string.Empty );
		}
	}
	
	/// <summary>
	/// Drops this instance from the static list, so UpdateEnergy no longer touches it.
	/// </summary>
	public void OnDestroy()
	{
		s_instances.Remove( this );
	}
}
