using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * Coroutines that run on the battle's ticks rather than on frames, so every client runs them alike:
 * yield null or 0 waits one tick, an int waits that many ticks, a float that many seconds of battle time,
 * an IEnumerator runs nested.
 * */
public class CoroutineScheduler : MonoBehaviour
{
	class Routine
	{
		public Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		public int m_wakeTick;
		public float m_wakeTime;
	}

	static CoroutineScheduler s_instance = null;
	public static CoroutineScheduler Singleton { get { return s_instance; } }

	private List<Routine> m_routines = new List<Routine>();
	private int m_tick = 0;
	private float m_time = 0.0f;

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	/** Runs the routine up to its first yield now, like Unity. */
	public new void StartCoroutine(IEnumerator routine)
	{
		Routine r = new Routine();
		r.m_stack.Push(routine);
		if (!Step(r))
		{
			m_routines.Add(r);
		}
	}

	public void UpdateAllCoroutines(int totalElapsedTicks, float time)
	{
		m_tick = totalElapsedTicks;
		m_time = time;
		List<Routine> routines = new List<Routine>(m_routines);
		for (int i = 0; i < routines.Count; ++i)
		{
			Routine r = routines[i];
			if (m_tick >= r.m_wakeTick && m_time >= r.m_wakeTime && Step(r))
			{
				m_routines.Remove(r);
			}
		}
	}

	/** Advances to the next wait; true when the routine has ended. */
	bool Step(Routine r)
	{
		while (r.m_stack.Count > 0)
		{
			IEnumerator top = r.m_stack.Peek();
			if (!top.MoveNext())
			{
				r.m_stack.Pop();
				continue;
			}
			object current = top.Current;
			IEnumerator nested = current as IEnumerator;
			if (nested != null)
			{
				r.m_stack.Push(nested);
				continue;
			}
			r.m_wakeTick = m_tick + (current is int ? Mathf.Max((int)current, 1) : 1);
			r.m_wakeTime = current is float ? m_time + (float)current : 0.0f;
			return false;
		}
		return true;
	}
}
