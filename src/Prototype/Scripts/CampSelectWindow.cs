/*
 * Detail popup for one hero item. OnOpen clears tooltips and confirmation widgets, fills the
 * labels through RefreshItem, fades in, and shifts the window vertically to keep it on screen.
 * RefreshItem writes the item's stats, replaces them with a live character's stats when
 * m_character is set, lights rarity pips, puts status effects into tooltip slots, and resizes the
 * background. While m_character is set, Update repeats the character-dependent part every frame.
 * Close clears m_item and m_character, and this stops that per-frame refresh.
 */
using UnityEngine;

public class CampSelectWindow : COverlayWindow
{
	public UILabel 			m_name;

	public UILabel 			m_attack;
	public UILabel 			m_hp;
	public UILabel			m_bonusHP;
	public UILabel 			m_speed;
	public UILabel			m_dps;
	public UILabel			m_bonusDPS;
	public UILabel			m_refundAmt;
	public UILabel			m_health;

    public StatusEffectTooltip[] m_statTooltips;
    public GameObject[] m_stats;

	public GameObject m_refund;
    public GameObject[] m_nonRefundObjs;

	public UISprite[]		m_rarity;
	public UISprite[]		m_rarityOff;
	public HealthBar		m_hpHealthBar;

	public UISprite 		m_affinity;
	public UISprite			m_background;
	public UISprite 		m_attackSecondary;
	public UISprite[]		m_attackIcons;
	public UISprite[]		m_DPSIcons;
	public UISprite			m_heroTypeIcon;
	public UISprite[] 		m_heroTypeBG;

	public UIGrid			m_grid;
	public GameObject		m_bounds;
	public int				m_bottomPad;

	public 	bool			m_reenableCollider = false;

	/// <summary>
	/// Set by the menu that opens this window to -1 or 1, or to the menu's negated edge value, and
	/// passed on to the tooltip window in DetailsDown.
	/// </summary>
	[HideInInspector]
	public int				m_parentSide;

	public CHeroItem m_item;
	public BridafenHero m_character;

    /// <summary>
    /// The number of tooltip slots filled by the last RefreshItem. ShowRefund uses it to restore
    /// only those stat rows.
    /// </summary>
    public int m_numStats = 0;

	public override void OnOpen()
	{
		base.OnOpen();

		m_reenableCollider = false;

		// Without an item nothing is refreshed, so RefreshItem and the tweening are skipped.
		if(m_item == null)
		{
			return;		
		}

        foreach(StatusEffectTooltip staU in m_statTooltips)
        {
            staU.ClearTooltip();
        }

        // This runs before RefreshItem, so ShowRefund restores rows using the previous m_numStats;
        // RefreshItem then sets the correct count and rows.
        ClearConfirmations();

        RefreshItem();

        // Setting both from and value to 0 makes the first frame fully transparent, so the fade
        // always starts from invisible.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.25f, 1.0f);
		tweenAlpha.from = 0;
		tweenAlpha.value = 0;

        // This runs after RefreshItem because RefreshItem can change the background height, which
        // changes the measured bounds.
        CheckScreenLocation();
    }

    private void CheckScreenLocation()
    {
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, false);

        Vector3 tl = transform.localPosition;
        Vector3 br = tl;

        // tl ends at the position plus the bounds' center and extents, which is the top edge. br
        // ends at the position plus the center minus the extents, which is the bottom edge.
        tl += bounds.extents + bounds.center;
        br -= bounds.extents - bounds.center;

        // Both edges are scaled by the game board's y scale before being compared with half the
        // reference height.
        tl *= BridafenGameBoard.s_gameBoard.transform.localScale.y;
        br *= BridafenGameBoard.s_gameBoard.transform.localScale.y;

        float halfHeight = GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight / 2.0f;

