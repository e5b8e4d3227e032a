/*
 * Lists all achievements in a scrolling grid that reuses a small pool of row objects. Initialize
 * clones the template row nine times; the grid places those clones and reports them through
 * m_currentItems. Sort copies the global achievement list, orders it by progress and filters it by
 * the selected SortFilter into m_sortedAchievementList. RefreshItems then binds the i-th sorted
 * entry to the i-th visible grid item. It runs after each sort and while the grid is dragged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

// The Achievement Window shows the player their progress in the game.
// A target is displayed and when they complete it they receive a prize!
public class AchievementWindow : CWindow {
    
    /// <summary>
    /// Min and Max act as bounds and are left out of the popup list.
    /// </summary>
    public enum SortFilter {
        Min,
        All,
        Started,
        Completed,
        Incomplete,
        Max
    }

    /// <summary>
    /// Number of pooled rows; the grid cycles these rather than creating one per achievement.
    /// </summary>
    protected const int s_numEntries = 9;
    
    public AchievementItem m_item;
    
    // We need to know which UIPanel to move around and what it's name is...
    public UIScrollView m_scrollPanel;
    public UIGridExtended m_gridEx;
    public UILabel m_currentCubes;
    public Texture2D m_loadingImage;

    // The static instance of this window.
    public static AchievementWindow s_achievementWindow;

    // Members...
    protected AchievementItem[] m_items = new AchievementItem[s_numEntries];
    protected SortFilter m_sortFilter = SortFilter.All;
    private List<RalveZo.AchievementDataObject> m_sortedAchievementList = new List<RalveZo.AchievementDataObject>();
    /// <summary>
    /// Guards Initialize, which is called from both Awake and Start, so the pool is built only
    /// once.
    /// </summary>
    private bool m_initialized = false;
    public UIPopupList m_popuplist;

    public override void Start() {
        base.Start();
        
        Initialize();

        m_popuplist.items.Clear();
        // Fills the dropdown with "All", "Started", "Completed" and "Incomplete". SortPressed
        // parses these names back.
        List<SortFilter> sortOptions = System.Enum.GetValues(typeof(SortFilter)).Cast<SortFilter>().ToList();
        foreach(SortFilter filter in sortOptions) {
            if(filter != SortFilter.Max && filter != SortFilter.Min) {
                m_popuplist.items.Add(filter.ToString());
            }
        }
        EventDelegate.Add(m_popuplist.onChange, SortPressed);
    }

    public override void Reset() {
        base.Reset();
        m_scrollPanel.ResetPosition();
        m_gridEx.Reposition();
    }

    public override void Awake() {
        base.Awake();
        s_achievementWindow = this;

        if(!m_initialized) {
            Initialize();
        }

        m_gridEx.onDragFinished += RefreshItems;
        m_gridEx.onDragging += RefreshItems;
    }

    public virtual void Initialize() {
        if(!m_initialized) {
            // The template stays hidden and is used only as the source for clones parented
            // alongside it.
            m_item.gameObject.SetActive(false);
            for (int i = 0; i < s_numEntries; ++i) {
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(m_item.gameObject);
                go.name = "Entry" + i.ToString("0000");
                m_items[i] = go.GetComponent<AchievementItem>();
                m_items[i].m_index = i;
                go.transform.parent = m_item.gameObject.transform.parent;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                m_items[i].Initialize();
            }
            m_initialized = true;
            StartCoroutine(LateStart(true));
        }
    }

    /// <summary>
    /// Waits one frame so the grid has its children before resetting the scroll and layout. It then
    /// rounds the window's local position to whole units. The sort argument is not read.
    /// </summary>
    protected IEnumerator LateStart(bool sort) {
        yield return null;
        m_scrollPanel.ResetPosition();
        m_gridEx.Reposition();

        Vector3 pos = this.transform.localPosition;
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        transform.localPosition = pos;
    }

    // This is called from the infinite grid display logic above.
    protected virtual void RefreshItems() {
        Transform[] currentItems = m_gridEx.m_currentItems;
        if (currentItems == null || currentItems.Length == 0) {
            return;
        }

        // Entries are matched by index only. Entry i goes to currentItems[i], and an entry is
        // reassigned only when it differs, so unchanged rows skip RefreshItem and image checks.
        AchievementItem t_item;
        for (int i = 0; i < m_sortedAchievementList.Count; ++i) {
            if (currentItems[i] != null) {
                t_item = currentItems[i].gameObject.GetComponent<AchievementItem>();
                if(t_item != null) {
                    if(t_item.achievementDataObject != m_sortedAchievementList[i]) {
                        t_item.achievementDataObject = m_sortedAchievementList[i];
                    }

                    t_item.gameObject.SetActive(true);
                }
            }
        }

        if (m_currentCubes != null) {
            // "{0:n0}" adds group separators with no decimals, for example 12345 becomes "12,345"
            // in a culture that uses commas.
            m_currentCubes.text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes));
        }
    }

    /// <summary>
    /// Redraws the rows' current data in place without rebinding them. It is used on open so that
    /// progress changed while the window was closed shows up.
    /// </summary>
    protected virtual void ForceRefreshItems() {
        Transform[] currentItems = m_gridEx.m_currentItems;
        List<RalveZo.AchievementDataObject> achievementList = BridafenGlobalVariables.s_globalVariables.m_achievementList;
        if (currentItems == null || currentItems.Length == 0) {
            return;
        }

        for (int i = 0; i < achievementList.Count; ++i) {
            if (currentItems[i] != null) {
                AchievementItem t_item = currentItems[i].gameObject.GetComponent<AchievementItem>();
                if (t_item != null) {
                    t_item.RefreshItem();
                }
            }
        }
    }

    private void SetItemDisplay() {
        for (int i = 0; i < s_numEntries; ++i) {
            m_items[i].gameObject.SetActive(false);
        }
    }

    public override void OnOpen() {
        base.OnOpen();
        BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kAchievements, false);
        ForceRefreshItems();
        // Sizes the grid for the full list first; Sort then resets the count to the filtered
        // length.
        m_gridEx.currentNumChildren = BridafenGlobalVariables.s_globalVariables.m_achievementList.Count;
        m_gridEx.Reposition();
        Sort();
    }

    public void SortPressed() {
        string sortString = UIPopupList.current.value;
        // The parse ignores case, so the popup text maps straight back onto the enum.
        m_sortFilter = (SortFilter)System.Enum.Parse(typeof(SortFilter), sortString, true);
        Sort();
    }

    protected virtual void Sort() {
        List<RalveZo.AchievementDataObject> achievementList = BridafenGlobalVariables.s_globalVariables.m_achievementList;

        List<RalveZo.AchievementDataObject> originalList = new List<RalveZo.AchievementDataObject>(achievementList);
        m_sortedAchievementList.Clear();

        int i = 0, j = 0;
        // Exchange sort by ascending Progress on a copy, so the global list order is untouched.
        // For example, progress [5, 2, 7]: at i=0, 2 < 5 swaps to [2, 5, 7], and 7 is not less
        // than 2; at i=1, 7 is not less than 5.
        for (i = 0; i < originalList.Count - 1; ++i) {
            for (j = i + 1; j < originalList.Count; ++j) {
                RalveZo.AchievementDataObject ado1 = originalList[i];
                RalveZo.AchievementDataObject ado2 = originalList[j];

                int progress1 = ado1.Progress;
                float progress2 = ado2.Progress;
                if (progress2 < progress1) {
                    originalList[i] = ado2;
                    originalList[j] = ado1;
                }
            }
        }

        // Filter out for incomplete or complete...
        for (i = 0; i < originalList.Count; ++i) {
            // "Started" means not achieved and a counter value above zero. "Incomplete" includes
            // entries with no progress at all.
            if(m_sortFilter == SortFilter.All ||
              (originalList[i].Flag && m_sortFilter == SortFilter.Completed) || 
              (!originalList[i].Flag && m_sortFilter == SortFilter.Incomplete) || 
              (!originalList[i].Flag && originalList[i].m_achievementCounter != null && originalList[i].m_achievementCounter.GetVal() > 0 && m_sortFilter == SortFilter.Started))
            {
                m_sortedAchievementList.Add(originalList[i]);
            }
        }

        // All pooled rows are hidden first. RefreshItems then reactivates only those the grid
        // assigned an entry, so rows beyond the filtered count stay hidden.
        for (i = 0; i < s_numEntries; ++i) {
            m_items[i].gameObject.SetActive(false);
        }
        m_item.gameObject.SetActive(false);

        m_gridEx.currentNumChildren = m_sortedAchievementList.Count;
        m_gridEx.Reposition();
        RefreshItems();                
        StartCoroutine(LateStart(false));
    }

    public void OpenStore() {
        StoreWindow t_storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
        t_storeWindow.DisplayItems = true;
        // Opens the store with the "blue" item preselected.
        t_storeWindow.m_itemToOpenTo = "blue";
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    public override void Back() {
        CloseWindow();
    }
}
