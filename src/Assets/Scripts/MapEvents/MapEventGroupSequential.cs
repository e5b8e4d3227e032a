/*
 * Group whose Toggle reaches one child per call, in list order. After the last child, CanToggle
 * returns false and Toggle does nothing until a non-cooldown Reset rewinds the index to 0.
 */
using System;
using UnityEngine;

namespace RalveZo
{
	public class MapEventGroupSequential : MapEventGroup
	{
		private int currentEventIndex;
		
		public MapEventGroupSequential()
		{
		}

		public override bool CanToggle()
		{
			if(currentEventIndex < m_mapEvents.Count)
			{
				return m_mapEvents[currentEventIndex].CanToggle();
			}

			return false;
		}
		
		public override void Toggle()
		{
			if(currentEventIndex < m_mapEvents.Count)
			{
				m_mapEvents[currentEventIndex].Toggle();
				currentEventIndex++;
			}
		}
		
		public override void Reset(bool coolDown = false)
		{
			if(!coolDown)
			{
				currentEventIndex = 0;
			}
			// Every child is reset whether or not the index was rewound.
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				m_mapEvents[i].Reset(coolDown);
			}
		}
	}
}
