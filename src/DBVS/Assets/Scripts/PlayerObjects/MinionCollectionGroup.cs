/*
 * Displays one evolution family as a header with rarity stars and a name, plus up to four item
 * slots indexed by evolution. InitItems must run first: owned groups clone the template into four
 * slots, while unowned groups destroy it and show only the header. SetData then routes each family
 * member to Setup and calls CheckOwned. OnDisable clears the items, stars and name so the group
 * can be reused.
 */
using UnityEngine;

public class MinionCollectionGroup : MonoBehaviour
{
    public MinionCollectionItem m_firstEvo;
    public UIGrid m_grid;
    public UISprite m_headerColor;
    public UISprite[] m_rarityStars;
    public UILabel m_name;
    bool m_setup = false;
    public MinionCollectionGroupData m_data;
    MinionCollectionItem[] m_items = new MinionCollectionItem[4];

    bool m_owned  = true;
    public void InitItems(bool owned)
    {
        m_owned = owned;
        if (m_owned)
        {
            m_items[0] = m_firstEvo;
            // Slot 0 is the template itself, and slots 1 to 3 are hidden clones sharing its
            // parent.
            for (int i = 1; i < m_items.Length; ++i)
            {
                m_items[i] = CUtilFunctions.InstantiateSharedParent(m_firstEvo.gameObject).GetComponent<MinionCollectionItem>();
                m_items[i].gameObject.SetActive(false);
            }
        }
        else
        {
            Object.Destroy(m_firstEvo.gameObject);
        }
    }
    public void SetData(MinionCollectionGroupData data, bool loadImage)
    {
        m_data = data;
        // Cleared so the first Setup call for the new data rewrites the header.
        m_setup = false;
        for (int i = 0; i < m_data.m_minions.Length; ++i)
        {
            Setup(m_data.m_minions[i], m_data.m_owned[i], loadImage);
        }
        CheckOwned();
    }
    public void Unload()
    {
        for (int i = 0; i < m_items.Length; ++i)
        {
            m_items[i].Unload();
        }
    }
    public void Refresh()
    {
        for (int i = 0; i < m_items.Length; ++i)
        {
            // Unowned slots are skipped, so their icons stay unloaded.
            if (m_data.m_owned[i])
            {
                m_items[i].Reload();
            }
        }
    }
    public void Setup(MinionStatData minion, bool owned, bool loadImage)
    {
        if (!m_setup)
        {
            int index = 0;
            for (index = 0; index < minion.m_rarity; ++index)
            {
                m_rarityStars[index].gameObject.SetActive(true);
            }
            m_headerColor.spriteName = MinionDisplay.s_minionBanners[minion.m_charType - 1];
            m_headerColor.color = MinionDisplay.s_minionColors[minion.m_charType - 1];
            m_name.text = minion.m_displayName;
            m_setup = true;
        }
        if (m_owned)
        {
            // Evolutions 1 to 4 map to item slots 0 to 3.
            m_items[minion.m_evolution - 1].Setup(minion, owned, loadImage);
        }
        this.gameObject.SetActive(true);
    }

    public void CheckOwned()
    {
        // Data that has never been placed keeps index -1 and is left alone. Any other group with
        // no owned member hides all its items and is renamed, then the grid repositions.
        if (m_data.m_index >= 0)
        {
            if (!m_data.HasOwned)
            {
                if (m_owned)
                {
                    for (int i = 0; i < m_items.Length; ++i)
                    {
                        m_items[i].gameObject.SetActive(false);
                    }
                }
                gameObject.name = "NoOwnedMiniones" + m_name.text;
            }
            else
            {
                gameObject.name = "Owned" + m_name.text;
            }
            m_grid.Reposition();
        }
    }
    public void OnDisable()
    {
        if (m_owned)
        {
            for (int i = 0; i < m_items.Length; ++i)
            {
                if (m_items[i] != null)
                {
                    m_items[i].Reset();
                }
            }
        }
        for (int i = 0; i < m_rarityStars.Length; ++i)
        {
            m_rarityStars[i].gameObject.SetActive(false);
        }
        m_name.text = string.Empty;
        m_setup = false;
        m_data = null;
    }
}
