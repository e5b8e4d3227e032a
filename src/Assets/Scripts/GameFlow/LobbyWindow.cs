/*
 * Runs a two-player Photon lobby. It connects when enabled if needed, lists open rooms, and lets
 * the host choose a map and rule options. The host creates a room whose custom properties carry
 * those options. A joiner picks a listed room and copies the host's options onto the shared game
 * board. The rules live on BridafenGameBoard.s_gameBoard, which the toggle handlers write
 * directly. m_lobbyMode steers Update, which refreshes the room list while waiting to join and
 * starts the match once the room holds two players. LobbyGameItem is one row of that list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// One row of the room list. m_index is its slot in m_roomDisplays and the index its button reports
/// to JoinClicked. The template row keeps the default 0, which matches its slot.
/// </summary>
public class LobbyGameItem : MonoBehaviour
{
	public int m_index = 0;
	public RoomInfo m_attachedRoom;

	public IndexedComponent m_button;
	public UILabel m_label;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}

public class LobbyWindow : CModalWindow 
{
	/// <summary>
	/// Upper bound for the host's hero limit and the number of camped hero slots LoadDeck fills.
	/// </summary>
	const int c_maxHeroes = 10;

	/// <summary>
	/// Rows are reused across refreshes. Slot 0 is the template m_gameDisplay itself, and later
	/// slots are clones of it.
	/// </summary>
	List<LobbyGameItem> m_roomDisplays;
	public LobbyGameItem m_gameDisplay;
	/// <summary>
	/// Update acts only in kWaitingtoJoin and kWaitingForOpponent. After CreateRoom or JoinClicked
	/// it idles until OnJoinedRoom switches to waiting for the opponent.
	/// </summary>
	enum LobbyMode
	{
		kWaitingtoJoin,
		kWaitingForOpponent,
		kJoiningRoom,
		kCreatingRoom
	};
	LobbyMode m_lobbyMode = LobbyMode.kWaitingtoJoin;

	public GameObject m_notConnectedContainer;
	public GameObject m_connectedContainer;
	public UILabel m_statusLabel;

	public UILabel m_mapToggleLabel;
	public UIGrid m_grid;
	public UIScrollView m_scrollView;

	public GameObject m_createButton;

	public GameObject m_createOptionsMenu;
	public GameObject m_toggleLevelButton;
	public GameObject m_toggleCreepsButton;
	public GameObject m_checkMark;
	
	public UIToggle m_wavesInBattleToggle;
	public UIToggle m_permaDeathToggle;
	public UIToggle m_limitHeroesToggle;
	public UILabel m_numHeroes;
	public UIPopupList m_mapPopupList;
	public bool m_gameHost = false;
	int m_mapToggle = 0;

	bool m_creepsEnabled = false;

	/// <summary>
	/// Parallel arrays: the popup shows m_mapList, and Update loads the scene name at the same
	/// index in m_mapNames, so "Few Spots" loads "PT_00_Map_06".
	/// </summary>
	string[] m_mapList = new string[] { "Default Map", "Few Spots", "Moderate Spots", "Many Spots" };
	string[] m_mapNames = new string[] { "PT_00_Map_02", "PT_00_Map_06", "PT_00_Map_04", "PT_00_Map_05" };
	/// <summary>
	/// Set from the popup, or for a joiner from the room's "map" property. It feeds both the room
	/// name and the scene lookup.
	/// </summary>
	string m_selectedMap;

	string m_roomName;

	/// <summary>
	/// Puts the shared board rules back to lobby defaults, so the widgets read them in OnEnable.
	/// Also fills the popup from m_mapList and hooks its change and close events.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		m_creepsEnabled = false;

		// set lobby default values
		BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kScale;
		BridafenGameBoard.s_gameBoard.m_questDeathRecover = false;
		BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves = true;
		BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode = true;
		BridafenGameBoard.s_gameBoard.m_mpHeroLimit = 5;

		m_mapPopupList.items.Clear();
		foreach ( string map in m_mapList )
		{
			m_mapPopupList.items.Add( map );
		}
		EventDelegate.Add( m_mapPopupList.onChange, new EventDelegate.Callback( MapPopupClicked ) );
		EventDelegate.Add( m_mapPopupList.onClose, new EventDelegate.Callback( ClosePopupLists ) );
	}

	void OnEnable()
	{
		// connect to photon when attempting to make a match
		if ( !PhotonNetwork.connected )
		{
			ShowMessage( "Connecting to game server" );
			// The string is the game version given to Photon, which keeps clients with different
			// version strings apart.
			PhotonNetwork.ConnectUsingSettings( "1.0" );
		}
		else
		{
			Connected();
		}
		m_checkMark.SetActive( m_creepsEnabled );
		m_wavesInBattleToggle.isChecked = BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves;
		// Death recovery is forced off each time the lobby is shown, so the perma-death toggle
		// always starts checked.
		BridafenGameBoard.s_gameBoard.m_questDeathRecover = false;
		m_permaDeathToggle.isChecked = !BridafenGameBoard.s_gameBoard.m_questDeathRecover;
		m_limitHeroesToggle.isChecked = BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode;
		m_numHeroes.text = BridafenGameBoard.s_gameBoard.m_mpHeroLimit.ToString();
		m_createOptionsMenu.SetActive( false );
		SetTypeInfo();
		SetButtonsActive( true );
		m_lobbyMode = LobbyMode.kWaitingtoJoin;

		CUIManager.Singleton.DisableDialog();
	}

	/// <summary>
	/// Switches to the status panel. A null or empty msg keeps the previous status text but still
	/// hides the connected panel.
	/// </summary>
	void ShowMessage( string msg )
	{
		m_notConnectedContainer.SetActive( true );
		m_connectedContainer.SetActive( false );

		if( !string.IsNullOrEmpty( msg ) )
		{
			m_statusLabel.text = msg;
		}
	}

	void Connected()
	{
		m_connectedContainer.SetActive( true );
		m_notConnectedContainer.SetActive( false );
	}

	// Use this for initialization
	void Start () 
	{
		// Start runs before the first Update, so the list exists before CheckForRooms uses it. The
		// template row is hidden here and becomes slot 0.
		m_roomDisplays = new List<LobbyGameItem>();
		m_gameDisplay.gameObject.SetActive( false );
		m_roomDisplays.Add( m_gameDisplay );
	}

	public void CreateRoom()
	{
		// With waves in battle, minion waves are forced on, and each entry of m_minions is
		// assigned back to the slot of the same index after ClearMinions.
		if ( BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves )
		{
			BridafenGameBoard.s_gameBoard.m_minionWavesEnabled = true;
			BridafenGlobalVariables.s_globalVariables.Player.ClearMinions();
			
			for ( int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count; ++i )
			{
				BridafenGlobalVariables.s_globalVariables.Player.SetMinion( BridafenGlobalVariables.s_globalVariables.Player.m_minions[i], i );
			}
		}

		// Builds the visible room name. For example, display name "Guest", player ID 42, "Few
		// Spots", creeps on, waves in battle, perma death and limited heroes give "Guest:42: Few
		// Spots, Creeps, Minion Waves in battle, Perma Death, Limited Heroes".
		m_roomName = string.Empty;
		if ( BridafenGlobalVariables.s_globalVariables.m_user != null &&
		    !string.IsNullOrEmpty ( BridafenGlobalVariables.s_globalVariables.m_user.displayName ) )
		{
			m_roomName += BridafenGlobalVariables.s_globalVariables.m_user.displayName + ":";
		}
		m_roomName += IMGameFace.m_account.PlayerID.ToString();
		
		m_roomName += ": " + m_selectedMap;
		if ( m_creepsEnabled )
		{
			m_roomName += ", Creeps";
		}
		if ( BridafenGameBoard.s_gameBoard.m_minionWavesEnabled )
		{
			if ( BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves )
			{
				m_roomName += ", Minion Waves in battle";
			}
			else
			{
				m_roomName += ", Minion Waves pre-battle";
			}
		}
		else
		{
			m_roomName += ", Select Minions";
		}
		if ( !BridafenGameBoard.s_gameBoard.m_questDeathRecover )
		{
			m_roomName += ", Perma Death";
		}
		if ( BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode )
		{
			m_roomName += ", Limited Heroes";
		}

		// Only the keys listed here show in the lobby's room list, which is where JoinClicked
		// reads them back. Every value is sent as a string, so booleans travel as "True" or
		// "False".
		string[] roomPropsInLobby = { "map", "creeps", "type", "minionWaves", "wavesInBattle", "permaDeath", "ltdHeroes", "numHeroes" };
		ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable();
		customRoomProperties.Add("map", m_selectedMap);
		customRoomProperties.Add("creeps", m_creepsEnabled.ToString() );
		customRoomProperties.Add("type", BridafenGameBoard.s_gameBoard.m_levelType.ToString() );
		customRoomProperties.Add("minionWaves", BridafenGameBoard.s_gameBoard.m_minionWavesEnabled.ToString() );
		customRoomProperties.Add("wavesInBattle", BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves.ToString() );
		// The "permaDeath" key carries m_questDeathRecover unchanged, and JoinClicked writes it
		// back into the same field, so the value round-trips as is.
		customRoomProperties.Add("permaDeath", BridafenGameBoard.s_gameBoard.m_questDeathRecover.ToString() );
		customRoomProperties.Add("ltdHeroes", BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode.ToString() );
		customRoomProperties.Add("numHeroes", BridafenGameBoard.s_gameBoard.m_mpHeroLimit.ToString() );

		// The room is created visible and open, with at most two players.
		PhotonNetwork.CreateRoom( m_roomName, true, true, 2, customRoomProperties, roomPropsInLobby );

		m_lobbyMode = LobbyMode.kCreatingRoom;

		m_gameHost = true;

		m_createOptionsMenu.SetActive( false );
		SetButtonsActive(false);

		// The host is player 0 and a joiner is player 1. MinionBattleItem uses this index to pick
		// the team background.
		BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 0;

		BridafenGameBoard.s_gameBoard.m_creepsEnabled = m_creepsEnabled;

		ShowMessage( "Creating Game " + m_roomName );
	}

	/// <summary>
	/// Steps the level type from m_mapToggle, which SetTypeInfo recorded for the current type.
	/// Traced: kSingle gives 0, which goes to kSplit; kSplit gives 1, which goes to kAttDef;
	/// kAttDef gives 2, which goes to kScale; kScale gives 3, which goes back to kAttDef.
	/// </summary>
	public void ToggleMap()
	{
		switch( m_mapToggle )
		{
		case 0:
			BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kSplit;
			break;
		case 3:
			BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kAttDef;
			break;
		case 1:
			BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kAttDef;
			break;
		case 2:
			BridafenGameBoard.s_gameBoard.m_levelType = eLevelType.kScale;
			break;
		}
		
		SetTypeInfo();
	}

	public void MapPopupClicked()
	{
		// Reads the popup that raised the onChange event registered in Awake.
		m_selectedMap = UIPopupList.current.value;
	}

	/// <summary>
	/// Resets the static test scales to one and then sets the label. For kScale, characters and
	/// minions become .75 and creeps .65. It also records m_mapToggle for ToggleMap's next step.
	/// </summary>
	public void SetTypeInfo()
	{
		BridafenCharacter.s_testCharacterScale = FixedPoint.one;
		BridafenCharacter.s_testCreepScale = FixedPoint.one;
		BridafenCharacter.s_testMinionScale = FixedPoint.one;

		switch ( BridafenGameBoard.s_gameBoard.m_levelType )
		{
		case eLevelType.kSplit:
			m_mapToggleLabel.text = "Split Screen";
			m_mapToggle = 1;
			break;
		case eLevelType.kSingle:
			m_mapToggleLabel.text = "Head to Head";
			m_mapToggle = 0;
			break;
		case eLevelType.kAttDef:
			m_mapToggleLabel.text = "Att vs Def";
			m_mapToggle = 2;
			break;
		case eLevelType.kScale:
			m_mapToggleLabel.text = "Scale";
			m_mapToggle = 3;
			BridafenCharacter.s_testCharacterScale = FixedPoint.Parse(".75");
			BridafenCharacter.s_testCreepScale = FixedPoint.Parse(".65");
			BridafenCharacter.s_testMinionScale = FixedPoint.Parse(".75");
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Photon invokes these callbacks by method name. Each one only updates the status panel or the
	/// lobby mode.
	/// </summary>
	void OnConnectedToPhoton()
	{
		Debug.Log("This client has connected to a server");
		Connected();
	}
	void OnDisconnectedFromPhoton()
	{
		Debug.Log("This client has disconnected from the server");
		ShowMessage( "Disconnected from Server" );
	}
	void OnFailedToConnectToPhoton( StatusCode status )
	{
		Debug.Log( "Failed to connect to lobby server: " + status );
		ShowMessage( "Failed to connect to Server" + status );
	}
	void OnPhotonCreateRoomFailed()
	{
		Debug.Log( "A CreateRoom call failed, most likely the room name is already in use." );
		ShowMessage( "Could not create new room, the name is already in use." );
	}
	void OnCreatedRoom()
	{
		ShowMessage( "Game " + m_roomName + " created, waiting for opponent" );
	}
	void OnPhotonJoinRoomFailed()
	{
		Debug.Log( "A JoinRoom call failed, most likely the room name does not exist or is full." );
		ShowMessage( "Could not connect to the desired room, this room does no longer exist or all slots are full." );
	}
	/// <summary>
	/// Only this callback moves the lobby out of the creating and joining modes, so Update can
	/// start watching the player count.
	/// </summary>
	void OnJoinedRoom()
	{
		Debug.Log("Joined the room, yo");
		m_lobbyMode = LobbyMode.kWaitingForOpponent;
	}

	public override void OnOpen()
	{
		LoadDeck();
	}

	/// <summary>
	/// Copies the first c_maxHeroes heroes of the current deck, in order, into the camped hero
	/// slots. Both the hero list and m_campedHeroes must hold at least ten entries.
	/// </summary>
	public void LoadDeck()
	{
		const int maxHeroes = c_maxHeroes;

		CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;

		List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck( deck );

		CActiveHeroItem ahi = null;

		for ( int i = 0; i < maxHeroes; ++i )
		{
			ahi = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
			
			ahi.Hero = heroes[i];
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if ( !PhotonNetwork.connected )
		{
			return;
		}

		if ( m_lobbyMode == LobbyMode.kWaitingtoJoin )
		{
			// check the room list to see if any rooms have been added
			CheckForRooms();
		}

		else if( m_lobbyMode == LobbyMode.kWaitingForOpponent )
		{
			// Both clients reach this. Only the host spawns the networked message pump, by prefab
			// name, so only one client creates it.
			if ( PhotonNetwork.playerList.Length == 2 )
			{
				Debug.Log( "Both players are in, ready to go" );
				ShowMessage( "Starting game" );
				
				BridafenGlobalVariables.s_globalVariables.m_networkEnabled = true;
				TickManager.s_tickManager.ResetTicks();

				if ( m_gameHost )
				{
					PhotonNetwork.Instantiate( BridafenGlobalVariables.s_globalVariables.m_messagePumpPrefab.gameObject.name, Vector3.zero, Quaternion.identity, 0 );
				}

				//close lobby window and start game
				CWindowManager.Singleton.CloseLastWindow();
				// CloseLastWindow runs twice, closing the two most recent windows before the board
				// loads.
				CWindowManager.Singleton.CloseLastWindow();

				// Finds the selected display name in m_mapList and loads the scene name at the
				// same index.
				BridafenGameBoard.s_gameBoard.LoadNewBoard( m_mapNames[ System.Array.IndexOf( m_mapList, m_selectedMap ) ] );
			}
		}
	}

	/// <summary>
	/// Joiner path. The clicked row's index picks the RoomInfo and the join request is sent. The
	/// host's options are then copied from the room's lobby-listed properties onto the board
	/// without waiting for the join to complete.
	/// </summary>
	public void JoinClicked()
	{
		IndexedComponent indexedComponent = UIButton.current.GetComponent<IndexedComponent>();

		Debug.Log( "Join game " +  indexedComponent.m_index.ToString() );
		RoomInfo room = m_roomDisplays[indexedComponent.m_index].m_attachedRoom;


		ShowMessage( "Joining Game " + room.name );

		m_lobbyMode = LobbyMode.kJoiningRoom;

		m_gameHost = false;

		SetButtonsActive(false);
		m_createOptionsMenu.SetActive( false );

		BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 1;
	
		PhotonNetwork.JoinRoom( room.name );

		ExitGames.Client.Photon.Hashtable customProps = room.customProperties;

		// Each value is cast to object and turned back into the string that CreateRoom stored.
		string mapName = ((System.Object)customProps["map"]).ToString();
		if ( mapName != null )
		{
			Debug.Log( "Host selected map: " + mapName );
			m_selectedMap = mapName;
		}

		string creepsEnabled = ((System.Object)customProps["creeps"]).ToString();
		// Compared with "True", the text bool.ToString produced on the host. Any other text counts
		// as false.
		m_creepsEnabled = creepsEnabled.Equals( "True" );
		BridafenGameBoard.s_gameBoard.m_creepsEnabled = m_creepsEnabled;

		string levelType = ((System.Object)customProps["type"]).ToString();
		// Parsed case-insensitively from the enum name the host sent.
		eLevelType newLeveltype = (eLevelType)System.Enum.Parse( typeof( eLevelType ), levelType, true );
		BridafenGameBoard.s_gameBoard.m_levelType = newLeveltype;

		string minionWaves = ((System.Object)customProps["minionWaves"]).ToString();
		BridafenGameBoard.s_gameBoard.m_minionWavesEnabled = minionWaves.Equals( "True" );
		string wavesInBattle = ((System.Object)customProps["wavesInBattle"]).ToString();
		BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves = wavesInBattle.Equals( "True" );
		// The same minion slot rebuild the host does in CreateRoom when waves are in battle.
		if ( BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves )
		{
			BridafenGlobalVariables.s_globalVariables.Player.ClearMinions();
			
			for ( int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_minions.Count; ++i )
			{
				BridafenGlobalVariables.s_globalVariables.Player.SetMinion( BridafenGlobalVariables.s_globalVariables.Player.m_minions[i], i );
			}	
		}

		string permaDeath = ((System.Object)customProps["permaDeath"]).ToString();
		BridafenGameBoard.s_gameBoard.m_questDeathRecover = permaDeath.Equals( "True" );
		string limitedHeroes = ((System.Object)customProps["ltdHeroes"]).ToString();
		BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode = limitedHeroes.Equals( "True" );
		string numHeroes = ((System.Object)customProps["numHeroes"]).ToString();
		// int.Parse throws if the property is not an integer string.
		BridafenGameBoard.s_gameBoard.m_mpHeroLimit = int.Parse( numHeroes );

		Debug.Log( "Creeps Enabled by host: " + creepsEnabled );
		// Applies the same scale rules as SetTypeInfo, since this path does not call it.
		if ( newLeveltype == eLevelType.kScale )
		{
			BridafenCharacter.s_testCharacterScale = FixedPoint.Parse(".75");
			BridafenCharacter.s_testCreepScale = FixedPoint.Parse(".65");
			BridafenCharacter.s_testMinionScale = FixedPoint.Parse(".75");
		}
		else
		{
			BridafenCharacter.s_testCharacterScale = FixedPoint.one;
			BridafenCharacter.s_testCreepScale = FixedPoint.one;
			BridafenCharacter.s_testMinionScale = FixedPoint.one;
		}
	}

	/// <summary>
	/// Runs every frame while waiting to join. Row i shows room i. Rows are cloned from the
	/// template when the room list outgrows them, and surplus rows are hidden and detached from
	/// their rooms. For example, 3 rooms with 1 row clones rows 1 and 2. If the list then drops to
	/// 1 room, rows 1 and 2 are hidden but kept for reuse.
	/// </summary>
	void CheckForRooms()
	{
		RoomInfo[] rooms = PhotonNetwork.GetRoomList();
		for ( int i = 0; i < rooms.Length; ++i )
		{
			RoomInfo aRoom = rooms[i];

			LobbyGameItem gameItem;
			if ( i >= m_roomDisplays.Count )
			{
				GameObject display = CUtilFunctions.InstantiateSharedParent( m_gameDisplay.gameObject );
				gameItem = display.GetComponent<LobbyGameItem>();
				m_roomDisplays.Add( gameItem );

				// A clone gets its index only here. Reused rows keep theirs, which already equals
				// their slot.
				gameItem.m_index = i;
				gameItem.m_button.m_index = i;
			}

			gameItem = m_roomDisplays[i];
			gameItem.m_attachedRoom = aRoom;
			gameItem.m_label.text = aRoom.name;

			gameItem.gameObject.SetActive( true );
		}

		//disable remaining displays
		for ( int i = rooms.Length; i < m_roomDisplays.Count; ++i )
		{
			m_roomDisplays[i].m_attachedRoom = null;
			m_roomDisplays[i].gameObject.SetActive( false );
		}

		m_grid.Reposition();
		m_scrollView.ResetPosition();
	}

	public void ToggleCreeps()
	{
		// The check mark's visibility decides the new flag, which is then mirrored back onto the
		// check mark.
		if ( m_checkMark.activeSelf )
		{
			m_creepsEnabled = false;
		}
		else
		{
			m_creepsEnabled = true;
		}

		m_checkMark.SetActive( m_creepsEnabled );
	}

	public void ToggleWavesInBattle()
	{
		BridafenGameBoard.s_gameBoard.m_gamePauseBetweenWaves = m_wavesInBattleToggle.isChecked;
	}

	public void TogglePermaDeath()
	{
		// Stores the inverse of the checkbox: a checked perma-death box means no death recovery.
		BridafenGameBoard.s_gameBoard.m_questDeathRecover = !m_permaDeathToggle.isChecked;
	}

	public void ToggleLimitHeroes()
	{
		BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode = m_limitHeroesToggle.isChecked;
	}

	public void IncreaseHeroLimit()
	{
		// Keeps the limit within 1 to c_maxHeroes, and refreshes the label even when the value is
		// clamped.
		if ( BridafenGameBoard.s_gameBoard.m_mpHeroLimit < c_maxHeroes )
		{
			BridafenGameBoard.s_gameBoard.m_mpHeroLimit++;
		}
		m_numHeroes.text = BridafenGameBoard.s_gameBoard.m_mpHeroLimit.ToString();
	}

	public void DecreaseHeroLimit()
	{
		if ( BridafenGameBoard.s_gameBoard.m_mpHeroLimit > 1 )
		{
			BridafenGameBoard.s_gameBoard.m_mpHeroLimit--;
		}
		m_numHeroes.text = BridafenGameBoard.s_gameBoard.m_mpHeroLimit.ToString();
	}

	public void OpenGameOptions()
	{
		m_createOptionsMenu.SetActive( true );
		ClosePopupLists();
	}

	public void CloseGameOptions()
	{
		m_createOptionsMenu.SetActive( false );
		ClosePopupLists();
	}

	public void ClosePopupLists()
	{
		if ( m_mapPopupList.isOpen )
		{
			m_mapPopupList.Close(); 
		}
	}

	/// <summary>
	/// The create and creeps buttons follow b, while the level toggle button is hidden either way.
	/// </summary>
	void SetButtonsActive( bool b )
	{
		m_createButton.SetActive( b );
		m_toggleLevelButton.SetActive( false );
		m_toggleCreepsButton.SetActive( b );
	}

	/// <summary>
	/// Resets the mode so a reopened lobby lists rooms again. Then it leaves whichever Photon state
	/// is current: the lobby if in it, or the room if joined or still joining.
	/// </summary>
	public override void Back ()
	{
		base.Back();

		m_lobbyMode = LobbyMode.kWaitingtoJoin;
		if ( PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby )
		{
			PhotonNetwork.LeaveLobby();
		}
		if ( PhotonNetwork.connectionStateDetailed == PeerState.Joined || 
		    PhotonNetwork.connectionStateDetailed == PeerState.Joining )
		{
			PhotonNetwork.LeaveRoom();
		}
	}
}
