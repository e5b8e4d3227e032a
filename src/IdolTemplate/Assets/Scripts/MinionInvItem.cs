/*
 * Shows one minion as an inventory card and lets the player drag that card down to mark the minion
 * for shredding. RefreshItem fills the labels, pips, status-effect tooltips and class colours from
 * the assigned CMinionItem. OnDrag adds up the vertical drag and moves the card. OnPress runs on
 * release and asks the owning MinionInventoryWindow to check or uncheck the item. Update then
 * animates the card to its checked depth or back to rest. The checked state lives in the window's
 * list, not in the card, so m_currentY and the sliding flags are only the card's visual state.
 * While a vertical drag is under way, the card turns off the slide display's horizontal sliding
 * and turns it back on when the finger is released.
 */
using UnityEngine;

public class MinionInvItem : MonoBehaviour
{
    public UISprite[] m_evolutionOn;
    public UILabel m_name;
    public UISprite m_affinity;
    public UILabel m_hp;
    public UILabel m_dps;
    public UILabel m_walkSpeed;
    public StatusEffectTooltip[] m_statTooltips;
    public UILabel m_abilityName;
    public UILabel m_waveCost;
    public UISprite[] m_upgradeLevel;
    public UISprite[] m_rarity;
    public UITexture m_icon;
    public UISprite m_campedSprite;
    public MinionIcon m_minionIcon;
    public GameObject m_window;
    public MinionInventoryWindow m_inventoryWindow;
    public UISprite m_attackSecondary;
    public UISprite[] m_DPSIcons;
    public UIPanel m_panel;
    public UIPanel m_subPanel;
    public UISprite m_cardBackground;
    public UISprite m_cardOverlay;
    public UISprite m_cardInset;
    public UISprite m_classBackground;
    public UISprite[] m_coloredSprites;

    private bool m_pressed;
    private bool m_slidingDown;
    [HideInInspector]
    public float m_currentY;
    [HideInInspector]
    public Vector2 m_dragAmt;

    /// <summary>
    /// The checked state comes from the window's list, so a card with no window is never checked.
    /// </summary>
    public bool Checked
    {
        get
        {
            if (m_inventoryWindow != null)
            {
                return m_inventoryWindow.IsChecked(m_item);
            }

            return false;
        }
    }

    /// <summary>
    /// The first card to run Start sets the threshold once for all cards. For example, a
    /// 1080-pixel-high screen gives 216.
    /// </summary>
    private static bool s_setup;
    public static float s_yDeltaMin = 250;

    protected CMinionItem m_item;
    /// <summary>
    /// The setter acts only when the item changes. It clears the tooltips, refreshes only for a
    /// non-null item and passes the item on to the icon. So assigning the same item again does not
    /// refresh.
    /// </summary>
    public CMinionItem MinionItem
    {
        get
        {
            return m_item;
        }
        set
        {
            if (m_item != value)
            {
                m_item = value;

                foreach (StatusEffectTooltip tooltip in m_statTooltips)
                {
                    tooltip.ClearTooltip();
                }

                if (m_item != null)
                {
                    RefreshItem();
                }

                if (m_minionIcon != null)
                {
                    m_minionIcon.MinionItem = value;
                }

                if (m_minionIconDepth >= 0)
                {
                    m_minionIcon.Depth = m_minionIconDepth;
                }
            }
        }
    }

    /// <summary>
    /// A value of -1 leaves the icon's depth alone. Zero or more is applied whenever the item
    /// changes.
    /// </summary>
    public int m_minionIconDepth = -1;
    public int m_index;

    /// <summary>
    /// Speed in units per second. Start replaces it with the card height, so sliding half the
    /// height takes about half a second.
    /// </summary>
    private float m_slideSpeed = 100;

    private static float s_checkedPosPercent = -0.5f;
    /// <summary>
    /// The checked position is half the card height below rest. For example, a height of 300 gives
    /// -150.
    /// </summary>
    private float m_checkedPos = -0.5f;

    /// <summary>
    /// Recomputed in RefreshItem. While it is false, OnPress, OnDrag and Update do nothing.
    /// </summary>
    protected bool m_allowShredding = true;

