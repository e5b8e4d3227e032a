/*
 * Shows one minion's card as an NGUI window: name, rarity, evolution and upgrade pips, current and
 * maximum stats, status-effect tooltips, and buttons to shred, evolve, fuse, camp or uncamp it.
 * Setting MinionItem passes the item to the minion display, clears the tooltips and calls
 * RefreshItem, which fills every label and then calls UpdateIcons, UpdateCubes and UpdateCamped.
 * OnOpen loads the selected minion from BridafenState, and Open records the slide panels' starting
 * positions. A horizontal drag past the threshold starts CharacterSwiped, which slides the panels
 * out; SlideFinished then swaps in the neighbouring inventory minion and slides them back, and
 * SlideDone allows the next swipe. Shred and fuse act on BridafenState's selected minion, which
 * the swipe keeps equal to the shown item.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MinionDescriptionWindow : CWindow
{
	/// <summary>
	/// Maximum upgrade level: the denominator of the level label, and reaching it disables the
	/// upgrade button.
	/// </summary>
	public const int c_upgradeLevels = 5;
	/// <summary>
	/// Denominator of the evolution label, e.g. evolution 2 reads "2/4".
	/// </summary>
	public const int c_evolutionLevels = 4;
	
	/// <summary>
	/// Values are indexes into m_stats and m_maxStats, so the label arrays must be laid out in this
	/// order.
	/// </summary>
	public enum StatType
	{
		Attack = 0,
		Health,
		Speed,
		WalkSpeed,
		DPS,
		Range,
		Cost,
	}

	public UILabel m_name;
	public UILabel m_attack;
	public UILabel m_hp;
	public UISprite[] m_rarity;
	public UILabel m_shredAmount;
	public UILabel m_level;
	public UISprite[] m_upgradeLevel;
	public UISprite m_affinity;
	public AffinityPopup m_affinityPopup;
	public UIButton m_upgradeButton;

	public UIButton m_homeButton;
	public UIButton m_evolveButton;
	public UISprite[] m_evolution;
	public UILabel m_evolutionLabel;
	
	public TweenPosition m_topLeftTween;
	public TweenPosition m_bottomTween;

	public UIButton m_sellButton;
	
	public UIButton m_campButton;
	public UIButton m_uncampButton;
	public GameObject m_campedObject;

	public UISprite m_attackSecondary;
	public UISprite[] m_attackIcons;
	public UISprite[] m_DPSIcons;

	public UISprite m_rarityOverlay;
	public UISprite m_frame;
	public UILabel m_coins;

	public UISprite m_fromEvoleBG;

	public GameObject[] m_slidePanels;

	/// <summary>
	/// Pixel width above which the name label switches from free resizing to shrinking its content.
	/// </summary>
	public const int c_maxNameWidth = 387;
	
	public StatusEffectTooltip[] m_statTooltips;

	public UILabel m_abilityName;
	
	public UIGrid m_statGrid;

	public GameObject[] m_rangeGOs;
	public GameObject[] m_dpsGOs;

	public MinionDisplay m_minionDisplay;

	private bool m_requestedLoad = false;

	public UISprite[] m_coloredSprites;

	/// <summary>
	/// Horizontal drag since the press, in reference coordinates; reset on release and when a swipe
	/// is taken.
	/// </summary>
	private float m_totalDrag = 0f;
	
	/// <summary>
	/// Drag total needed to swipe, e.g. drags summing to -120 pass it and move to the next minion.
	/// </summary>
	public const float c_swipeThreshold = 100f;
	/// <summary>
	/// True from the start of a swipe until SlideDone, so no second swipe starts during the slide
	/// animation.
	/// </summary>
	private bool m_swappedChar = false;

	/// <summary>
	/// Depth given to both particle systems when they are created.
	/// </summary>
	private const int c_particleDepth = 16;
	/// <summary>
	/// CreateSystem fills these pointers; a non-null m_system means a system exists, which
	/// PlayEffect and StopEffect check.
	/// </summary>
	private ParticleSystem2DManager.ParticleSystemPointer m_bgSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
	private ParticleSystem2DManager.ParticleSystemPointer m_fuseSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();

	private CMinionItem m_item = null;
	/// <summary>
	/// The setter updates the display first, then the field, clears tooltips and refreshes;
	/// assigning null (as Close does) clears tooltips while RefreshItem returns early.
	/// </summary>
	public CMinionItem MinionItem
	{
		get
		{
			return m_item;
		}
		set
		{
			if( m_minionDisplay != null )
			{
				m_minionDisplay.MinionItem = value;
			}
			m_item = value;
			
			foreach( StatusEffectTooltip statTooltip in m_statTooltips )
			{
				statTooltip.ClearTooltip();
			}
			RefreshItem();
		}
	}
	
	public UILabel m_description;
	
	public UILabel[] m_stats;
	public UILabel[] m_maxStats;

	/// <summary>
	/// When set before opening, OnOpen plays the evolve fade and fuse particles instead of the
	/// plain background effect; Close resets it.
	/// </summary>
	public bool m_fromEvolve = false;
	
	/// <summary>
	/// Lets Initialize run its body once, since Start and Open both call it.
	/// </summary>
	protected bool m_initialized = false;
	
	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		
		Initialize();
		
		m_affinityPopup.gameObject.SetActive( false );
		
		// An item assigned before Start is refreshed again once initialization is done.
		if( m_item != null )
		{
			RefreshItem();
		}
	}
	
	protected void RefreshItem()
	{
		if(m_item == null)
		{
			return;
		}
		
		int charType = m_item.m_data.m_charType;

		// Reset to free resizing on every refresh so a shrink from a longer earlier name does not
		// stay; UpdateNGUIText prepares NGUIText with this label's settings before measuring at
		// pixel size 1.
		m_name.overflowMethod = UILabel.Overflow.ResizeFreely;
		m_name.text = m_item.m_data.m_displayName;
		m_name.UpdateNGUIText();
		NGUIText.pixelSize = 1.0f;
		Vector2 size = NGUIText.CalculatePrintedSize(m_item.m_data.m_displayName);
		if(size.x > c_maxNameWidth)
		{
			m_name.overflowMethod = UILabel.Overflow.ShrinkContent;
			m_name.width = c_maxNameWidth;
		}
		
		// Shows the first rarity pips and hides the rest; m_item.m_data.m_rarity must not exceed
		// m_rarity.Length.
		int i;
		for( i = 0; i < m_item.m_data.m_rarity; i++ )
		{
			m_rarity[i].gameObject.SetActive( true );
		}
		for( ; i < m_rarity.Length; i++ )
		{
			m_rarity[i].gameObject.SetActive( false );
		}
		
		// E.g. evolution 2 with four sprites shows the first two.
		for( i = 0; i < m_evolution.Length; i++ )
		{
			m_evolution[i].gameObject.SetActive( i < m_item.m_data.m_evolution );
		}
		m_evolutionLabel.text = m_item.m_data.m_evolution + "/" + c_evolutionLevels;
		
		CUtilFunctions.SetSprite( m_affinity, m_item.m_data.GetAffinitySpriteName(), true );
		
		int upgradeLevel = m_item.Level;
		m_level.text =  upgradeLevel + "/" + c_upgradeLevels;
		// One pip per level; at level 5 the upgrade button is disabled.
		for( i = 0; i < m_upgradeLevel.Length; i++ )
		{
			m_upgradeLevel[i].gameObject.SetActive( i < upgradeLevel );
		}
		m_upgradeButton.isEnabled = upgradeLevel < c_upgradeLevels;

		for (int j = 0; j < m_coloredSprites.Length; j++)
		{
			// The colour table is indexed by charType minus one, so charType is taken as starting
			// at 1.
			m_coloredSprites[j].color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType - 1];
		}
		
		m_evolveButton.isEnabled = m_item.m_evolvable;

		// Maximums are the item's base value plus the data's difference, converted from fixed
		// point; they fill the right side of "current/max".
		float maxAttack = (m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack).ToFloat();
		float minAtkSpd = (m_item.m_data.m_baseAttSpeedDiff + m_item.m_baseSpeed).ToFloat();
		float maxHp = (m_item.m_data.m_baseHealthDiff + m_item.m_baseHealth).ToFloat();
		// Character type 3 shows dashes for attack, speed and range instead of numbers.
		if( m_item.m_data.m_charType != 3 )
		{
			m_stats[(int)StatType.Attack].text = m_item.m_attack.ToFloat().ToString("0.#") + "/";
			m_maxStats[(int)StatType.Attack].text = maxAttack.ToString( "0.#" );
			// The max speed is cast to int, which truncates, e.g. 12.8 shows as 12.
			m_stats[(int)StatType.Speed].text = m_item.m_attSpeed.ToInt().ToString() + "/";
			m_maxStats[(int)StatType.Speed].text = ((int)minAtkSpd).ToString();
			m_stats[(int)StatType.Range].text = m_item.m_data.m_maxRange.ToInt().ToString();
			m_stats[(int)StatType.DPS].text = m_item.dps.ToInt().ToString( "0" ) + "/";
		}
		else
		{
			m_stats[(int)StatType.Attack].text = "- ";
			m_maxStats[(int)StatType.Attack].text = string.Empty;
			m_stats[(int)StatType.Speed].text = "- ";
			m_maxStats[(int)StatType.Speed].text = string.Empty;
			m_stats[(int)StatType.Range].text = "- ";
		}
		m_stats[(int)StatType.Health].text = m_item.m_health.ToInt().ToString() + "/";
		m_maxStats[(int)StatType.Health].text = ((int)maxHp).ToString();
		m_stats[(int)StatType.WalkSpeed].text = m_item.m_data.m_walkSpeed.ToInt().ToString();
		m_stats[(int)StatType.Cost].text = m_item.m_waveCost.ToString();
		
		m_abilityName.text = m_item.m_data.GetPowerName();
		
		// The callback is assigned rather than added, so repeated refreshes do not stack handlers.
		foreach( StatusEffectTooltip statTooltip in m_statTooltips )
		{
			statTooltip.ClearTooltip();
			statTooltip.m_pressCallback = OnEffectPress;
		}
		
		int tooltipIndex = 0;
		bool isHealer = false;
		// Walks the linked list of status effects; each effect that is not kNone fills the next
		// tooltip slot, and effects past the last slot get none.
		for( StatusEffectData status = m_item.m_data.statusEffect; status != null; status = status.m_nextStatusEffect  )
		{
			if( status.statusType != StatusType.kNone && m_statTooltips != null && tooltipIndex < m_statTooltips.Length && m_statTooltips[tooltipIndex] != null )
			{
				Fixed32 value = m_item.m_attack;
				// For friendly targeting the first effect sets the attack and DPS icons and every
				// tooltip value is negated, e.g. attack 5 is passed as -5; isHealer turns true if
				// any effect is damage over time or bonus damage.
				if( m_item.m_data.m_targetType == TargetType.kFriendArea || m_item.m_data.m_targetType == TargetType.kFriends )
				{
					isHealer = isHealer || status.statusType == StatusType.kDamageOverTime || status.statusType == StatusType.kBonusDamage;
					if( tooltipIndex == 0 )
					{
						CUtilFunctions.SetSprite(m_attackSecondary, status.UiSecondaryIcon(FixedPoint.NegativeOne), true);
						foreach (var spr in m_attackIcons)
						{
							CUtilFunctions.SetSprite(spr, status.UiIconString(FixedPoint.NegativeOne), true);
						}
						foreach (var spr in m_DPSIcons)
						{
							CUtilFunctions.SetSprite(spr, status.UiIconString(FixedPoint.NegativeOne) + "_sec", true);
						}

						// A stat-altering first effect shows its maximum with a percent sign.
						if (status.statusType == StatusType.kStatAltering)
						{
							m_stats[(int)StatType.Attack].text = m_item.m_attack.ToFloat().ToString("0.#") + "/";
							m_maxStats[(int)StatType.Attack].text = ((m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack).ToFloat()).ToString("0.#") + "%";
						}
					}
					value = -value;
				}
				m_statTooltips[tooltipIndex].value = value;
				m_statTooltips[tooltipIndex].status = status;
				tooltipIndex++;
			}
			
		}

		// Friendly targeting with no status effect at all falls back to help icons.
		if( m_item.m_data.m_targetType == TargetType.kFriendArea || m_item.m_data.m_targetType == TargetType.kFriends )
		{
			if (m_item.m_data.statusEffect == null)
			{
				CUtilFunctions.SetSprite(m_attackSecondary, string.Empty, true);
				foreach (var spr in m_attackIcons)
				{
					CUtilFunctions.SetSprite(spr, "icon_help", true);
				}
				foreach (var spr in m_DPSIcons)
				{
					CUtilFunctions.SetSprite(spr, "icon_help_sec", true);
				}
			}
		}
		
		m_shredAmount.text = m_item.GetShredValue().ToString();
		
		UpdateCubes();

		UpdateIcons(isHealer);

		UpdateCamped();
	}

	/// <summary>
	/// Types other than 4 hide the secondary icon and replace the icons RefreshItem chose with hit
	/// icons, so only type 4 keeps status-based icons.
	/// </summary>
	private void UpdateIcons(bool isHealer)
	{
		if (m_item.m_data.m_charType != 4)
		{
			m_attackSecondary.gameObject.SetActive(false);
			foreach (var spr in m_attackIcons)
			{
				CUtilFunctions.SetSprite(spr, "icon_hit", true);
			}
			foreach (var spr in m_DPSIcons)
			{
				CUtilFunctions.SetSprite(spr, "icon_hit_sec", true);
			}
		}
		// Range rows show only for type 2; DPS rows show for ranged, healer or Tank minions.
		var isRanged = m_item.m_data.m_charType == 2;
		if(m_rangeGOs.Length > 0)
			m_rangeGOs[0].SetActive(isRanged);
		if (m_rangeGOs.Length > 1)
			m_rangeGOs[1].SetActive(isRanged);

		if (m_dpsGOs.Length > 0)
			m_dpsGOs[0].SetActive(isRanged || isHealer || m_item.m_data.m_charType == (int)CDefinitions.CharacterTypes.Tank);
		if (m_dpsGOs.Length > 1)
			m_dpsGOs[1].SetActive(isRanged || isHealer || m_item.m_data.m_charType == (int)CDefinitions.CharacterTypes.Tank);

		// Row height depends on how many rows are visible: 32 with range and DPS rows, 39 with DPS
		// only, 49 otherwise; Reposition applies it.
		if (isRanged)
		{
			m_statGrid.cellHeight = 32;
		}
		else
		{
			if (isHealer || m_item.m_data.m_charType == (int)CDefinitions.CharacterTypes.Tank)
			{
				m_statGrid.cellHeight = 39;
			}
			else
			{
				m_statGrid.cellHeight = 49;
			}
		}



		m_statGrid.Reposition();

		// Rarity above 2 uses an overlay and hides the frame, rarity 2 uses an overlay plus a
		// tinted frame, lower rarity has no overlay; e.g. rarity 3 reads overlay index 2.
		if (m_rarityOverlay != null)
		{
			if (m_item.m_data.m_rarity > 2)
			{
				m_rarityOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
				m_frame.gameObject.SetActive(false);
			}
			else if (m_item.m_data.m_rarity == 2)
			{
				m_rarityOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
				m_frame.gameObject.SetActive(true);
				m_frame.color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType - 1];
			}
			else
			{
				m_rarityOverlay.spriteName = string.Empty;
				m_frame.gameObject.SetActive(true);
				m_frame.color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType - 1];
			}
		}
	}
	
	/// <summary>
	/// Uses the team selection's deck when one exists, else the player's current deck; the camp
	/// button shows only when the minion is out of the deck and is enabled only if that deck has an
	/// empty camp.
	/// </summary>
	public void UpdateCamped()
	{
		if( m_item == null )
		{
			return;
		}
		
		CDeck deck = null;
		if (MinionInventoryWindow.s_inventoryWindow.m_teamSelection != null)
		{
			deck = MinionInventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck;
		}
		else
		{
			deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck;
		}
		bool inDeck = deck.InDeck( m_item.m_id );
		

		m_campButton.gameObject.SetActive( !inDeck );
		m_campButton.isEnabled = BridafenGameBoard.s_gameBoard.DeckHasEmptyCamp(deck);

		m_uncampButton.gameObject.SetActive( inDeck );
		m_campedObject.SetActive( inDeck );
	}
	
	public void UpdateCubes()
	{
		// Currency 0 formatted with group separators, e.g. 12345 becomes "12,345" in an English
		// culture.
		m_coins.text = string.Format( "{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency( 0 ) );
	}

	/// <summary>
	/// Creates the background particle system only when none exists, so repeated calls do not stack
	/// systems.
	/// </summary>
	public void PlayEffect()
	{
		if ( m_bgSystemPointer.m_system != null )
			return;
			
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
			BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_behindParticleSystem,
			m_bgSystemPointer,
			transform,
			Vector3.zero,
			m_panel,
			c_particleDepth,
			0);
	}
	
	/// <summary>
	/// Called on close and at the start of a swipe.
	/// </summary>
	public void StopEffect()
	{
		if( m_bgSystemPointer.m_system != null )
		{
			m_bgSystemPointer.m_system.StopAndKillParticles();
		}
		if( m_fuseSystemPointer.m_system != null )
		{
			m_fuseSystemPointer.m_system.StopAndKillParticles();
		}
	}
	
	
	
	/// <summary>
	/// Virtual hook; the base only records that initialization ran.
	/// </summary>
	public virtual void Initialize()
	{
		if( m_initialized == true )
		{
			return;
		}
		
		m_initialized = true;
	}
	
	/// <summary>
	/// Only writes the global UI state; nothing in this window reacts to it directly.
	/// </summary>
	public void SetFunction( BridafenState.UIMinionState state )
	{
		BridafenState.Singleton.m_currentUIMinionState = state;
		
		
	}

	/// <summary>
	/// Cleared when a swipe fires and set again on release, so one drag triggers at most one swipe.
	/// </summary>
	private bool m_allowSwipe = true;

	public override void OnOpen()
	{
		m_affinityPopup.gameObject.SetActive( false );
		// Assigning through the property refreshes all labels.
		MinionItem = BridafenState.Singleton.m_currentSelectedMinion;
		BridafenState.Singleton.m_currentUIMinionState = BridafenState.UIMinionState.Info;
		BridafenState.Singleton.m_selectedEvolveMinion = null;
		
		UpdateCubes();
		
		// The evolve background starts opaque, waits 1 second, fades to 0 over 3 seconds, then
		// EvolveBGDone starts the normal effect while fuse particles play on the minion display.
		if( m_fromEvolve )
		{
			m_fromEvoleBG.alpha = 1;
			m_fromEvoleBG.gameObject.SetActive( true );
			
			TweenAlpha alpha = TweenAlpha.Begin( m_fromEvoleBG.gameObject, 3, 0 );
			alpha.delay = 1;
			alpha.eventReceiver = gameObject;
			alpha.callWhenFinished = "EvolveBGDone";
			
			ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
				BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_fuseParticleSystem,
				m_fuseSystemPointer,
				m_minionDisplay.transform,
				Vector3.zero,
				m_panel,
				c_particleDepth,
				0);
				
			
		}
		else
		{
			m_fromEvoleBG.gameObject.SetActive( false );
			PlayEffect();
		}

		// An empty inventory list is rebuilt so swiping has minions to move through.
		var window = CWindowManager.Singleton.GetWindow("MinionInventoryWindow");
		if (window != null)
		{
			var miw = (MinionInventoryWindow)window;
			if (miw.m_inventoryList.Count <= 0)
			{
				miw.Reset();
			}
		}
	}
	
	/// <summary>
	/// Called by the tween through its name string, so the method name must match.
	/// </summary>
	private void EvolveBGDone()
	{
		PlayEffect();
		m_fromEvoleBG.gameObject.SetActive( false );
	}
	
	public override void Open()
	{
		base.Open();

		Initialize();
		SetFunction( BridafenState.Singleton.m_currentUIMinionState );

		
		CWindow openWindow = CWindowManager.Singleton.GetWindow("MinionInventoryWindow");
		if( openWindow != null )
		{
			CWindowManager.Singleton.BringToFront( openWindow );
		}

		// Captured on every Open; swipe tweens move the panels relative to these positions, so a
		// swipe needs Open to have run.
		m_origPos = new Vector3[m_slidePanels.Length];
		int idx = 0;
		foreach (var panel in m_slidePanels)
		{
			m_origPos[idx++] = panel.transform.localPosition;
		}
	}
	
	public override void Close()
	{
		base.Close();
		MinionItem = null;
		m_fromEvolve = false;
	}
	
	public override void Reset()
	{
		MinionItem = BridafenState.Singleton.m_currentSelectedMinion;
		SetFunction( BridafenState.Singleton.m_currentUIMinionState );
	}
	
	/// <summary>
	/// Refuses when the player has no more minions than unlocked camps, and protects minion
	/// definition 9 until map progress 9 and the quest flag are reached.
	/// </summary>
	public void ShredClicked()
	{
		if (BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count <= BridafenGameBoard.s_gameBoard.NumUnlockedCamps())
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get( "iw.sell.title" ), 
				IdolLanguage.Get( "miw.sell.msg1" ), 
				IdolLanguage.Get( "iw.sell.ok" ));
			return;
		}

		if(BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_mapProgress < 9 ||
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_08_Easy").GetBool())
		{
			if(m_item.m_defID == 9)
			{
				CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get("iw.sell.title"),
				IdolLanguage.Get("miw.sell.msg9"),
				IdolLanguage.Get("iw.sell.ok"));
				return;
			}
		}

		int shredValue = m_item.GetShredValue();
		SetFunction( BridafenState.UIMinionState.Shred );

		string message = string.Empty;

		// When shredding would pass the currency cap, the message shows the amount still allowed,
		// clamped at 0; e.g. currency 950, cap 1000, shred 80 shows 50 and 80.
		if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + shredValue > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency)
		{
			int allowedShred = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
			message = string.Format(IdolLanguage.Get("miw.sell.msg7"), Mathf.Max(allowedShred, 0), shredValue);
		}
		else
		{
			message = string.Format(IdolLanguage.Get("miw.sell.msg6"), MinionItem.m_data.m_displayName, shredValue);
		}
		
		CUIManager.Singleton.EnableDialog(
			IdolLanguage.Get( "iw.sell.title" ), 
			message,
			IdolLanguage.Get( "iw.sell.cancel" ),  
			IdolLanguage.Get( "iw.sell.sell" ), 
			ShredCanceled,
			ShredConfirmed );
	}
	
	public void ShredCanceled()
	{
		SetFunction( BridafenState.UIMinionState.Info );
	}
	
	/// <summary>
	/// Shreds the globally selected minion, which OnOpen and SlideFinished keep equal to the shown
	/// item.
	/// </summary>
	public void ShredConfirmed()
	{
		List<CMinionItem> items = new List<CMinionItem>();
		items.Add( BridafenState.Singleton.m_currentSelectedMinion );
		
		StartCoroutine( BridafenGameFlow.Singleton.CR_ShredMinion( items, ShredCallback ) );
	}
	
	/// <summary>
	/// Only failure is handled here, with an error dialog.
	/// </summary>
	private void ShredCallback( bool success )
	{
		if( !success )
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get( "iw.shred.error" ), 
				IdolLanguage.Get( "iw.shred.msg" ),
				IdolLanguage.Get( "iw.sell.ok" ) );
		}
	}
	
	/// <summary>
	/// Refuses when minions do not exceed unlocked camps, or while evolution is neither unlocked
	/// nor its quest won.
	/// </summary>
	public void EvolveClicked()
	{
		if (BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count <= BridafenGameBoard.s_gameBoard.NumUnlockedCamps())
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get( "dw.evolve.title" ),
				IdolLanguage.Get( "dw.evolve.msg1" ),
				IdolLanguage.Get( "dw.evolve.ok" ) );
			return;
		}
		if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.GetBool() &&
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_10_Easy").GetBool())
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get( "dw.evolve.title" ),
				IdolLanguage.Get( "dw.evolve.msg2" ),
				IdolLanguage.Get( "dw.evolve.ok" ) );
			return;
		}


		SetFunction( BridafenState.UIMinionState.Evolve );
		CWindowManager.Singleton.OpenWindow( "MinionEvolutionWindow" );
	}
	
	public void CampClicked()
	{
		CDeck deck = null;
		if (MinionInventoryWindow.s_inventoryWindow.m_teamSelection != null)
		{
			deck = MinionInventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck;
		}
		else
		{
			deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck;
		}
		deck.AddToDeck(m_item.m_id);
		UpdateCamped();
	}
	
	/// <summary>
	/// Early in the tutorial the uncamp is refused with a dialog; a Support minion before the
	/// support tutorial opens that tutorial instead of uncamping.
	/// </summary>
	public void UncampClicked()
	{
		if(BridafenGlobalVariables.s_globalVariables.TutorialStep < 10 && 
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_04_Easy").GetBool())
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get("dw.uncamp.title"),
				IdolLanguage.Get("dw.uncamp.msg"),
				IdolLanguage.Get("dw.uncamp.ok"));
			return;
		}
		if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_supportTutorialCompletedFlag.GetBool() && 
			m_item.m_data.m_charType == (int)CDefinitions.CharacterTypes.Support)
		{
			TutorialManager.ShowTutorial((int)eTutorial.Support_01);
			return;
		}

		CDeck deck = null;
		if (MinionInventoryWindow.s_inventoryWindow.m_teamSelection != null)
		{
			deck = MinionInventoryWindow.s_inventoryWindow.m_teamSelection.CurrentDeck;
		}
		else
		{
			deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck;
		}
		deck.RemoveFromDeck(m_item.m_id);
		UpdateCamped();
	}
	
	/// <summary>
	/// Interpolates between the game's min and max speed by speed times one thousandth, then scales
	/// by attack; e.g. speed 500 gives the midpoint.
	/// </summary>
	private FixedPoint CalcDPS( FixedPoint att, FixedPoint speed )
	{
		return att * FixedPoint.Lerp( BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, speed * FixedPoint.FromThousandths( 1 ) );
	}
	
	public void FuseClicked()
	{		
		// Fusing is refused before tutorial step 20 unless the quest flag is set.
		if ( BridafenGlobalVariables.s_globalVariables.TutorialStep < 20 && 
			!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_07_Easy").GetBool())
		{
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get( "dw.fuse.title" ),
				IdolLanguage.Get( "dw.fuse.msg" ),
				IdolLanguage.Get( "dw.fuse.ok" ) );
			return;
		}
		
		CWindowManager.Singleton.OpenWindow( "MinionFusionWindow" );
	}
	
	public void FuseConfirmed()
	{	
		int evo = 0;					
		StartCoroutine( BridafenGameFlow.Singleton.CR_FuseMinion( BridafenState.Singleton.m_currentSelectedMinion, evo, FuseCallback ) );
	}
	
	public void FuseCallback(bool success, CMinionItem item )
	{
		
	}
	
	/// <summary>
	/// Ignored while the home button is disabled or a tutorial has control.
	/// </summary>
	public override void Back()
	{
		if( m_homeButton.enabled )
		{
			if( TutorialWindow.s_tutorialWindow == null || TutorialWindow.s_tutorialWindow.HasControl() == false )
			{
				BackClicked();
			}
		}
	}
	
	public void BackClicked()
	{
		SetFunction( BridafenState.UIMinionState.Info );
		CloseWindow();
	}
	
	/// <summary>
	/// Particles are stopped before the base class closes the window.
	/// </summary>
	public override void CloseWindow()
	{
		StopEffect();   
		base.CloseWindow();
	}
	
	/// <summary>
	/// Pressing a status icon opens the tooltip window for this minion; releasing closes it.
	/// </summary>
	public void OnEffectPress( bool down )
	{
		if( down )
		{
			StatusEffectTooltipWindow.s_statusEffectTooltipWindow.OpenStatusEffectTooltip( MinionItem, null, 1 );
		}
		else
		{
			StatusEffectTooltipWindow.s_statusEffectTooltipWindow.CloseWindow();
		}
	}

	public void OnPress( bool isDown )
	{
		if( !isDown )
		{
			m_totalDrag = 0;
			m_allowSwipe = true;
		}
	}
	
	/// <summary>
	/// Only the x part of the converted delta adds to the total; the swap flag stops a new swipe
	/// while one is sliding.
	/// </summary>
	public void OnDrag( Vector2 delta )
	{
		if( m_allowSwipe == true )
		{
			delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords( delta );
			m_totalDrag += delta.x;
			if( Mathf.Abs( m_totalDrag ) > c_swipeThreshold && m_swappedChar == false )
			{
				m_allowSwipe = false;
				CharacterSwiped();
			}
		}
	}

	/// <summary>
	/// Set by CharacterSwiped and read by SlideFinished: the target inventory index and the signed
	/// slide distance.
	/// </summary>
	private int m_nextIndex = 0;
	private float m_dir = 0;

	private Vector3[] m_origPos;
	private Vector2 m_faceDir = new Vector2(0, -1);

	/// <summary>
	/// A left drag moves to the next minion and slides panels left, a right drag to the previous
	/// one; both wrap, e.g. with 5 minions index 4 goes to 0 and index 0 goes to 4. Only the last
	/// panel's tween gets the finish callback, as all share the same 0.25 second duration.
	/// </summary>
	public void CharacterSwiped()
	{
		float width = BridafenGlobalVariables.s_globalVariables.m_refWidth;

		var window = CWindowManager.Singleton.GetWindow("MinionInventoryWindow");
		if (window != null)
		{
			var miw = (MinionInventoryWindow)window;

			if (miw.m_inventoryList.Count > 0)
			{
				var idx = miw.m_inventoryList.IndexOf(MinionItem);
				if (idx >= 0)
				{
					if (m_totalDrag < 0)
					{
						idx++;
						idx %= miw.m_inventoryList.Count;
						width *= -1;
					}
					else
					{
						idx--;
						if (idx < 0)
						{
							idx = miw.m_inventoryList.Count - 1;
						}
					}
					m_totalDrag = 0;

					m_nextIndex = idx;
					m_dir = width;

					var i = 0;
					TweenPosition tween = null;
					foreach (var panel in m_slidePanels)
					{
						tween = TweenPosition.Begin(panel, 0.25f, m_origPos[i] + Vector3.right * width);
						++i;
					}
					tween.eventReceiver = gameObject;
					tween.callWhenFinished = "SlideFinished";

					StopEffect();

					m_swappedChar = true;
				}
			}
		}
		
		
	}

	/// <summary>
	/// Panels jump to the opposite side and slide back in, and the item is swapped while they are
	/// off screen; the global selection is updated so shred and fuse act on the new minion.
	/// </summary>
	private void SlideFinished()
	{
		Debug.Log("Finished");
		
		var idx = 0;
		TweenPosition tween = null;
		foreach (var panel in m_slidePanels)
		{
			panel.transform.localPosition = m_origPos[idx] + Vector3.left * m_dir;
			tween = TweenPosition.Begin(panel, 0.25f, m_origPos[idx]);
			
			++idx;
		}
		tween.eventReceiver = gameObject;
		tween.callWhenFinished = "SlideDone";

		var miw = (MinionInventoryWindow)CWindowManager.Singleton.GetWindow("MinionInventoryWindow");
		MinionItem = miw.m_inventoryList[m_nextIndex];
		BridafenState.Singleton.m_currentSelectedMinion = MinionItem;
	}

	/// <summary>
	/// Allows swiping again and restarts the background effect stopped when the swipe began.
	/// </summary>
	private void SlideDone()
	{
		Debug.Log("Done");
		m_swappedChar = false;
		PlayEffect();
	}

	/// <summary>
	/// Ignored while a tutorial has control; the store is configured before it is opened.
	/// </summary>
	public void OpenStore()
	{
		if (TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl())
		{
			return;
		}

		StoreWindow store = (StoreWindow)CWindowManager.Singleton.GetWindow( "StoreWindow" );
		store.DisplayItems = true;
		store.m_itemToOpenTo = "blue";
    	CWindowManager.Singleton.OpenWindow( "StoreWindow" );
	}
	
	/// <summary>
	/// The popup is filled with this minion's affinity, then shown.
	/// </summary>
	public void OpenAffinityPopup()
	{
		m_affinityPopup.Open( m_item.m_data.GetAffinity() );
		m_affinityPopup.gameObject.SetActive( true );
	}
}
