/*
 * Composite map event that forwards each call to up to four child events. InitDisplay is the only
 * place that fills m_mapEvents, in slot order and skipping null slots, so Prime, Toggle, Reset and
 * CanToggle act on no children before it has run. Unload unloads each child and then empties the
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalveZo
{
	public class MapEventGroup : MapEvent
	{
		public MapEvent m_mapEvent0;
		public MapEvent m_mapEvent1;
		public MapEvent m_mapEvent2;
		public MapEvent m_mapEvent3;
		
		protected List<MapEvent> m_mapEvents = new List<MapEvent>();
		
		public MapEventGroup()
		{
		}

		public override bool CanToggle()
		{
			bool retVal = true;
			
			// True only when every child can toggle; the loop stops at the first false, and an
			// empty group returns true.
			for(int i = 0; i < m_mapEvents.Count && retVal; i++)
			{
				retVal = retVal && m_mapEvents[i].CanToggle();
			}
			
			return retVal;
		}
		
		public override void InitDisplay(UnityEngine.Transform parent, int index)
		{
			// Because the list is built here, the guard also keeps children from being added
			// twice.
			if (m_initialized)
			{
				return;
			}
			
			m_initialized = true;
			
			// build the list
			if(m_mapEvent0 != null)
			{
				m_mapEvents.Add(m_mapEvent0);
			}
			
			if(m_mapEvent1 != null)
			{
				m_mapEvents.Add(m_mapEvent1);
			}
			
			if(m_mapEvent2 != null)
			{
				m_mapEvents.Add(m_mapEvent2);
			}
			
			if(m_mapEvent3 != null)
			{
				m_mapEvents.Add(m_mapEvent3);
			}
			
			// init
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				// Each child gets the same parent and index as the group.
				m_mapEvents[i].InitDisplay(parent, index);
			}
		}
		
		public override void Prime()
		{
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				m_mapEvents[i].Prime();
			}
		}
		
		public override void Toggle()
		{
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				m_mapEvents[i].Toggle();
			}
		}
		
		public override void Unload()
		{
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				m_mapEvents[i].Unload();
			}
			
			m_mapEvents.Clear();
		}
		
		public override void Reset(bool coolDown = false)
		{
			for(int i = 0; i < m_mapEvents.Count; i++)
			{
				m_mapEvents[i].Reset(coolDown);
			}
		}
	}
}
