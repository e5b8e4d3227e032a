using UnityEngine;

// The health bar over a character on the board (pooled by the board's m_healthManager): it follows its character,
// shows the health left as the bar's fill and fades out when it is no longer needed.
public class BridafenHealth : MonoBehaviour
{
	public UISprite m_health;

	private Transform m_target;
	private Vector3 m_offset;
	private UIWidget[] m_widgets;

	public void SetParent(Transform target, Vector3 offset)
	{
		m_target = target;
		m_offset = offset;
		SetFade(1.0f);
		Follow();
	}

	// The part of the health left, 0 to 1.
	public void SetHealth(float health)
	{
		m_health.fillAmount = Mathf.Clamp01(health);
	}

	public void SetFade(float alpha)
	{
		if (m_widgets == null)
		{
			m_widgets = GetComponentsInChildren<UIWidget>(true);
		}
		for (int i = 0; i < m_widgets.Length; i++)
		{
			m_widgets[i].alpha = alpha;
		}
	}

	void LateUpdate()
	{
		Follow();
	}

	private void Follow()
	{
		if (m_target != null)
		{
			transform.position = m_target.TransformPoint(m_offset);
		}
	}
}
