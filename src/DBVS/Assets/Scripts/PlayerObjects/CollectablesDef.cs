/*
 * Fills a minion card's labels, sprites and tooltips from a MinionStatData. Assigning MinionData
 * is the entry point: a changed value clears the tooltips, then RefreshItem writes the stats,
 * status-effect tooltips, colors, rarity and evolution pips, and calls UpdateIcons for class and
 * rarity art. Most single widget fields are null-checked before use, while the sprite arrays are
 * walked directly. Disabling the card assigns null, which clears the tooltips and resets the
 * icon's DefID to 0.
 */
using UnityEngine;

public class MinionCard : MonoBehaviour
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
    public MinionIcon m_minionIcon;
    public UISprite m_attackSecondary;
    public UISprite[] m_DPSIcons;
    public UIPanel m_panel;
    public UIPanel m_subPanel;
    public UISprite m_cardBackground;
    public UISprite m_cardOverlay;
    public UISprite m_cardInset;
    public UISprite m_classBackground;
    public UISprite[] m_coloredSprites;
    protected MinionStatData m_data;
    public int m_index = 0;
    public int m_minionIconDepth = -1;
    protected bool m_initialized;
    /// <summary>
    /// Setting the same instance does nothing. A new non-null value refreshes the card and points
    /// the icon at its key, while null sets the icon's DefID to 0.
    /// </summary>
    public MinionStatData MinionData
    {
        get { return m_data; }
        set 
        { 
            if (m_data != value)
            {
                m_data = value;
                foreach (StatusEffectTooltip tooltip in m_statTooltips)
                {
                    tooltip.ClearTooltip();
                }
                if (m_data != null)
                {
                    RefreshItem();
                    if (m_minionIcon != null)
                    {
                        m_minionIcon.DefID = m_data.key;
                    }
                }
                else
                {
                    if (m_minionIcon != null)
                    {
                        m_minionIcon.DefID = 0;
                    }
                }

                // A non-negative m_minionIconDepth reapplies the icon depth on every change,
                // including a change to null.
                if (m_minionIconDepth >= 0)
                {
                    m_minionIcon.Depth = m_minionIconDepth;
                }
            }
        }
    }
    /// <summary>
    /// Refreshes at Start only if data was already assigned.
    /// </summary>
    protected virtual void Start()
    {
        if (m_data != null)
            RefreshItem();
    }

    /// <summary>
    /// Multiplies attack by a rate interpolated between the game settings' min and max speed, using
    /// speed scaled by FromThousandths(1) as the interpolation factor. With speeds 1 and 2 and a
    /// factor of 0.5, an attack of 10 gives 15.
    /// </summary>
    private Fixed32 CalcDPS(Fixed32 att, FixedPoint speed)
    {
        return att * Fixed32.Lerp((Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, (Fixed32)(speed * FixedPoint.FromThousandths(1)));
    }

    public virtual void RefreshItem()
    {
        if (m_name != null)
            m_name.text = m_data.m_displayName;
        CUtilFunctions.SetSprite(m_affinity, m_data.GetAffinitySpriteName(), true);
        // Healers show a dash instead of DPS. Every other type shows CalcDPS of base attack and
        // attack speed as a whole number.
        switch (m_data.m_charType)
        {
            case (int)eCharType.kHealer:
                if (m_dps != null)
                    m_dps.text = "-";
                break;
            default:
                if (m_dps != null)
                {
                    Fixed32 dps = CalcDPS(m_data.m_baseAttack, m_data.m_baseAttSpeed);
                    m_dps.text = dps.ToInt().ToString("0");
                }
                break;
        }
        if (m_hp != null)
            m_hp.text = m_data.m_baseHealth.ToInt().ToString(); //Stats with whole digits only
        if (m_walkSpeed != null)
            m_walkSpeed.text = m_data.m_walkSpeed.ToInt().ToString(); //Stats with whole digits only
        if (m_waveCost != null)
            m_waveCost.text = m_data.m_cost.ToString();
        if (m_abilityName != null)  
            m_abilityName.text = m_data.GetPowerName();
        if (m_upgradeLevel.Length > 0)
        {
            for (int i = 0; i < m_upgradeLevel.Length; ++i)
            {
                m_upgradeLevel[i].gameObject.SetActive(false);
            }
        }
        foreach (StatusEffectTooltip tooltip in m_statTooltips)
        {
            tooltip.ClearTooltip();
        }

        int tooltipIndex = 0;
        // Walks the linked status-effect chain and fills tooltip slots in order with each
        // non-attack effect until the slots run out. Any effects beyond that get no tooltip.
        for (StatusEffectData status = m_data.statusEffect; status != null; status = status.m_nextStatusEffect)
        {
            if (status.statusType != StatusType.kAttack && m_statTooltips != null && tooltipIndex < m_statTooltips.Length && m_statTooltips[tooltipIndex] != null)
            {
                Fixed32 value = m_data.m_baseAttack;
                // For friend-targeting minions the tooltip value is the negated base attack. The
                // first such effect also sets the secondary and DPS icons, and shows attack as a
                // percentage when the effect alters stats.
                if (m_data.m_targetType == TargetType.kFriendArea || m_data.m_targetType == TargetType.kFriends)
                {
                    if (tooltipIndex == 0)
                    {
                        if (m_attackSecondary != null)
                            CUtilFunctions.SetSprite(m_attackSecondary, status.UiSecondaryIcon(-1), true);
                        foreach (UISprite sprite in m_DPSIcons)
                        {
                            CUtilFunctions.SetSprite(sprite, status.UiIconString(-1), true);
                        }
                        if (status.statusType == StatusType.kStatAltering)
                        {
                            if (m_dps != null)
                                m_dps.text = m_data.m_baseAttack.ToString("0.#") + "%";
                        }
                    }
                    value = -value;
                }
                m_statTooltips[tooltipIndex].value = value;
                m_statTooltips[tooltipIndex].status = status;
                ++tooltipIndex;
            }
        }

        for (int i = 0; i < m_coloredSprites.Length; ++i)
        {
            // m_charType is one-based, so type 1 uses color index 0.
            m_coloredSprites[i].color = MinionDisplay.s_minionColors[m_data.m_charType - 1];
        }

        int index = 0;
        // Rarity 3 with five star sprites turns on stars 0 to 2 and turns off stars 3 and 4.
        for (; index < m_data.m_rarity && index < m_rarity.Length; ++index)
        {
            m_rarity[index].gameObject.SetActive(true);
        }
        for (; index < m_rarity.Length; ++index)
        {
            m_rarity[index].gameObject.SetActive(false);
        }
        if (m_evolutionOn.Length > 0)
        {
            index = 0;
            // Evolution pips follow the same on-then-off pattern, but only when the card has
            // evolution sprites.
            for (; index < m_data.m_evolution; ++index)
            {
                m_evolutionOn[index].gameObject.SetActive(true);
            }
            for (; index < m_evolutionOn.Length; ++index)
            {
                m_evolutionOn[index].gameObject.SetActive(false);
            }
        }
        UpdateIcons();

        if (m_panel != null)
            m_panel.Refresh();
    }
    protected virtual void UpdateIcons()
    {
        // Non-healers hide the secondary attack icon and use the hit icon for every DPS sprite.
        // Healers keep whatever icons the status-effect loop set.
        if (m_data.m_charType != (int)eCharType.kHealer)
        {
            if (m_attackSecondary != null)
                m_attackSecondary.gameObject.SetActive(false);
            foreach (UISprite icon in m_DPSIcons)
                CUtilFunctions.SetSprite(icon, "icon_hit_sec", true);
        }
        if (m_cardInset != null)
        {
            // Types above 4 share the last inset: type 6 gives index Min(5, 3) = 3.
            m_cardInset.spriteName = MinionDisplay.s_cardInsets[Mathf.Min(m_data.m_charType-1, 3)];
        }
        if (m_cardOverlay != null)
        {
            // The rarity overlay is indexed by rarity minus one and is shown only above rarity 1.
            m_cardOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_data.m_rarity-1];
            m_cardOverlay.gameObject.SetActive(m_data.m_rarity > 1);
        }
        if (m_classBackground != null)
        {
            m_classBackground.spriteName = MinionDisplay.s_minionLargeBackgrounds[Mathf.Min(m_data.m_charType - 1, 3)];
        }
    }

    /// <summary>
    /// Only records that initialization ran.
    /// </summary>
    public virtual void Initialize()
    {
        if (!m_initialized)
            m_initialized = true;
    }

    public virtual void Clicked()
    {
        DebugConsole.Log("Clicked " + m_data.m_displayName);
    }

    public virtual int GetSpriteWidth()
    {
        return m_cardBackground.width;
    }

    public void SetMinionDisplayLocation(float val)
    {
        // A val of 0 places the icon 80 units right, 1 places it at the origin, and 0.5 places it
        // 40 units right.
        m_icon.transform.localPosition = Vector3.Lerp(80*Vector3.right, Vector3.zero, val);
    }

    public void OnEffectPress(bool down)
    {
        if (down)
        {
            // Pressing down opens the status tooltip window for this card's data, and releasing
            // closes it.
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip(MinionData, 1);
        }
        else
        {
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
        }
    }
    public void OnDisable()
    {
        MinionData = null;
    }
}
