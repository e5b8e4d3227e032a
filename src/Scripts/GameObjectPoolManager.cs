/*
 * Reuses objects instead of making new ones. GameObjectPoolManager keeps a list of copies for each
 * prefab, each marked by a GameObjectPoolObject whose m_inUse says whether it is handed out.
 * GetNextObject takes the first free copy or makes one, and ReleaseObject deactivates a copy and
 * frees it. CObjectPool<T> moves plain objects between a free list and a used list.
 */
using UnityEngine;
using System.Collections.Generic;

/** Marks a pooled object: the prefab it was made from and whether it is handed out. */
public class GameObjectPoolObject : MonoBehaviour
{
	[HideInInspector] public GameObject m_prefab;
	[HideInInspector] public bool m_inUse;
}

/** Copies of prefabs made ahead of time and handed out again once released. */
public class GameObjectPoolManager
{
	class Pool
	{
		public Transform m_parent;
		public List<GameObjectPoolObject> m_objects = new List<GameObjectPoolObject>();
	}

	Dictionary<GameObject, Pool> m_pools = new Dictionary<GameObject, Pool>();

	Pool GetPool(GameObject prefab)
	{
		Pool pool;
		if (!m_pools.TryGetValue(prefab, out pool))
		{
			pool = new Pool();
			m_pools[prefab] = pool;
		}
		return pool;
	}

	GameObjectPoolObject CreateObject(GameObject prefab, Pool pool)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		// The parent is null until PreloadObject sets the pool's m_parent.
		go.transform.parent = pool.m_parent;
		go.SetActive(false);
		GameObjectPoolObject gopo = go.GetComponent<GameObjectPoolObject>();
		if (gopo == null)
		{
			gopo = go.AddComponent<GameObjectPoolObject>();
		}
		gopo.m_prefab = prefab;
		pool.m_objects.Add(gopo);
		return gopo;
	}

	public void PreloadObject(GameObject prefab, int count, Transform parent)
	{
		Pool pool = GetPool(prefab);
		pool.m_parent = parent;
		// Starts from the number already made, so a second preload only tops the pool up to count
		// and never shrinks it.
		for (int i = pool.m_objects.Count; i < count; ++i)
		{
			CreateObject(prefab, pool);
		}
	}

	/** A free copy of the prefab (a new one when all are in use). */
	public GameObject GetNextObject(GameObject prefab, bool activate)
	{
		Pool pool = GetPool(prefab);
		GameObjectPoolObject gopo = null;
		for (int i = 0; i < pool.m_objects.Count; ++i)
		{
			if (pool.m_objects[i] == null)
			{
				// A destroyed copy compares equal to null in Unity and is dropped; i-- keeps the
				// loop on the entry that moved into its place.
				pool.m_objects.RemoveAt(i--);
			}
			else if (!pool.m_objects[i].m_inUse)
			{
				gopo = pool.m_objects[i];
				break;
			}
		}
		if (gopo == null)
		{
			gopo = CreateObject(prefab, pool);
		}
		gopo.m_inUse = true;
		gopo.gameObject.SetActive(activate);
		return gopo.gameObject;
	}

	public void ReleaseObject(GameObject go)
	{
		// An object without the marker component is ignored.
		ReleaseObject(go.GetComponent<GameObjectPoolObject>());
	}

	public void ReleaseObject(GameObjectPoolObject gopo)
	{
		if (gopo == null)
		{
			return;
		}
		gopo.m_inUse = false;
		gopo.gameObject.SetActive(false);
	}

	public void ReleaseAllObjects(GameObject prefab)
	{
		foreach (GameObjectPoolObject gopo in GetPool(prefab).m_objects)
		{
			if (gopo != null && gopo.m_inUse)
			{
				ReleaseObject(gopo);
			}
		}
	}
}

/** Plain objects made ahead of time and reused. */
public class CObjectPool<T> where T : class, new()
{
	List<T> m_free = new List<T>();
	List<T> m_used = new List<T>();

	public void Init(int count)
	{
		// Used objects count too, so Init only tops the total up.
		while (m_free.Count + m_used.Count < count)
		{
			m_free.Add(new T());
		}
	}

	public T ReserveObject()
	{
		T obj;
		if (m_free.Count > 0)
		{
			// Takes the last free object, so the removal shifts nothing.
			obj = m_free[m_free.Count - 1];
			m_free.RemoveAt(m_free.Count - 1);
		}
		else
		{
			obj = new T();
		}
		m_used.Add(obj);
		return obj;
	}

	public void FreeObject(T obj)
	{
		// An object not in the used list, or freed twice, is ignored, so it never appears twice in
		// the free list.
		if (m_used.Remove(obj))
		{
			m_free.Add(obj);
		}
	}

	public void FreeAll()
	{
		m_free.AddRange(m_used);
		m_used.Clear();
	}
}
