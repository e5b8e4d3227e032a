// Stand-in for the game server's fusion scripts: shred, fuse and evolve heroes and minions, priced by the game settings' formulas.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

public static class Fusion
{
	const int c_maxLevel = 5;

	public static void Register()
	{
		Server.Route("Shred.php", r => Accounts.Session(r, (q, a) => Shred(a, q.Field("HeroID"), a.Heroes, a.HeroDecks, true)));
		Server.Route("ShredMinion.php", r => Accounts.Session(r, (q, a) => Shred(a, q.Field("MinionID"), a.Minions, a.MinionDecks, false)));
		Server.Route("Fuse.php", r => Accounts.Session(r, (q, a) => Fuse(a, a.Heroes, "HeroDefs", q.IntField("HeroID", -1), -1, "hero")));
		Server.Route("Fuse2.php", r => Accounts.Session(r, (q, a) => Fuse(a, a.Heroes, "HeroDefs", q.IntField("HeroID", -1), q.IntField("lvl", -1), "hero")));
		Server.Route("FuseMinion.php", r => Accounts.Session(r, (q, a) => Fuse(a, a.Minions, "MinionDefs", q.IntField("MinionID", -1), q.IntField("lvl", -1), "minion")));
		Server.Route("Evolve2.php", r => Accounts.Session(r, (q, a) => Evolve(a, q.IntField("HeroID1", -1), q.IntField("HeroID2", -1), true)));
		Server.Route("EvolveMinion.php", r => Accounts.Session(r, (q, a) => Evolve(a, q.IntField("MinionID1", -1), q.IntField("MinionID2", -1), false)));
	}

	// Removes the listed units (none may be the hero lent to friends, one must stay) and pays their worth, up to the vault's size.
	static object Shred(Account a, string ids, List<Item> items, List<Deck> decks, bool heroes)
	{
		List<Item> shred = new List<Item>();
		foreach (string id in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			Item item = items.Find(i => i.Id.ToString() == id.Trim());
			if (item == null)
			{
				return Server.Fail(-91);
			}
			if (!shred.Contains(item))
			{
				shred.Add(item);
			}
		}
		if (shred.Count == 0 || shred.Count >= items.Count || (heroes && shred.Exists(i => i.Id == a.SocialHero)))
		{
			return Server.Fail(-50);
		}
		int cubes = 0;
		foreach (Item item in shred)
		{
			JsonElement def = Def(heroes ? "HeroDefs" : "MinionDefs", item.DefId);
			cubes += Eval("m_shredFormula", "R", StaticData.Int(def, "m_rarity"), "E", StaticData.Int(def, "m_evolution"), "LVL", Math.Min(item.Level, c_maxLevel));
			items.Remove(item);
			foreach (Deck d in decks) d.List.Remove(item.Id);
		}
		a.Currency1 = Math.Max(a.Currency1, Math.Min(a.Currency1 + cubes, a.NumCurrency));
		return Server.Ok(new { cubes = cubes }, new { total = a.Currency1 });
	}

	// Raises a unit to level lvl (-1: the next), paying the fusion experience between the levels in blue cubes.
	static object Fuse(Account a, List<Item> items, string table, int id, int lvl, string key)
	{
		Item item = items.Find(i => i.Id == id);
		if (item == null)
		{
			return Server.Fail(-91);
		}
		if (lvl < 0)
		{
			lvl = item.Level + 1;
		}
		if (lvl <= item.Level || lvl > c_maxLevel)
		{
			return Server.Fail(-1000);
		}
		JsonElement def = Def(table, item.DefId);
		int dist = Eval("m_rarityEvoXPFormula", "R", StaticData.Int(def, "m_rarity"), "E", StaticData.Int(def, "m_evolution"));
		int cost = Eval("m_fuseInvFormula", "val", lvl, "DIST", dist, "LVL", c_maxLevel) - Eval("m_fuseInvFormula", "val", item.Level, "DIST", dist, "LVL", c_maxLevel);
		if (a.Currency1 < cost)
		{
			return Server.Fail(-90);
		}
		a.Currency1 -= cost;
		item.Level = lvl;
		Dictionary<string, object> unit = new Dictionary<string, object> { { key, Player.ItemRow(item) } };
		return Server.Ok(unit, new { currency = a.Currency1 });
	}

