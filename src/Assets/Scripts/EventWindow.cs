/*
 * Drives a pop-up window for a timed event. On opening it hides every panel, shows a waiting
 * dialog and asks the game flow for event data. The callback stores that data, loads the event's
 * UI asset project for banner textures and rebuilds whichever sub-screen the stored WindowState
 * names. The four screens (main, rewards, level select, rules) are shown by toggling child
 * objects, and each click handler records its state so that close or back returns from a
 * sub-screen to the main screen before closing. Each frame, a countdown built from the event's
 * start and end strings fills the timer labels and switches to the no-event view once no time
 * remains. Plain data classes at the end carry the event, its tier loot, its points and
 * leaderboard rows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//
//	Assumption: UI handles user input and displays data returned by the controller.
//

public class EventWindow : CWindow
{
    /// <summary>
    /// Number of tier rows cloned from the template in Initialize; when an event has more loot
    /// entries than this, only the first seven after sorting get a row.
    /// </summary>
    protected const int		c_tierItemCount = 7;
	#region Data
	public UILabel						m_title;
	public GameObject					m_buttons;
    public GameObject					m_finished;
    public EventRewardsUI				m_rewardsList;
	public UITexture					m_largeBanner;
	public UITexture					m_smallBanner;
	public GameObject					m_mainScreen;
	public EventRules					m_rules;
	public EventLevelSelect				m_levelSelect;
	public EventRewardUIItem			m_nextReward;
	/// <summary>
	/// Which sub-screen is showing. EventInfoReceived uses it to rebuild that same screen when data
	/// arrives, and CloseClicked uses it to choose between returning to the main screen and
	/// closing.
	/// </summary>
	public enum WindowState
	{
		kMainWindow,
		kRewardsWindow,
		kLevelSelectWindow,
		kRulesWindow
	}
	private EventInfo					m_eventInfo;

    public GameObject                   m_eventPointsObject;
    public UILabel                      m_eventPointsLabel;

    public UILabel[]					m_timerLabels;

    // Tier control
    public UIScrollView                 m_tierScrollPanel;
    public UICenterOnChild              m_centerView;
    public UITable                      m_tierTable;
    public EventTierUI                  m_tierItem;

    /// <summary>
    /// Fixed pool of tier rows, filled once by Initialize; RefreshEventTierItems reuses these rows
    /// for each event rather than creating new ones.
    /// </summary>
    protected EventTierUI[]             m_tierItems = new EventTierUI[c_tierItemCount];
    private DataEditor.ProjectObject	m_project;
    /// <summary>
    /// Guards Initialize, which both Awake and OnOpen call, so the tier rows are cloned only once
    /// per instance.
    /// </summary>
    private bool						m_initialized = false;
	/// <summary>
	/// Row of the first tier not yet completed; LateStart scrolls it to the centre when it is set.
	/// </summary>
	private GameObject					m_centerItem = null;
    private EventTierUI                 m_centerEventItem = null;
    protected ParticleSystem2DManager.ParticleSystemPointer m_activeSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
    protected ParticleSystem2DManager.ParticleSystemPointer m_bgSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer();
    private WindowState                 m_state;

    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged and skip
    /// initialization there.
    /// </summary>
    public static EventWindow s_eventWindow;

	public EventInfo CurrentEvent { get { return m_eventInfo; } }
	public DataEditor.ProjectObject	UIProject { get { return m_project; } }
	public WindowState WindowMode { get { return m_state; } set { m_state = value; } }

	/// <summary>
	/// Orders loot by tier.
	/// </summary>
	private static Comparison<EventLoot> rewardComparison = delegate( EventLoot a, EventLoot b)
	{
        return a.m_tier.CompareTo(b.m_tier);
    };
	#endregion

	#region Events
	/// <summary>
	/// Buttons the close sound.
	/// </summary>
	public void ButtonCloseSound ()
	{
	}
    
    /// <summary>
    /// The event window's global close handling
    /// </summary>
    public void CloseClicked()
    {
        // From the main screen, or once the event is no longer active on any screen, this leaves
        // the window. From an active sub-screen it only goes back to the main screen.
        if (m_state == WindowState.kMainWindow || BridafenState.Singleton.eventActive == false)
        {
            // Outside battle, the rewards list is reset and the window closes. During battle, the
            // world map board is loaded instead, using the farthest-centring position mode.
            if (BridafenGameBoard.s_gameBoard.m_gamePortion != GamePortion.kInBattle)
            {
                m_rewardsList.Reset();
                CloseWindow();
            }
            else
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterFarthest;
                BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
            }
        }
        else
        {
            OpenMainScreen();
        }
    }
	#endregion

	#region Callbacks
	// Called when the window is opened.
	public override void OnOpen ()
	{
		base.OnOpen ();
        m_centerItem = null;
        m_centerEventItem = null;
        // Initializes instances that Awake skipped because another instance already held
        // s_eventWindow; for an instance that is already initialized, this does nothing.
        Initialize();
        // The waiting dialog stays up until EventInfoReceived disables it.
        CUIManager.Singleton.EnableWaitingDialog();
        BridafenGameFlow.Singleton.GetEventInfo(new BridafenGameFlow.EventCallback(EventInfoReceived));
        // Hides every panel and stops both particle systems; the screen named by m_state is shown
        // again by the data callback.
        CloseAll();
	}

    /// <summary>
    /// Closes the window (duh)
    /// </summary>
    public override void Close()
    {
        base.Close();
        // Every close resets the endless dungeon's last played level to -1.
        BridafenGlobalVariables.s_globalVariables.m_endlessDungeon.m_lastPlayedLevel = -1;
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
	public override void Awake()
	{
		base.Awake();
		if (s_eventWindow == null)
		{
			s_eventWindow = this;
			Initialize();
		}
	}

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public virtual void Initialize()
	{
		if (!m_initialized)
		{
			m_levelSelect.gameObject.SetActive(false);
			m_rules.gameObject.SetActive(false);
			m_rules.gameObject.SetActive(false);
			m_levelSelect.gameObject.SetActive(false);
			m_rewardsList.gameObject.SetActive(false);
			m_smallBanner.gameObject.SetActive(false);
			m_buttons.SetActive(true);
			m_mainScreen.SetActive(true);
            m_finished.SetActive(false);
			m_state = WindowState.kMainWindow;
			m_tierItem.gameObject.SetActive(false);
            for (int i = 0; i < c_tierItemCount; i++)
            {
                // Clones are named TierEntry0000 through TierEntry0006 and are parented beside the
                // hidden template, so the same table lays them out.
                GameObject		tierEntry = (GameObject)GameObject.Instantiate(m_tierItem.gameObject);
                tierEntry.name = "TierEntry" + i.ToString("0000");
                m_tierItems[i] = tierEntry.GetComponent<EventTierUI>();
                tierEntry.transform.parent = m_tierItem.gameObject.transform.parent;
                tierEntry.transform.localScale = Vector3.one;
                tierEntry.transform.localPosition = Vector3.zero;
            }

			m_initialized = true;

            // Overwrites whatever was assigned to m_centerView with the UICenterOnChild found on
            // the scroll panel.
            m_centerView = m_tierScrollPanel.gameObject.GetComponent<UICenterOnChild>();
            // LateStart waits one frame before resetting the scroll position.
            StartCoroutine(LateStart(true));
		}
	}

    /// <summary>
    /// Handle any actions that need to be run every frame.
    /// </summary>
	public void Update()
	{
        if (m_eventInfo == null) return;
        
        // Calculate the time remaining based on currently server time.
        DateTime		curTime = System.DateTime.Now;
        // DateTime.Parse throws on text it cannot read, so both date strings must parse whenever
        // m_eventInfo is set. This runs every frame.
        DateTime		eventStart = DateTime.Parse(m_eventInfo.m_start);
        DateTime		eventEnds = DateTime.Parse(m_eventInfo.m_end);
        TimeSpan		durationOfEvent = eventEnds.Subtract(eventStart);
        TimeSpan		currentDuration = (curTime.Subtract(eventStart)).Add(IMGameFace.m_account.m_deltaTime);
        // Remaining time is (end − start) − ((now − start) + delta), which equals end − now −
        // delta. For example, with start 10:00, end 12:00, now 11:00 and a delta of 5 minutes, the
        // result is 2h − 1h05 = 55 minutes.
        TimeSpan		timeRemaining = (durationOfEvent.Subtract(currentDuration));

		foreach (UILabel label in m_timerLabels)
		{
            string s = string.Empty;
            bool updateLabel = true;
            // More than a day left gives a string such as "2D 03:04:05", and less than a day gives
            // "03:04:05". When the remaining time is zero or negative, every component is at most
            // zero, so the else branch runs.
            if (timeRemaining.Days > 0)
            {
                s = timeRemaining.Days.ToString() + "D " + timeRemaining.Hours.ToString("00") + ":" + timeRemaining.Minutes.ToString("00") + ":" + timeRemaining.Seconds.ToString("00");
            }
            else if (timeRemaining.Hours > 0 || timeRemaining.Minutes > 0 || timeRemaining.Seconds > 0)
            {
                s = timeRemaining.Hours.ToString("00") + ":" + timeRemaining.Minutes.ToString("00") + ":" + timeRemaining.Seconds.ToString("00");
            }
            else
            {
                updateLabel = false;
            }

            if (updateLabel == true)
            {
                // The countdown string is inserted into the localized "evw.ui.timeleft" text with
                // string.Format.
                label.text = string.Format(IdolLanguage.Get("evw.ui.timeleft"), s);
            }
            else
            {
                label.text = IdolLanguage.Get("evw.ui.timeExp");
                // After expiry this marks the event inactive and shows the no-event view. Because
                // m_eventInfo stays set, this runs again every frame for each label.
                BridafenState.Singleton.eventActive = false;
                DisplayNoEvent();
            }
		}
	}

    /// <summary>
    /// Handle the level select button being clicked.
    /// </summary>
	public void LevelSelectClicked()
    {
		m_buttons.SetActive(false);
		m_mainScreen.SetActive(false);
		m_smallBanner.gameObject.SetActive(true);
		m_levelSelect.gameObject.SetActive(true);
		m_levelSelect.Setup(m_eventInfo);
		m_title.textKey = "evw.levels.title";
		m_finished.SetActive(false);
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
        if (m_bgSystemPointer.m_system != null)
        {
            m_bgSystemPointer.m_system.StopAndKillParticles();
        }

        // Stores the event's ID on the game board, converted with Convert.ToInt32, before any
        // level is chosen from the list.
        BridafenGameBoard.s_gameBoard.m_eventID = Convert.ToInt32(m_eventInfo.ID);
        m_state = WindowState.kLevelSelectWindow;
	}

    /// <summary>
    /// Refreshes the tier list.
    /// </summary>
    protected void RefreshEventTierItems()
    {
        if (m_eventInfo != null)
        {
            if (m_eventInfo.m_loot != null)
            {
                // Sorts the shared loot list in place, so m_eventInfo.m_loot itself ends up in
                // tier order.
                m_eventInfo.m_loot.Sort(rewardComparison);
                m_centerItem = null;
                for (int i = 0; i < m_tierItems.Length; ++i)
                {
                    // The first unfinished tier is marked and centered
                    if (i < m_eventInfo.m_loot.Count)
                    {
                        m_tierItems[i].gameObject.SetActive(true);
                        m_tierItems[i].lootData = m_eventInfo.m_loot[i];
                        m_tierItems[i].m_border.SetActive(false);
                        // Only the first row whose m_current is below m_total gets a border and
                        // becomes the centring target. For tiers at 5/5, 2/5 and 0/5, the second
                        // row is centred; if every tier is complete, no row is marked.
                        if (m_centerItem == null && m_eventInfo.m_loot[i].m_current < m_eventInfo.m_loot[i].m_total)
                        {
                            m_centerItem = m_tierItems[i].gameObject;
                            m_centerEventItem = m_tierItems[i];
                            m_centerEventItem.m_border.SetActive(true);
                        }
                    }
                    else
                    {
                        m_tierItems[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_tierItems.Length; ++i)
                {
                    m_tierItems[i].gameObject.SetActive(false);
                }
            }
        }
        // Repositions the table, then runs LateStart so that centring happens a frame after the
        // new layout.
        m_tierTable.Reposition();
        StartCoroutine(LateStart(true));
    }

    /// <summary>
    /// Refreshes the next reward.
    /// </summary>
	protected void RefreshNextReward()
	{
		// With no event, eventID is 0 and currentPoints stays 0, but the loop below is skipped, so
		// reward stays null.
		int 						eventID = (m_eventInfo != null) ? Convert.ToInt32(m_eventInfo.ID) : 0;
		List<DatabaseObject>		rewards = StaticDatatableManager.Singleton.GetTable("EventRewards");
		EventReward					reward = null;
		int							difference = int.MaxValue;
		int							temp;
	    int                         currentPoints = 0;

        if (m_eventInfo != null && m_eventInfo.m_points != null)
        {
            currentPoints = m_eventInfo.m_points.m_points;
        }

        // Picks this event's reward with the smallest positive cost still to earn. With 120 points
        // and requirements of 100, 150 and 300, the differences are −20, 30 and 180, so the 150
        // reward is chosen. Rewards already reached are skipped, and SetReward receives null when
        // none remain.
        if (rewards != null && m_eventInfo != null)
        {
            for (int i = 0; i < rewards.Count; ++i)
            {
                EventReward data = (EventReward)rewards[i];
                if (data != null && data.m_eventID == eventID)
                {
                    temp = data.m_eventCubeReq - currentPoints;
                    if (temp > 0 && temp < difference)
                    {
                        reward = data;
                        difference = temp;
                    }
                }
            }
        }

        m_nextReward.SetReward(reward, false);
	}

    /// <summary>
    /// Processes information in late start.
    /// </summary>
    /// <param name="sort">If set to <c>true</c> sort.</param>
    protected IEnumerator LateStart(bool sort)
    {
        // Waiting one frame lets the table layout settle. The centring component is then enabled
        // only around CenterOn and disabled straight afterwards.
        yield return null;
        m_tierScrollPanel.ResetPosition();
        m_centerView.enabled = true;
        if (m_centerItem != null)
        {
            m_centerView.CenterOn(m_centerItem.transform);
        }
        m_centerView.enabled = false;
    }

    /// <summary>
    /// Displays no event window
    /// </summary>
    public void DisplayNoEvent()
    {
        // Besides hiding every screen, this hides the points display and all timer labels;
        // OpenMainScreen brings the timers back, and EventInfoReceived brings back the points
        // display.
        m_mainScreen.SetActive(false);
        m_buttons.SetActive(false);
        m_rewardsList.gameObject.SetActive(false);
        m_smallBanner.gameObject.SetActive(false);
        m_rules.gameObject.SetActive(false);
        m_levelSelect.gameObject.SetActive(false);
        m_title.textKey = "evw.ui.title";
        m_finished.SetActive(true);
        m_eventPointsObject.SetActive(false);
        foreach (UILabel x in m_timerLabels)
        {
            x.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The event window's main screen
    /// </summary>
    public void OpenMainScreen()
    {
        m_mainScreen.SetActive(true);
        m_buttons.SetActive(true);
        m_rewardsList.gameObject.SetActive(false);
        m_smallBanner.gameObject.SetActive(false);
        m_rules.gameObject.SetActive(false);
        m_levelSelect.gameObject.SetActive(false);
        m_title.textKey = "evw.ui.title";
        m_finished.SetActive(false);
        foreach (UILabel x in m_timerLabels)
        {
            x.gameObject.SetActive(true);
        }

        if (m_eventInfo != null)
        {
            // Only tier events rebuild the tier rows; leaderboard events and any other type value
            // leave them as they are.
            switch (m_eventInfo.m_eventType)
            {
                case ((int)EventReward.EventRewardType.kTier):
                {
                    RefreshEventTierItems();
                    break;
                }
                case ((int)EventReward.EventRewardType.kLeaderBoard):
                {
                    break;
                }
            }
        }
        // Runs for every event type, and also when m_eventInfo is null, in which case the next
        // reward is cleared.
        RefreshNextReward();
        m_state = WindowState.kMainWindow;
    }

    /// <summary>
    /// Handle the rewards being clicked
    /// </summary>
    public void RewardsClicked()
    {
        m_rewardsList.gameObject.SetActive(true);
        m_rewardsList.Setup(m_eventInfo);
		m_buttons.SetActive(false);
		m_smallBanner.gameObject.SetActive(true);
		m_mainScreen.SetActive(false);
		m_finished.SetActive(false);
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
        if (m_bgSystemPointer.m_system != null)
        {
            m_bgSystemPointer.m_system.StopAndKillParticles();
        }
		m_title.textKey = "evw.rewards.title";
        m_state = WindowState.kRewardsWindow;
    }

    /// <summary>
    /// Handle the rules being clicked
    /// </summary>
	public void RulesClicked()
	{
		m_buttons.SetActive(false);
        m_mainScreen.SetActive(false);
        m_rules.gameObject.SetActive(true);
        m_rules.Setup(m_eventInfo);
        m_finished.SetActive(false);
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
        if (m_bgSystemPointer.m_system != null)
        {
            m_bgSystemPointer.m_system.StopAndKillParticles();
        }
		m_title.textKey = "evw.rules.title";
        m_state = WindowState.kRulesWindow;
	}

    /// <summary>
    /// Closes all elements of the window.
    /// </summary>
    public void CloseAll()
    {
        m_buttons.SetActive(false);
        m_mainScreen.SetActive(false);
        m_smallBanner.gameObject.SetActive(false);
        m_rewardsList.gameObject.SetActive(false);
        m_rules.gameObject.SetActive(false);
        m_levelSelect.gameObject.SetActive(false);
        m_finished.SetActive(false);
        m_eventPointsObject.SetActive(false);
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
        if (m_bgSystemPointer.m_system != null)
        {
            m_bgSystemPointer.m_system.StopAndKillParticles();
        }
    }
	#endregion

	#region API
    /// <summary>
    /// Handles the event info data callback
    /// </summary>
    /// <param name="ei">Ei.</param>
    public void EventInfoReceived(EventInfo ei)
    {
        // Removes the waiting dialog that OnOpen showed, whether or not data came back.
        CUIManager.Singleton.DisableDialog();
        if (ei == null)
        {
            UnloadEvent();
            m_eventInfo = null;
            DisplayNoEvent();
        }
        else
        {
            // Reloads the UI project only when none is loaded or the event ID or project name
            // changed. When m_project is null, the check stops before reading m_eventInfo.
            // UnloadEvent runs before m_eventInfo is replaced, so it unloads under the old project
            // name.
            if (m_project == null || m_eventInfo.ID != ei.ID || m_eventInfo.m_uiProjName != ei.m_uiProjName)
            {
                UnloadEvent();
                m_eventInfo = ei;
                DataEditor.Ptr<DataEditor.ProjectObject> temp = new DataEditor.Ptr<DataEditor.ProjectObject>();
                // The finished project is delivered to ProjectLoadedCallback, which sets m_project
                // and the banner textures.
                CAssetManager.Singleton.LoadProject(m_eventInfo.m_uiProjName, ProjectLoadedCallback, ref temp, transform, null);
            }

			m_eventInfo = ei;

			// Neither OnOpen nor Close resets m_state, so new data, or reopening the window,
			// rebuilds the screen that was last recorded.
			switch (m_state)
			{
			case WindowState.kMainWindow:
				OpenMainScreen();
				break;
			case WindowState.kLevelSelectWindow:
				LevelSelectClicked();
				break;
			case WindowState.kRewardsWindow:
				RewardsClicked();
				break;
			case WindowState.kRulesWindow:
				RulesClicked();
				break;
			}

			m_eventPointsObject.SetActive(true);
            if (m_eventInfo.m_points != null)
            {
                // "N0" adds group separators and no decimals, so 12345 shows as "12,345" under an
                // English culture.
                m_eventPointsLabel.text = m_eventInfo.m_points.m_points.ToString("N0");
            }
            else
            {
                m_eventPointsLabel.text = (0).ToString("N0");
            }
        }
    }

    public void UnloadEvent()
    {
        UnloadUIProject();
    }

    public void ProjectLoadedCallback(DataEditor.ProjectObject project, object param)
    {
        m_project = project;
        if (m_project != null)
        {
            // A node name containing "small" (any case) sets the small banner, and a name
            // containing "mini" sets the large banner. "small" is tested first, so a name
            // containing both goes to the small banner, and a later match overwrites an earlier
            // one.
            List<EngineData.ImageData> images = m_project.GetDescendentsOfType<EngineData.ImageData>();
            for (int i = 0; i < images.Count; ++i)
            {
                if (images[i].m_nodeName.ToLower().Contains("small"))
                {
                    m_smallBanner.mainTexture = images[i].GetAsTexture();
                }
                else if (images[i].m_nodeName.ToLower().Contains("mini"))
                {
                    m_largeBanner.mainTexture = images[i].GetAsTexture();
                }
            }
        }
    }

    /// <summary>
    /// Unloads the UI project.
    /// </summary>
    public void UnloadUIProject()
    {
        if (m_project != null)
        {
            // Uses m_eventInfo's project name, so this must run while m_eventInfo still describes
            // the project that was loaded.
            CAssetManager.Singleton.UnloadProject(m_eventInfo.m_uiProjName, m_project);
            m_project = null;
        }
    }

    /// <summary>
    /// Handle closing of the window.
    /// </summary>
	public override void Back ()
	{
		// The back action follows the same route as the close button.
		CloseClicked();
	}

	public void UnloadHeroIcons()
	{
        for (int i = 0; i < m_tierItems.Length; ++i)
        {
			// Sets DefID to 0 on the hero icon of each pooled tier row, including hidden ones.
			m_tierItems[i].m_heroIcon.DefID = 0;
		}
	}
	#endregion
}

/// <summary>
/// Event record from the game flow. m_start and m_end are parsed as dates every frame by
/// EventWindow.Update, and m_eventType is compared with EventRewardType values as integers.
/// </summary>
public class EventInfo : DatabaseObject
{
	public string					m_start = null;
	public string					m_end = null;
	public string					m_projName = null;
	public int						m_eventType;
	public bool						m_complete = false;
	public List<EventLoot>			m_loot = null;
	public List<EventLBLoot>		m_LBloot = null;
	public EventPoints				m_points = null;
	public LeaderboardData			m_lbData = null;
    public string					m_title = null;
	public string					m_uiProjName = null;
    public string                   m_worldMapName = null;
    public float                    m_worldMapLocationX = 0;
    public float                    m_worldMapLocationY = 0;
	/// <summary>
	/// Builds a new Vector2 from the two coordinate fields on each access.
	/// </summary>
	public Vector2					m_worldMapLocation { get { return new Vector2(m_worldMapLocationX, m_worldMapLocationY); } }
    public string                   m_worldMapImageProjName = null;
    public string                   m_worldMapHelpDataID = null;
}

/// <summary>
/// One tier of loot. The row is complete when m_current reaches m_total, and m_tier is the sort key
/// for display order.
/// </summary>
public class EventLoot : DatabaseObject
{
	public int						m_eventID;
	public int						m_rewardID;			//	loot item id not reward id
	public int						m_total;
	public int						m_current;
	public int						m_tier;
}

public class EventPoints : DatabaseObject
{
	public int						m_playerID;
	public int						m_eventid;
	public int						m_points;
	public int						m_level;
}

/// <summary>
/// Leaderboard loot covering the placements from m_minPlace to m_maxPlace.
/// </summary>
public class EventLBLoot : DatabaseObject
{
	public int						m_eventID;
	public int						m_rewardID;			//	loot item id not reward id
	public int						m_maxPlace;
	public int						m_minPlace;
}

public class LeaderboardData
{
	public int						m_rank = 0;
	public int						m_score = 0;
	public List<LeaderboardEntry>	m_top = null;
	public List<LeaderboardEntry>	m_around = null;

	/// <summary>
	/// Creates both entry lists empty, so a new instance never holds null lists.
	/// </summary>
	public LeaderboardData()
	{
		m_top = new List<LeaderboardEntry>();
		m_around = new List<LeaderboardEntry>();
	}
}
