/*
 * Shows one event's levels in a scrolling grid using a fixed pool of eight item widgets. Setup
 * builds the pool once, resets it, takes the player's current level ID from the event points, then
 * UpdateLevels keeps only this event's levels up to one past the current one and sorts them, and
 * Refresh lays out the grid. RefreshItems binds the sorted levels to the grid's visible
 * transforms, and also runs during and after every drag. The first instance to wake is kept in a
 * static field.
 */
using UnityEngine;
using System.Collections.Generic;
public class EventLevelSelect : MonoBehaviour {

	public UIScrollView m_scrollView;
	public UIGridExtended m_gridEx;
	public EventLevelItem m_item;
	
	private const int c_numItems = 8;
	
	private bool m_initialized;
	private List<EventLevelItem> m_itemList = new List<EventLevelItem>();
	private List<EventEndlessDungeonLevelInfo> m_levelList = new List<EventEndlessDungeonLevelInfo>();
	private int m_currentLevelID;
	private int m_currentLevelNum;
	
	private EventInfo m_eventInfo;
	
	public static EventLevelSelect s_eventLevelSelect = null;

	private int m_minItems = 4;

	public void Awake()
	{
		// Only the first instance registers itself; later instances do not replace it.
		if (s_eventLevelSelect == null)
		{
			s_eventLevelSelect = this;
		}

		Init();
		// The grid recycles transforms while dragging, so the items are bound again on each drag
		// step and when the drag ends.
		m_gridEx.onDragFinished += RefreshItems;
		m_gridEx.onDragging += RefreshItems;
	}
	
	public void Init()
	{
		if (!m_initialized)
		{
			// The scene's template item is pool entry 0, and seven clones are added, giving
			// c_numItems entries.
			m_itemList.Add(m_item);
			for (int i = 1; i < c_numItems; ++i)
			{
				GameObject currentItemObj = CUtilFunctions.InstantiateSharedParent(m_item.gameObject);
				currentItemObj.name = "EventItem" + i;
				
				EventLevelItem currentItem = currentItemObj.GetComponent<EventLevelItem>();
				currentItem.Init();
				
				m_itemList.Add(currentItem);
			}
			m_initialized = true;
		}
	}
	
	public void Setup(EventInfo eventInfo)
	{
		Init();
		TurnOff();
		m_eventInfo = eventInfo;

		// With no points record the ID is 0. If no row has ID 0, the level number stays 0 and only
		// levels up to 1 remain listed.
		if(m_eventInfo.m_points != null)
			m_currentLevelID = m_eventInfo.m_points.m_level;
		else m_currentLevelID = 0;
		m_currentLevelNum = 0;
		
		UpdateLevels();
		Refresh();
	}
	
	protected void UpdateLevels()
	{
		List<DatabaseObject> epl = StaticDatatableManager.Singleton.GetTable("EventEndlessDungeonTable");
		
		m_levelList.Clear();
		int eid = int.Parse(m_eventInfo.ID);
		for(int i = 0; i < epl.Count; i++)
		{
			var level = epl[i] as EventEndlessDungeonLevelInfo;
			if(level != null && level.m_eventID == eid)
			{
				m_levelList.Add(level);
			}
		}
		
		// The match is on the row ID, not the level number; the matched row's m_level becomes the
		// current level number.
		var curLevel = m_levelList.Find(a => System.Convert.ToInt32(a.ID) == m_currentLevelID);
		if(curLevel != null)
		{
			m_currentLevelNum = curLevel.m_level;
		}
		
		// Example: current level 3 keeps every level of 4 or below, so one unplayed level is shown
		// after the played ones.
		m_levelList.RemoveAll(a => a.m_level > m_currentLevelNum+1);
		m_levelList.Sort((a,b)=>a.m_level.CompareTo(b.m_level));
	}

	public void Refresh()
	{
		m_scrollView.ResetPosition();
		m_gridEx.currentNumChildren = m_levelList.Count;
		m_gridEx.Reposition();
		RefreshItems();

		// With four or more levels the view resets to the far end (x = 1), where the highest
		// levels sit; with fewer it resets to the start.
		if(m_levelList.Count >= m_minItems)
		{
			m_scrollView.relativePositionOnReset.x = 1.0f;
		}
		else
		{
			m_scrollView.relativePositionOnReset.x = 0.0f;
		}

		// The reset and the reposition are repeated because ResetPosition reads
		// relativePositionOnReset, which was only set just above.
		m_scrollView.ResetPosition();
		m_gridEx.Reposition();
		RefreshItems();
	}

	public void RefreshItems()
	{
		Transform[] visibleItems = m_gridEx.m_currentItems;
		if (visibleItems == null || visibleItems.Length == 0)
		{
			return;
		}
		
		// List index i is paired with visible transform i, so m_currentItems needs at least as
		// many entries as m_levelList.
		for (int i = 0; i < m_levelList.Count; ++i)
		{
			if (visibleItems[i] != null)
			{
				EventLevelItem currentItemObj = visibleItems[i].gameObject.GetComponent<EventLevelItem>();
				if(currentItemObj != null)
				{
					// An item is set up again only when it shows a different level. Completed
					// means a level at or below the current level: with current 3, level 4 is not
					// completed.
					if((currentItemObj.m_info != m_levelList[i]))
					{
						bool completed = m_levelList[i].m_level <= m_currentLevelNum;
						currentItemObj.Setup(m_levelList[i], m_eventInfo, completed);
					}
					
					currentItemObj.gameObject.SetActive(true);
				}
			}
		}
	}
	
	public void TurnOff()
	{
		m_scrollView.ResetPosition();
		m_gridEx.Reposition();
		for (int i = 0; i < m_itemList.Count; ++i)
		{
			m_itemList[i].Reset();
		}
		// Also reached from OnDisable and Reset, so the items are always cleared and the event is
		// dropped when the window hides.
		m_eventInfo = null;
	}
	
	public void Reset()
	{
		TurnOff();
	}
	
	public void OnDisable()
	{
		TurnOff();
	}
}
