/*
 * Row of the event reward table: cube requirement, IDs, and display text and image keys.
 */
using UnityEngine;

public class EventReward : DatabaseObject {
	public enum EventRewardType { kTier, kLeaderBoard }
	public int m_eventCubeReq;
	public int m_rewardID;
	public int m_eventID;
	public string m_name;
	public string m_description;
	public string m_imageName;
}
