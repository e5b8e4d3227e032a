/*
 * Shows one CActiveMinionItem as a selectable card. Setup fills the name, description, affinity,
 * rarity pips, cost, DPS, health and class colour. It also plays the walk animation facing
 * diagonally and centres the sprite from its padding. A null item, or one without data, makes
 * Setup call Unload, which resets the card and hides it. Refresh only replays the animation and
 * repositions the sprite, leaving the labels as they are. Awake records the sprite's authored
 * position, and Setup and Refresh rely on it.
 */
using UnityEngine;

public class MinionSelectionItem : MonoBehaviour
{
    public IMAnimatedSprite m_characterSprite;
    public int m_iconDepth;
    public UILabel m_name;
    public UILabel m_description;
    public UISprite m_affinity;
    public UISprite[] m_rarities;
    public UISprite m_blocker;
    public UILabel m_cost;
    public UILabel m_attack;
    public UILabel m_health;
    public GameObject m_highlight;
    public UISprite m_bg;

    [HideInInspector]
    public bool m_selected;

    public CActiveMinionItem m_minionItem;

    /// <summary>
    /// A unit-length diagonal with a positive x and a negative y, used as the facing for the walk
    /// animation.
    /// </summary>
    static Fixed2 s_diag = new Fixed2(FixedPoint.FromThousandths(707), FixedPoint.FromThousandths(-707));

    /// <summary>
    /// The sprite's authored local position, added back after each centring so that the card layout
    /// keeps its placement.
    /// </summary>
    private Vector3 m_iconOffset = Vector3.zero;

    public void Awake()
    {
        m_iconOffset = m_characterSprite.transform.localPosition;
    }

    public void Setup(CActiveMinionItem minionItem)
    {
        m_minionItem = minionItem;

        // Both the active item and its data are required, otherwise the card is unloaded.
        if (m_minionItem != null && m_minionItem.MinionItem.m_data != null)
        {
            if (m_name != null)
            {
                m_name.text = m_minionItem.MinionItem.m_data.m_displayName;
            }

            CUtilFunctions.SetSprite(m_affinity, m_minionItem.MinionItem.m_data.GetSmallAffinitySpriteName());

            if (m_description != null)
            {
                m_description.text = m_minionItem.MinionItem.m_data.m_description;
            }

            m_characterSprite.PlayAnimWithFacing(((RalveZo.MinionCharacterData)m_minionItem.m_characterData).m_walkAnim, s_diag, FixedPoint.Zero);
            Vector3 pos = m_characterSprite.transform.localPosition;
            // Shifts the sprite by half the padding difference to centre its visible part. For
            // example, a right padding of 10 and a left padding of 4 give x = 3.
            pos.x = (m_characterSprite.SpriteData.paddingRight - m_characterSprite.SpriteData.paddingLeft) / 2;
            pos.y = (m_characterSprite.SpriteData.paddingTop - m_characterSprite.SpriteData.paddingBottom) / 2;
            m_characterSprite.transform.localPosition = pos + m_iconOffset;
            m_characterSprite.Depth = m_iconDepth;

            for (int i = 0; i < m_rarities.Length; i++)
            {
                // Turns on pips below the rarity. For example, rarity 2 shows pips 0 and 1.
                m_rarities[i].gameObject.SetActive(i < m_minionItem.MinionItem.m_data.m_rarity);
            }

            if (m_blocker != null)
            {
                m_blocker.gameObject.SetActive(false);
            }

            m_cost.text = m_minionItem.MinionItem.m_waveCost.ToString();
            m_cost.gameObject.SetActive(true);

            if (m_attack != null)
            {
                m_attack.text = m_minionItem.MinionItem.dps.ToString();
            }

            if (m_health != null)
            {
                m_health.text = m_minionItem.MinionItem.m_health.ToString();
            }

            if (m_bg != null)
            {
                // The background colour is picked by character type minus one.
                m_bg.color = MinionDisplay.s_minionColors[m_minionItem.MinionItem.m_data.m_charType-1];
            }

            // A newly set-up card starts unhighlighted and visible.
            SetHighlight(false);

            gameObject.SetActive(true);
        }
        else
        {
            Unload();
        }
    }

    public void SetHighlight(bool highlight)
    {
        if (m_highlight != null)
        {
            m_highlight.SetActive(highlight);
        }
    }

    /// <summary>
    /// Returns the card to a blank state: white background, hidden cost, empty affinity sprite and
    /// a hidden object.
    /// </summary>
    public void Unload()
    {
        SetHighlight(false);
        m_bg.color = Color.white;
        m_cost.gameObject.SetActive(false);
        m_affinity.spriteName = string.Empty;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Repeats Setup's animation and centring for the current item without touching the labels. It
    /// needs m_minionItem to be set.
    /// </summary>
    public void Refresh()
    {
        m_characterSprite.PlayAnimWithFacing(((RalveZo.MinionCharacterData)m_minionItem.m_characterData).m_walkAnim, s_diag, FixedPoint.Zero);
        Vector3 pos = m_characterSprite.transform.localPosition;
        pos.x = (m_characterSprite.SpriteData.paddingRight - m_characterSprite.SpriteData.paddingLeft) / 2;
        pos.y = (m_characterSprite.SpriteData.paddingTop - m_characterSprite.SpriteData.paddingBottom) / 2;
        m_characterSprite.transform.localPosition = pos + m_iconOffset;

        m_characterSprite.Depth = m_iconDepth;
    }
}
