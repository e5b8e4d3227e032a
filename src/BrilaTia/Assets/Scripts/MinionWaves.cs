/// <summary>
/// Releases minions over time from waves sorted by offset. StartWaves clears all released flags and
/// sets the start time. GetMinion is polled with the current time; each call returns at most one
/// due, unreleased entry and marks it released. Offsets count from the wave start, which changes
/// only in StartWaves or when cycling wraps to wave 0, 10 units after the wrap. WavesAvailable
/// reports whether any unreleased entry remains from the current wave on.
/// </summary>
public class MinionWaves
{
	private System.Collections.Generic.List<System.Collections.Generic.List<MinionPosition>> m_waves = new System.Collections.Generic.List<System.Collections.Generic.List<MinionPosition>>();

	private FixedPoint m_currentWaveStart = FixedPoint.Zero;

	private int m_currentWaveIndex;

	private int m_currentWaveNum;

	private FixedPoint c_timeBetweenWaves = (FixedPoint)10;

	private bool m_cycleWaves;

	public void Reset()
	{
		m_currentWaveStart = FixedPoint.Zero;
		m_currentWaveIndex = 0;
		m_currentWaveNum = 0;
		foreach (System.Collections.Generic.List<MinionPosition> wave in m_waves)
		{
			foreach (MinionPosition item in wave)
			{
				item.m_released = false;
			}
		}
	}

	public void Clear()
	{
		m_currentWaveStart = FixedPoint.Zero;
		m_currentWaveIndex = 0;
		m_currentWaveNum = 0;
		for (int i = 0; i < m_waves.Count; i++)
		{
			m_waves[i].Clear();
		}
		m_waves.Clear();
	}

	public void AddWave(System.Collections.Generic.List<MinionPosition> wave)
	{
		// Sorts the caller's list in place, so GetMinion's FindIndex finds the earliest due entry
		// first.
		wave.Sort((MinionPosition m1, MinionPosition m2) => m1.m_offset.CompareTo(m2.m_offset));
		m_waves.Add(wave);
	}

	public void StartWaves(FixedPoint startTime)
	{
		Reset();
		m_currentWaveStart = startTime;
	}

	public bool WavesAvailable()
	{
		if (m_waves.Count < 1)
		{
			return false;
		}
		if (m_cycleWaves)
		{
			return true;
		}
		if (m_currentWaveIndex >= m_waves.Count)
		{
			return false;
		}
		bool hasUnreleased = false;
		for (int i = m_currentWaveIndex; i < m_waves.Count; i++)
		{
			hasUnreleased = m_waves[i].FindIndex((MinionPosition m) => !m.m_released) != -1;
			if (hasUnreleased)
			{
				return true;
			}
		}
		return false;
	}

	private void ResetWave(int index)
	{
		if (index >= m_waves.Count || index < 0)
		{
			return;
		}
		foreach (MinionPosition item in m_waves[index])
		{
			item.m_released = false;
		}
	}

	public MinionPosition GetMinion(FixedPoint currentTime, out int waveNumber)
	{
		if (m_waves.Count < 1 || m_currentWaveIndex >= m_waves.Count)
		{
			waveNumber = 0;
			return null;
		}
		// The index advances only on the call after a wave's last release, and that same call may
		// already return an entry from the next wave.
		bool hasUnreleased = m_waves[m_currentWaveIndex].FindIndex((MinionPosition m) => !m.m_released) != -1;
		if (!hasUnreleased)
		{
			if (m_cycleWaves)
			{
				ResetWave(m_currentWaveIndex);
			}
			m_currentWaveIndex++;
			m_currentWaveNum++;
			if (m_currentWaveIndex >= m_waves.Count)
			{
				if (m_cycleWaves)
				{
					m_currentWaveIndex = 0;
					m_currentWaveStart = currentTime + c_timeBetweenWaves;
				}
				else
				{
					waveNumber = 0;
					return null;
				}
			}
		}
		waveNumber = m_currentWaveNum;
		// Example: start 100, offsets 0 and 5; a call at 103 returns the first entry, and the
		// second needs a call at 105 or later.
		int dueIndex = m_waves[m_currentWaveIndex].FindIndex((MinionPosition m) => !m.m_released && m.m_offset + m_currentWaveStart <= currentTime);
		if (dueIndex == -1)
		{
			return null;
		}
		MinionPosition minionPosition = m_waves[m_currentWaveIndex][dueIndex];
		minionPosition.m_released = true;
		return minionPosition;
	}
}