    /// <summary>
    /// m_checkedPos has to be known before RefreshItem snaps a checked card to it, which is why the
    /// refresh comes last here.
    /// </summary>
    protected virtual void Start()
    {
        if (!s_setup)
        {
            s_setup = true;
            s_yDeltaMin = Screen.height * 0.2f;
        }

        if (m_cardBackground != null)
        {
            m_checkedPos = m_cardBackground.height * s_checkedPosPercent;
            m_slideSpeed = m_cardBackground.height;
        }

        if (m_item != null)
        {
            RefreshItem();
        }
    }

    /// <summary>
    /// Scales attack by a lerp between the min and max speed game settings, with speed counted in
    /// thousandths. For example, speed 500 gives t = 0.5, so attack is multiplied by the midpoint
    /// of the two settings.
    /// </summary>
    Fixed32 CalcDPS(Fixed32 att, FixedPoint speed)
    {
        return att * (Fixed32.Lerp(
            (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed,
            (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed,
            (Fixed32)(speed * FixedPoint.FromThousandths(1))
            ));
    }

    /// <summary>
    /// Requires m_item to be non-null. Both callers check this first.
    /// </summary>
    public virtual void RefreshItem()
    {
        // Shredding needs an inventory window and is blocked at tutorial steps 11 and 20.
        // Definition 9 can be shredded only once the named quest flag is set.
        m_allowShredding = m_inventoryWindow != null &&
                           (BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool() ||
                            m_item.m_defID != 9) &&
                           BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 &&
                           BridafenGlobalVariables.s_globalVariables.TutorialStep != 20;

        if (m_name != null)
        {
            m_name.text = m_item.m_data.m_displayName;
        }

        CUtilFunctions.SetSprite(m_affinity, m_item.m_data.GetAffinitySpriteName());

        // Snaps the stored y with no animation. The transform moves on a later Update.
        if (Checked)
        {
            m_currentY = m_checkedPos;
        }
        else
        {
            m_currentY = 0;
        }

        // Character type 3 shows a dash for DPS. Every other type shows the DPS as an integer.
        switch (m_item.m_data.m_charType)
        {
            case 3:

                if (m_dps != null)
                {
                    m_dps.text = "-";
                }

                break;

            default:
                if (m_dps != null)
                {
                    m_dps.text = m_item.dps.ToInt().ToString("0");
                }

                break;
        }


        if (m_hp != null)
        {
            m_hp.text = m_item.m_health.ToInt().ToString();
        }

        if (m_walkSpeed != null)
        {
            m_walkSpeed.text = m_item.m_data.m_walkSpeed.ToInt().ToString();
        }

        if (m_waveCost != null)
        {
            m_waveCost.text = m_item.m_waveCost.ToString();
        }

        if (m_abilityName != null)
        {
            m_abilityName.text = m_item.m_data.GetPowerName();
        }

        if (m_upgradeLevel.Length > 0)
        {
            // Shows the first Level pips. For example, level 2 with 4 pips turns on pips 0 and 1.
            int level = m_item.Level;
            for (int i = 0; i < m_upgradeLevel.Length; i++)
            {
                m_upgradeLevel[i].gameObject.SetActive(i < level);
            }
        }

        // Cleared again because a reused card may still hold the previous minion's tooltips.
        foreach (StatusEffectTooltip tooltip in m_statTooltips)
        {
            tooltip.ClearTooltip();
        }

        // Walks the linked list of status effects and skips kNone entries. Each real effect fills
        // the next tooltip slot. Once the slots run out, later effects get no tooltip, but the
        // walk still goes to the end.
        StatusEffectData data = m_item.m_data.statusEffect;

        int count = 0;
        while (data != null)
        {
            if (data.statusType != StatusType.kNone)
            {
                if (m_statTooltips != null && count < m_statTooltips.Length && m_statTooltips[count] != null)
                {
                    Fixed32 val = m_item.m_attack;

                    // For minions that target friends, the first effect sets the secondary and DPS
                    // icons, and the tooltip value is negated. For example, a stat-altering effect
                    // with attack 20 shows "20%" as DPS and gives the tooltip -20.
                    if (m_item.m_data.m_targetType == TargetType.kFriendArea ||
                        m_item.m_data.m_targetType == TargetType.kFriends)
                    {
                        if (count == 0)
                        {
                            if (m_attackSecondary != null)
                            {
                                CUtilFunctions.SetSprite(m_attackSecondary, data.UiSecondaryIcon());
                            }

                            foreach (var d in m_DPSIcons)
                            {
                                CUtilFunctions.SetSprite(d, data.UiIconString());
                            }
                            if (data.statusType == StatusType.kStatAltering)
                            {
                                if (m_dps != null)
                                {
                                    m_dps.text = m_item.m_attack.ToString("0.#") + "%";
                                }
                            }
                        }

                        val = -val;
                    }

                    m_statTooltips[count].value = val;
                    m_statTooltips[count].status = data;
                    count++;
                }
            }

            data = data.m_nextStatusEffect;
        }

        for (int i = 0; i < m_coloredSprites.Length; i++)
        {
            m_coloredSprites[i].color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType - 1];
        }

        // The first loop turns on pips up to the rarity, and the second carries on from the same
        // count to turn the rest off. For example, rarity 3 with 5 pips gives pips 0 to 2 on and 3
        // to 4 off.
        for (count = 0; count < m_item.m_data.m_rarity && count < m_rarity.Length; count++)
        {
            m_rarity[count].gameObject.SetActive(true);
        }

        for (; count < m_rarity.Length; count++)
        {
            m_rarity[count].gameObject.SetActive(false);
        }

        if (m_evolutionOn.Length > 0)
        {
            count = 0;
            // Same pattern as rarity: the first m_evolution pips are turned on and the remaining
            // ones off.
            for (; count < m_item.m_data.m_evolution; count++)
            {
                m_evolutionOn[count].gameObject.SetActive(true);
            }

            for (; count < m_evolutionOn.Length; count++)
            {
                m_evolutionOn[count].gameObject.SetActive(false);
            }
        }

        if (m_campedSprite != null)
        {
            // The camped marker is shown when this minion's id is in the player's current deck.
            m_campedSprite.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck.InDeck(m_item.m_id));
        }

        // This must run after the tooltip loop. For any type other than 4, UpdateIcons resets the
        // DPS icons to "icon_hit_sec", so the friend-effect icons set above survive only for type
        // 4.
        UpdateIcons();

        if (m_panel != null)
        {
            m_panel.Refresh();
        }
    }

