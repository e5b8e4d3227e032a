/*
 * Fills one reward message row and keeps its countdown current. RefreshItem works out the time
 * left and handles three kinds of entry: a reward looked up by m_rewardID in the RewardDef and
 * RewardDesc tables, the parent window's social award, and a referral entry for anything else. For
 * each, it sets the icon, amount, texts and whether the claim button is enabled. Update refreshes
 * the countdown label and timer bar every frame. ClaimReward starts the coroutine that matches the
 * same three kinds, and the results are reported back to the parent window.
 */
using UnityEngine;
using System;

public class InfoMsgItem : MonoBehaviour
{
    public UILabel m_title;
    public UILabel m_description;
    public UIWebImage m_webIcon;
    public UISprite m_atlasIcon;
    public UILabel m_awardCount;
    public HealthBar m_timerBar;
    public UILabel m_countdown;
    public GameObject m_timer;
    public UIButton m_button;
    public InfoMsgWindow m_parent;
    [HideInInspector]
    public bool m_blueCubes = false;
    [HideInInspector]
    public int m_numCubes = 0;
    [HideInInspector]
    public int m_index;

    protected CRewardMsgItem m_rewardItem;

    private const int c_iconDepth = 5;
    public CRewardMsgItem RewardItem
    {
        get
        {
            return m_rewardItem;
        }
        set
        {
            // RefreshItem runs at once and compares against m_parent.m_socialAward, so m_parent
            // must be set before this.
            m_rewardItem = value;
            RefreshItem();
        }
    }

