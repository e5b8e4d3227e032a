/*
 * Gives a list item's optional label and sprite text or a sprite name, finding a missing reference
 * on the same GameObject first; a null label becomes empty text.
 */
using UnityEngine;

public class CUIListItem : CUIEventReceiver {
	public UISprite m_sprite;
	public UILabel m_label;

	public UISlider m_slider;

	public void SetLabel(string labelText) {
		if(labelText == null) {
			labelText = string.Empty;
		}

		if(m_label == null) {
			m_label = GetComponent<UILabel>();
		}

		if(m_label != null) {
			m_label.text = labelText;
		}
	}

	public void SetSprite(string spriteName, bool setSize) {
		if(m_sprite == null) {
			m_sprite = GetComponent<UISprite>();
		}

		CUtilFunctions.SetSprite(m_sprite, spriteName, setSize);
	}
}
