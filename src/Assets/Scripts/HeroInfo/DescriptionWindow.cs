/*
 * Shows one hero's detail screen. OnOpen takes the selected hero from BridafenState, and assigning
 * HeroItem pushes it to the HeroDisplay, clears the status tooltips and runs RefreshItem, which
 * fills every stat and ends with UpdateCubes, UpdateIcons and UpdateCamped. Button handlers check
 * player counts and quest flags first, showing a dialog and returning when a check fails.
 * Otherwise they change the UI hero state, open another window or start a BridafenGameFlow
 * coroutine. A horizontal drag past c_swipeThreshold slides the panels out, switches to the
 * neighbouring hero in the InventoryWindow list, and slides them back; this relies on Open having
 * recorded the panels' original positions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
 
public class DescriptionWindow : CWindow
{
	/// <summary>
	/// Highest level; RefreshItem shows the level as "n/5" and disables the upgrade button once the
	/// hero reaches it.
	/// </summary>
	public const int c_upgradeLevels = 5;
	/// <summary>
	/// Denominator of the evolution label, e.g. "2/4".
	/// </summary>
	public const int c_evolutionLevels = 4;
	/// <summary>
	/// Horizontal drag distance, after ConvertFromScreenCoords, that triggers a swipe to another
	/// hero.
	/// </summary>
	public const float c_swipeThreshold = 100.0f;	
	/// <summary>
	/// Matches the literal indices RefreshItem uses for m_stats: 0 attack, 1 health, 2 speed, 3
	/// DPS, 4 range.
	/// </summary>
	public enum StatType
	{
		Attack		= 0,
		Health		= 1,
		Speed		= 2,
		DPS			= 3,
		Range		= 4
	}
	
	/// <summary>
	/// Names printed wider than this stop resizing freely and are shrunk to fit this fixed width.
	/// </summary>
	public const int c_maxNameWidth						= 387;

	public UILabel				m_name;
	public UILabel				m_attack;
	public UILabel				m_hp;
	public HealthBar			m_attackHealthBar;
	public HealthBar			m_hpHealthBar;
	public HealthBar			m_speedHealthBar;
	public UISprite[]			m_rarity;
	public UILabel				m_shredAmount;
	public UILabel				m_level;
	public UISprite[]			m_upgradeLevel;
	public UISprite				m_affinity;
    public AffinityPopup        m_affinityPopup;
	public UIToggle				m_toggle;
	public UIButton				m_toggleButton;
	public UIButton				m_upgradeButton;
	public UIButton				m_homeButton;
	public UIButton				m_evolveButton;
	public UISprite[]			m_evolution;
	public UILabel				m_evolutionLabel;
	public TweenPosition		m_topLeftTween;
	public TweenPosition		m_bottomTween;
	public UIButton				m_campButton;
	public UIButton				m_uncampButton;
	public UIButton				m_sellButton;
	public GameObject			m_campedObject;
	public UISprite				m_attackSecondary;
	public UISprite[]			m_attackIcons;
	public UISprite[]			m_DPSIcons;
	public UISprite				m_heroTypeIcon;
	public UISprite				m_heroTypeBG;
	public UISprite				m_rarityOverlay;
	public UISprite				m_frame;
	public UILabel				m_coins;
	public UISprite				m_fromEvoleBG;

	public GameObject[]			m_slidePanels;
	public StatusEffectTooltip[]m_statTooltips;
	public UIGrid				m_statGrid;
	public GameObject[]			m_rangeGOs;
	public GameObject[]			m_dpsGOs;

	public HeroDisplay			m_heroDisplay;
	private bool				m_requestedLoad;
	/// <summary>
	/// Tinted with the hero's class colour on every refresh.
	/// </summary>
	public UISprite[]			m_coloredSprites;
	
	private CHeroItem           m_item;
	
	/// <summary>
	/// When set, OnOpen plays the fade-out background and fuse particles instead of the usual
	/// background effect; Close clears it.
	/// </summary>
	public bool					m_fromEvolve;

	/// <summary>
	/// Horizontal drag summed since the last release; its sign picks the swipe direction and its
	/// size is compared to c_swipeThreshold.
	/// </summary>
	private float				m_totalDrag;
	/// <summary>
	/// The setter updates the display first, then clears tooltips, then refreshes. RefreshItem
	/// returns early on null, so assigning null only clears the display and tooltips.
	/// </summary>
	public CHeroItem HeroItem
	{
		set 
		{
			if(m_heroDisplay != null)
			{
				m_heroDisplay.HeroItem = value;
			}
			m_item = value;
			
			foreach(StatusEffectTooltip tooltip in m_statTooltips)
			{
				tooltip.ClearTooltip();
			}
			
			RefreshItem();
		}
		
		get
		{
			return m_item;
		}
	}
	
	
	public UILabel				m_description;
	public UILabel[]			m_stats;
	public UILabel[]			m_evoStats;
	/// <summary>
	/// Labels after the "/" in m_stats, holding each stat's maximum.
	/// </summary>
	public UILabel[]			m_maxStats;
	
	protected bool				m_initialized;
	
	public override void Awake ()
	{
		base.Awake ();
	}
	
	/// <summary>
	/// Refreshes only if an item was assigned before Start; the affinity popup always starts
	/// hidden.
	/// </summary>
	public override void Start()
	{
		base.Start ();
		
		Initialize();
		
		m_affinityPopup.gameObject.SetActive(false);
		
		if(m_item != null)
		{
			RefreshItem();
		}		
	}
	
	protected void RefreshItem()
	{
		if(m_item == null)
			return;
		
		int charType = m_item.m_data.m_charType;
		
		// Resets to ResizeFreely on every refresh so a shrink mode left by a previous long name
		// does not stick. The name is then measured with the label's own NGUIText settings at
		// pixel size 1.
		m_name.overflowMethod = UILabel.Overflow.ResizeFreely;
		m_name.text = m_item.m_data.m_name;
        m_name.UpdateNGUIText();
        NGUIText.pixelSize = 1;
        Vector2 size = NGUIText.CalculatePrintedSize(m_item.m_data.m_name);
        if (size.x > c_maxNameWidth)
        {
            m_name.overflowMethod = UILabel.Overflow.ShrinkContent;
            m_name.width = c_maxNameWidth;
        }
		
		//blue rarity
		int i = 0;
		// Same split as the rarity pips: indices below the rarity are shown, the rest hidden.
		for(;i < m_item.m_data.m_rarity;i++)
		{
			m_rarity[i].gameObject.SetActive(true);
		}
		for(;i < m_rarity.Length;i++)
		{
			m_rarity[i].gameObject.SetActive(false);
		}	
		
		//yellow evolution
		for(i = 0;i < m_evolution.Length;i++)
		{
			// Evolution pips are shown for indices below the evolution count, so evolution 2 shows
			// pips 0 and 1.
			m_evolution[i].gameObject.SetActive(i < m_item.m_data.m_evolution);
		}
		
		m_evolutionLabel.text = m_item.m_data.m_evolution + "/" + c_evolutionLevels;
		
		CUtilFunctions.SetSprite(m_affinity, m_item.m_data.GetAffinitySpriteName());
		
		int level = m_item.Level;
		m_level.text = level + "/" + c_upgradeLevels;

		//level
		for(i = 0;i < m_upgradeLevel.Length;i++)
		{
			m_upgradeLevel[i].gameObject.SetActive(i < level);
		}
		
		m_upgradeButton.isEnabled = level < c_upgradeLevels;
	
		for(i = 0;i < m_coloredSprites.Length;i++)
		{
			// s_heroColors is indexed with charType - 1, so charType is taken as starting at 1.
			m_coloredSprites[i].color = HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];	
		}
		
		m_evolveButton.isEnabled = m_item.m_evolvable;
		
		// Each maximum is the base stat plus the data's difference value. For example, current
		// attack 12.5, base 20 and diff 5 show "12.5/" and "25". With "0.#", 12.0 prints as "12".
		// Health and speed are truncated to integers.
		float maxAtt	= ((Fixed32)m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack).ToFloat();
		float maxSpeed	= (m_item.m_data.m_baseAttSpeedDiff + m_item.m_baseSpeed).ToFloat();
		float maxHP		= ((Fixed32)m_item.m_data.m_baseHealthDiff + m_item.m_baseHealth).ToFloat();
		m_stats[0].text = m_item.m_attack.ToFloat().ToString("0.#") + "/";
		m_maxStats[0].text = maxAtt.ToString("0.#");
		m_stats[1].text = m_item.m_health.ToInt() + "/";
		m_maxStats[1].text = ((int)maxHP).ToString();
		m_stats[2].text = m_item.m_attSpeed.ToInt() + "/";
		m_maxStats[2].text = ((int)maxSpeed).ToString();
		// Range gets no "/" suffix; DPS in slot 3 gets the "/" but no maximum label is written
		// here.
		m_stats[4].text = m_item.m_data.m_rangeMax.ToInt().ToString() + "";
		m_stats[3].text = m_item.dps.ToInt().ToString("0") + "/";
		
		// Every refresh rewires each tooltip's press handler to OnEffectPress.
		foreach(StatusEffectTooltip tooltip in m_statTooltips)
		{
			tooltip.ClearTooltip();
			tooltip.m_pressCallback = OnEffectPress;
		}
		
		i = 0;
		
		bool isHealer = false;
		
		// Walks the linked list of status effects and fills tooltips in list order, skipping basic
		// attacks. i counts filled tooltips, so effects beyond the tooltip array are dropped.
		for (StatusEffectData r = m_item.m_data.statusEffect; r != null; r = r.m_nextStatusEffect)
		{ 
			if (r.statusType != StatusType.kBasicAttack && m_statTooltips != null && i < m_statTooltips.Length && m_statTooltips[i] != null)
			{ 
				Fixed32 value = m_item.m_attack; 
				
				// For heroes that target friends, the tooltip value is the negated attack. The
				// first filled tooltip (i == 0) also replaces the attack and DPS icons with the
				// effect's icons, and a stat-altering first effect appends "%" to the maximum
				// attack. isHealer becomes true if any such effect is damage-over-time or bonus
				// damage.
				if (m_item.m_data.m_targetType == TargetType.kFriendArea || m_item.m_data.m_targetType == TargetType.kFriends)
				{ 

					isHealer = isHealer || (r.statusType == StatusType.kDamageOverTime || r.statusType == StatusType.kBonusDamage);
					
					if(i == 0)
					{
						CUtilFunctions.SetSprite(m_attackSecondary, r.UiSecondaryIcon(FixedPoint.NegativeOne));
						foreach(UISprite sp in m_attackIcons)
							CUtilFunctions.SetSprite(sp, r.UiIconString(FixedPoint.NegativeOne));
						foreach(UISprite sp in m_DPSIcons)
							CUtilFunctions.SetSprite(sp, r.UiIconString(FixedPoint.NegativeOne) + "_sec");
						
						if(r.statusType == StatusType.kStatAltering)
						{
							m_stats[0].text = m_item.m_attack.ToFloat().ToString("0.#") + "/";
							m_maxStats[0].text = maxAtt.ToString("0.#") + "%";
						}
					}
					
					value = -value;
				}
				
				m_statTooltips[i].value = value;
				m_statTooltips[i].status = r; 
				 
				i++; 
			} 
		}
		
		
		m_shredAmount.text = m_item.GetShredValue().ToString();
		
		// On when this hero is the player's chosen hero. The toggle button is then disabled, so it
		// only works for picking a different hero.
		m_toggle.value = (m_item.m_id == BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hero);
		m_toggleButton.isEnabled = !m_toggle.value;
		
		UpdateCubes();
		
		// Runs after the effect loop because it needs isHealer and, for non-support classes,
		// overwrites the icons the loop set.
		UpdateIcons(isHealer);
		
		UpdateCamped();
	}
	
	private void UpdateIcons(bool isHealer)
	{
		
		// Non-support classes always get the plain hit icons and hide the secondary attack icon;
		// support keeps what the effect loop chose.
		if(m_item.m_data.m_charType != CHeroData.CHAR_SUPPORT)
		{

			m_attackSecondary.gameObject.SetActive(false);	
			foreach(UISprite sp in m_attackIcons)
				CUtilFunctions.SetSprite(sp, "icon_hit");
			foreach(UISprite sp in m_DPSIcons)
				CUtilFunctions.SetSprite(sp, "icon_hit_sec");	
		}
		
		
		switch(m_item.m_data.m_charType)
		{
		case CHeroData.CHAR_MELEE:
			m_heroTypeIcon.spriteName = "icon_melee_class";
			m_heroTypeBG.spriteName = "box_red";
			break;
		case CHeroData.CHAR_RANGE:
			m_heroTypeIcon.spriteName = "icon_range_class";
			m_heroTypeBG.spriteName = "box_blue";
			break;
		case CHeroData.CHAR_MAGE:
			m_heroTypeIcon.spriteName = "icon_mage_class";
			m_heroTypeBG.spriteName = "box_purple";
			break;
		case CHeroData.CHAR_SUPPORT:
			m_heroTypeIcon.spriteName = "icon_support_class";
			m_heroTypeBG.spriteName = "box_green";			
			break;
		default:
			break;
		}
		
		// isAttacker is true for any class other than melee and support. Range rows show only for
		// these. DPS rows show for these, for melee, and for friend-targeting heroes flagged as
		// healers.
		bool isAttacker = m_item.m_data.m_charType != CHeroData.CHAR_MELEE && m_item.m_data.m_charType != CHeroData.CHAR_SUPPORT;
		// The length checks let either array hold fewer than two objects.
		if(m_rangeGOs.Length > 0)
			m_rangeGOs[0].SetActive(isAttacker);
		if(m_rangeGOs.Length > 1)
			m_rangeGOs[1].SetActive(isAttacker);
		
		if(m_dpsGOs.Length > 0)
			m_dpsGOs[0].SetActive(isAttacker || isHealer || m_item.m_data.m_charType == CHeroData.CHAR_MELEE);
		if(m_dpsGOs.Length > 1)
			m_dpsGOs[1].SetActive(isAttacker || isHealer || m_item.m_data.m_charType == CHeroData.CHAR_MELEE);
		
		// Rows are spaced wider as fewer are visible: 32 with range and DPS, 40 with DPS only, 54
		// with neither. Reposition then lays the grid out with the new height.
		if(isAttacker)
			m_statGrid.cellHeight = 32;
		else
		{
			if(isHealer || m_item.m_data.m_charType == CHeroData.CHAR_MELEE)
				m_statGrid.cellHeight = 40;
			else
				m_statGrid.cellHeight = 54;
		}
		m_statGrid.Reposition();
		                                  
		                          
		// Called after the sprite names change so each widget takes its new sprite's native size.
		m_heroTypeIcon.MakePixelPerfect();
		m_heroTypeBG.MakePixelPerfect();
		
		// Rarity above 2 uses the overlay at rarity - 1 and hides the frame; e.g. rarity 4 uses
		// overlay index 3. Rarity 2 uses overlay index 1 with a class-tinted frame. Lower rarity
		// gets no overlay and a tinted frame.
		if(m_rarityOverlay != null)
		{
			if(m_item.m_data.m_rarity > 2)
			{
				m_rarityOverlay.spriteName = HeroDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
				m_frame.gameObject.SetActive(false);
			}
			else
			{
				if(m_item.m_data.m_rarity == 2)
				{
					m_rarityOverlay.spriteName = HeroDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
					m_frame.gameObject.SetActive(true);
					m_frame.color = HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];
				}
				else
				{
					m_rarityOverlay.spriteName = string.Empty;
					m_frame.gameObject.SetActive(true);
					m_frame.color = HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];
				}
			}
		}
	}	
	
	/// <summary>
	/// Reads from the inventory's team selection deck if one is open, otherwise from the player's
	/// current hero deck. The camp button shows when the hero is not in that deck and is enabled
	/// only if the deck has an empty camp; the uncamp button and camped marker show when it is.
	/// </summary>
	public void UpdateCamped()
	{
		if(m_item == null)
			return;
		
		CDeck deck = null;
		if(InventoryWindow.s_inventoryWindow.m_teamSelection != null)
			deck = InventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck;
		else
			deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;
		
		bool inDeck = deck.InDeck(m_item.m_id);
		
		m_campButton.gameObject.SetActive(!inDeck);
		m_campButton.isEnabled = BridafenGameBoard.s_gameBoard.DeckHasEmptyCamp(deck);
		m_uncampButton.gameObject.SetActive(inDeck);
		m_campedObject.SetActive(inDeck);
	}
	
	public void UpdateCubes()
	{
		// Shows currency 0 with group separators, e.g. 12345 as "12,345" under a culture that uses
		// commas.
		m_coins.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
	}
	
	/// <summary>
	/// CreateSystem fills these pointers. A non-null m_system is what PlayEffect and StopEffect
	/// test.
	/// </summary>
	ParticleSystem2DManager.ParticleSystemPointer m_bgSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
	ParticleSystem2DManager.ParticleSystemPointer m_fuseSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
	const int c_particleDepth = 16;
	/// <summary>
	/// Does nothing while the background pointer still holds a system, so repeated calls do not
	/// stack effects.
	/// </summary>
	public void PlayEffect()
	{
		if(m_bgSystemPointer.m_system != null)
			return;
		
		
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_behindParticleSystem,
					m_bgSystemPointer, this.transform, Vector3.zero, m_panel, c_particleDepth);
	}
	
	/// <summary>
	/// Kills whichever of the background and fuse systems is present.
	/// </summary>
	public void StopEffect()
	{
		if(m_bgSystemPointer.m_system != null)
		{
			m_bgSystemPointer.m_system.StopAndKillParticles();
		}
		if(m_fuseSystemPointer.m_system != null)
		{
			m_fuseSystemPointer.m_system.StopAndKillParticles();
		}
	}
	
	/// <summary>
	/// Only sets the flag once; repeated calls do nothing.
	/// </summary>
	public virtual void Initialize()
	{
		if(!m_initialized)
		{
			
			m_initialized = true;
		}
	}
		
	/// <summary>
	/// Stores the state in BridafenState; shred, evolve and back handlers change it before acting.
	/// </summary>
	public void SetFunction(BridafenState.UIHeroState state)
	{
		BridafenState.Singleton.m_currentUIHeroState = state;
	}
	
	/// <summary>
	/// Assigning HeroItem here runs the full refresh. The selected evolve hero is cleared each time
	/// the window opens.
	/// </summary>
	public override void OnOpen()
	{
		m_affinityPopup.gameObject.SetActive(false);
		
		HeroItem = BridafenState.Singleton.m_currentSelectedHero;
		BridafenState.Singleton.m_currentUIHeroState = BridafenState.UIHeroState.Info;
		BridafenState.Singleton.m_selectedEvolveHero = null;
		
		UpdateCubes();
		
		// After an evolution, the background starts opaque and fades to 0 over 3 seconds after a
		// 1-second delay. The tween then calls EvolveBGDone by name, and fuse particles play on
		// the hero display meanwhile.
		if(m_fromEvolve)
		{
			m_fromEvoleBG.alpha = 1;
			m_fromEvoleBG.gameObject.SetActive(true);
			
			TweenAlpha tween = TweenAlpha.Begin(m_fromEvoleBG.gameObject, 3, 0);
			tween.delay = 1;
			tween.eventReceiver = gameObject;
			tween.callWhenFinished = "EvolveBGDone";
			
			ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_fuseParticleSystem,
					m_fuseSystemPointer, m_heroDisplay.transform, Vector3.zero, m_panel, c_particleDepth);
		}
		else
		{	
			m_fromEvoleBG.gameObject.SetActive(false);
			PlayEffect();
		}
		
		// An empty inventory list is reset here because swiping reads heroes from that list.
		CWindow w = CWindowManager.Singleton.GetWindow("InventoryWindow");
		if(w != null)
		{
			InventoryWindow window = (InventoryWindow)w;
			if(window.m_inventoryList.Count <= 0)
			{
				window.Reset();	
			}
		}
		
		
	}
	
	/// <summary>
	/// Called by name from the fade tween, so the method name must match the string "EvolveBGDone".
	/// It starts the background effect only once the fade has finished.
	/// </summary>
	void EvolveBGDone()
	{
		PlayEffect();
		m_fromEvoleBG.gameObject.SetActive(false);
	}
	
	public override void Open()
	{		
		base.Open();
		
		Initialize();
		
		SetFunction(BridafenState.Singleton.m_currentUIHeroState);
		CWindow window = CWindowManager.Singleton.GetWindow("InventoryWindow");
		if(window != null)
		{
			// Brought to front when this window opens.
			CWindowManager.Singleton.BringToFront(window);
		}
		
		// Records each slide panel's resting local position. CharacterSwiped and SlideFinished
		// tween relative to these, so a swipe needs Open to have run first.
		m_origPos = new Vector3[m_slidePanels.Length];
		int i = 0;
		foreach(GameObject ob in m_slidePanels)
		{
			m_origPos[i++] = ob.transform.localPosition;
		}
	}
	
	public override void Close()
	{
		base.Close();
		
		// Clears the display and tooltips; RefreshItem returns early for null.
		HeroItem = null;
		m_fromEvolve = false;
	}
	
	public override void Reset()
	{
		HeroItem = BridafenState.Singleton.m_currentSelectedHero;		
		SetFunction(BridafenState.Singleton.m_currentUIHeroState);
	}
	
	public void ShredClicked()
	{	
		// Checks run in order, and the first one that fails shows an information dialog and
		// returns. First, hero definition 17 is blocked while TutorialStep is below 10 and the
		// quest flag is unset.
		if((BridafenGlobalVariables.s_globalVariables.TutorialStep < 10 &&
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_04_Easy").GetBool())
			&& BridafenState.Singleton.m_currentSelectedHero.m_defID == 17)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.sell.title"), IdolLanguage.Get("dw.sell.msg"), IdolLanguage.Get("dw.uncamp.ok"));
			return;
		}
		
		// Refuses when the player's hero count is at or below the number of unlocked camps.
		if(BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count <= BridafenGameBoard.s_gameBoard.NumUnlockedCamps())
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg1"), IdolLanguage.Get("iw.sell.ok"));
			return;
		}
		
		// The player's chosen hero (toggle on) cannot be shredded.
		if(m_toggle.value)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg5"), IdolLanguage.Get("iw.sell.ok"));
			return;
		}
		
		// Hero definition 9 is blocked while map progress is below 9 or the quest flag is unset.
		if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_mapProgress < 9 || !BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool())
		{
			if (m_item.m_defID == 9)
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg9"), IdolLanguage.Get("iw.sell.ok"));
				return;
			}
		}
			
		int shredValue = m_item.GetShredValue();
		
		// The state is set to Shred before the confirmation; ShredCanceled puts it back to Info.
		SetFunction(BridafenState.UIHeroState.Shred);
	
		string confirmMessage = string.Empty;
		// If the gain would push currency past m_numCurrency, the message shows how much still
		// fits, clamped at 0. For example, currency 950, m_numCurrency 1000 and shred value 120
		// give 50.
		if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + shredValue > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency)
		{
	        int remainder = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
			confirmMessage = string.Format(IdolLanguage.Get("iw.sell.msg7"), Mathf.Max(remainder, 0), shredValue);
		}
		else
		{
			confirmMessage = string.Format(IdolLanguage.Get("iw.sell.msg6"), HeroItem.m_data.m_name, shredValue);
		}

		CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), confirmMessage, IdolLanguage.Get("iw.sell.cancel"), IdolLanguage.Get("iw.sell.sell"), 
										  new OKPressedCallback(ShredCanceled), new OKPressedCallback(ShredConfirmed), false, null);
	}
	
	public void ShredCanceled()
	{
		SetFunction(BridafenState.UIHeroState.Info);
	}
	
	/// <summary>
	/// Shreds BridafenState's selected hero, not m_item, wrapped in a one-item list; the callback
	/// only reacts to failure.
	/// </summary>
	public void ShredConfirmed()
	{	
		List<CHeroItem> items = new List<CHeroItem>();
		items.Add(BridafenState.Singleton.m_currentSelectedHero);
		StartCoroutine(BridafenGameFlow.Singleton.CR_Shred(items, ShredCallback));
	}
	
	void ShredCallback(bool success)
	{
		if(!success)
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.shred.error"), IdolLanguage.Get("iw.shred.msg"), IdolLanguage.Get("iw.sell.ok"));
	}
	
	public void EvolveClicked()
	{
		// Same hero-count check as shredding. Evolution also needs either the unlock flag or the
		// quest flag before the state becomes Evolve and EvolutionResultsWindow opens.
		if (BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count <= BridafenGameBoard.s_gameBoard.NumUnlockedCamps())
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.evolve.title"), IdolLanguage.Get("dw.evolve.msg1"), IdolLanguage.Get("dw.evolve.ok"));
			return;
		}
		
		if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.GetBool() && 
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_10_Easy").GetBool())
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.evolve.title"), IdolLanguage.Get("dw.evolve.msg2"), IdolLanguage.Get("dw.evolve.ok"));
			return;
		}
		
		SetFunction(BridafenState.UIHeroState.Evolve);
		CWindowManager.Singleton.OpenWindow("EvolutionResultsWindow");
	}
	
	public void CampClicked()
	{
		// If the last selected camp is empty and not loading, the hero is placed straight into it.
		// Otherwise the hero is added to the deck that UpdateCamped reads.
		Camp lastSelectedCamp = BridafenState.Singleton.m_lastSelectedCamp;
		if(lastSelectedCamp != null && lastSelectedCamp.Hero == null && !lastSelectedCamp.m_loadingHero)
		{
			lastSelectedCamp.Hero = m_item;
		}
		else
		{
			if(InventoryWindow.s_inventoryWindow.m_teamSelection != null)
				InventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck.AddToDeck(m_item.m_id);
			else
				BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck.AddToDeck(m_item.m_id);
		}
		
		UpdateCamped();		
	}
	
	public void UncampClicked()
	{
		// Uncamping is blocked under the same condition as shredding hero 17, for every hero.
		if((BridafenGlobalVariables.s_globalVariables.TutorialStep < 10 &&
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_04_Easy").GetBool()))
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.uncamp.title"), IdolLanguage.Get("dw.uncamp.msg"), IdolLanguage.Get("dw.uncamp.ok"));
			return;
		}
		
		// A support hero cannot be uncamped, and tutorial 1002 is shown, while both the support
		// tutorial flag and the quest flag are unset.
		if(!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_supportTutorialCompletedFlag.GetBool() && m_item.m_data.m_charType == CHeroData.CHAR_SUPPORT &&
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool())
		{
			TutorialManager.ShowTutorial(1002);
			
			return;
		}
		
		CDeck deck = null;
		if(InventoryWindow.s_inventoryWindow.m_teamSelection != null)
			deck = InventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck;
		else
			deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;
		
		deck.RemoveFromDeck(m_item.m_id);
		UpdateCamped();
	}
	
	FixedPoint CalcDPS(FixedPoint att, FixedPoint speed)
	{
		return att * FixedPoint.Lerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed,
			BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, speed * FixedPoint.FromThousandths(1));
	}
	
	public void FuseClicked()
	{
		// Fusion opens only once TutorialStep reaches 20 or the quest flag is set.
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep < 20 && !BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_07_Easy").GetBool())
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.fuse.title"), IdolLanguage.Get("dw.fuse.msg"), IdolLanguage.Get("dw.fuse.ok"));
			return;
		}
		
		CWindowManager.Singleton.OpenWindow("FusionWindow");
		
	}
	
	public void FuseConfirmed()
	{
	 	int heroesNeeded = 0;
	   	int itemsNeeded = 0;
		int shardsNeeded = 0;
		
		StartCoroutine(BridafenGameFlow.Singleton.CR_Fuse(BridafenState.Singleton.m_currentSelectedHero, 
														heroesNeeded, itemsNeeded, shardsNeeded, FuseCallback));
	}
	
	public void FuseCallback(bool success, CHeroItem item)
	{
	}
	
	public override void Back()
	{
		// Acts only while the home button is enabled and no tutorial window holds control.
		if(m_homeButton.enabled)
		{
			if(TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl())
				BackClicked();
		}
	}
	
	public void BackClicked()
	{	
		// Returns the state to Info before closing so other screens do not see a stale Shred or
		// Evolve state.
		SetFunction(BridafenState.UIHeroState.Info);
		CloseWindow();
	}

	public override void CloseWindow()
	{
		// Stops both particle systems before the base close.
		StopEffect();
		base.CloseWindow();
	}
		
	public void ToggleClicked()
	{
		// Disabled at once so repeated taps cannot start several coroutines; the next refresh
		// re-enables it from the toggle.
		m_toggleButton.isEnabled = false;
		StartCoroutine(BridafenGameFlow.Singleton.CR_SetMyHero(m_item.m_id));
	}
	
	public void OnEffectPress(bool down)
	{
		// Pressing opens the status-effect tooltip window for this hero, and releasing closes it.
		if(down)
		{
			StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip(HeroItem, null, 1);
		}
		else
		{	
			StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
		}
	}
	
	private Vector2 m_faceDir = new Vector2(0,-1);
	/// <summary>
	/// True from the start of a swipe until SlideDone, blocking a second swipe while panels move.
	/// </summary>
	private bool m_swappedChar = false;
	private bool m_allowSwipe = true;
	public void OnPress(bool isDown)
	{
		// Releasing the press resets the drag sum and allows one new swipe.
		if (!isDown) 
        {
			m_totalDrag = 0;
			m_allowSwipe = true;
        }
	}
	
	public void OnDrag(Vector2 delta)
	{
		// Drags accumulate in reference coordinates, and at most one swipe fires per press. For
		// example, drags of 40, 40 and 30 reach 110 and trigger on the third.
		if(m_allowSwipe)
		{
			delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords(delta);
			m_totalDrag += delta.x;
			
			if(Mathf.Abs(m_totalDrag) > c_swipeThreshold && !m_swappedChar)
			{
				m_allowSwipe = false;
				CharacterSwiped();
			}
		}
				
	}

	private int					m_nextIndex;
	private Vector3[]			m_origPos;
	private float				m_dir;
	public void CharacterSwiped()
	{	
		float width = BridafenGlobalVariables.s_globalVariables.m_refWidth;
			
		CWindow w = CWindowManager.Singleton.GetWindow("InventoryWindow");
		if(w != null)
		{
			InventoryWindow window = (InventoryWindow)w;
			
			if(window.m_inventoryList.Count > 0)
			{
				int index = window.m_inventoryList.IndexOf(HeroItem);
				if(index >= 0)
				{
					// A leftward drag moves to the next hero, wrapping to 0, and slides the panels
					// left by the reference width; a rightward drag moves to the previous hero,
					// wrapping to the last. With 5 heroes, a left swipe at index 4 gives 0.
					if(m_totalDrag < 0)
					{
						index++;
						index %= window.m_inventoryList.Count;
						
						width *= -1;
					}
					else
					{
						index--;
						if(index < 0)
							index = window.m_inventoryList.Count - 1;
					}
					
					m_totalDrag = 0;
					
					m_nextIndex = index;
					m_dir = width;
					int i = 0;
					TweenPosition tween = null;
					foreach(GameObject s in m_slidePanels)
					{
						tween = TweenPosition.Begin(s, 0.25f, 
							m_origPos[i] + Vector3.right * (width));
						
						i++;
					}
					
					// Only the last panel's tween reports back, so SlideFinished runs once per
					// swipe.
					tween.eventReceiver = gameObject;
					tween.callWhenFinished = "SlideFinished";
					
					StopEffect();
					
					m_swappedChar = true;
				}
			}
			
		}
	}
		
	/// <summary>
	/// Panels jump to the opposite side (origin minus m_dir) and tween back to their origin, so the
	/// new hero enters from the side opposite to the exit. HeroItem is swapped while the panels are
	/// off screen, and the selection in BridafenState is kept in step.
	/// </summary>
	void SlideFinished()
	{
		Debug.Log("Finished");
		Vector3 v;
		int i = 0;
		TweenPosition tween = null;
		foreach(GameObject s in m_slidePanels)
		{
			s.transform.localPosition = m_origPos[i] + Vector3.left * m_dir;
			tween = TweenPosition.Begin(s, 0.25f, m_origPos[i]);
			
			i++;
		}
		tween.eventReceiver = gameObject;
		tween.callWhenFinished = "SlideDone";
		
		CWindow w = CWindowManager.Singleton.GetWindow("InventoryWindow");
		InventoryWindow window = (InventoryWindow)w;
		
		HeroItem = window.m_inventoryList[m_nextIndex];
		
		BridafenState.Singleton.m_currentSelectedHero = HeroItem;
	}
	
	/// <summary>
	/// Ends the swipe lock and restarts the background effect that CharacterSwiped stopped.
	/// </summary>
	void SlideDone()
	{
		Debug.Log("Done");
		m_swappedChar = false;
		
		PlayEffect();
	}
		
	public void OpenStore()
	{
		// Ignored while a tutorial window holds control. Otherwise the store is told to display
		// items and open at "blue" before it opens.
		if( TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl() )
		    return;
		StoreWindow storewindow = (StoreWindow)(CWindowManager.Singleton.GetWindow("StoreWindow"));
		storewindow.DisplayItems = true;
		storewindow.m_itemToOpenTo = "blue";
		
		CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    public void OpenAffinityPopup()
    {
        // The popup is filled with the hero's affinity before it is activated.
        m_affinityPopup.Open(m_item.m_data.GetAffinity());
        m_affinityPopup.gameObject.SetActive(true);
    }
}
