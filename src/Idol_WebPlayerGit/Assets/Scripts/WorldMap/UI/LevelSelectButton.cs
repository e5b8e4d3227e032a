/*
 * A level button that finds its child label and glow on Awake, lights the glow when selected, and
 * disables its UIButton on the next Update after m_disable is set.
 */
using UnityEngine;

public class LevelSelectButton : MonoBehaviour
{
    [HideInInspector]
    UILabel m_nameLabel;
    [HideInInspector]
    GameObject m_glow;

    public int m_levelIndex;

    [HideInInspector]
    public UIButton m_uiButton;

    public bool m_disable;

    void Awake()
    {
        m_nameLabel = transform.Find("Label").GetComponent<UILabel>();
        m_glow = transform.Find("Glow").gameObject;
        m_uiButton = GetComponent<UIButton>();
    }

    public void SetLabel(string label)
    {
        m_nameLabel.text = label;
    }

    public void Completed(bool completed)
    {
    }

    public void Active(bool completed)
    {
    }

    public void Select(bool selected)
    {
        m_glow.SetActive(selected);
    }

    public void Update()
    {
        // The flag is cleared after one use, so the button is disabled once and never re-enabled
        // here.
        if (m_disable)
        {
            m_uiButton.isEnabled = false;
            m_disable = false;
        }
    }

}
