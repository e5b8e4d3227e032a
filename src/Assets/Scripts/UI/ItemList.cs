using System.Collections.Generic;
using UnityEngine;

/**
 * Attach to an empty GameObject that will serve as a parent for your list items.
 * Configure the properties in the Editor and then add Items through the AddItem method.
 */
public class CUIItemList : MonoBehaviour {

	/** This is the "template", we'll make copies of this for each item that's added. */
	public CUIEventReceiver m_item;

	/** Maximum number of items allowed to be displayed at once. */
	public int m_maxVisible;

	/// <summary>
	/// Per-index step from m_firstPos. With an offset of (0,-40), the item at index 2 sits 80 units
	/// below the first.
	/// </summary>
	public Vector2 m_itemOffset;

	// How to add items to the list.
	UIEventDelegate m_addDelegate;

	/** The position of the top-most list item, used to calculate positions of other items. */
	Vector3 m_firstPos;

	/** The cache of old items not currently being displayed. */
	Stack<CUIEventReceiver> m_freeObjects = new Stack<CUIEventReceiver>();

	/** Items that have been added but not yet removed from the list. */
	LinkedList<CUIEventReceiver> m_activeObjects = new LinkedList<CUIEventReceiver>();

	// Use this for initialization
	public void Awake () {
		// Make sure the dummy object is deactivated.
		m_item.gameObject.SetActive(false);
		m_firstPos = m_item.transform.localPosition;
	}

	public void Init(UIEventDelegate addDelegate) {
		m_addDelegate = addDelegate;
	}

	// Returns true on success, false on failure
	public bool AddItem(object data) {
		// Data is compared by reference, so the same object cannot be in the list twice. A repeat
		// add returns false and changes nothing.
		LinkedListNode<CUIEventReceiver> activeObject = m_activeObjects.First;
		while(activeObject != null) {
			if(activeObject.Value.m_storedData == data) {
				return false;
			}

			activeObject = activeObject.Next;
		}

		CUIEventReceiver newItem;
		// When the cache is empty, a fresh copy is pushed first, so the Pop below always has an
		// item.
		if(m_freeObjects.Count == 0) {
			GameObject newMemory = CUtilFunctions.InstantiateSharedParent(m_item.gameObject);

			newItem = newMemory.GetComponent<CUIEventReceiver>();
			m_freeObjects.Push(newItem);
		}

		newItem = m_freeObjects.Pop();
		// Stays hidden until UpdateDisplaying, which activates only the first m_maxVisible items.
		newItem.gameObject.SetActive(false);

		newItem.name = "Item" + m_activeObjects.Count;

		newItem.m_storedData = data;

		if(m_addDelegate != null)
			m_addDelegate(newItem);

		m_activeObjects.AddLast(newItem);

		UpdateDisplaying();
		return true;
	}

	public void UpdateDisplaying() {
		LinkedListNode<CUIEventReceiver> activeObject = m_activeObjects.First;
		// Items past m_maxVisible keep their current state. With m_maxVisible at 0, nothing is
		// shown.
		for(int i=0; activeObject != null && i < m_maxVisible; activeObject = activeObject.Next, i++) {
			activeObject.Value.gameObject.SetActive(true);

			Vector3 newPos = m_firstPos;
			newPos.x += (i) * m_itemOffset.x;
			newPos.y += (i) * m_itemOffset.y;
			activeObject.Value.transform.localPosition = newPos;
		}
	}

	public void RemoveItem(object data) {
		CUIEventReceiver item = null;

		var activeObject = m_activeObjects.First;
		while(activeObject != null) {
			if(activeObject.Value.m_storedData == data) {
				item = activeObject.Value;
				break;
			}

			activeObject = activeObject.Next;
		}

		if(item != null) {
			RemoveItem(item);
		}
	}

	public void RemoveItem(CUIEventReceiver item) {
		// Read before the deactivation below, which would otherwise always make this false.
		bool wasActive = item.gameObject.activeSelf;

		// Take the given object out of the active list, put it into the free list
		m_activeObjects.Remove(item);
		item.gameObject.SetActive(false);
		m_freeObjects.Push(item);

		// We'll need to update the displaying, if the item is visible.
		if(wasActive) {
			UpdateDisplaying();
		}
	}

	public void Reset() {
		// Does not call UpdateDisplaying, since nothing is left active to position.
		while(m_activeObjects.Count > 0) {
			m_activeObjects.Last.Value.gameObject.SetActive(false);
			m_freeObjects.Push(m_activeObjects.Last.Value);
			m_activeObjects.RemoveLast();
		}
	}
}
