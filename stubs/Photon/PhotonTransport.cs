// Stands in for Photon's client connection: talks to the relay beside the game server stand-in (its address from the server's PhotonRelay page).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Carries one client's Photon traffic as newline-delimited JSON over a TCP connection to a relay,
/// whose host:port is read as text from the PhotonRelay page of the server in BRIDAFEN_SERVER.
/// Connect must run first: it opens the socket, starts a background reader thread and sends the
/// version, and a failure there posts OnConnectFailed instead. The reader turns each line into a
/// PhotonNetwork callback queued in the inbox, except a room list, which only replaces the array
/// RoomList returns. Dispatch then runs the queued callbacks on the caller's thread until the queue
/// is empty or Disconnect has been called. A failed write closes the socket, which ends the reader
/// and posts OnConnectionLost.
/// </summary>
internal class RelayPlayer
{
	public int Id;
	public string Name;
	public Hashtable Properties;
}

internal class RelayRoom
{
	public string Name;
	public bool Open;
	public bool Visible;
	public int MaxPlayers;
	public Hashtable Properties;
}

// One client's connection. Everything it receives waits in its inbox until PhotonNetwork dispatches it on the main thread.
internal class PhotonTransport
{
	readonly Queue<Action> m_inbox = new Queue<Action>();
	TcpClient m_tcp;
	StreamWriter m_out;
	bool m_closed;
	RoomInfo[] m_rooms = new RoomInfo[0];

