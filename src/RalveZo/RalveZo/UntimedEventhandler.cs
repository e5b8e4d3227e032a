/*
 * Passes a tick to m_event on every update while activated and while an event is assigned. There
 * is no timer, so it runs until Deactivate.
 */
using UnityEngine;

namespace RalveZo
{
    public class UntimedEventHandler : MapEventHandler
    {

		//public fields
		public MapEvent m_event;

		//private fields
        private bool m_active = false;
        
        public virtual void Activate()
		{
			m_active = true;
		}

		public virtual void Deactivate()
		{
			m_active = false;
		}

		public override void UpdateTick()
		{
			if (m_active && m_event != null)
			{
				m_event.TickUpdate();
			}
		}
	}
}
