/*
 * Shows one status effect as an icon, an optional label and an optional secondary icon, and passes
 * presses on to a callback. The status and value setters each store their own field and then
 * redraw from both fields. They can therefore be assigned in either order, and the last assignment
 * decides what is shown. When the status is null or the value is zero, a placeholder is drawn
 * instead.
 */
using UnityEngine;

public class StatusEffectTooltip : BridafenTooltip 
{
	public UISprite m_icon;
	public UISprite m_secondary;
	public UILabel m_label;

	[HideInInspector]
	protected StatusEffectData m_status;
	
	protected Fixed32 m_value;

	public PressCallback m_pressCallback;

	public StatusEffectData status 
	{
		get { return m_status; }
		set
		{
			m_status = value;

			// Both inputs must be present: a status with a zero value draws the same NullBuff
			// placeholder as having no status at all.
			if(m_status != null && m_value != Fixed32.Zero)
			{
				CUtilFunctions.SetSprite(m_icon, m_status.UiIconString(m_value));
				if(m_label != null)
					m_label.text = m_status.UiLabelString(m_value);
				if (m_secondary != null)
				{
					string sprName = m_status.UiSecondaryIcon(m_value);
					if(!string.IsNullOrEmpty(sprName))
						CUtilFunctions.SetSprite(m_secondary, sprName);
					else
						m_secondary.gameObject.SetActive(false);
				}
			}
			else
			{
				CUtilFunctions.SetSprite(m_icon, "NullBuff");

				if(m_label != null)
					m_label.text = "-";
				if (m_secondary != null)
					m_secondary.spriteName = string.Empty;
			}
		}
	}

	public Fixed32 value
	{
		get { return m_value; }
		set
		{
			m_value = value;
	
			if(m_status != null && m_value.rawValue != Fixed32.Zero.rawValue)
			{
				CUtilFunctions.SetSprite(m_icon, m_status.UiIconString(m_value));
				if(m_label != null)
					m_label.text = m_status.UiLabelString(m_value);
				if(m_secondary != null)
				{
					string sprName = m_status.UiSecondaryIcon(m_value);
					if(sprName.Length > 0)
						CUtilFunctions.SetSprite(m_secondary, sprName);
					else
						m_secondary.gameObject.SetActive(false);
				}
			}
			else
			{
				CUtilFunctions.SetSprite(m_icon, "NullBuff");
				
				if(m_label != null)
					m_label.text = "-";
				if (m_secondary != null)
					m_secondary.spriteName = string.Empty;
			}
		}
	}

	public void ClearTooltip()
	{
		// Both assignments end in the placeholder branch, so afterwards the tooltip shows the
		// NullBuff icon and a dash.
		value = Fixed32.zero;
		status = null;
	}

	public void OnClick()
	{
	}

	public void OnPress(bool isDown)
	{
		if(m_pressCallback != null)
			m_pressCallback(isDown);
	}
}
