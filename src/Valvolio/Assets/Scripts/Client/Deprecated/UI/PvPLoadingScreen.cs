/*
 * Overlay window shown while a PvP match is searched for and loaded. OnOpen (run once per open,
 * guarded by m_open) and Reset put the cards, the tips and the status text into the searching
 * state and set the board status to loading. OpponentFound, OpponentDownloading, ExpandingSearch
 * and DoneLoading then update the text as matchmaking advances. Closing needs both m_displayTimer
 * and m_readyToClose; in battle, m_displayTimer turns on only after the one-second CR_Timer, which
 * finishes a close that was requested earlier. Update mirrors bundle downloads and rotates tips
 * until the versus graphic appears, then shows loading-queue progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class PvPLoadingScreen : COverlayWindow
{
	/// <summary>
	/// Seconds between tip changes; Update advances the timer with Time.deltaTime.
	/// </summary>
	private const int m_tipTimerTime = 15;

	public PlayerInfoUI[] m_playerInfos;
	public UILabel m_loadingText;
	public UILabel m_tip;
	public UILabel m_matchState;
	public IMAnimatedSprite m_loadingAnimation;
	public GameObject m_bundleDownloading;
	public UILabel m_remainingCount;

	public UILabel m_loadingCount;
	/// <summary>
	/// Largest loading-queue length seen so far, used as the denominator of the progress text;
	/// Reset sets it back to zero.
	/// </summary>
	public int m_totalLoadingCount = 0;

	/// <summary>
	/// While set, DoneLoading keeps the opponent-downloading text instead of "Waiting for
	/// Opponent".
	/// </summary>
	bool m_opponentDownloading = false;

	public UIButton m_backButton;
	public UITexture m_vs;

	DataEditor.Ptr<DataEditor.ProjectObject> m_atlasProject = new DataEditor.Ptr<DataEditor.ProjectObject>();
	EngineData.TextureAtlasData m_atlas;
	EngineData.SpriteAnimData m_spriteData;

	/// <summary>
	/// Set by Awake to the most recently woken instance, so static code such as keep-alive handling
	/// can reach the screen.
	/// </summary>
	public static PvPLoadingScreen s_loadingScreen = null;

	/// <summary>
	/// Becomes true once the window may close. This is immediate outside battle and one second
	/// after opening in battle.
	/// </summary>
	bool m_displayTimer = false;
	/// <summary>
	/// Records that CloseWindow was called, even if the close was deferred, so CR_Timer can
	/// complete it.
	/// </summary>
	bool m_done = false;
	bool m_readyToClose = false;
	bool m_open = false;
	CTimer m_tipTimer = new CTimer();
	/// <summary>
	/// Indices of tips already shown in the current cycle, so that no tip repeats until every tip
	/// has been shown.
	/// </summary>
	List<int> m_tips = new List<int>();

	bool m_downloading = false;

	Stopwatch m_stopWatch = new Stopwatch();

	public override void Awake()
	{
		base.Awake();
		s_loadingScreen = this;
		m_open = false;
	}

	public override void OnOpen()
	{
		// Skips all setup if OnOpen is called again while the window is already open. The close
		// paths clear m_open.
		if( m_open == false )
		{
			base.OnOpen();

			CAssetManager.Singleton.LoadProject( "MiscAtlases", DataLoadedCallback, ref m_atlasProject, BridafenGlobalVariables.s_globalVariables.transform, null );

			m_playerInfos[ 0 ].SetupPlayer();
			m_playerInfos[ 1 ].SetupOpponent( true );
			m_playerInfos[ 1 ].gameObject.SetActive( false );

			m_downloading = false;
			m_readyToClose = false;
			m_bundleDownloading.SetActive(false);

			// Only these three portions set m_displayTimer; any other portion leaves the value
			// from before.
			switch( BridafenGameBoard.s_gameBoard.m_gamePortion )
			{
				case GamePortion.kInTown :
					m_displayTimer = true;
					break;
				case GamePortion.kOnWorldMap :
					m_displayTimer = true;
					break;
				case GamePortion.kInBattle :
					m_displayTimer = false;
					m_done = false;
					StartCoroutine( CR_Timer() );
					break;
			}

			// Clearing the history starts a fresh no-repeat tip cycle for each open.
			m_tips.Clear();
			NewTip();
	
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoading;

			m_backButton.isEnabled = true;
			m_matchState.text = "Finding worthy opponent...";
			m_vs.gameObject.SetActive( false );

			m_open = true;

			m_loadingCount.gameObject.SetActive( false );
			m_opponentDownloading = false;
			BridafenGameBoard.s_gameBoard.DisconnectFlagged = false;
			BridafenGameBoard.s_gameBoard.DisconnectSurrender = false;
		}
	}

	/// <summary>
	/// Returns the screen to the searching state for another matchmaking round without reloading
	/// the atlas or the player card. Unlike OnOpen, it keeps the tip history, zeroes the loading
	/// count and stops the keep-alive coroutine.
	/// </summary>
	public void Reset()
	{
		m_playerInfos[ 1 ].gameObject.SetActive( false );

		m_downloading = false;
		m_readyToClose = false;
		m_bundleDownloading.SetActive(false);

		switch( BridafenGameBoard.s_gameBoard.m_gamePortion )
		{
		case GamePortion.kInTown :
			m_displayTimer = true;
			break;
		case GamePortion.kOnWorldMap :
			m_displayTimer = true;
			break;
		case GamePortion.kInBattle :
			m_displayTimer = false;
			m_done = false;
			StartCoroutine( CR_Timer() );
			break;
		}

		m_loadingCount.gameObject.SetActive( false );

		m_totalLoadingCount = 0;
		NewTip();
		m_tipTimer.Start();

		BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoading;

		m_backButton.isEnabled = true;
		m_matchState.text = "Finding worthy opponent...";
		m_vs.gameObject.SetActive( false );

		m_open = true;
		Debug.Log("Resetting PVP Loading screen");

		m_opponentDownloading = false;

		StopCoroutine( "CR_KeepAlive" );


	}

	/// <summary>
	/// Restarts the tip timer and shows a random tip not yet shown in this cycle. Example with 4
	/// tips and {1, 2} used: a draw of 1 steps to 2, then to 3, which is picked. When every tip has
	/// been used, the history is cleared first, so a free index always exists.
	/// </summary>
	void NewTip()
	{
		m_tipTimer.Init( m_tipTimerTime );
		m_tipTimer.Reset();

		List<DatabaseObject> tips = StaticDatatableManager.Singleton.GetTable("PVPTips");

		if ( tips.Count > 0 )
		{
			if ( m_tips.Count == tips.Count )
				m_tips.Clear();

			int tipNum = Random.Range( 0, tips.Count );
			while ( m_tips.Contains( tipNum ) )
			{
				++tipNum;
				tipNum = tipNum % tips.Count;
			}

			m_tips.Add( tipNum );

			CTipsData tipData = tips[ tipNum ] as CTipsData;
			m_tip.text = tipData.m_text;
		}
		else
		{
			m_tip.text = string.Empty;
		}

		m_tipTimer.Start();
	}

	/// <summary>
	/// Called by LoadProject for the atlas project. It plays the sprite animation found under the
	/// texture atlas if both exist; the animation object is shown even when neither was found.
	/// </summary>
	void DataLoadedCallback(DataEditor.ProjectObject po, object param)
	{
		m_atlas = m_atlasProject.m_ptr.GetChild(typeof(EngineData.TextureAtlasData)) as EngineData.TextureAtlasData;

		if (m_atlas != null)
		{
			EngineData.SpriteAnimData spriteData = m_atlas.GetChild(typeof(EngineData.SpriteAnimData)) as EngineData.SpriteAnimData;
			
			if (spriteData != null)
			{
				m_loadingAnimation.PlayAnim( spriteData );
			}
		}
		m_loadingAnimation.gameObject.SetActive( true );
	}

	/// <summary>
	/// Runs one second after opening in battle to allow closing. If CloseWindow already came in
	/// that second, it completes the close here.
	/// </summary>
	IEnumerator CR_Timer()
	{
		yield return new WaitForSeconds( 1f );
		m_displayTimer = true;

		if ( m_done )
		{
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
			base.CloseWindow();
			m_open = false;
		}
	}

	/// <summary>
	/// The first call only marks the screen ready and sets the status to loaded. A second call
	/// closes, through CloseWindow's display-timer check.
	/// </summary>
	public void ReadyToClose()
	{
		if ( m_readyToClose )
		{
			CloseWindow();
		}
		else
		{
			m_readyToClose = true;
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
		}
	}

	/// <summary>
	/// The window closes only when both flags are set; otherwise the request waits in m_done.
	/// </summary>
	public override void CloseWindow()
	{
		m_done = true;

		if ( m_displayTimer && m_readyToClose )
		{
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
			base.CloseWindow();
			m_open = false;
		}
	}
	/// <summary>
	/// Frames since the last keep-alive reply. It is static so the static GotKeepAlive can reset
	/// it.
	/// </summary>
	static int m_roomKeepAliveTime = 0;

	IEnumerator CR_KeepAlive()
	{
		Debug.Log("Keep Alive");
		yield return null;

		m_roomKeepAliveTime = 0;

		// Each frame sends a keep-alive, then stops when a disconnect is already flagged.
		// Otherwise, after more than 450 frames without GotKeepAlive (about 7.5 seconds at 60
		// fps), it flags the disconnect and calls ReadyToStart once.
		while ( true )
		{
			try
			{
				// send keep alive message
				MessagePump.s_messagePump.SendRoomKeepAlive();

				if (BridafenGameBoard.s_gameBoard.DisconnectFlagged == true)
				{
					break;
				}

				if ( m_roomKeepAliveTime > 450 )
				{
					Debug.Log("Disconnecting no keep alive");

					if (BridafenGameBoard.s_gameBoard.DisconnectFlagged == false)
					{
						BridafenGameBoard.s_gameBoard.DisconnectFlagged = true;
						BridafenGameBoard.s_gameBoard.ReadyToStart();
					}
					break;
				}
				++m_roomKeepAliveTime;
			}
			catch ( System.Exception e)
			{
				Debug.Log("Excpetion - " + e.Message);
				BridafenGameBoard.s_gameBoard.DisconnectFlagged = true;
			}

			yield return null;
		}
	}

	public static void GotKeepAlive()
	{
		m_roomKeepAliveTime = 0;
	}

	/// <summary>
	/// Stopping by name works because StarKeepAlive starts the coroutine with the same string.
	/// </summary>
	public override void Close()
	{
		base.Close();
		Debug.Log("Close window - stop coroutine");
		StopCoroutine( "CR_KeepAlive" );
	}

	public void StarKeepAlive()
	{
		StartCoroutine( "CR_KeepAlive" );
	}

	void Update()
	{
		// Acts only when the download state changes. A start runs the stopwatch and notifies over
		// the message pump; an end stops the stopwatch and logs the elapsed time.
		if ( CBundleManifester.s_downloadingBundles != m_downloading )
		{
			m_downloading = CBundleManifester.s_downloadingBundles;
			m_bundleDownloading.SetActive(m_downloading);

			if ( m_downloading )
			{
				if ( m_stopWatch.IsRunning == false )
					m_stopWatch.Start();

				MessagePump.s_messagePump.SendDownloadingMessage();
			}
			else if (m_stopWatch.IsRunning)
			{
				m_stopWatch.Stop();

				// Milliseconds to seconds, for example 2500 ms becomes 2.5.
				float stopTime = m_stopWatch.ElapsedMilliseconds * 0.001f;

				DebugConsole.Log("<color=blue>==== PvP ====</color> Bundles Loaded Finish - Elapsed Time: " + stopTime + " seconds");
				m_stopWatch.Reset();
			}
		}

		if ( CBundleManifester.s_downloadingBundles )
		{
			m_remainingCount.text = CBundleManifester.Singleton.GetRemainingCount().ToString();
		}

		// While the versus graphic is hidden the screen is still searching, so tips rotate; once
		// it is shown, loading progress is displayed instead.
		if ( m_vs.gameObject.activeSelf == false )
		{		
			m_tipTimer.Update( Time.deltaTime );
			
			if ( m_tipTimer.IsElapsed )
			{
				NewTip();
			}
		}
		else
		{		
			int lqNum = CAssetLoader.Singleton.LoadingQueueCount;
			
			if ( lqNum > m_totalLoadingCount )
			{
				m_totalLoadingCount = lqNum;
			}
			
			// Turns the remaining count into a done count against the peak. With a peak of 10 and
			// 4 queued, the text reads "6 / 10".
			lqNum = m_totalLoadingCount - lqNum;
			
			m_loadingCount.text = "Loading Qubes : " + lqNum + " / " + m_totalLoadingCount;
		}
	}

	public void OpponentFound()
	{
		m_matchState.text = "Opponent Found!";
		// Disabling the button makes Back do nothing from here on; ForceBack still works.
		m_backButton.isEnabled = false;

		m_playerInfos[ 1 ].SetupOpponent( false );
		m_vs.gameObject.SetActive( true );
	
		m_loadingCount.gameObject.SetActive( true );
		m_loadingAnimation.gameObject.SetActive(false);
	}

	public void DoneLoading()
	{
		Debug.Log("waiting For Opponent");
		if ( m_opponentDownloading == false )
		{
			m_matchState.text = "Waiting for Opponent";
		}
		CUIManager.Singleton.EnableWaitingDialog();
	}

	public void OpponentDownloading()
	{
		Debug.Log("Opponent Downloading...");
		m_opponentDownloading = true;
		m_matchState.text = "Opponent is Downloading Qubes...";
	}

	public void ExpandingSearch()
	{
		m_matchState.text = "Expanding Search...";
	}

	/// <summary>
	/// Leaves the room only when joined or joining, then always disconnects. It marks the screen
	/// ready to close and returns to the PvP window.
	/// </summary>
	public override void Back()
	{
		if ( m_backButton.isEnabled )
		{
			if ( PhotonNetwork.connectionStateDetailed == PeerState.Joined || PhotonNetwork.connectionStateDetailed == PeerState.Joining )
			{
				PhotonNetwork.LeaveRoom();
			}
		
			PhotonNetwork.Disconnect();
			m_readyToClose = true;

			base.Back();

			CWindowManager.Singleton.OpenWindow("PvPWindow");
		}
	}

	/// <summary>
	/// Same as Back, but without the back-button check, so it still works after an opponent is
	/// found.
	/// </summary>
	public void ForceBack()
	{
		if ( PhotonNetwork.connectionStateDetailed == PeerState.Joined || PhotonNetwork.connectionStateDetailed == PeerState.Joining )
		{
			PhotonNetwork.LeaveRoom();
		}
	
		PhotonNetwork.Disconnect();
		m_readyToClose = true;
		
		base.Back();
		
		CWindowManager.Singleton.OpenWindow("PvPWindow");
	}
}
