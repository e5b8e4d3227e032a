/*
 * Shows a "critical hit", "blocked" or minion-power mark over a character until its display time
 * ends. Show aims it at the character's transform, resets the timer, sets the sprite at full alpha
 * and places it. Each Update fades it and lifts it by the share of the display time gone. When the
 * time is up or the target is gone, it hands itself back to BridafenGameboardUi.HideCritBlock.
 */
using UnityEngine;

// A "critical hit", "blocked" or minion-power mark that rises over a character on the board and fades, then goes
// back to the board UI's pool (BridafenGameboardUi.HideCritBlock).
public class CritBlockIcon : MonoBehaviour
{
	public UISprite m_icon;
	public string m_critSprite = "Crit";
	public string m_blockSprite = "Block";
	public string m_powerSprite = "MinionPower";
	/// <summary>
	/// Seconds from full alpha to zero. The rise and the fade are both measured against it.
	/// </summary>
	public float m_displayTime = 1.0f;
	public float m_riseDistance = 40.0f;
	/// <summary>
	/// This offset and the rise are in the target's local space, because Place uses TransformPoint,
	/// so they follow the target's scale and rotation.
	/// </summary>
	public Vector3 m_offset = new Vector3(0.0f, 60.0f, 0.0f);

	private Transform m_target;
	private float m_timer;

	public void SetCharacter(BridafenCharacter character, bool crit)
	{
		Show(character, crit ? m_critSprite : m_blockSprite);
	}

	public void SetMinion(BridafenMinion minion)
	{
		// A minion goes through the character overload, so BridafenMinion must derive from
		// BridafenCharacter.
		Show(minion, m_powerSprite);
	}

	private void Show(BridafenCharacter character, string spriteName)
	{
		m_target = character.transform;
		// Resetting the timer lets a pooled icon be reused: it starts again at full alpha and no
		// rise.
		m_timer = 0.0f;
		CUtilFunctions.SetSprite(m_icon, spriteName);
		m_icon.alpha = 1.0f;
		gameObject.SetActive(true);
		// Places the icon at once so it does not show a frame at its old position before the first
		// Update.
		Place();
	}

	void Update()
	{
		m_timer += Time.deltaTime;
		// A destroyed target compares equal to null, so the icon goes back to the pool instead of
		// staying at a dead character.
		if (m_timer >= m_displayTime || m_target == null)
		{
			BridafenGameboardUi.Singleton().HideCritBlock(this);
			return;
		}
		// With a display time of 1 and a timer of 0.25, alpha is 0.75.
		m_icon.alpha = 1.0f - m_timer / m_displayTime;
		Place();
	}

	private void Place()
	{
		if (m_target != null)
		{
			// With a display time of 1 and a timer of 0.25, the rise is 40 × 0.25 = 10, so the
			// point is (0, 70, 0) in the target's space.
			transform.position = m_target.TransformPoint(m_offset + Vector3.up * (m_riseDistance * m_timer / m_displayTime));
		}
	}
}
