/*
 * Drives one hero card in the inventory strip. It fills the card's labels, stat bars, rarity and
 * evolution pips, status tooltips and class art from a CHeroItem, and it lets the player drag the
 * card down to mark it for shredding. Assigning HeroItem calls RefreshItem, which ends by calling
 * UpdateIcons. The checked state is not stored on the card; the owning InventoryWindow holds it.
 * OnPress and OnDrag change it through CheckedItem, and Update eases the card's local y toward
 * zero or toward the checked offset. While a card is being dragged, the window's slide display is
 * told to stop sliding so the strip does not scroll at the same time.
 */
using UnityEngine;

public class InventoryItem : MonoBehaviour {
	public UISprite[] m_evolution;
	public UISprite[] m_evolutionOn;
	public UILabel m_level;
	public UILabel m_name;
	public UISprite m_affinity;
	public UILabel m_attack;
	public HealthBar m_attackHB;
	public UILabel m_hp;
	public HealthBar m_hpHB;
	public UILabel m_speed;
	public HealthBar m_speedHB;
	public UILabel m_dps;
	public UISprite[] m_upgradeLevel;
	public UILabel m_shred;
	public StatusEffectTooltip[] m_statTooltips;
	public UISprite[] m_rarity;
	public UISprite[] m_rarityOff;
	public UITexture m_icon;
	public UISprite m_campedSprite;
	public HeroIcon m_heroIcon;
	public UISprite m_highlight;
	public GameObject m_window;
	public InventoryWindow m_inventoryWindow;
	public GameObject m_checkedMark;

	public UISprite m_attackSecondary;
	public UISprite[] m_attackIcons;
	public UISprite[] m_DPSIcons;

	//for hero card
	public UISprite m_heroTypeIcon;
	public UISprite m_heroTypeBG;
	public UIPanel m_panel;
	public UIPanel m_subPanel;
	public UISprite m_cardBackground;
	public UISprite m_cardOverlay;
	public UISprite m_cardInset;
	public UISprite m_classBackground;
	public UISprite[] m_coloredSprites;

	/// <summary>
	/// Vertical drag distance that must be passed before the card follows the finger or toggles.
	/// The first Start replaces it with 20% of screen height, so a 1080-pixel-high screen gives
	/// 216.
	/// </summary>
	public static float s_yDeltaMin = 250;

	/// <summary>
	/// True between press-down and release. While it is true, Update only moves the card if strip
	/// sliding has been turned off by a card drag.
	/// </summary>
	bool m_pressed = false;
	/// <summary>
	/// Set when a release checks the card. Update then animates the card down to m_checkedPos and
	/// clears this flag on arrival.
	/// </summary>
	bool m_slidingDown = false;
	[HideInInspector]
	public float m_currentY = 0.0f;
	/// <summary>
	/// Units per second used by Update. Start sets it to the background height, and the checked
	/// offset is -0.5 of that height, so each slide takes half a second.
	/// </summary>
	float m_slideSpeed = 100.0f;
	[HideInInspector]
	public Vector2 m_dragAmt;
	/// <summary>
	/// Checked offset expressed as a fraction of the card background height.
	/// </summary>
	static float s_checkedPosPercent = -0.5f;

	/// <summary>
	/// Recomputed by RefreshItem. While it is false, OnPress, OnDrag and Update do nothing.
	/// </summary>
	protected bool m_allowShredding = true;

	/// <summary>
	/// Static guard so that only the first card to run Start sets s_yDeltaMin.
	/// </summary>
	static bool s_setup = false;

	/// <summary>
	/// Asks the owning window, so every card showing the same CHeroItem agrees. Without a window
	/// the card reports false.
	/// </summary>
	public bool Checked {
		get {
			if(m_inventoryWindow != null) {
				return m_inventoryWindow.IsChecked(m_item);
			}
			return false;
		}
	}

	/// <summary>
	/// The mark shows CheckedItem's return value, which is false both after an uncheck and when the
	/// window refuses a check.
	/// </summary>
	public void CheckedClicked() {
		bool t = !Checked;
		m_checkedMark.SetActive(m_inventoryWindow.CheckedItem(m_item, t));
	}

