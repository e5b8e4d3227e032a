/*
 * Lets the player choose how many fusion levels to buy for the selected minion and shows the
 * resulting stats, DPS and currency cost before confirming. Setting MinionItem calls RefreshItem,
 * which reloads base, max and current stats, rebuilds the XP table and resets the projection to
 * the item's own level. AddClicked and SubClicked move m_projectedLevel, recompute projected
 * stats, and refresh the labels and buttons through UpdateStats and UpdateBank. Fuse hands the
 * fusion bar's level to the game-flow coroutine. FuseCallback then starts a tween chain that ends
 * in ValsAlphaFinished, which calls RefreshItem to show the fused item.
 */
using UnityEngine;

public class MinionFusionWindow : CWindow 
{
	private const int				c_particleDepth = 8;
	
	public const int				c_upgradeLevels = 5;

	public UILabel					m_level;
	public UILabel[]				m_currentAttrVal;
	
	public TweenAlpha				m_addedValsAlpha;
	public TweenPosition			m_addedValsTween;
	public TweenPosition			m_addedValBGTween;
	public UILabel[]				m_addedAttrVal;
	
	public FusionBar				m_fusionBar;
	public UILabel					m_costForNext;
	
	public UISprite[]				m_attackSecondary;
	public UISprite[]				m_attackIcons;
	public UISprite[]				m_DPSIcons;
	public GameObject[]				m_dpsGOs;
	
	public UISprite					m_rarityOverlay;
	public UISprite					m_frame;
	public UISprite[]				m_coloredSprites;
	public UILabel					m_coins;
	
	public UIButton					m_confirmButton;
	public UIButton					m_undoButton;
	public UIButton					m_addButton;
	public UIButton					m_subButton;
	public UIButton					m_homeButton;
	
	public UILabel					m_totalCost;
	public UILabel					m_remainingCubeCount;
	
	private bool					m_addedValsVisible = true;
	private float					m_tweenDuration = 0.3f;
	
	/// <summary>
	/// Per-stat arrays indexed 0 = attack, 1 = health, 2 = attack speed, sized to three in Awake.
	/// </summary>
	private Fixed32[]				m_currentValues;
	private Fixed32[]				m_maxValues;
	private Fixed32[]				m_minValues;
	private int[]					m_currentCost; 
	
	private Fixed32[]				m_projectedValues;
	/// <summary>
	/// The full stat gain from base to max; divided by m_intervalCnt it gives m_deltaInterval, the
	/// gain per projected level.
	/// </summary>
	private FixedPoint[]			m_deltas;
	private FixedPoint[]			m_deltaInterval;
	
	Fixed2							m_faceDir = Fixed2.Down;
	
	Vector3							m_addedValsStartPos;
	Vector3							m_addedValsEndPos;
	
	Vector3							m_addedValsOnPos;
	Vector3							m_addedValOffPos;
	
	/// <summary>
	/// Cumulative XP per level 0..c_upgradeLevels from CalcXPRequirements, so a purchase costs the
	/// difference between two entries.
	/// </summary>
	int[]							m_xpRequirements;
	int 							m_projectedLevel;
	
	[HideInInspector]
	public int						m_totalCubes;
	
	[HideInInspector]
	public int						m_remainingCubes;
	
	[HideInInspector]
	public int						m_maxLvlXP;
	
	public CMinionItem MinionItem
	{
		get { return m_item; }
		set 
		{ 
			m_item = value;
			if(m_minionDisplay != null)
			{
				m_minionDisplay.MinionItem = value;
			}
			RefreshItem();
		}
	}
	
	public MinionDisplay m_minionDisplay;
	
	ParticleSystem2DManager.ParticleSystemPointer	m_fuseSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
	
