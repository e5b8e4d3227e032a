/*
 * Group that primes or toggles its children one at a time, m_staggerTimer apart, using a
 * MapEventGroupStaggeredHandler on its own GameObject to time the steps. Prime and Toggle each
 * restart their own index at 0, handle the first child immediately, and start the handler only if
 * that child existed. The handler then calls PrimeNextChild or ToggleNextChild each time its
 * interval passes, until one of them returns false. The prime and toggle indexes are separate, so
 * both sequences can run at the same time.
 */
using System;
using UnityEngine;

namespace RalveZo
{
	public class MapEventGroupStaggered : MapEventGroup
	{
		public float m_staggerTimer;
		
		private int primeIndex;
		private int toggleIndex;
		private GameObject m_attachedObject;
		MapEventGroupStaggeredHandler m_handler;
		
		public MapEventGroupStaggered()
		{
		}
		
		public override void InitDisplay(UnityEngine.Transform parent, int index)
		{
			// The base call builds the child list before the handler exists.
			base.InitDisplay(parent, index);
			
			m_attachedObject = new GameObject();
			
			m_handler = m_attachedObject.AddComponent<MapEventGroupStaggeredHandler>();
			m_handler.m_event = this;
		}
		
		public override void Prime()
		{
			primeIndex = 0;
			
			bool activateUpdate = PrimeNextChild();

			if(activateUpdate)
			{
				m_handler.ActivatePrime(m_staggerTimer);
			}
		}
		
		/// <summary>
		/// Returning false once every child is done tells the handler to stop this sequence.
		/// </summary>
		public bool PrimeNextChild()
		{
			if(primeIndex < m_mapEvents.Count)
			{
				m_mapEvents[primeIndex].Prime();
				primeIndex++;
				
				return true;
			}
			
			return false;
		}
		
		public override void Toggle()
		{
			toggleIndex = 0;

			bool activateUpdate = ToggleNextChild();

			if(activateUpdate)
			{
				m_handler.ActivateToggle(m_staggerTimer);
			}
		}
		
		public bool ToggleNextChild()
		{
			if(toggleIndex < m_mapEvents.Count)
			{
				m_mapEvents[toggleIndex].Toggle();
				toggleIndex++;
				
				return true;
			}
			
			return false;
		}
		
		public override void Unload()
		{
			base.Unload();
			
			if (m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
			}
		}
		
		public override void Reset(bool coolDown = false)
		{
			// Children are reset first, and any pending staggered steps are then stopped. The
			// handler is registered with the board only on a full reset, and only once.
			base.Reset(coolDown);
			
			if (m_handler != null)
			{
				m_handler.Deactivate();
				
				if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler))
				{
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
}
