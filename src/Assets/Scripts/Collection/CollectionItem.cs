using UnityEngine;
using System;
using RalveZo;

/// <summary>
/// One evolution slot, used by CollectionGroup through Setup, Unload, Reload and Reset.
/// </summary>
public class CollectionItem : MonoBehaviour {
	public UISprite         m_coloredBg;		// images colored depending on the hero class
	public UITexture        m_heroTexture;		// loadable texture for a hero
	public UISprite         m_unowned;			// shows and tints the image if not owned
	public GameObject       m_owned;			// sprite to make image black and white
	public UISprite[]       m_evosOff;			// evolution image to show how many have been obtained
	public UISprite[]       m_evosOn;			// evolution-ed image
	public UISprite[]       m_coloredSprites;	// an array of sprites that need to be colored?
	public HeroIcon         m_heroIcon;			// the icon for the hero
	public HeroCollectionTab m_tab;				// the collection tab holding all of the data
	public UISprite			m_rarityOverlay;	// rarity border of the icon
	
	public HeroData m_hero;						// the hero that this grid item is holding

	// force a high depth
	public void Start()
	{
		m_heroIcon.Depth = 1;
	}

	// show this hero in the view
	public void Setup(HeroData hero, bool owned, bool loadImage)
	{
		m_hero = hero;
		int charType = hero.m_charType;
		
		// set the color of the images depending on the hero class
		if (m_coloredBg != null)
		{
			// m_charType is 1-based, so type 1 uses entry 0.
			m_coloredBg.spriteName = HeroDisplay.s_heroLargBackgrounds[charType-1];
			m_coloredBg.color      = HeroDisplay.s_heroColors[charType-1];
		}

		for (int i = 0; i < m_coloredSprites.Length; i++)
		{
			m_coloredSprites[i].color = HeroDisplay.s_heroColors[charType-1];
		}
		
		// if we own this hero, load the image
		if (owned && loadImage)
		{
			HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData(hero.key);
			// hero.key must be numeric; Convert.ToInt32 throws on text that is not. DefID 0 is the
			// value Unload uses for no image.
			m_heroIcon.DefID = Convert.ToInt32(hero.key);
		}

		for (int i = 0; i < m_evosOn.Length; i++)
		{
			// Evolution N shows the first N "on" pips and leaves the rest "off"; with four pips
			// and evolution 2, pips 0-1 are on and 2-3 are off.
			m_evosOn[i].gameObject.SetActive(i < hero.m_evolution);
		}
		for (int i = 0; i < m_evosOff.Length; i++)
		{
			m_evosOff[i].gameObject.SetActive(i >= hero.m_evolution);
		}

		if (m_rarityOverlay != null)
		{
			// m_rarity is 1-based here, so rarity 1 uses entry 0.
			m_rarityOverlay.spriteName = HeroDisplay.s_cardRarityOverlays[hero.m_rarity - 1];
		}

		// Runs after the image step so an unowned hero also clears any image left from earlier use
		// of this item.
		Refresh(hero, owned);
		
		gameObject.SetActive(true);
	}

	// refresh this hero item
	public void Refresh(HeroData hero, bool owned)
	{
		m_owned.SetActive(owned);
		m_unowned.gameObject.SetActive(!owned);
		
		// if not owned, unload the image
		if (!owned)
		{
			Unload();
		}
	}

	// unload the image
	public void Unload()
	{
		m_heroIcon.DefID = 0;
	}
	
	// reload the image
	public void Reload()
	{
		// Needs m_hero from Setup; after Reset it is null.
		HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData(m_hero.key);
		m_heroIcon.DefID = Convert.ToInt32(preview.m_heroData.key);
	}

	// needed for pooling of grid items
	public void Reset()
	{
		Unload();
		m_hero = null;
		gameObject.SetActive(false);
	}
}
