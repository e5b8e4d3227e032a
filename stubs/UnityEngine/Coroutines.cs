// Stands in for Unity's coroutine scheduler: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, nested routines, WWW.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal string m_method;
		internal IEnumerator m_routine;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;				// what the routine yielded last
		internal int m_frame;				// the frame it yielded in
		internal double m_until;			// for WaitForSeconds, in Time.time
		internal bool m_done;
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static void Clear()
		{
			s_running.Clear();
		}

		// Runs the routine up to its first yield.
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine { m_owner = owner, m_method = method, m_routine = routine };
			c.m_stack.Push(routine);
			s_running.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			while (!c.m_done)
			{
				IEnumerator top = c.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, c.m_owner);
					End(c);
					return;
				}
				if (c.m_done)
				{
					return;
				}
				if (!moved)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0)
					{
						End(c);
						foreach (Coroutine waiter in c.m_waiters.ToArray())
						{
							if (!waiter.m_done && waiter.m_wait == c)
							{
								waiter.m_wait = null;
								Advance(waiter);
							}
						}
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					c.m_stack.Push(nested);
					continue;
				}
				if (y is Coroutine other && other.m_done)
				{
					continue;
				}
				c.m_wait = y;
				c.m_frame = Time.frameCount;
				if (y is Coroutine awaited)
				{
					awaited.m_waiters.Add(c);
				}
				else if (y is WaitForSeconds w)
				{
					c.m_until = Host.s_time + w.m_seconds;
				}
				return;
			}
		}

		static void End(Coroutine c)
		{
			c.m_done = true;
			s_running.Remove(c);
		}

		// After Update (null: the next frame; WaitForSeconds: in scaled time; a WWW: when done), or at the end of the frame.
		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c.m_done)
				{
					continue;
				}
				// Inactivity is only checked here, when coroutines resume, so if the object is
				// switched off and back on before this check its coroutines keep running; Unity
				// stops them as soon as the GameObject is deactivated.
				if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.m_activeCached)
				{
					End(c);
					continue;
				}
				object w = c.m_wait;
				bool ready;
				if (w is WaitForEndOfFrame)
				{
					ready = endOfFrame;
				}
				else if (endOfFrame || w is Coroutine || Time.frameCount <= c.m_frame)
				{
					ready = false;
				}
				else if (w is WaitForSeconds)
				{
					ready = Host.s_time + 1e-6 >= c.m_until;
				}
				else if (w is WWW www)
				{
					ready = www.isDone;
				}
				else
				{
					ready = true;
				}
				if (ready)
				{
					c.m_wait = null;
					Advance(c);
				}
			}
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (ReferenceEquals(c.m_owner, owner) && match(c))
				{
					End(c);
				}
			}
		}

		internal static void StopAll(Behaviour owner)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (ReferenceEquals(c.m_owner, owner))
				{
					End(c);
				}
			}
		}
	}
}
