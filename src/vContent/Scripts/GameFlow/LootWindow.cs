/*
 * Declares the fields of a modal loot list: a grid, scroll controls, item templates and a fixed
 * array of 50 inventory item slots.
 */
using UnityEngine;

public class LootWindow : CModalWindow 
{
	private const int s_numEntries = 50;

	public UIGrid m_grid;
	public UIScrollBar m_scrollbar;
	public UIScrollView m_dragPanel;
	
	HeroAssetManager.HeroLoadData m_loadData;
	
	public static ResultsWindow s_inventoryWindow;
	
	public InventoryItem m_item;
	public RewardItem m_rewardItem;
	
	InventoryItem		m_selectedItem = null;
	bool				m_initialized = false;
	bool				m_started = false;
	
	InventoryItem[] m_items = new InventoryItem[s_numEntries];
}
