/*
 * Group that applies Prime and Toggle to one randomly chosen child, keeping that choice until
 * Reset clears it.
 */
using System;
using UnityEngine;

namespace RalveZo
{
	public class MapEventGroupRandom : MapEventGroup
	{
		private int eventIndex = -1;
		
		public MapEventGroupRandom()
		{
		}
		
		public override void Prime()
		{
			if(eventIndex == -1)
			{
				// The integer Range excludes its upper bound, giving 0 to Count-1; with no
				// children it returns 0, which the bounds check below then skips.
				eventIndex = UnityEngine.Random.Range(0, m_mapEvents.Count);
			}
			
			if(eventIndex != -1 && eventIndex < m_mapEvents.Count)
			{
				m_mapEvents[eventIndex].Prime();
			}
		}
		
		public override void Toggle()
		{
			if(eventIndex == -1)
			{
				eventIndex = UnityEngine.Random.Range(0, m_mapEvents.Count);
			}
			
			if(eventIndex != -1 && eventIndex < m_mapEvents.Count)
			{
				m_mapEvents[eventIndex].Toggle();
			}
		}
		
		public override void Reset(bool coolDown = false)
		{
			// A cooldown reset reaches only the chosen child, and a full reset reaches all of
			// them. Both clear the choice, so the next Prime or Toggle picks again.
			if(coolDown)
			{
				if(eventIndex != -1 && eventIndex < m_mapEvents.Count)
				{
					m_mapEvents[eventIndex].Reset(coolDown);
				}
			}
			else
			{
				for(int i = 0; i < m_mapEvents.Count; i++)
				{
					m_mapEvents[i].Reset(coolDown);
				}
			}
			
			eventIndex = -1;
		}
	}
}
