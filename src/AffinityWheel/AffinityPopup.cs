using UnityEngine;

/** Shows a character's affinity on the affinity wheel; a tap puts it away. */
public class AffinityPopup : MonoBehaviour {

	public UISprite m_affinityIcon;
	public UILabel m_affinityName;
	/** One mark on the wheel per affinity, Metal first. */
	public GameObject[] m_highlights;

	public void Open(eAffinity affinity) {
		CUtilFunctions.SetSprite(m_affinityIcon, StatData.GetAffinitySpriteName(affinity), true);
		m_affinityName.text = affinity.ToString().Substring(1);
		for(int i = 0; i < m_highlights.Length; ++i) {
			m_highlights[i].SetActive(i == (int)affinity - 1);
		}
	}

	void OnClick() {
		gameObject.SetActive(false);
	}
}
