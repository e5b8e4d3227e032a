using UnityEngine;

namespace RalveZo
{
	// Something on a battle map that changes the play while the waves run (a bridge, a trap, a gate, a shortcut...).
	// The board shows it with InitDisplay, toggles it, and a MapEventHandler ticks it while it is timed.
	public class MapEvent : DataEditor.EditableDataObject
	{
		// Builds the event's objects on the board, once.
		public virtual void InitDisplay(Transform parent, int index)
		{
			m_initialized = true;
		}

		// Whether a toggle may happen now (a switch won't move with creeps on it).
		public virtual bool CanToggle()
		{
			return true;
		}

		// Warns that a toggle is coming.
		public virtual void Prime()
		{
		}

		public virtual void Toggle()
		{
		}

		// One lock-step tick while a handler runs the event.
		public virtual void TickUpdate()
		{
		}

		// Back to the start of the level, or (coolDown) back to rest once its time ran out.
		public virtual void Reset(bool coolDown = false)
		{
		}
	}

	// An event that runs by itself (a timer or an area), not set off by the player.
	public abstract class MapPassiveEvent : MapEvent
	{
	}
}
