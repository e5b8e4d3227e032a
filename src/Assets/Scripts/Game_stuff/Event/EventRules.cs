/*
 * Shows an event's rules: a localized title built from the event's title, then the first banner in
 * the event window's UI project whose node name contains "rules", in any letter case. With no
 * project or no match, the banner keeps its earlier content.
 */
using UnityEngine;
using System.Collections.Generic;
using RalveZo;

public class EventRules : MonoBehaviour {
	
	public UILabel m_title;
	public UIScrollView m_scrollView;
	public BannerObject m_rules;
	
	public void Setup(EventInfo eventInfo)
	{
		m_title.text = string.Format(IdolLanguage.Get("evw.rules.rules"),IdolLanguage.Get(eventInfo.m_title));
		m_scrollView.ResetPosition();
		LoadRules();
	}
	
	public void LoadRules()
	{
		if(EventWindow.s_eventWindow.UIProject != null){
			List<BannerData> banners = EventWindow.s_eventWindow.UIProject.GetDescendentsOfType<BannerData>();
			for(int i = 0; i < banners.Count; i++)
			{
				if(banners[i].m_nodeName.ToLower().Contains("rules")){
					m_rules.Setup(banners[i]);
					break;
				}
			}
		}
		
		// Reset again once the banner content may have changed size.
		m_scrollView.ResetPosition();
	}
}
