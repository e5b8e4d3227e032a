/*
 * Drives the detail radial menu for a placed hero. Refresh places the hero details window beside
 * the hero and shows range and highlight. OnOpen prices and enables the upgrade buttons from the
 * character's levels and the player's gold, and confirmations forward to each item's SendMessage
 * callback. Item 0 switches the board into support-target mode, where clicks on the fallthrough
 * collider go to SelectOrClose until TurnOffSelection restores normal input. Picking a target
 * starts a short flash timer; while it runs, OnOpen and TweenFinished skip their work, and Update
 * closes the menu when it elapses.
 */
using UnityEngine;

public class DetailRadialMenu : GridMenu
{
	/// <summary>
	/// Seconds the target highlight stays up after a support target is picked, before Update closes
	/// the menu.
	/// </summary>
	public const float c_flashTime = 0.5f;
	
	public CHeroItem			m_hero;
	public BridafenHero				m_character;
	public float				m_detailPadding;
	public GameObject			m_tutorialCollider;
	private Vector3 			m_prevHighlightPos = Vector3.zero;
	/// <summary>
	/// Computed by Refresh to record whether the details window sits on the far side of the hero
	/// (kBothSides) or wholly to the right or left.
	/// </summary>
	[HideInInspector]
	public eDetailRadialPos		m_menuPositions;
	
	private Spot				m_spot;
	public Spot CurrentSpot
	{
		get{ return m_spot; }
		set{ m_spot = value; }
	}
	public UILabel	m_upgradeDPSCost;
	public UILabel	m_upgradeHealthCost;
	public UISprite	m_attackSecondary;
		
	/// <summary>
	/// Runs only from FlashHighlight until it elapses in Update. TimerRunning is checked in several
	/// places so windows are not reopened while the menu is about to close.
	/// </summary>
	private CTimer				m_flashTimer = new CTimer();
	public bool TimerRunning
    {
    	get{return m_flashTimer.Running;}
	}
	
