/*
 * PvPRules shows the PvP rules banner in a scroll view. LoadRules takes the first banner from
 * PvPMainScreenUI.UIProject whose node name contains "rules" in any letter case, hands it to
 * m_rules and resets the scroll position.
 */
using UnityEngine;

public class PvPRules : MonoBehaviour 
{
    public UIScrollView m_scrollView;
    public BannerObject m_rules;

    public void Open()
    {
        m_scrollView.ResetPosition();
    }

    public void Setup()
    {
        m_scrollView.ResetPosition();
        LoadRules();
    }

    public void LoadRules()
    {
        // With no UIProject loaded nothing is set up, but the scroll view is still reset.
        if (PvPMainScreenUI.UIProject != null)
        {
            var banners = PvPMainScreenUI.UIProject.GetDescendentsOfType<RalveZo.BannerData>();
            for(int i = 0; i < banners.Count; i++)
            {
                if(banners[i].m_nodeName.ToLower().Contains("rules"))
                {
                    m_rules.Setup(banners[i]);
                    break;
                }
            }
        }

        m_scrollView.ResetPosition();
    }
}
