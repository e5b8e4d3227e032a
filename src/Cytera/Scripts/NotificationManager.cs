using System;
using System.Collections.Generic;

public enum eNotificationReplaceOption
{
	kEither,
}

/** The local notifications the device shows while the game is closed (energy refilled...). */
public class CNotificationManager
{
	class Notification
	{
		public DateTime m_fireTime;
		public string m_title;
		public string m_message;
		public string m_ticker;
		public string m_sound;
	}

	static CNotificationManager s_instance = null;
	public static CNotificationManager Singleton
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new CNotificationManager();
			}
			return s_instance;
		}
	}

	private List<Notification> m_scheduled = new List<Notification>();

	/** Schedules a notification after the delay; one with the same title is replaced. */
	public void ScheduleNotification(TimeSpan delay, string title, string message, string ticker, string sound, eNotificationReplaceOption replace)
	{
		m_scheduled.RemoveAll(n => n.m_title == title);
		Notification notification = new Notification();
		notification.m_fireTime = DateTime.Now + delay;
		notification.m_title = title;
		notification.m_message = message;
		notification.m_ticker = ticker;
		notification.m_sound = sound;
		m_scheduled.Add(notification);
		DebugConsole.Log("Notification scheduled at " + notification.m_fireTime + ": " + title);
	}

	public void CancelNotification(TimeSpan delay, string title, string message, string ticker, string sound)
	{
		m_scheduled.RemoveAll(n => n.m_title == title && n.m_message == message);
	}

	/** The player is in the game: what was scheduled for the last session is dropped. */
	public void PlayerLogin()
	{
		m_scheduled.Clear();
	}
}
