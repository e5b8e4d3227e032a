/*
 * Plain data holders for friend records: identity, pictures, progress and last login, per-player
 * map progress, single level scores, and per-level score lists stamped with a time.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class FBFriend {
	public int m_id;
	public string m_name;
	public string m_picPath;
	public string m_largePicPath;
	public int m_levelProgress;
	public string m_installed;
	public string m_fbid;
    public DateTime m_login;
	
	/// <summary>
	/// Asks the global player whether this m_id is a friend.
	/// </summary>
	public bool Ally { get { return BridafenGlobalVariables.s_globalVariables.Player.IsFriend(m_id); } }
}
public class FBFriendProgress {
	public string m_fbid;
	public int m_playerID;
	public int m_mapProgress;
	public string m_login;
}
public class FBFriendScore {
	public int m_playerID;
    public int m_score;
	public int m_level;
}
public class FBLevelLB {
	public int m_level;
	public List<FBFriendScore> m_scores;
	public DateTime m_time;
}
