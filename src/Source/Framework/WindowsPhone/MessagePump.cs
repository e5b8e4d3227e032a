/*
 * Runs lockstep networking over Photon. AddLocalMessage buffers game actions, and TickUpdate
 * flushes them as RPCs to all players, or hands them straight to the receive handlers when
 * offline. On arrival the actions are rebuilt, queued in one list, and executed in a fixed order
 * once their action tick is reached. Each TickUpdate also sends the other player an idle frame
 * carrying a CRC, and pauses the TickManager when the remote idle frame from c_minTickDelay ticks
 * earlier has not arrived; Update resumes play when it shows up, or flags a disconnect after a
 * timeout. The pump also carries the pre-match RPC handshake and is kept as a static singleton
 * that survives scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;





public class MessagePump : Photon.MonoBehaviour
{
	/// <summary>
	/// The pause checks in Update and TickUpdate look for the remote idle frame whose send tick is
	/// exactly this many ticks behind the current tick.
	/// </summary>
	public const int c_minTickDelay = 30; // This is how ahead of time messages have to be
										  // This is only needed over the network...

	public static FixedPoint s_standardDelay;

	/// <summary>
	/// Received messages from both players, waiting for their action tick. The sender's own actions
	/// come back here through RPCs sent to all players, so each side queues its own actions the
	/// same way as its opponent's. TickUpdate sorts this list and removes the executed front part.
	/// </summary>
	private List<GameMessage> m_localMessages = new List<GameMessage>(200);
	private List<GameMessage> m_remoteMessages = new List<GameMessage>(200);
	/// <summary>
	/// Outgoing buffer filled by AddLocalMessage and sent then cleared on the next TickUpdate.
	/// </summary>
	private List<GameMessage> m_frameMessages = new List<GameMessage>(8);

	public bool m_networkActive = false;

	/// <summary>
	/// Counts ReadyToStart calls; the match starts at 2 when networked, or at the first call when
	/// offline.
	/// </summary>
	private int m_numPlayersReady = 0;

	[HideInInspector] public int m_ticksNow = 0;
	public static MessagePump s_messagePump;
	
	/// <summary>
	/// Gates the diagnostic logging in the RPC send and receive handlers.
	/// </summary>
	static bool s_debugRpc = true;

	/// <summary>
	/// Reset at the end of every Update, so messages added within one Update get sort values 0, 1,
	/// 2 and so on, in call order.
	/// </summary>
	private int m_messageSortVal = 0;

	/// <summary>
	/// Send ticks of local idle frames, paired in order with the CRCs in m_pendingFrameCrcs; both
	/// are filled only while the CRC test is enabled.
	/// </summary>
	private Queue<int> m_pendingFrames = new Queue<int>();
	private Queue<uint> m_pendingFrameCrcs = new Queue<uint>();

	/// <summary>
	/// Set when the needed remote idle frame is missing; Update clears it once the frame arrives or
	/// the timeout expires.
	/// </summary>
	private bool m_paused = false;
	/// <summary>
	/// When set, Update and TickUpdate both return at once, so no messages are sent, checked or
	/// executed.
	/// </summary>
	private bool m_debugPaused = false;

	/// <summary>
	/// Counts Update calls spent paused; it is reset whenever the pump is not paused.
	/// </summary>
	private int m_frameTimeout = 0;

	/// <summary>
	/// Clears the singleton at once. Unity destroys the component later in the frame, so OnDestroy
	/// runs after s_messagePump is already null.
	/// </summary>
	public static void Destroy()
	{
		if (s_messagePump != null)
		{
			DebugConsole.Log("Destroying Message Pump!");
			GameObject.Destroy( s_messagePump );
			s_messagePump = null;
		}
	}

	void OnDestroy()
	{
		if( Application.isPlaying )
		{
			// Only a destruction mid-battle, before the game has ended, is treated as a disconnect
			// that costs the local player the match.
			if( BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kInBattle && BridafenGameBoard.s_gameBoard.IsGameOver == false )
			{
				Debug.Log( "Message Pump Destroyed" );
				s_messagePump = null;

				BridafenGameBoard.s_gameBoard.DisconnectFlagged = true;

				// Releases the tick pause so the game can keep ticking toward its surrender
				// handling without the pump.
				if (m_paused == true)
					TickManager.s_tickManager.Unpause();
				Debug.Log("Making you loose");
				BridafenGameBoard.s_gameBoard.DisconnectSurrender = true;				
			}
		}
	}

	/// <summary>
	/// True while either the lag pause or the debug pause is active; false when no pump exists.
	/// </summary>
	public static bool Paused
	{
		get
		{
			if (s_messagePump == null) 
				return false; 
			return s_messagePump.m_paused || s_messagePump.m_debugPaused;
		}
	}

	// Use this for initialization
	void Awake()
	{
		// The newest pump becomes the singleton that messages and other systems reach through
		// s_messagePump.
		s_messagePump = this;
		m_numPlayersReady = 0;	
		// Keeps the pump alive across scene loads, such as the WorldMap load in BackToTown.
		DontDestroyOnLoad( this );
	}
	
	void Start()
	{

	}
	
	// Update is called once per frame
	void Update()
	{	
		if (m_debugPaused == true)
			return;

		if (m_paused == true)
		{
			// Kepp unpausing if you get a message
			var frame = TickManager.TimeInTicks - c_minTickDelay;
			if (frame >= 0)
			{
				int minFrame = TickManager.TimeInTicks + 1000;
				bool foundFrame = false;
				for (int i = 0; i < m_localMessages.Count; ++i)
				{
					// The other player's index is taken as 1 minus the local index, so players are
					// expected to be indexed 0 and 1.
					var remoteIndex = 1 - BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;

					if (m_localMessages[i].m_playerIndex == remoteIndex && m_localMessages[i].m_actionType == GameMessage.ActionType.kIdleFrame)
					{
						if (m_localMessages[i].m_tickSent < minFrame)
						{
							minFrame = m_localMessages[i].m_tickSent;
						}
						
						if (m_localMessages[i].m_tickSent == frame)
						{
							foundFrame = true;
						}

					}
				}

				// The needed frame has arrived, so ticking resumes and the timeout count restarts.
				if (foundFrame)
				{
					DebugConsole.Log("====================================================Network caught back up, continuing " + TickManager.TimeInTicks);
					TickManager.s_tickManager.Unpause();
					m_paused = false;
					m_frameTimeout = 0;
				}
			}

			++m_frameTimeout;
		}
		else
		{
			m_frameTimeout = 0;
		}

		// After more than 450 Update calls paused without the needed frame, the match is flagged
		// as disconnected and ticking is released.
		if (m_frameTimeout > 450)
		{
			BridafenGameBoard.s_gameBoard.DisconnectFlagged = true;
			TickManager.s_tickManager.Unpause();
			m_paused = false;
		}

		// Restarts the per-Update sort counter used by AddLocalMessage.
		m_messageSortVal = 0;
	}

	/// <summary>
	/// Stamps a message for sending, but does not queue it for execution. The message is executed
	/// only after TickUpdate sends it and it comes back through a receive handler into
	/// m_localMessages.
	/// </summary>
	public void AddLocalMessage(GameMessage m, FixedPoint delayInSeconds)
	{
		m.SetTime( delayInSeconds );
		// The owner is always overwritten with the local player, whatever the caller set.
		m.m_playerIndex = BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;
		
		m.m_sortVal = m_messageSortVal;
		++m_messageSortVal;
		
		m_frameMessages.Add( m );
	}
	
	/// <summary>
	/// Appends without sorting; TickUpdate sorts the whole list before executing anything.
	/// </summary>
	public void ReceivedRemoteMessage(GameMessage m)
	{		
		m_localMessages.Add( m );
	}

	/// <summary>
	/// Routes each message to its typed send method by action type. A kCampedData message matches
	/// no case, so nothing is sent for it.
	/// </summary>
	private void SendMessage(GameMessage m)
	{
		switch (m.m_actionType)
		{
		case GameMessage.ActionType.kIdleFrame:
			SendEmptyMessage(m as FrameMessage);
			break;
		case GameMessage.ActionType.kTowerAdded:
			SendTowerAddedMessage(m as TowerAddedMessage);
			break;
		case GameMessage.ActionType.kTowerSold:
			SendTowerSoldMessage(m as TowerSoldMsg);
			break;
		case GameMessage.ActionType.kTowerUpgraded:
			SendTowerUpgradeMessage(m as TowerUpgradedMsg);
			break;
		case GameMessage.ActionType.kWaveStart:
			SendWaveStartMessage(m as WaveStartMessage);
			break;
		case GameMessage.ActionType.kMinionReleased:
			 SendMinionReleasedMessage(m as MinionReleasedMessage);
			break;
		case GameMessage.ActionType.kMinionWaveReady:
			 SendMinionWaveReadyMessage(m as MinionWaveReadyMessage);
			break;
		case GameMessage.ActionType.kMinionWaveEnded:
			SendMinionWaveEndedMessage(m as MinionWaveEndedMessage);
			break;
		case GameMessage.ActionType.kSupportTargetSelected:
			SendSupportTargetSelectedMessage(m as SupportTargetSelectedMessage);
			break;
		case GameMessage.ActionType.kMinionActivate:
			SendMinionActivate(m as MinionActivate);
			break;
		case GameMessage.ActionType.kPlayerSurrender:
			SendPlayerSurrenderMessage(m as PlayerSurrenderMessage);
			break;
		}
	}



	/// <summary>
	/// Builds this tick's idle frame with the given CRC and sends it only to the other players.
	/// Because SetTime uses the current tick as the send tick, the tick enqueued below matches the
	/// frame's m_tickSent.
	/// </summary>
	private void SendEmptyFrame(uint frameCrc)
	{
		FrameMessage m = new FrameMessage();
		m.m_actionType = GameMessage.ActionType.kIdleFrame;
		// The cast keeps the CRC's bits, and the receiving side casts its queued value the same
		// way before comparing.
		m.m_frameCrc = (int)frameCrc;
		m.SetTime(s_standardDelay);
		
		SendMessage(m);

		if (CrcDataTest.s_crcDataTest.m_enabled == true)
		{
			m_pendingFrames.Enqueue(TickManager.TimeInTicks);
			m_pendingFrameCrcs.Enqueue(frameCrc);
		}
		
	}
	
	/// <summary>
	/// Pairs each remote idle frame with the oldest pending local frame. This depends on both
	/// players sending one idle frame per tick in the same order, so that the frames are matched by
	/// position.
	/// </summary>
	public void ReceivedEmptyFrame(FrameMessage frame)
	{
		if (CrcDataTest.s_crcDataTest.m_enabled == true)
		{
			var frameTick = m_pendingFrames.Dequeue();
			var crc = (int)m_pendingFrameCrcs.Dequeue();
			
			if (frame.m_tickSent != frameTick)
			{
				DebugConsole.LogError("Crap, we have a frame problem");
			}
			
			if (frame.m_frameCrc != crc)
			{
				BridafenGameBoard.s_gameBoard.m_crcTest.Close();
				DebugConsole.LogError("====================================================Crc Mismatch - Tick " + frameTick.ToString() + " Expected: " + crc.ToString() + "   Received: " + frame.m_frameCrc.ToString());
				m_debugPaused = false;
			}
		}
	}

	/// <summary>
	/// Runs one lockstep tick, and the order of steps matters. It sends buffered actions and this
	/// tick's idle frame, sorts the received queue, pauses if the remote frame from c_minTickDelay
	/// ticks ago is missing, then executes every message due by now.
	/// </summary>
	public void TickUpdate(uint frameCrc)
	{
		if (m_debugPaused == true)
		{
			return;
		}

		if (m_frameMessages.Count > 0)
		{
			for (int i = 0; i < m_frameMessages.Count; ++i)
			{
				SendMessage( m_frameMessages[i] );
			}

			// The buffer is emptied after sending; offline, the send handlers have already queued
			// these messages into m_localMessages.
			m_frameMessages.Clear();
		}

		if (m_networkActive)
		{
			SendEmptyFrame(frameCrc);
		}

		// Orders by action tick, then player index, then sort value. Both players receive the same
		// set of messages, so each executes them in the same order.
		m_localMessages.Sort( (m1, m2) => {
			int ret = m1.m_tickAct.CompareTo( m2.m_tickAct );
			if (ret == 0) {
				ret = m1.m_playerIndex.CompareTo( m2.m_playerIndex );
			}
			if (ret == 0)
			{
				ret = m1.m_sortVal.CompareTo( m2.m_sortVal );
			}

			return ret;
		} );

		if (m_networkActive)
		{
			// Check to see if we need to pause
			var frame = TickManager.TimeInTicks - c_minTickDelay;

			if (frame >= 0)
			{
				// minFrame starts at the largest int, so any remote idle frame found lowers it.
				int minFrame = Int32.MaxValue;
				bool foundFrame = false;
				for (int i = 0; i < m_localMessages.Count; ++i)
				{
					var remoteIndex = 1 - BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;

					if (m_localMessages[i].m_playerIndex == remoteIndex && m_localMessages[i].m_actionType == GameMessage.ActionType.kIdleFrame)
					{
						if (m_localMessages[i].m_tickSent < minFrame)
						{
							minFrame = m_localMessages[i].m_tickSent;
						}

						if (m_localMessages[i].m_tickSent == frame)
						{
							foundFrame = true;
						}

					}
				}
				
				// Pausing stops the TickManager, but messages already due still run in the loop
				// below during this call.
				if (foundFrame == false)
				{
					m_paused = true;
					DebugConsole.LogError("Network lag, current frame " + TickManager.TimeInTicks.ToString() + " needed frame " + frame.ToString());
					TickManager.s_tickManager.Pause();
				}
			}
		}

		// iLocal ends as the index of the last executed message, or stays -1 when nothing was due.
		int iLocal = -1;
		for (int i = 0; i < m_localMessages.Count; ++i)
		{
			if (m_localMessages[i].m_tickAct <= TickManager.TimeInTicks)
			{
				iLocal = i;
				m_localMessages[i].Execute();
				// A message whose action tick has already passed still runs, but a warning is
				// logged.
				if (m_localMessages[i].m_tickAct < TickManager.TimeInTicks)
				{
					Debug.LogWarning("Old Message " + m_localMessages[i].m_actionType + " " + m_localMessages[i].m_tickAct + " " + TickManager.TimeInTicks);
				}
			}
			else
			{
				// The list is sorted by action tick, so the first message that is not yet due
				// means none after it are due either.
				break;
			}
		}

		if (iLocal >= 0)
		{
			// Removes exactly the executed front part of the list; for example, iLocal 2 removes
			// three messages.
			m_localMessages.RemoveRange(0, iLocal + 1);
		}
	}

	public void BackToTown ()
	{
		// Leaves the Photon room and loads the world map; the pump itself survives the load
		// because of DontDestroyOnLoad.
		PhotonNetwork.LeaveRoom ();
		BridafenGameBoard.s_gameBoard.LoadNewBoard ("WorldMap");
	}
	
	private void SendEmptyMessage(FrameMessage m)
	{
		// The player index is read from the global value rather than from m.m_playerIndex, which
		// SendEmptyFrame never sets.
		photonView.RPC("GetEmptyFrameMessage", PhotonTargets.Others, BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_frameCrc);	
	}
	
	[RPC]
	private void GetEmptyFrameMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int frameCrc)
	{
		// Rebuilds the remote idle frame and queues it like any other message, so its Execute runs
		// when its action tick is reached.
		FrameMessage m = new FrameMessage(playerIndex, tickSent, tickAct, sortVal);
		m.m_frameCrc = frameCrc;
		
		ReceivedRemoteMessage(m);	
	}

	public void SendQuestors( int heroDeckID )
	{
		photonView.RPC( "GetQuestorsMessage", PhotonTargets.Others, IMGameFace.m_account.PlayerID, heroDeckID );
	}

	[RPC]
	private void GetQuestorsMessage( int playerID, int deckID )
	{
		// Receiving the opponent's deck marks this side as networked.
		m_networkActive = true;

		if( s_debugRpc )
		{
			DebugConsole.Log( "====== Received Questors RPC " + deckID );
		}

		PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow( "PvPWindow" ) as PVPWindow;

		// The opponent's player ID is recorded before their questors are loaded.
		BridafenGameBoard.s_gameBoard.m_pvpOpponentID = playerID;
		BridafenGameBoard.s_gameBoard.LoadOtherQuestors( playerID, deckID );
	}

	public void SendMinions( int minionDeckID )
	{
		photonView.RPC( "GetMinionsMessage", PhotonTargets.Others, IMGameFace.m_account.PlayerID, minionDeckID );
	}
	
	[RPC]
	private void GetMinionsMessage( int playerID, int minionDeckID )
	{
		m_networkActive = true;

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received Minions RPC " + minionDeckID );
		}

		PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow( "PvPWindow" ) as PVPWindow;

		// Receiving the opponent's minion deck starts the game in the PvP window with that deck.
		pvpWindow.StartGame( playerID, minionDeckID );
	}

	public void SendGameDataMessage( string m, int r, int gid)
	{
		photonView.RPC( "GetGameDataMessage", PhotonTargets.Others, m, r, gid );
	}

	[RPC]
	private void GetGameDataMessage( string map, int r, int gid )
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received GetGameDataMessage RPC " + map + " " + r + " "  + gid );
		}

		// The false argument is passed unchanged to SetPVPServerData.
		BridafenGameBoard.s_gameBoard.SetPVPServerData (map, r, gid, false);
	}

	public void SendGameLoadedMessage( int hdID, int mdID )
	{ 
		// Networking is switched on before the RPC is sent, so later sends in this session use
		// RPCs instead of the offline path.
		m_networkActive = true;
		photonView.RPC( "GetGameLoadedMessage", PhotonTargets.Others, IMGameFace.m_account.PlayerID, hdID, mdID);
	}
	
	[RPC]
	private void GetGameLoadedMessage( int playerID , int hdID, int mdID  )
	{
		m_networkActive = true;

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received game loaded RPC " );
		}

		BridafenGameBoard.s_gameBoard.LoadOtherPlayer( playerID , mdID );
	}

	public void SendRoomKeepAlive()
	{
		photonView.RPC( "RoomKeepAlive", PhotonTargets.Others );
	}

	[RPC]
	private void RoomKeepAlive()
	{
		PvPLoadingScreen.GotKeepAlive();
	}

	/// <summary>
	/// Tells the other player the players are downloading to maintain connection to the room
	/// </summary>
	public void SendDownloadingMessage()
	{
		if( m_networkActive )
		{
			// AllBuffered also runs Downloading on the sender and keeps the call for players who
			// join later.
			photonView.RPC( "Downloading", PhotonTargets.AllBuffered );
		}
	}
	
	[RPC]
	private void Downloading()
	{
        PvPLoadingScreen.s_loadingScreen.OpponentDownloading();
	}

	public bool WaitingOnReadyToStart()
	{
		// True only while exactly one ready signal has been counted.
		return m_numPlayersReady == 1;
	}
	
	public void SendReadyToStartMessage()
	{
		if( m_networkActive )
		{
			// Sent with AllBuffered, so each player counts both its own signal and the opponent's.
			photonView.RPC( "ReadyToStart", PhotonTargets.AllBuffered );
		}
		else
		{
			// Offline, the ready handler is called directly and the single call is enough to
			// start.
			ReadyToStart();
		}
	}

	/// <summary>
	/// Executed on SendReadyToStartMessage call
	/// </summary>
	[RPC]
	private void ReadyToStart()
	{
		++m_numPlayersReady;

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received ReadyToStart RPC " + m_numPlayersReady );
		}

		// Normal tick mode is set on every call, including the first of two networked calls.
		TickManager.s_tickManager.SetMode( TickManager.TickManagerMode.kNormal );

		// When networked, the first call leaves the count at 1 and only the second starts the
		// match in lockstep mode. Offline, the first call starts the match in normal mode.
		if( m_numPlayersReady == 2 || m_networkActive == false )
		{
			DebugConsole.Log( "Starting Game from ReadyToStart, network active: " + m_networkActive );

			if( m_networkActive )
			{
				TickManager.s_tickManager.SetMode( TickManager.TickManagerMode.kLockStep );
			}
			BridafenGameBoard.s_gameBoard.ReadyToStart();
		}
	}
	/// <summary>
	/// Tells everyone the game did not start and displays an error message
	/// </summary>
	/// <param name="status">The status number for the error</param>
	public void SendFailToStart( int status )
	{
		// Tells the other players and also shows the failure locally with the same status number.
		photonView.RPC( "GetFailToStart", PhotonTargets.Others, status );
		PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow( "PvPWindow" ) as PVPWindow;
		pvpWindow.FailToStart( status );
	}

	[RPC]
	private void GetFailToStart( int status )
	{
		PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow( "PvPWindow" ) as PVPWindow;
		pvpWindow.FailToStart( status );
	}

	/// <summary>
	/// Each typed send method follows one pattern. When networked, it sends an RPC to all players,
	/// including the sender. When offline, it calls the same receive handler directly, so the
	/// message reaches m_localMessages either way.
	/// </summary>
	private void SendWaveStartMessage(WaveStartMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Send wave start RPC" );
			}

			photonView.RPC( "GetWaveStartMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_waveIndex );
		}
		else
		{
			GetWaveStartMessage( m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_waveIndex );
		}
	}

	[RPC]
	private void GetWaveStartMessage( int playerIndex, int tickSent, int tickAct, int sortVal, int waveIndex )
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received wave start RPC " + waveIndex );
		}
		
		// Rebuilds the message with the original ticks and sort value, so it sorts the same on
		// each player.
		WaveStartMessage m = new WaveStartMessage( playerIndex, tickSent, tickAct, sortVal );
		m.m_waveIndex = waveIndex;
		
		ReceivedRemoteMessage(m);	
		
	}
	
	private void SendTowerAddedMessage(TowerAddedMessage m)
	{
		if( m_networkActive )
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending tower added RPC    playerIndex = " + m.m_playerIndex );
			}

			// The location ID arrives as the receive handler's spotId parameter.
			photonView.RPC("GetTowerAddedMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId, m.m_locationId);
		}
		else
		{
			GetTowerAddedMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId, m.m_locationId);
		}
	}
	
	[RPC]
	private void GetTowerAddedMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int towerId, int spotId)
	{
		// IsLocal in the log below is true when this is the sender's own tower being echoed back.
		TowerAddedMessage m = new TowerAddedMessage(playerIndex, tickSent, tickAct, sortVal);

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received tower added RPC    Local =" + m.IsLocal );
		}

		m.m_towerId = towerId;
		m.m_locationId = spotId;
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendTowerUpgradeMessage(TowerUpgradedMsg m)
	{
		if (m_networkActive)
		{
			// The upgrade type is sent as a string argument.
			photonView.RPC("GetTowerUpgradeMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId, m.m_upgradeType);
		}
		else
		{
			GetTowerUpgradeMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId, m.m_upgradeType);
		}
	}
	
	[RPC]
	private void GetTowerUpgradeMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int towerId, string upgradeType)
	{
		TowerUpgradedMsg m = new TowerUpgradedMsg(playerIndex, tickSent, tickAct, sortVal);

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received tower upgraded RPC    Local =" + m.IsLocal );
		}

		m.m_towerId = towerId;
		m.m_upgradeType = upgradeType;
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendTowerSoldMessage(TowerSoldMsg m)
	{
		if( m_networkActive )
		{
			photonView.RPC("GetTowerSoldMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId);
		}
		else
		{
			GetTowerSoldMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_towerId);
		}
	}
	
	[RPC]
	private void GetTowerSoldMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int towerId)
	{
		// The rebuilt message keeps the sender's player index, so SoldTower applies it to that
		// player's tower.
		TowerSoldMsg m = new TowerSoldMsg(playerIndex, tickSent, tickAct, sortVal);

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received tower sold RPC    Local =" + m.IsLocal );
		}

		m.m_towerId = towerId;
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendSupportTargetSelectedMessage(SupportTargetSelectedMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending SupportBuilding added RPC    playerIndex = " + m.m_playerIndex );
			}

			photonView.RPC("GetSendSupportTargetSelectedMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_supportId, m.m_targetId);
		}
		else
		{
			GetSendSupportTargetSelectedMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_supportId, m.m_targetId);
		}
	}
	
	[RPC]
	private void GetSendSupportTargetSelectedMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int supportId, int targetId)
	{
		// Support and target IDs are copied after construction, before the message is queued.
		SupportTargetSelectedMessage m = new SupportTargetSelectedMessage(playerIndex, tickSent, tickAct, sortVal);

		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received TargetSelectedMessage RPC   Local =" + m.IsLocal );
		}

		m.m_supportId = supportId;
		m.m_targetId = targetId;
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendMinionReleasedMessage(MinionReleasedMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending MinionReleased RPC    playerIndex = " + m.m_playerIndex + " tick = " + m.m_tickAct );
			}

			// Carries the minion ID and whether the release belongs to a minion wave.
			photonView.RPC("GetMinionReleasedMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_minionId, m.m_isMinionWave);
		}
		else
		{
			GetMinionReleasedMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_minionId, m.m_isMinionWave);
		}
	}
	
	[RPC]
	private void GetMinionReleasedMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int minionId, bool isMinionWave)
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received MinionReleased RPC    playerIndex = " + playerIndex + " tick = " + tickAct );
		}

		MinionReleasedMessage m = new MinionReleasedMessage(playerIndex, tickSent, tickAct, sortVal);
		
		m.m_minionId = minionId;
		m.m_isMinionWave = isMinionWave;
		
		ReceivedRemoteMessage(m);	
	}

	private void SendMinionWaveReadyMessage(MinionWaveReadyMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending MinionWaveReady RPC    playerIndex = " + m.m_playerIndex  );
			}

			photonView.RPC("GetMinionWaveReadyMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
		else
		{
			GetMinionWaveReadyMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
	}
	
	[RPC]
	private void GetMinionWaveReadyMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received MinionWaveReady RPC    playerIndex = " + playerIndex  );
		}

		// Wave-ready messages carry no payload beyond the timing and ordering fields.
		MinionWaveReadyMessage m = new MinionWaveReadyMessage(playerIndex, tickSent, tickAct, sortVal);
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendMinionWaveEndedMessage(MinionWaveEndedMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending MinionWaveEnded RPC    playerIndex = " + m.m_playerIndex );
			}

			photonView.RPC("GetMinionWaveEndedMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
		else
		{
			GetMinionWaveEndedMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
	}
	
	[RPC]
	private void GetMinionWaveEndedMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received MinionWaveEnded RPC    playerIndex = " + playerIndex );
		}

		// Wave-ended messages carry only the timing and ordering fields.
		MinionWaveEndedMessage m = new MinionWaveEndedMessage(playerIndex, tickSent, tickAct, sortVal);
		
		ReceivedRemoteMessage(m);	
	}
	
	private void SendMinionActivate(MinionActivate m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending MinionWaveEnded RPC    playerIndex = " + m.m_playerIndex );
			}

			// The power is sent as a string together with the minion ID.
			photonView.RPC("GetMinionActivateMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_id, m.m_power);
		}
		else
		{
			GetMinionActivateMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal, m.m_id, m.m_power);
		}
	}
	
	[RPC]
	private void GetMinionActivateMessage(int playerIndex, int tickSent, int tickAct, int sortVal, int id, string power)
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received MinionWaveEnded RPC    playerIndex = " + playerIndex );
		}

		MinionActivate m = new MinionActivate(playerIndex, tickSent, tickAct, sortVal);
		
		m.m_id = id;
		m.m_power = power;
		
		ReceivedRemoteMessage(m);	
	}

	
	/// <summary>
	/// Networked, the surrender reaches both players through an RPC to all; offline, it executes at
	/// once through the receive handler.
	/// </summary>
	private void SendPlayerSurrenderMessage(PlayerSurrenderMessage m)
	{
		if (m_networkActive)
		{
			if( s_debugRpc )
			{
				DebugConsole.Log( "====================================================Sending Player Surrendered RPC    playerIndex = " + m.m_playerIndex );
			}

			photonView.RPC("GetPlayerSurrenderMessage", PhotonTargets.All, m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
		else
		{
			GetPlayerSurrenderMessage(m.m_playerIndex, m.m_tickSent, m.m_tickAct, m.m_sortVal);
		}
	}
	
	[RPC]
	private void GetPlayerSurrenderMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
	{
		if( s_debugRpc )
		{
			DebugConsole.Log( "====================================================Received MinionWaveEnded RPC    playerIndex = " + playerIndex );
		}
		
		// The message is executed at once instead of being queued, so its ticks and sort value do
		// not affect when it runs.
		PlayerSurrenderMessage m = new PlayerSurrenderMessage(playerIndex, tickSent, tickAct, sortVal);
		//Execute immediately because input doesn't matter in pvp
		m.Execute();
	}
}
