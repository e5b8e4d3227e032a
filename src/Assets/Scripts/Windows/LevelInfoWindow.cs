/*
 * Shows one map spot in a modal window: its title, high score, preview image, three difficulty
 * panels, affinity icon, current deck and a friends leaderboard. The static s_mapSpot must be set
 * before Open, which does nothing without it. Open loads four shared data tables once, fills the
 * window through SetupInfo, then names the player's own leaderboard entry in Initialize. SetupInfo
 * asks for the level leaderboard; the LBUpdated callback caches the friend scores, and LBSort
 * filters them by the shown difficulty, ranks them, trims them to a window around the player and
 * fills the item slots. Clicking a difficulty runs CheckLevelReqs, which either shows a blocking
 * dialog or goes to SelectSocial, which hands leaderboard data to the game board and opens the
 * social window.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LevelInfoWindow : CModalWindow
{
    /// <summary>
    /// Which difficulty the leaderboard shows; stepped one level at a time by the easier and harder
    /// buttons.
    /// </summary>
    private enum LeaderboardDifficulty { kEasy = 0, kMed, kHard };
    /// <summary>
    /// LBSort's trimming never leaves more than six entries (top three plus player-1, player and
    /// player+1), so every kept entry gets a slot.
    /// </summary>
    protected const int c_leaderboardNumEntries = 6;

    public UIWebImage m_levelWebImage;
	public UILabel	m_highScore;
	public UILabel	m_levelName;
    public Texture2D m_loadingImage;
    public UILabel m_levelInfo;

    public UILabel m_leaderboardLabel;

    public UILabel m_leaderboardDifficultyLabel;

    public UIButton m_leaderboardEasierButton;

    public UIButton m_leaderboardHarderButton;

    public LeaderboardItem[] m_leaderboardItems = new LeaderboardItem[c_leaderboardNumEntries];

    /// <summary>
    /// Index 0 is easy, 1 medium and 2 hard, matching the Setup calls in SetupInfo.
    /// </summary>
    public LevelDifficultyUI[] m_difficulties = new LevelDifficultyUI[3];
    /// <summary>
    /// Spot in the same province whose number is one less than s_mapSpot's; null for a province's
    /// first spot.
    /// </summary>
    private RalveZo.MapSpot m_prevSpot;
    /// <summary>
    /// Shared across instances and set by whoever opens the window; Restart clears it.
    /// </summary>
    public static RalveZo.MapSpot s_mapSpot = null;
    public GameObject m_noAffinity;
    public UISprite m_affinityIcon;
    public TeamSelection m_teamSelection;

    public UILabel m_currentDeckName;

    /// <summary>
    /// Clears the spot and the cached tables, so the next Open stays closed until a spot is set and
    /// reloads all four tables.
    /// </summary>
    public static void Restart()
    {
        s_mapSpot = null;
        s_rewardDescs = null;
        s_heroLoot = null;
        s_gotchaLoot = null;
        s_summonLoot = null;
    }

    public override void Open()
    {
        // Without a spot the base window is never opened, so nothing below runs.
        if (s_mapSpot == null){
            return;
        }
        base.Open();
        // Each table is loaded only while its static is null, so it survives later opens until
        // Restart.
        if (s_rewardDescs == null)
            s_rewardDescs = StaticDatatableManager.Singleton.GetTable("RewardDesc");
        if (s_heroLoot == null)
            s_heroLoot = StaticDatatableManager.Singleton.GetTable("HeroLootTable");
        if (s_gotchaLoot == null)
            s_gotchaLoot = StaticDatatableManager.Singleton.GetTable("GotchaLootTable");
        if (s_summonLoot == null)
            s_summonLoot = StaticDatatableManager.Singleton.GetTable("SummonLootTable");
        SetupInfo();
		Initialize();
    }

    public void SetupInfo()
    {
        // The province definition is looked up by the province number converted to a string key.
        CollectionDef province = (CollectionDef)StaticDatatableManager.Singleton.GeTableObjPtr("CollectionDef", s_mapSpot.m_provinceNumber.ToString());
        // The spot number is passed one-based, so spot 0 is shown as 1.
        m_levelName.text = string.Format(IdolLanguage.Get("liw.setup.title"), province.m_title, s_mapSpot.m_mapSpotNum + 1);


        if (m_highScore != null)
        {
            // Shifting right by 3 drops the flag's low three bits before display, e.g. 83 >> 3 =
            // 10; "N0" adds group separators and no decimals.
            m_highScore.text = (s_mapSpot.m_highScoreFlag.GetInt() >> 3).ToString("N0");
        }

        // An empty or null path skips loading, leaving the web image as it was.
        if (!string.IsNullOrEmpty(s_mapSpot.m_previewImage))
        {
		  WebImageManager.Singleton.LoadImage(s_mapSpot.m_previewImage, m_levelWebImage, m_loadingImage);
        }

        SetupPrevSpot();

        bool cheated = BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls;
        // Each flag is set when that difficulty has no reward, or, unless the unlock cheat is on,
        // when the previous spot's matching win flag is false; medium and hard are also flagged
        // while the province has not unlocked them. Example: the first spot in a province has no
        // previous spot, so its easy flag depends only on the reward being present.
        bool easy = (s_mapSpot.m_levelRewardEasy == null) || (!cheated && m_prevSpot != null && !m_prevSpot.m_winEasyFlag.GetBool());
        bool med;
        bool hard;
        med = (s_mapSpot.m_levelRewardMed == null) || (!cheated && (!BridafenGameBoard.s_gameBoard.m_provinceMedUnlocked[s_mapSpot.m_provinceNumber] || (m_prevSpot != null && !m_prevSpot.m_winMedFlag.GetBool())));
        hard = (s_mapSpot.m_levelRewardHard == null) || (!cheated && (!BridafenGameBoard.s_gameBoard.m_provinceHardUnlocked[s_mapSpot.m_provinceNumber] || (m_prevSpot != null && !m_prevSpot.m_winHardFlag.GetBool())));

        // The spot's own win flag for each difficulty goes along with its lock flag and reward.
        m_difficulties[0].Setup(easy, s_mapSpot.m_levelRewardEasy, s_mapSpot.m_winEasyFlag.GetBool());
        m_difficulties[1].Setup(med, s_mapSpot.m_levelRewardMed, s_mapSpot.m_winMedFlag.GetBool());
        m_difficulties[2].Setup(hard, s_mapSpot.m_levelRewardHard, s_mapSpot.m_winHardFlag.GetBool());

        if (m_levelInfo != null)
        {
            // The info text comes only from the easy reward; with no key the label is blanked.
            if (s_mapSpot.m_levelRewardEasy != null && s_mapSpot.m_levelRewardEasy.m_levelInfoKey != null)
            {
                m_levelInfo.text = IdolLanguage.Get(s_mapSpot.m_levelRewardEasy.m_levelInfoKey);
            }
            else
            {
                m_levelInfo.text = string.Empty;
            }
        }

        DebugConsole.Log("Asking for LB for " + s_mapSpot.m_mapSpotNum.ToString());
        // The result arrives later through LBUpdated, so the leaderboard stays as it is until
        // then.
        BridafenGameFlow.Singleton.GetLevelLB(s_mapSpot, LBUpdated);

        // The leaderboard view always restarts on easy, with only the harder button enabled.
        m_leaderboardDifficultyState = LeaderboardDifficulty.kEasy;
        m_leaderboardEasierButton.isEnabled = false;
        m_leaderboardHarderButton.isEnabled = true;
        m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.easy");
        // The reward ID is parsed to an int because LBSort compares it with each score's level
        // number; when there is no easy reward or parsing fails it becomes -1.
        bool gotLvlRewardID = s_mapSpot.m_levelRewardEasy != null && Int32.TryParse(s_mapSpot.m_levelRewardEasy.ID, out m_leaderboardDifficultyID);
        if (!gotLvlRewardID){
            m_leaderboardDifficultyID = -1;
            DebugConsole.LogError("Error getting level reward ID for mapspot");
        }
        m_leaderboardLabel.text = IdolLanguage.Get("liw.ui.leaderboard");

        // The name is empty when there is no easy reward, which shows the no-affinity object
        // instead of the icon.
        string affinityName = s_mapSpot.m_levelRewardEasy != null ? StatData.GetSmallAffinitySpriteName(StatData.GetAffinity(s_mapSpot.m_levelRewardEasy.m_monsterAffinityStr)) : String.Empty;

        if (affinityName != String.Empty)
        {
            m_affinityIcon.gameObject.SetActive(true);
            m_noAffinity.gameObject.SetActive(false);
            CUtilFunctions.SetSprite(m_affinityIcon, affinityName, true);
        }
        else
        {
            m_affinityIcon.gameObject.SetActive(false);
            m_noAffinity.gameObject.SetActive(true);
        }

        // The deck label shows the player's current deck and team selection starts hidden.
        m_currentDeckName.text = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck.m_deckName;
        m_teamSelection.gameObject.SetActive(false);
    }

    /// <summary>
    /// Heroes are set up before the panel is shown.
    /// </summary>
    public void OpenTeamSelection()
    {
        m_teamSelection.SetupHeroes();
        m_teamSelection.gameObject.SetActive(true);
    }

    /// <summary>
    /// Whatever deck the selection panel holds becomes the player's current deck.
    /// </summary>
    public void CloseTeamSelection()
    {
        m_teamSelection.gameObject.SetActive(false);
        BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck = m_teamSelection.CurrentDeck;
    }

    /// <summary>
    /// Looks up the cached leaderboard for this spot; null clears the score list so LBSort and
    /// GameboardLBSort both return without doing anything.
    /// </summary>
    public void LBUpdated()
    {
        FBLevelLB lb = BridafenGameFlow.Singleton.FindLevelLB(s_mapSpot);
        if (lb == null)
        {
            DebugConsole.Log("LB Update error "+s_mapSpot.m_mapSpotNum.ToString());
            m_leaderboardFacebookEntries = null;
        } else {
            m_leaderboardFacebookEntries = lb.m_scores;
            LBSort();
        }
    }

    /// <summary>
    /// Rebuilds the shown leaderboard from the cached scores for m_leaderboardDifficultyID; it does
    /// not request new data, so the difficulty buttons call it directly.
    /// </summary>
    public void LBSort()
    {
        if(m_leaderboardFacebookEntries == null){
            return;
        }

        // The list may be the trimmed sublist from a previous call; clearing it and refilling from
        // the cache starts over each time.
        m_leaderboardEntries.Clear();

        foreach(FBFriendScore score in m_leaderboardFacebookEntries){

            if (score.m_level == m_leaderboardDifficultyID)
            {
                // The player's own score goes into the shared m_leaderboardPlayerEntry rather than
                // a new entry, so later reference checks can find it.
                if(score.m_playerID == IMGameFace.m_account.PlayerID){
                    m_leaderboardPlayerEntry.m_score = score.m_score;
                    m_leaderboardPlayerEntry.m_rank = 0;
                    m_leaderboardEntries.Add(m_leaderboardPlayerEntry);
                }else{
                    // Rank 0 is a placeholder; real ranks are set after sorting.
                    m_leaderboardEntries.Add(new LeaderboardEntry(score, 0));
                }
            }
        }

        // LeaderboardEntry does not override equality, so Contains checks for this exact object; a
        // player with no score here is added with score 0 and always appears.
        if(!m_leaderboardEntries.Contains(m_leaderboardPlayerEntry)){
            m_leaderboardPlayerEntry.m_score = 0;
            m_leaderboardPlayerEntry.m_rank = 0;
            m_leaderboardEntries.Add(m_leaderboardPlayerEntry);
        }

        // Sorts by score, highest first; List.Sort is not stable, so equal scores may end up in
        // any order.
        m_leaderboardEntries.Sort(delegate(LeaderboardEntry a, LeaderboardEntry b)
                {
                    return b.m_score.CompareTo(a.m_score);
                });

        for (int i = 0; i < m_leaderboardEntries.Count; i++ )
        {
            // Ranks are one-based positions in the sorted list, so ties get different ranks.
            m_leaderboardEntries[i].m_rank = i + 1;
        }

        //find your index in m_leaderboardEntries
        m_leaderboardPlayerIdx = m_leaderboardEntries.FindIndex(x => x == m_leaderboardPlayerEntry);

        //Determine which entries should be sent to gameboard
        if (m_leaderboardPlayerIdx >= 0)
        {
            // The player index is never below 0 because the player entry was added above. Example:
            // 10 entries with the player at index 6 keep indices 0-2 plus 5, 6 and 7, shown as
            // ranks 1, 2, 3, 6, 7, 8; a player at index 9 keeps 0-2 plus 8 and 9 only, since there
            // is no next entry.
            switch (m_leaderboardPlayerIdx)
            {
                // A player in the top two already appears in the top three.
                case 0:
                case 1:
                //top 3
                    if (m_leaderboardEntries.Count >= 3)
                    {
                        m_leaderboardEntries = m_leaderboardEntries.GetRange(0, 3);
                    }
                    break;
                // A player at index 2 also gets the entry below them.
                case 2:
                    //top 4
                    if (m_leaderboardEntries.Count >= 4)
                    {
                        m_leaderboardEntries = m_leaderboardEntries.GetRange(0, 4);
                    }
                    break;
                // A player at index 3 gets the top five, which includes one entry below them.
                case 3:
                    //top 5
                    if (m_leaderboardEntries.Count >= 5)
                    {
                        m_leaderboardEntries = m_leaderboardEntries.GetRange(0, 5);
                    }
                    break;
                // From index 4 on, the list is always at least five long, so the top three are
                // always cut out and joined with the player's neighbours.
                default:
                    //top 3 + player, player - 1, player +1
                    if (m_leaderboardEntries.Count >= 3)
                    {
                        var tmpEntries = m_leaderboardEntries.GetRange(0, 3);

                        if(m_leaderboardEntries.Count >= m_leaderboardPlayerIdx + 1){
                            tmpEntries.AddRange(m_leaderboardEntries.GetRange(m_leaderboardPlayerIdx-1, 2));
                        }

                        if(m_leaderboardEntries.Count >= m_leaderboardPlayerIdx+1+1){
                            tmpEntries.Add(m_leaderboardEntries[m_leaderboardPlayerIdx+1]);
                        }
                        m_leaderboardEntries = tmpEntries;
                    }
                    break;
            }
        }

        // The slots are refreshed even when no trimming was done.
        RefreshLeadboardItems();

    }

    /// <summary>
    /// Does the same filtering, ranking and player insertion as LBSort, but for the difficulty
    /// actually chosen on the game board and into a new, untrimmed list and a new player entry. It
    /// writes the results to the game board; with no cached scores it returns early and leaves the
    /// board as SelectSocial set it.
    /// </summary>
    private void GameboardLBSort()
    {
        if (m_leaderboardFacebookEntries == null)
        {
            return;
        }

        List<LeaderboardEntry> gbLeaderboardEntries = new List<LeaderboardEntry>();
        gbLeaderboardEntries.Clear();
        LeaderboardEntry gbLeaderboardPlayerEntry = new LeaderboardEntry();

        int gbLeaderboardDifficultyID = 0;
        bool gotLvlRewardID = false;

        // CheckLevelReqs sets m_levelID to 0, 1 or 2 before this runs; any other value leaves the
        // ID at 0.
        switch (BridafenGameBoard.s_gameBoard.m_levelID)
        {
            case 0:
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardEasy.ID, out gbLeaderboardDifficultyID);
                if (!gotLvlRewardID){
                    gbLeaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case 1:
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardMed.ID, out gbLeaderboardDifficultyID);
                if (!gotLvlRewardID){
                    gbLeaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case 2:
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardHard.ID, out gbLeaderboardDifficultyID);
                if (!gotLvlRewardID){
                    gbLeaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
        }

        foreach (FBFriendScore score in m_leaderboardFacebookEntries)
        {
            if (score.m_level == gbLeaderboardDifficultyID)
            {
                if (score.m_playerID == IMGameFace.m_account.PlayerID)
                {
                    gbLeaderboardPlayerEntry.m_score = score.m_score;
                    gbLeaderboardPlayerEntry.m_rank = 0;
                    gbLeaderboardEntries.Add(gbLeaderboardPlayerEntry);
                }
                else
                {
                    gbLeaderboardEntries.Add(new LeaderboardEntry(score, 0));
                }
            }
        }

        if (!gbLeaderboardEntries.Contains(gbLeaderboardPlayerEntry))
        {
            gbLeaderboardPlayerEntry.m_score = 0;
            gbLeaderboardPlayerEntry.m_rank = 0;
            gbLeaderboardEntries.Add(gbLeaderboardPlayerEntry);
        }

        gbLeaderboardEntries.Sort(delegate(LeaderboardEntry a, LeaderboardEntry b)
        {
            return b.m_score.CompareTo(a.m_score);
        });

        for (int i = 0; i < gbLeaderboardEntries.Count; i++)
        {
            gbLeaderboardEntries[i].m_rank = i + 1;
        }

        //find your index in m_leaderboardEntries
        int gbLeaderboardPlayerIdx = gbLeaderboardEntries.FindIndex(x => x == gbLeaderboardPlayerEntry);
       
        // The board gets the full ranked list, unlike the trimmed list shown in this window.
        BridafenGameBoard.s_gameBoard.m_leaderboardEntries = gbLeaderboardEntries;
        BridafenGameBoard.s_gameBoard.m_leaderboardPlayerEntry = gbLeaderboardPlayerEntry;
        BridafenGameBoard.s_gameBoard.m_leaderboardPlayerIdx = gbLeaderboardPlayerIdx;
    }

    /// <summary>
    /// Searches the board's spots for the same province and the spot number one lower; it stays
    /// null when no spot matches, e.g. for spot 0.
    /// </summary>
    public void SetupPrevSpot()
    {
        m_prevSpot = null;
        for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_mapSpots.Count; ++i)
        {
            if (BridafenGameBoard.s_gameBoard.m_mapSpots[i].m_provinceNumber == s_mapSpot.m_provinceNumber && BridafenGameBoard.s_gameBoard.m_mapSpots[i].m_mapSpotNum == s_mapSpot.m_mapSpotNum - 1)
            {
                m_prevSpot = BridafenGameBoard.s_gameBoard.m_mapSpots[i];
                break;
            }
        }
    }

    /// <summary>
    /// Only the easy button checks for a newer bundle for the next spot's map project, named by
    /// adding ".bytes" to its location.
    /// </summary>
    public void EasyClicked()
    {
        if (s_mapSpot != null && s_mapSpot.m_nextMapSpot != null)
        {
            List<string> bundleNames = new List<string>();
            string nextMapSpotBundle = s_mapSpot.m_nextMapSpot.m_mapProjectLocation + ".bytes";
            bundleNames.Add(nextMapSpotBundle);
            CBundleManifester.Singleton.CheckForNew(bundleNames);
        }
        CheckLevelReqs(0, s_mapSpot.m_levelRewardEasy);
    }

    public void MedClicked()
    {
        CheckLevelReqs(1, s_mapSpot.m_levelRewardMed);
    }

    public void HardClicked()
    {
        CheckLevelReqs(2, s_mapSpot.m_levelRewardHard);
    }

    /// <summary>
    /// Records the chosen difficulty, with event id -1, before any checks, then checks in order:
    /// too many heroes, too many minions, not enough energy for this reward, too much of currency
    /// 0. Only the first failing check shows a dialog. Example: 52 heroes with room for 50 shows
    /// the hero dialog with 2 as its number. If every check passes, SelectSocial runs at once.
    /// </summary>
    public void CheckLevelReqs(int levelID, LevelRewards levelRewards)
    {
        BridafenGameBoard.s_gameBoard.m_levelID = levelID;
        BridafenGameBoard.s_gameBoard.m_eventID = -1;

        if (BridafenGlobalVariables.s_globalVariables.Player.HeroCount > BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes)
        {
            int num = BridafenGlobalVariables.s_globalVariables.Player.HeroCount - BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes;
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title2"), String.Format(IdolLanguage.Get("gb.start.msg2"), num), "OK");
        }
        else if (BridafenGlobalVariables.s_globalVariables.Player.MinionCount > BridafenGlobalVariables.s_globalVariables.Player.MaxMinions)
        {
            int num = BridafenGlobalVariables.s_globalVariables.Player.MinionCount - BridafenGlobalVariables.s_globalVariables.Player.MaxMinions;
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title3"), String.Format(IdolLanguage.Get("gb.start.msg3"), num), "OK");
        }
        else if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy < levelRewards.m_energy)
        {
		  // The store button's callback opens the store at energy items.
		  CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.title"), IdolLanguage.Get("gb.begin.msg"), IdolLanguage.Get("gb.start.ok"), IdolLanguage.Get("gb.click.store"), null, OpenStoreToItems, false, null);
        }
        else if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) > BridafenGlobalVariables.s_globalVariables.Player.MaxCubes)
        {
            // SelectSocial is passed as the dialog callback, so the player can still continue from
            // this dialog.
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title1"), IdolLanguage.Get("gb.start.msg1"), "No", "Yes", null, SelectSocial, false, null);
        }
        else
        {
            SelectSocial();
        }
    }

    /// <summary>
    /// First copies the window's trimmed leaderboard to the game board, then GameboardLBSort
    /// replaces it with the full list for the chosen difficulty when scores are cached. It then
    /// sets normal, non-live-event mode and opens the social window in use state with board loading
    /// enabled.
    /// </summary>
    public void SelectSocial()
    {
        BridafenGameBoard.s_gameBoard.m_leaderboardEntries = m_leaderboardEntries;
        BridafenGameBoard.s_gameBoard.m_leaderboardPlayerEntry = m_leaderboardPlayerEntry;
        BridafenGameBoard.s_gameBoard.m_leaderboardPlayerIdx = m_leaderboardPlayerIdx;
        GameboardLBSort();
        BridafenGameBoard.s_gameBoard.m_levelMode = eLevelMode.kNormal; 
        BridafenGlobalVariables.s_globalVariables.m_inLiveEvent = false;
        SocialInventoryWindow wind = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
        wind.m_socialState = SocialInventoryWindow.SocialWindowState.kUse;
        wind.m_loadBoard = true;
        CWindowManager.Singleton.OpenWindow("SocialWindow");
    }

    /// <summary>
    /// Opens the store on its items view, pointed at the "energy" item.
    /// </summary>
    public void OpenStoreToItems()
    {
        StoreWindow store = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        store.DisplayItems = true;
        store.m_itemToOpenTo = "energy";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Steps the leaderboard one difficulty down: hard goes to medium, and medium or easy go to
    /// easy, which disables this button. It then re-ranks the cached scores without a new request.
    /// </summary>
    public void LeaderboardEasierClick()
    {
        bool gotLvlRewardID = true;
        switch (m_leaderboardDifficultyState)
        {
            case LeaderboardDifficulty.kEasy:
                m_leaderboardEasierButton.isEnabled = false;
                m_leaderboardHarderButton.isEnabled = true;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kEasy;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.easy");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardEasy.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case LeaderboardDifficulty.kMed:
                m_leaderboardEasierButton.isEnabled = false;
                m_leaderboardHarderButton.isEnabled = true;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kEasy;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.easy");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardEasy.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case LeaderboardDifficulty.kHard:
                m_leaderboardEasierButton.isEnabled = true;
                m_leaderboardHarderButton.isEnabled = true;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kMed;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.med");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardMed.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
        }
        LBSort();
    }

    /// <summary>
    /// Steps one difficulty up: easy goes to medium, and medium or hard go to hard, which disables
    /// this button. It then re-ranks the cached scores.
    /// </summary>
    public void LeaderboardHarderClick()
    {
        bool gotLvlRewardID = true;
        switch (m_leaderboardDifficultyState)
        {
            case LeaderboardDifficulty.kEasy:
                m_leaderboardEasierButton.isEnabled = true;
                m_leaderboardHarderButton.isEnabled = true;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kMed;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.med");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardMed.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case LeaderboardDifficulty.kMed:
                m_leaderboardEasierButton.isEnabled = true;
                m_leaderboardHarderButton.isEnabled = false;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kHard;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.hard");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardHard.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
            case LeaderboardDifficulty.kHard:
                m_leaderboardEasierButton.isEnabled = true;
                m_leaderboardHarderButton.isEnabled = false;
                m_leaderboardDifficultyState = LeaderboardDifficulty.kHard;
                m_leaderboardDifficultyLabel.text = IdolLanguage.Get("liw.ui.hard");
                gotLvlRewardID = Int32.TryParse(s_mapSpot.m_levelRewardHard.ID, out m_leaderboardDifficultyID);
                if (!gotLvlRewardID){
                    m_leaderboardDifficultyID = -1;
                    DebugConsole.LogError("Error getting level reward ID for mapspot");
                }
                break;
        }
        LBSort();
    }

    /// <summary>
    /// Runs its body once per window instance, hiding all slots and naming the player's entry. With
    /// Facebook logged in, or in the editor, it uses the Facebook self data. Otherwise it uses the
    /// user's display name and thumbnail, or the player ID as the name when there is no user.
    /// </summary>
    public virtual void Initialize()
	{
	    if (!m_initialized) {
            foreach (LeaderboardItem item in m_leaderboardItems) {
                item.Reset();
                item.gameObject.SetActive(false);
            }
            if(FB.IsLoggedIn || Application.isEditor)
            {
                m_leaderboardPlayerEntry.m_name = BridafenGameFlow.Singleton.m_fbSelf.m_name;
                m_leaderboardPlayerEntry.m_picPath = BridafenGameFlow.Singleton.m_fbSelf.m_picPath;
            }
            else
            {
                m_leaderboardPlayerEntry.m_name = (Application.isEditor || BridafenGlobalVariables.s_globalVariables.m_user == null) ? IMGameFace.m_account.PlayerID.ToString() : BridafenGlobalVariables.s_globalVariables.m_user.displayName;
                m_leaderboardPlayerEntry.m_picPath = BridafenGlobalVariables.s_globalVariables.m_user != null ? BridafenGlobalVariables.s_globalVariables.m_user.thumbnailUrl : null;
            }
            m_initialized = true;
        }
	}

    /// <summary>
    /// Fills one slot per entry in order and highlights the slot holding the exact player entry
    /// object. Slots past the list's end are reset and hidden.
    /// </summary>
    protected virtual void RefreshLeadboardItems()
    {
        for (int i = 0; i < m_leaderboardItems.Length; i++)
        {
            if (i < m_leaderboardEntries.Count)
            {
                m_leaderboardItems[i].gameObject.SetActive(true);
                m_leaderboardItems[i].data = m_leaderboardEntries[i];
                if (m_leaderboardEntries[i] == m_leaderboardPlayerEntry)
                {
                    m_leaderboardItems[i].EnableHighlight();
                }
            }
            else
            {
                m_leaderboardItems[i].Reset();
                m_leaderboardItems[i].gameObject.SetActive(false);
            }
        }
    }	
    
    /// <summary>
    /// Closing also resets and hides every leaderboard slot.
    /// </summary>
    public override void Close()
    {
		base.Close();
        Reset();
    }

	public override void Reset()
	{
        foreach (LeaderboardItem item in m_leaderboardItems) {
            item.Reset();
            item.gameObject.SetActive(false);
        }
	}	
	
	/// <summary>
	/// Back is ignored while the tutorial window has control.
	/// </summary>
	public override void Back()
	{
        if(TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl())
        {
		    base.Back();
        }
	}

    /// <summary>
    /// The four tables are shared by all instances, loaded lazily in Open and cleared by Restart.
    /// </summary>
    public static List<DatabaseObject> s_rewardDescs;

    public static List<DatabaseObject> s_heroLoot;

    public static List<DatabaseObject> s_gotchaLoot;

    public static List<DatabaseObject> s_summonLoot;

	private bool m_initialized = false;    

    //Leaderboard
    private List<FBFriendScore> m_leaderboardFacebookEntries;
    /// <summary>
    /// May be replaced by a trimmed sublist in LBSort and is handed to the game board in
    /// SelectSocial.
    /// </summary>
    private List<LeaderboardEntry> m_leaderboardEntries = new List<LeaderboardEntry>();
    /// <summary>
    /// A single instance is reused across sorts so reference comparisons find the player's row.
    /// </summary>
    private LeaderboardEntry m_leaderboardPlayerEntry = new LeaderboardEntry();
    /// <summary>
    /// The player's position after sorting and before trimming.
    /// </summary>
    private int m_leaderboardPlayerIdx;
    private LeaderboardDifficulty m_leaderboardDifficultyState = LeaderboardDifficulty.kEasy;
    /// <summary>
    /// Stays -1 until SetupInfo or a difficulty button parses a reward ID.
    /// </summary>
    private int m_leaderboardDifficultyID = -1;

}
