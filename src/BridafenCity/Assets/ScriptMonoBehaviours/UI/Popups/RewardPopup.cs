/*
 * Runs a one-window reward sequence after a battle or other reward grant, showing one reward panel
 * at a time. The current DisplayState decides which panel is shown. Reset picks the first state
 * from the player's pending rewards. Sort turns on the matching panel and calls its Display
 * method, and each continue goes through ContinueClicked into CR_MoveNext, which picks the next
 * state from the same global player data and calls Sort again. Hero and minion states step through
 * their lists with shared index fields. The sequence ends in kDone, which may open a rating popup
 * or close the window and end the battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalveZo;
using UnityEngine;

/// <summary>
/// Closing goes through the reward sequence. The CloseWindow override advances the sequence instead
/// of closing. Only base.CloseWindow, reached from CR_MoveNext, RateUs or ReallyCloseWindow, shuts
/// the window.
/// </summary>
public class RewardPopup : COverlayWindow
{
    protected const int s_numEntries = 13; //max number for the prefab   

    public InventoryItem m_item;
    public MinionInvItem m_minionItem;
    public UIGrid m_grid;
    public UIGridExtended m_gridEx;
    public UIGridExtended m_gridExMin;
    public UIScrollView m_scrollPanel;
    public GameObject m_itemDisplay;
    public GameObject m_heroList;
    public GameObject m_benefit;
    public UISprite m_titleBanner;
    public Transform[] m_bannerEffectSegments;
    public EventRewardsUI m_rewardsList;
    public UILabel m_gotALabel;

    public RewardLevelUpDisplay m_levelUpDisplay;
    public RewardSocialDisplay m_socialDisplay;
    public RewardXPDisplay m_XPDisplay;
    public NewHeroDisplay m_newHeroDisplay;
    public NewMinionDisplay m_newMinionDisplay;
    public GameObject m_eventRewardsList;
    //Item Display
    public UILabel m_numItems;
    public UISprite m_itemSprite;
    public UISprite m_socialCubeSprite;
    public UILabel m_itemMsg;
    public PvPRewardsUI m_pvp;
    public GameObject m_background;
    public GameObject m_top;
    public GameObject m_continueButton;

    /// <summary>
    /// Positions within the player's reward lists. m_heroIdx is shared by the loot-hero and both
    /// event-hero states, and m_minionIdx by the matching minion states. CR_MoveNext moves them
    /// forward and the Display methods read them back.
    /// </summary>
    protected int m_gotchaIdx = 0;
    protected int m_heroIdx = 0;
    protected int m_minionIdx = 0;
    /// <summary>
    /// Set when a hero or minion was shown by a new or event display. At kDone they, with the
    /// flawless check, decide whether the rating popup may open. OnOpen clears them.
    /// </summary>
    protected bool m_newHero;
    protected bool m_newMinion;
    [HideInInspector]
    public string m_nextWindow;
    [HideInInspector]
    public bool m_levelRewards = true;
    /// <summary>
    /// The step being shown. CR_MoveNext only changes it after a continue, and Sort reads it to
    /// pick the panel.
    /// </summary>
    protected DisplayState m_displayState = DisplayState.kXP;
    protected bool m_initialized = false;
    /// <summary>
    /// RefreshItems reads these lists to rebind dragged grid rows, and the grid display methods use
    /// their counts. Close clears both.
    /// </summary>
    protected List<CHeroItem> m_inventoryList = new List<CHeroItem>();
    protected List<CMinionItem> m_minionInvList = new List<CMinionItem>();
    /// <summary>
    /// Fixed pools filled by Initialize, one hero entry and one minion entry per slot. Lists longer
    /// than the pool show only their first s_numEntries items.
    /// </summary>
    protected InventoryItem[] m_items = new InventoryItem[RewardPopup.s_numEntries];
    protected MinionInvItem[] m_minionItems = new MinionInvItem[RewardPopup.s_numEntries];

    /// <summary>
    /// Holds the particle system for the current panel. Each new effect kills the one held here
    /// first, so at most one panel effect runs at a time.
    /// </summary>
    protected ParticleSystem2DManager.ParticleSystemPointer m_activeSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
    /// <summary>
    /// Holds the title-banner effect separately from the active effect, so panel changes don't stop
    /// the banner. Only BannerEffect and StopEffect touch it.
    /// </summary>
    protected ParticleSystem2DManager.ParticleSystemPointer m_bannerSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
    /// <summary>
    /// Stays null when there are no banner segments, and BannerEffect then creates nothing.
    /// </summary>
    private ParticleSystem2DManager.PaticleSegmentData m_particleSegmentData;   

    /// <summary>
    /// The member order is not the display order. CR_MoveNext decides which state follows which.
    /// </summary>
    public enum DisplayState
    {
        kXP,
        kSocial,
        kLevelUp,        
        kGold,
        kCubes,
        kSummon,
        kSocialCubes,
        kGotcha,
        kNewHeroes,
        kHeroes,
        kNewMinions,
        kMinions,
        kEnergy,
        kPVPEnergy,
        kSlots,
        kVault,
        k4X,
        kEventRewards,
        kEventHeroes,
        kEventMinions,
        kEventTier,
        kEventMinionTier,
        kPvP,
        kDone,
    }


    public DisplayState GetDisplayState()
    {
        return m_displayState;
    }    

    /// <summary>
    /// Subscribes RefreshItems to dragging and drag-end on both grids, so rows are rebound while
    /// the player scrolls. It also gives the XP panel a back-reference to this popup.
    /// </summary>
    public override void Start()
    {
        base.Start();        
        m_gridExMin.onDragFinished += RefreshItems;
        m_gridExMin.onDragging += RefreshItems;
        m_gridEx.onDragFinished += RefreshItems;
        m_gridEx.onDragging += RefreshItems;
        m_XPDisplay.m_rewardPopup = this;
    }

    /// <summary>
    /// Starts a new run. It restores the top area hidden by ContinueClicked, rewinds the three list
    /// indices and the scroll view, then picks the first state and shows it.
    /// </summary>
    public override void Reset()
    {
        // Before Initialize has built the entry pools, Sort would use empty slots, so Reset does
        // nothing until then.
        if (!m_initialized) 
            return;

        m_top.SetActive(true);
        base.Reset();


        m_gotchaIdx = 0;
        m_heroIdx = 0;
        m_minionIdx = 0;
        m_scrollPanel.ResetPosition();

        // A level-reward run always begins with XP, or with PvP in multiplayer. CR_MoveNext turns
        // PvP into XP and XP into the rest of the chain.
        if (m_levelRewards)
        {
            if(BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
                m_displayState = DisplayState.kXP;
            else
                m_displayState = DisplayState.kPvP;
        }
        else
        {
            // Takes the first pending reward in priority order: gold, cubes, summon, social coins,
            // tokens, new heroes, new minions. With nothing pending the state becomes kDone, and
            // Sort then ends the battle and starts closing.
            if (BridafenGlobalVariables.s_globalVariables.Player.m_goldReward > 0)
                m_displayState = DisplayState.kGold;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
                m_displayState = DisplayState.kCubes;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                m_displayState = DisplayState.kSummon;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins > 0)
                m_displayState = DisplayState.kSocialCubes;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                m_displayState = DisplayState.kGotcha;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                m_displayState = DisplayState.kNewHeroes;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                m_displayState = DisplayState.kNewMinions;
            else
                m_displayState = DisplayState.kDone;
        }

        // Sort shows the chosen state right away. A kDone result starts closing straight from
        // here.
        Sort();
    }

    /// <summary>
    /// Builds the pools on wake, unless Initialize was already called directly.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if(!m_initialized)
            Initialize();
    }

    /// <summary>
    /// Clones the hero-entry and minion-entry templates into fixed pools of s_numEntries each. It
    /// prepares the banner particle segments and sets m_initialized, which Reset checks. The guard
    /// makes repeated calls harmless.
    /// </summary>
    public virtual void Initialize()
    {                
        if(!m_initialized)
        {                   
            // The template is hidden so that only the clones show in the grid.
            m_item.gameObject.SetActive(false);
            for(int i = 0; i < s_numEntries; i++)
            {
                GameObject newItem = (GameObject)Instantiate(m_item.gameObject);
                // Names are padded to four digits, so entry 7 becomes "Entry0007" and names sort
                // in index order.
                newItem.name = "Entry" + i.ToString("0000");
                m_items[i] = newItem.GetComponent<InventoryItem>();
                m_items[i].m_index = i;                
                // Each clone goes under the template's parent at unit scale and zero position, and
                // the grid lays them out later.
                newItem.transform.parent = m_item.gameObject.transform.parent;                
                newItem.transform.localScale = Vector3.one;
                newItem.transform.localPosition = Vector3.zero;
                m_items[i].Initialize();
            }

            m_minionItem.gameObject.SetActive(false);
            for (int i = 0; i < s_numEntries; i++)
            {
                // Minion entries are created through a helper instead of Instantiate and get the
                // same name and index setup.
                GameObject newItem = CUtilFunctions.InstantiateSharedParent(m_minionItem.gameObject);
                newItem.name = "Entry" + i.ToString("0000");
                m_minionItems[i] = newItem.GetComponent<MinionInvItem>();
                m_minionItems[i].m_index = i;                
                m_minionItems[i].Initialize();
            }

            DebugConsole.Log("Iniializing reward segments for effect =========================================== ");
            if (m_bannerEffectSegments!=null)
                DebugConsole.Log("#segments = " + m_bannerEffectSegments.Length);
             
            // Segment data is made only when segments exist. BannerEffect checks
            // m_particleSegmentData for null before attaching it.
            if (m_bannerEffectSegments.Length > 0)
            {
                m_particleSegmentData = ParticleSystem2DManager.PaticleSegmentData.Create(m_bannerEffectSegments, ParticleSystem2DManager.PaticleSegmentData.EmitType.kRandom);
                m_particleSegmentData.m_sequentialSpeed = 50.0f;
            }

            m_initialized = true;
            // A frame after setup, LateStart resets the scroll view and snaps the window position.
            StartCoroutine(LateStart());
        }
    }


    /// <summary>
    /// Waits one frame so the grid and panel layout have settled. Then it resets the scroll view
    /// and rounds the local position to whole units, which keeps UI sprites on whole pixels. The
    /// grid display methods call it again after every reposition.
    /// </summary>
    protected IEnumerator LateStart()
    {        
        yield return null;
        m_scrollPanel.ResetPosition();
        Vector3 pos = transform.localPosition;
        // Example: a local position of (12.4, -3.6, 0) becomes (12, -4, 0).
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        transform.localPosition = pos;
    }

    /// <summary>
    /// Turns on each panel whose state group contains the current state and turns off the rest.
    /// Then it calls the one Display method for that state. The hero/minion list stays visible for
    /// both the single new-item states and the plain list states, so the new-item card appears over
    /// the filled grid.
    /// </summary>
    protected virtual void Sort()
    {       
        m_itemDisplay.SetActive(m_displayState == DisplayState.kCubes ||
                                m_displayState == DisplayState.kGotcha ||
                                m_displayState == DisplayState.kSummon ||
                                m_displayState == DisplayState.kGold ||
                                m_displayState == DisplayState.kSocialCubes);
        m_heroList.SetActive(   m_displayState == DisplayState.kHeroes ||
                                m_displayState == DisplayState.kMinions ||
                                m_displayState == DisplayState.kNewHeroes ||
                                m_displayState == DisplayState.kNewMinions ||
                                m_displayState == DisplayState.kEventHeroes ||
                                m_displayState == DisplayState.kEventTier ||
                                m_displayState == DisplayState.kEventMinions ||
                                m_displayState == DisplayState.kEventMinionTier);
        m_newHeroDisplay.gameObject.SetActive(  m_displayState == DisplayState.kNewHeroes ||
                                                m_displayState == DisplayState.kEventHeroes ||
                                                m_displayState == DisplayState.kEventTier);
        m_newMinionDisplay.gameObject.SetActive(m_displayState == DisplayState.kNewMinions ||
                                                m_displayState == DisplayState.kEventMinions ||
                                                m_displayState == DisplayState.kEventMinionTier);
        m_XPDisplay.gameObject.SetActive(       m_displayState == DisplayState.kXP);
        m_socialDisplay.gameObject.SetActive(   m_displayState == DisplayState.kSocial);
        m_levelUpDisplay.gameObject.SetActive(  m_displayState == DisplayState.kLevelUp);
        m_eventRewardsList.SetActive(           m_displayState == DisplayState.kEventRewards);
        m_pvp.gameObject.SetActive(             m_displayState == DisplayState.kPvP);
        // The PvP panel provides its own background and controls, so the shared background and
        // continue button are hidden only in kPvP.
        m_background.SetActive(m_displayState != DisplayState.kPvP);
        m_continueButton.SetActive(m_displayState != DisplayState.kPvP);

        switch(m_displayState)
        {
            case DisplayState.kGold:
                DisplayGoldCubes();
                break;
            case DisplayState.kCubes:
                DisplayCubes();
                break;
            case DisplayState.kSummon:
                DisplaySummon();
                break;
            case DisplayState.kGotcha:
                DisplayGotcha();
                break;
            case DisplayState.kSocialCubes:
                DisplaySocialCubes();
                break;
            case DisplayState.kNewHeroes:
                DisplayNewHeroes();
                break;
            case DisplayState.kHeroes:
                DisplayHeroes();
                break;
            case DisplayState.kNewMinions:
                DisplayNewMinions();
                break;
            case DisplayState.kMinions:
                DisplayMinions();
                break;
            case DisplayState.kLevelUp:
                DisplayLevelUp();
                break;
            case DisplayState.kXP:
                DisplayXP();
                break;
            case DisplayState.kSocial:
                DisplaySocial();
                break;
            case DisplayState.kEventRewards:
                DisplayEventRewards();
                break;
            case DisplayState.kEventHeroes:
                DisplayEventHeroes();
                break;
            case DisplayState.kEventTier:
                DisplayEventTiers();
                break;
            case DisplayState.kEventMinions:
                DisplayEventMinions();
                break;
            case DisplayState.kEventMinionTier:
                DisplayEventMinionTiers();
                break;
            case DisplayState.kPvP:
                DisplayPvP(true);
                break;
            // kDone ends the battle at once. CloseWindow here is the override, so it goes through
            // ContinueClicked and CR_MoveNext, which closes after the 0.25 second wait.
            case DisplayState.kDone:
                BridafenGameBoard.s_gameBoard.EndBattle();
                CloseWindow();
                break;
        }
    }

    /// <summary>
    /// Shows the event hero at m_heroIdx from m_eventHeroes. Every entry is shown, not only new
    /// ones. When the index is past the end, it chains on to the next event reward, or to level-up,
    /// social or done.
    /// </summary>
    protected void DisplayEventTiers()
    {
        int tempIdx = m_heroIdx;
        m_heroIdx = -1;
        // The loop body always breaks, so this runs at most once and works like an if on the index
        // bound.
        while (tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes.Count)
        {
            m_heroIdx = tempIdx;
            if(BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes[tempIdx].m_newHero)
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
            // m_newHero is set for any event hero shown. The collection alert is raised only for
            // entries marked new.
            m_newHero = true;
            break;
        }

        // The list is used up. The next state is picked from event reward heroes, event reward
        // minions, event reward IDs, level-up and social hero, in that order, and shown by the
        // Sort below.
        if (m_heroIdx == -1)
        {
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes.Count > 0)
                m_displayState = DisplayState.kEventHeroes;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions.Count > 0)
                m_displayState = DisplayState.kEventMinions;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Count > 0)
                m_displayState = DisplayState.kEventRewards;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)            
                m_displayState = DisplayState.kLevelUp;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
                m_displayState = DisplayState.kSocial;
            else
                m_displayState = DisplayState.kDone;
            Sort();
            // Sets the shared index back to 0 once the chained Sort has returned.
            m_heroIdx = 0;
        }
        else
        {

            m_newHeroDisplay.HeroItem = BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes[m_heroIdx];
            EventHeroEffect(m_newHeroDisplay.gameObject.transform, 100);
            m_newHeroDisplay.SetType(NewHeroDisplay.NewHeroDisplayType.ktier);            
            // The hero grid panel is active for this state, so all pooled entries are hidden and
            // only the tier card shows.
            for (int i = 0 ; i < s_numEntries; i++)
                m_items[i].gameObject.SetActive(false);

            // ContinueClicked is passed as the card's callback, so closing the card moves the
            // sequence on in the same way as the continue button.
            m_newHeroDisplay.Display(ContinueClicked);
        }
    }

    /// <summary>
    /// Shows one event reward hero from m_eventRewardHeroes at m_heroIdx per continue, using the
    /// reward style. When the list is used up it chains on to event rewards, level-up, social or
    /// done. Unlike the tier view, it leaves the pooled entries as they are.
    /// </summary>
    protected void DisplayEventHeroes()
    {
        int tempIdx = m_heroIdx;
        m_heroIdx = -1;
        while (tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes.Count)
        {
            m_heroIdx = tempIdx;
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes[tempIdx].m_newHero)
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
            m_newHero = true;
            break;
        }

        if (m_heroIdx == -1)            
        {
            // Event reward heroes come after tiers in the chain, so only later states are left to
            // choose from here.
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Count > 0)
                m_displayState = DisplayState.kEventRewards;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)
                m_displayState = DisplayState.kLevelUp;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
                m_displayState = DisplayState.kSocial;
            else
                m_displayState = DisplayState.kDone;
            Sort();
            m_heroIdx = 0;
        }
        else
        {
            m_newHeroDisplay.HeroItem = BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes[m_heroIdx];     
            EventHeroEffect(m_newHeroDisplay.transform, 100);
            m_newHeroDisplay.SetType(NewHeroDisplay.NewHeroDisplayType.kreward);
            m_newHeroDisplay.Display(ContinueClicked);
        }
    }

    /// <summary>
    /// Works like DisplayEventTiers but for m_eventMinions and m_minionIdx. After the list it
    /// chains to event reward minions, event rewards, level-up, social or done.
    /// </summary>
    protected void DisplayEventMinionTiers()
    {
        int tempIdx = m_minionIdx;
        m_minionIdx = -1;
        while (tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_eventMinions.Count)
        {
            m_minionIdx = tempIdx;
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventMinions[tempIdx].m_newMinion)
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
            m_newMinion = true;
            break;
        }

        if (m_minionIdx == -1)
        {
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions.Count > 0)
                m_displayState = DisplayState.kEventMinions;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Count > 0)
                m_displayState = DisplayState.kEventRewards;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)
                m_displayState = DisplayState.kLevelUp;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
                m_displayState = DisplayState.kSocial;
            else
                m_displayState = DisplayState.kDone;
            Sort();
            m_minionIdx = 0;
        }
        else
        {

            m_newMinionDisplay.MinionItem = BridafenGlobalVariables.s_globalVariables.Player.m_eventMinions[m_minionIdx];
            EventHeroEffect(m_newMinionDisplay.gameObject.transform, 100);
            m_newMinionDisplay.SetType(NewMinionDisplay.NewMinionDisplayType.kTier);
            for (int i = 0; i < s_numEntries; i++)
                m_items[i].gameObject.SetActive(false);

            m_newMinionDisplay.Display(ContinueClicked);
        }
    }

    /// <summary>
    /// Works like DisplayEventHeroes for m_eventRewardMinions, stepping m_minionIdx once per
    /// continue. Its fallback chain leaves out the minion states.
    /// </summary>
    protected void DisplayEventMinions()
    {
        int tempIdx = m_minionIdx;
        m_minionIdx = -1;
        while (tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions.Count)
        {
            m_minionIdx = tempIdx;
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions[tempIdx].m_newMinion)
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
            m_newMinion = true;
            break;
        }

        if (m_minionIdx == -1)
        {
            if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Count > 0)
                m_displayState = DisplayState.kEventRewards;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)
                m_displayState = DisplayState.kLevelUp;
            else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
                m_displayState = DisplayState.kSocial;
            else
                m_displayState = DisplayState.kDone;
            Sort();
            m_minionIdx = 0;
        }
        else
        {
            m_newMinionDisplay.MinionItem = BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions[m_minionIdx];
            EventHeroEffect(m_newMinionDisplay.transform, 100);
            m_newMinionDisplay.SetType(NewMinionDisplay.NewMinionDisplayType.kReward);
            m_newMinionDisplay.Display(ContinueClicked);
        }
    }
   

    /// <summary>
    /// Adds the points earned this run to the current event's total before the rewards list is
    /// built from that event info. The CR_MoveNext step for kEventRewards resets the list.
    /// </summary>
    protected void DisplayEventRewards()
    {
        BridafenState.Singleton.m_currentEventInfo.m_points.m_points += BridafenGlobalVariables.s_globalVariables.Player.m_eventPoints;
        m_rewardsList.gameObject.SetActive(true);
        m_rewardsList.Setup2(BridafenState.Singleton.m_currentEventInfo);
    }

    /// <summary>
    /// Fills the grid with all loot heroes, then shows a single card for the next hero marked new
    /// at or after m_heroIdx. Example: for loot [A new, B old, C new], index 0 shows A. Continue
    /// moves to 1, the scan skips B and shows C. Continue moves to 3, nothing is found, and the
    /// state becomes kHeroes, which shows the plain grid.
    /// </summary>
    protected void DisplayNewHeroes()
    {
        // The grid is filled first so it is already in place behind the card and when the state
        // drops to kHeroes.
        DisplayHeroes();
        int tempIdx = m_heroIdx;
        m_heroIdx = -1;

        m_gotALabel.text = "You got a Questor!";
        if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 1)
            m_gotALabel.text = "You got Questors!";

        // Scans forward from the index. Heroes not marked new are skipped, so they appear only in
        // the grid.
        for (; tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count; tempIdx++)
        {
            if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes[tempIdx].m_newHero)
            {
                m_heroIdx = tempIdx;
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
                m_newHero = true;
                break;
            }
        }

        // No new hero remains, so the grid-only state is shown. m_heroIdx stays -1 here.
        if (m_heroIdx == -1)
        {
            m_displayState = DisplayState.kHeroes;
            Sort();
        }
        else
        {            
            m_newHeroDisplay.HeroItem = BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes[m_heroIdx];
            m_newHeroDisplay.SetType(NewHeroDisplay.NewHeroDisplayType.knormal);
            m_newHeroDisplay.Display(ContinueClicked);
        }        
    }

    /// <summary>
    /// Binds up to s_numEntries heroes from the given list, or from the player's loot heroes by
    /// default, to the pooled hero entries. It hides the minion entries and the unused hero slots,
    /// then switches to the hero grid. A null source list leaves the display unchanged.
    /// </summary>
    protected void DisplayHeroes(List<CHeroItem> heroList = null)
    {
        List<CHeroItem> actualList = heroList == null ? BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes : heroList;
        if (actualList == null)
            return;

        // Works from a copy, so the list can change after this call without affecting the loop.
        List<CHeroItem> tempHeroList = new List<CHeroItem>(actualList);      

        int i = 0;
        // Both pools share the list panel, so the minion entries are hidden before the hero grid
        // is shown.
        for (i = 0; i < s_numEntries; i++)
            m_minionItems[i].gameObject.SetActive(false);

        // Stops at the pool size. For 15 heroes, entries 0 to 12 are filled and the last two
        // heroes are not shown.
        for (i = 0; i < tempHeroList.Count && i < s_numEntries; i++)
        {
            m_items[i].gameObject.SetActive(true);
            m_items[i].HeroItem = tempHeroList[i];
        }

        for (; i<s_numEntries; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }

        // Only one of the two grids is active at a time. The active one is repositioned so the
        // newly enabled entries get laid out.
        m_gridEx.gameObject.SetActive(true);
        m_gridExMin.gameObject.SetActive(false);
        m_gridEx.currentNumChildren = m_inventoryList.Count;
        m_gridEx.Reposition();
        
        // LateStart is run again so the scroll view and position settle after the reposition.
        StartCoroutine(LateStart());
    }

    /// <summary>
    /// The minion version of DisplayNewHeroes. It fills the minion grid, then shows a card for the
    /// next minion marked new at or after m_minionIdx, or falls back to kMinions when none is left.
    /// </summary>
    protected void DisplayNewMinions()
    {
        DisplayMinions();
        int tempIdx = m_minionIdx;
        m_minionIdx = -1;

        m_gotALabel.text = "You got a Monster!";
        if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 1)
            m_gotALabel.text = "You got Monsters!";

        for (; tempIdx < BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count; tempIdx++)
        {
            if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions[tempIdx].m_newMinion)
            {
                m_minionIdx = tempIdx;
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kCollection, true);
                m_newMinion = true;
                break;
            }
        }

        if (m_minionIdx == -1)
        {
            m_displayState = DisplayState.kMinions;
            Sort();
        }
        else
        {
            m_newMinionDisplay.MinionItem = BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions[m_minionIdx];
            m_newMinionDisplay.SetType(NewMinionDisplay.NewMinionDisplayType.kNormal);
            m_newMinionDisplay.Display(ContinueClicked);
        }
    }

    /// <summary>
    /// The minion version of DisplayHeroes. It hides the hero entries, binds up to s_numEntries
    /// minions from the given list or from the player's loot minions, and switches to the minion
    /// grid.
    /// </summary>
    protected void DisplayMinions(List<CMinionItem> minionList = null)
    {
        List<CMinionItem> actualList = minionList == null ? BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions : minionList;
        if (actualList == null)
            return;

        List<CMinionItem> tempHeroList = new List<CMinionItem>(actualList);

        int i = 0;
        for (i = 0; i < s_numEntries; i++)
            m_items[i].gameObject.SetActive(false);

        for (i = 0; i < tempHeroList.Count && i < s_numEntries; i++)
        {
            m_minionItems[i].gameObject.SetActive(true);
            m_minionItems[i].MinionItem = tempHeroList[i];            
        }

        for (; i < s_numEntries; i++)
        {
            m_minionItems[i].gameObject.SetActive(false);
        }

        m_gridEx.gameObject.SetActive(false);
        m_gridExMin.gameObject.SetActive(true);
        m_gridExMin.currentNumChildren = m_minionInvList.Count;        
        m_gridExMin.Reposition();

        StartCoroutine(LateStart());
    }

    /// <summary>
    /// Restarts the title-banner particles. Any banner system still running is killed first. A new
    /// level-up system is then created on the banner and given the segment data, so particles come
    /// from the banner segments. Nothing is created when Initialize found no segments.
    /// </summary>
    public void BannerEffect()
    {
        if (m_bannerSystemPointer.m_system != null)
        {
            m_bannerSystemPointer.m_system.StopAndKillParticles();
        }

        if (m_particleSegmentData!=null)
        {
            ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                    BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_levelUpParticleSystem,
                                    m_bannerSystemPointer,
                                    m_titleBanner.transform,
                                    Vector3.zero,
                                    m_panel,
                                    8,
                                    0);
        

            // The segment data is set on the system the manager just stored in the pointer, so the
            // create call has to come first.
            m_bannerSystemPointer.m_system.m_segmentData = m_particleSegmentData;
        }
    }

    /// <summary>
    /// Plays the level-up particles on the given sprite, one depth above it so they draw over it.
    /// Any earlier active effect is replaced.
    /// </summary>
    public void LevelUpEffect(UISprite sprite)
    {
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_levelUpParticleSystem,
                                m_activeSystemPointer,
                                sprite.transform,
                                Vector3.zero,
                                m_panel,
                                sprite.depth + 1,
                                0);
    }

    /// <summary>
    /// The same as LevelUpEffect but with a caller-chosen parent and depth. The event displays pass
    /// 100 so the effect draws above the hero or minion card.
    /// </summary>
    public void EventHeroEffect(Transform t, int depth)
    {
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }            

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_levelUpParticleSystem,
                                m_activeSystemPointer,
                                t,
                                Vector3.zero,
                                m_panel,
                                depth,
                                0);        
    }


    /// <summary>
    /// Shows the cube reward count with the blue cube icon and plays the earned effect one depth
    /// below the icon, so the particles sit behind it.
    /// </summary>
    protected void DisplayCubes()
    {
        m_itemMsg.text = IdolLanguage.Get("rp.code.dispCubes");
        // "{0:n0}" adds group separators and no decimals. For example, 12345 shows as "12,345"
        // under an English culture.
        m_numItems.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward);
        m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
        m_itemSprite.spriteName = "icon_cube_blue_large";
        m_itemSprite.MakePixelPerfect();

        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        // Depth is the icon depth minus 1, so for an icon at depth 10 the particles draw at 9,
        // behind it.
        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem,
                                m_activeSystemPointer,
                                m_itemSprite.transform,
                                Vector3.zero,
                                m_panel,
                                m_itemSprite.depth - 1,
                                0);
    }    

    /// <summary>
    /// Same layout as DisplayCubes, showing the gold reward count and the gold cube icon.
    /// </summary>
    protected void DisplayGoldCubes()
    {
        m_itemMsg.text = IdolLanguage.Get("rp.code.dispGold");
        m_numItems.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_goldReward);
        m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
        m_itemSprite.spriteName = "icon_cube_gold_large";
        m_itemSprite.MakePixelPerfect();

        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem,
                                m_activeSystemPointer,
                                m_itemSprite.transform,
                                Vector3.zero,
                                m_panel,
                                m_itemSprite.depth - 1,
                                0);
    }

    /// <summary>
    /// Shows the summon reward count and icon with the earned effect. It then checks whether the
    /// player can now afford any recruit and, if so, sets the recruiter alert.
    /// </summary>
    protected void DisplaySummon()
    {
        // The plural message is used only for counts above 1, so a count of exactly 1 uses the
        // singular key.
        if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 1)
            m_itemMsg.text = IdolLanguage.Get("rp.code.dispSummons");
        else
            m_itemMsg.text = IdolLanguage.Get("rp.code.dispSummon");

        m_numItems.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_summonReward);
        m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
        m_itemSprite.spriteName = "icon_cube_summon_large";
        m_itemSprite.MakePixelPerfect();      

        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();            
        }

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem,
                                m_activeSystemPointer,
                                m_itemSprite.transform,
                                Vector3.zero,
                                m_panel,
                                m_itemSprite.depth - 1,
                                0);

        // Finds the cheapest social-cube and summon-cube recruit cost in the table. Example:
        // social costs 50 and 30 and a summon cost of 5 give mins of 30 and 5. A cost type with no
        // entries stays at int.MaxValue, which no balance below that value reaches.
        List<DatabaseObject> recruitTable = StaticDatatableManager.Singleton.GetTable("RecruiterTable");     
        RecruiterLoot loot = null;
        int minSocialCost = int.MaxValue;
        int minRareCost = int.MaxValue;
        for (int i = 0; i < recruitTable.Count; i++)
        {
            loot = recruitTable[i] as RecruiterLoot;
            if (loot.m_costType == RecruiterLoot.RecruiterCostType.kSocialCube)
            {
                minSocialCost = Mathf.Min(minSocialCost, loot.m_cost);
            }

            if (loot.m_costType == RecruiterLoot.RecruiterCostType.kSummonCube)            
            {
                minRareCost = Mathf.Min(minRareCost, loot.m_cost);
            }            
        }

        // Raises the alert when either currency balance reaches its cheapest cost, for example 35
        // social against a minimum of 30. Nothing here clears it.
        if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int)eCurrencyType.kSocial) >= minSocialCost ||
            BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int)eCurrencyType.kSummon) >= minRareCost)        
            BridafenGlobalVariables.s_globalVariables.m_showRecruiterAlert = true;        
    }


    /// <summary>
    /// Shows the token reward at m_gotchaIdx in m_lootGotcha: its count and an icon picked by its
    /// display ID. CR_MoveNext moves the index forward, so each entry gets its own screen.
    /// </summary>
    protected void DisplayGotcha()
    {        
        // Needs m_gotchaIdx to be within m_lootGotcha. Reset sets it to 0, and CR_MoveNext leaves
        // the state before it reaches Count.
        m_numItems.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha[m_gotchaIdx].m_num);
        m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
        int dispID = BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha[m_gotchaIdx].m_displayID;

        // A display ID not matched below keeps whatever sprite name the icon had from the previous
        // screen.
        switch (dispID)
        {
            case (int)BridafenStaticDatableObject.ContentPackType.ECOMMON:
                m_itemSprite.spriteName = "CubeCommon";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.ESOCIAL:
                m_itemSprite.spriteName = "CubeSocial";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.ERARE:
                m_itemSprite.spriteName = "CubeRare";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.ESKELETON:
                m_itemSprite.spriteName = "CubeSkeleton";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.EGOBLIN:
                m_itemSprite.spriteName = "CubeGoblins";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.EUNDEAD:
                m_itemSprite.spriteName = "CubeUndead";
                break;
            case (int)BridafenStaticDatableObject.ContentPackType.EIMPERIAL:
                m_itemSprite.spriteName = "CubeImperials";
                break;
        }

        m_itemSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Shows the social coin count with the social cube icon and the earned effect behind it.
    /// Unlike DisplaySocial, it shows no friend details.
    /// </summary>
    protected void DisplaySocialCubes()
    {
        m_itemMsg.text = IdolLanguage.Get("rp.code.dispSocial");
        m_numItems.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins);
        m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
        m_itemSprite.spriteName = "icon_cube_social_medium";
        m_itemSprite.MakePixelPerfect();

        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem,
                                m_activeSystemPointer,
                                m_itemSprite.transform,
                                Vector3.zero,
                                m_panel,
                                m_itemSprite.depth - 1,
                                0);               
    }

    /// <summary>
    /// Runs the level-up panel's own display, then puts the level-up particles on its title sprite.
    /// </summary>
    protected void DisplayLevelUp()
    {
        m_levelUpDisplay.LevelUp();        
        LevelUpEffect(m_levelUpDisplay.m_titleSprite);
    }

    /// <summary>
    /// Passes the XP earned this run and the player's stored XP to the XP panel, which got its
    /// back-reference to this popup in Start.
    /// </summary>
    protected void DisplayXP()
    {
        m_XPDisplay.Display(    BridafenGlobalVariables.s_globalVariables.Player.m_earnedXP, 
                                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_xp);
    }

    /// <summary>
    /// The only state display reached from outside. Sort calls it with true for the pre-server
    /// view. Passing false shows the post-server results. Both stop the running effects first.
    /// </summary>
    public void DisplayPvP(bool preServerUpdate)
    {
        StopEffect();
        if(preServerUpdate)
            m_pvp.DisplayPreServer();
        else
            m_pvp.DisplayPostServer();
    }

    /// <summary>
    /// Shows the social hero met this run with the social coin count and an effect behind the
    /// social cube icon. It sets up the friend-request button and runs the same recruiter
    /// affordability check as DisplaySummon.
    /// </summary>
    protected void DisplaySocial()
    {       
        m_socialDisplay.m_socialPoints.text = BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins.ToString();
        m_socialDisplay.Friend = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero as CSocialItem;
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
                                BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem,
                                m_activeSystemPointer,
                                m_socialCubeSprite.transform,
                                Vector3.zero,
                                m_panel,
                                m_socialCubeSprite.depth - 1,
                                0);

        // The request button is shown only when m_friendID is -1.
        m_socialDisplay.m_friendRequest.gameObject.SetActive(m_socialDisplay.Friend.m_friendID == -1);
        // The benefit panel needs both conditions: m_friendID of -1 and no request sent yet.
        m_benefit.SetActive(!m_socialDisplay.Friend.m_requestSent && m_socialDisplay.Friend.m_friendID == -1);
        if (m_socialDisplay.Friend.m_requestSent)
        {
            m_socialDisplay.m_friendRequest.isEnabled = false;
            m_socialDisplay.m_requestLabel.text = IdolLanguage.Get("rp.code.sent");
        }
        else
        {
            m_socialDisplay.m_friendRequest.isEnabled = true;
            m_socialDisplay.m_requestLabel.text = IdolLanguage.Get("rp.code.fr");
        }

        // Same cheapest-cost scan as in DisplaySummon. The alert is set if either balance reaches
        // its minimum.
        List<DatabaseObject> recruitTable = StaticDatatableManager.Singleton.GetTable("RecruiterTable");     
        RecruiterLoot loot = null;
        int minSocialCost = int.MaxValue;
        int minRareCost = int.MaxValue;
        for (int i = 0; i < recruitTable.Count; i++)
        {
            loot = recruitTable[i] as RecruiterLoot;
            if (loot.m_costType == RecruiterLoot.RecruiterCostType.kSocialCube)
            {
                minSocialCost = Mathf.Min(minSocialCost, loot.m_cost);
            }

            if (loot.m_costType == RecruiterLoot.RecruiterCostType.kSummonCube)
            {
                minRareCost = Mathf.Min(minRareCost, loot.m_cost);
            }     
        }

        if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int)eCurrencyType.kSocial) >= minSocialCost ||
            BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int)eCurrencyType.kSummon) >= minRareCost)        
            BridafenGlobalVariables.s_globalVariables.m_showRecruiterAlert = true;        
    }

    /// <summary>
    /// Kills both the banner and the active particle systems, if they exist. It is called on close
    /// and before PvP, whose panel hides the shared background.
    /// </summary>
    public void StopEffect()
    {       
        if (m_bannerSystemPointer.m_system != null)
        {
            m_bannerSystemPointer.m_system.StopAndKillParticles();
        }

        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
    }

    /// <summary>
    /// Clears the new-hero and new-minion flags from any earlier run, starts the banner effect,
    /// then calls Reset to pick and show the first state.
    /// </summary>
    public override void OnOpen()
    {
        base.OnOpen();
        m_newHero = false;
        m_newMinion = false;
        // The banner starts before Reset because Reset may reach kDone and begin closing straight
        // away.
        BannerEffect();
        Reset();
    }

    /// <summary>
    /// Stops all effects, empties the inventory lists and closes the base window. It also closes
    /// the separate "ScreenBlocker" window.
    /// </summary>
    public override void Close()
    {         
        StopEffect();
        m_inventoryList.Clear();
        m_minionInvList.Clear();
        base.Close();
        // Set back after the base close so the next opening defaults to the level-reward chain
        // unless a caller clears it again.
        m_levelRewards = true;
        CWindowManager.Singleton.CloseWindow("ScreenBlocker");
    }

    public void ButtonClicked()
    {
        
    }        
    
    /// <summary>
    /// Called while either grid is dragged. Each visible grid transform at position i is bound to
    /// list entry i and enabled. This covers the hero grid from m_inventoryList and then the minion
    /// grid from m_minionInvList.
    /// </summary>
    protected void RefreshItems()
    {
        Transform[] currentItems = m_gridEx.m_currentItems;

        int i;

        if (currentItems != null && currentItems.Length != 0)
        {
            // currentItems is indexed by list position, so grid transform i always shows list
            // entry i.
            for (i = 0; i < m_inventoryList.Count; i++)
            {
                if (currentItems[i] != null)
                {
                    InventoryItem temp = currentItems[i].gameObject.GetComponent<InventoryItem>();
                    if (temp != null)
                    {
                        // The bound item is replaced only when it changed, so entries that already
                        // show the right item are not refreshed during a drag.
                        if (temp.HeroItem != m_inventoryList[i])
                            temp.HeroItem = m_inventoryList[i];

                        temp.gameObject.SetActive(true);
                    }
                }
            }
        }

        // The minion grid is handled on its own. The early return skips only the minion pass,
        // because the hero pass has already run.
        currentItems = m_gridExMin.m_currentItems;
        if (currentItems == null || currentItems.Length == 0)
            return;

        for (i = 0; i < m_minionInvList.Count; i++)
        {
            if (currentItems[i] != null)
            {
                MinionInvItem temp = currentItems[i].gameObject.GetComponent<MinionInvItem>();
                if (temp != null)
                {
                    if (temp.MinionItem != m_minionInvList[i])
                        temp.MinionItem = m_minionInvList[i];

                    temp.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Moves the sequence on from the continue button, a card callback or the CloseWindow override.
    /// For kPvP it first tells the game-board UI. Then it hides the top area, except on new-hero
    /// screens, and starts CR_MoveNext.
    /// </summary>
    public virtual void ContinueClicked()
    {
        if (m_displayState == DisplayState.kPvP)
            BridafenGameboardUi.Singleton().GameOverContinueClicked();
            
        // On kNewHeroes the top area stays visible, so the "You got" label doesn't blink between
        // successive hero cards.
        if(m_displayState != DisplayState.kNewHeroes)
            m_top.SetActive(false);
        
        StartCoroutine(CR_MoveNext());        
    }

    /// <summary>
    /// Any request to close is turned into a continue, so the sequence runs to kDone before the
    /// window is really closed.
    /// </summary>
    public override void CloseWindow()
    {
        ContinueClicked();
    }


    /// <summary>
    /// Closes the window straight away, skipping the sequence.
    /// </summary>
    protected void ReallyCloseWindow()
    {
        base.CloseWindow();        
    }

    /// <summary>
    /// Kills the active effect, waits a quarter second, then restores the top area and picks the
    /// next state from the current one. If the result is not kDone it calls Sort. At kDone it may
    /// open the rating popup. Otherwise it closes the window, and it ends the battle too when this
    /// was a level-reward run.
    /// </summary>
    protected virtual IEnumerator CR_MoveNext()
    {        
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();            
        }

        // The 0.25 second pause gives time between screens while the top area is hidden by
        // ContinueClicked.
        yield return new WaitForSeconds(0.25f);        
        m_top.SetActive(true);
        
        // States that step through lists keep their state and only move their index, so the next
        // Sort shows the next item. The Display method switches state once the list runs out.
        switch(m_displayState)
        {
            // In the transitions below, social cubes are offered only when m_levelRewards is
            // false. On level-reward runs that screen is left out, and social rewards come through
            // kSocial.
            case DisplayState.kGold:
                if (BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
                    m_displayState = DisplayState.kCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                    m_displayState = DisplayState.kGotcha;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins > 0 && !m_levelRewards)
                    m_displayState = DisplayState.kSocialCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            case DisplayState.kCubes:
                if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                    m_displayState = DisplayState.kGotcha;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins > 0 && !m_levelRewards)
                    m_displayState = DisplayState.kSocialCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            case DisplayState.kSummon:
                if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                    m_displayState = DisplayState.kGotcha;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins > 0 && !m_levelRewards)
                    m_displayState = DisplayState.kSocialCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            // Stays in kGotcha until every entry in m_lootGotcha has been shown. For three entries
            // that means indices 0, 1 and 2, and the state moves on when the index reaches 3.
            case DisplayState.kGotcha:
                m_gotchaIdx++;
                if (m_gotchaIdx >= BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha.Count)
                {                        
                    if (BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins > 0 && !m_levelRewards)
                        m_displayState = DisplayState.kSocialCubes;
                    else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                        m_displayState = DisplayState.kNewHeroes;
                    else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                        m_displayState = DisplayState.kNewMinions;
                    else
                        m_displayState = DisplayState.kDone;
                }
                break;
            case DisplayState.kSocialCubes:
                if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;
                else
                    m_displayState = DisplayState.kDone;
                break;
            // The state stays kNewHeroes. DisplayNewHeroes looks for the next new hero from the
            // moved index, or falls back to the hero grid.
            case DisplayState.kNewHeroes:
                m_heroIdx += 1;
                break;
            // Reached only after no new hero was left. Minions come next and the grid state ends
            // the loot part.
            case DisplayState.kHeroes:
                if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;
                else
                    m_displayState = DisplayState.kDone;
                break;
            case DisplayState.kNewMinions:
                m_minionIdx += 1;
                break;
            case DisplayState.kMinions:
                m_displayState = DisplayState.kDone;                
                break;
            case DisplayState.kLevelUp:                
                if(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)                
                    m_displayState = DisplayState.kSocial;                 
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
                    m_displayState = DisplayState.kCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                    m_displayState = DisplayState.kGotcha;     
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            case DisplayState.kSocial:
                if(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
                    m_displayState = DisplayState.kCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
                    m_displayState = DisplayState.kGotcha;       
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            // This chain sets the full order for a level-reward run: event tiers, event reward
            // heroes, event reward minions, event rewards, level-up, social, cubes, summon,
            // tokens, new heroes, new minions, done. The later states take up the chain from their
            // own position.
            case DisplayState.kXP:                
                if(BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes.Count > 0)
                    m_displayState = DisplayState.kEventTier;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes.Count > 0)                
                    m_displayState = DisplayState.kEventHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardMinions.Count > 0)
                    m_displayState = DisplayState.kEventMinions;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Count > 0)
                    m_displayState = DisplayState.kEventRewards;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)
                    m_displayState = DisplayState.kLevelUp;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)                
                    m_displayState = DisplayState.kSocial; 
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)                     
                    m_displayState = DisplayState.kCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)                
                    m_displayState = DisplayState.kGotcha;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
            // PvP is shown before XP. The banner effect is restarted here because StopEffect
            // cleared it when the PvP panel was shown.
            case DisplayState.kPvP:
                BannerEffect();
                m_displayState = DisplayState.kXP;
                break;
            // Moving the index forward is enough, since DisplayEventTiers checks the bound and
            // chains on once the list is used up.
            case DisplayState.kEventTier:
                m_heroIdx += 1;
                break;
            case DisplayState.kEventMinionTier:
                m_minionIdx += 1;
                break;
            case DisplayState.kEventHeroes:
                m_heroIdx += 1;
                break;
            case DisplayState.kEventMinions:
                m_minionIdx += 1;
                break;
            // The rewards list is reset before the state changes, so its entries are cleared
            // before the next panel shows.
            case DisplayState.kEventRewards:
                m_rewardsList.Reset();
                if (BridafenGlobalVariables.s_globalVariables.Player.m_levelUp != 0)                
                    m_displayState = DisplayState.kLevelUp;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
                    m_displayState = DisplayState.kSocial;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)                
                    m_displayState = DisplayState.kCubes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_summonReward > 0)
                    m_displayState = DisplayState.kSummon;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)                
                    m_displayState = DisplayState.kGotcha;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                    m_displayState = DisplayState.kNewHeroes;
                else if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                    m_displayState = DisplayState.kNewMinions;   
                else 
                    m_displayState = DisplayState.kDone;
                break;
        }

        // At kDone the window either hands over to the rating popup or closes.
        if(m_displayState != DisplayState.kDone)
            Sort();
        else
        {           
            // Both preferences have defaults. A missing "rateus" counts as 1, which allows the
            // prompt.
            int rateus = PlayerPrefs.GetInt("rateus", 1);            
            // With no stored time, the default is now minus three days. dt plus one day is then
            // two days ago, which is before now, so a missing value passes the one-day check.
            DateTime dt = System.Convert.ToDateTime(PlayerPrefs.GetString("rate-time", System.DateTime.Now.AddDays(-3).ToString()));
            bool flawless = false;
            // The flawless result comes from the current map spot and the level ID cast to a stage
            // difficulty. Without a map spot there is no level to judge, and the new-item flags
            // are cleared too, so the rating popup cannot open.
            if (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null)
            {
                flawless = BridafenGameBoard.s_gameBoard.m_currentMapSpot.ClearedLevel((CreepWaves.StageDifficulty)BridafenGameBoard.s_gameBoard.m_levelID);
            }
            else
            {
                m_newHero = false;
                m_newMinion = false;
            }
            // The rating popup needs four things: the map flag set on the game board, "rateus"
            // equal to 1, a stored time more than a day old, and a new hero, a new minion or a
            // flawless clear.
            if(BridafenGameBoard.s_gameBoard.m_rateUsMapspot && rateus == 1 && dt.AddDays(1) < System.DateTime.Now)
            {
                if(m_newHero || m_newMinion|| flawless)
                {
                    CWindowManager.Singleton.OpenWindow("RatePopup");
                    // Leaves the coroutine without closing this window or ending the battle.
                    // RateUs does both later.
                    yield break;
                }
            }

            // m_levelRewards is copied before the base close, so the end-battle decision uses this
            // run's value and not the default that Close puts back.
            bool lr = m_levelRewards;            
            base.CloseWindow();
            if(lr)
                BridafenGameBoard.s_gameBoard.EndBattle();
            
        }        
    }    

    /// <summary>
    /// Finishes the close that CR_MoveNext skipped when it opened the rating popup. It closes the
    /// base window and ends the battle for level-reward runs, with the flag captured first for the
    /// same reason.
    /// </summary>
    public void RateUs()
    {
        bool lr = m_levelRewards;
        base.CloseWindow();
        if (lr)
            BridafenGameBoard.s_gameBoard.EndBattle();
    }

    /// <summary>
    /// Sends the friend request for the hero on the social panel as a coroutine and passes
    /// CallbackFunc to be called when it completes.
    /// </summary>
    public void SendFriendRequest()
    {
        StartCoroutine(BridafenGameFlow.Singleton.CR_SendRequest(m_socialDisplay.m_friend.HeroItem as CSocialItem, m_socialDisplay.m_friend, CallbackFunc));
    }

    /// <summary>
    /// Whatever the success value, the request button is disabled and its label shows the "sent"
    /// text, the same state DisplaySocial shows for a request already sent.
    /// </summary>
    public void CallbackFunc(bool success)
    {
        m_socialDisplay.m_friendRequest.isEnabled = false;
        
        m_socialDisplay.m_requestLabel.text = IdolLanguage.Get("rp.code.sent");

    }

}
