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
	public DateTime m_login;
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

	// An unknown login takes the first seeded account not yet bound to that kind of login, else a new account.
	static Account Claim(Func<Account, string> key, Action<Account> bind)
	{
		Account a = s_accounts.Find(x => string.IsNullOrEmpty(key(x)));
		if (a == null)
		{
			int id = 1;
			foreach (Account x in s_accounts)
			{
				id = Math.Max(id, x.Id + 1);
			}
			a = new Account { Id = id, DisplayName = "Player " + id };
			s_accounts.Add(a);
		}
		bind(a);
		return a;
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
		// The live event comes with the login as with each check-in (IGameFace reads it there).
		return Server.Ok(new { account = new object[] { new { player = player } } }, new { @event = Inbox.EventId }, new { eventTime = Inbox.EventEnd.ToString(Server.TimeFormat) });
	}

	static object DebugLogin(Request r)
	{
		string debugId = r.Field("debugid");
		if (debugId.Length == 0)
		{
			return Server.Fail(-100);
		}
		Account a = FindByDebugId(debugId) ?? Claim(x => x.DebugId, x => x.DebugId = debugId);
		return StartSession(a);
	}

	static object StartUserSession(Request r)
	{
		string mid = r.Field("mid");
		if (mid.Length == 0)
		{
			return Server.Fail(-100);
		}
		Account a = FindByMobageId(mid) ?? Claim(x => x.MobageId, x => x.MobageId = mid);
		// A new account takes the Mobage nickname; a seeded one keeps the name it has.
		if (r.Field("displayName").Length > 0 && (a.DisplayName.Length == 0 || a.DisplayName == "Player " + a.Id))
		{
			a.DisplayName = r.Field("displayName");
		}
		if (r.Field("fbid").Length > 0)
		{
			a.FbId = r.Field("fbid");
		}
		a.m_oauthToken = "rt" + a.Id + "x" + s_random.Next().ToString("x8");
		return Server.Ok(new { oauth_token = a.m_oauthToken });
	}

	static object GetAuthorizedCredential(Request r)
	{
		Account a = FindByMobageId(r.Field("mid"));
		if (a == null)
		{
			return Server.Fail(-103);
		}
		if (a.m_oauthToken == null || r.Field("verifier").Length == 0)
		{
			return Server.Fail(-101);
		}
		a.m_oauthToken = null;
		if (r.Field("fbid").Length > 0)
		{
			a.FbId = r.Field("fbid");
		}
		return StartSession(a);
	}
}
