/*
 * Database record of one achievement's counter, texts, reward and icon.
 */
using UnityEngine;
using P31;

public class AchievementData : DatabaseObject {
		public int m_counter;
		public string m_Description;
		public string m_Title;
		public int m_Reward;
		public string m_IOS;
	    public string m_icon;
}
