/*
 * Shows one minion of a family with a class-colored background, evolution pips, a rarity overlay
 * and an owned or unowned state. Setup styles the item and loads the icon only when the minion is
 * owned and loading is allowed. Unload, Reload and Reset let the owning group drop and restore
 * icons as items scroll or get recycled.
 */
using UnityEngine;

public class MinionCollectionItem : MonoBehaviour
{
    public UISprite m_coloredBg;
    public UITexture m_minionTexture;
    public UISprite m_unowned;
    public GameObject m_owned;
    public UISprite[] m_evosOff;
    public UISprite[] m_evosOn;
    public UISprite[] m_coloredSprites;
    public MinionIcon m_minionIcon;
    public MinionCollectionTab m_tab;
    public UISprite m_rarityOverlay;
    public MinionStatData m_minion;

    public void Start()
    {
        m_minionIcon.Depth = 1;
    }
    public void Setup(MinionStatData minion, bool owned, bool loadImage)
    {
        m_minion = minion;
        // m_charType is one-based, so it is reduced by one before indexing the style tables.
        int typeIndex = minion.m_charType;
        if (m_coloredBg != null)
        {
            m_coloredBg.spriteName = MinionDisplay.s_minionLargeBackgrounds[typeIndex-1];
            m_coloredBg.color = MinionDisplay.s_minionColors[typeIndex-1];
        }
        for (int i = 0; i < m_coloredSprites.Length; ++i)
        {
            m_coloredSprites[i].color = MinionDisplay.s_minionColors[typeIndex-1];
        }
        if (owned && loadImage)
        {
            RalveZo.MinionPreview minionPreview = CStaticDataCache.Singleton.FindMinionPreviewData(minion.key);
            m_minionIcon.DefID = System.Convert.ToInt32(minion.key);
        }
        // Evolution 2 with four pips turns on pips 0 and 1, and shows the off sprites for pips 2
        // and 3.
        for (int i = 0; i < m_evosOn.Length; ++i)
        {
            m_evosOn[i].gameObject.SetActive(i < minion.m_evolution);
        }
        for (int i = 0; i < m_evosOff.Length; ++i)
        {
            m_evosOff[i].gameObject.SetActive(i >= minion.m_evolution);
        }
        
        if (m_rarityOverlay != null)
        {
            m_rarityOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[minion.m_rarity-1];
        }
        Refresh(minion, owned);
        this.gameObject.SetActive(true);
    }

    public void Refresh(MinionStatData minion, bool owned)
    {
        m_owned.SetActive(owned);
        m_unowned.gameObject.SetActive(!owned);
        // Unowned items release their icon, so no minion image is kept.
        if (!owned)
        {
            Unload();
        }
    }

    public void Unload()
    {
        m_minionIcon.DefID = 0;
    }

    public void Reload()
    {
        // Reload takes the icon ID from the preview data's minion rather than from m_minion
        // itself.
        RalveZo.MinionPreview minionPreview = CStaticDataCache.Singleton.FindMinionPreviewData(m_minion.key);
        m_minionIcon.DefID = System.Convert.ToInt32(minionPreview.m_minionData.key);
    }

    public void Reset()
    {
        Unload();
        m_minion = null;
        this.gameObject.SetActive(false);
    }
}
