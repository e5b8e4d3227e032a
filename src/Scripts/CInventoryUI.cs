/*
 * Keeps a pool of row receivers that are all cloned from one template. Active rows sit in a linked
 * list in display order, and hidden rows wait on a stack for reuse. Setup clears the list and
 * refills it, while AddItems appends to it. Every added row is passed to the caller's delegate
 * with its index so the caller can fill it. When a table is set, it is repositioned after each
 * batch and after each removal.
 */
using UnityEngine;
using System.Collections.Generic;
using CommonStatic;

public delegate void AddingUIEventDelegate(CUIEventReceiver uiERS, int index);

public class CInventoryUI : MonoBehaviour {
	
	/// <summary>
	/// RemoveItem puts hidden rows here, and AddItem pops from this stack before it clones anything
	/// new.
	/// </summary>
	private Stack<CUIEventReceiver> m_freeItems = new Stack<CUIEventReceiver>();
	public AddingUIEventDelegate m_addDelegate = null;
	public UITable m_itemTable = null;
	public Vector2 m_spacing;
	public CUIEventReceiver m_item = null;
	public CItemStatsUI m_stats = null;
	
	private LinkedList<CUIEventReceiver> m_activeItems = new LinkedList<CUIEventReceiver>();
	
	public int NumItems {
		get {
			return m_activeItems.Count;
		}
	}
	
	public CUIEventReceiver FirstItem() {
		if(m_activeItems.Count > 0) {
			return m_activeItems.First.Value;
		}
		return null;
	}
	
	public LinkedListNode<CUIEventReceiver> FirstItemNode() {
		return m_activeItems.First;
	}
	
	/// <summary>
	/// Walks the list from the front, so the cost grows with the index; an index past the end, or a
	/// negative one, gives null.
	/// </summary>
	public CUIEventReceiver GetItem(int index) {
		if(index >= m_activeItems.Count) {
			return null;
		}
		LinkedListNode<CUIEventReceiver> iter = m_activeItems.First;
		int i = 0;
		while(iter != null) {
			if(i == index) {
				return iter.Value;
			}
			iter = iter.Next;
			i++;
		}
		return null;
	}
	
	/// <summary>
	/// Reset runs first, so numbering restarts at 0; with numItems of 0 the list is left empty and
	/// the old delegate is kept.
	/// </summary>
	public void Setup(int numItems, AddingUIEventDelegate addDelegate) {
		Reset();
		if(numItems == 0) {
			return;
		}
		m_addDelegate = addDelegate;
		// On the first fill the template itself becomes the first pooled row, so index 0 shows the
		// template and later rows are clones of it.
		if(m_freeItems.Count == 0 && m_activeItems.Count == 0) {
			m_item.gameObject.name = "00 " + m_item.gameObject.name;
			m_freeItems.Push(m_item);
		}
		for(int i = 0; i < numItems; i++) {
			AddItem(i);
		}
		if(m_itemTable != null) {
			m_itemTable.Reposition();
		}
	}
	
	public void AddItems(int numItems, AddingUIEventDelegate addDelegate) {
		if(numItems == 0) {
			return;
		}
		m_addDelegate = addDelegate;
		if(m_freeItems.Count == 0 && m_activeItems.Count == 0) {
			m_item.gameObject.name = "00 " + m_item.gameObject.name;
			m_freeItems.Push(m_item);
		}
		// New rows are numbered after the existing ones, so with 3 active rows and numItems 2 the
		// new indices are 3 and 4.
		int num = m_activeItems.Count + numItems;
		for(int i = m_activeItems.Count; i < num; i++) {
			AddItem(i);
		}
		if(m_itemTable != null) {
			m_itemTable.Reposition();
		}
	}
	
	private void AddItem(int index) {
		CUIEventReceiver newListItem = null;
		if(m_freeItems.Count == 0) {
			GameObject temp = CUtilFunctions.InstantiateSharedParent(m_item.gameObject) as GameObject;
			newListItem = temp.GetComponent<CUIEventReceiver>();
			// Indices below 10 are padded to two digits so that names order by index as text:
			// index 3 gives "03 ..." and index 12 gives "12 ...".
			if(index < 10) {
				temp.name = "0" + index + " " + temp.name;
			} else {
				temp.name = index + " " + temp.name;
			}
			m_freeItems.Push(newListItem);
			// Without a table, a new clone is moved from its own local position by spacing times
			// index; for example, spacing (0, -40) at index 3 moves it down 120.
			if(m_itemTable == null) {
				Vector3 temppos = temp.transform.localPosition;
				temppos.x += m_spacing.x * index;
				temppos.y += m_spacing.y * index;
				temp.transform.localPosition = temppos;
			}
		}
		newListItem = m_freeItems.Pop();
		newListItem.gameObject.SetActive(true);
		// m_id keeps this index, and later removals do not renumber the rows that remain.
		newListItem.m_id = index;
		m_activeItems.AddLast(newListItem);
		if(m_addDelegate != null) {
			m_addDelegate(newListItem, index);
		}
	}
	
	public void RemoveItem(int index) {
		CUIEventReceiver temp = GetItem(index);
		if(temp == null) {
			return;
		}
		RemoveItem(temp);
	}
	
	public void RemoveItem(CUIEventReceiver item) {
		m_activeItems.Remove(item);
		item.gameObject.SetActive(false);
		m_freeItems.Push(item);
		if(m_itemTable != null) {
			m_itemTable.Reposition();
		}
	}
	
	public void RemoveItemByData(object data) {
		LinkedListNode<CUIEventReceiver> iter = m_activeItems.First;
		while(iter != null) {
			// Compares by reference and removes only the first match.
			if(iter.Value.m_storedData == data) {
				RemoveItem(iter.Value);
				return;
			}
			iter = iter.Next;
		}
	}
	
	public void Reset() {
		m_item.gameObject.SetActive(false);
		// Removing from the back leaves the first row on top of the stack, so the next fill pops
		// the rows in their old order.
		while(m_activeItems.Count > 0) {
			RemoveItem(m_activeItems.Last.Value);
		}
		if(m_stats != null) {
			m_stats.Clear();
		}
	}
}
