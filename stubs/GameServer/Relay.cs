// Stands in for Photon's servers: a relay on loopback holding the lobby, the rooms with their properties and players, forwarding RPCs between the clients of a room.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

// One JSON object a line each way. The client sends op connect {version}, create {name, visible, open, max, props,
// lobby, pname, pprops}, join {name, pname, pprops}, leave, player {pname, pprops}, room {open, visible},
// rpc {view, method, args, buffered}, inst {prefab, view, pos, rot}; the relay answers rooms {rooms}, connected,
// joined {created, room, id, others}, joinfailed {create}, left, and tells a room's others pjoin / pchanged {player},
// pleft {id}, roomchanged {open, visible}, rpc {view, method, args}, inst {prefab, view, owner, pos, rot}.
public static class Relay
{
	class Client
	{
		public TcpClient Tcp;
		public StreamWriter Out;
		public string Version;
		public Room Room;
		public int Id;
		public string Name = string.Empty;
		public JsonNode Props = new JsonObject();
	}

	class Room
	{
		public string Name;
		public string Version;
		public bool Open;
		public bool Visible;
		public int Max;
		public JsonObject Props;
		public List<string> Lobby = new List<string>();
		public List<Client> Players = new List<Client>();
		public int LastActor;
		// Instantiations and buffered RPCs with the actor who sent them, replayed to whoever joins later.
		public List<KeyValuePair<int, string>> Buffer = new List<KeyValuePair<int, string>>();
	}

	static readonly object s_lock = new object();
	static readonly List<Client> s_clients = new List<Client>();
	static readonly List<Room> s_rooms = new List<Room>();
	static TcpListener s_listener;

	public static int Port { get; private set; }

	// Started with the game server; the game finds it through the server's PhotonRelay address ("host:port").
	public static void Register()
	{
		Stop();
		s_listener = new TcpListener(IPAddress.Loopback, 0);
		s_listener.Start();
		Port = ((IPEndPoint)s_listener.LocalEndpoint).Port;
		TcpListener listener = s_listener;
		new Thread(() => Accept(listener)) { IsBackground = true, Name = "PhotonRelay" }.Start();
		Server.Route("PhotonRelay", r => "127.0.0.1:" + Port);
	}

	public static void Stop()
	{
		if (s_listener == null)
		{
			return;
		}
		s_listener.Stop();
		s_listener = null;
		lock (s_lock)
		{
			foreach (Client c in s_clients.ToArray())
			{
				c.Tcp.Close();
			}
			s_clients.Clear();
			s_rooms.Clear();
		}
	}

