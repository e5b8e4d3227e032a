using UnityEngine;
using System.Collections.Generic;
using RalveZo;

// the main collection view
public class CollectionWindow : CWindow {
	public MapCollectionItem m_sampleMapItem;			// the sample map item
	public UIGrid            m_categoryGrid;			// the grid holding the categories
	public UILabel			 m_cubeCount;				// state cube count;
	public CollectionWindowTab[] 	m_tabs;					// collection tabs (unit, monster, minion)
	public UISprite[]		 m_buttonBGs;				// highlight colors for the currently selected tab

	private CollectionWindowTab m_currentTab; // the current bundle (query) that is loaded
	private bool m_initialized = false;


	// load the bundles as they appear in the TSV file.
	// parse each bundle Def and create a map item
	void Initialize()
	{
		// OnOpen runs every time the window opens, so this guard keeps the category items from
		// being created again.
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;

		// m_collectionTab starts at its default kHero (0), so tab 0 keeps the two in step.
		m_currentTab = m_tabs[0];

		for(int i=0; i<m_buttonBGs.Length; ++i)
		{
			// Button backgrounds are indexed by eCollectionTab value.
			if(i == (int)m_collectionTab)
				m_buttonBGs[i].spriteName = "ffON";
			else
				m_buttonBGs[i].spriteName = "ButtonBlue";
		}

		for(int i=0; i<m_tabs.Length; ++i)
		{
			m_tabs[i].gameObject.SetActive(i == (int)m_collectionTab);
		}

		List<DatabaseObject> CollectionDefs = StaticDatatableManager.Singleton.GetTable("CollectionDef");

		int c = CollectionDefs.Count;

		// One entry per CollectionDef row in table order; that index is the category index used by
		// m_selectedCategory and the tab count arrays.
		m_mapCollectionItems = new MapCollectionItem[CollectionDefs.Count];
		m_visibleCollection = new bool[CollectionDefs.Count];
		for(int i=0; i<c; ++i)
		{

			// Every row must be a CollectionDef; otherwise def is null and the next line throws.
			CollectionDef def = CollectionDefs[i] as CollectionDef;
			m_visibleCollection[i] = def.m_visible;
			m_mapCollectionItems[i] = (CUtilFunctions.InstantiateSharedParent(m_sampleMapItem.gameObject) as GameObject).GetComponent<MapCollectionItem>();

			m_mapCollectionItems[i].m_title.text = def.m_title;
			m_mapCollectionItems[i].name = "Collection_" + i;
			m_mapCollectionItems[i].gameObject.SetActive(true);

			// store references and set up index
			m_mapCollectionItems[i].m_index = i;
			m_mapCollectionItems[i].m_collectionWindow = this;
			m_mapCollectionItems[i].SetSelected(false);
		}

		// The template is hidden only after all clones are made and switched on.
		m_sampleMapItem.gameObject.SetActive(false);
		m_categoryGrid.Reposition();
		// Each tab keeps its own selected category; highlight the one belonging to the starting
		// tab.
		m_mapCollectionItems[m_currentTab.m_selectedCategory].SetSelected(true);
	}

	public void HeroesTabClicked()
	{
		SetTab(eCollectionTab.kHero);
	}
	
	public void MonstersTabClicked()
	{
		SetTab(eCollectionTab.kCreep);
	}
	
	public void MinionsTabClicked()
	{
		SetTab(eCollectionTab.kMinion);
	}


	private eCollectionTab m_collectionTab;

	public void SetTab(eCollectionTab newTab)
	{
		// Clicking the current tab does nothing, so its grid is not rebuilt.
		if(m_collectionTab != newTab)
		{
			m_collectionTab = newTab;
			// Deselect using the old tab's category before m_currentTab changes.
			m_mapCollectionItems[m_currentTab.m_selectedCategory].SetSelected(false);
			m_currentTab = m_tabs[(int)m_collectionTab];

			// hide old tabs and show new
			for(int i=0; i<m_tabs.Length; ++i)
			{
				m_tabs[i].gameObject.SetActive(i == (int)m_collectionTab);
			}
			m_mapCollectionItems[m_currentTab.m_selectedCategory].SetSelected(true);
			m_currentTab.SetupCollection();

			//change background of button
			for(int i=0;i<m_buttonBGs.Length;++i)	
			{
				if(i == (int)m_collectionTab)
				{
					m_buttonBGs[i].spriteName = "ffON";
					// Selected button is 80 wide and the others 84; Initialize sets no widths, so
					// these apply from the first switch.
					m_buttonBGs[i].width = 80;
				}
				else
				{
					m_buttonBGs[i].spriteName = "ButtonBlue";
					m_buttonBGs[i].width = 84;
				}
			}

			UpdateCollectionCounts();
		}
	}

	// filter the hero query by bundle.
	// setup the query again and re-count the collection counts
	public void CollectionClicked(int index)
	{
		// do nothing if we just clicked on the same bundle
		if (index == m_currentTab.m_selectedCategory)
		{
			return;
		}

		m_mapCollectionItems[m_currentTab.m_selectedCategory].SetSelected(false);
		m_currentTab.m_selectedCategory = index;
		m_mapCollectionItems[m_currentTab.m_selectedCategory].SetSelected(true);

		// re-setup the UI
		m_currentTab.SetupCollection();
		UpdateCollectionCounts();
	}

	// update the collection counts on the UI.
	// deactivate UI items if none of that class are present.
	// set the correct text for the amount of owned and unowned heroes.
	private MapCollectionItem[] m_mapCollectionItems;
	public bool[] m_visibleCollection;
	public void UpdateCollectionCounts()
	{
		// update bundle counts
		for (int i = 0; i < m_currentTab.m_collectionCounts.Length; i++)
		{
			// The tab's count arrays must not be longer than the CollectionDef table. A category
			// shows only when it has items and its def is visible.
			m_mapCollectionItems[i].gameObject.SetActive(m_currentTab.m_collectionCounts[i] > 0 && m_visibleCollection[i]);

			if (m_mapCollectionItems[i].gameObject.activeSelf)
			{
				// For example, 3 owned out of 10 reads "3 of 10".
				m_mapCollectionItems[i].m_numFound.text = string.Format("{0} of {1}",
				                                                                 m_currentTab.m_ownedCounts[i],
				                                                                         m_currentTab.m_collectionCounts[i]);
			}
		}

		m_categoryGrid.Reposition();
	}

	// open the collection window. setup all of the UI.
	// set the data and setup the first collection window.
	// once the window is setup, check to see if the bundles being shown contain the current state of the game.
	// if so, set the appropiate alerts.
	public override void OnOpen ()
	{
		base.OnOpen ();

		// Must run first, since the count update below uses the category items and m_currentTab
		// set there.
		Initialize();

		for(int i=0; i<m_tabs.Length; ++i)
		{
			m_tabs[i].SetupCollectionData();
		}

		m_currentTab.SetupCollection();
		UpdateCollectionCounts();

		BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, false);

		if (m_cubeCount != null)
		{
			// "n0" adds group separators and no decimals, e.g. 12345 becomes "12,345" under an
			// English culture.
			m_cubeCount.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes));
		}
	}

	public override void Back ()
	{
		CloseWindow();
	}
}