	protected CHeroItem m_item = null;
	/// <summary>
	/// The setter only acts when the item changes. Setting null, as OnDisable does, clears the
	/// tooltips without a refresh.
	/// </summary>
	public CHeroItem HeroItem {
		get {
			return m_item;
		}
		set {
            if(m_item != value) {
                m_item = value;
                foreach(StatusEffectTooltip ste in m_statTooltips) {
                    ste.ClearTooltip();
                }

                if(m_item != null) {
                    RefreshItem();
                }
                if(m_heroIcon != null) {
                    m_heroIcon.HeroItem = value;
                }
                // The default of -1 leaves the hero icon's own depth in place.
                if(m_heroIconDepth >= 0)
                    m_heroIcon.Depth = m_heroIconDepth;
            }
		}
	}

	public int m_index = 0;

	protected bool m_initialized = false;

	public int m_heroIconDepth = -1;

	/// <summary>
	/// Stays at -0.5 until Start scales it. A background 200 units high gives -100.
	/// </summary>
	private float m_checkedPos = -0.5f;
	
	// Use this for initialization
	virtual protected void Start () {
		if(!s_setup) {
			s_setup = true;
			s_yDeltaMin = Screen.height * 0.2f;
		}
		if(m_cardBackground != null)
		{
			m_checkedPos = m_cardBackground.height*s_checkedPosPercent;
			m_slideSpeed = m_cardBackground.height;
		}
		// Start refreshes again after m_checkedPos is known, so an item assigned before Start gets
		// the correct checked y.
		if(m_item != null) {
            RefreshItem();
		}
	}

