/*
 * Drives a fixed-rate game tick from Unity's FixedUpdate and exposes the results through static
 * accessors backed by a single instance. On each physics step it adds time, then takes one of two
 * paths. The normal path runs as many ticks as fit into the speed-scaled accumulated time. The
 * lockstep path runs every tick up to the floor of elapsed fixed time times the tick rate, seeding
 * SyncedRandom from the tick number before each one. Ticks go to the one delegate set by
 * SetTickHandler, pause flags zero the reported deltas, and SetMode or ResetTicks restart the
 * count from the current fixed time.
 */
using UnityEngine;

/// <summary>
/// Handles the synchronization of ticks and seeds.
/// </summary>
public class TickManager : MonoBehaviour {
    /// <summary>
    /// kNormal runs at 60 ticks per second, driven by scaled accumulated time; kLockStep runs at
    /// 30, driven by raw fixed time, and reseeds the random source before each tick.
    /// </summary>
    public enum TickManagerMode
    {
        kNormal,
        kLockStep
    }
    
	private int m_lastTickProcessed = 0;
    private int m_lastNetworkTickProcessed = 0;
	private float m_startFixedTime = 0;
    private float m_startTime = 0;
	public int m_ticksPerSecond;
    public FixedPoint m_ticksPerSecondFP;
	/// <summary>
	/// Scales each fixed step's time before it is accumulated, which only the normal path reads;
	/// the lockstep path counts ticks from Time.fixedTime and ignores it.
	/// </summary>
	public float m_speedFactor = 1.0f;
	[HideInInspector]
	private float m_tickRate;
    private bool m_paused = false;
    private bool m_pausedAnim = false;
    private float m_accumulatedTime = 0;
    private float m_elapsedTime = 0;
	private float m_elapsedFixedTime = 0;
	private float m_deltaTime = 0;
    private float m_deltaTimeAnim = 0;
    private FixedPoint m_deltaTimeFP;
    /// <summary>
    /// Per-tick fixed-point step for the current mode; FixedUpdate copies it back into
    /// m_deltaTimeFP every step because pausing and the normal path overwrite that field.
    /// </summary>
    private FixedPoint m_currentDeltaTimeFP;
    private FixedPoint m_deltaTimeAnimFP;

    public delegate void ProcessTickDelegate(int tickNum);
    private ProcessTickDelegate m_processDelegate;
    
    private TickManagerMode m_mode = TickManagerMode.kNormal;
    
    /// <summary>
    /// Assigned in Awake; every static accessor dereferences it, so they need an instance that has
    /// already awoken.
    /// </summary>
    public static TickManager s_tickManager = null;

    // Get time since last tick, has a whole unit of time been updated
    public static float deltaTime
    {
        get {
            return s_tickManager.m_deltaTime;
        }
    }
    public static float deltaTimeAnim
    {
        get 
        { 
            return s_tickManager.m_deltaTimeAnim; 
        }
    }
    public static FixedPoint deltaTimeFP
    {
        get
        {
            return s_tickManager.m_deltaTimeFP;
        }
    }
    public static FixedPoint deltaTimeAnimFP
    {
        get
        {
            return s_tickManager.m_deltaTimeAnimFP;
        }
    }

    // Get Time
    public static int TimeInTicks 
	{
		get {
			  return s_tickManager.m_lastTickProcessed;
		}
	}

    public static int NetworkTimeInTicks
    {
        get
        {
            return s_tickManager.m_lastNetworkTickProcessed;
        }
    }

    public static float TimeInSeconds
    {
		get {
			  return s_tickManager.m_elapsedTime;
		}
	}

    public static FixedPoint TimeInSecondsFixed
    {
        get {
            // Divides the tick count by the rate, e.g. 90 ticks at 60 per second gives 1.5
            // seconds.
            Fixed32 ticksProcessedFP = Fixed32.FromInt(s_tickManager.m_lastTickProcessed);
            return ticksProcessedFP / s_tickManager.m_ticksPerSecondFP;
        }
    }

