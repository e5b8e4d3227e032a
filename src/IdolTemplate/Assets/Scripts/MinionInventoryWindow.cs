/*
 * Runs the minion inventory screen. Sort rebuilds a filtered, sorted list from the player's
 * minions for the slide display and the team selection, and clears any items marked for shredding.
 * Cards call IsChecked and CheckedItem to keep m_checkedItems and the running shred total.
 * ShredSelectedPressed checks the selection against the number of unlocked camps and shows a
 * confirmation dialog. On confirmation, ShredConfirmed runs the shred coroutine, and
 * MassShredCallback re-sorts and refreshes the coin label. SelectItem sends card taps on according
 * to the current UI minion state, and CloseWindow saves the decks except while evolving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MinionInventoryWindow : CWindow
{
    /// <summary>
    /// Awake and Close set the mode to kInactive. OnOpen sets kSelection or kActive depending on
    /// the UI minion state.
    /// </summary>
    public enum InventoryWindowMode
    {
        kInactive = 0,
        kActive,
        kSelection,
        kEvolution
    }

    public UIMinionSlideDisplay m_slideDisplay;
    public UILabel m_inventoryCount;
    public UILabel m_noMinions;
    public UIButton[] m_buttons;
    public UILabel m_coins;
    public TweenPosition m_topLeftTween;
    public GameObject m_sortButtons;
    public UIButton m_homeButton;
    public GameObject m_shredSelectedGroup;
    public UILabel m_shredAmount;
    public TeamSelection m_teamSelection;
    public InventoryFilter m_filterPopup;

    /// <summary>
    /// The first instance to run Awake takes this reference, and later instances do not overwrite
    /// it.
    /// </summary>
    public static MinionInventoryWindow s_inventoryWindow;

    /// <summary>
    /// Holds the result of the last Sort's filtering. CloseWindow empties it.
    /// </summary>
    public List<CMinionItem> m_inventoryList = new List<CMinionItem>();

    protected MinionAssetManager.MinionLoadData m_loadData;

    protected InventoryWindowMode m_inventoryWindowMode;
    public InventoryWindowMode WindowMode
    {
        get
        {
            return m_inventoryWindowMode;
        }
        set
        {
            m_inventoryWindowMode = value;
        }
    }

    /// <summary>
    /// Items marked for shredding. Add does not check for duplicates, and cards only ask to check
    /// an item that is not already checked.
    /// </summary>
    List<CMinionItem> m_checkedItems = new List<CMinionItem>();

    protected Vector2 m_faceDir = new Vector2(0, -1);

    /// <summary>
    /// When true, a tap in the Info state adds the minion to the current deck instead of opening
    /// it.
    /// </summary>
    bool m_selectingMember;

    protected bool m_initialized;

    public override void Awake()
    {
        base.Awake();

        if (s_inventoryWindow == null)
        {
            s_inventoryWindow = this;
        }

        m_loadData = new MinionAssetManager.MinionLoadData();
        m_inventoryWindowMode = InventoryWindowMode.kInactive;

        if (!m_initialized)
        {
            Initialize();
        }
    }

    public virtual void Initialize()
    {
        if (m_filterPopup != null)
        {
            m_filterPopup.Setup();
        }
    }

    public bool IsChecked(CMinionItem hi)
    {
        return m_checkedItems.Contains(hi);
    }

    /// <summary>
    /// Recomputed from zero on each CheckedItem call, but summed only when a shred label exists and
    /// some items are checked. For example, items worth 50 and 30 give 80.
    /// </summary>
    int m_shredTotal = 0;
    /// <summary>
    /// Returns true only when an item was added, which the card uses to start its slide-down.
    /// </summary>
    public bool CheckedItem(CMinionItem hi, bool check)
    {
        bool didShred = false;
        if (!check)
        {
            m_checkedItems.Remove(hi);
        }
        else
        {
            m_checkedItems.Add(hi);
            didShred = true;
        }

        m_shredTotal = 0;
        if (m_shredAmount != null && m_checkedItems.Count > 0)
        {
            for (int i = 0; i < m_checkedItems.Count; i++)
            {
                m_shredTotal += m_checkedItems[i].GetShredValue();
            }

            m_shredAmount.text = m_shredTotal.ToString();
        }

        if (m_shredSelectedGroup != null)
        {
            m_shredSelectedGroup.SetActive(m_checkedItems.Count > 0);
        }

        return didShred;
    }

    public override void Reset()
    {
        base.Reset();

        // Re-sorting also clears the checked items.
        Sort();
    }

    public void RefreshSelected()
    {
        
    }

    

    /// <summary>
    /// In Info state, a tap either adds the minion to the deck and leaves selection mode, or stores
    /// the minion and opens the modification window. In Evolve state, it records the evolve choice
    /// and closes. Any other state does nothing.
    /// </summary>
    public virtual void SelectItem(MinionInvItem item)
    {
        switch (BridafenState.Singleton.m_currentUIMinionState)
        {
            case BridafenState.UIMinionState.Info:
                if (m_selectingMember)
                {
                    m_teamSelection.CurrentDeck.AddToDeck(item.MinionItem.m_id);
                    m_teamSelection.UpdateItems();

                    SetSelectionMode(false);
                }
                else
                {
                    BridafenState.Singleton.m_currentSelectedMinion = item.MinionItem;
                    CWindowManager.Singleton.OpenWindow("MinionModificationWindow");
                }
                break;

            case BridafenState.UIMinionState.Evolve:
                BridafenState.Singleton.m_selectedEvolveMinion = item.MinionItem;
                CloseWindow();
                break;
        }
    }

    /// <summary>
    /// Waits one frame, then rounds the local position to whole units and sorts if asked.
    /// </summary>
    protected IEnumerator LateStart(bool sort)
    {
        yield return null;

        Vector3 pos = transform.localPosition;
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        transform.localPosition = pos;

        if (sort)
        {
            Sort();
        }
    }

    public void OpenFilterPopup()
    {
        m_filterPopup.gameObject.SetActive(true);
    }

    /// <summary>
    /// Re-sorts only if the filter popup was open, so that changed filters take effect.
    /// </summary>
    public void ClosePopupLists()
    {
        if (m_filterPopup.gameObject.activeSelf)
        {
            m_filterPopup.gameObject.SetActive(false);
            Sort();
        }
    }

    /// <summary>
    /// Works because Sort clears m_checkedItems and hides the shred group.
    /// </summary>
    public void ClearAllSelectedShreds()
    {
        Sort();
    }

    /// <summary>
    /// The minions left after shredding must be at least the number of unlocked camps. For example,
    /// with 10 minions, 8 camps and 3 checked, 7 is below 8, so the shred is refused and the
    /// message reports that 2 can be sold. If there are no more minions than camps, a separate
    /// message is shown.
    /// </summary>
    public void ShredSelectedPressed()
    {
        {

            if (BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count - m_checkedItems.Count < BridafenGameBoard.s_gameBoard.NumUnlockedCamps())
            {
                int sellMinions = BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count - BridafenGameBoard.s_gameBoard.NumUnlockedCamps();
                if (sellMinions <= 0)
                {

                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"),
                                    IdolLanguage.Get("miw.sell.msg1"),
                                    IdolLanguage.Get("iw.sell.ok"));
                }
                else
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"),
                                    string.Format(IdolLanguage.Get("miw.sell.msg2"), sellMinions, m_checkedItems.Count),
                                    IdolLanguage.Get("iw.sell.ok"));
                }
            }
            else if (m_checkedItems.Count == 1)
            {
                string message = IdolLanguage.Get("miw.sell.msg3");

                // If the coins plus m_shredTotal would go over m_numCurrency, the message shows
                // how much will actually be added, never below 0. For example, 950 coins, a limit
                // of 1000 and a total of 80 gives 50.
                if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + m_shredTotal > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency)
                {
                    int add = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
                    message = string.Format(IdolLanguage.Get("miw.sell.msg7"), Mathf.Max(add, 0), m_shredTotal);
                }
                
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"),
                                                  message,
                                                  IdolLanguage.Get("iw.sell.cancel"),
                                                  IdolLanguage.Get("iw.sell.sell"),
                                                  null,
                                                  new OKPressedCallback(ShredConfirmed));
            }
            else
            {
                // Several items use a message that includes the count. The same coin-limit check
                // follows.
                string message = string.Format(IdolLanguage.Get("miw.sell.msg4"), m_checkedItems.Count);

                if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + m_shredTotal > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency)
                {
                    int add = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
                    message = string.Format(IdolLanguage.Get("miw.sell.msg8"), Mathf.Max(add, 0), m_shredTotal, m_checkedItems.Count);
                }

                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"),
                                                    message,
                                                  IdolLanguage.Get("iw.sell.cancel"),
                                                  IdolLanguage.Get("iw.sell.sell"),
                                                  null,
                                                  new OKPressedCallback(ShredConfirmed));
            }
        }
    }


    public void ShredConfirmed()
    {
        // Passes the live checked list to the coroutine. Its callback then re-sorts, which clears
        // that list.
        StartCoroutine(BridafenGameFlow.Singleton.CR_ShredMinion(m_checkedItems, MassShredCallback));
    }

    public void MassShredCallback(bool success)
    {
        // Re-sorts whether or not the shred succeeded, so the list and checks reflect the player's
        // current minions.
        ClearAllSelectedShreds();

        if (!success)
        {
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("miw.shred.error"),
                                              IdolLanguage.Get("miw.shred.msg"),
                                              IdolLanguage.Get("iw.sell.ok"));
        }

        if (m_coins != null)
        {
            // Formats with thousands separators.
            m_coins.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
        }
    }

    public void ExitInventory()
    {
        CloseWindow();
    }

    public virtual void Sort()
    {
        // Filtering works on a copy so the player's list is not reordered.
        List<CMinionItem> playerMinions = BridafenGlobalVariables.s_globalVariables.Player.m_minions;

        List<CMinionItem> list = new List<CMinionItem>(playerMinions);

        if (m_inventoryCount != null)
        {
            // Shows the minion count against the player's maximum, such as "12 / 50".
            m_inventoryCount.text = playerMinions.Count.ToString() +
                                    " / " + BridafenGlobalVariables.s_globalVariables.Player.MaxMinions;
        }

        m_checkedItems.Clear();

        if (m_shredSelectedGroup != null)
        {
            m_shredSelectedGroup.SetActive(m_checkedItems.Count > 0);
        }
        
        // The slide display gets the filtered list, while the team panel below gets the deck's
        // minions sorted but not filtered.
        m_inventoryList = m_filterPopup.SortFilterMinions(list);
        m_slideDisplay.Sort(m_inventoryList);
        m_slideDisplay.UpdateDisplay(0);

        m_noMinions.gameObject.SetActive(m_inventoryList.Count == 0);

        if (m_teamSelection != null)
        {
            // Uses the team selection's current deck, or the player's first deck when there is no
            // team selection.
            list = BridafenGlobalVariables.s_globalVariables.Player.GetMinionsByDeck(m_teamSelection.CurrentDeck);
        }
        else
        {
            list = BridafenGlobalVariables.s_globalVariables.Player.GetMinionsByDeck(BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[0]);
        }

        list = m_filterPopup.SortMinions(list);

        if (m_teamSelection != null)
        {
            m_teamSelection.SetupMinionsTeam(list);
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();

        if (m_teamSelection != null)
        {
            m_teamSelection.SetupForInventory();
            m_teamSelection.SetupMinions();
        }

        m_filterPopup.gameObject.SetActive(false);

        // Selections never carry over from a previous opening.
        m_checkedItems.Clear();

        // Select state opens in selection mode, and every other state in active mode.
        m_inventoryWindowMode = BridafenState.Singleton.m_currentUIMinionState == BridafenState.UIMinionState.Select
                                    ? InventoryWindowMode.kSelection
                                    : InventoryWindowMode.kActive;

        if (m_coins != null)
        {
            m_coins.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
        }

        Sort();
    }

    public override void Close()
    {
        base.Close();
        Debug.Log("Closing inv");
        // Clears the mode and the checks, so that a later opening starts clean.
        m_inventoryWindowMode = InventoryWindowMode.kInactive;
        m_checkedItems.Clear();
    }

    public override void CloseWindow()
    {
        base.CloseWindow();

        // Evolve keeps the selected minion for whatever comes after. Every other state clears it
        // and saves the decks.
        if (BridafenState.Singleton.m_currentUIMinionState != BridafenState.UIMinionState.Evolve)
        {
            BridafenState.Singleton.m_currentSelectedMinion = null;
            
            BridafenGlobalVariables.s_globalVariables.Player.SaveMinionDecks();
        }

        m_inventoryList.Clear();
        // Blocks input for a quarter second after closing.
        CWindowManager.Singleton.BlockInput(0.25f);
    }

    public void OpenStore()
    {
        // Ignored while the tutorial window has control.
        if (TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl())
        {
            return;
        }

        StoreWindow storeW = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        // Configures the store window before opening it.
        storeW.DisplayItems = true;
        storeW.m_itemToOpenTo = "blue";

        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    public void OpenHeroInventory()
    {
        CWindowManager.Singleton.ReplaceWindow("InventoryWindow", "MinionInventoryWindow");
    }

    public void SetSelectionMode(bool selectingMember)
    {
        m_selectingMember = selectingMember;
    }

    public override void Back()
    {
        // Back only closes when the home button is enabled and the tutorial does not have control.
        if (m_homeButton.enabled)
        {
            if (TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl())
            {
                CloseWindow();
            }
        }
    }
}
