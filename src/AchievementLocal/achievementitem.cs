/*
 * Renders one achievement row: its title, description, optional counter progress, the reward still
 * to be earned and the achievement icon. Assigning achievementDataObject triggers RefreshItem,
 * which reads the achievement's table entry and the static reward tables to fill each widget that
 * is wired up. Call Initialize once before the first refresh so that web images resize their
 * widget when they load. Update re-requests the achievement icon whenever its texture has been
 * cleared.
 */
using UnityEngine;

public class AchievementItem : MonoBehaviour {

    private const int c_iconDepth = 5;
    public UILabel m_title;
    public UILabel m_description;
    public HealthBar m_healthBar;
    public GameObject m_completionGroup;
    public UILabel m_completionText;
    public GameObject m_achieved;
    public GameObject m_iconPos;
    public UIWebImage m_rewardWebIcon;
    public UISprite m_rewardSprite;
    public UILabel m_rewardName;
    public GameObject m_rewardObj;
    public UIWebImage m_achievementWebIcon;
    public UISprite m_achievementSprite;

    [HideInInspector]
    public int m_index;

    // AchievementDataObject instance...
    protected RalveZo.AchievementDataObject m_achievementDataObject;
    
    public RalveZo.AchievementDataObject achievementDataObject {
		get { return m_achievementDataObject; }
		set { 
            m_achievementDataObject = value;
            RefreshItem();
	    }
    }
	
	public void Initialize() {
        // Hooks SetImageSize into the web image's loaded callback. A finished download then sizes
        // the widget to the texture's pixel dimensions.
        m_achievementWebIcon.m_loadedCallback = SetImageSize;
	}