    public override void Awake() 
    {
		// Six entries, one per level 0..c_upgradeLevels inclusive.
		m_xpRequirements = new int[6];
		m_maxValues = new Fixed32[3];
		m_minValues = new Fixed32[3];
		m_deltas = new FixedPoint[3];
		m_currentValues = new Fixed32[3];
		m_projectedValues = new Fixed32[3];
		m_deltaInterval = new FixedPoint[3];
		
		// The hidden position keeps the panel's y but puts x at half the reference width.
		m_addedValsOnPos = m_addedValBGTween.transform.localPosition;
		m_addedValOffPos = m_addedValsOnPos;
		m_addedValOffPos.x = BridafenGlobalVariables.s_globalVariables.m_refWidth*0.5f;
		
		m_addedValsStartPos = m_addedValsTween.transform.localPosition;
		
		m_addedValsEndPos = m_addedValsStartPos;
		
		m_addedValsEndPos.x -= 330.0f;
		
		// Must follow the position setup above, since ResetTweens snaps the tweens to those
		// positions.
		ResetTweens();
		
		base.Awake();
		// RefreshItem does nothing until this flag is set, so an item assigned before Awake is
		// only shown on the next refresh.
		m_awake = true;
		
		if(!m_initialized)
		{
			Initialize();
		}
	}
	
	public override void Start () 
	{
		base.Start();
		
		if(!m_initialized)
		{
			Initialize();
		}
		
		m_started = true;
	}
	
	public virtual void Initialize()
	{
		if(!m_initialized)
		{
			// The bar's count becomes the divisor that splits each stat's full gain into per-level
			// steps.
			m_intervalCnt = m_fusionBar.Count;
			
			m_initialized = true;
		}
	}
	private int m_intervalCnt;
	
	CMinionItem m_item;
	
	private bool m_initialized;
	
	private bool m_started;
	
	private bool m_awake;
	
	/// <summary>
	/// Reloads everything from m_item and discards any projection, so confirm and undo start
	/// disabled. It returns early with no item, which is what Close relies on when it clears
	/// MinionItem.
	/// </summary>
	protected void RefreshItem() 
	{
		if(m_item == null || !m_awake)
		{
			return;
		}

		m_coins.text = string.Format("{0:n0}",BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
		
		m_confirmButton.isEnabled = false;
		m_undoButton.isEnabled = false;
		
		
		for(int i = 0 ; i < m_coloredSprites.Length ; ++i)
		{
			// m_charType is 1-based here, so type 1 reads colour index 0.
			m_coloredSprites[i].color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType-1];
		}
		
		if(m_rarityOverlay != null)
		{
			// Rarities above 2 use an overlay and hide the frame. Rarity 2 gets an overlay plus a
			// tinted frame. Lower rarities get a tinted frame only.
			if(m_item.m_data.m_rarity > 2)
			{
				m_rarityOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
				m_frame.gameObject.SetActive(false);
			}
			else if(m_item.m_data.m_rarity == 2)
			{
				m_rarityOverlay.spriteName = MinionDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
				m_frame.gameObject.SetActive(true);
				m_frame.color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType-1];
			}
			else
			{
				m_rarityOverlay.spriteName = string.Empty;
				m_frame.gameObject.SetActive(true);
				m_frame.color = MinionDisplay.s_minionColors[MinionItem.m_data.m_charType-1];
			}
		}
		
		m_maxValues[0] = m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack;
		
		m_maxValues[1] = m_item.m_data.m_baseHealthDiff + m_item.m_baseHealth;
		
		m_maxValues[2] = m_item.m_data.m_baseAttSpeedDiff + (Fixed32) m_item.m_baseSpeed;
			
		m_minValues[0] = m_item.m_baseAttack;
		
		m_minValues[1] = m_item.m_baseHealth;
		
		m_minValues[2] = (Fixed32) m_item.m_baseSpeed;
		
		m_deltas[0] = m_item.m_data.m_baseAttackDiff;
		
		m_deltas[1] = m_item.m_data.m_baseHealthDiff;
		
		m_deltas[2] = m_item.m_data.m_baseAttSpeedDiff;
		
		m_currentValues[0] = m_item.m_attack;
		
		m_currentValues[1] = m_item.m_health;
		
		m_currentValues[2] = (Fixed32) m_item.m_attSpeed;
		
		// Projection starts at the current stats. Example: a base attack of 10, an attack gain of
		// 5 and a bar count of 5 give a step of 1 per level.
		for(int i = 0 ; i < 3 ; ++i)
		{
			m_projectedValues[i] = m_currentValues[i];
			
			m_deltaInterval[i] = m_deltas[i]/(FixedPoint) m_intervalCnt;
		}
		
