using UnityEngine;

/** Marks the ally's hero on the board, following it while it is there. */
public class SocialIcon : MonoBehaviour
{
	public Vector3 m_offset;

	BridafenHero m_hero;

	public void SetHero(BridafenHero hero)
	{
		m_hero = hero;
		LateUpdate();
	}

	void LateUpdate()
	{
		if (m_hero == null)
		{
			gameObject.SetActive(false);
			return;
		}
		transform.position = m_hero.transform.position + m_offset;
	}
}
