// Stand-in for the game server's level scripts: starting a level (energy), high scores and the friends' leaderboards, the suggested ally.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public partial class Account
{
	public Dictionary<string, int> HighScores { get; set; } = new Dictionary<string, int>();	// level reward ID -> best score
}

public static class Levels
{
	public static void Register()
	{
		Server.Route("StartLevel.php", r => Accounts.Session(r, StartLevel));
		Server.Route("HighScore.php", r => Accounts.Session(r, HighScore));
		Server.Route("IntegrateHighScores.php", r => Accounts.Session(r, IntegrateHighScores));
		Server.Route("GetLevelLB.php", r => Accounts.Session(r, GetLevelLB));
		Server.Route("GetSuggestedHero.php", r => Accounts.Session(r, GetSuggestedHero));
	}

	// The energy a level costs: the m_energy of its row in the LevelRewards table.
	public static int EnergyCost(string levelId)
	{
		JsonElement? row = StaticData.Row("LevelRewards", "ID", levelId);
		return row.HasValue ? StaticData.Int(row.Value, "m_energy") : -1;
	}

	// LevelID, map, friendID (the friendship whose hero is used; -1 suggested, -2 mercenary), eventID (an event level: -2000 once the event is over).
	static object StartLevel(Request r, Account a)
	{
		string level = r.Field("LevelID");
		int cost = r.IntField("eventID", -1) > 0 ? Events.EnergyCost(level) : EnergyCost(level);
		if (cost < 0)
		{
			return Server.Fail(-1);
		}
		int eventId = r.IntField("eventID", -1);
		if (eventId > 0 && (eventId != Inbox.EventId || DateTime.Now > Inbox.EventEnd))
		{
			return Server.Fail(-2000);
		}
		Inbox.RecountEnergy(a);
		if (a.Energy < cost)
		{
			return new { data = new object[] { new { status = -20 }, new { Energy = a.Energy }, new { Time = a.RechargeTime.ToString(Server.TimeFormat) } } };
		}
		int friendId = r.IntField("friendID", -2);
		Ally ally = friendId > 0 ? a.Allies.Find(x => x.Id == friendId) : null;
		if (friendId > 0 && (ally == null || (ally.LastUsed.HasValue && ally.LastUsed.Value.AddHours(12) > DateTime.Now)))
		{
			return Server.Fail(-21);
		}
		if (ally != null)
		{
			ally.LastUsed = DateTime.Now;
		}
		if (a.Energy >= a.NumEnergy)
		{
			a.RechargeTime = DateTime.Now;
		}
		a.Energy -= cost;
		a.CurrentMap = r.Field("map", a.CurrentMap);
		int best;
		a.HighScores.TryGetValue(level, out best);
		return Server.Ok(new { Energy = a.Energy }, new { HighScore = best });
	}

	// hs score, lv level reward ID: keeps the best.
	static object HighScore(Request r, Account a)
	{
		Keep(a, r.Field("lv"), r.IntField("hs"));
		return Server.Ok();
	}

	// hs scores and lvs level reward IDs, comma separated, kept on the device before and sent together; p the map progress.
	static object IntegrateHighScores(Request r, Account a)
	{
		string[] scores = r.Field("hs").Split(',', StringSplitOptions.RemoveEmptyEntries);
		string[] levels = r.Field("lvs").Split(',', StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < scores.Length && i < levels.Length; i++)
		{
			int score;
			if (int.TryParse(scores[i], out score))
			{
				Keep(a, levels[i], score);
			}
		}
		a.MapProgress = Math.Max(a.MapProgress, r.IntField("p"));
		return Server.Ok();
	}

	static void Keep(Account a, string level, int score)
	{
		int best;
		if (level.Length > 0 && (!a.HighScores.TryGetValue(level, out best) || best < score))
		{
			a.HighScores[level] = score;
		}
	}

	// ids players (the Facebook friends and the player), lv level reward IDs: every score they hold on those levels.
	static object GetLevelLB(Request r, Account a)
	{
		List<Account> players = new List<Account> { a };
		foreach (string id in r.Field("ids").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			int n;
			Account p = int.TryParse(id, out n) ? Accounts.Find(n) : null;
			if (p != null && !players.Contains(p)) players.Add(p);
		}
		List<object> scores = new List<object>();
		foreach (string level in r.Field("lv").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			foreach (Account p in players)
			{
				int score;
				if (p.HighScores.TryGetValue(level, out score))
				{
					scores.Add(new { playerID = p.Id, score = score, level = int.Parse(level) });
				}
			}
		}
		return Server.Ok(new { scores = scores });
	}

	// Players near xpLevel who are not the player's allies, each with the hero he lends; a mercenary when there is none.
	static object GetSuggestedHero(Request r, Account a)
	{
		List<object> suggested = new List<object>();
		foreach (Account other in Accounts.All)
		{
			if (other == a || other.Heroes.Count == 0 || a.Allies.Exists(x => x.PlayerId == other.Id))
			{
				continue;
			}
			Item hero = other.Heroes.Find(h => h.Id == other.SocialHero) ?? other.Heroes[0];
			suggested.Add(new { hero = new { id = hero.Id, defID = hero.DefId, level = hero.Level, playerid = other.Id, friendID = -1, displayName = other.DisplayName, playerxp = other.Xp, login = other.m_login.ToString(Server.TimeFormat) } });
			if (suggested.Count == 3)
			{
				break;
			}
		}
		if (suggested.Count == 0)
		{
			suggested.Add(new { merc = new { id = 0, defID = a.Heroes.Count > 0 ? a.Heroes[0].DefId : 101, level = 0, playerid = 0, friendID = -2, displayName = "Mercenary", playerxp = 0 } });
		}
		return Server.Ok(new { suggested = suggested });
	}
}
