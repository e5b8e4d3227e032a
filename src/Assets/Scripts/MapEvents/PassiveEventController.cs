/*
 * Runs a wrapped MapEvent through a repeating timed cycle. Each TickUpdate subtracts
 * TickManager.deltaTime, and when the timer reaches zero the state advances: inactive calls Prime
 * and waits c_primeDelay, primed calls Toggle and waits m_activeTime, and active calls Reset(true)
 * and waits m_coolDowntime. With a cooldown of 5 and an active time of 3 after Reset, Prime runs
 * at about 5 s, Toggle at 6 s, the cooldown reset at 9 s and Prime again at 14 s.
 */
using System;
using UnityEngine;

namespace RalveZo
{
	public class PassiveEventController : MapPassiveEvent
	{
		private enum ControllerState
		{
			kActive,
			kInactive,
			kPrimed,
		}
		
		/// <summary>
		/// Fixed gap in seconds between Prime and Toggle.
		/// </summary>
		private const float c_primeDelay = 1.0f;
		
		public float m_activeTime;
		public float m_coolDowntime;
		
		public MapEvent m_mapEvent;
		
		private GameObject m_attachedObject;
		private UntimedEventHandler m_handler;
		
		private ControllerState m_state;
		private float m_timer;
		
		public PassiveEventController()
		{
		}
		
		public override void InitDisplay(UnityEngine.Transform parent, int index)
		{
			if (m_initialized)
			{
				return;
			}
			
			m_initialized = true;
			
			m_attachedObject = new GameObject();
			m_attachedObject.name = "PassiveEventControllerObject_" + index.ToString();
			
			m_handler = m_attachedObject.AddComponent<UntimedEventHandler>();
			m_handler.m_event = this;
			
			// The wrapped event is initialised with the same parent and index.
			m_mapEvent.InitDisplay(parent, index);
		}
		
		public override void TickUpdate()
		{
			// The timer is overwritten, not added to, when it expires, so any overshoot below zero
			// is dropped.
			m_timer -= TickManager.deltaTime;
			
			if(m_timer <= 0.0f)
			{
				switch(m_state)
				{
					case ControllerState.kActive:
					{
						m_state = ControllerState.kInactive;
						m_timer = m_coolDowntime;
						
						m_mapEvent.Reset(true);
						
						break;
					}
					
					case ControllerState.kPrimed:
					{
						m_state = ControllerState.kActive;
						m_timer = m_activeTime;
						
						m_mapEvent.Toggle();
						
						break;
					}
					
					default:
					{
						m_state = ControllerState.kPrimed;
						m_timer = c_primeDelay;
						
						m_mapEvent.Prime();
						
						break;
					}
				}
			}
		}
		
		public override void Unload()
		{
			if (m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
			}
		}
		
		public override void Reset(bool coolDown = false)
		{
			if (m_handler != null)
			{
				// Cooldown resets skip registration, and the Contains check prevents duplicate
				// entries on the board.
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler))
				{
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
				
				m_handler.Activate();
			}
			
			// Every reset restarts the cycle in the inactive state with a full cooldown before the
			// next Prime.
			m_state = ControllerState.kInactive;
			m_timer = m_coolDowntime;
			
			m_mapEvent.Reset(coolDown);
		}
	}
}
