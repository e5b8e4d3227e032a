/*
 * Lists an event's rewards in a pooled scrolling grid and springs the panel toward the next reward
 * the player has not reached. Setup collects this event's rewards, picks the one needing the
 * fewest extra cubes, sorts by requirement and works out the scroll target. Refresh binds the
 * items and, if there is a next reward, starts a SpringPanel plus a coroutine that repositions and
 * rebinds every frame until the spring's onFinished (FinishScrolling) clears m_scrolling. Setup2
 * shows only rewards listed on the player, with no focus scroll. OnDisable ends the scroll loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventRewardsUI : MonoBehaviour {

	public UIScrollView m_scrollView;
	private UICenterOnChild m_centerOnChild;
	public UIGridExtended m_gridEx;
	public EventRewardUIItem m_item;
	public Texture2D m_loadingImage;
	
	private const int c_numItems = 8;

	private bool m_initialized;
	private bool m_posInit;
	private List<EventRewardUIItem> m_itemList = new List<EventRewardUIItem>();
	private List<EventReward> m_rewardList = new List<EventReward>();
	private EventInfo m_eventInfo;
	private Vector3 m_focusRewardOffset = Vector3.zero;
	
	public SpringPanel.OnFinished onFinished;
	public float m_springStrength = 0.2f;
	private EventReward m_nextReward;
	private Vector3 m_initPosition;

	private GameObject m_centerItem;
	private bool m_scrolling = false;

	[HideInInspector]
	public static Texture2D s_loadingImage;

	public void Awake()
	{
		// The first instance's texture becomes the shared placeholder that EventRewardUIItem
		// reads.
		if(s_loadingImage == null)
		{
			s_loadingImage = m_loadingImage;
		}

		Init();
		
		m_gridEx.onDragFinished += RefreshItems;
		m_gridEx.onDragging += RefreshItems;
		m_centerOnChild = m_scrollView.gameObject.GetComponent<UICenterOnChild>();
	}

	public void Init()
	{
		if (!m_initialized)
		{
			m_itemList.Add(m_item);
			for (int i = 1; i < c_numItems; ++i)
			{
				GameObject currentItemObj = CUtilFunctions.InstantiateSharedParent(m_item.gameObject);
				
				EventRewardUIItem currentItem = currentItemObj.GetComponent<EventRewardUIItem>();
				currentItem.Init();
				currentItemObj.name = "Item" + i;
				
				m_itemList.Add(currentItem);
			}
			m_initialized = true;
			// Set once; Refresh hands it to each new spring.
			onFinished = FinishScrolling;
		}
		// Reset on every Init, so each Setup starts with no focus target and no scroll running.
		m_nextReward = null;
		m_scrolling = false;
	}

	public void Setup(EventInfo eventInfo)
	{
		Init();
		TurnOff();
		// Captured only once, before any spring has moved the panel, so every focus offset is
		// measured from the unscrolled position.
		if(!m_posInit)
		{
			m_initPosition = m_scrollView.panel.transform.localPosition;
			m_posInit = true;
		}

		m_eventInfo = eventInfo;
		m_rewardList.Clear();
		
		int eventID = System.Convert.ToInt32(m_eventInfo.ID);
		List<DatabaseObject> rewards = StaticDatatableManager.Singleton.GetTable("EventRewards");

		int lowestNextCubeNum = int.MaxValue;
		int nextCubeNum = 0;
		int numCubes = 0;
		if(m_eventInfo != null && m_eventInfo.m_points != null){
			numCubes = m_eventInfo.m_points.m_points;
		}

		if(rewards != null)
		{
			for(int i = 0; i < rewards.Count; ++i)
			{
				EventReward reward = (EventReward)rewards[i];
				
				if(reward != null && reward.m_eventID == eventID)
				{
					// Example: with 150 cubes and rewards needing 100, 200 and 500, the gaps are
					// -50, 50 and 350, so 200 is picked. If every reward is reached, none is
					// picked and Refresh does not scroll.
					nextCubeNum = reward.m_eventCubeReq - numCubes;
					if(nextCubeNum > 0 && nextCubeNum < lowestNextCubeNum){
						m_nextReward = reward;
						lowestNextCubeNum = nextCubeNum;
					}
					m_rewardList.Add(reward);
				}
			}
		}
		
		m_rewardList.Sort((a,b)=>a.m_eventCubeReq.CompareTo(b.m_eventCubeReq));

		// Example: the next reward at sorted index 2 with a cellWidth of 200 targets 400 units
		// left of the start. An index of -1 (no next reward) is clamped to 0.
		m_focusRewardOffset = m_initPosition + Vector3.left * m_gridEx.cellWidth * Mathf.Max(m_rewardList.FindIndex(a=>a==m_nextReward),0);
		Refresh();
	}

	public void Setup2(EventInfo eventInfo)
	{
		Init();
		TurnOff();
		
		m_eventInfo = eventInfo;
		m_rewardList.Clear();
		
		int eventID = System.Convert.ToInt32(m_eventInfo.ID);
		List<DatabaseObject> rewards = StaticDatatableManager.Singleton.GetTable("EventRewards");
		// m_nextReward was cleared by Init and is not set here, so Refresh lays out without a
		// spring.
		List<int> availableRewards = BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs;
		
		if(rewards != null)
		{
			for(int i = 0; i < rewards.Count; ++i)
			{
				EventReward reward = (EventReward)rewards[i];
				
				if(reward != null && reward.m_eventID == eventID && availableRewards.Contains(System.Convert.ToInt32(reward.ID)))
				{
					m_rewardList.Add(reward);
				}
			}
		}
		
		m_rewardList.Sort((a,b)=>a.m_eventCubeReq.CompareTo(b.m_eventCubeReq));
		
		Refresh();
	}

	private void FinishScrolling()
	{
		m_gridEx.Reposition();
		m_scrollView.panel.Refresh();
		m_scrolling = false;
	}

	public void Refresh()
	{
		m_gridEx.currentNumChildren = m_rewardList.Count;
		m_gridEx.Reposition();
		RefreshItems();
		
		if(m_nextReward != null)
		{
			m_scrolling = true;
			
			// The spring moves the panel toward m_focusRewardOffset at m_springStrength. When it
			// finishes, FinishScrolling ends the coroutine loop below.
			SpringPanel sp = SpringPanel.Begin(m_scrollView.panel.cachedGameObject, m_focusRewardOffset, m_springStrength);
			sp.onFinished = onFinished;
			StartCoroutine(CR_WhileScrolling());
		}
	}

	IEnumerator CR_WhileScrolling()
	{
		// Each frame the grid is laid out and onDragging is fired, which Awake wired to
		// RefreshItems, so recycled items show the right reward while the panel moves.
		while(m_scrolling)
		{
			yield return null;
			m_gridEx.Reposition();
			m_gridEx.onDragging();
		}
	}

	public void RefreshItems()
	{
		m_centerItem = null;
		Transform[] visibleItems = m_gridEx.m_currentItems;
		if (visibleItems == null || visibleItems.Length == 0)
		{
			return;
		}
		
		for (int i = 0; i < m_rewardList.Count; ++i)
		{
			if (visibleItems[i] != null)
			{
				EventRewardUIItem currentItemObj = visibleItems[i].gameObject.GetComponent<EventRewardUIItem>();
				if(currentItemObj != null)
				{
					// A reward is collected when its requirement is at or below the player's
					// points. m_centerItem ends as the last collected item bound in this pass, or
					// null.
					if((currentItemObj.m_reward != m_rewardList[i]))
					{
						bool collected = m_eventInfo != null && m_eventInfo.m_points != null
							&& m_rewardList[i].m_eventCubeReq <= m_eventInfo.m_points.m_points; 
						currentItemObj.SetReward(m_rewardList[i], collected);

						if(collected)
						{
							m_centerItem = currentItemObj.gameObject;
						}
					}
					
					currentItemObj.gameObject.SetActive(true);
				}
			}
		}
	}
	
	public void TurnOff()
	{
		m_gridEx.Reposition();
		for (int i = 0; i < m_itemList.Count; ++i)
		{
			m_itemList[i].Reset();
		}
		m_eventInfo = null;
	}

	public void Reset()
	{
		// Unlike TurnOff, this also clears the reward list.
		m_rewardList.Clear();
		TurnOff();
	}

	public void OnDisable()
	{
		TurnOff();
		// Clearing m_scrolling stops CR_WhileScrolling after its next frame.
		m_scrolling = false;
		m_nextReward = null;
	}
}
