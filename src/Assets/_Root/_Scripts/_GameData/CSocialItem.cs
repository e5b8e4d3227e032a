// Friends: a friend's lent hero (CSocialItem), a pending friend request, the server's record of a friendship.
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CSocialItem : CHeroItem
{
	// How long a friend's hero rests after it was used in a battle.
	public static TimeSpan s_cooldown = TimeSpan.FromHours(12);

	// filled from the server by name
	public int m_playerid;
	public int m_friendID = -1;			// the friendship's id; -1 someone suggested, -2 a mercenary
	public string m_displayName;
	public int m_playerxp;
	public DateTime m_login;
	DateTime m_lastUsed = DateTime.MinValue;

	public bool m_available = true;
	public bool m_requestSent;
	public bool m_suggested;

	public DateTime lastUsed
	{
		get { return m_lastUsed; }
		set
		{
			m_lastUsed = value;
			m_available = NextAvailableTS <= TimeSpan.Zero;
		}
	}

	public TimeSpan NextAvailableTS
	{
		get
		{
			if (m_lastUsed == DateTime.MinValue)
			{
				return TimeSpan.Zero;
			}
			return m_lastUsed.Add(s_cooldown).Subtract(CPlayerData.ServerNow);
		}
	}

	public string NextAvailable
	{
		get
		{
			TimeSpan ts = NextAvailableTS;
			if (ts < TimeSpan.Zero)
			{
				ts = TimeSpan.Zero;
			}
			return string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds);
		}
	}

	public override void SetupData()
	{
		base.SetupData();
		m_available = NextAvailableTS <= TimeSpan.Zero;
	}
}

public class CSocialRequestItem : PersistentDataObject
{
	public int m_playerid;
}

// A friendship as the server keeps it: both players and when each last used the other's hero.
public class CFriendData : PersistentDataObject
{
	public int m_playerid1;
	public int m_playerid2;
	public string m_p1LastUsed;
	public string m_p2LastUsed;
}