	// Two units of one kind become one of its next evolution, for the settings' evolution cost of the first.
	static object Evolve(Account a, int id1, int id2, bool heroes)
	{
		List<Item> items = heroes ? a.Heroes : a.Minions;
		Item one = items.Find(i => i.Id == id1);
		Item two = items.Find(i => i.Id == id2);
		if (one == null || two == null || one == two)
		{
			return Server.Fail(-91);
		}
		JsonElement def = Def(heroes ? "HeroDefs" : "MinionDefs", one.DefId);
		int next;
		if (one.DefId != two.DefId || !int.TryParse(Str(def, "m_nextEvolution"), out next))
		{
			return Server.Fail(-80);
		}
		int cost = Eval("m_evolutionCost", "R", StaticData.Int(def, "m_rarity"), "E", StaticData.Int(def, "m_evolution"));
		if (a.Currency1 < cost)
		{
			return Server.Fail(-200);
		}
		a.Currency1 -= cost;
		Item evolved = heroes ? a.AddHero(next) : a.AddMinion(next);	// before the parents go, so that it takes a new id
		if (heroes)
		{
			// Each parent passes on 5% of its stats, 10% at the top level.
			foreach (Item p in new[] { one, two })
			{
				int pct = p.Level >= c_maxLevel ? 10 : 5;
				evolved.BonusAttack += Stat(def, "m_baseAttack", p.Level, p.BonusAttack) * pct;
				evolved.BonusHealth += Stat(def, "m_baseHealth", p.Level, p.BonusHealth) * pct;
				evolved.BonusSpeed += Stat(def, "m_baseAttSpeed", p.Level, p.BonusSpeed) * pct;
			}
		}
		items.Remove(one);
		items.Remove(two);
		foreach (Deck d in heroes ? a.HeroDecks : a.MinionDecks)
		{
			d.List.Remove(one.Id);
			d.List.Remove(two.Id);
		}
		if (!heroes)
		{
			return Server.Ok(new { minion = Player.ItemRow(evolved) }, new { collection = a.MinionCollection }, new { balance = a.Currency1 });
		}
		if (a.SocialHero == one.Id || a.SocialHero == two.Id)
		{
			a.SocialHero = evolved.Id;
		}
		return Server.Ok(new { hero = Player.ItemRow(evolved) }, new { collection = a.Collection }, new { balance = a.Currency1 }, new { socialHero = a.SocialHero });
	}

	// A hero's stat at its level (each level adds a fifth of the stat's spread), with its own parents' share.
	static double Stat(JsonElement def, string stat, int level, double bonus)
	{
		return def.GetProperty(stat).GetDouble() + def.GetProperty(stat + "Diff").GetDouble() * Math.Min(level, c_maxLevel) / c_maxLevel + bonus / 100;
	}

	static JsonElement Def(string table, int key)
	{
		JsonElement? row = StaticData.Row(table, "key", key);
		if (!row.HasValue)
		{
			throw new InvalidDataException(table + " has no " + key);
		}
		return row.Value;
	}

	static string Str(JsonElement row, string name)
	{
		JsonElement v;
		return row.TryGetProperty(name, out v) ? v.ToString() : string.Empty;
	}

	// A GameSettings formula with its variables (name, value, ...) put in, as a whole number.
	static int Eval(string formula, params object[] vars)
	{
		string expr = Str(StaticData.Table("GameSettings")[0], formula);
		for (int i = 0; i < vars.Length; i += 2)
		{
			expr = Regex.Replace(expr, "\\b" + vars[i] + "\\b", vars[i + 1].ToString());
		}
		return (int)Convert.ToDouble(new DataTable().Compute(expr, null));
	}
}
