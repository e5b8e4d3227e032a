/*
 * Displays one slot of a team, showing either a hero, a minion or nothing. Setup(CHeroItem) and
 * Setup(CMinionItem) each clear the other kind before filling the name, affinity sprite, icon and
 * background, so at most one of m_hero and m_minion is set. m_inInventory chooses between a banner
 * look and a card look with an inset, a rarity frame and empty/filled placeholders. Clicks go back
 * to the owning TeamSelection, which removes the item from its current deck before the slot is
 * blanked and the member grid is laid out again.
 */
using UnityEngine;

public class TeamMemberUI : MonoBehaviour 
{
    public UILabel m_name;
    public UISprite m_affinity;
    public UISprite m_background;
    public UISprite m_inset;
    public UISprite m_frame;
    public HeroIcon m_heroIcon;
    public MinionIcon m_minionIcon;
    /// <summary>
    /// Draw depth that Awake copies onto both icons.
    /// </summary>
    public int m_iconDepth;

    public TeamSelection m_teamSelection;

    public GameObject m_empty;
    public GameObject m_notEmpty;

    public UISprite m_backgroundLight;

    public CHeroItem m_hero;
    public CMinionItem m_minion;

    /// <summary>
    /// When true the slot uses the card layout with empty/filled placeholders; when false it uses a
    /// banner, and an empty slot deactivates the whole object.
    /// </summary>
    public bool m_inInventory;

    /// <summary>
    /// Runs before any Setup call, so the icons carry the configured depth before they first
    /// receive an item.
    /// </summary>
    public void Awake()
    {
        if(m_heroIcon != null)
        {
            m_heroIcon.Depth = m_iconDepth;
        }
        if(m_minionIcon != null)
        {
            m_minionIcon.Depth = m_iconDepth;
        }
    }

    public void Setup(CHeroItem hero)
    {
        // Clearing the minion first keeps the slot holding a single kind, which RemoveClicked
        // relies on.
        m_minion = null;
        m_hero = hero;
        m_name.text = m_hero.m_data.m_name;
        CUtilFunctions.SetSprite(m_affinity, m_hero.m_data.GetSmallAffinitySpriteName(), true);

        if(m_heroIcon != null)
        {
            m_heroIcon.HeroItem = hero;
        }
        if(m_minionIcon != null)
        {
            m_minionIcon.MinionItem = null;
        }

        if(!m_inInventory)
        {
            // Character types and rarity are 1-based: a type of 1 reads entry 0 of each table, and
            // a value of 0 or one above the table length throws IndexOutOfRangeException.
            m_background.spriteName = HeroDisplay.s_heroBanners[m_hero.m_data.m_charType-1];
            m_background.color = HeroDisplay.s_heroColors[m_hero.m_data.m_charType-1];
        }
        else
        {
            // m_notEmpty is only touched when m_empty is assigned, so the two are expected to be
            // assigned together.
            if(m_empty != null)
            {
                m_empty.SetActive(false);
                m_notEmpty.SetActive(true);
            }

            m_background.spriteName = HeroDisplay.s_heroLargBackgrounds[m_hero.m_data.m_charType-1];
            m_background.color = HeroDisplay.s_heroColors[m_hero.m_data.m_charType-1];
            m_inset.spriteName = HeroDisplay.s_miniCardInsets[m_hero.m_data.m_charType-1];
            m_frame.spriteName = HeroDisplay.s_cardRarityOverlays[m_hero.m_data.m_rarity-1];
        }

        // The light is shown for heroes and hidden by the minion setup, so a slot reused across
        // kinds switches it.
        if(m_backgroundLight != null)
        {
            m_backgroundLight.gameObject.SetActive(true);
        }
    }

    public void Setup(CMinionItem minion)
    {
        m_hero = null;
        m_minion = minion;
        m_name.text = m_minion.m_data.m_displayName;
        CUtilFunctions.SetSprite(m_affinity, m_minion.m_data.GetSmallAffinitySpriteName(), true);
        
        if(m_heroIcon != null)
        {
            m_heroIcon.HeroItem = null;
        }
        if(m_minionIcon != null)
        {
            m_minionIcon.MinionItem = minion;
        }

        if(!m_inInventory)
        {
            m_background.spriteName = MinionDisplay.s_minionBanners[m_minion.m_data.m_charType-1];
            m_background.color = MinionDisplay.s_minionColors[m_minion.m_data.m_charType-1];
        }
        else
        {
            if(m_empty != null)
            {
                m_empty.SetActive(false);
                m_notEmpty.SetActive(true);
            }

            m_background.spriteName = MinionDisplay.s_minionLargeBackgrounds[m_minion.m_data.m_charType-1];
            m_background.color = MinionDisplay.s_minionColors[m_minion.m_data.m_charType-1];
            m_inset.spriteName = MinionDisplay.s_miniCardInsets[m_minion.m_data.m_charType-1];
            m_frame.spriteName = MinionDisplay.s_cardRarityOverlays[m_minion.m_data.m_rarity-1];
        }

        if(m_backgroundLight != null)
        {
            m_backgroundLight.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears both items, the name and the affinity sprite. Outside the inventory the object is
    /// deactivated, and TeamSelection activates it again straight after whenever empty slots are
    /// shown.
    /// </summary>
    public void SetupEmpty()
    {
        m_hero = null;
        m_minion = null;
        m_name.text = string.Empty;
        CUtilFunctions.SetSprite(m_affinity, string.Empty, false);
        
        if(m_heroIcon != null)
        {
            m_heroIcon.HeroItem = null;
        }
        if(m_minionIcon != null)
        {
            m_minionIcon.MinionItem = null;
        }

        if(!m_inInventory)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if(m_empty != null)
            {
                m_empty.SetActive(true);
                m_notEmpty.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only an empty slot reacts, and it sends "SetSelectionMode" with true to every open window
    /// through the window manager.
    /// </summary>
    public void EmptyClicked()
    {
        if(m_hero == null && m_minion == null)
        {
            CWindowManager.Singleton.MessageOpenWindows("SetSelectionMode", true);
        }
    }

    /// <summary>
    /// Removes the item from the owning team's current deck, blanks this slot and lays out the
    /// member grid again. Because SetupEmpty nulls both items, at most one branch runs per click.
    /// </summary>
    public void RemoveClicked()
    {
        if(m_hero != null)
        {
            m_teamSelection.RemoveFromDeck(m_hero);
            SetupEmpty();
            m_teamSelection.m_memberGrid.Reposition();
        }
        if(m_minion != null)
        {
            m_teamSelection.RemoveFromDeck(m_minion);
            SetupEmpty();
            m_teamSelection.m_memberGrid.Reposition();
        }
    }

    /// <summary>
    /// Called from TeamSelection.OnDisable to drop the item references.
    /// </summary>
    public void Unload()
    {
        SetupEmpty();
    }
}
