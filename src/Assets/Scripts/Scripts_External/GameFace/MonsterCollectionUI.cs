/*
 * Fills one monster collection entry from a CreepPreview. SetData stores the preview, reads
 * whether it has been seen, clears the setup flag and runs Setup. Setup fills the stars, name,
 * description and affinity sprite, and requests the icon from WebImageManager, once for each
 * SetData. Unseen entries show "????" and hide m_monster. Unload releases the icon texture and
 * Refresh requests it again; OnDisable clears the entry so the next SetData starts fresh.
 */
using UnityEngine;
using RalveZo;

public class MonsterCollectionUI : MonoBehaviour
{
	public UISprite m_headerColor;
	public UISprite[] m_rarityStars;
	public UILabel m_name;
	public UILabel m_description;
	public UIWebImage m_webIcon;
	public UISprite m_affinity;
	public GameObject m_monster;
	[HideInInspector]
	public CreepPreview m_creepPreview;
	public MonsterCollectionTab m_tab;

	/// <summary>
	/// Guards Setup's one-time fill; SetData and OnDisable both clear it.
	/// </summary>
	bool m_setup;
	bool m_owned = true;

	public void SetData(CreepPreview data, bool loadImage)
	{
		m_creepPreview = data;
		// Only seen monsters get their real name, icon and description.
		m_owned = m_creepPreview.m_haveSeen.GetBool();

		m_setup = false;
		Setup(loadImage);
	}

	public void Unload()
	{
		if (m_webIcon.m_uiTexture.mainTexture != null && m_creepPreview != null)
		{
			m_webIcon.m_uiTexture.mainTexture = null;
			WebImageManager.Singleton.UnloadImage(m_creepPreview.m_imageName);
		}
    }

	public void Refresh()
	{
		if (m_webIcon.m_uiTexture.mainTexture == null)
		{
			WebImageManager.Singleton.LoadImage(m_creepPreview.m_imageName, m_webIcon, m_tab.m_loadingImage);
		}

		m_monster.SetActive(m_owned);
    }

	public void Setup(bool loadImage)
	{
		if (!m_setup)
		{
			for (int i = 0; i < m_rarityStars.Length; ++i)
			{
				// Example: with 5 star sprites and m_stars of 3, stars 0–2 show and stars 3–4 are
				// hidden.
				m_rarityStars[i].gameObject.SetActive(i < m_creepPreview.m_creepData.m_stars);
			}

			if (m_owned)
			{
				if (loadImage)
				{
					WebImageManager.Singleton.LoadImage(m_creepPreview.m_imageName, m_webIcon, m_tab.m_loadingImage);
				}
				else
				{
					// Unload only releases the icon when a texture is set and a preview exists.
					Unload();
				}

				m_name.text = m_creepPreview.m_creepData.m_displayName;

				m_description.text = m_creepPreview.m_creepData.m_cardDescription;

				CUtilFunctions.SetSprite(m_affinity, m_creepPreview.m_creepData.GetSmallAffinitySpriteName());
			}
			else
			{
				m_name.text = "????";
			}

			m_setup = true;
		}

		// This runs on every Setup call, even when the fill above was skipped.
		m_monster.SetActive(m_owned);

		gameObject.SetActive(true);
    }

	public void OnDisable()
	{
		for (int i = 0; i < m_rarityStars.Length; ++i)
		{
			m_rarityStars[i].gameObject.SetActive(false);
		}

		m_name.text = string.Empty;

		m_setup = false;
		// Setup and Refresh read m_creepPreview, so SetData must run again before either of them.
		m_creepPreview = null;
    }
}