    public void RefreshItem()
    {
        DateTime now = System.DateTime.Now;
        // Time left is the length in minutes minus the time since m_time plus the account's delta.
        // A length of 60, a start 20 minutes ago and a delta of 5 leave 35 minutes.
        TimeSpan timerLength = TimeSpan.FromMinutes(m_rewardItem.m_length);
        TimeSpan elapsedTime = now.Subtract(m_rewardItem.m_time).Add(IMGameFace.m_account.m_deltaTime);
        timerLength = timerLength.Subtract(elapsedTime);
        // An expired entry disables the button, except for the social award.
        if (timerLength.Days <= 0 && timerLength.Hours <= 0 && timerLength.Minutes <= 0 && timerLength.Seconds <= 0 && m_rewardItem != m_parent.m_socialAward)
        {
            m_button.isEnabled = false;
        }
        else
        {
            m_button.isEnabled = true;
        }
        m_title.text = m_rewardItem.m_title;
        m_description.text = m_rewardItem.m_description;
        m_blueCubes = false;
        // The timer is shown only for rewards with a positive length.
        m_timer.SetActive(m_rewardItem.m_length > 0);
        if (m_rewardItem != m_parent.m_socialAward && m_rewardItem.m_rewardID > 0)
        {
            RewardDef rewardDef = (RewardDef)StaticDatatableManager.Singleton.GeTableObjPtr("RewardDef", m_rewardItem.m_rewardID.ToString());
            RewardDesc rewardDesc = (RewardDesc)StaticDatatableManager.Singleton.GetTableObjPtrByField("RewardDesc", typeof(RewardDesc), "m_RewardID", m_rewardItem.m_rewardID);
            int numAwards = 1;
            // Award counts come from the reward type: 'C' takes the cube loot minimum and marks
            // blue cubes, 'S' takes the summon loot count, and 'E' takes the description's own
            // count. Any other type keeps 1.
            if (rewardDesc.m_RewardType == 'C')
            {
                CubeLoot cubeLoot = (CubeLoot)StaticDatatableManager.Singleton.GeTableObjPtr("CubeLootTable", rewardDesc.m_TableID.ToString());
                if (cubeLoot != null)
                {
                    numAwards = cubeLoot.m_min;
                }
                m_blueCubes = true;
            }
            else if (rewardDesc.m_RewardType == 'S')
            {
                SummonLoot summonLoot = (SummonLoot)StaticDatatableManager.Singleton.GeTableObjPtr("SummonLootTable", rewardDesc.m_TableID.ToString());
                if (summonLoot != null)
                {
                    numAwards = summonLoot.m_num;
                }
            }
            else if (rewardDesc.m_RewardType == 'E')
            {
                numAwards = rewardDesc.m_num;
            }
            m_numCubes = numAwards;
            if (rewardDef != null)
            {
                // An icon containing '/' is loaded as a web image and the atlas sprite is cleared.
                // Otherwise it is used as an atlas sprite name and the web texture is cleared.
                if (rewardDef.m_icon.Contains("/"))
                {
                    WebImageManager.Singleton.LoadImage(rewardDef.m_icon, m_webIcon, null);
                    CUtilFunctions.SetSprite(m_atlasIcon, string.Empty, true);

                }
                else
                {
                    m_webIcon.m_uiTexture.mainTexture = null;
                    CUtilFunctions.SetSprite(m_atlasIcon, rewardDef.m_icon, true);

                }
                // The count is shown only for amounts other than 0 and 1, with group separators;
                // 1500 shows as 1,500 under an English culture.
                if (numAwards != 0 && numAwards != 1)
                {
                    m_awardCount.text = string.Format("{0:n0}", numAwards);
                }
                else
                {
                    m_awardCount.text = string.Empty;
                }
            }
            else
            {
                // With no RewardDef row, the icon and count are both cleared.
                m_webIcon.m_uiTexture.mainTexture = null;
                CUtilFunctions.SetSprite(m_atlasIcon, string.Empty, false);
                m_awardCount.text = string.Empty;
            }
        }
        else if (m_rewardItem == m_parent.m_socialAward)
        {
            // For the social award, the shown amount is the player's m_tempCurrency2.
            m_webIcon.m_uiTexture.mainTexture = null;
            CUtilFunctions.SetSprite(m_atlasIcon, "icon_cube_white", true);
            m_awardCount.text = String.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2);
        }
        else
        {
            // Any other entry, one that is not social and has an m_rewardID of 0 or less, is shown
            // as a referral using the game's referral bonus.
            m_webIcon.m_uiTexture.mainTexture = null;
            CUtilFunctions.SetSprite(m_atlasIcon, "icon_cube_social_medium", true);
            m_awardCount.text = String.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_referralBonus);
            m_title.textKey = "imi.ref.reftitle";
            m_description.text = String.Format(IdolLanguage.Get("imi.ref.refdesc"), m_rewardItem.m_description);
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Rewards with no positive length have no countdown to update.
        if (m_rewardItem.m_length > 0)
        {
            DateTime now = System.DateTime.Now;
            TimeSpan timerLength = TimeSpan.FromMinutes(m_rewardItem.m_length);
            TimeSpan elapsedTime = now.Subtract(m_rewardItem.m_time).Add(IMGameFace.m_account.m_deltaTime);
            timerLength = timerLength.Subtract(elapsedTime);
            string time = String.Empty;
            // Only the two largest units are shown: 1 day 3 hours gives "1D 3H", and 2 hours 5
            // minutes gives "2H 5M".
            if (timerLength.Days > 0)
            {
                time = timerLength.Days.ToString() + "D " + timerLength.Hours + "H";
            }
            else if (timerLength.Hours > 0)
            {
                time = timerLength.Hours.ToString() + "H " + timerLength.Minutes + "M";
            }
            else if (timerLength.Minutes > 0)
            {
                time = timerLength.Minutes.ToString() + "M " + timerLength.Seconds + "S";
            }
            else if (timerLength.Seconds > 0)
            {
                time = timerLength.Seconds + "S";
            }
            else if (m_rewardItem != m_parent.m_socialAward)
            {
                // An expired non-social entry returns before the timer bar is touched.
                m_countdown.text = "imi.update.exp";
                m_button.isEnabled = false;
                return;
            }
            // An expired social award reaches this point with an empty time string.
            m_countdown.text = String.Format(IdolLanguage.Get("imw.update.avail"), time);
            // The time left in minutes divided by the length gives the fraction remaining; 30 of
            // 60 gives 0.5. SetHealth hides the bar once this falls below 0.001.
            float secondsReduced = (float)timerLength.TotalMinutes;
            float percent = secondsReduced / m_rewardItem.m_length;
            m_timerBar.SetHealth(percent);
        }
    }

    public void Initialize()
    {

    }
    // Use this for initialization
    void Start()
    {
    }

    public void ClaimReward()
    {
        // Claims are routed by the same three kinds of entry that RefreshItem uses.
        if (m_rewardItem != m_parent.m_socialAward && m_rewardItem.m_rewardID > 0)
        {
            // A blue cube award that would push m_currency1 above m_numCurrency asks first. With 5
            // cubes, 98 held and a limit of 100, the dialog opens.
            if (m_blueCubes && m_numCubes + BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currency1 > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency)
            {
                // The dialog is given ContinueClaim as its callback.
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title1"), IdolLanguage.Get("gb.start.msg1"), IdolLanguage.Get("rw.no"), IdolLanguage.Get("rw.yes"), null, ContinueClaim, false);
            }
            else
            {
                StartCoroutine(BridafenGameFlow.Singleton.CR_ClaimAchievement(m_rewardItem, m_parent.OnOpen));
            }
        }
        else if (m_rewardItem == m_parent.m_socialAward)
        {
            StartCoroutine(BridafenGameFlow.Singleton.CR_CollectSocial(m_parent.SocialCollectedCallback));
        }
        else
        {
            StartCoroutine(BridafenGameFlow.Singleton.CR_ClaimReferral(m_rewardItem, CollectionCallback));
        }
    }

    public void CollectionCallback(bool success)
    {
        // The success flag is ignored, and the parent reopens either way.
        m_parent.OnOpen();
        CUIManager.Singleton.DisableDialog();
    }
    public void ContinueClaim()
    {
        // Claims without repeating the cube limit check from ClaimReward.
        StartCoroutine(BridafenGameFlow.Singleton.CR_ClaimAchievement(m_rewardItem, m_parent.OnOpen));
    }
}