	static void Accept(TcpListener listener)
	{
		while (true)
		{
			TcpClient tcp;
			try
			{
				tcp = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			tcp.NoDelay = true;
			Client c = new Client { Tcp = tcp, Out = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
			new Thread(() => Serve(c)) { IsBackground = true, Name = "PhotonRelayClient" }.Start();
		}
	}

	static void Serve(Client c)
	{
		try
		{
			StreamReader reader = new StreamReader(c.Tcp.GetStream(), Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				JsonObject m = JsonNode.Parse(line).AsObject();
				lock (s_lock)
				{
					Handle(c, m);
				}
			}
		}
		catch (Exception)
		{
		}
		// A lost connection leaves the room as a leave would.
		lock (s_lock)
		{
			Leave(c);
			s_clients.Remove(c);
			c.Tcp.Close();
		}
	}

	static void Handle(Client c, JsonObject m)
	{
		switch ((string)m["op"])
		{
		case "connect":
			c.Version = (string)m["version"] ?? string.Empty;
			s_clients.Add(c);
			SendRooms(c);
			Send(c, new JsonObject { ["op"] = "connected" });
			break;
		case "create":
			string name = (string)m["name"];
			if (s_rooms.Exists(r => r.Name == name))
			{
				Send(c, new JsonObject { ["op"] = "joinfailed", ["create"] = true });
				break;
			}
			Room room = new Room { Name = name, Version = c.Version, Open = (bool)m["open"], Visible = (bool)m["visible"], Max = (int)m["max"], Props = m["props"].DeepClone().AsObject() };
			foreach (JsonNode key in m["lobby"].AsArray())
			{
				room.Lobby.Add((string)key);
			}
			s_rooms.Add(room);
			Enter(c, room, true, m);
			break;
		case "join":
			Room found = s_rooms.Find(r => r.Name == (string)m["name"] && r.Version == c.Version);
			if (found == null || !found.Open || (found.Max > 0 && found.Players.Count >= found.Max))
			{
				Send(c, new JsonObject { ["op"] = "joinfailed", ["create"] = false });
				break;
			}
			Enter(c, found, false, m);
			break;
		case "leave":
			if (c.Room != null)
			{
				Leave(c);
				Send(c, new JsonObject { ["op"] = "left" });
				SendRooms(c);
			}
			break;
		case "player":
			if (c.Room != null)
			{
				c.Name = (string)m["pname"] ?? string.Empty;
				c.Props = m["pprops"].DeepClone();
				SendOthers(c, new JsonObject { ["op"] = "pchanged", ["player"] = Player(c) }.ToJsonString());
			}
			break;
		case "room":
			if (c.Room != null)
			{
				c.Room.Open = (bool)m["open"];
				c.Room.Visible = (bool)m["visible"];
				SendOthers(c, new JsonObject { ["op"] = "roomchanged", ["open"] = c.Room.Open, ["visible"] = c.Room.Visible }.ToJsonString());
				LobbyChanged(c.Room.Version);
			}
			break;
		case "rpc":
			if (c.Room != null)
			{
				string rpc = new JsonObject { ["op"] = "rpc", ["view"] = (int)m["view"], ["method"] = (string)m["method"], ["args"] = m["args"].DeepClone() }.ToJsonString();
				SendOthers(c, rpc);
				if ((bool)m["buffered"])
				{
					c.Room.Buffer.Add(new KeyValuePair<int, string>(c.Id, rpc));
				}
			}
			break;
		case "inst":
			if (c.Room != null)
			{
				JsonObject inst = (JsonObject)m.DeepClone();
				inst["owner"] = c.Id;
				SendOthers(c, inst.ToJsonString());
				c.Room.Buffer.Add(new KeyValuePair<int, string>(c.Id, inst.ToJsonString()));
			}
			break;
		}
	}

	static void Enter(Client c, Room room, bool created, JsonObject m)
	{
		Leave(c);
		c.Room = room;
		c.Id = ++room.LastActor;
		c.Name = (string)m["pname"] ?? string.Empty;
		c.Props = m["pprops"].DeepClone();
		JsonArray others = new JsonArray();
		foreach (Client p in room.Players)
		{
			others.Add(Player(p));
		}
		room.Players.Add(c);
		JsonObject info = new JsonObject { ["name"] = room.Name, ["open"] = room.Open, ["visible"] = room.Visible, ["max"] = room.Max, ["props"] = room.Props.DeepClone() };
		Send(c, new JsonObject { ["op"] = "joined", ["created"] = created, ["room"] = info, ["id"] = c.Id, ["others"] = others });
		foreach (KeyValuePair<int, string> b in room.Buffer)
		{
			Send(c, b.Value);
		}
		SendOthers(c, new JsonObject { ["op"] = "pjoin", ["player"] = Player(c) }.ToJsonString());
		LobbyChanged(room.Version);
	}

	static void Leave(Client c)
	{
		Room room = c.Room;
		if (room == null)
		{
			return;
		}
		room.Players.Remove(c);
		room.Buffer.RemoveAll(b => b.Key == c.Id);
		foreach (Client p in room.Players)
		{
			Send(p, new JsonObject { ["op"] = "pleft", ["id"] = c.Id }.ToJsonString());
		}
		if (room.Players.Count == 0)
		{
			s_rooms.Remove(room);
		}
		c.Room = null;
		LobbyChanged(room.Version);
	}

	static JsonObject Player(Client c)
	{
		return new JsonObject { ["id"] = c.Id, ["name"] = c.Name, ["props"] = c.Props.DeepClone() };
	}

	// The lobby's list for a client of that version: visible rooms, with only the properties listed for the lobby.
	static void SendRooms(Client c)
	{
		JsonArray list = new JsonArray();
		foreach (Room r in s_rooms)
		{
			if (r.Version == c.Version && r.Visible)
			{
				JsonObject props = new JsonObject();
				foreach (string key in r.Lobby)
				{
					if (r.Props.ContainsKey(key))
					{
						props[key] = r.Props[key].DeepClone();
					}
				}
				list.Add(new JsonObject { ["name"] = r.Name, ["open"] = r.Open, ["visible"] = r.Visible, ["max"] = r.Max, ["count"] = r.Players.Count, ["props"] = props });
			}
		}
		Send(c, new JsonObject { ["op"] = "rooms", ["rooms"] = list });
	}

	static void LobbyChanged(string version)
	{
		foreach (Client c in s_clients)
		{
			if (c.Room == null && c.Version == version)
			{
				SendRooms(c);
			}
		}
	}

	static void SendOthers(Client c, string line)
	{
		foreach (Client p in c.Room.Players)
		{
			if (p != c)
			{
				Send(p, line);
			}
		}
	}

	static void Send(Client c, JsonObject m)
	{
		Send(c, m.ToJsonString());
	}

	static void Send(Client c, string line)
	{
		try
		{
			c.Out.WriteLine(line);
		}
		catch (Exception)
		{
			c.Tcp.Close();
		}
	}
}
