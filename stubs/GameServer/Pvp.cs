// Stand-in for the game server's PvP scripts: rank and streak, match start, the opponent's decks, the signed match result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public partial class Account
{
	public int PvpGames { get; set; }
	public int PvpPoints { get; set; }
	public int PvpDc { get; set; }
	public int PvpWinStreak { get; set; }
}

public static class Pvp
{
	const string c_map = "Map_PvP_01";

	class Match
	{
		public int Receipt;
		public int Host;
		public int Guest;
		public int Winner;				// 0 until the first FinishPVP names one
		public List<int> Finished = new List<int>();
	}

	static readonly Dictionary<int, Match> s_matches = new Dictionary<int, Match>();
	static int s_lastGame;

	public static void Register()
	{
		s_matches.Clear();
		s_lastGame = 5000;
		Server.Route("GetPVPData.php", r => Accounts.Session(r, a => Server.Ok(new { pvpData = Data(a) })));
		Server.Route("StartPVP.php", r => Accounts.Session(r, a => Start(r)));
		Server.Route("GetOpponentQuestors.php", r => Accounts.Session(r, a => Questors(r)));
		Server.Route("GetOpponentMinions.php", r => Accounts.Session(r, a => Minions(r)));
		Server.Route("FinishPVP.php", r => Accounts.Session(r, a => Finish(r, a)));
	}

	// PVPData: the player's games, rank points, disconnects and win streak.
	static object Data(Account a)
	{
		return new { playerID = a.Id, games = a.PvpGames, points = a.PvpPoints, cheats = 0, dc = a.PvpDc, winStreak = a.PvpWinStreak };
	}

	// The host starts the match for both players (pid, oid: their player ids); each spends the PvP energy a match costs.
	static object Start(Request r)
	{
		Account host = Accounts.Find(r.IntField("pid", -1));
		Account guest = Accounts.Find(r.IntField("oid", -1));
		if (host == null || guest == null || host == guest)
		{
			return Server.Fail(-100);
		}
		if (PvpEnergy(host) < Cost || PvpEnergy(guest) < Cost)
		{
			return Server.Fail(-20);
		}
		SpendPvpEnergy(host);
		SpendPvpEnergy(guest);
		int game = ++s_lastGame;
		Match m = new Match { Receipt = new Random(game).Next(1, int.MaxValue), Host = host.Id, Guest = guest.Id };
		s_matches[game] = m;
		return Server.Ok(new { map = c_map }, new { receipt = m.Receipt }, new { game = game });
	}

	// What a match costs each player in PvP energy.
	static int Cost
	{
		get { return StaticData.Setting("m_pvpCost"); }
	}

	// PvP energy refills one per refill period since the recharge time, up to the maximum.
	static int PvpEnergy(Account a)
	{
		int refill = Math.Max(1, StaticData.Setting("m_pvpEnergyRefilRateInSec"));
		int gained = (int)Math.Max(0, (DateTime.Now - a.PvpRechargeTime).TotalSeconds / refill);
		return Math.Min(a.NumPVPEnergy, a.PvpEnergy + gained);
	}

	static void SpendPvpEnergy(Account a)
	{
		a.PvpEnergy = PvpEnergy(a) - Cost;
		a.PvpRechargeTime = DateTime.Now;
	}

	// The opponent's hero deck (id) of player opid, with what the matchmaking screen shows of him.
	static object Questors(Request r)
	{
		Account o = Accounts.Find(r.IntField("opid", -1));
		List<object> heroes = o == null ? null : DeckRows(o.HeroDecks, o.Heroes, r.IntField("id", -1));
		return heroes == null ? Server.Fail(-91) : Server.Ok(new { heroes = heroes }, new { opponent = new { fbid = o.FbId, points = o.PvpPoints, displayName = o.DisplayName } });
	}

	static object Minions(Request r)
	{
		Account o = Accounts.Find(r.IntField("opid", -1));
		List<object> minions = o == null ? null : DeckRows(o.MinionDecks, o.Minions, r.IntField("id", -1));
		return minions == null ? Server.Fail(-91) : Server.Ok(new { minions = minions });
	}

	// The rows of the units in deck id, or null without that deck.
	static List<object> DeckRows(List<Deck> decks, List<Item> items, int id)
	{
		Deck d = decks.Find(x => x.Id == id);
		if (d == null)
		{
			return null;
		}
		List<object> rows = new List<object>();
		foreach (int unit in d.List)
		{
			Item item = items.Find(i => i.Id == unit);
			if (item != null)
			{
				rows.Add(Player.ItemRow(item));
			}
		}
		return rows;
	}

	// Each player reports the match, signed with HMAC-SHA1 keyed by his Mobage id over
	// "Z" gameID receipt playerID looser winner disconnect level. The first report names the winner; a second
	// must agree. The winner gains a rank point and a streak, the loser loses a point (not below 0) and his streak.
	static object Finish(Request r, Account a)
	{
		int gameID = r.IntField("gameID"), receipt = r.IntField("receipt"), winner = r.IntField("Winner"), looser = r.IntField("Looser"), dc = r.IntField("disconnect");
		string data = "Z" + gameID + receipt + a.Id + looser + winner + dc + r.Field("LevelID");
		string sig = Convert.ToBase64String(new HMACSHA1(Encoding.ASCII.GetBytes(a.MobageId ?? string.Empty)).ComputeHash(Encoding.ASCII.GetBytes(data)));
		Match m;
		if (sig != r.Field("signature") || !s_matches.TryGetValue(gameID, out m) || m.Receipt != receipt)
		{
			return Server.Fail(-900);
		}
		if ((a.Id != m.Host && a.Id != m.Guest) || m.Finished.Contains(a.Id) || (winner != m.Host && winner != m.Guest) || looser == winner)
		{
			return Server.Fail(-1000);
		}
		if (m.Winner == 0)
		{
			m.Winner = winner;
		}
		else if (m.Winner != winner)
		{
			return Server.Fail(-1000);
		}
		m.Finished.Add(a.Id);
		a.PvpGames++;
		if (a.Id == m.Winner)
		{
			a.PvpPoints++;
			a.PvpWinStreak++;
		}
		else
		{
			a.PvpPoints = Math.Max(0, a.PvpPoints - 1);
			a.PvpWinStreak = 0;
			if (dc != 0)
			{
				a.PvpDc++;
			}
		}
		return Server.Ok(new { pvpData = Data(a) }, new { pvpEnergy = a.PvpEnergy }, new { pvptime = a.PvpRechargeTime.ToString(Server.TimeFormat) });
	}
}
