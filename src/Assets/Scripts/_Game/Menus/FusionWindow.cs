/*
 * Drives a hero fusion screen where the player previews raising a hero's level with blue cubes
 * before committing it. Setting HeroItem, as OnOpen and Reset do, runs RefreshItem, which reads
 * the hero's base, maximum and current stats, builds the cube cost table from a configured formula
 * and resets the projected level to the hero's level. AddClicked and SubClicked move that
 * projected level, recompute the projected stats, and call UpdateStats and UpdateBank to refresh
 * labels, costs and button states. Fuse hands the projected level to a game-flow coroutine, and
 * its callback and a chain of tween handlers slide the gained values away and reload the hero.
 */
using System.Collections.Generic;
using UnityEngine;

public class FusionWindow : CWindow
{
    public IMAnimatedSprite m_animatedSprite;
    public UILabel m_level;
    public UILabel m_name;
    public UILabel[] m_currentAttrVal;
    public HealthBar[] m_currentHB;
    public TweenAlpha m_addedValsAlpha;
    public TweenPosition m_addedValsTween;
    public TweenPosition m_addedValBGTween;
    public UILabel[] m_addedAttrVal;
    public FusionBar m_fusionBar;
    public UILabel m_costForNext;
    public UISprite[] m_attackSecondary;
    public UISprite[] m_attackIcons;
    public UISprite[] m_DPSIcons;
    public GameObject[] m_dpsGOs;
    public UISprite m_heroTypeIcon;
    public UISprite m_heroTypeBG;
    public UISprite m_rarityOverlay;
    public UISprite m_frame;
    public UISprite[] m_coloredSprites;
    public UILabel m_coins;
    public UIButton m_confirmButton;
    public UIButton m_undoButton;
    public UIButton m_addButton;
    public UIButton m_subButton;
    public UIButton m_homeButton;
    private const int c_particleDepth = 8;
    public UILabel m_totalCost;
    public UILabel m_remainingCubeCount;
    /// <summary>
    /// Parallel arrays indexed 0 attack, 1 health, 2 attack speed, sized in Awake: each stat's
    /// minimum (base), maximum (base plus full gain), current and projected values.
    /// </summary>
    Fixed32[] m_currentValues;
    Fixed32[] m_maxValues;
    Fixed32[] m_minValues;
    Fixed32[] m_projectedValues;
    /// <summary>
    /// Full gain per stat, and that gain split over the fusion bar's segment count.
    /// </summary>
    FixedPoint[] m_deltas;
    FixedPoint[] m_deltaInterval;
    [HideInInspector]
    public int m_totalCubes;
    [HideInInspector]
    public int m_remainingCubes;
    [HideInInspector]
    public int m_maxLvlXP;
    public const int c_upgradeLevels = 5;
    /// <summary>
    /// Number of fusion bar segments, read once in Initialize; each projected level adds one
    /// segment's share of a stat's gain.
    /// </summary>
    int m_intervalCnt;

    public HeroDisplay m_heroDisplay;

    CHeroItem m_item;
    /// <summary>
    /// Setting the hero also passes it to the optional hero display and reruns RefreshItem; null
    /// clears it, and RefreshItem then does nothing.
    /// </summary>
    public CHeroItem HeroItem {
        get {
            return m_item;
        }
        set {
            m_item = value;
            if (m_heroDisplay != null) {
                m_heroDisplay.HeroItem = value;
            }
            RefreshItem();
        }
    }
    
    bool m_initialized = false;
    /// <summary>
    /// Whether the added-values panel is shown or on its way in; AddClicked, SubClicked and the
    /// tween handlers check it so a slide starts only on a change.
    /// </summary>
    bool m_addedValsVisible = true;

    float m_tweenDuration = 0.3f; 
    Vector3 m_addedValsStartPos;
    Vector3 m_addedValsEndPos;
    Vector3 m_addedValsOnPos;
    Vector3 m_addedValOffPos;

    Fixed2 m_faceDir = Fixed2.Down;
    /// <summary>
    /// Cumulative cube cost to reach levels 0 to 5, filled by CalcXPRequirements.
    /// </summary>
    int[] m_xpRequirements;
    int m_projectedLevel;
    bool m_started = false;
    bool m_awake = false;
    ParticleSystem2DManager.ParticleSystemPointer m_fuseSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
    
