/// <summary>
/// Defines the timestamped commands that players exchange during a match. Each message carries the
/// sending player's index, the tick it was scheduled on, the tick it must run on and a tie-break
/// value, and each action subclass adds its payload and an Execute that applies it to the game
/// board. The static Send helpers build a message and pass it to MessagePump.AddLocalMessage, which
/// fills in the timing, owner and sort fields. MessagePump later calls Execute once the action tick
/// is reached.
/// </summary>
public class GameMessage
{
	public enum ActionType
	{
		kIdleFrame,
		kTowerAdded,
		kTowerUpgraded,
		kTowerSold,
		kWaveStart,
		kMinionReleased,
		kMinionWaveReady,
		kMinionWaveEnded,
		kSupportTargetSelected,
		kMinionActivate,
		kCampedData,
		kPlayerSurrender,
	}

	/// <summary>
	/// Index of the player whose action this is; IsLocal compares it with the local player's index.
	/// </summary>
	public int m_playerIndex = 0;
	/// <summary>
	/// Tick on which the message was scheduled; for idle frames the pump matches this against the
	/// tick it expects from the other player.
	/// </summary>
	public int m_tickSent = 0;
	/// <summary>
	/// Tick on which the message must execute; the pump runs it once TickManager.TimeInTicks
	/// reaches this value.
	/// </summary>
	public int m_tickAct = 0;
	/// <summary>
	/// Tie-break used when two messages share an action tick and player index; lower values run
	/// first.
	/// </summary>
	public int m_sortVal = 0;
	public ActionType m_actionType = ActionType.kIdleFrame;

	public GameMessage() : this(0, 0, 0, 0)
	{

	}

	public GameMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
	{
		m_playerIndex = playerIndex;
		m_tickSent = tickSent;
		m_tickAct = tickAct;
		m_sortVal = sortVal;
	}

	public bool IsLocal
	{
		get
		{
			return m_playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;
		}
	}

	/// <summary>
	/// Stamps send and action ticks from the current tick. For example, at tick 100 a delay that
	/// converts to 10 ticks is raised to c_minTickDelay (30), giving m_tickAct = 131. A longer
	/// delay, such as 45 ticks, is kept, giving 146.
	/// </summary>
	public void SetTime(FixedPoint delayInSeconds)
	{
		m_tickSent = TickManager.TimeInTicks;
		var tdelay = TickManager.SecondsToTicks( delayInSeconds );
		if (tdelay < MessagePump.c_minTickDelay)
		{
			tdelay = MessagePump.c_minTickDelay;
		}

		// The extra tick puts the action tick more than c_minTickDelay ticks after the send tick.
		m_tickAct = m_tickSent + tdelay + 1;
	}

	/// <summary>
	/// The base message does nothing when executed; each action subclass overrides this to apply
	/// its payload.
	/// </summary>
	public virtual void Execute() {}
}

public class FrameMessage : GameMessage
{
	
	public int m_frameCrc;
	
	public FrameMessage() : this(0, 0, 0, 0)
	{		
	}		
	
	public FrameMessage(int playerIndex, int tickSent, int tickAct, int sortVal) : base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kIdleFrame;
	}
	
	/// <summary>
	/// Only the other player's idle frames are passed on for the CRC comparison; the pump never
	/// queues its own idle frames locally, because it sends them only to the other players.
	/// </summary>
	public override void Execute()
	{	
		if(IsLocal == false)
		{
			MessagePump.s_messagePump.ReceivedEmptyFrame(this);
		}
	}
}

public class WaveStartMessage : GameMessage
{
	public int m_waveIndex;

	public WaveStartMessage() : this(0, 0, 0, 0)
	{
	}

	public WaveStartMessage(int playerIndex, int tickSent, int tickAct, int sortVal) : base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kWaveStart;
	}

	/// <summary>
	/// Only the wave index is set here; AddLocalMessage fills in the player index, ticks and sort
	/// value, so the caller's delay decides when the wave starts.
	/// </summary>
	public static void Send( int waveIndex, FixedPoint waveDelayInSeconds )
	{
		WaveStartMessage m = new WaveStartMessage();
		m.m_waveIndex = waveIndex;
		MessagePump.s_messagePump.AddLocalMessage( m, waveDelayInSeconds );
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.WaveStartRecieved( m_waveIndex );
	}
}

// Add Tower
public class TowerAddedMessage : GameMessage
{
	public int m_towerId;
	public int m_locationId;

	public TowerAddedMessage() : this(0, 0, 0, 0)
	{		
	}		
	
	public TowerAddedMessage(int playerIndex, int tickSent, int tickAct, int sortVal) : base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kTowerAdded;
	}
	
	public static void Send(int towerId, int locationId)
	{
		TowerAddedMessage m = new TowerAddedMessage();
		m.m_towerId = towerId;
		m.m_locationId = locationId;
		// Tower actions all use the shared standard delay rather than a per-call delay.
		MessagePump.s_messagePump.AddLocalMessage(m, MessagePump.s_standardDelay);
	}
	
	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.AddedTower( m_playerIndex, m_towerId, m_locationId );
	}
}


// Upgrade Tower
public class TowerUpgradedMsg : GameMessage
{
	public int m_towerId;
	/// <summary>
	/// The upgrade type travels as a string and is passed unchanged to the game board's
	/// UpgradedTower.
	/// </summary>
	public string m_upgradeType;

	public TowerUpgradedMsg() : this(0, 0, 0, 0)
	{		
	}		
	
	public TowerUpgradedMsg(int playerIndex, int tickSent, int tickAct, int sortVal) : base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kTowerUpgraded;
	}
	
	public static void Send(int towerId, string upgradeType)
	{
		TowerUpgradedMsg m = new TowerUpgradedMsg();
		m.m_towerId = towerId;
		m.m_upgradeType = upgradeType;
		MessagePump.s_messagePump.AddLocalMessage(m, MessagePump.s_standardDelay);
	}
	
	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.UpgradedTower( m_playerIndex, m_towerId, m_upgradeType );
	}
}

// Sell Tower
public class TowerSoldMsg : GameMessage
{
	public int m_towerId;
	
	public TowerSoldMsg() : this(0, 0, 0, 0)
	{		
	}		
	
	public TowerSoldMsg(int playerIndex, int tickSent, int tickAct, int sortVal) : base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kTowerSold;
	}
	
	public static void Send(int towerId)
	{
		TowerSoldMsg m = new TowerSoldMsg();
		m.m_towerId = towerId;
		MessagePump.s_messagePump.AddLocalMessage(m, MessagePump.s_standardDelay);
	}
	
	public override void Execute()
	{
		// Sells the tower for the player who sent the message, not necessarily the local player.
		BridafenGameBoard.s_gameBoard.SoldTower( m_playerIndex, m_towerId );
	}
}
