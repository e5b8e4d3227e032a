/*
 * Fills a hero card's labels, rarity and evolution sprites, web icon and stat labels from a
 * CHeroItem. Assigning HeroItem stores the item and redraws at once, and Start redraws again if an
 * item was assigned before the component started. Close drops the item reference after the base
 * close.
 */
using System;
using UnityEngine;

public class DescriptionItem : CWindow 
{
	public enum StatType
	{
		Attack		= 0,
		Health		= 1,
		Speed		= 2,
		Bonus		= 3,
		Range		= 4
	}
	
	public UISprite[]			m_evolution;
	public UILabel				m_level;
	public UILabel				m_name;
	public UISprite[]			m_rarity;
	public UITexture			m_icon;
	public UIWebImage			m_webIcon;
	public UISprite             m_highlight;
	public InventoryWindow		m_window;
	
	protected CHeroItem			m_item;
	public CHeroItem HeroItem
	{
		set 
		{
			m_item = value;
			RefreshItem();
		}
		
		get
		{
			return m_item;
		}
	}

	
	public UILabel				m_description;
	public UILabel[]			m_stats;
	
	protected bool				m_initialized;
	
	public override void Start()
	{
		if(m_item != null)
		{
			RefreshItem();
		}		
	}
	
	protected void RefreshItem()
	{
		m_name.text = m_item.m_data.m_name;
		m_level.text = "Lv " + m_item.CalcLevel().ToString();
		
		//blue rarity
		int i = 0;
		// Shows the first m_rarity sprites up to the data's rarity and hides the rest. For
		// example, rarity 3 with five sprites shows indices 0–2 and hides 3–4. Rarity must not
		// exceed the array length.
		for(;i < m_item.m_data.m_rarity;i++)
		{
			m_rarity[i].gameObject.SetActive(true);
		}
		for(;i < m_rarity.Length;i++)
		{
			m_rarity[i].gameObject.SetActive(false);
		}
		
		//yellow evolution
		for(i = 0;i < m_item.m_data.m_evolution;i++)
		{
			// Earned evolution steps are tinted yellow and the rest grey.
			m_evolution[i].color = Color.yellow;
		}
		for(;i < m_evolution.Length;i++)
		{
			m_evolution[i].color = Color.grey;
		}
		
		//web icon
		WebImageManager.Singleton.LoadImage(m_item.m_previewData.m_iconName, m_webIcon);
		
		//Stats
		m_description.text = m_item.m_data.m_description;
		// Slots are addressed through StatType, so m_stats must be laid out in the order Attack,
		// Health, Speed, Bonus, Range.
		m_stats[(int)StatType.Attack].text = m_item.m_attack.ToString();
		m_stats[(int)StatType.Health].text = m_item.m_health.ToString();
		m_stats[(int)StatType.Speed].text = m_item.m_attSpeed.ToString();
		m_stats[(int)StatType.Bonus].text = m_item.m_data.m_heartBonus.ToString();
		m_stats[(int)StatType.Range].text = m_item.m_data.m_rangeMax.ToString();
	
	}
	
	public virtual void Initialize()
	{
		if(!m_initialized)
		{
			
			m_initialized = true;
		}
	}

	public override void Close()
	{
		base.Close();
		
		m_item = null;
	}
}