	/// <summary>
	/// Multiplies attack by a factor interpolated between the game settings' minimum and maximum
	/// speed, with speed read in thousandths. For example, a speed of 500 gives t = 0.5, so the
	/// factor lies midway between the two settings.
	/// </summary>
	Fixed32 CalcDPS(Fixed32 att, FixedPoint speed) {
		return att*Fixed32.Lerp((Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, (Fixed32)(speed*FixedPoint.FromThousandths(1)));
	}

	public virtual void RefreshItem() {
		// Shredding gestures need a window and are off at tutorial steps 11 and 20. Items with
		// definition 9 also need the named quest flag to be set.
		m_allowShredding = m_inventoryWindow != null && (BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool() || m_item.m_defID != 9) && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 && !(BridafenGlobalVariables.s_globalVariables.TutorialStep == 20);
		if(m_name != null) {
			m_name.text = m_item.m_data.m_name;
		}
		if(m_level != null) { 
			m_level.text = m_item.CalcLevel().ToString();
		}

		CUtilFunctions.SetSprite(m_affinity, m_item.m_data.GetAffinitySpriteName(), true);
		if(m_checkedMark != null) {
			m_checkedMark.SetActive(Checked);
		}
		// Sets the resting target only; Update moves the card there.
		if(Checked) {
			m_currentY = m_checkedPos;
		} else {
			m_currentY = 0.0f;
		}

		// uniform "scaling" stats
        int charType = m_item.m_data.m_charType;
		// Base plus diff is the value at which the matching stat bar is full.
		Fixed32 att = (Fixed32)m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack;
        FixedPoint attSpeed = ((FixedPoint)m_item.m_data.m_baseAttSpeedDiff) + m_item.m_baseSpeed;
		Fixed32 hp = (Fixed32)m_item.m_data.m_baseHealthDiff + m_item.m_baseHealth;
		Fixed32 curDPS = CalcDPS(att, attSpeed);
		Fixed32 basicDPS = CalcDPS(m_item.m_baseAttack, m_item.m_baseSpeed);

		if(m_attack) {
			m_attack.text = m_item.m_attack.ToFloat().ToString ("0.#");
		}
		if(m_dps != null) {
			m_dps.text = m_item.dps.ToInt().ToString("0");
		}
		if(m_hp != null) {
            m_hp.text = m_item.m_health.ToInt().ToString();
		}
		if(m_speed != null) {
            m_speed.text = m_item.m_attSpeed.ToInt().ToString();
		}
		if(m_hpHB != null) {
			// Each bar shows growth from base toward base plus diff. Base 100, diff 50 and health
			// 125 give 0.5.
			m_hpHB.SetHealth((m_item.m_health - m_item.m_baseHealth)/((Fixed32)m_item.m_data.m_baseHealthDiff));
		}
		if(m_attackHB != null) {
			m_attackHB.SetHealth((m_item.m_attack - m_item.m_baseAttack)/(Fixed32)m_item.m_data.m_baseAttackDiff);
		}
		if(m_speedHB != null) {
			m_speedHB.SetHealth((Fixed32)(m_item.m_attSpeed - m_item.m_baseSpeed)/(Fixed32)m_item.m_data.m_baseAttSpeedDiff);
		}
		if(m_upgradeLevel.Length > 0) {
			// The number of lit pips is the attack growth divided by the growth per pip. With a
			// diff of 60 and 5 pips each pip is worth 12, so a growth of 36 lights 3 pips.
			int nu = Fixed32.RoundToInt((m_item.m_attack - m_item.m_baseAttack)/(Fixed32)(m_item.m_data.m_baseAttackDiff/m_upgradeLevel.Length));
            for(int i = 0; i < m_upgradeLevel.Length; i++) {
                m_upgradeLevel[i].gameObject.SetActive(i < nu);
            }
		}
        if(m_shred != null) {
            m_shred.text = m_item.GetShredValue().ToString();
        }
		// Clears every slot before refilling, so slots beyond this item's effects stay empty.
		foreach(StatusEffectTooltip ts in m_statTooltips) {
			ts.ClearTooltip();
		}

		int i2;
		i2 = 0;
		// Walks the linked status chain and fills tooltip slots in order. Entries of type kNull
		// are skipped, and filling stops once the slots run out.
		for(StatusEffectData see = m_item.m_data.statusEffect; see != null; see = see.m_nextStatusEffect) {
			if(see.statusType != StatusType.kNull && m_statTooltips != null && i2 < m_statTooltips.Length && m_statTooltips[i2] != null) {
				Fixed32 val = m_item.m_attack;
				// For friend-targeting items, the first filled effect supplies the attack and DPS
				// icons, and each value is negated.
				if(m_item.m_data.m_targetType == TargetType.kFriendArea || m_item.m_data.m_targetType == TargetType.kFriends) {
					if(i2 == 0 ) {
                        if(m_attackSecondary != null) {
                            CUtilFunctions.SetSprite(m_attackSecondary, see.UiSecondaryIcon(-1), true);
                        }
                        foreach(UISprite sprite in m_attackIcons) {
                            CUtilFunctions.SetSprite(sprite, see.UiIconString(-1), true);
                        }
                        foreach(UISprite sprite in m_DPSIcons) {
                            CUtilFunctions.SetSprite(sprite, see.UiIconString(-1), true);
                        }
						if(see.statusType == StatusType.kStatAltering && m_dps != null) { //Buffs
							m_dps.text = m_item.m_attack.ToString("0.#") + "%";
						}
                    }
					val = -val;
				}
				m_statTooltips[i2].value = val;
				m_statTooltips[i2].status = see;
				++i2;
			}
		}
		// Tints each colored sprite with its class color; charType counts from 1.
		for(i2 = 0; i2 < m_coloredSprites.Length; i2++) {
		    m_coloredSprites[i2].color = HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];                
		}

        // Lights the first m_rarity pips and turns off the rest. Rarity 3 with 5 pips lights pips
        // 0 to 2 and hides 3 and 4.
        for(i2 = 0; i2 < m_item.m_data.m_rarity && i2 < m_rarity.Length; i2++) {
            m_rarity[i2].gameObject.SetActive(true);
        }
        for(; i2 < m_rarity.Length; i2++) {
            m_rarity[i2].gameObject.SetActive(false);
        }
		if(m_evolutionOn.Length > 0) {
            for(i2 = 0; i2 < m_item.m_data.m_evolution; i2++) {
                m_evolutionOn[i2].gameObject.SetActive(true);
            }
            for(; i2 < m_evolutionOn.Length; i2++) {
                m_evolutionOn[i2].gameObject.SetActive(false);
            }
		}
		if(m_campedSprite != null) {
            m_campedSprite.gameObject.SetActive(m_item.Camped);
		}

        // Runs after the status loop so that, for non-healers, the generic hit icons replace any
        // icons the loop set.
        UpdateIcons();

		if(m_panel != null) {
			m_panel.Refresh();
		}
	}

