/*
 * Counts time passed in through Update against a duration set by Init; Start enables counting,
 * Stop pauses it, and Reset pauses and zeroes it.
 */
using UnityEngine;

public class CTimer {

	private float m_time;
	private float m_timeElapsed;
	private bool  m_running = false;

	public float TimeSet {
		get {return m_time;}
	}

	public float TimeElapsed {
		get {return m_timeElapsed;}
	}
	
	public bool Running {
		get {return m_running;}
	}
	
	public bool IsElapsed {
		get {
			if(m_timeElapsed >= m_time)
				return true;
			
			return false;
		}
	}
	
	/// <summary>
	/// Elapsed over set time: 1.5 s of 3 s gives 0.5, and it exceeds 1 once elapsed passes the set
	/// time.
	/// </summary>
	public float Percent {
		get {return m_timeElapsed / m_time;}
	}
	
	public void Init( float timeToSetInSec )
	{
		m_time = timeToSetInSec;
	}
	
	public void Start()
	{
		m_running = true;
	}
	
	public void Update( float timeElapsed )
	{
		if(m_running)
			m_timeElapsed += timeElapsed;
	}
	
	public void Reset()
	{
		m_running = false;
		m_timeElapsed = 0.0f;
	}
	
	/// <summary>
	/// Unlike Reset, keeps elapsed time, so Start resumes counting.
	/// </summary>
	public void Stop()
	{
		m_running = false;
	}
	
}
