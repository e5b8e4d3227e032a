/*
 * Fixed-size pools keep their items in preallocated linked-list nodes and move those nodes between
 * a free stack and an active list, so no nodes are allocated after construction. FreeList fills
 * its pool with new T instances. ComponentFreeList fills its pool with components taken from
 * inactive prefab copies placed under a given parent.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FreeListBase<T>
{
	protected LinkedList<T> m_activeList;


	protected Stack<LinkedListNode<T>> m_freeStack;

	private  LinkedListNode<T>    m_iterateNodeNext;
	protected FreeListBase()
    {
    }

    public LinkedListNode<T> GetFree()
    {
        if(m_freeStack.Count > 0)
        {
            LinkedListNode<T> node = m_freeStack.Pop();
            m_activeList.AddLast(node);
            return node;
        }
        // The pool does not grow: once every node is active, this returns null.
        return null;
    }

    public void Free(LinkedListNode<T> node)
    {
        // The node must belong to the active list, because LinkedList.Remove throws otherwise.
        m_activeList.Remove(node);
        m_freeStack.Push(node);
    }

    //iteration utility functions
    public LinkedListNode<T> GetFirstActive()//Prepare iteration
    {
        LinkedListNode<T> firstNode = m_activeList.First;
        if(firstNode != null)
        {
            // The next node is cached so the caller can Free the current node mid-iteration.
            // GetNextActive then continues from that cached node.
            m_iterateNodeNext = firstNode.Next;
        }
        return firstNode;
    }

    public LinkedListNode<T> GetNextActive()
    {
        LinkedListNode<T> nextNode = m_iterateNodeNext;
        if(nextNode != null)
        {
            m_iterateNodeNext = nextNode.Next;
        }
        return nextNode;
    }
}

public class FreeList<T> : FreeListBase<T> where T : class, new()
{
    public FreeList(int numObjects)
    {
        m_activeList = new LinkedList<T>();
        m_freeStack = new Stack<LinkedListNode<T>>(numObjects);
        for(int i = 0; i < numObjects; ++i)
        {
            T t = new T();
			LinkedListNode<T> node = new LinkedListNode<T>(t);
			m_freeStack.Push(node);
        }
    }
}

public class ComponentFreeList<T> : FreeListBase<T> where T : Component
{
    public ComponentFreeList(int numObjects, GameObject prefab, Transform parent)
    {
        m_freeStack = new Stack<LinkedListNode<T>>(numObjects);
	    m_activeList = new LinkedList<T>();
		
	    for( int i = 0; i < numObjects; ++i )
	    {
		    GameObject gameObj = CUtilFunctions.InstantiateAsChild(parent, prefab);
		    // Copies start inactive, and GetFree does not activate them.
		    gameObj.SetActive(false);
		    T t = gameObj.GetComponent<T>();
		    LinkedListNode<T> node = new LinkedListNode<T>(t);
		    m_freeStack.Push(node);
	    }
    }
}
