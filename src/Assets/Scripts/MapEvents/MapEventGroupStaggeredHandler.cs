/*
 * Tick-driven timer for MapEventGroupStaggered with separate prime and toggle channels. Each
 * active channel subtracts TickManager.deltaTime while its timer is positive. Once the timer is at
 * or below zero, the channel asks the group for the next child, stops if none remain, and reloads
 * the full interval. With an interval of 0, a child is handled every tick.
 */
namespace RalveZo
{
	public class MapEventGroupStaggeredHandler : MapEventHandler
	{
		public MapEventGroupStaggered m_event;
		
		private bool m_primeActive;
		private float m_primeTimer;
		private float m_primeTimerLimit;
		
		private bool m_toggleActive;
		private float m_toggleTimer;
		private float m_toggleTimerLimit;

		public MapEventGroupStaggeredHandler()
		{
		}
		
		public void ActivatePrime(float timer)
		{
			m_primeActive = true;
			m_primeTimer = timer;
			m_primeTimerLimit = timer;
		}
		
		public void ActivateToggle(float timer)
		{
			m_toggleActive = true;
			m_toggleTimer = timer;
			m_toggleTimerLimit = timer;
		}
		
		/// <summary>
		/// Stops both channels without clearing their timers; the Activate methods reload them.
		/// </summary>
		public void Deactivate()
		{
			m_primeActive = false;
			m_toggleActive = false;
		}
		
		public override void UpdateTick()
		{
			if(m_primeActive)
			{
				if(m_primeTimer > 0.0f)
				{
					// Firing happens on the tick after the timer crosses zero, so each gap is the
					// interval plus up to one tick.
					m_primeTimer -= TickManager.deltaTime;
				}
				else
				{
					bool activeChild = m_event.PrimeNextChild();
					
					if(!activeChild)
					{
						m_primeActive = false;
					}
					
					m_primeTimer = m_primeTimerLimit;
				}
			}
				
			if(m_toggleActive)
			{
				if(m_toggleTimer > 0.0f)
				{
					m_toggleTimer -= TickManager.deltaTime;
				}
				else
				{
					bool activeChild = m_event.ToggleNextChild();
					
					if(!activeChild)
					{
						m_toggleActive = false;
					}
					
					m_toggleTimer = m_toggleTimerLimit;
				}
			}
		}
	}
}
