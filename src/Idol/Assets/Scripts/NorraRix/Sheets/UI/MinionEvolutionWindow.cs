/*
 * Runs the screen where a selected minion is evolved with a second chosen minion, showing both
 * parents' stats and projected stats for the evolved form. OnOpen reads both minions from
 * BridafenState, loads the evolved form's definition and calls RefreshItem to fill the labels.
 * Label index 0 and 1 hold the parents, 2 the projected value and 3 the '/ total' text.
 * StartEvolution starts the evolve request and a fade together; EvolveCallback and CR_NextWindow
 * each set a flag, and whichever finishes second calls MoveOn. A failed request closes the minion
 * windows and reloads the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MinionEvolutionWindow : CWindow {
    public TweenScale m_tweenScale1;
    public TweenScale m_tweenScale2;
    public TweenColor m_tweenColor;
    /// <summary>
    /// Stat label arrays are indexed by column: 0 and 1 for the two parents, 2 for the projected
    /// value, 3 for the '/ total' suffix.
    /// </summary>
    public UILabel[] m_attack;
    public UILabel[] m_health;
    public UILabel[] m_speed;
    public UILabel[] m_dps;
    public GameObject[] m_dpsGOs;
    /// <summary>
    /// Index 0 and 1 show the parents and index 2 shows the evolved form.
    /// </summary>
    public MinionIcon[] m_minionImage;
    /// <summary>
    /// m_hiddenColor tints an empty second slot and the evolved preview until evolution succeeds;
    /// m_secondaryColor tints a chosen second minion.
    /// </summary>
    public Color m_hiddenColor;
    public Color m_secondaryColor;
    public UILabel[] m_bonusPer;
    public GameObject m_selectGO;
    public GameObject[] m_upgradeGOs;
    public UISprite[] m_attackSecondary;
    public UISprite[] m_attackIcons;
    public UISprite[] m_DPSIcons;
    public UILabel m_coins;
    /// <summary>
    /// Local offset of the second minion's image from the first one when a second minion is chosen.
    /// </summary>
    public Vector2 m_offset;
    public UILabel[] m_cost;
    public UISlideDetector m_slideDet;
    public UISprite m_fadeSprite;
    public UIButton m_pickNewMinionButton;
    public UIButton m_homeButton;
    protected bool m_initialized;

    /// <summary>
    /// Computed in RefreshItem and checked against the player's blue cubes in MinionSelect.
    /// </summary>
    private int m_evoCost;
    /// <summary>
    /// Slot 0 is the minion being evolved and slot 1 is the second minion or null; slot 2 is
    /// written only when Close clears it.
    /// </summary>
    private CMinionItem[] m_item;
    /// <summary>
    /// Set by StartSlide and reset in OnOpen; while it is true, Back does nothing.
    /// </summary>
    private bool m_evolutionStarted = false;

    [HideInInspector] public float[] m_attackTotal;
    [HideInInspector] public float[] m_healthTotal;
    [HideInInspector] public float[] m_speedTotal;
    [HideInInspector] public float[] m_dpsTotal;

    /// <summary>
    /// Definition and preview of the evolved form, loaded in OnOpen from item 0's m_nextEvolution.
    /// </summary>
    private MinionStatData m_evoMinionData;
    private RalveZo.MinionPreview m_evoPreviewData;
    private Vector2 m_faceDir = new Vector2(0, -1);
    /// <summary>
    /// Captured in Awake so RefreshItem can put the first image back after the evolve tweens have
    /// moved or shrunk it.
    /// </summary>
    private Vector3 m_minion1StartingPos;
    /// <summary>
    /// Completion flags for the evolve request and the fade; both must be true before MoveOn runs.
    /// </summary>
    private bool m_receivedMsg;
    private bool m_finishTween;
    private RalveZo.MinionPreview[] m_parents = new RalveZo.MinionPreview[2];

    //-------------------------------------------------
    public override void Awake(){
        base.Awake();
        m_attackTotal = new float[3];
        m_healthTotal = new float[3];
        m_speedTotal = new float[3];
        m_dpsTotal = new float[3];
        m_item = new CMinionItem[3];
        m_minion1StartingPos = m_minionImage[0].transform.localPosition;
    }

    //-------------------------------------------------
    public override void Start(){
        base.Start();
        Initialize();
    }

    //----------------------------------------------------
    protected void RefreshItem()
    {
        // Returns early if Awake has not yet allocated the slots.
        if (m_item == null)
        {
            return;
        }
        // Stops shrink tweens left from a previous evolution; the scales are reset below.
        if (m_tweenScale1 != null)
        {
            m_tweenScale1.enabled = false;
        }
        if (m_tweenScale2 != null)
        {
            m_tweenScale2.enabled = false;
        }

        // Hides the fade overlay that StartEvolution raises.
        m_fadeSprite.alpha = 0;
        m_fadeSprite.gameObject.SetActive(false);

        m_coins.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes));

        int i;
        for(i = 0; i < m_upgradeGOs.Length; i++)
        {
            // Upgrade controls appear only once a second minion is chosen; otherwise the select
            // prompt shows.
            m_upgradeGOs[i].SetActive(m_item[1] != null);
        }

        m_selectGO.SetActive(m_item[1] == null);

        m_minionImage[0].transform.localScale = Vector3.one;
        m_minionImage[1].transform.localScale = Vector3.one;

        m_minionImage[0].transform.localPosition = m_minion1StartingPos;

        if(m_item[1] == null)
        {
            // With no second minion, its image sits at x = 0 at the first image's height, tinted
            // as hidden.
            m_minionImage[1].transform.localPosition = Vector3.up * m_minionImage[0].transform.localPosition.y;
            m_minionImage[1].color = m_hiddenColor;
        }
        else
        {
            m_minionImage[1].transform.localPosition = m_minionImage[0].transform.localPosition + (Vector3.up * m_offset.y) + (Vector3.right * m_offset.x);
            m_minionImage[1].color = m_secondaryColor;

            m_slideDet.Init();
        }

        Fixed32 att;
        FixedPoint spd;
        // Fills the two parent columns. When the loop ends, i is 2, and the projected-column code
        // below relies on that.
        for (i = 0; i < 2; i++)
        {
            if (m_item[i] == null)
            {
                m_attack[i].text = "?";
                m_health[i].text = "?";
                m_speed[i].text = "?";
                m_dps[i].text = "?";
                // A missing parent shows '?' for every stat and keeps the select prompt visible.
                m_selectGO.SetActive(true);
                continue;
            }

            // charType 3 has no attack, speed or DPS, so those show '-'; health is shown for every
            // type.
            if (m_item[i].m_data.m_charType != 3)
            {
                att = (Fixed32)m_item[i].m_data.m_baseAttackDiff + m_item[i].m_baseAttack;
                spd = m_item[i].m_data.m_baseAttSpeedDiff + m_item[i].m_baseSpeed;

                Fixed32 baseAtDif = (Fixed32)m_item[i].m_data.m_baseAttackDiff;

                Fixed32 attIncDif = m_item[i].m_attack - m_item[i].m_baseAttack;
                FixedPoint baseSpeedDif = m_item[i].m_data.m_baseAttSpeedDiff;

                FixedPoint speedInc = m_item[i].m_attSpeed - m_item[i].m_baseSpeed;

                m_attack[i].text = string.Format("{0:n0}", m_item[i].m_attack.ToString("0.#"));
                // The cast to decimal and then to int drops the fraction, so 12.9 shows as 12.
                m_speed[i].text = ((int)(decimal)m_item[i].m_attSpeed).ToString();
                m_dps[i].text = string.Format(IdolLanguage.Get("ew.ref.persec"), CalcDPS(m_item[i].m_attack, m_item[i].m_attSpeed).ToInt().ToString("0"));
            }
            else
            {
                m_attack[i].text = "-";
                m_speed[i].text = "-";
                m_dps[i].text = "-";
            }

            att = (Fixed32)m_item[i].m_data.m_baseHealthDiff + m_item[i].m_baseHealth;

            Fixed32 basHealthDif = (Fixed32)m_item[i].m_data.m_baseHealthDiff;
            Fixed32 healthIncDif = m_item[i].m_health - m_item[i].m_baseHealth;

            m_health[i].text = ((int)(decimal)m_item[i].m_health).ToString();

            // Friend-targeting minions show their status effect icons. The icon sprites are shared
            // by all columns, so the last parent processed sets them, and UpdateIcons replaces
            // them unless item 0's charType is 4.
            if (m_item[i].m_data.m_targetType == TargetType.kFriendArea || m_item[i].m_data.m_targetType == TargetType.kFriends)
            {
                if(m_item[i].m_data.statusEffect != null)
                {
                    foreach(UISprite sprite in m_attackSecondary)
                    {
                        CUtilFunctions.SetSprite(sprite, m_item[i].m_data.statusEffect.UiSecondaryIcon(), true);
                    }
                    foreach(UISprite sprite in m_attackIcons)
                    {
                        CUtilFunctions.SetSprite(sprite, m_item[i].m_data.statusEffect.UiIconString(), true);
                    }
                    foreach(UISprite sprite in m_DPSIcons)
                    {
                        CUtilFunctions.SetSprite(sprite, m_item[i].m_data.statusEffect.UiIconString() + "_sec", true);
                    }
                    // Stat-altering effects show attack and DPS as percentages.
                    if(m_item[i].m_data.statusEffect.statusType == StatusType.kStatAltering)
                    {
                        m_attack[i].text += "%";
                        m_dps[i].text += "%";
                    }
                }
                else
                {
                    // Without a status effect, the help icons are shown.
                    foreach(UISprite sprite in m_attackSecondary)
                    {
                        CUtilFunctions.SetSprite(sprite, string.Empty, true);
                    }
                    foreach(UISprite sprite in m_attackIcons)
                    {
                        CUtilFunctions.SetSprite(sprite, "icon_help", true);
                    }
                    foreach(UISprite sprite in m_DPSIcons)
                    {
                        CUtilFunctions.SetSprite(sprite, "icon_help_sec", true);
                    }
                }
            }
        }

        Dictionary<string, Fixed32> tempVariables = new Dictionary<string, Fixed32>();

        // The cost is an expression from game settings, evaluated with R bound to item 0's rarity
        // and E to its evolution.
        string data = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_evolutionCost;
        tempVariables.Add("R", (Fixed32)m_item[0].m_data.m_rarity);
        tempVariables.Add("E", (Fixed32)m_item[0].m_data.m_evolution);

        m_evoCost = BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(data, tempVariables).ToInt();

        foreach(UILabel label in m_cost)
        {
            label.text = string.Format("{0:n0}", m_evoCost);
        }

        int xp = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_rarityEvoXPTable[m_item[0].m_data.m_rarity - 1, m_item[0].m_data.m_evolution - 1];

        // Each parent contributes 5% of its stats, or 10% at level 5; the label shows 0.05 * 100
        // as '5%'.
        FixedPoint bonusBase = FixedPoint.FromHundreths(5);

        if((m_item[0].CalcLevel()) == 5)
        {
            bonusBase = FixedPoint.Point1;
        }

        m_bonusPer[0].text = (bonusBase * (FixedPoint)100).RoundToInt().ToString() + "%";

        if(m_item[1] != null)
        {

            FixedPoint bonusSecond = FixedPoint.FromHundreths(5);
            m_selectGO.SetActive(false);

            if((m_item[1].CalcLevel()) == 5)
            {
                bonusSecond = FixedPoint.Point1;
            }

            m_bonusPer[1].text = (bonusSecond * (FixedPoint)100).RoundToInt().ToString() + "%";

            if(m_item[0].m_data.m_charType != 3)
            {
                // Projected attack is the evolved form's base attack plus each parent's bonus
                // share, and the total adds the evolved base difference. For example, base 100
                // with parents 200 at 10% and 300 at 5% gives 100 + 20 + 15 = 135, shown with '/
                // 185' when the difference is 50.
                Fixed32 tempAtt = (m_evoMinionData.m_baseAttack + (m_item[0].m_attack * (Fixed32)bonusBase) + (m_item[1].m_attack * (Fixed32)bonusSecond));
                att = tempAtt + (Fixed32)m_evoMinionData.m_baseAttackDiff;

                FixedPoint tempSpeed = (m_evoMinionData.m_baseAttSpeed + (m_item[0].m_attSpeed * bonusBase) + (m_item[1].m_attSpeed * bonusSecond));
                spd = tempSpeed + m_evoMinionData.m_baseAttSpeedDiff;

                m_attack[i].text = tempAtt.ToInt().ToString();
                m_attack[3].text = "/ " + att.ToInt().ToString();
                m_speed[i].text = tempSpeed.ToInt().ToString();
                m_speed[3].text = "/ " + spd.ToInt().ToString();
                
                // Projected DPS uses the projected attack and speed, not the totals.
                m_dps[i].text = string.Format(IdolLanguage.Get("ew.ref.persec"), CalcDPS(tempAtt, tempSpeed).ToInt().ToString("0"));
            }
            else
            {
                m_attack[i].text = "-";
                m_attack[3].text = string.Empty;
                m_speed[i].text = "-";
                m_speed[3].text = string.Empty;
                m_dps[i].text = "-";
            }

            // Health is projected the same way for every charType.
            i = 2;
            Fixed32 tempHealth = (m_evoMinionData.m_baseHealth + (m_item[0].m_health * (Fixed32)bonusBase) + (m_item[1].m_health * (Fixed32)bonusSecond));
            att = tempHealth + (Fixed32)m_evoMinionData.m_baseHealthDiff;
            m_health[i].text = tempHealth.ToInt().ToString();
            m_health[3].text = "/ " + att.ToInt().ToString();
        }
        else
        {
            // With no second minion, the projected column and the second bonus show placeholders.
            i = 2;
            m_attack[i].text = "?";
            m_attack[3].text = "/ ?";
            m_health[i].text = "?";
            m_health[3].text = "/ ?";
            m_speed[i].text = "?";
            m_speed[3].text = "/ ?";
            m_dps[i].text = "?";
            m_bonusPer[1].text = "?%";
        }

        // Runs after the loop, so its icons override the status icons for any item 0 whose
        // charType is not 4.
        UpdateIcons();

        for (i = 0; i < m_dpsGOs.Length; i++)
        {
            // DPS rows show unless item 0 targets friends and has either no effect or a
            // stat-altering effect.
            m_dpsGOs[i].SetActive((m_item[0].m_data.m_targetType != TargetType.kFriendArea && m_item[0].m_data.m_targetType != TargetType.kFriends)
            || (m_item[0].m_data.statusEffect != null && m_item[0].m_data.statusEffect.statusType != StatusType.kStatAltering));
        }

        // A hidden DPS row marks attack as a percentage, so a known total gets '%' while a '?'
        // placeholder is left alone.
        if(m_dpsGOs[0].activeSelf == false && !m_attack[3].text.Contains("?"))
        {
            m_attack[3].text += "%";
        }
    }

    //--------------------------------------------------------
    private void UpdateIcons()
    {
        // Only minions whose charType is 4 keep the status icons set in RefreshItem; all others
        // get the hit icons and no secondary icon.
        if(m_item[0].m_data.m_charType != 4)
        {
            for(int i = 0; i < m_attackSecondary.Length; i++)
            {
                m_attackSecondary[i].gameObject.SetActive(false);
            }
            foreach(UISprite sprite in m_attackIcons)
            {
                CUtilFunctions.SetSprite(sprite, "icon_hit", true);
            }
            foreach(UISprite sprite in m_DPSIcons)
            {
                CUtilFunctions.SetSprite(sprite, "icon_hit_sec", true);
            }
        }
    }

    /// <summary>
    /// Scales attack by a speed factor interpolated between the settings' minimum and maximum at
    /// speed / 1000. With min 1, max 3 and speed 500, the factor is 2, so attack 40 gives 80.
    /// </summary>
    private Fixed32 CalcDPS(Fixed32 att, FixedPoint speed)
    {
        return att * Fixed32.Lerp((Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, (Fixed32)(speed * FixedPoint.FromThousandths(1)));
    }

    //------------------------------------------------------------------
    public virtual void Initialize()
    {
        // Only records that initialization happened; called from Start.
        if(!m_initialized)
        {
            m_initialized = true;
        }                                                                                                                                 
    }

    //-------------------------------------------------------------------
    public void MinionSelect()
    {
        // When blue cubes don't cover the cost, a dialog offers the store through OpenStore;
        // otherwise the inventory window opens.
        if(m_evoCost > BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes))
        {
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("ew.heroSel.title"), IdolLanguage.Get("ew.heroSel.msg"), IdolLanguage.Get("ew.heroSel.cancel"), IdolLanguage.Get("ew.heroSel.store"), null, OpenStore, false);
        }
        else
        {
            MinionInventoryWindow miw = (MinionInventoryWindow)CWindowManager.Singleton.GetWindow("MinionInventoryWindow");
            CWindowManager.s_windowManager.OpenWindow("MinionInventoryWindow");
        }
    }

    //---------------------------------------------------------
    public void OpenStore()
    {
        // The store can't open while the tutorial has control.
        if (TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl()) {
            return;
        }

        StoreWindow sw = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        sw.DisplayItems = true;
        // Opens the store at its blue entry with items shown.
        sw.m_itemToOpenTo = "blue";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Waits one frame, then reapplies the image depths and the hidden tint on the evolved preview.
    /// </summary>
    IEnumerator CR_LateOpen()
    {
        yield return null;
        m_minionImage[0].Depth = 100;
        m_minionImage[1].Depth = 90;
        m_minionImage[2].color = m_hiddenColor;
    }

    //------------------------------------------------------------------
    public override void OnOpen()
    {
        // Clears the started flag so Back works again.
        base.OnOpen();
        m_evolutionStarted = false;
        // Item 0 must be set because its definition is read below; item 1 may be null, which shows
        // the select prompt.
        m_item[0] = BridafenState.Singleton.m_currentSelectedMinion;
        m_item[1] = BridafenState.Singleton.m_selectedEvolveMinion;

        m_minionImage[0].MinionItem = m_item[0];
        m_minionImage[1].MinionItem = m_item[1];

        // The first image draws over the second.
        m_minionImage[0].Depth = 100;
        m_minionImage[1].Depth = 90;

        // Looks up the evolved form in the MinionDefs table by item 0's m_nextEvolution.
        m_evoMinionData = (MinionStatData)(StaticDatatableManager.Singleton.GeTableObjPtr("MinionDefs", m_item[0].m_data.m_nextEvolution));
        m_evoPreviewData = CStaticDataCache.Singleton.FindMinionPreviewData(m_evoMinionData.key);

        // Stops a color tween left from a previous success, which would otherwise turn the preview
        // white.
        if (m_tweenColor != null)
        {
            m_tweenColor.enabled = false;
        }

        // The preview key is converted to an int def id, and the preview stays hidden-tinted until
        // the evolution succeeds.
        m_minionImage[2].DefID = Convert.ToInt32(m_evoPreviewData.m_minionData.key);
        m_minionImage[2].color = m_hiddenColor;

        RefreshItem();
    }

    public override void Reset()
    {
        // Rereads only the second minion, keeping item 0 and the evolved data from OnOpen.
        m_item[1] = BridafenState.Singleton.m_selectedEvolveMinion;
        m_minionImage[1].MinionItem = m_item[1];
        RefreshItem();
    }

    void StartSlide()
    {
        // Marks the evolution as started so Back no longer closes the window.
        m_evolutionStarted = true;
    }

    //---------------------------------------------------------
    void StartEvolution()
    {
        // Both flags start false because the evolve request and the fade can finish in either
        // order.
        m_receivedMsg = false;
        m_finishTween = false;

        StartCoroutine(BridafenGameFlow.Singleton.CR_EvolveMinion(m_item[0], m_item[1], EvolveCallback));
        m_fadeSprite.gameObject.SetActive(true);
        // Fades the overlay to opaque over 0.5 s after a 0.1 s delay, then calls AlphaFinished on
        // this object by name.
        TweenAlpha alphaTween = TweenAlpha.Begin(m_fadeSprite.gameObject, 0.5f, 1);
        alphaTween.delay = 0.1f;
        alphaTween.callWhenFinished = "AlphaFinished";
        alphaTween.eventReceiver = gameObject;
    }

    void AlphaFinished()
    {
        StartCoroutine(CR_NextWindow());
    }

    IEnumerator CR_NextWindow()
    {
        // Waits a short hold after the fade before marking it finished; MoveOn runs here only if
        // the evolve result has already arrived.
        yield return new WaitForSeconds(0.25f);
        m_finishTween = true;

        if (m_finishTween && m_receivedMsg)
        {
            MoveOn();
        }
    }

    void MoveOn()
    {
            // Closes the top window, then opens the modification window flagged as coming from an
            // evolution, with its evolution background shown.
            CWindowManager.Singleton.CloseLastWindow();
            MinionDescriptionWindow mdw = (MinionDescriptionWindow)CWindowManager.Singleton.GetWindow("MinionModificationWindow");
            mdw.m_fromEvolve = true;
            mdw.m_fromEvoleBG.gameObject.SetActive(true);
            CWindowManager.Singleton.OpenWindow("MinionModificationWindow");
    }

    public void UndoClick()
    {
        // Clearing the second minion makes RefreshItem show placeholders and the select prompt
        // again.
        m_item[1] = null;
        RefreshItem();
    }

    //---------------------------------------------------------
    IEnumerator CR_TEST(BridafenGameFlow.EvolveMinionCallback ecb)
    {
        // After one second, calls the callback as a success, passing the currently selected
        // minion.
        yield return new WaitForSeconds(1f);

        ecb(true, BridafenState.Singleton.m_currentSelectedMinion);

    }

    void EvolveCallback(bool success, CMinionItem item)
    {
        if(success)
        {
            // On success, the new minion becomes the selection, the parents shrink to 1% over 0.5
            // s and the evolved preview fades to white.
            BridafenState.Singleton.m_currentSelectedMinion = item;
            BridafenState.Singleton.m_currentUIMinionState = BridafenState.UIMinionState.Info;
            m_tweenScale1 = TweenScale.Begin(m_minionImage[0].gameObject, 0.5f, Vector3.one * 0.01f);
            m_tweenScale2 = TweenScale.Begin(m_minionImage[1].gameObject, 0.5f, Vector3.one * 0.01f);
            m_tweenColor = TweenColor.Begin(m_minionImage[2].gameObject, 0.5f, Color.white);

            for(int i = 0; i < m_upgradeGOs.Length; i++)
            {
                m_upgradeGOs[i].SetActive(false);
            }

            // MoveOn runs here only if the fade has already finished; otherwise CR_NextWindow
            // calls it.
            m_receivedMsg = true;

            if (m_receivedMsg && m_finishTween)
            {
                MoveOn();
            }
        }
        else
        {
            // On failure, the minion windows close, a sync message is shown and the player is
            // reloaded.
            CWindowManager.s_windowManager.CloseWindow("MinionEvolutionWindow");
            CWindowManager.s_windowManager.CloseWindow("MinionModificationWindow");
            CWindowManager.s_windowManager.CloseWindow("MinionInventoryWindow");
            CUIManager.Singleton.EnableWaitingDialog();
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.sync.title"), IdolLanguage.Get("gb.sync.msg"), IdolLanguage.Get("gb.start.ok"));
            BridafenGameFlow.Singleton.LoadPlayer();
        }
    }

    //----------------------------------------------------
    public override void Close()
    {
        base.Close();

        //clear images
        WebImageManager.Singleton.UnloadImage(m_item[0].m_previewData.m_iconBigName, false);
        WebImageManager.Singleton.UnloadImage(m_item[0].m_previewData.m_iconBigName, false);
        WebImageManager.Singleton.UnloadImage(m_evoPreviewData.m_iconBigName, false);
        // Releases assets left unreferenced once the icons are unloaded.
        Resources.UnloadUnusedAssets();

        // Clears all three slots so no item stays held after closing.
        for(int i = 0; i < 3; i++)
        {
                m_item[i] = null;
        }
    }

    //--------------------------------------------------------------------
    public override void Back()
    {
        // Back closes the window only when the home button is enabled, the tutorial is absent or
        // not in control, and the evolution hasn't started.
        if(m_homeButton.enabled)
        {
            if (TutorialWindow.s_tutorialWindow == null || TutorialWindow.s_tutorialWindow.HasControl() == false) {
                if (!m_evolutionStarted) {
                    CloseWindow();
                }
            }
        }
    }
}
