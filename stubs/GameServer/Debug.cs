// Stand-in for the game server's debug scripts (DBG_*.php) the options window calls: they change the logged-in account.
using System;
using System.Collections.Generic;
using System.Text.Json;

public static class DebugCommands
{
	static readonly Random s_random = new Random(1);

	public static void Register()
	{
		Route("DBG_Inventory_Give_All.php", GiveAll);
		Route("DBG_Inventory_Give_Cubes.php", GiveCubes);
		Route("DBG_Inventory_Give_Gotcha.php", (r, a) => GiveGotcha(a, r.IntField("gid")));
		Route("DBG_Inventory_Give_Hero.php", (r, a) => GiveItem(a, "HeroDefs", r.IntField("hid"), a.AddHero));
		Route("DBG_Inventory_Give_Minion.php", (r, a) => GiveItem(a, "MinionDefs", r.IntField("mid"), a.AddMinion));
		Route("DBG_AwardHero.php", AwardHero);
		Route("DBG_ClearAccount.php", ClearAccount);
		Route("DBG_DupHeroes.php", DupHeroes);
		Route("DBG_DupUser.php", DupUser);
		Route("DBG_RefillEnergy.php", RefillEnergy);
	}

	static void Route(string name, Func<Request, Account, object> handler)
	{
		Server.Route(name, r => Accounts.Session(r, handler));
	}

	static List<int> Keys(string table)
	{
		List<int> keys = new List<int>();
		foreach (JsonElement row in StaticData.Table(table))
		{
			keys.Add(row.GetProperty("key").GetInt32());
		}
		return keys;
	}

	// One of every hero and minion.
	static object GiveAll(Request r, Account a)
	{
		foreach (int key in Keys("HeroDefs")) a.AddHero(key);
		foreach (int key in Keys("MinionDefs")) a.AddMinion(key);
		return Server.Ok();
	}

	// Fills the cube vaults (premium cubes are the Mobage bank's).
	static object GiveCubes(Request r, Account a)
	{
		a.Currency1 = a.NumCurrency;
		a.Currency2 = a.NumSocialCurrency;
		return Server.Ok(new { currency1 = a.Currency1, currency2 = a.Currency2 });
	}

	static object GiveGotcha(Account a, int lootId)
	{
		Gotcha g = a.Gotchas.Find(x => x.HeroLootId == lootId);
		if (g == null)
		{
			g = new Gotcha { Id = a.NewId(), HeroLootId = lootId, DisplayId = lootId };
			a.Gotchas.Add(g);
		}
		g.Num++;
		return Server.Ok(new { Gotcha = new[] { new { ID = g.Id, num = g.Num, heroLootID = g.HeroLootId, displayID = g.DisplayId } } });
	}

	static object GiveItem(Account a, string table, int key, Func<int, int, Item> add)
	{
		if (!Keys(table).Contains(key))
		{
			return Server.Fail(-1000);
		}
		return Server.Ok(Player.ItemRow(add(key, 0)));
	}

	// A random hero, answered as a reward.
	static object AwardHero(Request r, Account a)
	{
		List<int> keys = Keys("HeroDefs");
		Item hero = a.AddHero(keys[s_random.Next(keys.Count)]);
		return Server.Ok(new { rewards = new[] { new { Heroes = new[] { Player.ItemRow(hero) } } } });
	}

	// The account as new: a fresh player's data under the same logins.
	static object ClearAccount(Request r, Account a)
	{
		CopyPlayer(new Account(), a);
		return Server.Ok();
	}

	// id: the account whose heroes are copied to this one.
	static object DupHeroes(Request r, Account a)
	{
		Account from = Accounts.Find(r.IntField("id"));
		if (from == null)
		{
			return Server.Fail(-100);
		}
		foreach (Item h in from.Heroes) a.AddHero(h.DefId, h.Level);
		return Server.Ok();
	}

	// id: the account whose whole player data this one takes.
	static object DupUser(Request r, Account a)
	{
		Account from = Accounts.Find(r.IntField("id"));
		if (from == null)
		{
			return Server.Fail(-100);
		}
		CopyPlayer(from, a);
		return Server.Ok();
	}

	static object RefillEnergy(Request r, Account a)
	{
		a.Energy = a.NumEnergy;
		a.RechargeTime = DateTime.Now;
		a.PvpEnergy = a.NumPVPEnergy;
		a.PvpRechargeTime = DateTime.Now;
		return Server.Ok(new { energy = a.Energy });
	}

	// Copies the player's data (not the logins, name or session) through JSON, so lists are not shared.
	static void CopyPlayer(Account from, Account to)
	{
		Account copy = JsonSerializer.Deserialize<Account>(JsonSerializer.Serialize(from));
		foreach (System.Reflection.PropertyInfo p in typeof(Account).GetProperties())
		{
			if (p.CanWrite && p.DeclaringType == typeof(Account) && !s_identity.Contains(p.Name))
			{
				p.SetValue(to, p.GetValue(copy));
			}
		}
	}

	static readonly HashSet<string> s_identity = new HashSet<string> { "Id", "DebugId", "MobageId", "FbId", "DisplayName", "Friends" };
}