    /// <summary>
    /// Non-healers get generic hit icons and a hidden secondary icon. The class icon and box change
    /// only for charType values 1 to 4, and the inset and background lookups clamp the index at 3.
    /// </summary>
    protected virtual void UpdateIcons() {
        if(m_item.m_data.m_charType != (int)eCharType.kHealer) {
            if(m_attackSecondary != null) {
                m_attackSecondary.gameObject.SetActive(false);
            }
            foreach(UISprite sprite in m_attackIcons) {
                CUtilFunctions.SetSprite(sprite, "icon_hit", true);
            }
            foreach(UISprite sprite in m_DPSIcons) {
                CUtilFunctions.SetSprite(sprite, "icon_hit_sec", true);
            }
        }
        if(m_heroTypeBG != null && m_heroTypeIcon != null)
        {
            switch(m_item.m_data.m_charType) {
                case 1:
                    m_heroTypeIcon.spriteName = "icon_melee_class";
                    m_heroTypeBG.spriteName = "box_red";
                    break;
                case 2:
                    m_heroTypeIcon.spriteName = "icon_range_class";
                    m_heroTypeBG.spriteName = "box_blue";
                    break;
                case 3:
                    m_heroTypeIcon.spriteName = "icon_mage_class";
                    m_heroTypeBG.spriteName = "box_purple";
                    break;
                case 4:
                    m_heroTypeIcon.spriteName = "icon_support_class";
                    m_heroTypeBG.spriteName = "box_green";
                    break;
            }
            m_heroTypeIcon.MakePixelPerfect();
            m_heroTypeBG.MakePixelPerfect();
        }
        
        if(m_cardInset != null)
        {
            m_cardInset.spriteName = HeroDisplay.s_cardInsets[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
        }
        
        if (m_cardOverlay != null) { 
            // The overlay is hidden unless rarity is above 1.
            m_cardOverlay.spriteName = HeroDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
            m_cardOverlay.gameObject.SetActive(m_item.m_data.m_rarity > 1);
        }

        if (m_classBackground != null) {
            m_classBackground.spriteName = HeroDisplay.s_heroLargBackgrounds[Mathf.Min(m_item.m_data.m_charType - 1,3)];
            m_classBackground.color = HeroDisplay.s_heroColors[Mathf.Min(m_item.m_data.m_charType - 1,3)];
        }
    }

	public virtual void Initialize() {
		if(!m_initialized) {
			m_initialized = true;
		}
	}

	/// <summary>
	/// Sent by message, so the window handles the call through a SelectItem(InventoryItem) method,
	/// and nothing fails if no receiver exists.
	/// </summary>
	public void Select() {
		m_window.SendMessage("SelectItem", this, SendMessageOptions.DontRequireReceiver);
	}

	public virtual void Clicked() {
		DebugConsole.Log("Clicked " + m_item.m_data.m_name);
		Select();
	}

	public void Highlight(bool on) {
		if(m_highlight != null) {
			m_highlight.gameObject.SetActive(on);
		}
	}

	public virtual int GetSpriteWidth() {
		return m_cardBackground.width;
	}

	public void SetHeroDisplayLocation(float val) {
		// A val of 0 puts the icon at x = 80, 1 puts it at the origin, and 0.5 puts it at 40.
		m_icon.transform.localPosition = Vector3.Lerp(Vector3.right*80, Vector3.zero, val);
	}

    public void OnEffectPress(bool down) {
        if(down) {
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip(HeroItem, null, 1);
        } else {
            StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
        }
    }
    
	/// <summary>
	/// On release, a downward drag past the threshold checks the card, and the slide starts only if
	/// the window accepts. An upward drag on a checked card unchecks it, and Update then eases the
	/// card back to 0. Every release resets the drag and lets the strip slide again.
	/// </summary>
	public void OnPress(bool down) {
		if(m_allowShredding) {
			m_pressed = down;
			if(!down) {
				if(!Checked && m_dragAmt.y < -s_yDeltaMin) {
					if(m_inventoryWindow.CheckedItem(m_item, true)) {
						m_slidingDown = true;
					}
				} else if(Checked && m_dragAmt.y > s_yDeltaMin) {
					m_slidingDown = false;
					m_inventoryWindow.CheckedItem(m_item, false);
				}
				m_dragAmt = Vector2.zero;
				m_inventoryWindow.m_slideDisplay.m_allowSlide = true;
			}
		}
	}

	public void OnDrag(Vector2 delta) {
		if(m_allowShredding) {
			delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords(delta);
			m_dragAmt += delta;
			// The card follows the drag minus the threshold and is clamped at m_checkedPos. With a
			// threshold of 216 and a checked offset of -100, a drag of -300 gives -84 and a drag
			// of -400 clamps to -100.
			if(m_dragAmt.y < -s_yDeltaMin && !Checked) {
				m_currentY = m_dragAmt.y + s_yDeltaMin;
				if(m_currentY < m_checkedPos) {
					m_currentY = m_checkedPos;
				}
				if(m_inventoryWindow.m_slideDisplay.m_allowSlide) {
					m_inventoryWindow.m_slideDisplay.m_allowSlide = false;
				}
			} else if(m_dragAmt.y > s_yDeltaMin && Checked) {
				// A checked card dragged upward follows each delta, clamped at the resting
				// position 0.
				m_currentY += delta.y;
				if(m_currentY > 0) {
					m_currentY = 0;
				}
				if(m_inventoryWindow.m_slideDisplay.m_allowSlide) {
					m_inventoryWindow.m_slideDisplay.m_allowSlide = false;
				}
			} else if(!m_inventoryWindow.m_slideDisplay.m_allowSlide) {
				m_inventoryWindow.m_slideDisplay.m_allowSlide = true;
			}
		}
	}

	/// <summary>
	/// Applies m_currentY to the local y. After a release the card slides down to the checked
	/// position, returns up to 0 if unchecked, or holds if checked. While the card is pressed, the
	/// position is applied only during a card drag.
	/// </summary>
	public void Update() {
		if(m_allowShredding) {
			if(!m_pressed) {
				if(m_slidingDown) {
					if(m_currentY > m_checkedPos) {
						m_currentY -= m_slideSpeed*Time.deltaTime;
					}
					if(m_currentY <= m_checkedPos) {
						m_currentY = m_checkedPos;
						m_slidingDown = false;
					}
					Vector3 tp = transform.localPosition;
					tp.y = m_currentY;
					transform.localPosition = tp;
				} else if(!Checked) {
					if(m_currentY < 0) {
						m_currentY += m_slideSpeed*Time.deltaTime;
						if(m_currentY > 0) {
							m_currentY = 0;
						}
						Vector3 tp = transform.localPosition;
						tp.y = m_currentY;
						transform.localPosition = tp;
					}
				} else {
					Vector3 tp = transform.localPosition;
					tp.y = m_currentY;
					transform.localPosition = tp;
				}
			} else if(!m_inventoryWindow.m_slideDisplay.m_allowSlide) {
				Vector3 tp = transform.localPosition;
				tp.y = m_currentY;
				transform.localPosition = tp;
			}
		}
	}

	/// <summary>
	/// Clearing the item means a later assignment passes the change test in the setter and
	/// refreshes the card.
	/// </summary>
	public void OnDisable() {
		HeroItem = null;
	}
}
