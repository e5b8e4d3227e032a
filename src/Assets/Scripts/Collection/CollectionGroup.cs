using UnityEngine;
using RalveZo;

// display an evolution group in the collection
public class CollectionGroup : MonoBehaviour {
	public CollectionItem   m_firstEvo;		// prefab object of the first evolution item
	public UIGrid           m_grid;			// grid holding the evolutions
	public UISprite         m_headerColor;	// image to color based on the hero class
	public UISprite[]       m_rarityStars;	// images to color/show the rarity of the units
	public UILabel          m_name;			// name of the hero group

	/// <summary>
	/// Sized for four evolutions; evolution N is stored in slot N-1, so m_evolution must be 1 to 4.
	/// </summary>
	private CollectionItem[]        m_items = new CollectionItem[4];	// the evolution visual item prefabs
	private bool                    m_setup = false;					// has this been setup?
	private bool					m_owned = true;						// is this group owned?
	public CollectionGroupData		m_data;								// the collection group data

	public void InitItems(bool owned)
	{
		// keep track of whether this group has been owned at all. use your first
		// evolution as the UI primary if the user DOES own one
		m_owned = owned;
		if (m_owned)
		{
			m_items[0] = m_firstEvo;
			
			// instantiate the rest of the evolution visuals, and keep track of references
			// to all of them
			for (int i = 1; i < m_items.Length; i++)
			{
				// Slots 1-3 are clones placed under the same parent as m_firstEvo and stay hidden
				// until Setup activates them.
				m_items[i] = CUtilFunctions.InstantiateSharedParent(m_firstEvo.gameObject).GetComponent<CollectionItem>();
				m_items[i].gameObject.SetActive(false);
			}
		}
		else
		{
			// if you dont own any, destroy the initial prefab
			GameObject.Destroy(m_firstEvo.gameObject);
		}
	}

	// set the data and load the images if the UI view needs it
	public void SetData(CollectionGroupData data, bool loadImage)
	{
		m_data = data;
		// Cleared so the first hero of the new data repaints the header, stars and name.
		m_setup = false;

		// setup each evolution
		for (int i = 0; i < m_data.m_heroes.Length; i++)
		{
			// m_owned is read with the same index, so it must be at least as long as m_heroes.
			Setup(m_data.m_heroes[i], m_data.m_owned[i], loadImage);
		}

		// check if owned
		CheckOwned();
	}

	// unload the images from the evolution items
	public void Unload()
	{
		// Needs InitItems(true) to have run; otherwise the slots are null.
		for (int i = 0; i < m_items.Length; i++)
		{
			m_items[i].Unload();
		}
	}

	// refresh owned hero icons
	public void Refresh()
	{
		for (int i = 0; i < m_items.Length; i++)
		{
			// Indexed by slot, so m_data.m_owned must hold at least four entries.
			if (m_data.m_owned[i])
			{
				m_items[i].Reload();
			}
		}
	}

	// setup a specific evolution
	public void Setup(HeroData hero, bool owned, bool loadImage)
	{
		// only setup the background if this data was empty
		if (!m_setup)
		{
			// show the proper number of rarity stars
			for (int i = 0; i < hero.m_rarity; i++)
			{
				// Stars are only switched on here and OnDisable switches them all off, so m_rarity
				// must not exceed m_rarityStars.Length.
				m_rarityStars[i].gameObject.SetActive(true);
			}

			// m_charType is 1-based: type 1 uses entry 0.
			m_headerColor.spriteName = HeroDisplay.s_heroBanners[hero.m_charType - 1];
			m_headerColor.color      = HeroDisplay.s_heroColors[hero.m_charType-1];
			m_name.text              = hero.m_name;
			m_setup = true;
		}

		if (m_owned)
		{
			m_items[hero.m_evolution-1].Setup(hero, owned, loadImage);
		}

		gameObject.SetActive(true);
	}

	// check if this group is owned, and destroy the grid items if its not
	public void CheckOwned()
	{
		// A negative index skips both the owned check and the grid reposition.
		if (m_data.m_index >= 0)
		{
			// check if this group is owned
			if (!m_data.HasOwned)
			{
				if (m_owned)
				{
					for (int i = 0; i < m_items.Length; i++)
					{
						m_items[i].gameObject.SetActive(false);
					}
				}
				
				// set sorting back into query order
				gameObject.name = "NoOwnedHeroes" + m_name.text;
			}
			else
			{
				gameObject.name = "Owned" + m_name.text;
			}
			
			m_grid.Reposition();
		}
	}

	// when deactivated, reset the data
	public void OnDisable()
	{
		if (m_owned)
		{
			for (int i = 0; i < m_items.Length; i++)
			{
				// m_owned starts true and the slots stay null until InitItems runs, so a slot can
				// be empty here.
				if (m_items[i] != null)
				{
					m_items[i].Reset();
				}
			}
		}

		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			m_rarityStars[i].gameObject.SetActive(false);
		}
		m_name.text   = string.Empty;
		m_setup       = false;
		// After re-enabling, Refresh and CheckOwned need SetData again, since both read m_data.
		m_data        = null;
	}
}