    /// <summary>
    /// Inset, background and class colours are indexed with charType - 1 capped at 3, so type 6,
    /// for example, uses entry 3.
    /// </summary>
    protected virtual void UpdateIcons()
    {
        if (m_item.m_data.m_charType != 4)
        {
            if (m_attackSecondary != null)
            {
                m_attackSecondary.gameObject.SetActive(false);
            }
            foreach (var d in m_DPSIcons)
            {
                CUtilFunctions.SetSprite(d, "icon_hit_sec");
            }
        }

        if (m_cardInset != null)
        {
            m_cardInset.spriteName = MinionDisplay.s_cardInsets[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
        }

        if (m_cardOverlay != null)
        {
            m_cardOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
            // The rarity overlay is only shown above rarity 1.
            m_cardOverlay.gameObject.SetActive(m_item.m_data.m_rarity > 1);
        }

        if (m_classBackground != null)
        {
            m_classBackground.spriteName = MinionDisplay.s_minionLargeBackgrounds[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
            m_classBackground.color = MinionDisplay.s_minionColors[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
        }

        if (m_cardBackground != null)
        {
            m_cardBackground.color = MinionDisplay.s_minionColors[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
        }
    }

    protected bool m_initialized;
    public virtual void Initialize()
    {
        if (!m_initialized)
        {
            m_initialized = true;
        }
    }

    /// <summary>
    /// Sends SelectItem to the window object with this card as the argument.
    /// MinionInventoryWindow.SelectItem receives it, and a missing receiver raises no error.
    /// </summary>
    public void Select()
    {
        m_window.SendMessage("SelectItem", this, SendMessageOptions.DontRequireReceiver);
    }

    public virtual void Clicked()
    {
        DebugConsole.Log("Clicked " + m_item.m_data.m_displayName);
        Select();
    }

    public virtual int GetSpriteWidth()
    {
        return m_cardBackground.width;
    }

    /// <summary>
    /// Moves the icon from x = 80 at val 0 to the origin at val 1. For example, 0.5 gives x = 40.
    /// </summary>
    public void SetMinionDisplayLocation(float val)
    {
        m_icon.transform.localPosition = Vector3.Lerp(Vector3.right * 80, Vector3.zero, val);
    }

    /// <summary>
    /// Opens the status-effect tooltip for this minion on press and closes it on release.
    /// </summary>
    public void OnEffectPress(bool down)
    {
        if (down)
        {
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip(MinionItem, null, 1);
        }
        else
        {
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
        }
    }

    public void OnPress(bool down)
    {
        if (m_allowShredding)
        {
            m_pressed = down;

            if (!down)
            {
                // A downward drag past the threshold asks to check the item. The slide animation
                // starts only if the window reports that the item was added.
                if (!Checked && m_dragAmt.y < -s_yDeltaMin)
                {
                    if (m_inventoryWindow.CheckedItem(m_item, true))
                    {
                        m_slidingDown = true;
                    }
                }
                else if (Checked && m_dragAmt.y > s_yDeltaMin)
                {
                    // An upward drag past the threshold unchecks the item. Update then eases the
                    // card back to 0, because the card is no longer checked and its y is below
                    // zero.
                    m_slidingDown = false;
                    m_inventoryWindow.CheckedItem(m_item, false);
                }

                // Re-enables horizontal sliding on every release, whatever the gesture was.
                m_dragAmt = Vector2.zero;
                m_inventoryWindow.m_slideDisplay.m_allowSlide = true;
            }
        }
    }


    public void OnDrag(Vector2 delta)
    {
        if (m_allowShredding)
        {
            // Convert before adding, so the drag total and threshold are in the same units as
            // m_currentY.
            delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords(delta);
            m_dragAmt += delta;

            if (m_dragAmt.y < -s_yDeltaMin && !Checked)
            {
                // The card follows the finger offset by the threshold and stops at the checked
                // depth. For example, with threshold 216, a drag of -300 gives -84, and a deeper
                // drag stops at m_checkedPos.
                m_currentY = m_dragAmt.y + s_yDeltaMin;
                if (m_currentY < m_checkedPos)
                {
                    m_currentY = m_checkedPos;
                }

                if (m_inventoryWindow.m_slideDisplay.m_allowSlide)
                {
                    m_inventoryWindow.m_slideDisplay.m_allowSlide = false;
                }
            }
            else if (m_dragAmt.y > s_yDeltaMin && Checked)
            {
                // A checked card being dragged up moves by each delta and is capped at rest (0).
                m_currentY += delta.y;
                if (m_currentY > 0)
                {
                    m_currentY = 0;
                }

                if (m_inventoryWindow.m_slideDisplay.m_allowSlide)
                {
                    m_inventoryWindow.m_slideDisplay.m_allowSlide = false;
                }
            }
            else
            {
                // Inside the threshold the gesture counts as horizontal, so the slide display
                // takes over again.
                if (!m_inventoryWindow.m_slideDisplay.m_allowSlide)
                {
                    m_inventoryWindow.m_slideDisplay.m_allowSlide = true;
                }
            }
        }
    }

    public void Update()
    {
        if (m_allowShredding)
        {
            if (!m_pressed)
            {
                // After release, a card sliding down moves toward m_checkedPos at m_slideSpeed per
                // second and stops there.
                if (m_slidingDown)
                {
                    if (m_currentY > m_checkedPos)
                    {
                        m_currentY -= m_slideSpeed * Time.deltaTime;
                    }

                    if (m_currentY <= m_checkedPos)
                    {
                        m_currentY = m_checkedPos;
                        m_slidingDown = false;
                    }

                    Vector3 pos = transform.localPosition;
                    pos.y = m_currentY;
                    transform.localPosition = pos;
                }
                else if (!Checked)
                {
                    // An unchecked card that is below rest rises back to 0 at the same speed.
                    if (m_currentY < 0)
                    {
                        m_currentY += m_slideSpeed * Time.deltaTime;

                        if (m_currentY > 0)
                        {
                            m_currentY = 0;
                        }

                        Vector3 pos = transform.localPosition;
                        pos.y = m_currentY;
                        transform.localPosition = pos;
                    }
                }
                else
                {
                    Vector3 pos = transform.localPosition;
                    pos.y = m_currentY;
                    transform.localPosition = pos;
                }
            }
            else if (!m_inventoryWindow.m_slideDisplay.m_allowSlide)
            {
                // While the finger is down, the card follows m_currentY only when a vertical drag
                // has locked the slide display.
                Vector3 pos = transform.localPosition;
                pos.y = m_currentY;
                transform.localPosition = pos;
            }
        }
    }

    public void OnDisable()
    {
        // Clearing the item clears the tooltips. It also makes sure that re-enabling the card with
        // the same item refreshes it, since the setter skips unchanged values.
        MinionItem = null;
    }
}
