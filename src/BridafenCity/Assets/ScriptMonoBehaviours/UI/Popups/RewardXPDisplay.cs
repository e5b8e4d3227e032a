using UnityEngine;

/** The reward popup's page of the experience a battle gave and the way to the next level. */
public class RewardXPDisplay : MonoBehaviour
{
	public UILabel m_earnedXP;
	public UILabel m_xp;
	public UISlider m_xpSlider;
	[System.NonSerialized]
	public RewardPopup m_rewardPopup;

	public void Display(int earnedXP, int xp)
	{
		CPlayer player = BridafenGlobalVariables.s_globalVariables.Player;
		int level = player.m_playerDBData.Level;
		int levelXP = player.GetReqXP(level);
		int nextXP = player.GetReqXP(level + 1);

		m_earnedXP.text = string.Format("+{0:n0}", earnedXP);
		m_xp.text = string.Format("{0:n0} / {1:n0}", xp, nextXP);
		m_xpSlider.value = nextXP > levelXP ? (float)(xp - levelXP) / (nextXP - levelXP) : 1f;
	}
}