	/// <summary>
	/// Indexed in parallel with m_radialItems and filled in Initialize; IsButtonEnabled and OnOpen
	/// rely on that shared index.
	/// </summary>
	private UIButton[]		m_buttons;
	/// <summary>
	/// Set when ActivateTargetSelection is called while selection mode is already on; the next
	/// Update then calls TurnOffSelection(true).
	/// </summary>
	private bool			m_turnOffSelection = false;
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Each item's enabled check is wired to IsButtonEnabled, so an item's OnOpen greys it out
		// whenever its UIButton is disabled. The cast expects every radial item to be a
		// DetailRadialItem.
		m_buttons = new UIButton[m_radialItems.Length];
		for( int i=0; i<m_radialItems.Length; i++)
		{
			m_buttons[i] = m_radialItems[i].GetComponent<UIButton>();
			
			(m_radialItems[i] as DetailRadialItem).m_isEnabled = IsButtonEnabled;
		}
	}

	public void Update()
	{
		// Handles the deferred request left by ActivateTargetSelection.
		if(m_turnOffSelection)
		{
			TurnOffSelection(true);
		}
	
		if(m_flashTimer.Running == true)
		{
        	m_flashTimer.Update( Time.deltaTime );
        
        	// When the flash ends, the highlight returns to this menu's hero and the widgets
        	// hidden during target selection are re-enabled. The menu then closes along with the
        	// character select window.
        	if(m_flashTimer.IsElapsed == true)
	        {
	            m_flashTimer.Reset();
	            BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
	            BridafenGameBoard.s_gameBoard.DisplayHighlight(m_locator.transform.localPosition, CurrentSpot);
				// Passing true includes inactive children, so every widget disabled by
				// ActivateTargetSelection is turned back on.
				foreach(UIWidget t_widget in gameObject.GetComponentsInChildren<UIWidget>(true))
	            {
	            	t_widget.enabled = true;
	            }
	            CWindowManager.Singleton.CloseWindow("ActiveCharacterSelectUI");
	            CloseWindow();
	        }
		}
	}
	
	public override void Select(RadialItem ri) { base.Select(ri);

		// Runs on every selection, before the matching preview below is switched on.
		BridafenGameBoard.s_gameBoard.m_heroDetails.ClearConfirmations();

		// Items 1, 2 and 3 map to the damage preview (m_bonusDPS), the health preview (m_bonusHP)
		// and the refund display on the details window.
		if(m_radialItems[1] == ri)
		{
			BridafenGameBoard.s_gameBoard.m_heroDetails.m_bonusDPS.gameObject.SetActive(true);
		}
		else if(m_radialItems[2] == ri)
		{
			BridafenGameBoard.s_gameBoard.m_heroDetails.m_bonusHP.gameObject.SetActive(true);
		}
		else if(m_radialItems[3] == ri)
		{
			// At this tutorial step, until that quest flag is set, the item is reset to unpressed
			// instead of showing the refund. Its first click therefore never reaches the confirm
			// stage.
			if(BridafenGlobalVariables.s_globalVariables.TutorialStep == 21 && !BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool())
			{
				ri.ClearState();
			}
			else
			{
				BridafenGameBoard.s_gameBoard.m_heroDetails.ShowRefund(true);
			}
		}
	}
		
	public override void ConfirmSelection(RadialItem ri) { base.ConfirmSelection(ri);
		
		// Item 0 is skipped here; SelectTarget sends its callback with the chosen hero instead.
		if(ri != m_radialItems[0])
        {
	        DetailRadialItem ri2 = ri as DetailRadialItem;
	        // An empty callback name skips the send. DontRequireReceiver lets a missing handler on
	        // m_go pass silently.
	        if( ri2.m_go != null && ri2.m_callback.Length > 0 ) { ri2.m_go.SendMessage(ri2.m_callback, null, SendMessageOptions.DontRequireReceiver); }
	    }
	}
	
	/// <summary>
	/// Matches the item by reference in m_radialItems and reads the UIButton at the same index; an
	/// item not in the array counts as enabled.
	/// </summary>
	public bool IsButtonEnabled(RadialItem item )
	{
		for( int i=0; i<m_radialItems.Length; i++)
		{
			if( item == m_radialItems[i] )
			{
				return m_buttons[i].isEnabled;
			}
		}
		
		return true;
	}
	
	public override void Refresh() { base.Refresh();
		
		CampSelectWindow csw = BridafenGameBoard.s_gameBoard.m_heroDetails;
		
		csw.m_item = m_hero;
		csw.m_character = m_character;
		csw.m_refundAmt.text = m_spot.m_campHero.GetSell(true).ToString();
		
		Vector3 pos = transform.localPosition;

		// Places the details window relative to the hero at m_locator. If this menu is right of
		// the hero and the mirrored spot left of the hero fits inside the left edge, the window
		// goes there. Otherwise it goes right of the menu; a menu at or left of the hero puts it
		// further left. Example: hero x=100, menu x=250 gives distance 150 and window x=-50 when
		// it fits.
		float old_pos = m_locator.transform.localPosition.x;
		float rad_pos_dist = Mathf.Abs(old_pos - transform.localPosition.x);
		if(transform.localPosition.x > m_locator.transform.localPosition.x)
		{
			// The left bound is half the reference width divided by the board's x scale, expressed
			// in the board's local units.
			if(m_locator.transform.localPosition.x - (csw.m_background.width + rad_pos_dist) > -BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f/BridafenGameBoard.s_gameBoard.transform.localScale.x)
			{
				m_menuPositions = eDetailRadialPos.kBothSides;
				pos.x = old_pos - rad_pos_dist;
				
				// The side flag follows the sign of the hero's x, not where the window lands.
				if(old_pos < 0)
				{
					csw.m_parentSide = 1;
				}
				else
				{
					csw.m_parentSide = -1;
				}
			}
			else	//occupied hero on left so place all to the right
			{
				m_menuPositions = eDetailRadialPos.kBothRight;
				csw.m_parentSide = 1;
				// The two panels are spaced by their half-widths, with the grid background scaled
				// by this menu's scale, plus m_detailPadding.
				pos.x += (m_detailPadding + (csw.m_background.width + (m_gridBackground.width * transform.localScale.x)) * 0.5f);
			}
		}
		else
		{
			m_menuPositions = eDetailRadialPos.kBothLeft;
			csw.m_parentSide = -1;
			pos.x -= (m_detailPadding + (csw.m_background.width + (m_gridBackground.width * transform.localScale.x)) * 0.5f);
		}
		// y follows the hero's position scaled by the board's y scale, while x above is based on
		// this menu's own position.
		pos.y = m_locator.transform.localPosition.y * BridafenGameBoard.s_gameBoard.transform.localScale.y;
		csw.transform.localPosition = pos;
		
		if ( m_spot != null && BridafenGameBoard.s_gameBoard.m_rangedRadius != null )
		{
			Vector3 heroPos = m_locator.transform.localPosition;
			// Only heroes that are neither melee nor healer show a range circle, sized as twice
			// the occupant's m_rangeMax; others hide it.
			if ( m_hero.m_data.m_charType != (int)eCharType.kMelee && m_hero.m_data.m_charType != (int)eCharType.kHealer)
			{
				BridafenGameBoard.s_gameBoard.DisplayRange( heroPos, (int)m_spot.m_placementSpot.m_occupied.m_rangeMax*2 );
			}
			else
			{
				BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive( false );
			}
		}

		pos = m_locator.transform.localPosition;
		BridafenGameBoard.s_gameBoard.DisplayHighlight(pos, CurrentSpot);
		
		// Set all buttons in detail
		for(int i = 0; i < m_numEntries; ++i)
		{
			DetailRadialItem dri = m_radialItems[i] as DetailRadialItem;
			
			dri.OnOpen();
			
			dri.ClearState();
		}
	}
	
	public override void TweenFinished() { base.TweenFinished();
		
		// During the flash the menu is closing, so the character select window is not reopened.
		if( TimerRunning == false )
		{
			CWindowManager.Singleton.OpenWindow("ActiveCharacterSelectUI");
		}
	}
	
	public override void OnOpen() { 
		
		// The whole body is skipped during the flash, so buttons and base open logic don't run
		// while the menu is closing.
		if( TimerRunning == false )
		{
			m_closeOnBGClicked = true;
			
			
			// The level indexes both m_upgradeCosts and m_upgradeVals. At or past the last
			// multiplier, the button is disabled and shows the max text.
			if( m_character.m_battleDamageLvl < BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals.Length )
			{
				int playerIndex = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true);
			
				// The button is enabled only when the player's gold covers the cost for the
				// current level.
				m_buttons[1].isEnabled = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_character.m_battleDamageLvl] <= BridafenGameBoard.s_gameBoard.m_players[playerIndex].m_gold;
				m_upgradeDPSCost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_character.m_battleDamageLvl].ToString();
				
				// cur_dmg is the base stat times the previous level's multiplier (the plain stat
				// at level 0), and next_dmg uses the current level's multiplier. Example: dps 10,
				// multipliers [1.2, 1.5], level 1 gives 12 and 15, shown as +3. Healers use dps
				// for damage-over-time or bonus-damage effects on friends and m_attack otherwise;
				// other healers keep both at zero.
				Fixed32 cur_dmg = Fixed32.Zero;
				Fixed32 next_dmg = Fixed32.Zero;
				if( m_character.m_heroItem.m_data.m_charType != (int)eCharType.kHealer )
				{
					cur_dmg = m_character.m_heroItem.dps;
					if( m_character.m_battleDamageLvl > 0 )
					{
						cur_dmg = m_character.m_heroItem.dps * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl-1];
					}
					next_dmg = m_character.m_heroItem.dps * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl];
				}
				else if( m_character.m_heroItem.m_data.m_targetType == TargetType.kFriendArea
					   || m_character.m_heroItem.m_data.m_targetType == TargetType.kFriends)
				{
					if( m_character.m_heroItem.m_data.statusEffect.statusType == StatusType.kDamageOverTime
					   || m_character.m_heroItem.m_data.statusEffect.statusType == StatusType.kBonusDamage)
					{
						cur_dmg = m_character.m_heroItem.dps;
                       	if( m_character.m_battleDamageLvl > 0 )
                       	{
                       		cur_dmg = m_character.m_heroItem.dps * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl-1];
                       	}
                       	next_dmg = m_character.m_heroItem.dps * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl];
					}
					else
					{
						cur_dmg = m_character.m_heroItem.m_attack;
                       	if( m_character.m_battleDamageLvl > 0 )
                       	{
                       		cur_dmg = m_character.m_heroItem.m_attack * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl-1];
                       	}
                   		next_dmg = m_character.m_heroItem.m_attack * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleDamageLvl];
					}
				}
				
				// The gap is taken between rounded values first; if that is under one, the
				// unrounded gap is displayed instead.
				Fixed32 diff = Fixed32.Round(next_dmg) - Fixed32.Round(cur_dmg);
								
            	if( diff >= Fixed32.One )
            	{	
	            	BridafenGameBoard.s_gameBoard.m_heroDetails.m_bonusDPS.text = "+"+((int)Fixed32.RoundToInt(diff)).ToString("0");
				}
				else
				{
					diff = next_dmg - cur_dmg;
					BridafenGameBoard.s_gameBoard.m_heroDetails.m_bonusDPS.text = "+"+Fixed32.RoundToInt(diff).ToString("0.#");
				}
			}
			else
			{
				m_buttons[1].isEnabled = false;
				m_upgradeDPSCost.textKey = "drm.open.max";
			}
			
			// Item 1's icon shows what the upgrade boosts: a hit icon for non-healers, a help icon
			// for friend damage buffs, otherwise the status effect's own icon. m_attackSecondary
			// is hidden in the first two cases and given the effect's secondary sprite in the
			// third.
			if( m_character.m_heroItem.m_data.m_charType != (int)eCharType.kHealer )
			{
				m_attackSecondary.gameObject.SetActive(false);
				
            	CUtilFunctions.SetSprite((m_radialItems[1] as DetailRadialItem).m_icon, "icon_hit_sec", true );
			}
			else if(m_character.m_heroItem.m_data.m_targetType == TargetType.kFriendArea
				   || m_character.m_heroItem.m_data.m_targetType == TargetType.kFriends)
			{
				if(m_character.m_heroItem.m_data.statusEffect.statusType == StatusType.kDamageOverTime 
				   || m_character.m_heroItem.m_data.statusEffect.statusType == StatusType.kBonusDamage)
				{
					m_attackSecondary.gameObject.SetActive(false);
					
           			CUtilFunctions.SetSprite((m_radialItems[1] as DetailRadialItem).m_icon, "icon_help_sec", true );
				}
				else
				{
					CUtilFunctions.SetSprite(m_attackSecondary, m_character.m_heroItem.m_data.statusEffect.UiSecondaryIcon(FixedPoint.NegativeOne), true);
					
           			CUtilFunctions.SetSprite((m_radialItems[1] as DetailRadialItem).m_icon, m_character.m_heroItem.m_data.statusEffect.UiIconString(FixedPoint.NegativeOne), true );
				}
			}
			
			
			
			// Works like the damage upgrade but uses m_battleHealthLvl and m_health, and shows the
			// gain as an integer.
			if( m_character.m_battleHealthLvl >= BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals.Length )
			{
				m_buttons[2].isEnabled = false;
				m_upgradeHealthCost.textKey = "drm.open.max";
			}
			else
			{
				int playerIndex = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true);
			
				m_buttons[2].isEnabled = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_character.m_battleHealthLvl] <= BridafenGameBoard.s_gameBoard.m_players[playerIndex].m_gold;
				m_upgradeHealthCost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_character.m_battleHealthLvl].ToString();
				
				Fixed32 cur_hp = m_character.m_heroItem.m_health;
				if( m_character.m_battleHealthLvl > 0 )
				{
					cur_hp = m_character.m_heroItem.m_health * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleHealthLvl-1];
				}
				Fixed32 next_hp = m_character.m_heroItem.m_health * BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_character.m_battleHealthLvl];
            	BridafenGameBoard.s_gameBoard.m_heroDetails.m_bonusHP.text = "+"+((int)(next_hp - cur_hp).ToInt()).ToString("0");
			}	
			
			
      	 	base.OnOpen();
 
        	// Outside multiplayer the board UI is paused while the menu is open. Close lifts the
        	// pause unless a paused tutorial entry is active.
        	if(BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        	{
            	BridafenGameBoard.s_gameBoard.UiPause = true;
        	}
	        BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_shouldUnpause = false;
        
	        // Clears any leftover support-target mode without reopening windows.
	        TurnOffSelection(false);
	        
	        m_tutorialCollider.SetActive(false);
		}
    }
    
    /// <summary>
    /// The support item 0 is offered only when isSupport is true; the display count is 4 with it
    /// and 3 without.
    /// </summary>
    public void SetSupport( bool isSupport )
    {
    	m_radialItems[0].m_shouldBeEnabled = isSupport;    	
    	if( isSupport == true )
    	{
    		m_currentDisplayNum = 4;
    	}
    	else
    	{
    		m_currentDisplayNum = 3;
    	}
    }
    
    /// <summary>
    /// Toggles support-target mode. Entering it makes the fallthrough collider fire on click into
    /// SelectOrClose, stops background clicks from closing the menu, and hides this menu's widgets.
    /// Calling it again while the mode is on defers TurnOffSelection to the next Update.
    /// </summary>
    public void ActivateTargetSelection()
    {
        if( BridafenGameBoard.s_gameBoard.m_selectingSupport == false )
        {
	        BridafenGameBoard.s_gameBoard.m_selectingSupport = true;
	        BridafenGameBoard.s_gameBoard.m_charSelectMenu.ShowCost( false );
	        
	        MessagePassThru bmp = CWindowManager.Singleton.m_fallthroughCollider.gameObject.GetComponent<MessagePassThru>();
	        bmp.trigger = MessagePassThru.Trigger.OnClick;
	        CWindowManager.Singleton.m_colliderCallback = SelectOrClose;
	        
	        m_closeOnBGClicked = false;
	        
	        BridafenGameboardUi.Singleton().m_selectSupportTarget.SetActive(true);
	        
			foreach(UIWidget t_widget in gameObject.GetComponentsInChildren<UIWidget>(true))
	        {
	        	t_widget.enabled = false;
	        }
	        
	        CWindowManager.Singleton.CloseWindow("ActiveCharacterSelectUI");
		}
		else
		{
			m_turnOffSelection = true;
		}
	}
    
    public void TurnOffSelection(bool resetWindows)
    {
    	// Cleared first so Update does not run this again.
    	m_turnOffSelection = false;
    
        BridafenGameBoard.s_gameBoard.m_selectingSupport = false;
	    BridafenGameBoard.s_gameBoard.m_charSelectMenu.ShowCost( true );
	    	
	    MessagePassThru bmp = CWindowManager.Singleton.m_fallthroughCollider.gameObject.GetComponent<MessagePassThru>();
	    // Undoes ActivateTargetSelection: the fallthrough collider goes back to triggering on
	    // press and its callback is dropped.
	    bmp.trigger = MessagePassThru.Trigger.OnPress;
	    CWindowManager.Singleton.m_colliderCallback = null;			
	    		
		m_radialItems[0].ClearState();

		BridafenGameboardUi.Singleton().m_selectSupportTarget.SetActive(false);
		
		// During a flash the widgets stay hidden; Update re-enables them when the timer elapses.
		if(m_flashTimer.Running == false)
		{
	        foreach(UIWidget t_widget in gameObject.GetComponentsInChildren<UIWidget>(true))
		    {
		    	t_widget.enabled = true;
		    }
		}

		// resetWindows is false when called from OnOpen and true on the deferred path from Update.
		if(resetWindows && TimerRunning == false)
        {
			CWindowManager.Singleton.OpenWindow("CharacterSellMenu");
         	CWindowManager.Singleton.OpenWindow("ActiveCharacterSelectUI");
        }
    }
    
    /// <summary>
    /// Collider callback during selection. A click with no target toggles selection off through
    /// ActivateTargetSelection. It returns true in every case.
    /// </summary>
    public bool SelectOrClose()
	{
		if(BridafenGameBoard.s_gameBoard.m_selectingSupport && TimerRunning == false)
		{
			ActivateTargetSelection();
		}
		return true;
	}
	
    /// <summary>
    /// Sends item 0's callback with the hero occupying the chosen spot and flashes the highlight
    /// there. It then toggles selection, which is deferred to the next Update if selection mode is
    /// still on.
    /// </summary>
    public void SelectTarget( Spot selectedSpot )
    {
        DetailRadialItem ri2 = m_radialItems[0] as DetailRadialItem;
        if( ri2.m_go != null && ri2.m_callback.Length > 0 )
        {
        	ri2.m_go.SendMessage(ri2.m_callback, selectedSpot.m_placementSpot.m_occupied, SendMessageOptions.DontRequireReceiver);
        }
	    
        FlashHighlight(selectedSpot.transform.localPosition);
        
        ActivateTargetSelection();
    }
    
    /// <summary>
    /// Moves the board highlight to pos and starts the c_flashTime timer that Update waits on.
    /// </summary>
    public void FlashHighlight(Vector3 pos)
    {
    	BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
    	
        BridafenGameBoard.s_gameBoard.DisplayHighlight(pos, CurrentSpot);
        
        m_flashTimer.Init(c_flashTime);
        m_flashTimer.Start();
    }
		
	public override void Close() { base.Close();
		
		// The UI pause is kept only when a tutorial entry is active and in a paused state.
		if(TutorialManager.Singleton() == null || TutorialManager.Singleton().m_activeEntry == null ||!TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused() )
		{
	        BridafenGameBoard.s_gameBoard.UiPause = false;
		}
        
        // Hero references are dropped, so Refresh and OnOpen need new ones assigned before the
        // next open.
        m_hero = null;
        m_character = null;
		
		BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
        	        
     	CWindowManager.Singleton.CloseWindow("ActiveCharacterSelectUI");
	}
	
	public void TriggerSellMenuLockedTutorialEntry()
	{
		TutorialManager.ShowTutorial(1000);
	}
}
