// Stand-in for the game server's level-end script (FinishLevel.php): the rewards of a story level from its LevelRewards row and the account.
using System;
using System.Collections.Generic;
using System.Text.Json;

public static class Finish
{
	const int c_xpPerEnergy = 10;		// a won level gives this much experience for each energy it cost
	static readonly Random s_random = new Random();

	public static void Register()
	{
		Server.Route("FinishLevel.php", FinishLevel);
	}

	static int Int(JsonElement row, string name)
	{
		JsonElement e;
		return row.TryGetProperty(name, out e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0;
	}

	// The XP table's row of the level that xp reaches.
	public static JsonElement LevelRow(int xp)
	{
		JsonElement[] rows = StaticData.Table("XP");
		JsonElement reached = rows[0];
		foreach (JsonElement row in rows)
		{
			if (Int(row, "m_xp") <= xp && Int(row, "m_level") > Int(reached, "m_level"))
			{
				reached = row;
			}
		}
		return reached;
	}

	// A reward of heroes or minions ('H': one drawn from the HeroLootTable rows of its table, a minion when the key is
	// a MinionDefs key), gotcha packs ('G': its GotchaLootTable row) or summon cubes ('S': its SummonLootTable row), num times.
	public static void Loot(Account a, JsonElement desc, int num, List<object> rewards)
	{
		int table = Int(desc, "m_TableID");
		switch (desc.GetProperty("m_RewardType").GetString())
		{
			case "H":
				List<object> heroes = new List<object>();
				List<object> minions = new List<object>();
				JsonElement[] rows = Array.FindAll(StaticData.Table("HeroLootTable"), x => Int(x, "m_heroLootID") == table);
				for (int i = 0; i < num && rows.Length > 0; i++)
				{
					int key = Int(rows[s_random.Next(rows.Length)], "m_heroKey");
					if (StaticData.Row("MinionDefs", "key", key).HasValue)
						minions.Add(Player.ItemRow(a.AddMinion(key)));
					else
						heroes.Add(Player.ItemRow(a.AddHero(key)));
				}
				if (heroes.Count > 0)
					rewards.Add(new { Heroes = heroes });
				if (minions.Count > 0)
					rewards.Add(new { Minions = minions });
				break;
			case "G":
				JsonElement? gotcha = StaticData.Row("GotchaLootTable", "ID", table);
				if (gotcha.HasValue)
				{
					Gotcha g = new Gotcha { Id = a.NewId(), Num = Int(gotcha.Value, "m_num") * num, HeroLootId = Int(gotcha.Value, "m_type"), DisplayId = Int(gotcha.Value, "m_displayID") };
					a.Gotchas.Add(g);
					rewards.Add(new { Gotcha = new object[] { new { m_id = g.Id, ID = g.Id, num = g.Num, heroLootID = g.HeroLootId, displayID = g.DisplayId } } });
				}
				break;
			case "S":
				JsonElement? summon = StaticData.Row("SummonLootTable", "ID", table);
				int cubes = summon.HasValue ? Int(summon.Value, "m_num") * num : 0;
				a.SummoningCurrency += cubes;
				rewards.Add(new { Summon = cubes });
				rewards.Add(new { summonBal = a.SummoningCurrency });
				break;
		}
	}

	// LevelID (level reward ID), eventID (an event level goes to Events), status 1 won, numWin 1 first win of the
	// stage on that difficulty (2 again), friendID the friendship whose hero fought (-1 a suggested player's, -2 none).
	// A win gives the level's blue cubes (up to the vault's size), experience for its energy with a level-up and its
	// new limits, and on the first win its reward (m_reward1 in RewardDesc); an ally's hero gives social points.
	static object FinishLevel(Request r)
	{
		if (r.IntField("eventID", -1) > 0)
		{
			return Events.FinishLevel(r);
		}
		Account a = Accounts.Session(r);
		if (a == null)
		{
			return Server.Fail(-5);
		}
		JsonElement? level = StaticData.Row("LevelRewards", "ID", r.Field("LevelID"));
		if (!level.HasValue)
		{
			return Server.Fail(-1);
		}
		List<object> rewards = new List<object>();
		List<object> entries = new List<object> { new { rewards = rewards } };
		Inbox.RecountEnergy(a);
		if (r.IntField("status") != 1)
		{
			rewards.Add(new { EarnedXP = 0 });
			rewards.Add(new { XP = a.Xp });
			rewards.Add(new { eb = a.Energy });
			rewards.Add(new { Time = a.RechargeTime.ToString(Server.TimeFormat) });
			return Server.Ok(entries.ToArray());
		}
		JsonElement lr = level.Value;
		int earned = Int(lr, "m_energy") * c_xpPerEnergy;
		JsonElement before = LevelRow(a.Xp);
		a.Xp += earned;
		JsonElement after = LevelRow(a.Xp);
		rewards.Add(new { EarnedXP = earned });
		rewards.Add(new { XP = a.Xp });

		int cubes = Math.Max(0, Math.Min(Int(lr, "m_blueCubes"), a.NumCurrency - a.Currency1));
		if (r.IntField("numWin") == 1)
		{
			a.MapProgress = Math.Max(a.MapProgress, int.Parse(r.Field("LevelID")));
			JsonElement? desc = StaticData.Row("RewardDesc", "m_RewardID", Int(lr, "m_reward1"));
			if (desc.HasValue)
			{
				int num = Int(desc.Value, "m_num");
				switch (desc.Value.GetProperty("m_RewardType").GetString())
				{
					case "C":
						JsonElement? loot = StaticData.Row("CubeLootTable", "ID", Int(desc.Value, "m_TableID"));
						cubes = Math.Max(0, Math.Min(cubes + (loot.HasValue ? Int(loot.Value, "m_min") * num : 0), a.NumCurrency - a.Currency1));
						break;
					case "E":
						a.Energy += num;
						break;
					default:
						Loot(a, desc.Value, num, rewards);
						break;
				}
			}
		}
		a.Currency1 += cubes;
		rewards.Add(new { Cubes = cubes });
		rewards.Add(new { balance = a.Currency1 });

		bool levelUp = Int(after, "m_level") > Int(before, "m_level");
		if (levelUp)
		{
			int heroes = a.NumHeroes, vault = a.NumCurrency, friends = a.NumFriends, energy = a.NumEnergy, social = a.NumSocialCurrency;
			a.AddLevels(Int(before, "m_level"), Int(after, "m_level"));
			a.Energy = Math.Max(a.Energy, a.NumEnergy);	// a new level fills the energy
			a.RechargeTime = DateTime.Now;
			rewards.Add(new
			{
				LevelUp = new object[]
				{
					new { NewLevel = Int(after, "m_level") }, new { nh = a.NumHeroes - heroes }, new { nc = a.NumCurrency - vault },
					new { nf = a.NumFriends - friends }, new { ne = a.NumEnergy - energy }, new { ns = a.NumSocialCurrency - social }
				}
			});
		}
		rewards.Add(new { eb = a.Energy });
		rewards.Add(new { Time = a.RechargeTime.ToString(Server.TimeFormat) });

		// Fighting beside an ally's hero gives both players the social bonus (GameSettings m_SocialBonus, as the ally
		// cards show it), beside a suggested player's hero half of it; the ally's owner collects his in the inbox.
		int friendId = r.IntField("friendID", -2);
		if (friendId != -2)
		{
			int bonus = StaticData.Setting("m_SocialBonus");
			int points = Math.Max(0, Math.Min(friendId > 0 ? bonus : bonus / 2, a.NumSocialCurrency - a.Currency2));
			a.Currency2 += points;
			rewards.Add(new { socialCurrency = a.Currency2 });
			entries.Add(new { social = new object[] { new { earned = points } } });
			Ally ally = a.Allies.Find(x => x.Id == friendId);
			Account owner = ally == null ? null : Accounts.Find(ally.PlayerId);
			if (owner != null)
			{
				owner.TempCurrency2 += bonus;
			}
		}
		// A level-up sends the whole player row, where the game takes its new limits from.
		if (levelUp)
		{
			rewards.Add(new { PlayerData = Player.PlayerRow(a) });
		}
		return Server.Ok(entries.ToArray());
	}
}
