/*
 * Fills the vault popup with the player's currency totals and the cube capacity that the next
 * level will give. On Open, Init loads the "XP" table once into a static list that all instances
 * share. FindNextMax then picks the nearest level above the player's own level, and the labels are
 * written from the player data. Restart and OnDestroy empty that shared list, so the next Init
 * reloads it from the table. OpenStoreToGold closes this popup and reopens the store window with
 * its items turned off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VaultPopup : CModalWindow
{
    public UILabel m_currentCubes;
    public UILabel m_nextUpgrade;
    public UILabel m_nextMax;
    public UISlider m_blueBar;
    public UILabel m_socialCount;
    public UILabel m_summonCount;
    public UILabel m_currentGold;

    private CLevelData m_nextMaxData;
    private CLevelData m_nextMaxSocialData;

    /// <summary>
    /// Shared by every VaultPopup. Init fills it only while it is null or empty, so a later call
    /// keeps the rows it already holds.
    /// </summary>
    public static List<CLevelData> s_allLevels;

    public void Init()
    {
        if (s_allLevels == null || s_allLevels.Count == 0)
        {
            if (s_allLevels == null)
            {
                s_allLevels = new List<CLevelData>();
            }

            // Each row is cast straight to CLevelData, so a row of any other type makes the cast
            // throw.
            List<DatabaseObject> allLevels = StaticDatatableManager.Singleton.GetTable("XP");
            for (int i = 0; i < allLevels.Count; i++)
            {
                s_allLevels.Add((CLevelData) allLevels[i]);
            }
        }
    }

    public void Restart()
    {
        if (s_allLevels != null)
        {
            s_allLevels.Clear();
        }
    }

    public override void Open()
    {
        base.Open();
        // Init must run before FindNextMax, which walks s_allLevels and needs it to be non-null.
        Init();
        FindNextMax();

        //top area
        //---------
        m_currentCubes.text = String.Format("{0:n0}",
                                  BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int) eCurrencyType.kBlueCubes)) +
                              " / " +
                              String.Format("{0:n0}",
                                  BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency);
        // The slider shows held cubes as a fraction of capacity. For example, 250 held with a
        // capacity of 1000 gives 0.25.
        m_blueBar.value = ((float) BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int) eCurrencyType.kBlueCubes)) /
                          ((float) BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency);

        if (m_nextMaxData != null)
        {
            // The localized "vp.ui.lvl" string is used as a format string, with {0} replaced by
            // the next level number.
            m_nextUpgrade.text = String.Format(IdolLanguage.Get("vp.ui.lvl"), m_nextMaxData.m_level);
            // Shows the capacity after the next level is reached. For example, a capacity of 1000
            // plus that level's 500 cubes gives "1,500".
            m_nextMax.text = String.Format("{0:n0}",
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency + m_nextMaxData.m_numCubes);
        }

        else
        {
            // When no higher level exists, the label is set by its text key rather than by literal
            // text, and the capacity shown stays the current one.
            m_nextUpgrade.textKey = "vp.ui.max";
            m_nextMax.text = String.Format("{0:n0}",
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency);
        }

        //middle area
        //-----------
        m_socialCount.text = String.Format("{0:n0}",
            BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int) eCurrencyType.kSocial));
        m_summonCount.text =
            String.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int) eCurrencyType.kSummon));

        //bottom area
        //-----------
        m_currentGold.text =
            String.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency((int) eCurrencyType.kPremium));
    }

    /// <summary>
    /// Finds the lowest m_level strictly above the player's level, whatever the table order. With
    /// levels 1 to 5 and the player at 3, level 4 is picked. A duplicate level keeps the first row
    /// found, because the test is strictly less-than. When no level is higher, the result stays
    /// null.
    /// </summary>
    public void FindNextMax()
    {
        //first the cube display
        m_nextMaxData = null;
        int currentLvl = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level;
        for (int i = 0; i < s_allLevels.Count; i++)
        {
            if (s_allLevels[i].m_level > currentLvl)
            {
                if ((m_nextMaxData == null) || (s_allLevels[i].m_level < m_nextMaxData.m_level))
                {
                    m_nextMaxData = s_allLevels[i];
                }
            }
        }

        //then the social display
        m_nextMaxSocialData = null;
        currentLvl = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level;
        for (int i = 0; i < s_allLevels.Count; i++)
        {
            if (s_allLevels[i].m_level > currentLvl)
            {
                if ((m_nextMaxSocialData == null) || (s_allLevels[i].m_level < m_nextMaxSocialData.m_level))
                {
                    m_nextMaxSocialData = s_allLevels[i];
                }
            }
        }
    }

    public void OpenStoreToGold()
    {
        CloseWindow();

        // DisplayItems is set on the store before OpenWindow, so the store opens with that setting
        // already applied.
        StoreWindow store = (StoreWindow) CWindowManager.Singleton.GetWindow("StoreWindow");
        store.DisplayItems = false;
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    /// <summary>
    /// Empties the static list when the popup is destroyed, so the next Init reloads the table.
    /// </summary>
    public void OnDestroy()
    {
        if (s_allLevels != null)
        {
            s_allLevels.Clear();
        }
    }
}