    /// <summary>
    /// Allocates the stat arrays and records the tween positions: the panel's on-screen spot, an
    /// off position at half the reference width, and a values end point 330 units left of their
    /// start. ResetTweens reads the off position, so it must follow these assignments, and m_awake
    /// lets RefreshItem run from here on.
    /// </summary>
    public override void Awake() {
        m_xpRequirements = new int[6];
        m_maxValues = new Fixed32[3];
        m_minValues = new Fixed32[3];
        m_deltas = new FixedPoint[3];
        m_currentValues = new Fixed32[3];
        m_projectedValues = new Fixed32[3];
        m_deltaInterval = new FixedPoint[3];
        
        m_addedValsOnPos = m_addedValBGTween.transform.localPosition;

        m_addedValOffPos = m_addedValsOnPos;
        m_addedValOffPos.x = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f;

        m_addedValsStartPos = m_addedValsTween.transform.localPosition;
        m_addedValsEndPos = m_addedValsStartPos;
        m_addedValsEndPos.x -= 330f;
        
        ResetTweens();

        base.Awake();

        m_awake = true;
        if (!m_initialized) {
            Initialize();
        }
    }

    /// <summary>
    /// Initialize is guarded, so calling it from both Awake and Start reads the bar count only
    /// once.
    /// </summary>
    public override void Start() {
        base.Start();

        if (!m_initialized) {
            Initialize();
        }

        m_started = true;
    }

    public virtual void Initialize() {
        if (!m_initialized) {
            m_intervalCnt = m_fusionBar.Count;

            m_initialized = true;
        }
    }

