// Stand-in for the game server's live event scripts: the running event with its prize tiers and the player's points (GetEventInfo.php), the event points of a won event level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

// The player's standing in one event.
public class EventScore
{
	public int Points { get; set; }
	public int Level { get; set; }		// ID of the furthest event level won (EventEndlessDungeonTable)
}

public partial class Account
{
	public Dictionary<int, EventScore> EventScores { get; set; } = new Dictionary<int, EventScore>();	// event id -> standing
}

public static class Events
{
	// The events and their prize tiers, from Data/Server/events.json; which one runs and until when is the check-in's
	// event (Inbox.EventId, Inbox.EventEnd).
	public static List<Dictionary<string, JsonElement>> All = new List<Dictionary<string, JsonElement>>();

	public static void Register()
	{
		using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(GameServerHost.DataPath, "Server", "events.json"))))
		{
			All = Inbox.Rows(doc.RootElement.GetProperty("events"));
		}
		Server.Route("GetEventInfo.php", r => Accounts.Session(r, GetEventInfo));
	}

	// The running event, else null.
	public static Dictionary<string, JsonElement> Running()
	{
		DateTime now = DateTime.Now;
		Dictionary<string, JsonElement> e = All.Find(x => x["ID"].GetString() == Inbox.EventId.ToString());
		return e != null && DateTime.Parse(e["start"].GetString()) <= now && now < Inbox.EventEnd ? e : null;
	}

	// The event level's row (Data/StaticData/EventEndlessDungeonTable.json), else null.
	public static JsonElement? Level(string levelId)
	{
		foreach (JsonElement row in StaticData.Table("EventEndlessDungeonTable"))
		{
			if (row.GetProperty("ID").GetString() == levelId)
			{
				return row;
			}
		}
		return null;
	}

	// The energy an event level costs, -1 for no such level.
	public static int EnergyCost(string levelId)
	{
		JsonElement? row = Level(levelId);
		return row.HasValue ? row.Value.GetProperty("m_energy").GetInt32() : -1;
	}

	static EventScore Score(Account a, int eventId)
	{
		EventScore s;
		if (!a.EventScores.TryGetValue(eventId, out s))
		{
			s = new EventScore();
			a.EventScores[eventId] = s;
		}
		return s;
	}

	// {eventInfo}, {eventPoints}, {eventRewards: the prize tiers with their stock}; no event: status 1 alone.
	static object GetEventInfo(Account a)
	{
		Dictionary<string, JsonElement> e = Running();
		if (e == null)
		{
			return Server.Ok();
		}
		int id = Inbox.EventId;
		Dictionary<string, object> info = new Dictionary<string, object>();
		foreach (KeyValuePair<string, JsonElement> p in e)
		{
			if (p.Key != "tiers")
			{
				info[p.Key] = p.Value;
			}
		}
		info["end"] = Inbox.EventEnd.ToString(Server.TimeFormat);
		List<object> tiers = new List<object>();
		foreach (JsonElement t in e["tiers"].EnumerateArray())
		{
			tiers.Add(new { eventID = id, rewardID = t.GetProperty("rewardID").GetInt32(), total = t.GetProperty("total").GetInt32(), current = t.GetProperty("current").GetInt32(), tier = t.GetProperty("tier").GetInt32() });
		}
		EventScore s = Score(a, id);
		return Server.Ok(new { eventInfo = info }, new { eventPoints = new { playerID = a.Id, eventid = id, points = s.Points, level = s.Level } }, new { eventRewards = tiers });
	}

	// FinishLevel.php for an event level (Finish.cs hands it on). LevelID (an event level), eventID, status (1 won): a win adds the level's event points and moves the player's
	// furthest level on; -2000 once the event is over.
	public static object FinishLevel(Request r)
	{
		Account a = Accounts.Session(r);
		if (a == null)
		{
			return Server.Fail(-5);
		}
		int eventId = r.IntField("eventID");
		JsonElement? level = Level(r.Field("LevelID"));
		if (Running() == null || eventId != Inbox.EventId)
		{
			return Server.Fail(-2000);
		}
		if (!level.HasValue || level.Value.GetProperty("m_eventID").GetInt32() != eventId)
		{
			return Server.Fail(-1);
		}
		int points = 0;
		if (r.IntField("status") == 1)
		{
			EventScore s = Score(a, eventId);
			points = level.Value.GetProperty("m_eventPoints").GetInt32();
			s.Points += points;
			JsonElement? furthest = Level(s.Level.ToString());
			if (!furthest.HasValue || furthest.Value.GetProperty("m_level").GetInt32() < level.Value.GetProperty("m_level").GetInt32())
			{
				s.Level = int.Parse(level.Value.GetProperty("ID").GetString());
			}
		}
		return Server.Ok(new { rewards = new object[] { new { EvPoints = points } } });
	}
}
