/*
 * Defines a per-tick handler base class, and a handler that drives m_event while a countdown
 * lasts. After Activate, each tick subtracts the tick delta and updates the event. The first tick
 * that finds the timer at or below zero deactivates the handler and resets the event.
 */
using UnityEngine;

namespace RalveZo
{
	public abstract class MapEventHandler : MonoBehaviour
	{
		public abstract void UpdateTick();
	}

    public class BasicEventHandler : MapEventHandler {

        //public fields
        public MapEvent m_event;

        //private fields
        private bool m_active;
        private FixedPoint m_timer;

        public virtual void Activate(FixedPoint timer)
        {
            m_active = true;
            m_timer = timer;
        }

        public virtual void Deactivate()
        {
            m_active = false;
        }

        public override void UpdateTick()
        {
            if (m_active)
            {
                // The tick that takes the timer to zero still updates the event, and the reset
                // happens on the following tick.
                if (m_timer > FixedPoint.Zero)
                {
                    m_timer -= TickManager.deltaTimeFP;
                    m_event.TickUpdate();
                }
                else
                {
                    m_active = false;
                    m_event.Reset(true);
                }
            }
        }
    }
}