    /// <summary>
    /// Returns early until Awake has run or while no hero is set. Colours index s_heroColors by
    /// character type minus 1, and overlays index s_cardRarityOverlays by rarity minus 1.
    /// </summary>
    protected void RefreshItem() {
        if (m_item == null || !m_awake) {
            return;
        }
        
        if (m_name != null) {
            m_name.text = m_item.m_data.m_name;
        }

        m_coins.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));

        m_confirmButton.isEnabled = false;
        m_undoButton.isEnabled = false;

        for (int i = 0; i < m_coloredSprites.Length; i++) {
            m_coloredSprites[i].color = (Color)HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];
        }

        if (m_rarityOverlay != null) {
            // Rarity above 2 shows the overlay without the frame; rarity 2 shows both; lower
            // rarities clear the overlay and keep a class-coloured frame.
            if (m_item.m_data.m_rarity > 2) {
                m_rarityOverlay.spriteName = (string)HeroDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
                m_frame.gameObject.SetActive(false);
            } else if (m_item.m_data.m_rarity == 2) {
                m_rarityOverlay.spriteName = (string)HeroDisplay.s_cardRarityOverlays[m_item.m_data.m_rarity - 1];
                m_frame.gameObject.SetActive(true);
                m_frame.color = (Color)HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];
            } else {
                m_rarityOverlay.spriteName = string.Empty;
                m_frame.gameObject.SetActive(true);
                m_frame.color = (Color)HeroDisplay.s_heroColors[HeroItem.m_data.m_charType - 1];
            }
        }
        
        // Maximum is base plus the full gain and minimum is the base: base attack 10 with gain 5
        // gives a range of 10 to 15, and with 5 bar segments each projected level adds 1.
        m_maxValues[0] = m_item.m_data.m_baseAttackDiff + m_item.m_baseAttack;
        m_maxValues[1] = m_item.m_data.m_baseHealthDiff + m_item.m_baseHealth;
        m_maxValues[2] = m_item.m_data.m_baseAttSpeedDiff + (Fixed32)m_item.m_baseSpeed;
        
        m_minValues[0] = m_item.m_baseAttack;
        m_minValues[1] = m_item.m_baseHealth;
        m_minValues[2] = (Fixed32)m_item.m_baseSpeed;

        m_deltas[0] = m_item.m_data.m_baseAttackDiff;
        m_deltas[1] = m_item.m_data.m_baseHealthDiff;
        m_deltas[2] = m_item.m_data.m_baseAttSpeedDiff;

        m_currentValues[0] = m_item.m_attack;
        m_currentValues[1] = m_item.m_health;
        m_currentValues[2] = (Fixed32)m_item.m_attSpeed;
        
        for (int i = 0; i < 3; i++) {
            m_projectedValues[i] = m_currentValues[i];
            m_deltaInterval[i] = m_deltas[i] / m_intervalCnt;
        }

        if (m_remainingCubeCount != null) {
            m_remainingCubeCount.text = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1.ToString();
        }

        m_totalCubes = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1;
        // The highest cost comes from the settings table indexed by rarity minus 1 and evolution
        // minus 1; CalcXPRequirements reads it, so it must be set first.
        m_maxLvlXP = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_rarityEvoXPTable[m_item.m_data.m_rarity - 1, m_item.m_data.m_evolution - 1];

        CalcXPRequirements();

        // The projected level restarts at the hero's actual level, dropping any previewed
        // additions.
        m_fusionBar.Level = m_item.m_level;
        m_projectedLevel = m_item.m_level;
        
        // UpdateStats runs before the DPS gain label is set to 0 below, and UpdateBank runs last,
        // so its remaining-cube and coin texts replace the ones set above.
        UpdateStats();

        if (m_animatedSprite != null) {
            m_animatedSprite.PlayAnimWithFacing(BridafenState.Singleton.m_currentSelectedCharacterData.m_idleAnim, m_faceDir, FixedPoint.One);
            m_animatedSprite.Depth = m_level.depth;
        }

        m_addedAttrVal[3].text = "0";

        UpdateIcons();
        UpdateBank();
    }

    /// <summary>
    /// Fills each stat's labels and bar: the gain as + projected minus current, the bar fill as how
    /// far the current value is through its range (current 12 in 10 to 15 fills 0.4), and the
    /// current/max text.
    /// </summary>
    private void UpdateStats() {
        m_fusionBar.CurrentLevel = m_projectedLevel;

        Fixed32 newNum;
        Fixed32 baseNum;

        int cost = 0;
        int costOnTop = 0;

        for (int i = 0; i < 3; i++) {
            newNum = m_projectedValues[i];
            baseNum = m_currentValues[i];
            m_addedAttrVal[i].text = "+" + (newNum - baseNum).ToString("0.#");

            Fixed32 val = (m_currentValues[i] - m_minValues[i]) / m_deltas[i];

            if (m_currentHB[i] != null) {
                m_currentHB[i].SetHealth(val);
            }

            Fixed32 max = m_maxValues[i];
            m_currentAttrVal[i].text = baseNum.ToString("0.#") + "/" + max.ToString("0.#");
        }

        // The next-level cost is the difference between neighbouring cumulative entries; at
        // projected level 5 there is no next level, so the label is hidden and cost stays 0.
        if (m_projectedLevel < 5) {
            cost = m_xpRequirements[m_projectedLevel + 1] - m_xpRequirements[m_projectedLevel];
            m_costForNext.gameObject.SetActive(true);
        } else {
            m_costForNext.gameObject.SetActive(false);
        }

        // DPS values are truncated to integers, and the gain compares projected against current
        // attack and speed.
        m_currentAttrVal[3].text = CalcDPS(m_item.m_attack, m_item.m_attSpeed).ToInt().ToString("0");
        m_addedAttrVal[3].text = "+" + (CalcDPS(m_projectedValues[0], m_projectedValues[2]) - CalcDPS(m_currentValues[0], m_currentValues[2])).ToInt().ToString("0");
        
        // Heroes that target friends show their status effect's icons instead; a stat-altering
        // effect shows attack as a percentage and hides the DPS objects.
        if (m_item.m_data.m_targetType == TargetType.kFriendArea || m_item.m_data.m_targetType == TargetType.kFriends) {
            int cnt = m_attackSecondary.Length;
            for (int i = 0; i < cnt; i++) {
                CUtilFunctions.SetSprite(m_attackSecondary[i], m_item.m_data.statusEffect.UiSecondaryIcon(-1));
            }

            cnt = m_attackIcons.Length;
            for (int i = 0; i < cnt; i++) {
                CUtilFunctions.SetSprite(m_attackIcons[i], m_item.m_data.statusEffect.UiIconString(-1));
            }

            cnt = m_DPSIcons.Length;
            for (int i = 0; i < cnt; i++) {
                CUtilFunctions.SetSprite(m_DPSIcons[i], m_item.m_data.statusEffect.UiIconString(-1) + "_sec");
            }

            if (m_item.m_data.statusEffect.statusType == StatusType.kStatAltering) {
                newNum = m_projectedValues[0];
                baseNum = m_currentValues[0];
                m_currentAttrVal[0].text = baseNum.ToString("0.#") + "/" + (m_maxValues[0]).ToString("0.#") + "%";
                m_addedAttrVal[0].text = "+" + (newNum - baseNum).ToString("0.#") + "%";

                cnt = m_dpsGOs.Length;
                for (int i = 0; i < cnt; i++) {
                    m_dpsGOs[i].SetActive(false);
                }
            }
        } else {
            int cnt = m_dpsGOs.Length;
            for (int i = 0; i < cnt; i++) {
                m_dpsGOs[i].SetActive(true);
            }
        }

        m_costForNext.text = string.Format("{0:n0}", cost);
        // costOnTop is what is already previewed: with cumulative costs 0, 100 and 250, a level 1
        // hero previewed at level 2 has 150 on top, and Add stays enabled only if the cubes cover
        // that plus the next step.
        costOnTop = m_xpRequirements[m_projectedLevel] - m_xpRequirements[m_item.m_level];

        m_addButton.isEnabled = m_projectedLevel < 5 ? HaveEnough(costOnTop + cost) : false;

        m_subButton.isEnabled = m_item.m_level < m_projectedLevel ? true : false;
    }

    /// <summary>
    /// Every class other than healer hides the secondary attack icons and uses the hit icons; the
    /// class icon and background are then chosen by character type, and an unmatched type leaves
    /// their sprites unchanged but still calls MakePixelPerfect.
    /// </summary>
    private void UpdateIcons() {
        if (m_item.m_data.m_charType != (int)eCharType.kHealer) {
            int cnt = m_attackSecondary.Length;
            for (int i = 0; i < cnt; i++) {
                m_attackSecondary[i].gameObject.SetActive(false);
            }
            cnt = m_attackIcons.Length;
            for (int i = 0; i < cnt; i++) {
                CUtilFunctions.SetSprite(m_attackIcons[i], "icon_hit");
            }

            cnt = m_DPSIcons.Length;
            for (int i = 0; i < cnt; i++) {
                CUtilFunctions.SetSprite(m_DPSIcons[i], "icon_hit_sec");
            }
        } 

        if (m_heroTypeBG != null && m_heroTypeIcon != null) {
            switch (m_item.m_data.m_charType) {
                case (int)eCharType.kMelee:
                    m_heroTypeIcon.spriteName = "icon_melee_class";
                    m_heroTypeBG.spriteName = "box_red";
                break;
                case (int)eCharType.kRanged:
                    m_heroTypeIcon.spriteName = "icon_range_class";
                    m_heroTypeBG.spriteName = "box_blue";
                break;
                case (int)eCharType.kMagic:
                    m_heroTypeIcon.spriteName = "icon_mage_class";
                    m_heroTypeBG.spriteName = "box_purple";
                break;
                case (int)eCharType.kHealer:
                    m_heroTypeIcon.spriteName = "icon_support_class";
                    m_heroTypeBG.spriteName = "box_green";
                break;
            }

            m_heroTypeIcon.MakePixelPerfect();
            m_heroTypeBG.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Evaluates the configured fuse formula six times with DIST set to the maximum cost, LVL to 5
    /// and val to 0 through 5, truncating each result to an int, so entry i is the cumulative cost
    /// to reach level i.
    /// </summary>
    private void CalcXPRequirements() {
        Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
        string formula = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_fuseInvFormula;

        dict.Add("DIST", Fixed32.Zero);
        dict.Add("LVL", Fixed32.Zero);
        dict.Add("val", Fixed32.Zero);

        dict["DIST"] = m_maxLvlXP;
        dict["LVL"] = 5;

        for (int i = 0; i < 6; i++) {
            dict["val"] = i;
            m_xpRequirements[i] = (int)BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(formula, dict);
        }
    }

    /// <summary>
    /// Attack times a rate interpolated between the configured minimum and maximum speeds, using
    /// the speed stat multiplied by FixedPoint.FromThousandths(1) as the interpolation factor.
    /// </summary>
    private Fixed32 CalcDPS(Fixed32 att, Fixed32 speed) {
        return att * Fixed32.Lerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, speed * FixedPoint.FromThousandths(1));
    }

    /// <summary>
    /// Loads the currently selected hero, then hides the added-values panel and values until a
    /// level is added.
    /// </summary>
    public override void OnOpen() {
        base.OnOpen();
        HeroItem = BridafenState.Singleton.m_currentSelectedHero;
        
        ResetTweens();
    }

    public override void Reset() {
        HeroItem = BridafenState.Singleton.m_currentSelectedHero;
    }

    /// <summary>
    /// Clearing the hero makes later RefreshItem calls return early.
    /// </summary>
    public override void Close() {
        base.Close();
        HeroItem = null;
    }
    
    /// <summary>
    /// Raises the projected level, capped at 13, and sets each projected stat to minimum plus
    /// per-segment gain times that level; UpdateStats disables the add button itself at projected
    /// level 5. The panel slides in on the first step up.
    /// </summary>
    public void AddClicked() {
        m_projectedLevel++;
        m_projectedLevel = Mathf.Min(m_projectedLevel, 13);
        
        for (int i = 0; i < 3; i++) {
            m_projectedValues[i] = m_minValues[i] + m_deltaInterval[i] * m_projectedLevel;
        }
        
        UpdateStats();
        UpdateBank();

        if (!m_addedValsVisible) {
            m_addedValsVisible = true;
            TweenPosition.Begin(m_addedValBGTween.gameObject, m_tweenDuration, m_addedValsOnPos);
        }
    }

    /// <summary>
    /// Lowers the projected level, never below the hero's actual level; once the bar is back at
    /// that level the added-values panel slides off.
    /// </summary>
    public void SubClicked() {
        m_projectedLevel--;
        m_projectedLevel = Mathf.Max(m_projectedLevel, m_item.m_level);
        
        for (int i = 0; i < 3; i++) {
            m_projectedValues[i] = m_minValues[i] + m_deltaInterval[i] * m_projectedLevel;
        }

        UpdateStats();
        UpdateBank();

        if (m_addedValsVisible && m_fusionBar.CurrentLevel == m_item.m_level) {
            m_addedValsVisible = false;

            TweenPosition.Begin(m_addedValBGTween.gameObject, m_tweenDuration, m_addedValOffPos);
        }
    }

    /// <summary>
    /// Fades the values in when the panel arrived on screen, or hides them at once when it left.
    /// </summary>
    public void BGTweenFinished() {
        if (m_addedValsVisible) {
            TweenAlpha.Begin(m_addedValsAlpha.gameObject, m_tweenDuration, 1f);
        } else {
            m_addedValsAlpha.cachedRect.alpha = 0f;
        }
	}

    public void ValsPosFinished() {
        TweenAlpha.Begin(m_addedValsAlpha.gameObject, m_tweenDuration, 0f);
    }

    /// <summary>
    /// Acts only when the values tween has reached its end point, as after FuseCallback: it returns
    /// the values to their start, hidden, sends the panel off and reloads the hero so the new stats
    /// show.
    /// </summary>
    public void ValsAlphaFinished() {
        TweenPosition tp = m_addedValsTween;
        TweenAlpha ta = m_addedValsAlpha;

        if (tp.value == m_addedValsEndPos) {
            ta.cachedRect.alpha = 0f;
            ta.transform.localPosition = m_addedValsStartPos;
            m_addedValsVisible = false;
            TweenPosition.Begin(m_addedValBGTween.gameObject, m_tweenDuration, m_addedValOffPos);

            RefreshItem();
        }
    }

    /// <summary>
    /// Stops the panel tween and snaps the panel off screen, with the values back at their start
    /// and fully transparent.
    /// </summary>
    public void ResetTweens() {
        m_addedValBGTween.enabled = false;
        m_addedValBGTween.transform.localPosition = m_addedValOffPos;
        m_addedValsVisible = false;
        m_addedValsTween.transform.localPosition = m_addedValsStartPos;
        m_addedValsAlpha.cachedRect.alpha = 0f;
    }

    /// <summary>
    /// Shows the cubes left after paying the cumulative cost from the hero's level to the projected
    /// level; confirm and undo are enabled only when that cost is non-zero.
    /// </summary>
    public void UpdateBank() {
        int cost = 0;
        int moneyNow = BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes);
        int moneyOriginal = moneyNow;

        cost = m_xpRequirements[m_projectedLevel] - m_xpRequirements[m_item.m_level];
        moneyNow -= cost;
        
        if (m_remainingCubeCount != null) {
            m_remainingCubeCount.text = moneyNow.ToString();
        }

        m_confirmButton.isEnabled = (moneyOriginal != moneyNow);
        m_undoButton.isEnabled = m_confirmButton.isEnabled;

        m_totalCost.text = string.Format("{0:n0}", cost);
        m_coins.text = string.Format("{0:n0}", moneyNow);
    }

    /// <summary>
    /// True when the player's blue cubes are at least val; a balance exactly equal to val counts as
    /// enough.
    /// </summary>
    public bool HaveEnough(int val) {
        int cubes = BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes);
        if (cubes >= val) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Undo drops the preview by reloading the hero, which resets the projected level and the
    /// buttons.
    /// </summary>
    public void UndoClicked() {
        RefreshItem();
    }
    
    #region Fuse
    /// <summary>
    /// Shows a waiting dialog and locks confirm, add and sub, starts the fuse particles and stretch
    /// effect on the hero display, then runs the fuse coroutine for the selected hero with the
    /// fusion bar's current level, which UpdateStats keeps equal to the projected level.
    /// </summary>
    public void Fuse() {
        CUIManager.Singleton.EnableWaitingDialog();
        m_confirmButton.isEnabled = false;
        m_addButton.isEnabled = false;
        m_subButton.isEnabled = false;

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_fuseParticleSystem, 
                                                                        m_fuseSystemPointer, m_heroDisplay.transform, Vector3.zero, m_panel, c_particleDepth, 0);

        m_heroDisplay.SetStretchToPoint(new Vector2(0, 3), 1.5f);

        StartCoroutine(BridafenGameFlow.Singleton.CR_Fuse2(BridafenState.Singleton.m_currentSelectedHero, m_fusionBar.CurrentLevel, FuseCallback));
    }

    /// <summary>
    /// Whether or not the fuse succeeded, slides the values toward their end point and closes the
    /// waiting dialog; the item argument is not read here.
    /// </summary>
    public void FuseCallback(bool success, CHeroItem item) {
        TweenPosition.Begin(m_addedValsTween.gameObject, m_tweenDuration, m_addedValsEndPos); 
        CUIManager.Singleton.DisableDialog();
    }
    #endregion


    #region Window Control
    /// <summary>
    /// Stops any fuse particles, then asks for confirmation while a preview is pending (confirm
    /// enabled) and closes directly otherwise.
    /// </summary>
    public override void CloseWindow() {
        if (m_fuseSystemPointer.m_system != null) {
            m_fuseSystemPointer.m_system.StopAndKillParticles();
        }

        if (m_confirmButton.isEnabled) {
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("fw.close.title"), IdolLanguage.Get("fw.close.msg"), "No", "Yes", null, CallbackYes);
        } else {
            base.CloseWindow();
        }
    }

    /// <summary>
    /// Closes without the pending-preview confirmation.
    /// </summary>
    public void CloseWindowTutorial() {
        base.CloseWindow();
    }

    /// <summary>
    /// Confirmation handler that closes the window.
    /// </summary>
    void CallbackYes() {
        base.CloseWindow();
    }

    /// <summary>
    /// Ignored while the tutorial holds control; otherwise opens the store window set to show items
    /// at the blue entry.
    /// </summary>
    public void OpenStore() {
        if (TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl()) {
            return;
        }

        StoreWindow storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        storeWindow.DisplayItems = true;
        storeWindow.m_itemToOpenTo = "blue";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }
    #endregion

    #region Android
    /// <summary>
    /// The back button closes through CloseWindow, with its confirmation, only while the home
    /// button is enabled and the tutorial does not hold control.
    /// </summary>
    public override void Back() {
		if(m_homeButton.enabled) {
            if (TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl()) {
			    CloseWindow();
            }
		}
	}
	#endregion
}
