/*
 * Drives a MapFlameThrower's firing window tick by tick. Activate starts a countdown of the given
 * length, fires the particles, writes that length into every emitter's start lifetime and starts
 * the sounds. UpdateTick subtracts the tick delta and runs collision checks until the timer is
 * used up, then cools the flamethrower down and stops the looping sound.
 */
using UnityEngine;

namespace RalveZo
{
	public class MapFlameThrowerHandler : MapEventHandler
	{
		private const float lifetimeOffset = 1.8f;
		private const float soundOffset = 2.5f;
		public MapFlameThrower m_flameThrower;
		private bool m_active;
		private float m_timer;
		private CAudioVoice m_flameSFX;

		public void Activate(float timer) {
			m_active = true;
			m_timer = timer;
			m_flameThrower.Fire();
			// every emitter will have the effects range increased
			for (int i = 0; i < m_flameThrower.m_effect.m_emitters.Count; ++i)
			{
				// Writes into the effect data shared by m_effect, so every later use of that data
				// gets this lifetime.
				m_flameThrower.m_effect.m_emitters[i].m_startLifetime = new Vector2(timer, timer);
			}

			if (m_flameThrower.m_startAttackSFX != null)
			{
				m_flameThrower.m_startAttackSFX.Play(-1);
			}

			if (m_flameThrower.m_attackSFX != null)
			{
				// The loop count is the timer minus 2.5, truncated, so a timer of 6 gives 3 loops.
				m_flameThrower.m_attackSFX.m_loopCount = (int)(timer - soundOffset);
				m_flameSFX = m_flameThrower.m_attackSFX.Play(-1);
			}
		}
		
		public void Deactivate() {
			m_active = false;
			m_timer = 0.0f;
			if (CAudioManager.Singleton != null && m_flameSFX != null)
			{
				CAudioManager.Singleton.KillSound (m_flameSFX);
				m_flameSFX = null;
			}

		}
		
		/// <summary>
		/// Collisions are checked on each tick while time remains, including the tick that drives
		/// the timer to zero or below.
		/// </summary>
		public override void UpdateTick() {
			if (m_active) {
				if (m_timer > 0.0f) {
					m_timer -= TickManager.deltaTime;
					m_flameThrower.CheckCollisions();
				} else {
					m_active = false;
					// Reset(true) deactivates this handler and leaves it out of the board's
					// handler list.
					m_flameThrower.Reset(true);
					if (CAudioManager.Singleton != null && m_flameSFX != null)
					{
						CAudioManager.Singleton.KillSound (m_flameSFX);
						m_flameSFX = null;
					}

				}
			}
		}
	}
}
