using UnityEngine;

/** The reward popup's page of the ally whose hero fought along: the social points and an ally request. */
public class RewardSocialDisplay : MonoBehaviour
{
	public UILabel m_socialPoints;
	public UIButton m_friendRequest;
	public UILabel m_requestLabel;
	public SocialItem m_friend;

	public CSocialItem Friend
	{
		get { return m_friend.HeroItem as CSocialItem; }
		set { m_friend.HeroItem = value; }
	}
}
