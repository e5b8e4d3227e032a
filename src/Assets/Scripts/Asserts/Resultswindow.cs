/*
 * Shows the results overlay after a battle: rank and XP labels, score and high score, a pooled
 * list of hero entries, and cube and token reward counts. Awake and Start both call Initialize,
 * guarded by m_initialized, which clones the template item s_numEntries times under the template's
 * parent. Start then sets m_started so that Reset, which OnOpen also calls, can refill the window.
 * Sort writes every label and assigns heroes to entries, and the LateStart coroutine runs a frame
 * later to lay out the grid, reset the scroll and round the window position. Closing the window
 * also ends the battle on the game board.
 */
using System.Collections;
using UnityEngine;
using System;

public class ResultsWindow : COverlayWindow
{
    /// <summary>
    /// Size of the entry pool, so at most 50 heroes are listed; any beyond that are not shown.
    /// </summary>
    private const int s_numEntries = 50;

    public InventoryItem m_item; //The template item that the other ones will be based off
    public UIGrid m_grid; //Grid that displays the items
    public UIScrollBar m_scrollbar; //Reference to scrollbar to reset it
    public UIScrollView m_dragPanel; //Reference to dragpanel to reset it

    /// <summary>
    /// Filled by Initialize; each slot's m_index equals its position in this array.
    /// </summary>
    private InventoryItem[] m_items = new InventoryItem[s_numEntries];

    Vector2 m_faceDir = new Vector2(0,-1.0f);
    private HeroAssetManager.HeroLoadData m_loadData = null;

    /// <summary>
    /// Set in Awake, so it points to the most recently awakened instance.
    /// </summary>
    public static ResultsWindow s_inventoryWindow; 
    public UISlider m_progressbar;
    public UILabel m_rank;
    public UILabel m_earnedXP;
    public UILabel m_nextLvl;
    public UITexture m_friendTexture;
    public UILabel m_friendName;
    public UILabel m_friendRank;
    public UILabel m_numAttempts;
    public UILabel m_highScore;
    public UILabel m_score;
    public GameObject m_newHighScore;
    public GameObject m_cubeDisplay;
    public GameObject m_tokenDisplay;
    public UILabel  m_cubeAmount;
    public UILabel  m_tokenAmount;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        if(!m_initialized)
            Initialize();

