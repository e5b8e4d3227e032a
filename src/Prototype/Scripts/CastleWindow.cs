/*
 * Player profile window. Open calls Init, which loads the XP table into a static cache once and
 * sets the name: the user's display name on a device, the account's player id in the editor.
 * UpdateLevelData then fills the level, XP progress, current counts and next-level values. Each
 * next-level value is the current value plus that level's increment. OnDestroy clears the cache,
 * so the next window reloads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CastleWindow : CModalWindow
{
    public UILabel m_playerName;

    public UILabel m_playerLevel;
    public UILabel m_xp;
    public UILabel m_xpToNextLevel;
    public UISlider m_xpSlider;
    public UILabel m_numHeroes;
    public UILabel m_numFriends;
    public UILabel m_numCubes;
    public UILabel m_numSocialCubes;
    public UILabel m_numEnergy;

    public UILabel m_nextHeroes;
    public UILabel m_nextFriends;
    public UILabel m_nextCubes;
    public UILabel m_nextSocial;
    public UILabel m_nextEnergy;

    private CLevelData m_nextLevelData;

    /// <summary>
    /// Shared by every instance; rebuilt whenever it is null or empty.
    /// </summary>
    public static List<CLevelData> s_allLevels;
    
	public void Init()
	{
        if (s_allLevels == null || s_allLevels.Count == 0)
        {
            s_allLevels = new List<CLevelData>();


            List<DatabaseObject> levelsObs = StaticDatatableManager.Singleton.GetTable("XP");
            for (int levelIndex = 0; levelIndex < levelsObs.Count; ++levelIndex)
            {
                // Each row of the "XP" table is cast to CLevelData.
                s_allLevels.Add((CLevelData)levelsObs[levelIndex]);
            }
        }

        if (!Application.isEditor)
        {
           m_playerName.text = BridafenGlobalVariables.s_globalVariables.m_user.displayName;
        }
        else
        {
            m_playerName.text = IMGameFace.m_account.PlayerID.ToString();
        }

    }

    public override void Open()
	{
		base.Open();
        Init();
		UpdateLevelData();
	}

	public void UpdateLevelData()
	{
        int playerLevel = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level;
        int currLevelReqXp = BridafenGlobalVariables.s_globalVariables.Player.GetReqXP(playerLevel);
        int nextLevelReqXP = BridafenGlobalVariables.s_globalVariables.Player.GetReqXP(playerLevel + 1);

        // Linear search for the row of the next level; the last match wins. If no row matches,
        // m_nextLevelData keeps whatever it held before.
        for (int levelI = 0; levelI < s_allLevels.Count; levelI++)
        {
            if (s_allLevels[levelI].m_level == playerLevel + 1)
            {
                m_nextLevelData = s_allLevels[levelI];
            }
        }

        m_playerLevel.text = string.Format("{0:n0}", playerLevel);
        m_xp.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_xp) + 
            " / " + string.Format("{0:n0}", nextLevelReqXP);

        // Progress within the current level. For example, a current requirement of 100, a next
        // requirement of 300 and 250 XP give 150/200 = 0.75. If both requirements are equal, total
        // XP over the next requirement is used; if that is zero too, the slider shows 0.
        if (nextLevelReqXP - currLevelReqXp != 0)
        {
            m_xpSlider.value = (float)(BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_xp - currLevelReqXp) / (float)(nextLevelReqXP - currLevelReqXp);
        }
        else if (nextLevelReqXP != 0)
        {
            m_xpSlider.value = (float)BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_xp / (float)(nextLevelReqXP);
        }
        else
        {
            m_xpSlider.value = 0;
        }
		
		// The count and the limit are concatenated into a string before formatting, so {0:n0} gets
		// a string and the text reads as, for example, "12/30" with no digit grouping.
		m_numHeroes.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count + "/" + BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes);
		m_numFriends.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.CurrentNumFriends + "/" + BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numFriends);
		m_numCubes.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency);
		m_numSocialCubes.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numSocialCurrency);
		m_numEnergy.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy);

        // Without a next-level row, the next values simply repeat the current ones.
        if (m_nextLevelData != null)
        {
            m_nextHeroes.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes + m_nextLevelData.m_numHeroes));
            m_nextFriends.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numFriends + m_nextLevelData.m_numFriends));
            m_nextCubes.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency + m_nextLevelData.m_numCubes));
            m_nextSocial.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numSocialCurrency + m_nextLevelData.m_numSocialCubes));
            m_nextEnergy.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy + m_nextLevelData.m_energy));
        }
        else
        {
            m_nextHeroes.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes));
            m_nextFriends.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numFriends));
            m_nextCubes.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency));
            m_nextSocial.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numSocialCurrency));
            m_nextEnergy.text = string.Format("{0:n0}", (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy));
        }
	}

    public void OnDestroy()
    {
        // Clearing the static cache makes the next Init reload the table.
        s_allLevels = null;
    }
}