    // Convenience Conversion Function 
	public static int SecondsToTicks(int seconds) {
		return s_tickManager._SecondsToTicks(seconds);
	}
	private int _SecondsToTicks(int seconds) {
		return seconds * m_ticksPerSecond;
	}
    public static int SecondsToTicks(float seconds) {
		return s_tickManager._SecondsToTicks(seconds);
	}
	private int _SecondsToTicks(float seconds) {
		// Floors, so 0.99 seconds at 60 ticks per second gives 59 ticks, not 60.
		return Mathf.FloorToInt(seconds * m_ticksPerSecond);
	}
	public static int SecondsToTicks(FixedPoint seconds) {
		return s_tickManager._SecondsToTicks(seconds);
	}
	private int _SecondsToTicks(FixedPoint seconds) {
        // Scales the raw fixed-point value by the integer rate before converting, e.g. 0.5 seconds
        // at 30 ticks per second gives 15.
        seconds.rawValue *= m_ticksPerSecond;
        return seconds.ToInt();
	}
	public static float TicksToSeconds(int ticks) {
		return s_tickManager._TicksToSeconds(ticks);
	}
	private float _TicksToSeconds(int ticks) {
		// m_tickRate holds seconds per tick and is set in Awake and SetMode.
		return ticks * m_tickRate;
	}

    // Pausing
    public bool Paused { get { return m_paused; } }
    public bool PausedAnim { get { return m_pausedAnim; } }
    /// <summary>
    /// Pause stops ticks and zeroes every delta; PauseAnim only zeroes the animation deltas while
    /// ticks keep running.
    /// </summary>
    public void Pause()
    {
        m_paused = true;
        m_pausedAnim = true;
    }
    public void Unpause()
    {
        m_paused = false;
        m_pausedAnim = false;
    }
    public void PauseAnim()
    {
        m_pausedAnim = true;
    }
    public void UnpauseAnim()
    {
        m_pausedAnim = false;
    }

    public void SetMode(TickManagerMode mode)
    {
        m_mode = mode;
        switch (m_mode)
        {
            case TickManagerMode.kNormal:
                m_ticksPerSecond = 60; 
                m_ticksPerSecondFP = 60;
                m_deltaTimeFP = FixedPoint.One / m_ticksPerSecondFP;
                break;
            case TickManagerMode.kLockStep:
                m_ticksPerSecond = 30; // 30 Ticks Per Second
                m_ticksPerSecondFP = 30; // 30 Ticks Per Second
                m_deltaTimeFP = FixedPoint.One / m_ticksPerSecondFP;
                break;
        }

        m_currentDeltaTimeFP = m_deltaTimeFP;
        m_tickRate = 1.0f / m_ticksPerSecond;

        // Restarts the local tick count so the new rate applies from tick zero; the network tick
        // count is left as it is.
        ResetTicks();
    }

    public void ResetTicks() {
		Debug.Log("///////////////////////////////////////////////////////////////////////////////Ticks Reset");
		m_lastTickProcessed = 0;
		// Base for lockstep elapsed time; FixedUpdate moves it forward while paused.
		m_startFixedTime = Time.fixedTime;
        m_elapsedTime = 0.0f;
        m_accumulatedTime = 0.0f;
        m_elapsedFixedTime = 0.0f;
	}

    public void ResetNetworkTicks()
    {
        Debug.Log("///////////////////////////////////////////////////////////////////////////////Network Ticks Reset");
        m_lastNetworkTickProcessed = 0;
    }

    public void SetTickHandler(ProcessTickDelegate tickDelegate)
    {
        m_processDelegate = tickDelegate;
    }