        float distOffscreen = 0.0f;
        // For example, with a reference height of 768, halfHeight is 384. A top at 400 gives 16
        // and moves the window down 16. A bottom at -400 gives -16 and moves it up 16. When the
        // top overflows, the bottom is not checked.
        if(tl.y > halfHeight)
        {
            distOffscreen = tl.y - halfHeight;
        }
        else if(br.y < -halfHeight)
        {
            distOffscreen = br.y + halfHeight;
        }
        Vector3 endPos = transform.localPosition;
        endPos.y -= distOffscreen;
        transform.localPosition = endPos;
    }

	public override void Close()
	{
		base.Close();
		
		// Clearing m_character stops Update from rewriting labels after close.
		m_item = null;
		m_character = null;
	}

	public virtual void RefreshItem()
	{
		m_name.text = m_item.m_data.m_name;

		CUtilFunctions.SetSprite(m_affinity, m_item.m_data.GetSmallAffinitySpriteName());

		if(m_attack != null)
		{
			// Item values are written first; the m_character block below overwrites the same
			// labels when a live character is set.
			m_attack.text = Fixed32.RoundToInt(m_item.m_attack).ToString();
		}

		if(m_dps != null)
		{
			m_dps.text = Fixed32.RoundToInt(m_item.dps).ToString("0");
		}

		if(m_hp != null)
		{
			m_hp.text = Fixed32.RoundToInt(m_item.m_health).ToString();
		}

		if(m_speed != null)
		{
			m_speed.text = FixedPoint.RoundToInt(m_item.m_attSpeed).ToString();
		}

		if(m_hpHealthBar != null)
		{
			// The bar shows bonus health above base as a share of the data's m_baseHealthDiff. For
			// example, health 120, base 100 and diff 40 give 0.5.
			m_hpHealthBar.SetHealth((m_item.m_health - m_item.m_baseHealth) / (Fixed32)m_item.m_data.m_baseHealthDiff);
		} 

		if(m_character != null)
		{
			if(m_attack != null)
			{
				m_attack.text = Fixed32.RoundToInt(m_character.m_damage).ToString();
			}
			
			if(m_dps != null)
			{
				m_dps.text = Fixed32.RoundToInt(m_character.m_dps).ToString("0");
			}
			
			if(m_hp != null)
			{
				m_hp.text = Fixed32.RoundToInt(m_character.m_health).ToString("0");
			}
			
			if(m_speed != null)
			{
				m_speed.text = FixedPoint.RoundToInt(m_character.m_attacksPerSec.m_attSpeed).ToString();
			}

			if(m_health != null)
			{
				m_health.text = m_character.m_health.ToInt().ToString("0");
			}
			
			if(m_hpHealthBar != null)
			{
				// For a live character, the bar is current health divided by base health.
				m_hpHealthBar.SetHealth((m_character.m_health / m_character.m_baseHealth));
			} 
		}

		int rarity = 0;
		// The first m_rarity sprites light up and the rest show their off sprite. For rarity 3
		// with five pips, indices 0 to 2 are on and 3 to 4 are off. m_rarityOff must be at least
		// as long as m_rarity.
		for(rarity = 0; rarity < m_item.m_data.m_rarity; rarity ++)
		{
			m_rarity[rarity].gameObject.SetActive(true);
			m_rarityOff[rarity].gameObject.SetActive(false);
		}	
		for( ;  rarity < m_rarity.Length; rarity++)
		{
			m_rarity[rarity].gameObject.SetActive(false);	
			m_rarityOff[rarity].gameObject.SetActive(true);
		}

        foreach (StatusEffectTooltip staU in m_statTooltips)
        {
            staU.ClearTooltip();
        }
        
        int statI = 0;
		// Walks the linked list of status effects. kNull entries are skipped, and once the tooltip
		// slots run out the rest are passed over without being shown.
		for(StatusEffectData statusEffect = m_item.m_data.statusEffect;
		    statusEffect != null;
		    statusEffect = statusEffect.m_nextStatusEffect)
		{
			if(statusEffect.statusType != StatusType.kNull &&
                m_statTooltips != null &&
				statI < m_statTooltips.Length && 
				m_statTooltips[statI] != null)
			{
				Fixed32 statValue = m_item.m_attack;
				
				if(m_character != null)
				{
					statValue = m_character.m_damage;
				}
				
				// For effects that target friends, the stored value is negated. The first such
				// effect also picks the icons: damage over time or bonus damage hides the
				// secondary icon and uses the help icon; other effects use their own icons, and
				// stat-altering ones show attack and DPS as percentages.
				if(m_item.m_data.m_targetType == TargetType.kFriendArea ||
					m_item.m_data.m_targetType == TargetType.kFriends)
				{
					if(statI == 0)
					{
						bool dpsBonus = (statusEffect.statusType == StatusType.kDamageOverTime ||
						                 statusEffect.statusType == StatusType.kBonusDamage);
						
						if(dpsBonus)
						{
							m_attackSecondary.gameObject.SetActive(false);
						}
						else
						{
							CUtilFunctions.SetSprite(m_attackSecondary, statusEffect.UiSecondaryIcon(FixedPoint.NegativeOne));
						}
						
						foreach(UISprite dpsIcon in m_DPSIcons)
						{
							if(dpsBonus)
							{
								CUtilFunctions.SetSprite(dpsIcon, "icon_help_sec");
							}
							else
							{
								CUtilFunctions.SetSprite(dpsIcon, statusEffect.UiIconString(FixedPoint.NegativeOne));
							}
						}
						
						if(statusEffect.statusType == StatusType.kStatAltering)
						{
							if(m_attack != null)
							{
								m_attack.text = Fixed32.RoundToInt(m_item.m_attack).ToString("0") + "%";
							}
							if(m_dps != null)
							{
								m_dps.text = Fixed32.RoundToInt(m_item.m_attack).ToString("0") + "%";
							}
							if(m_character != null)
							{
								if(m_attack != null)
								{
									m_attack.text = Fixed32.RoundToInt(m_character.m_damage).ToString("0") + "%";
								}
								if(m_dps != null)
								{
									m_dps.text = Fixed32.RoundToInt(m_character.m_damage).ToString("0") + "%";
								}
							}
						}
					}
					
					statValue = -statValue;
				}

				m_statTooltips[statI].value = statValue;
				m_statTooltips[statI].status = statusEffect;
				statI++;
			}
		}

        m_numStats = statI;
        // Only the first m_numStats stat rows stay active.
        for (int statJ = 0; statJ < m_stats.Length; statJ++)
        {
            m_stats[statJ].gameObject.SetActive(statJ < m_numStats);
        }

		// The grid is repositioned before m_bounds is measured so the background fits the new
		// layout. For example, bounds 200 high with m_bottomPad 20 give a height of 220.
		if(m_grid != null)
		{
			m_grid.Reposition();
		}
		if(m_bounds != null)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_bounds.transform, false);
			m_background.height = (int)(bounds.size.y + m_bottomPad);
		}

		// UpdateIcons runs last and overwrites the DPS icons for every non-healer, so the icons
		// chosen in the effect loop stay only for healers.
		UpdateIcons();
	}
	
	private void UpdateIcons()
	{
		if(m_item.m_data.m_charType != (int)eCharType.kHealer)
		{
			m_attackSecondary.gameObject.SetActive(false);
			foreach(UISprite dpsIcon in m_DPSIcons)
			{
				CUtilFunctions.SetSprite(dpsIcon, "icon_hit_sec");
			}
		}

		foreach(UISprite heroTypeBG in m_heroTypeBG)
		{
			// Picks the banner colour from the character type; any other type leaves the sprite
			// unchanged.
			switch(m_item.m_data.m_charType)
			{
            case (int)eCharType.kMelee:
				heroTypeBG.spriteName = "tarp_red";
				break;
            case (int)eCharType.kRanged:
				heroTypeBG.spriteName = "tarp_blue";
				break;
            case (int)eCharType.kMagic:
				heroTypeBG.spriteName = "tarp_purple";
				break;
            case (int)eCharType.kHealer:
                heroTypeBG.spriteName = "tarp_green";
                break;
			}
			heroTypeBG.MakePixelPerfect();
		}
    }

	private FixedPoint CalcDPS(FixedPoint att, FixedPoint speed)
	{
		// Scales the attack by a speed lerped between the game's minimum and maximum, with speed
		// read in thousandths. For example, speed 500 gives the midpoint.
		return att * FixedPoint.Lerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, 
		                             BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, speed*FixedPoint.FromThousandths(1));
	}

	public void CloseWindows()
	{
		CWindowManager.Singleton.ColliderClicked();
	}

	/// <summary>
	/// Repeats the character part of RefreshItem each frame. It does not touch rarity, icons or
	/// layout. The tooltips are cleared and refilled every frame from the same effect list.
	/// </summary>
	private void Update()
	{
		if(m_character != null)
		{
			if(m_attack != null)
			{
				m_attack.text = Fixed32.RoundToInt(m_character.m_damage).ToString();
			}
			
			if(m_dps != null)
			{
				m_dps.text = Fixed32.RoundToInt(m_character.m_dps).ToString("0");
			}
			
			if(m_hp != null)
			{
				m_hp.text = Fixed32.RoundToInt(m_character.m_health).ToString("0");
			}
			
			if(m_speed != null)
			{
				m_speed.text = FixedPoint.RoundToInt(m_character.m_attacksPerSec.m_attSpeed).ToString();
			}
			
			if(m_health != null)
			{
				m_health.text = m_character.m_health.ToInt().ToString("0");
			}
			
			if(m_hpHealthBar != null)
			{
				m_hpHealthBar.SetHealth((m_character.m_health / m_character.m_baseHealth));
			} 

            foreach (StatusEffectTooltip staU in m_statTooltips)
            {
                staU.ClearTooltip();
            }

            int statI = 0;
            for (StatusEffectData statusEffect = m_item.m_data.statusEffect; 
				statusEffect != null; 
				statusEffect = statusEffect.m_nextStatusEffect)
			{
				if(statusEffect.statusType != StatusType.kNull &&
                    m_statTooltips != null &&
                    statI < m_statTooltips.Length &&
                    m_statTooltips[statI] != null)
				{
					Fixed32 statValue = m_item.m_attack;
					
					if(m_character != null)
					{
						statValue = m_character.m_damage;
					}
					
                    if (m_item.m_data.m_targetType == TargetType.kFriendArea ||
					    m_item.m_data.m_targetType == TargetType.kFriends)
					{
						// Here the value is negated before the stat-altering check, which gives
						// the same result as RefreshItem's order.
						statValue = -statValue;
												
						if(statI == 0 && 
						   statusEffect.statusType == StatusType.kStatAltering)
						{
							if(m_attack != null)
							{
								m_attack.text = Fixed32.RoundToInt(m_item.m_attack).ToString("0") + "%";
							}
							if(m_dps != null)
							{
								m_dps.text = Fixed32.RoundToInt(m_item.m_attack).ToString("0") + "%";
							}
							if(m_character != null)
							{
								if(m_attack != null)
								{
									m_attack.text = Fixed32.RoundToInt(m_character.m_damage).ToString("0") + "%";
								}
								if(m_dps != null)
								{
									m_dps.text = Fixed32.RoundToInt(m_character.m_damage).ToString("0") + "%";
								}
							}
						}
					}
					
					m_statTooltips[statI].value = statValue;
					m_statTooltips[statI].status = statusEffect;
					statI++;
				}
			}
		}
	}
	
	public void DetailsDown()
	{
		int side = m_parentSide;

        // The tooltip window is shared and static; it receives the side so it can open beside this
        // window.
        StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip(m_item, m_character, side);
	}
	
	public void DetailsUp()
	{
		StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
		
		// m_reenableCollider is reset to false in OnOpen, so the SlideDone callback is registered
		// only when something sets the flag after opening.
		if(m_reenableCollider == true)
		{
		    StatusEffectTooltipWindow.s_statusEffectTooltipWindow.SetCallback(SlideDone);
		}
	}
	
	public void SlideDone()
	{
		// Passes a depth three units less than this window's z.
		CWindowManager.Singleton.RenableCollider(transform.localPosition.z - 3);
	}

	public void ClearConfirmations()
	{
		// Hides the refund panel and both bonus labels, returning to the plain stats view.
		ShowRefund(false);

		if(m_bonusDPS != null)
		{
			m_bonusDPS.gameObject.SetActive(false);
		}
		if(m_bonusHP != null)
		{
			m_bonusHP.gameObject.SetActive(false);
		}

	}
	
	public void ShowRefund(bool showRefund)
	{
		if(m_refund != null)
		{
			m_refund.SetActive(showRefund);
		}

        // Refund mode hides every non-refund object and all stat rows; leaving it restores only
        // the first m_numStats rows.
        for (int refundI = 0; refundI < m_nonRefundObjs.Length; refundI++)
        {
            m_nonRefundObjs[refundI].SetActive(!showRefund);
        }

        for (int statI = 0; statI < m_stats.Length; statI++)
        {
            m_stats[statI].gameObject.SetActive(!showRefund && statI < m_numStats);
        }

		m_grid.Reposition();
	}

    public override void Back()
    {
        // Back is ignored while a tutorial has control. Otherwise it goes to the sell menu when
        // that is active, else to the select menu.
        if (TutorialWindow.s_tutorialWindow == null ||
            !TutorialWindow.s_tutorialWindow.HasControl())
        {
            CWindow selectWindow = CWindowManager.Singleton.GetWindow("CharacterSellMenu");
            if (selectWindow.gameObject.activeSelf)
            {
                selectWindow.Back();
            }
            else
            {
                selectWindow = CWindowManager.Singleton.GetWindow("CharacterSelectMenu");
                selectWindow.Back();
            }
        }
    }
}
