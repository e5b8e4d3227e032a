/*
 * Shows a sideways-sliding list of heroes using only ten pooled InventoryItem slots, and reloads
 * those slots with neighbouring heroes as the list scrolls. Initialize builds the pool and links
 * the slots into a ring. Sort or SetDisplay then writes a window of consecutive heroes from
 * m_inventoryList into the slots, starting at m_front, and chooses the centre slot m_display. Drag
 * and press callbacks from each slot's CUIEventReceiver set m_dx. Update turns m_dx into the
 * fractional slide m_delta, adds coasting and snapping after release, and calls MoveDisplay each
 * time m_delta passes a whole step, after which UpdateDisplay lays the slots out around the
 * centre.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHeroSlideDisplay : MonoBehaviour 
{
    /// <summary>
    /// Number of slot objects; hero lists longer than this are shown by reloading slots as the view
    /// moves.
    /// </summary>
    protected const int s_numEntries = 10;
    protected InventoryItem[] m_items = new InventoryItem[s_numEntries];
	List<GameObject> m_rotatingList;
	/// <summary>
	/// Holds the same slots as m_items, in creation order; after Initialize the code walks it as a
	/// ring, following Next from m_front until it comes back to m_front.
	/// </summary>
	LinkedListEx<InventoryItem> m_list = new LinkedListEx<InventoryItem>();
	/// <summary>
	/// Slot holding the lowest hero index in the loaded window; m_front.Previous holds the highest,
	/// and slots from here up to the one before m_display form the deck.
	/// </summary>
	LinkedListNodeEx<InventoryItem> m_front;
	LinkedListNodeEx<InventoryItem> m_display;
    protected List<CHeroItem> m_inventoryList = new List<CHeroItem>();
	
	public UILabel	    	m_inventoryCount;
	public GameObject		m_item;

	float m_widthOffset = 150;
	float m_displayPos;
	float m_layerPos;
	float m_itemWidth;
	Vector3	m_deckPos;
	/// <summary>
	/// Progress from m_display toward the following slot, kept within 0..1 by Update; each whole
	/// step becomes one MoveDisplay.
	/// </summary>
	float m_delta;
	/// <summary>
	/// Divisor turning m_dx into a change of m_delta; for example, with 200 an m_dx of 50 advances
	/// the slide by a quarter of an item.
	/// </summary>
	public float m_slideDelta;
    float m_offset = 25;
    bool m_centering;
    /// <summary>
    /// True after release, while the slide coasts on m_dx and then snaps to a whole position.
    /// </summary>
    bool m_floating;
    /// <summary>
    /// Set by a drag so the next Update applies that drag's m_dx once, even before any release.
    /// </summary>
    bool m_needUpdate;

	int m_currentIdx;
	int m_maxAvgFrames = 5;
    bool m_initialized;
	float m_deckX;
	float m_str = 3.5f;
	int m_depth = 100;
	float m_centerDelta = 0.05f;
	/// <summary>
	/// Slide amount for the coming frame, positive toward later heroes; drags and release write it,
	/// and it decays while floating.
	/// </summary>
	float m_dx;
	/// <summary>
	/// Mean of recent drag amounts, restarted on a change of direction; it becomes the coasting
	/// speed on release.
	/// </summary>
	float m_runningAvg;
	int m_numAvgFrames;
    [HideInInspector]
	public bool m_allowSlide = true;
    /// <summary>
    /// Exponent applied to m_dx on each floating frame, so large speeds fall off faster.
    /// </summary>
    public float m_RO = 0.99f;
    public float m_speed = 100.0f;
    static int c_knightDefID = 17;
    static int c_barbarianDefID = 5;
    // Returns the clicked Item's data when you click on the middle hero
    public InventoryItem GetDisplayItem()
    {
        // Returns the pooled slot component, not the hero; its HeroItem changes whenever
        // MoveDisplay or Sort reloads that slot.
        return m_display.Value;
    }
	void Awake()
	{
        // Sort and SetDisplay also build the pool if they run first, so this flag stops it being
        // built twice.
        if(!m_initialized)
        {
            Initialize();
        }
        UpdateDisplay(0);
	}
    void Initialize()
    {
        DebugConsole.Log("Start Initialize");
        // The scene's own item object becomes slot 0; the other nine are clones of it placed under
        // the same parent.
        m_items[0] = m_item.GetComponent<InventoryItem>();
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
            m_items[i] = temp.GetComponent<InventoryItem>();
            m_items[i].m_index = i;
            temp.transform.parent = m_item.gameObject.transform.parent;
            temp.transform.localScale = Vector3.one;
            temp.transform.localPosition = Vector3.zero;
            // Only the clones get Initialize here; slot 0 is used as it already stands.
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

        // Links the front slot back to the last one. MoveDisplay and UpdateDisplay read
        // m_front.Previous, and the fill loops wrap back to m_front, so all of them depend on this
        // ring.
        m_front.AddBefore(m_list.Last);
        m_itemWidth = m_items[0].GetSpriteWidth();
        // For example, a sprite width of 200 gives a deck x of -512 - 100 + 25 = -587, a centre x
        // of -512 + 100 + 50 = -362, and a first following slot at -212.
        m_deckPos = Vector3.right * (-512f - m_itemWidth * 0.5f + m_offset);
	    m_displayPos = -512f + m_itemWidth * 0.5f + m_offset * 2;
	    m_layerPos = m_displayPos + m_widthOffset;
        
        m_initialized = true;
        DebugConsole.Log("End Initialize");
    }
    void Update()
    {
        float dDelta = 0;
        // While coasting, each frame adds m_dx / m_slideDelta to m_delta and shrinks m_dx;
        // otherwise only a pending drag is applied.
        if(m_floating)
        {
            dDelta = m_dx / m_slideDelta;
            if (m_dx > 0)
            {
                // Truncating to int lets the decay end: 100 becomes 95, and 3 becomes 2 and then
                // 1, which is under the stop threshold.
                m_dx = (int)Mathf.Pow(m_dx, m_RO);
            }
            else
            {
                m_dx = -(int)Mathf.Pow(-m_dx, m_RO);
            }
            // Once below 2, coasting stops and centering starts in this same frame.
            if (Mathf.Abs(m_dx) < 2)
            {
                m_dx = 0;
                m_centering = true;
            }
            // Moves m_delta by m_centerDelta toward the nearer whole position, replacing the
            // dDelta from m_dx: 0.7 rises until it is above 0.95 and then snaps to 1, while 0.3
            // falls until it is under 0.05 and then snaps to 0, which clears both flags.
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
                // The drag amount is used up here so it is applied only once.
                dDelta = m_dx / m_slideDelta;
                m_dx = 0;
            }
            else
            {
                return;
            }
        }
        
        m_delta += dDelta;

		// Each whole step past 1 becomes one MoveDisplay. If the move is refused, m_delta is
		// pinned at exactly 1, which ends the loop; at a slot with no Next it drops to 0.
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
        // Mirror of the loop above for sliding back: each step below 0 moves m_display back one
        // slot, or pins m_delta at 0 when the move is refused.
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
        // Keeps updating while coasting or centering; after a plain drag m_dx is already 0, so the
        // flag clears.
        if(m_dx == 0 && !m_centering)
        {
            m_needUpdate = false;
        }
    }
    void InitDisplay()
    {
    }

	/// <summary>
	/// Loads a hero list and centres the currently selected hero if it is found. It resets motion
	/// but does not lay out; that waits for the next UpdateDisplay call.
	/// </summary>
	public virtual void Sort(List<CHeroItem> heroes)
	{
        if(!m_initialized)
        {
            Initialize();
        }
        m_inventoryList = heroes;
        // hide all items
        int i;
        for (i = 0; i < s_numEntries; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }

        LinkedListNodeEx<InventoryItem> temp = m_front;
        int idx = 0;
        int bufferItems = 0;
        // Scans until the selection is found (a match at index 0 does not stop the scan) and
        // counts the scanned positions that have fewer than m_list.Count - 2 heroes after them.
        for (i = 0; i < heroes.Count && idx == 0 && BridafenState.Singleton.m_currentSelectedHero != null; ++i)
        {
            if (BridafenState.Singleton.m_currentSelectedHero == heroes[i])
                idx = i;
            if (heroes.Count - (i + 1) < m_list.Count - 2)
                bufferItems++;
        }


        // Starts one hero before the selection, or further back near the end so the slots stay
        // filled. With 20 heroes and selection 18, positions 12..18 count, giving 7 and a start of
        // 10, so the slots hold 10..19; with selection 5 the start is 4.
        i = Mathf.Max(0, idx - bufferItems - 1);

        m_display = temp;
		if (heroes.Count > 0)
		{
			// Fills the slots from m_front with consecutive heroes until the ring wraps or the
			// list ends, and leaves unused slots hidden; with an empty list m_display stays at
			// m_front.
			do
			{
                if (i == idx)
                {
                    m_display = temp;
                }

				temp.Value.m_index = i;
				temp.Value.gameObject.name = i.ToString() + heroes[i].m_data.m_name;
				temp.Value.HeroItem = heroes[i++];
				temp.Value.gameObject.SetActive(true);
				temp = temp.Next;
			} while (temp != m_front && i < heroes.Count);
		}

		m_dx = 0;
		m_delta = 0;
        m_floating = false;
		m_centering = false;
	}

    /// <summary>
    /// Steps m_display one slot forward (dir &gt; 0) or back, and recycles the slot at the far end
    /// when the list is longer than the pool. Returns false when the step is refused.
    /// </summary>
    bool MoveDisplay(int dir)
    {
        LinkedListNodeEx<InventoryItem> temp;
        int idx;
        if (dir > 0)
        {
            idx = m_front.Previous.Value.m_index;
            temp = m_front;
            // If more heroes lie past the highest loaded index, the old front slot is reloaded
            // with the next hero and m_front moves up. For example, window 4..13 with the display
            // on 5 becomes 5..14 with the display on 6. This runs before the display bound below
            // is checked.
            if (m_inventoryList.Count > s_numEntries && idx < m_inventoryList.Count - 1)
            {
                if (m_front != m_display)
                {
                    m_front = m_front.Next;
                    temp.Value.HeroItem = m_inventoryList[idx + 1];
                    temp.Value.m_index = idx + 1;
                    temp.Value.gameObject.name = (idx + 1).ToString() + m_inventoryList[idx + 1].m_data.m_name;
                }
            }
			// The display advances only while its index is below Count - 2, so sliding forward
			// stops with the centre at index Count - 2 at most.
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
			// Refused only when the front slot holds hero 0 and is already the centre.
			if (idx == 0 && m_display == m_front)
			{
				return false;
			}
            m_display = m_display.Previous;
            // When the display has just reached the front slot and earlier heroes exist, the
            // highest slot becomes the new front and takes the preceding hero; window 4..13
            // becomes 3..12.
            if (m_inventoryList.Count > s_numEntries && idx > 0)
            {
                if (m_front == m_display)
                {
                    m_front = m_front.Previous;
                    temp = m_front;
                    temp.Value.HeroItem = m_inventoryList[idx - 1];
                    temp.Value.m_index = idx - 1;
                    temp.Value.gameObject.name = (idx - 1).ToString() + m_inventoryList[idx - 1].m_data.m_name;
                }
            }
        }
        return true;
    }
	
	void OnPress(bool down)
	{
        // Input is ignored during tutorial steps 3, 4, 10 and 11, and while the active tutorial
        // entry has id 900.
        bool siegeTutorial = TutorialManager.Singleton() != null && TutorialManager.Singleton().m_activeEntry != null && TutorialManager.Singleton().m_activeEntry.m_id == 900;
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 && !siegeTutorial)
		{
			// A press clears the speed and the average, and a release coasts at the averaged drag
			// speed. With m_allowSlide off, drags never feed the average, so a release coasts at 0
			// and goes straight to centering.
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
	/// Overload that takes the sending receiver; it applies the same tutorial check and then
	/// forwards.
	/// </summary>
	void OnPress(bool down, CUIEventReceiver item)
	{
        bool siegeTutorial = TutorialManager.Singleton() != null && TutorialManager.Singleton().m_activeEntry != null && TutorialManager.Singleton().m_activeEntry.m_id == 900;
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 && !siegeTutorial)
		{
			OnPress(down);
		}
	}
	

    void OnDrag(Vector2 delta)
    {
        bool siegeTutorial = TutorialManager.Singleton() != null && TutorialManager.Singleton().m_activeEntry != null && TutorialManager.Singleton().m_activeEntry.m_id == 900;
        if (m_allowSlide && BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 && !siegeTutorial)
        {

            // Dragging right gives a negative m_dx (toward earlier heroes) and dragging left a
            // positive one, clamped to m_speed; for example, a drag of 150 to the right gives
            // -100.
            delta = BridafenGlobalVariables.s_globalVariables.ConvertFromScreenCoords(delta);
            if (delta.x > 0)
            {
                m_dx = Mathf.Max(-delta.x, -m_speed);
            }
            else
            {
                m_dx = Mathf.Min(-delta.x, m_speed);
            }
            // A true mean for the first five samples, after which old and new are weighted 4 to 1:
            // an average of 10 and a new 20 give 12.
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
        bool siegeTutorial = TutorialManager.Singleton() != null && TutorialManager.Singleton().m_activeEntry != null && TutorialManager.Singleton().m_activeEntry.m_id == 900;
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep != 3 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep != 10
            && BridafenGlobalVariables.s_globalVariables.TutorialStep != 11 && !siegeTutorial)
		{
			OnDrag(delta);
		}
	}
	
	/// <summary>
	/// Places every slot for the given fraction. The centre slot moves left by (m_itemWidth +
	/// m_offset) * delta, slots behind it pile up at m_deckPos, and slots after it sit
	/// m_widthOffset apart from m_layerPos. Panel depths drop by two per slot from m_depth, with
	/// the centre highest.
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
        m_display.Value.SetHeroDisplayLocation(1);
		transVec.y = 0;
		int i = 0;

		LinkedListNodeEx<InventoryItem> temp = null;
		if (m_display != m_front)
		{
			temp = m_display.Previous;
		}
		Vector3 tempDeckPos = m_deckPos;
		i = 0;
		// Walks back from the slot before the centre through m_front; all of these share one x but
		// keep their own y.
		while (temp != null && temp != m_front.Previous)
		{
			tempDeckPos.y = temp.Value.m_currentY;
			temp.Value.transform.localPosition = tempDeckPos;
			temp.Value.transform.localScale = Vector3.one;
            temp.Value.SetHeroDisplayLocation(1);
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
			// Only the slot right after the centre follows delta: at 0.5 it has scale 0.95 and
			// sits 75 left of m_layerPos, and at 1 it reaches the centre x. The rest stay at 0.9.
			temp.Value.transform.localScale = Vector3.Lerp(Vector3.one * 0.9f, Vector3.one, tempDelta);
            if (m_allowSlide)
            {
                // With sliding off, x keeps the centre slot's value, so the following slots are
                // placed at the centre x.
                transVec.x = m_layerPos + (i * m_widthOffset) - m_widthOffset * delta;
            }
			transVec.y = temp.Value.m_currentY;
			temp.Value.transform.localPosition = transVec;
            temp.Value.SetHeroDisplayLocation(tempDelta);
			temp = temp.Next;

			++i;
			tempDelta = 0;
		}
	}

	public void SetDisplay(int index)
	{
        // Shows the hero at index in the list already loaded, filling the slots as Sort does but
        // with at most one buffer slot. With 20 heroes, index 5 starts the window at 4, and index
        // 15 starts it at 13.
        if (index < 0 || index > m_inventoryList.Count)
        {
            return;
        }
        if (!m_initialized)
        {
            Initialize();
        }
        int i;
        for (i = 0; i < s_numEntries; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }

        LinkedListNodeEx<InventoryItem> temp = m_front;
        int idx = index;
        int bufferItems = 0;
        if (m_inventoryList.Count - index < m_list.Count - 2)
            bufferItems++;
        i = Mathf.Max(0, idx - bufferItems - 1);

        m_display = temp;
        if (m_inventoryList.Count > 0)
        {
            do
            {
                if (i == idx)
                {
                    m_display = temp;
                }
                temp.Value.m_index = i;
                temp.Value.gameObject.name = i.ToString() + m_inventoryList[i].m_data.m_name;
                temp.Value.HeroItem = m_inventoryList[i++];
                temp.Value.gameObject.SetActive(true);
                temp = temp.Next;
            } while (temp != m_front && i < m_inventoryList.Count);
        }
        m_dx = 0;
        m_delta = 0;
        m_floating = false;
        m_centering = false;
        // Unlike Sort, this applies the layout straight away.
        UpdateDisplay(0);
	}

	/// <summary>
	/// Logs each slot's hero from First to Last, marking m_front and m_display; it stops at Last
	/// explicitly because the list is walked as a ring.
	/// </summary>
	void DebugOutput()
	{
		LinkedListNodeEx<InventoryItem> temp = m_list.First;
		
		string messageString = string.Empty;
		while (temp != null)
		{
			if (temp.Value != null && temp.Value.HeroItem != null)
			{
				messageString += temp.Value.HeroItem.m_data.m_name;
			}
			else
			{
				messageString += "null";
			}
			if (temp == m_front)
			{
				messageString += " (front)";
			}
			if (temp == m_display)
			{
				messageString += " (display)";
			}
			messageString += " -> ";
			if (temp == m_list.Last)
			{
				temp = null;
			}
			else
			{
				temp = temp.Next;
			}
		}
		DebugConsole.Log(messageString);
	}
    /// <summary>
    /// Returns the list index of the first camped knight. If no knight is camped, it removes the
    /// first camped non-knight from hero deck 0 by m_id, adds the first knight by m_id, and returns
    /// that knight's list index, or -1; an id that was not found is passed as -1.
    /// </summary>
    public int GetCampedKnightIndex()
    {
        int idx1 = -1;
        int idx2 = -1;
        int tempCampedIdx = -1;
        for(int i = 0; i < m_inventoryList.Count; ++i)
        {
            CHeroItem tempItem = m_inventoryList[i];
            if (tempItem.m_defID == c_knightDefID)
            {
                if(tempItem.Camped)
                {
                    return i;
                }
                else if (idx1 == -1)
                {
                    idx1 = tempItem.m_id;
                    idx2 = i;
                }
            }
            else if (tempCampedIdx == -1 && tempItem.Camped)
            {
                tempCampedIdx = tempItem.m_id;
            }
        }
        BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0].RemoveFromDeck(tempCampedIdx);
        BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0].AddToDeck(idx1);
        return idx2;
    }
    public int GetBarbarianIndex()
    {
        // List index of the first hero with c_barbarianDefID, or -1 if there is none.
        return GetIndexByDef(c_barbarianDefID);
    }
	
	/// <summary>
	/// First index at or after startIndex whose hero is evolvable, or -1; List.FindIndex throws
	/// ArgumentOutOfRangeException when startIndex is outside 0..Count.
	/// </summary>
	public int GetEvolvableIndex(int startIndex = 0)
	{
		return m_inventoryList.FindIndex(startIndex, delegate (CHeroItem heroItem) {
			return heroItem.m_evolvable;
		});
	}

    /// <summary>
    /// Same search and range rules as GetEvolvableIndex, matched on definition id.
    /// </summary>
    int GetIndexByDef(int defID, int startIndex = 0)
    {
        return m_inventoryList.FindIndex(startIndex, delegate(CHeroItem heroItem)
        {
            return heroItem.m_defID == defID;
        });
    }
}
