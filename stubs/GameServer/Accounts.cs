// Stand-in for the game server's player database and login scripts: accounts kept in memory, seeded from Data/Server/accounts.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class Friend
{
	public string Id { get; set; }
	public string Name { get; set; }
}

public partial class Account
{
	public int Id { get; set; }
	public string DebugId { get; set; } = string.Empty;
	public string MobageId { get; set; } = string.Empty;
	public string FbId { get; set; } = string.Empty;
	public string DisplayName { get; set; } = string.Empty;
	public List<Friend> Friends { get; set; } = new List<Friend>();

	// Session state, not seeded.
	public int m_token;
	public string m_oauthToken;
	public DateTime m_login = DateTime.Now;	// a seeded account was last seen when the server started
}

public static class Accounts
{
	class Seed
	{
		public List<Account> Accounts { get; set; } = new List<Account>();
	}

	static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
	static List<Account> s_accounts = new List<Account>();
	static Random s_random;

	public static List<Account> All { get { return s_accounts; } }

	public static void Register()
	{
		Load(Path.Combine(GameServerHost.DataPath, "Server", "accounts.json"));
		Server.Route("debuglogin.php", DebugLogin);
		Server.Route("start_user_session.php", StartUserSession);
		Server.Route("get_authorized_credential.php", GetAuthorizedCredential);
	}

	public static void Load(string path)
	{
		s_random = new Random(1);
		s_accounts = new List<Account>();
		if (File.Exists(path))
		{
			s_accounts = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), s_options).Accounts;
			foreach (Account a in s_accounts)
			{
				a.AddLevels(1, StaticData.Int(Finish.LevelRow(a.Xp), "m_level"));
			}
		}
		else
		{
			Console.WriteLine("[server] no accounts file " + path);
		}
	}

	public static Account Find(int id)
	{
		return s_accounts.Find(a => a.Id == id);
	}

	public static Account FindByDebugId(string debugId)
	{
		return string.IsNullOrEmpty(debugId) ? null : s_accounts.Find(a => a.DebugId == debugId);
	}

	public static Account FindByMobageId(string mobageId)
	{
		return string.IsNullOrEmpty(mobageId) ? null : s_accounts.Find(a => a.MobageId == mobageId);
	}

	public static Account FindByFbId(string fbId)
	{
		return string.IsNullOrEmpty(fbId) ? null : s_accounts.Find(a => a.FbId == fbId);
	}

	// The account of a logged-in request (fields "ac" player id and "tk" session token), else null.
	public static Account Session(Request r)
	{
		Account a = Find(r.IntField("ac", -1));
		return a != null && a.m_token != 0 && a.m_token == r.IntField("tk", -1) ? a : null;
	}

	// A handler's answer for the account of a logged-in request; status -5 without one.
	public static object Session(Request r, Func<Request, Account, object> handler)
	{
		Account a = Session(r);
		return a == null ? Server.Fail(-5) : handler(r, a);
	}

	public static object Session(Request r, Func<Account, object> handler)
	{
		return Session(r, (q, a) => handler(a));
	}

	// A login not known makes a new account, which starts at the tutorial.
	static Account Create(Action<Account> bind)
	{
		int id = 1;
		foreach (Account x in s_accounts)
		{
			id = Math.Max(id, x.Id + 1);
		}
		Account a = new Account { Id = id, DisplayName = "Player " + id };
		bind(a);
		s_accounts.Add(a);
		return a;
	}

	// A Facebook id goes to the account only while no account has it.
	static void LinkFacebook(Account a, string fbId)
	{
		if (fbId.Length > 0 && FindByFbId(fbId) == null)
		{
			a.FbId = fbId;
		}
	}

	static object StartSession(Account a)
	{
		a.m_token = s_random.Next(1, int.MaxValue);
		a.m_login = DateTime.Now;
		var player = new
		{
			id = a.Id,
			tokenID = a.m_token,
			debugid = a.DebugId,
			fbid = a.FbId,
			mobageID = a.MobageId,
			displayName = a.DisplayName,
			login = a.m_login.ToString(Server.TimeFormat)
		};
		// The live event, announcements and news come with the login as with each check-in (IGameFace reads them there).
		List<object> answer = new List<object> { new { account = new object[] { new { player = player } } } };
		answer.AddRange(Inbox.State(a));
		return Server.Ok(answer.ToArray());
	}

	static object DebugLogin(Request r)
	{
		string debugId = r.Field("debugid");
		if (debugId.Length == 0)
		{
			return Server.Fail(-100);
		}
		Account a = FindByDebugId(debugId) ?? Create(x => x.DebugId = debugId);
		return StartSession(a);
	}

	static object StartUserSession(Request r)
	{
		string mid = r.Field("mid");
		if (mid.Length == 0)
		{
			return Server.Fail(-100);
		}
		// A login is matched by its Mobage id, then by its Facebook id (an account without a Mobage user takes this one, whose bank it uses).
		Account a = FindByMobageId(mid) ?? FindByFbId(r.Field("fbid")) ?? Create(x => x.MobageId = mid);
		if (a.MobageId.Length == 0)
		{
			a.MobageId = mid;
		}
		// A new account takes the Mobage nickname; a seeded one keeps the name it has.
		if (r.Field("displayName").Length > 0 && (a.DisplayName.Length == 0 || a.DisplayName == "Player " + a.Id))
		{
			a.DisplayName = r.Field("displayName");
		}
		LinkFacebook(a, r.Field("fbid"));
		a.m_oauthToken = "rt" + a.Id + "x" + s_random.Next().ToString("x8");
		return Server.Ok(new { oauth_token = a.m_oauthToken });
	}

	static object GetAuthorizedCredential(Request r)
	{
		Account a = FindByMobageId(r.Field("mid")) ?? FindByFbId(r.Field("fbid"));
		if (a == null)
		{
			return Server.Fail(-103);
		}
		if (a.m_oauthToken == null || r.Field("verifier").Length == 0)
		{
			return Server.Fail(-101);
		}
		a.m_oauthToken = null;
		LinkFacebook(a, r.Field("fbid"));
		return StartSession(a);
	}
}
