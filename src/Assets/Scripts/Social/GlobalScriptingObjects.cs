/*
 * Holds one leaderboard row (name, picture path, score, rank and player id), either empty or built
 * from a friend's score.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class LeaderboardEntry
{
    public string m_name;
    public string m_picPath;
    public int m_score;
    public int m_rank;
	public int m_id;

    public LeaderboardEntry()
    {
        m_name = null;
        m_picPath = null;
        m_score = 0;
        m_rank = 0;
    }

    public LeaderboardEntry(FBFriendScore fbScore, int rank)
    {
        // Name and picture stay null when no friend in the flow's friend list has this id; score,
        // rank and id are still copied.
        FBFriend friend = BridafenGameFlow.Singleton.m_fbFriends.Find(x => x.m_id == fbScore.m_playerID);
        if (friend != null)
        {
            m_name = friend.m_name;
            m_picPath = friend.m_picPath;
        }
        m_score = fbScore.m_score;
        m_rank = rank;
        m_id = fbScore.m_playerID;
    }
}