    // Use this for initialization
    private void Awake() {
		// Keeps one instance: a later duplicate destroys its whole GameObject and returns before
		// touching the static.
		if(s_tickManager != null && s_tickManager != this) {
			Destroy(gameObject);
			return;
		}
        m_ticksPerSecond = 60;
        m_ticksPerSecondFP = 60;
		m_speedFactor = 1.0f;
        m_deltaTimeFP = FixedPoint.One / m_ticksPerSecondFP;
        m_currentDeltaTimeFP = m_deltaTimeFP;
        s_tickManager = this;
        m_tickRate = 1.0f / m_ticksPerSecond;
	}
	
    private void Start()
    {
        ResetTicks();
    }

    private void FixedUpdate() 
    {
        if (m_paused)
        {
            // Moving the start forward by each paused step keeps paused time out of lockstep
            // elapsed time, so ticks resume where they stopped instead of catching up in a burst.
            m_startFixedTime += Time.fixedDeltaTime;
            m_deltaTime = 0.0f;
            m_deltaTimeFP = FixedPoint.zero;
            m_deltaTimeAnim = 0.0f;
            m_deltaTimeAnimFP = FixedPoint.zero;
            return;
        }

        m_deltaTime = Time.fixedDeltaTime;
        m_accumulatedTime += m_deltaTime * m_speedFactor;

        m_deltaTimeFP = m_currentDeltaTimeFP;
        
        if (m_pausedAnim)
        {
            m_deltaTimeAnim = 0.0f;
            m_deltaTimeAnimFP = FixedPoint.zero;
        }
        else
        {
            m_deltaTimeAnim = m_deltaTime;
            m_deltaTimeAnimFP = m_deltaTimeFP;
        }

        if (m_mode != TickManagerMode.kLockStep)
        {
            SinglePlayerUpdate();
        }
        else
        {
            float elapsedFixedTime = Time.fixedTime - m_startFixedTime;
            // E.g. 0.1 seconds since start at 30 ticks per second gives 3, so ticks 0, 1 and 2 run
            // in order; with no handler set nothing advances, and those ticks run once a handler
            // exists.
            int ticksToProcess = Mathf.FloorToInt(elapsedFixedTime * m_ticksPerSecond);
            while (m_lastTickProcessed < ticksToProcess && m_processDelegate != null)
            {
                // Seeds depend only on the tick number, so any run processing the same tick gets
                // the same random sequence.
                SyncedRandom.SetSeeds((uint)m_lastTickProcessed, (uint)m_lastTickProcessed ^ 0x0F0F0F0F);
                m_processDelegate(m_lastTickProcessed);
                m_lastTickProcessed++;
            }
        }
    }

    // Use of this method will probably break networking, but may be sufficient when networking is undesirable.
    private void SinglePlayerUpdate()
    {
        float deltaTime = 0.0f;
        FixedPoint deltaTimeFP = FixedPoint.zero;
        
        // With a 0.02 second fixed step at 60 ticks per second: first step, accumulated 0.02 runs
        // ticks 0 and 1 (elapsed 0.0333); second step, accumulated 0.04 runs one tick (elapsed
        // 0.05).
        while (m_elapsedTime < m_accumulatedTime)
        {
            if (m_processDelegate != null)
            {
                m_processDelegate(m_lastTickProcessed);
            }

            // The counter and elapsed time advance even when no handler is set.
            m_lastTickProcessed++;
            m_elapsedTime += m_tickRate;
            deltaTime += m_tickRate;
            deltaTimeFP += m_deltaTimeFP;
        }

        // Reports the total time of the ticks run this step, which is zero when none fit.
        m_deltaTime = deltaTime;
        m_deltaTimeFP = deltaTimeFP;

        
        if (m_pausedAnim)
        {
            m_deltaTimeAnim = 0.0f;
            m_deltaTimeAnimFP = FixedPoint.zero;
        }
        else
        {
            m_deltaTimeAnim = m_deltaTime;
            m_deltaTimeAnimFP = m_deltaTimeFP;
        }
    }

    // This is not a good way to do ticks because the time will not be repeatable! 
    private void Update()
    {

    }
}
