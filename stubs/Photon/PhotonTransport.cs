// Stands in for Photon's servers: the relay that keeps lobbies, rooms and players and forwards RPCs; for now in this process.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

internal class RelayPlayer
{
	public int Id;
	public string Name;
	public Hashtable Properties;
	public PhotonTransport Client;

	public RelayPlayer Copy()
	{
		return new RelayPlayer { Id = Id, Name = Name, Properties = new Hashtable(Properties) };
	}
}

internal class RelayRoom
{
	public string Name;
	public string Version;
	public bool Open;
	public bool Visible;
	public int MaxPlayers;
	public Hashtable Properties;
	public string[] LobbyProperties;
	public List<RelayPlayer> Players = new List<RelayPlayer>();
	public int LastActor;
	// Instantiations and buffered RPCs with the actor who sent them, replayed to whoever joins later.
	public List<(int owner, Action a)> Buffer = new List<(int, Action)>();
}

// One client's connection. Everything it receives waits in its inbox until PhotonNetwork dispatches it on the main thread.
internal class PhotonTransport
{
	static readonly List<RelayRoom> s_rooms = new List<RelayRoom>();

	readonly Queue<Action> m_inbox = new Queue<Action>();
	string m_version;
	RelayRoom m_room;
	RelayPlayer m_me;
	bool m_closed;

	void Post(Action a)
	{
		lock (m_inbox)
		{
			m_inbox.Enqueue(a);
		}
	}

	void PostOthers(Action a)
	{
		foreach (RelayPlayer p in m_room.Players)
		{
			if (p != m_me)
			{
				p.Client.Post(a);
			}
		}
	}

	public void Dispatch()
	{
		while (!m_closed)
		{
			Action a;
			lock (m_inbox)
			{
				if (m_inbox.Count == 0)
				{
					return;
				}
				a = m_inbox.Dequeue();
			}
			a();
		}
	}

	public void Connect(string version)
	{
		m_version = version ?? string.Empty;
		Post(PhotonNetwork.OnConnected);
	}

	public void Disconnect()
	{
		Leave();
		m_closed = true;
	}

	public void CreateRoom(string name, bool visible, bool open, int maxPlayers, Hashtable properties, string[] lobbyProperties, string playerName, Hashtable playerProperties)
	{
		if (s_rooms.Exists(r => r.Name == name))
		{
			Post(() => PhotonNetwork.OnJoinFailed(true));
			return;
		}
		RelayRoom room = new RelayRoom { Name = name, Version = m_version, Open = open, Visible = visible, MaxPlayers = maxPlayers, Properties = new Hashtable(properties), LobbyProperties = lobbyProperties };
		s_rooms.Add(room);
		Enter(room, true, playerName, playerProperties);
	}

	public void JoinRoom(string name, string playerName, Hashtable playerProperties)
	{
		RelayRoom room = s_rooms.Find(r => r.Name == name && r.Version == m_version);
		if (room == null || !room.Open || (room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers))
		{
			Post(() => PhotonNetwork.OnJoinFailed(false));
			return;
		}
		Enter(room, false, playerName, playerProperties);
	}

	void Enter(RelayRoom room, bool created, string playerName, Hashtable playerProperties)
	{
		m_room = room;
		m_me = new RelayPlayer { Id = ++room.LastActor, Name = playerName, Properties = new Hashtable(playerProperties), Client = this };
		List<RelayPlayer> others = room.Players.ConvertAll(p => p.Copy());
		room.Players.Add(m_me);
		RelayRoom snapshot = new RelayRoom { Name = room.Name, Open = room.Open, Visible = room.Visible, MaxPlayers = room.MaxPlayers, Properties = new Hashtable(room.Properties) };
		int id = m_me.Id;
		Post(() => PhotonNetwork.OnJoinedRoom(created, snapshot, id, others));
		room.Buffer.ForEach(b => Post(b.a));
		RelayPlayer me = m_me.Copy();
		PostOthers(() => PhotonNetwork.OnPlayerJoined(me));
	}

	public void LeaveRoom()
	{
		if (m_room != null)
		{
			Leave();
			Post(PhotonNetwork.OnLeftRoom);
		}
	}

	void Leave()
	{
		if (m_room == null)
		{
			return;
		}
		int id = m_me.Id;
		m_room.Players.Remove(m_me);
		m_room.Buffer.RemoveAll(b => b.owner == id);
		PostOthers(() => PhotonNetwork.OnPlayerLeft(id));
		if (m_room.Players.Count == 0)
		{
			s_rooms.Remove(m_room);
		}
		m_room = null;
		m_me = null;
	}

	// The lobby's list: visible rooms of this version, with only the properties listed for the lobby.
	public RoomInfo[] RoomList()
	{
		List<RoomInfo> list = new List<RoomInfo>();
		foreach (RelayRoom r in s_rooms)
		{
			if (r.Version == m_version && r.Visible)
			{
				Hashtable props = new Hashtable();
				foreach (string key in r.LobbyProperties)
				{
					if (r.Properties.ContainsKey(key))
					{
						props[key] = r.Properties[key];
					}
				}
				list.Add(new RoomInfo(r.Name, r.Open, r.Visible, r.MaxPlayers, r.Players.Count, props));
			}
		}
		return list.ToArray();
	}

	public void SetPlayer(string name, Hashtable properties)
	{
		m_me.Name = name;
		m_me.Properties = new Hashtable(properties);
		RelayPlayer me = m_me.Copy();
		PostOthers(() => PhotonNetwork.OnPlayerChanged(me));
	}

	public void SetRoom(bool open, bool visible)
	{
		m_room.Open = open;
		m_room.Visible = visible;
		PostOthers(() => PhotonNetwork.OnRoomChanged(open, visible));
	}

	public void SendRpc(int viewID, string methodName, object[] parameters, bool buffered)
	{
		object[] args = (object[])parameters.Clone();
		Action a = () => PhotonNetwork.OnRpc(viewID, methodName, args);
		PostOthers(a);
		if (buffered)
		{
			m_room.Buffer.Add((m_me.Id, a));
		}
	}

	public void Instantiate(string prefabName, int viewID, Vector3 position, Quaternion rotation)
	{
		int owner = m_me.Id;
		Action a = () => PhotonNetwork.OnInstantiate(prefabName, viewID, owner, position, rotation);
		PostOthers(a);
		m_room.Buffer.Add((owner, a));
	}
}
