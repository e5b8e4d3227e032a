/*
 * Computes a per-tick checksum over game entities and tracks how it changes from tick to tick.
 * Each tick, NewFrame restarts the hashes, the Add methods fold each entity's own Hash output into
 * the frame hash, and EndFrame records the results and clears the events logged during that tick.
 * The static s_crcDataTest points at the most recently constructed instance. When constructed
 * disabled, no hash objects exist and every method returns early; FrameCrc then reports 0.
 */
using System.Collections.Generic;

public class CrcDataTest
{
	/// <summary>
	/// Overwritten by every constructor call, so it always refers to the latest instance.
	/// </summary>
	public static CrcDataTest s_crcDataTest;

	IdolCrc32 m_towerHash;
	IdolCrc32 m_creepHash;
	IdolCrc32 m_minionHash;
	IdolCrc32 m_projectileHash;
	IdolCrc32 m_frameHash;
	public bool m_enabled;

	uint m_lastFrameCrc = 0;
	uint m_lastTowerCrc = 0;
	uint m_lastCreepCrc = 0;
	uint m_lastMinionCrc = 0;
	uint m_lastProjectileCrc = 0;

	List<string> m_eventStrings = new List<string>();

	int m_tickCount = 0;

	public CrcDataTest( string filename, bool enabled )
	{
		m_enabled = enabled;
		// The hashes are created only when enabled, so every method that touches them checks
		// m_enabled first, since the hash fields are null otherwise.
		if ( m_enabled )
		{
			m_towerHash = new IdolCrc32();
			m_creepHash = new IdolCrc32();
			m_minionHash = new IdolCrc32();
			m_projectileHash = new IdolCrc32();
			m_frameHash = new IdolCrc32();
		}
		s_crcDataTest = this;
	}

	public int TickCount { get { return m_tickCount; } }
	public uint FrameCrc
	{
		get
		{
			// Guard needed because m_frameHash is null when the instance is disabled.
			if ( m_enabled )
				return m_frameHash.CrcValue;
			return 0;
		}
	}

	public void Reset()
	{
		m_lastFrameCrc = 0;
		m_lastTowerCrc = 0;
		m_lastCreepCrc = 0;
		m_lastMinionCrc = 0;
		m_lastProjectileCrc = 0;
	}

	/// <summary>
	/// Call before any Add method each tick; Initialize restarts every hash so the frame CRC covers
	/// only this tick's entities.
	/// </summary>
	public void NewFrame( int tickCount )
	{
		if ( !m_enabled )
			return;
		m_tickCount = tickCount;
		m_towerHash.Initialize();
		m_creepHash.Initialize();
		m_minionHash.Initialize();
		m_projectileHash.Initialize();
		m_frameHash.Initialize();
	}

	public void AddCreep( BridafenCreep c )
	{
		if ( !m_enabled )
			return;
		// Every Add method feeds the same frame hash, so the frame CRC depends on the order in
		// which entities are added.
		c.Hash(m_frameHash);
	}

	public void AddTower( BridafenHero hero )
	{
		if ( !m_enabled )
			return;
		hero.Hash(m_frameHash);
	}

	public void AddMinion( BridafenMinion m )
	{
		if ( !m_enabled )
			return;
		m.Hash(m_frameHash);
	}

	public void AddProjectile( BridafenProjectile p )
	{
		if ( !m_enabled )
			return;
		p.Hash(m_frameHash);
	}

	public void EndFrame()
	{
		if ( !m_enabled )
			return;

		// A tick counts as notable when its CRC differs from the previous tick's or when events
		// were logged during it.
		bool print = false;
		if (m_frameHash.CrcValue != m_lastFrameCrc)
			print = true;
		if ( m_eventStrings.Count > 0 )
			print = true;

		if ( print )
		{
		}

		m_lastFrameCrc = m_frameHash.CrcValue;
		m_lastTowerCrc = m_towerHash.CrcValue;
		m_lastCreepCrc = m_creepHash.CrcValue;
		m_lastProjectileCrc = m_projectileHash.CrcValue;
		m_lastMinionCrc = m_minionHash.CrcValue;

		// Cleared each tick so an event only marks the tick in which it was added.
		m_eventStrings.Clear();
	}

	public void AddEvent( string eventString )
	{
		if ( !m_enabled )
			return;
		m_eventStrings.Add(eventString);
	}

	public void Close()
	{
		if ( !m_enabled )
			return;
	}

}