        m_started = true;
        Reset();
    }

    public override void Reset()
    {
        // A Reset that comes before Start does nothing, so the base reset, layout and refill wait
        // until Start has run.
        if (!m_started)
            return;

        // Any exception in these steps is caught and logged, and "Reset Done" is logged in either
        // case.
        try
        {
            base.Reset();

            m_grid.Reposition();
            m_dragPanel.ResetPosition();
            m_scrollbar.value = 0.0f;
            m_scrollbar.ForceUpdate();
            Sort();

        }
        catch (Exception)
        {
            DebugConsole.Log("Reset Error ");
        }

        DebugConsole.Log("Reset Done");
    }

    InventoryItem m_selectedItem;
    /// <summary>
    /// Choosing the item that is already selected returns early; otherwise the previous item is
    /// unhighlighted before the new one is highlighted.
    /// </summary>
    public void SelectedItem(InventoryItem item)
    {
        if (item == m_selectedItem)
            return;

        if (m_selectedItem != null)
        {

            m_selectedItem.Highlight(false);
        }

        m_selectedItem = item;
        m_selectedItem.Highlight(true);

    }


    public override void Awake()
    {
        base.Awake();
        s_inventoryWindow = this;
        m_loadData = new HeroAssetManager.HeroLoadData();

        if (!m_initialized)
            Initialize();
    }

   
    /// <summary>
    /// Both Awake and Start call Initialize, and this flag keeps the entries from being cloned
    /// twice.
    /// </summary>
    private bool m_initialized = false;  
    private bool m_started = false;
  
    public virtual void Initialize()
    {
        if (m_initialized == false)
        {
            // The template is hidden so only its clones show, and clones of an inactive object
            // start inactive until Sort activates them.
            m_item.gameObject.SetActive(false);
            //Create our initial entries
            for (int i = 0; i < s_numEntries; i++)
            {
                GameObject newItem = (GameObject)GameObject.Instantiate(m_item.gameObject);
                // Zero-padded index, so i of 7 gives "Entry0007".
                newItem.name = "Entry" + i.ToString("0000");
                m_items[i] = newItem.GetComponent<InventoryItem>();
                m_items[i].m_index = i;
                newItem.transform.parent = m_item.gameObject.transform.parent;
                newItem.transform.localScale = Vector3.one;
                newItem.transform.localPosition = Vector3.zero;
                m_items[i].Initialize();
            }

            m_initialized = true;
            StartCoroutine(LateStart(true));
        }
    }

    private IEnumerator LateStart(bool sort)
    {
        // Waits one frame before laying out the grid and resetting the scroll position.
        yield return null;
        m_grid.Reposition();
        m_dragPanel.ResetPosition();
        m_scrollbar.value = 0.0f;
        m_scrollbar.ForceUpdate();
        Vector3 pos = transform.localPosition;
        // Rounds each axis to a whole unit, so an x of 12.6 becomes 13.
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        transform.localPosition = pos;
        
        // Initialize passes true so the first layout also fills the data; Sort passes false, since
        // passing true would start Sort again every frame.
        if(sort)
            Sort();

    }

    void Sort()
    {
        
        m_rank.text = "Rank 10";
        m_progressbar.value = 0.75f;
        m_earnedXP.text = "+40";
        m_nextLvl.text = "Next: 182";
        m_friendName.text = "BunnyPuncher";
        m_friendRank.text = "Rank 15";
        m_highScore.text = BridafenGameBoard.s_gameBoard.m_currentMapSpot.HighScore.ToString();
        m_newHighScore.SetActive(BridafenState.Singleton.m_highScore);
        // The n0 format adds group separators with no decimals, so 1234567 shows as "1,234,567"
        // under a culture that groups with commas.
        m_score.text = string.Format("{0:n0}", BridafenState.Singleton.m_lastScore);

        //Lets build our hero list
        {
            System.Collections.Generic.List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes;
            System.Collections.Generic.List<CHeroItem> sortedList = new System.Collections.Generic.List<CHeroItem>(heroes);
            int i = 0;
            // Fills entries up to whichever is smaller, the hero count or 50; with 3 heroes,
            // entries 0 to 2 are shown and the next loop continues from i = 3 to hide entries 3 to
            // 49.
            for (i = 0; i < heroes.Count && i < s_numEntries; i++)
            {
                m_items[i].gameObject.SetActive(true);
                m_items[i].HeroItem = sortedList[i];
            }
            //Deactive unused items
            for (; i < s_numEntries; i++)
            {
                m_items[i].gameObject.SetActive(false);
            }
        }

        // Each display is shown only for a positive reward, while its amount text is written
        // either way.
        m_cubeDisplay.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0);
        m_cubeAmount.text = BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward.ToString();

        m_tokenDisplay.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0);
        m_tokenAmount.text = BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward.ToString();

        StartCoroutine(LateStart(false));
    }

    public override void OnOpen()
    {
        base.OnOpen();
        Reset();
    }

   
    void HeroLoaded(HeroAssetManager.HeroLoadData loadData)
    {
        if(loadData.m_loadStatus == HeroAssetManager.LoadStatus.kLoaded)
        {
            HeroAssetManager.Singleton.UnloadHero(m_loadData.m_defId);
        }
    }

    public override void Close()
    {
        base.Close();
        // Ending the battle runs after the base close.
        BridafenGameBoard.s_gameBoard.EndBattle();
    }

    public void CloseButtonSound()
    {
    }
}