		if(m_remainingCubeCount != null)
		{
			m_remainingCubeCount.text = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1.ToString();
		}
		
		m_totalCubes = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1;
		
		// The table is indexed by 1-based rarity and evolution. Its value becomes DIST in
		// CalcXPRequirements, so it must be read before that call.
		m_maxLvlXP = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_rarityEvoXPTable[m_item.m_data.m_rarity-1,m_item.m_data.m_evolution-1];
		
		CalcXPRequirements();
		
		m_fusionBar.Level = m_item.m_level;
		m_projectedLevel = m_item.m_level;
		
		UpdateStats();
		
		// Overwrites the DPS gain label that UpdateStats just wrote.
		m_addedAttrVal[3].text = "0";
		
		// Runs after UpdateStats, so for types other than 4 its hit icons replace any icons
		// UpdateStats set. Add and Sub call UpdateStats without it.
		UpdateIcons();
		
		UpdateBank();
	}
	
	/// <summary>
	/// Writes current, max and gained values for each stat and the DPS row, picks icons by target
	/// type, and enables Add only if the bank covers everything already chosen plus the next level.
	/// </summary>
	private void UpdateStats()
	{
		int currentLevel = m_item.Level;
		// Fuse later reads this value as the level to fuse to.
		m_fusionBar.CurrentLevel = m_projectedLevel;
		
		Fixed32 normalizeVal;
		
		int totalFromLevel = 0;
		int xpNeeded = 0;
		
		for(int i = 0 ; i < 3 ; ++i)
		{
			Fixed32 val = m_projectedValues[i];
			
			Fixed32 currentVal = m_currentValues[i];
			
			m_addedAttrVal[i].text = "+" + (val - currentVal).ToString("0.#");
			
			normalizeVal = (m_currentValues[i] - m_minValues[i])/(Fixed32) m_deltas[i];
			
			Fixed32 max = m_maxValues[i];
			
			// Character type 3 shows only the health row as current/max.
			if(m_item.m_data.m_charType != 3 || i == 1)
			{
				m_currentAttrVal[i].text = currentVal.ToString("0.#") + "/" + max.ToString("0.#");
			}
			else
			{
				m_currentAttrVal[i].text = "-";
			}
		}
		
		if(m_projectedLevel < MinionFusionWindow.c_upgradeLevels)
		{
			// Example: with requirements {0,100,250,450,700,1000} and a projected level of 2, the
			// next level costs 450 - 250 = 200.
			totalFromLevel = m_xpRequirements[m_projectedLevel+1]-m_xpRequirements[m_projectedLevel];
				
			m_costForNext.gameObject.SetActive(true);
		}
		else
		{
			m_costForNext.gameObject.SetActive(false);
		}
		
		if(m_item.m_data.m_charType != 3)
		{
			m_currentAttrVal[3].text = CalcDPS(m_item.m_attack,(Fixed32) m_item.m_attSpeed).ToInt().ToString("0");
			
			m_addedAttrVal[3].text = "+" +  (CalcDPS(m_projectedValues[0],m_projectedValues[2]) - CalcDPS(m_currentValues[0],m_currentValues[2])).ToInt().ToString("0");
		}
		else
		{
			m_currentAttrVal[3].text = "-";
			
			m_addedAttrVal[3].text = "-";
		}
		
		if(m_item.m_data.m_targetType == TargetType.kFriendArea ||
			m_item.m_data.m_targetType == TargetType.kFriends)
		{
			if(m_item.m_data.statusEffect != null)
			{
				foreach(UISprite attack in m_attackSecondary)
				{
					CUtilFunctions.SetSprite(attack, m_item.m_data.statusEffect.UiSecondaryIcon(-1),true);
				}
				
				foreach(UISprite attack in m_attackIcons)
				{
					CUtilFunctions.SetSprite(attack,m_item.m_data.statusEffect.UiIconString(-1),true);
				}
				
				foreach(UISprite dps in m_DPSIcons)
				{
					CUtilFunctions.SetSprite(dps,m_item.m_data.statusEffect.UiIconString(-1)+"_sec",true);
				}
				
				// Stat-altering effects show attack as a percentage. The DPS objects are re-shown
				// only in the non-friend branch below.
				if(m_item.m_data.statusEffect.statusType == StatusType.kStatAltering)
				{
					Fixed32 projectedVal = m_projectedValues[0];
					Fixed32 currentVal = m_currentValues[0];
					
					m_currentAttrVal[0].text = currentVal.ToString("0.#") + "/" + m_maxValues[0].ToString("0.#") + "%";
					m_addedAttrVal[0].text = "+" + (projectedVal - currentVal).ToString("0.#") + "%";
					
					// If this minion has a stat alterring effect, hide the DPS readout since its made up of a stat & time
					for(int i = 0; i < m_dpsGOs.Length; ++i)
					{
						m_dpsGOs[i].SetActive(false);
					}
				}
			}
			else
			{
				foreach(UISprite attack in m_attackSecondary)
				{
					CUtilFunctions.SetSprite(attack, string.Empty,true);
				}
				foreach(UISprite attack in m_attackIcons)
				{
					CUtilFunctions.SetSprite(attack,"icon_help",true);
				}
				foreach(UISprite dps in m_DPSIcons)
				{
					CUtilFunctions.SetSprite(dps,"icon_help_sec",true);
				}
			}
		}
		else
		{
			for(int i = 0; i < m_dpsGOs.Length; ++i)
			{
				m_dpsGOs[i].SetActive(true);
			}
		}
		
		m_costForNext.text = string.Format("{0:n0}",totalFromLevel);
			
		xpNeeded = m_xpRequirements[m_projectedLevel] - m_xpRequirements[m_item.m_level];
		
		// Continuing the example with an item at level 1: xpNeeded = 250 - 100 = 150, so Add needs
		// a bank of at least 150 + 200 = 350.
		if(m_projectedLevel < 5 && HaveEnough(xpNeeded + totalFromLevel))
		{
			m_addButton.isEnabled = true;
		}
		else
		{
			m_addButton.isEnabled = false;
		}
		
		if(m_item.m_level < m_projectedLevel)
		{
			m_subButton.isEnabled = true;
		}
		else
		{
			m_subButton.isEnabled = false;
		}
	}
	
	private void UpdateIcons()
	{
		if(m_item.m_data.m_charType != 4)
		{
			for(int i = 0 ; i < m_attackSecondary.Length ; ++i)
			{
				m_attackSecondary[i].gameObject.SetActive(false);
			}
			
			foreach(UISprite attack in m_attackIcons)
			{
				CUtilFunctions.SetSprite(attack,"icon_hit",true);
			}
			
			foreach(UISprite dps in m_DPSIcons)
			{
				CUtilFunctions.SetSprite(dps,"icon_hit_sec",true);
			}
		}
	}
	
	/// <summary>
	/// Evaluates the configured formula once per level, with DIST as the max-level XP, LVL as
	/// c_upgradeLevels and val as the level index. The results are truncated to int.
	/// </summary>
	private void CalcXPRequirements()
	{
		System.Collections.Generic.Dictionary<string, Fixed32> variables = new System.Collections.Generic.Dictionary<string, Fixed32>();
		
		string selectedFormula = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_fuseInvFormula;
		
		variables.Add("DIST",Fixed32.Zero);
		variables.Add("LVL",Fixed32.Zero);
        variables.Add("val",Fixed32.Zero);
		
		variables["DIST"] = m_maxLvlXP;
		variables["LVL"] = c_upgradeLevels;
		
		for(int i = 0 ; i < c_upgradeLevels+1 ; ++i)
		{
			variables["val"] = i;
			m_xpRequirements[i] = (int) BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(selectedFormula,variables);
		}
	}
	
	private Fixed32 CalcDPS(Fixed32 att, Fixed32 speed)
	{
		// Attack is scaled by a speed factor interpolated between the game's min and max speed.
		// The interpolation factor is speed times FixedPoint.FromThousandths(1).
		return att*Fixed32.Lerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed,BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed,speed*(Fixed32) (FixedPoint.FromThousandths(1)));
	}
	
	public override void OnOpen ()
	{
	    base.OnOpen ();
		
		// The setter triggers RefreshItem. ResetTweens then hides the gain panel whatever state a
		// previous visit left it in.
		MinionItem = BridafenState.Singleton.m_currentSelectedMinion;
		
		ResetTweens();
	}
	
	public override void Reset ()
	{
		MinionItem = BridafenState.Singleton.m_currentSelectedMinion;
	}
	
	public override void Close ()
	{
		base.Close ();
		
		// The setter also passes null to the display. RefreshItem returns at once for a null item.
		MinionItem = null;
	}

	public void AddClicked()
	{
		m_projectedLevel++;
		// The cap here sits above the XP table's range. In practice UpdateStats disables Add once
		// the level reaches 5.
		if(m_projectedLevel > MinionFusionWindow.c_upgradeLevels + 8)
		{
			m_projectedLevel = MinionFusionWindow.c_upgradeLevels + 8;
		}
		
		for(int i = 0 ; i < 3 ; ++i)
		{
			// Projected stats are measured from base, not current. Example: base 10, step 1, level
			// 3 gives 13.
			m_projectedValues[i] = m_minValues[i] + (Fixed32) (m_deltaInterval[i]* m_projectedLevel);
		}
		
		UpdateStats();
		
		UpdateBank();
		
		if(!m_addedValsVisible)
		{
			m_addedValsVisible = true;
			
			TweenPosition.Begin(m_addedValBGTween.gameObject,m_tweenDuration,m_addedValsOnPos);
		}
	}
	
	public void SubClicked()
	{
		m_projectedLevel--;
		
		if(m_projectedLevel < m_item.m_level)
		{
			m_projectedLevel = m_item.m_level;
		}
		
		for(int i = 0 ; i < 3 ; ++i)
		{
			m_projectedValues[i] = m_minValues[i] + (Fixed32) (m_deltaInterval[i]* m_projectedLevel);
		}
		
		UpdateStats();
		
		UpdateBank();
		
		// UpdateStats has just copied m_projectedLevel into CurrentLevel, so this hides the panel
		// once the selection is back to nothing.
		if(m_addedValsVisible && m_fusionBar.CurrentLevel == m_item.m_level)
		{
			m_addedValsVisible = false;
			
			TweenPosition.Begin(m_addedValBGTween.gameObject,m_tweenDuration,m_addedValOffPos);
		}
	}
	
	public void BGTweenFinished()
	{
		if(m_addedValsVisible)
		{	
			TweenAlpha.Begin(m_addedValsAlpha.gameObject,m_tweenDuration,1f);
		}
		else
		{
			// When hidden, the alpha snaps to 0 rather than fading.
			m_addedValsAlpha.cachedRect.alpha = 0;
		}
		
	}
	
	public void ValsPosFinished()
	{
		TweenAlpha.Begin(m_addedValsAlpha.gameObject,m_tweenDuration,0f);
	}
	
	public void ValsAlphaFinished()
	{
		// This acts only after FuseCallback has sent the position tween to m_addedValsEndPos. It
		// then resets the panel and reloads the fused item's stats.
		if(m_addedValsTween.value == m_addedValsEndPos)
		{
			m_addedValsAlpha.cachedRect.alpha = 0;
			
			m_addedValsAlpha.transform.localPosition = m_addedValsStartPos;
			
			m_addedValsVisible = false;
			
			TweenPosition.Begin(m_addedValBGTween.gameObject,m_tweenDuration,m_addedValOffPos);
			
			RefreshItem();
		}
	}
	
	public void ResetTweens()
	{
		// The tween is disabled first so it cannot move the panel away from the position snapped
		// to next.
		m_addedValBGTween.enabled = false;
		
		m_addedValBGTween.transform.localPosition = m_addedValOffPos;
		
		m_addedValsVisible = false;
		
		m_addedValsTween.transform.localPosition = m_addedValsStartPos;
		
		m_addedValsAlpha.cachedRect.alpha = 0;
	}
	
	/// <summary>
	/// The cost is the XP difference from the item's level to the projected one. Example: 1000
	/// coins, level 1 to 3, requirements 100 and 450 leave 650. Confirm and undo are enabled only
	/// when the cost is non-zero.
	/// </summary>
	public void UpdateBank()
	{
		int selectedCost = 0;
		int currentBank = BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
		int previousBank = currentBank;
		
		selectedCost = m_xpRequirements[m_projectedLevel] - m_xpRequirements[m_item.m_level];
		
		currentBank -= selectedCost;
		
		if(m_remainingCubeCount != null)
		{
			m_remainingCubeCount.text = currentBank.ToString();
		}
		
		//enable - disable
		if(previousBank != currentBank)
		{
			m_confirmButton.isEnabled = true;
			m_undoButton.isEnabled = true;
		}
		else
		{
			m_confirmButton.isEnabled = false;
			m_undoButton.isEnabled = false;
		}
		
		m_totalCost.text = string.Format("{0:n0}",selectedCost);
		
		m_coins.text = string.Format("{0:n0}",currentBank);
	}
	
	public bool HaveEnough(int val)
	{
		int bank = BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
		
		// A bank exactly equal to the amount counts as enough.
		if(bank >= val)
		{
			return true;
		}
		
		return false;
	}
	
	public void UndoClicked()
	{   
		// Reloading the item sets the projection back to the current level.
		RefreshItem();
	}
	
	public void Fuse()
	{
		// The fusion targets BridafenState's selected minion rather than m_item. Buttons stay
		// disabled until RefreshItem runs after the callback chain.
		CUIManager.Singleton.EnableWaitingDialog();
		m_confirmButton.isEnabled = false;
		m_addButton.isEnabled = false;
		m_subButton.isEnabled = false;
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_fuseParticleSystem, m_fuseSystemPointer, m_minionDisplay.transform, Vector3.zero, m_panel, c_particleDepth, 0);
		m_minionDisplay.SetStretchToPoint(new Vector2(0, 3.0f), 1.50f);
		int upgradeLevel = m_fusionBar.CurrentLevel;
		{
			StartCoroutine(BridafenGameFlow.Singleton.CR_FuseMinion(BridafenState.Singleton.m_currentSelectedMinion,upgradeLevel,new BridafenGameFlow.EvolveMinionCallback(FuseCallback)));
		}
	}
	
	public void FuseCallback(bool success, CMinionItem item)
	{
		// Starts the exit tween whatever the value of success. ValsAlphaFinished checks for this
		// end position.
		TweenPosition.Begin(m_addedValsTween.gameObject,m_tweenDuration,m_addedValsEndPos);
		
		CUIManager.Singleton.DisableDialog();
	}
	
	public override void CloseWindow ()
	{
		if( m_fuseSystemPointer.m_system != null)
		{
			m_fuseSystemPointer.m_system.StopAndKillParticles();
		}
		// An enabled confirm button means a selection not yet fused, so the player is asked before
		// leaving.
		if(m_confirmButton.isEnabled)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("fw.close.title"),IdolLanguage.Get("fw.close.msg"),
			"No","Yes",null,new OKPressedCallback(CallbackYes),false,null);
		}
		else
		{
			base.CloseWindow ();
		}
	}
	
	public void CloseWindowTutorial()
	{
		// Skips both the particle cleanup and the unconfirmed-selection prompt.
		base.CloseWindow();
	}
	
	private void CallbackYes()
	{
		// Calls the base method directly so the confirm check is not repeated.
		base.CloseWindow ();
	}
	
	public void OpenStore()
	{
		if(TutorialWindow.s_tutorialWindow != null && 
			TutorialWindow.s_tutorialWindow.HasControl())
		{
			return;
		}
		
		StoreWindow storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
		storeWindow.DisplayItems = true;
		storeWindow.m_itemToOpenTo = "blue";
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}
	
	public override void Back()
	{
		// This reads the component's enabled flag, not isEnabled as the other buttons do.
		if(m_homeButton.enabled)
		{
			if(TutorialWindow.s_tutorialWindow == null || 
				!TutorialWindow.s_tutorialWindow.HasControl())
			{
				CloseWindow();
			}
		}
	}
}
