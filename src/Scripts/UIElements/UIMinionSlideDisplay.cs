/*
 * Presents the minion inventory as a sliding strip that reuses ten MinionInvItem slots, reloading
 * them as the view moves along m_inventoryList. Initialize creates the slots and ties them into a
 * ring. Sort writes a window of consecutive minions into them, starting at m_front, and picks the
 * centre slot m_display. Slot drag and press callbacks feed m_dx, which Update turns into the
 * fractional slide m_delta, with coasting and snapping after release and one MoveDisplay per whole
 * step, before UpdateDisplay positions and layers the slots around m_display.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMinionSlideDisplay : MonoBehaviour 
{
    /// <summary>
    /// Slot count; lists longer than this are shown by recycling slots.
    /// </summary>
    protected const int s_numEntries = 10;
    protected MinionInvItem[] m_items = new MinionInvItem[s_numEntries];
	List<GameObject> m_rotatingList;
	LinkedListEx<MinionInvItem> m_list = new LinkedListEx<MinionInvItem>();
	/// <summary>
	/// Slot with the lowest minion index currently loaded; m_front.Previous holds the highest.
	/// </summary>
	LinkedListNodeEx<MinionInvItem> m_front;
	/// <summary>
	/// Centre slot, used by both the layout and GetDisplayItem.
	/// </summary>
	LinkedListNodeEx<MinionInvItem> m_display;
    protected List<CMinionItem> m_inventoryList = new List<CMinionItem>();
	
	public UILabel	    	m_inventoryCount;
	public GameObject		m_item;

	float m_widthOffset = 150;
	float m_displayPos;
	float m_layerPos;
	float m_itemWidth;
	Vector3	m_deckPos;
	/// <summary>
	/// Slide progress from m_display toward the following slot, between 0 and 1 after Update.
	/// </summary>
	float m_delta;
	public float m_slideDelta;
    float m_offset = 25;
    bool m_centering;
    bool m_floating;
    bool m_needUpdate;

	int m_currentIdx;
	int m_maxAvgFrames = 5;
    bool m_initialized;
	float m_deckX;
	float m_str = 3.5f;
	int m_depth = 100;
	float m_centerDelta = 0.05f;
	/// <summary>
	/// Per-frame slide amount, positive toward later minions.
	/// </summary>
	float m_dx;
	float m_runningAvg;
	int m_numAvgFrames;
    [HideInInspector]
	public bool m_allowSlide = true;
    public float m_RO = 0.99f;
    public float m_speed = 100.0f;
    // Returns the clicked Item's data when you click on the middle minion
    public MinionInvItem GetDisplayItem()
    {
        // Gives back the pooled slot, whose MinionItem is replaced whenever the slot is recycled.
        return m_display.Value;
    }
	void Awake()
	{
        // Guarded because Sort may already have built the slots.
        if(!m_initialized)
        {
            Initialize();
        }
        UpdateDisplay(0);
	}
    void Initialize()
    {
        DebugConsole.Log("Start Initialize");
        m_items[0] = m_item.GetComponent<MinionInvItem>();
        m_items[0].m_index = 0;
        m_list.AddLast(m_items[0]);
        GameObject temp;
        CUIEventReceiver itRec = m_items[0].GetComponent<CUIEventReceiver>();
        if (itRec != null)
        {
            itRec.m_dragCallback = OnDrag;
            itRec.m_pressCallback = OnPress;
        }

        for (int i = 1; i < s_numEntries; i++)
        {
            temp = (GameObject)Instantiate(m_item.gameObject);
            temp.name = "Entry" + i.ToString("0000");
            m_items[i] = temp.GetComponent<MinionInvItem>();
            m_items[i].m_index = i;
            temp.transform.parent = m_item.gameObject.transform.parent;
            temp.transform.localScale = Vector3.one;
            temp.transform.localPosition = Vector3.zero;
            m_items[i].Initialize();
            m_list.AddLast(m_items[i]);
            itRec = m_items[i].GetComponent<CUIEventReceiver>();
            if (itRec != null)
            {
                itRec.m_dragCallback = OnDrag;
                itRec.m_pressCallback = OnPress;
            }
        }
        m_front = m_list.First;
        m_display = m_list.First;

        // Closes the slots into the ring that MoveDisplay, UpdateDisplay and Sort's fill loop
        // depend on.
        m_front.AddBefore(m_list.Last);
        m_itemWidth = m_items[0].GetSpriteWidth();
        // The deck, centre and first following x positions all come from the sprite width; for a
        // width of 100 they are -537, -412 and -262.
        m_deckPos = Vector3.right * (-512f - m_itemWidth * 0.5f + m_offset);
	    m_displayPos = -512f + m_itemWidth * 0.5f + m_offset * 2;
	    m_layerPos = m_displayPos + m_widthOffset;
        
        m_initialized = true;
        DebugConsole.Log("End Initialize");
    }
    void Update()
    {
        float dDelta = 0;
        if(m_floating)
        {
            dDelta = m_dx / m_slideDelta;
            if (m_dx > 0)
            {
                // The int cast trims the speed each frame so it falls under 2 and stops; for
                // example, 10 becomes 9 because 10^0.99 is about 9.77.
                m_dx = (int)Mathf.Pow(m_dx, m_RO);
            }
            else
            {
                m_dx = -(int)Mathf.Pow(-m_dx, m_RO);
            }
            if (Mathf.Abs(m_dx) < 2)
            {
                m_dx = 0;
                m_centering = true;
            }
            // Nudges m_delta by m_centerDelta toward 0 or 1, whichever is nearer, then snaps it
            // and ends the motion once it is within one step.
            if (m_centering)
            {
                if (m_delta > 1 - m_centerDelta)
                {
                    m_delta = 1;
                    dDelta = 0;
                    m_centering = false;
                    m_floating = false;
                }
                else if (m_delta > 0.5f)
                {
                    dDelta = m_centerDelta;
                }
                else if (m_delta < m_centerDelta)
                {
                    m_delta = 0;
                    dDelta = 0;
                    m_centering = false;
                    m_floating = false;
                }
                else if (m_delta <= 0.5f)
				{
                    dDelta = -m_centerDelta;
                }
            }
        }
        else
        {
            if(m_needUpdate)
            {
                // A drag pending without a release is applied once, then m_dx is zeroed.
                dDelta = m_dx / m_slideDelta;
                m_dx = 0;
            }
            else
            {
                return;
            }
        }
        
        m_delta += dDelta;

		// Turns whole steps into slot moves; a refused move clamps m_delta to the edge, which ends
		// the loop.
		while (m_delta > 1)
		{
			if (m_display.Next != null)
			{
                if (MoveDisplay(1))
                {
                    m_delta--;
                }
                else
                {
                    m_delta = 1;
                }
			}
			else
			{
				m_delta = 0;
			}
		}
        while (m_delta < 0)
		{
			if (m_display.Previous != null)
			{
                if (MoveDisplay(-1))
                {
				    m_delta++;
                }
                else
                {
                    m_delta = 0;
                }
			}
			else
			{
				m_delta = 0;
			}
		}
        UpdateDisplay(m_delta);
        if(m_dx == 0 && !m_centering)
        {
            m_needUpdate = false;
        }
    }
    void InitDisplay()
    {
    }

	/// <summary>
	/// Loads a minion list and starts the window just before the selected minion, or earlier near
	/// the end so every slot fills; 30 minions with selection 28 start at 20. It does not lay out;
	/// the next UpdateDisplay does.
	/// </summary>
	public virtual void Sort(List<CMinionItem> minions)
	{
        if(!m_initialized)
        {
            Initialize();
        }
        m_inventoryList = minions;
        // hide all items
        int i;
        for (i = 0; i < s_numEntries; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }

        LinkedListNodeEx<MinionInvItem> temp = m_front;
        int idx = 0;
        int bufferItems = 0;
        // A match at index 0 leaves idx at 0, so the scan runs to the end.
        for (i = 0; i < minions.Count && idx == 0 && BridafenState.Singleton.m_currentSelectedMinion != null; ++i)
        {
            if (BridafenState.Singleton.m_currentSelectedMinion == minions[i])
                idx = i;
            if (minions.Count - (i + 1) < m_list.Count - 2)
                bufferItems++;
        }
        i = Mathf.Max(0, idx - bufferItems - 1);

        m_display = temp;
		if (minions.Count > 0)
		{
			// Fills the slots around the ring from m_front until it wraps or the minions run out;
			// the slot given index idx becomes the centre.
			do
			{
                if (i == idx)
                {
                    m_display = temp;
                }

				temp.Value.m_index = i;
				temp.Value.gameObject.name = i.ToString() + minions[i].m_data.m_displayName;
				temp.Value.MinionItem = minions[i++];
				temp.Value.gameObject.SetActive(true);
				temp = temp.Next;
			} while (temp != m_front && i < minions.Count);
		}

		m_dx = 0;
		m_delta = 0;
        m_floating = false;
		m_centering = false;
	}

    /// <summary>
    /// Moves the centre by one slot. When the list is longer than the pool, the slot leaving one
    /// end is reloaded with the next minion at the other end. Forward is refused once the centre
    /// holds index Count - 2; back is refused at minion 0 on the front slot.
    /// </summary>
    bool MoveDisplay(int dir)
    {
        LinkedListNodeEx<MinionInvItem> temp;
        int idx;
        if (dir > 0)
        {
            idx = m_front.Previous.Value.m_index;
            temp = m_front;
            if (m_inventoryList.Count > s_numEntries && idx < m_inventoryList.Count - 1)
            {
                if (m_front != m_display)
                {
                    m_front = m_front.Next;
                    temp.Value.MinionItem = m_inventoryList[idx + 1];
                    temp.Value.m_index = idx + 1;
                    temp.Value.gameObject.name = (idx + 1).ToString() + m_inventoryList[idx + 1].m_data.m_displayName;
                }
            }
			if (m_display.Value.m_index < m_inventoryList.Count - 2)
			{
            	m_display = m_display.Next;
			}
			else
			{
				return false;
			}
        }
        else
        {
            idx = m_front.Value.m_index;
			if (idx == 0 && m_display == m_front)
			{
				return false;
			}
            m_display = m_display.Previous;
            if (m_inventoryList.Count > s_numEntries && idx > 0)
            {
                if (m_front == m_display)
                {
                    m_front = m_front.Previous;
                    temp = m_front;
                    temp.Value.MinionItem = m_inventoryList[idx - 1];
                    temp.Value.m_index = idx - 1;
                    temp.Value.gameObject.name = (idx - 1).ToString() + m_inventoryList[idx - 1].m_data.m_displayName;
                }
            }
        }
        return true;
    }
	
	void OnPress(bool down)
	{
		// Ignored in tutorial steps 3, 4, 10 and 11; a release hands the averaged drag speed to
		// coasting.
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11)
		{
			if (down)
			{
                m_dx = 0;
                m_numAvgFrames = 0;
                m_runningAvg = 0;
            }
            else
            {
                m_dx = m_runningAvg;
            }
            m_floating = !down;
		}
	}
	
	/// <summary>
	/// Receiver overload with the same check, forwarding to the method above.
	/// </summary>
	void OnPress(bool down, CUIEventReceiver item)
	{
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11)
		{
			OnPress(down);
		}
	}
	

    void OnDrag(Vector2 delta)
    {
        if (m_allowSlide && BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11)
        {

            delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords(delta);
            // Dragging right yields a negative m_dx and dragging left a positive one, clamped to
            // m_speed.
            if (delta.x > 0)
            {
                m_dx = Mathf.Max(-delta.x, -m_speed);
            }
            else
            {
                m_dx = Mathf.Min(-delta.x, m_speed);
            }
            // Restarts the average on a change of direction; otherwise it averages up to five
            // samples and then blends each new one in at one fifth, so 10 and 20 give 12.
            if (m_runningAvg * m_dx < 0)
            {
                m_runningAvg = m_dx;
                m_numAvgFrames = 1;
            }
            else if (m_numAvgFrames < m_maxAvgFrames)
            {
                m_runningAvg = (m_runningAvg * m_numAvgFrames + m_dx) / (m_numAvgFrames + 1);
                m_numAvgFrames++;
            }
            else
            {
                m_runningAvg = (m_runningAvg * (m_numAvgFrames - 1) + m_dx) / m_numAvgFrames;
            }
            m_needUpdate = true;
        }
    }
	
  	void OnDrag(Vector2 delta, CUIEventReceiver item)
	{
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11)
		{
			OnDrag(delta);
		}
	}
	
	/// <summary>
	/// Lays the slots out around m_display. The centre shifts left by (m_itemWidth + m_offset) *
	/// delta, earlier slots stack at m_deckPos, later slots start at m_layerPos with m_widthOffset
	/// spacing, and depths fall by two per slot from m_depth.
	/// </summary>
	public void UpdateDisplay(float delta)
	{
		if (m_display.Next == null)
		{
			delta = 0;
		}
		int depth = m_depth;
		Vector3 transVec = Vector3.zero;
		transVec.x = m_displayPos - (m_itemWidth + m_offset) * delta;
		transVec.y = m_display.Value.m_currentY;
		m_display.Value.transform.localPosition = transVec;
		m_display.Value.transform.localScale = Vector3.one;
		m_display.Value.m_panel.depth = depth--;
		m_display.Value.m_subPanel.depth = depth--;
        m_display.Value.SetMinionDisplayLocation(1);
		transVec.y = 0;
		int i = 0;

		LinkedListNodeEx<MinionInvItem> temp = null;
		if (m_display != m_front)
		{
			temp = m_display.Previous;
		}
		Vector3 tempDeckPos = m_deckPos;
		i = 0;
		while (temp != null && temp != m_front.Previous)
		{
			tempDeckPos.y = temp.Value.m_currentY;
			temp.Value.transform.localPosition = tempDeckPos;
			temp.Value.transform.localScale = Vector3.one;
            temp.Value.SetMinionDisplayLocation(1);
			temp.Value.m_panel.depth = depth--;
			temp.Value.m_subPanel.depth = depth--;
			temp = temp.Previous;
			++i;
		}

		temp = m_display.Next;
		i = 0;
		float tempDelta = delta;
		while (temp != null && temp != m_front)
		{
			temp.Value.m_panel.depth = depth--;
			temp.Value.m_subPanel.depth = depth--;
			// Only the first following slot uses delta, growing from 0.9 to full scale as it moves
			// left by m_widthOffset * delta.
			temp.Value.transform.localScale = Vector3.Lerp(Vector3.one * 0.9f, Vector3.one, tempDelta);
            if (m_allowSlide)
            {
                // With sliding off, x stays at the centre slot's x.
                transVec.x = m_layerPos + (i * m_widthOffset) - m_widthOffset * delta;
            }
			transVec.y = temp.Value.m_currentY;
			temp.Value.transform.localPosition = transVec;
            temp.Value.SetMinionDisplayLocation(tempDelta);
			temp = temp.Next;

			++i;
			tempDelta = 0;
		}
	}

}