	void Post(Action a)
	{
		lock (m_inbox)
		{
			m_inbox.Enqueue(a);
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

	// The relay's address comes from the game server named by BRIDAFEN_SERVER.
	public void Connect(string version)
	{
		try
		{
			string server = Environment.GetEnvironmentVariable("BRIDAFEN_SERVER") ?? string.Empty;
			string address;
			using (HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
			{
				address = http.GetStringAsync(server.TrimEnd('/') + "/PhotonRelay").Result.Trim();
			}
			int colon = address.LastIndexOf(':');
			m_tcp = new TcpClient(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))) { NoDelay = true };
			m_out = new StreamWriter(m_tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
		}
		catch (Exception e)
		{
			Debug.LogWarning("Photon relay: " + e.Message);
			Post(PhotonNetwork.OnConnectFailed);
			return;
		}
		new Thread(Read) { IsBackground = true, Name = "PhotonClient" }.Start();
		Send(new JsonObject { ["op"] = "connect", ["version"] = version ?? string.Empty });
	}

	public void Disconnect()
	{
		m_closed = true;
		if (m_tcp != null)
		{
			m_tcp.Close();
		}
	}

	void Read()
	{
		try
		{
			StreamReader reader = new StreamReader(m_tcp.GetStream(), Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				Receive(JsonNode.Parse(line).AsObject());
			}
		}
		catch (Exception)
		{
		}
		if (!m_closed)
		{
			Post(PhotonNetwork.OnConnectionLost);
		}
	}

	void Receive(JsonObject m)
	{
		switch ((string)m["op"])
		{
		case "connected":
			Post(PhotonNetwork.OnConnected);
			break;
		case "rooms":
			List<RoomInfo> list = new List<RoomInfo>();
			foreach (JsonNode r in m["rooms"].AsArray())
			{
				list.Add(new RoomInfo((string)r["name"], (bool)r["open"], (bool)r["visible"], (int)r["max"], (int)r["count"], ToHashtable(r["props"])));
			}
			m_rooms = list.ToArray();
			break;
		case "joined":
			JsonNode room = m["room"];
			RelayRoom snapshot = new RelayRoom { Name = (string)room["name"], Open = (bool)room["open"], Visible = (bool)room["visible"], MaxPlayers = (int)room["max"], Properties = ToHashtable(room["props"]) };
			List<RelayPlayer> others = new List<RelayPlayer>();
			foreach (JsonNode p in m["others"].AsArray())
			{
				others.Add(ToPlayer(p));
			}
			bool created = (bool)m["created"];
			int id = (int)m["id"];
			Post(() => PhotonNetwork.OnJoinedRoom(created, snapshot, id, others));
			break;
		case "joinfailed":
			bool create = (bool)m["create"];
			Post(() => PhotonNetwork.OnJoinFailed(create));
			break;
		case "left":
			Post(PhotonNetwork.OnLeftRoom);
			break;
		case "pjoin":
			RelayPlayer joined = ToPlayer(m["player"]);
			Post(() => PhotonNetwork.OnPlayerJoined(joined));
			break;
		case "pchanged":
			RelayPlayer changed = ToPlayer(m["player"]);
			Post(() => PhotonNetwork.OnPlayerChanged(changed));
			break;
		case "pleft":
			int left = (int)m["id"];
			Post(() => PhotonNetwork.OnPlayerLeft(left));
			break;
		case "roomchanged":
			bool open = (bool)m["open"], visible = (bool)m["visible"];
			Post(() => PhotonNetwork.OnRoomChanged(open, visible));
			break;
		case "rpc":
			int view = (int)m["view"];
			string method = (string)m["method"];
			JsonArray args = m["args"].AsArray();
			object[] parameters = new object[args.Count];
			for (int i = 0; i < args.Count; i++)
			{
				parameters[i] = FromJson(args[i]);
			}
			Post(() => PhotonNetwork.OnRpc(view, method, parameters));
			break;
		case "inst":
			JsonArray pos = m["pos"].AsArray(), rot = m["rot"].AsArray();
			string prefab = (string)m["prefab"];
			int viewID = (int)m["view"], owner = (int)m["owner"];
			Vector3 position = new Vector3((float)pos[0], (float)pos[1], (float)pos[2]);
			Quaternion rotation = new Quaternion((float)rot[0], (float)rot[1], (float)rot[2], (float)rot[3]);
			Post(() => PhotonNetwork.OnInstantiate(prefab, viewID, owner, position, rotation));
			break;
		}
	}

	void Send(JsonObject m)
	{
		try
		{
			m_out.WriteLine(m.ToJsonString());
		}
		catch (Exception)
		{
			m_tcp.Close();
		}
	}

	public void CreateRoom(string name, bool visible, bool open, int maxPlayers, Hashtable properties, string[] lobbyProperties, string playerName, Hashtable playerProperties)
	{
		JsonArray lobby = new JsonArray();
		foreach (string key in lobbyProperties)
		{
			lobby.Add(key);
		}
		Send(new JsonObject { ["op"] = "create", ["name"] = name, ["visible"] = visible, ["open"] = open, ["max"] = maxPlayers, ["props"] = ToJson(properties), ["lobby"] = lobby, ["pname"] = playerName, ["pprops"] = ToJson(playerProperties) });
	}

	public void JoinRoom(string name, string playerName, Hashtable playerProperties)
	{
		Send(new JsonObject { ["op"] = "join", ["name"] = name, ["pname"] = playerName, ["pprops"] = ToJson(playerProperties) });
	}

	public void LeaveRoom()
	{
		Send(new JsonObject { ["op"] = "leave" });
	}

	// The lobby's list as the relay last sent it: visible rooms of this version, with the properties listed for the lobby.
	public RoomInfo[] RoomList()
	{
		return m_rooms;
	}

	public void SetPlayer(string name, Hashtable properties)
	{
		Send(new JsonObject { ["op"] = "player", ["pname"] = name, ["pprops"] = ToJson(properties) });
	}

	public void SetRoom(bool open, bool visible)
	{
		Send(new JsonObject { ["op"] = "room", ["open"] = open, ["visible"] = visible });
	}

	public void SendRpc(int viewID, string methodName, object[] parameters, bool buffered)
	{
		JsonArray args = new JsonArray();
		foreach (object p in parameters)
		{
			args.Add(ToJson(p));
		}
		Send(new JsonObject { ["op"] = "rpc", ["view"] = viewID, ["method"] = methodName, ["args"] = args, ["buffered"] = buffered });
	}

	public void Instantiate(string prefabName, int viewID, Vector3 position, Quaternion rotation)
	{
		Send(new JsonObject { ["op"] = "inst", ["prefab"] = prefabName, ["view"] = viewID, ["pos"] = new JsonArray(position.x, position.y, position.z), ["rot"] = new JsonArray(rotation.x, rotation.y, rotation.z, rotation.w) });
	}

	static RelayPlayer ToPlayer(JsonNode p)
	{
		return new RelayPlayer { Id = (int)p["id"], Name = (string)p["name"], Properties = ToHashtable(p["props"]) };
	}

	// What crosses the wire keeps its type: ints and strings and bools as JSON has them, floats as {"f": x}.
	internal static JsonNode ToJson(object value)
	{
		switch (value)
		{
		case null:
			return null;
		case IDictionary d:
			JsonObject o = new JsonObject();
			foreach (DictionaryEntry e in d)
			{
				o[e.Key.ToString()] = ToJson(e.Value);
			}
			return o;
		case bool b:
			return JsonValue.Create(b);
		case string s:
			return JsonValue.Create(s);
		case float or double:
			return new JsonObject { ["f"] = Convert.ToDouble(value) };
		default:
			return JsonValue.Create(Convert.ToInt32(value));
		}
	}

	internal static object FromJson(JsonNode node)
	{
		if (node == null)
		{
			return null;
		}
		if (node is JsonObject o)
		{
			return o.ContainsKey("f") ? (object)(float)o["f"] : ToHashtable(o);
		}
		JsonValue v = node.AsValue();
		bool b;
		int i;
		string s;
		if (v.TryGetValue(out b))
		{
			return b;
		}
		if (v.TryGetValue(out s))
		{
			return s;
		}
		return v.TryGetValue(out i) ? i : (object)(float)v;
	}

	static Hashtable ToHashtable(JsonNode node)
	{
		Hashtable h = new Hashtable();
		foreach (KeyValuePair<string, JsonNode> e in node.AsObject())
		{
			h[e.Key] = FromJson(e.Value);
		}
		return h;
	}
}