    /// <summary>
    /// Every optional widget is null-checked, but m_achievementDataObject and its table entry must
    /// be set. Callers assign the data object first, which runs this method.
    /// </summary>
    public void RefreshItem() {
        if( m_title != null) {
            m_title.text = m_achievementDataObject.m_achievementTableEntry.m_Title;
        }

        if(m_description != null) {
            m_description.text = m_achievementDataObject.m_achievementTableEntry.m_Description;
        }

        if(m_achieved != null) {
            m_achieved.SetActive(m_achievementDataObject.Flag);
        }

        if(m_rewardObj != null) {
            m_rewardObj.SetActive(!m_achievementDataObject.Flag);
        }

        // Progress is shown only for multi-step achievements that also have a live counter. For
        // example, 3 of 10 gives the label "3 / 10" and a bar at 0.3. Single-step achievements
        // hide the whole completion group.
        if(m_achievementDataObject.m_achievementTableEntry.m_counter > 1 && m_achievementDataObject.m_achievementCounter != null) {
            int currentval = m_achievementDataObject.m_achievementCounter.GetVal();
            int counter = m_achievementDataObject.m_achievementTableEntry.m_counter;
            if (m_completionText != null) {
                m_completionText.text = (currentval.ToString() + " / " + counter.ToString());
            }

            if (m_healthBar != null) {
                m_healthBar.SetHealth((float)currentval / (float)counter);
            }

            if (m_completionGroup != null) {
                m_completionGroup.SetActive(true);
            }
        }
        else {
            if(m_completionGroup != null) {
                m_completionGroup.SetActive(false);
            }
        }

        // Reward details are only filled in while the achievement is not yet achieved. Achieved
        // rows hide m_rewardObj instead.
        if (!m_achievementDataObject.Flag) {  
            RewardDef t_rewardDef = (RewardDef)StaticDatatableManager.Singleton.GeTableObjPtr("RewardDef", m_achievementDataObject.m_achievementTableEntry.m_Reward.ToString());
            RewardDesc t_rewardDesc = (RewardDesc)StaticDatatableManager.Singleton.GetTableObjPtrByField("RewardDesc", typeof(RewardDesc), "m_RewardID", m_achievementDataObject.m_achievementTableEntry.m_Reward);
            // Stays at 1 when a loot table lookup returns null.
            int t_rewardAmount = 1;
            // For 'C' rewards the amount comes from the CubeLoot table's m_min. For 'S' it comes
            // from the SummonLoot table's m_num, and for 'E' from the description's own m_num. Any
            // other type shows the RewardDef description.
            if (t_rewardDesc.m_RewardType == 'C') {
                CubeLoot t_lootTableEntry = (CubeLoot)StaticDatatableManager.Singleton.GeTableObjPtr("CubeLootTable", t_rewardDesc.m_TableID.ToString());
                if(t_lootTableEntry != null) {
                    t_rewardAmount = t_lootTableEntry.m_min;
                }
                if(m_rewardName != null) {
                    m_rewardName.text = t_rewardAmount.ToString() + " " + IdolLanguage.Get("vp.ui.qubes");
                }
            }
            else if (t_rewardDesc.m_RewardType == 'S') {
                SummonLoot t_lootTableEntry = (SummonLoot)StaticDatatableManager.Singleton.GeTableObjPtr("SummonLootTable", t_rewardDesc.m_TableID.ToString());
                if(t_lootTableEntry != null) {
                    t_rewardAmount = t_lootTableEntry.m_num;
                }
                if(m_rewardName != null) {
                    m_rewardName.text = t_rewardAmount.ToString() + " " + IdolLanguage.Get("vp.ui.qubes"); 
                }
            }
            else if (t_rewardDesc.m_RewardType == 'E') {
                t_rewardAmount = t_rewardDesc.m_num;
                if(m_rewardName != null) {
                    m_rewardName.text = t_rewardAmount.ToString() + " " + IdolLanguage.Get("vp.ui.qubes");
                }
            }
            else {
                if(m_rewardName != null) {
                    m_rewardName.text = t_rewardDef.m_description;
                }
            }

            if(m_rewardWebIcon != null) {
                // Only icon paths containing "/" are fetched as web images; any other value clears
                // the texture. A new load starts only when there is no request yet, the request is
                // for a different name, or it targets a different web image.
                if(t_rewardDef != null && t_rewardDef.m_icon.Contains("/")) {
                    if(m_rewardWebIcon.m_webImageRequest == null || !m_rewardWebIcon.m_webImageRequest.m_imageName.Equals(t_rewardDef.m_icon) || m_rewardWebIcon != m_rewardWebIcon.m_webImageRequest.m_webImage) {     
                        WebImageManager.Singleton.LoadImage(t_rewardDef.m_icon, m_rewardWebIcon, null);
                    }
                }
                else {
                    m_rewardWebIcon.m_uiTexture.mainTexture = null;
                }
            }

            if(m_rewardSprite != null) {
                CUtilFunctions.SetSprite(m_rewardSprite, t_rewardDef.m_icon, true);
                // Icon names containing "cube" are drawn at 0.6 scale.
                if (t_rewardDef.m_icon.Contains("cube")) {
                    m_rewardSprite.transform.localScale = Vector3.one * 0.6f;
                }
            }
        }

        if( m_achievementWebIcon != null) {
            // Shows the window's loading image until the real icon arrives.
            if (m_achievementWebIcon.m_uiTexture.mainTexture == null) {
                m_achievementWebIcon.m_uiTexture.mainTexture = AchievementWindow.s_achievementWindow.m_loadingImage;
            }
            // Uses the same duplicate-request check as the reward icon, against the
            // "achieveImages/" path. This avoids re-downloading on every refresh.
            if (m_achievementWebIcon.m_webImageRequest == null || !m_achievementWebIcon.m_webImageRequest.m_imageName.Equals("achieveImages/" + m_achievementDataObject.m_achievementTableEntry.m_icon) || m_achievementWebIcon != m_achievementWebIcon.m_webImageRequest.m_webImage) {
                WebImageManager.Singleton.LoadImage("achieveImages/" + m_achievementDataObject.m_achievementTableEntry.m_icon, m_achievementWebIcon, AchievementWindow.s_achievementWindow.m_loadingImage);
            }
            SetImageSize();
        }

        if(m_achievementSprite != null) {
            CUtilFunctions.SetSprite(m_achievementSprite, m_achievementDataObject.m_achievementTableEntry.m_icon, true);
        }

        // Update runs only when the web icon and its texture widget exist, because Update
        // dereferences both without checks.
        enabled = m_achievementWebIcon != null && m_achievementWebIcon.m_uiTexture != null;
    }

    public void SetImageSize() {
        if (m_achievementWebIcon.m_uiTexture != null && m_achievementWebIcon.m_uiTexture.mainTexture != null) {
            m_achievementWebIcon.m_uiTexture.width = m_achievementWebIcon.m_uiTexture.mainTexture.width;
            m_achievementWebIcon.m_uiTexture.height = m_achievementWebIcon.m_uiTexture.mainTexture.height;
        }
    }

    public void Update() {
        // If something clears the texture after a refresh, the placeholder is restored and the
        // icon is requested again.
        if (m_achievementWebIcon.m_uiTexture.mainTexture == null) {
            m_achievementWebIcon.m_uiTexture.mainTexture = AchievementWindow.s_achievementWindow.m_loadingImage;
            SetImageSize();

            if (m_achievementDataObject != null && m_achievementDataObject.m_achievementTableEntry != null)
                WebImageManager.Singleton.LoadImage("achieveImages/" + m_achievementDataObject.m_achievementTableEntry.m_icon, m_achievementWebIcon, AchievementWindow.s_achievementWindow.m_loadingImage);
        }
    }
}
