// Stand-in for the game server's player scripts: the player's record, heroes, minions, decks and friends (GetPlayer.php, GetSocial.php).
using System;
using System.Collections.Generic;
using System.Text.Json;

// A hero or minion the player owns.
public class Item
{
	public int Id { get; set; }
	public int DefId { get; set; }
	public int Level { get; set; }
	public bool New { get; set; }
	// An evolved hero's share of its parents' stats, in hundredths of a point: each parent's stat times its percentage.
	public double BonusAttack { get; set; }
	public double BonusHealth { get; set; }
	public double BonusSpeed { get; set; }
}

public class Deck
{
	public int Id { get; set; }
	public string Name { get; set; } = "Deck 1";
	public int Icon { get; set; }
	public List<int> List { get; set; } = new List<int>();
}

// A friendship (the same Id on both sides) or an invitation received (Id, from PlayerId).
public class Ally
{
	public int Id { get; set; }
	public int PlayerId { get; set; }
	public DateTime? LastUsed { get; set; }
}

public class Gotcha
{
	public int Id { get; set; }
	public int Num { get; set; }
	public int HeroLootId { get; set; }
	public int DisplayId { get; set; }
}

// A message in the inbox holding a reward.
public class RewardMsg
{
	public int Id { get; set; }
	public string Title { get; set; } = string.Empty;
	public string Description { get; set; } = string.Empty;
	public DateTime Time { get; set; } = DateTime.Now;
	public int Length { get; set; }
	public int RewardId { get; set; }
	public int Num { get; set; }
}

// The player's data; a new account starts with these.
public partial class Account
{
	public int Xp { get; set; }
	public int Currency1 { get; set; } = 500;			// blue cubes
	public int Currency2 { get; set; } = 100;			// social cubes
	public int PremiumCurrency { get; set; }
	public int SummoningCurrency { get; set; }
	public int TempCurrency2 { get; set; }
	public int NumCurrency { get; set; }				// vault size
	public int NumSocialCurrency { get; set; }
	public int NumHeroes { get; set; }
	public int NumMinions { get; set; } = 50;
	public int NumFriends { get; set; }
	public int NumEnergy { get; set; }
	public int NumPVPEnergy { get; set; } = 5;
	public int Energy { get; set; }					// counted at RechargeTime
	public DateTime RechargeTime { get; set; } = DateTime.Now;
	public int PvpEnergy { get; set; } = 5;
	public DateTime PvpRechargeTime { get; set; } = DateTime.Now;
	public int DeckCount { get; set; } = 3;
	public int MapProgress { get; set; }
	public string CurrentMap { get; set; } = "WorldMap";
	public int SocialHero { get; set; }					// the hero lent to friends
	public string Collection { get; set; } = string.Empty;			// hex, bit key-1 for each hero ever owned
	public string MinionCollection { get; set; } = string.Empty;
	public string Achievements { get; set; } = string.Empty;
	public List<Item> Heroes { get; set; } = new List<Item> { new Item { Id = 1, DefId = 1 }, new Item { Id = 2, DefId = 17 } };	// the tutorial's heroes
	public List<Item> Minions { get; set; } = new List<Item> { new Item { Id = 4, DefId = 201 }, new Item { Id = 5, DefId = 203 } };
	public List<Deck> HeroDecks { get; set; } = new List<Deck> { new Deck { Id = 1, List = new List<int>() } };
	public List<Deck> MinionDecks { get; set; } = new List<Deck> { new Deck { Id = 2, List = new List<int> { 4, 5 } } };
	public List<Gotcha> Gotchas { get; set; } = new List<Gotcha>();
	public List<RewardMsg> Rewards { get; set; } = new List<RewardMsg>();
	public List<Ally> Allies { get; set; } = new List<Ally>();
	public List<Ally> Invitations { get; set; } = new List<Ally>();

	// A new account has the limits of the XP table's first level.
	public Account()
	{
		AddLevels(0, 1);
		Energy = NumEnergy;
	}

	// Adds what each level after from up to to brings (the XP table's row of a level holds what reaching it adds, as
	// CastleWindow reads it); the limits of the first level are its row.
	public void AddLevels(int from, int to)
	{
		foreach (JsonElement row in StaticData.Table("XP"))
		{
			int level = StaticData.Int(row, "m_level");
			if (level > from && level <= to)
			{
				NumHeroes += StaticData.Int(row, "m_numHeroes");
				NumCurrency += StaticData.Int(row, "m_numCubes");
				NumFriends += StaticData.Int(row, "m_numFriends");
				NumEnergy += StaticData.Int(row, "m_energy");
				NumSocialCurrency += StaticData.Int(row, "m_numSocialCubes");
			}
		}
	}

	// A new id for a hero, minion, deck, gotcha or message: ids are the database's, one series for all accounts.
	public int NewId()
	{
		int id = 0;
		foreach (Account a in Accounts.All)
		{
			foreach (Item i in a.Heroes) id = Math.Max(id, i.Id);
			foreach (Item i in a.Minions) id = Math.Max(id, i.Id);
			foreach (Deck d in a.HeroDecks) id = Math.Max(id, d.Id);
			foreach (Deck d in a.MinionDecks) id = Math.Max(id, d.Id);
			foreach (Gotcha g in a.Gotchas) id = Math.Max(id, g.Id);
			foreach (RewardMsg m in a.Rewards) id = Math.Max(id, m.Id);
		}
		return id + 1;
	}

	public Item AddHero(int defId, int level = 0)
	{
		string collection = Player.SetBit(Collection, defId);
		Item item = new Item { Id = NewId(), DefId = defId, Level = level, New = collection != Collection };	// new: never owned before
		Heroes.Add(item);
		Collection = collection;
		return item;
	}

	public Item AddMinion(int defId, int level = 0)
	{
		string collection = Player.SetBit(MinionCollection, defId);
		Item item = new Item { Id = NewId(), DefId = defId, Level = level, New = collection != MinionCollection };
		Minions.Add(item);
		MinionCollection = collection;
		return item;
	}
}

public static class Player
{
	public static void Register()
	{
		Server.Route("GetPlayer.php", r => Accounts.Session(r, a => Server.Ok(PlayerTables(a))));
		Server.Route("GetSocial.php", r => Accounts.Session(r, a => Server.Ok(SocialTables(a))));
	}

	// The player's own tables, as PlayerDatatableManager reads them: {"PlayerData": [row]}, {"Heroes": [...]}, ...
	public static object[] PlayerTables(Account a)
	{
		foreach (Item i in a.Heroes) a.Collection = SetBit(a.Collection, i.DefId);
		foreach (Item i in a.Minions) a.MinionCollection = SetBit(a.MinionCollection, i.DefId);
		List<object> heroDecks = new List<object>();
		List<object> minionDecks = new List<object>();
		List<object> gotchas = new List<object>();
		List<object> rewards = new List<object>();
		foreach (Deck d in a.HeroDecks) heroDecks.Add(DeckRow(a, d));
		foreach (Deck d in a.MinionDecks) minionDecks.Add(DeckRow(a, d));
		foreach (Gotcha g in a.Gotchas) gotchas.Add(new { m_id = g.Id, ID = g.Id, num = g.Num, heroLootID = g.HeroLootId, displayID = g.DisplayId });
		foreach (RewardMsg m in a.Rewards) rewards.Add(new { id = m.Id, title = m.Title, description = m.Description, time = m.Time.ToString(Server.TimeFormat), length = m.Length, rewardID = m.RewardId, num = m.Num });
		return new object[]
		{
			new { PlayerData = new object[] { PlayerRow(a) } },
			new { Heroes = a.Heroes.ConvertAll(ItemRow) },
			new { Minions = a.Minions.ConvertAll(ItemRow) },
			new { HeroDecks = heroDecks },
			new { MinionDecks = minionDecks },
			new { GotchaTable = gotchas },
			new { RewardTable = rewards },
			new { QuestFlags = new object[] { a.QuestFlags } }
		};
	}

	// The player's friends (each with the hero he lends), the invitations he received and those he sent.
	public static object[] SocialTables(Account a)
	{
		List<object> friends = new List<object>();
		List<object> invitations = new List<object>();
		List<object> requests = new List<object>();
		foreach (Ally f in a.Allies)
		{
			Account other = Accounts.Find(f.PlayerId);
			if (other != null) friends.Add(SocialRow(other, f));
		}
		foreach (Ally inv in a.Invitations)
		{
			Account other = Accounts.Find(inv.PlayerId);
			if (other != null) invitations.Add(SocialRow(other, inv));
		}
		foreach (Account other in Accounts.All)
		{
			Ally inv = other.Invitations.Find(i => i.PlayerId == a.Id);
			if (inv != null) requests.Add(new { id = inv.Id, playerid = other.Id });
		}
		return new object[] { new { Friends = friends }, new { Invitations = invitations }, new { Requests = requests } };
	}

	public static object PlayerRow(Account a)
	{
		return new
		{
			id = a.Id,
			currency1 = a.Currency1,
			currency2 = a.Currency2,
			premiumCurrency = a.PremiumCurrency,
			summoningCurrency = a.SummoningCurrency,
			tempCurrency2 = a.TempCurrency2,
			numCurrency = a.NumCurrency,
			numSocialCurrency = a.NumSocialCurrency,
			numHeroes = a.NumHeroes,
			numMinions = a.NumMinions,
			numFriends = a.NumFriends,
			numEnergy = a.NumEnergy,
			numPVPEnergy = a.NumPVPEnergy,
			energy = a.Energy,
			rechargeTime = a.RechargeTime.ToString(Server.TimeFormat),
			pvpEnergy = a.PvpEnergy,
			pvpRechargeTime = a.PvpRechargeTime.ToString(Server.TimeFormat),
			xp = a.Xp,
			hero = a.SocialHero,
			deckCnt = a.DeckCount,
			mapProgress = a.MapProgress,
			currentMap = a.CurrentMap,
			collection = a.Collection,
			minioncollection = a.MinionCollection,
			achievements = a.Achievements,
			news = a.NewsRead.ToString(Server.TimeFormat)
		};
	}

	// A hero or minion row (CHeroItem, CMinionItem).
	public static object ItemRow(Item i)
	{
		return new { id = i.Id, defID = i.DefId, level = i.Level, newHero = i.New, newMinion = i.New, bonusAttack = i.BonusAttack, bonusHealth = i.BonusHealth, bonusSpeed = i.BonusSpeed };
	}

	static object DeckRow(Account a, Deck d)
	{
		return new { id = d.Id, deckID = d.Id, playerID = a.Id, deckName = d.Name, icon = d.Icon, deckList = string.Join(",", d.List) };
	}

	// Another player as a friend or inviter (CSocialItem): his lent hero, friendID the friendship or invitation.
	public static object SocialRow(Account other, Ally link)
	{
		Item hero = other.Heroes.Find(h => h.Id == other.SocialHero) ?? (other.Heroes.Count > 0 ? other.Heroes[0] : new Item());
		return new
		{
			id = hero.Id,
			defID = hero.DefId,
			level = hero.Level,
			playerid = other.Id,
			friendID = link.Id,
			displayName = other.DisplayName,
			playerxp = other.Xp,
			login = other.m_login.ToString(Server.TimeFormat),
			lastUsed = link.LastUsed.HasValue ? link.LastUsed.Value.ToString(Server.TimeFormat) : null
		};
	}

	// Sets bit key-1 (most significant first) of a hex bit string, as CPlayer.GetCollection reads it.
	public static string SetBit(string hex, int key)
	{
		if (key <= 0)
		{
			return hex;
		}
		int idx = key - 1;
		byte[] bytes = Convert.FromHexString(hex ?? string.Empty);
		if (bytes.Length <= idx / 8)
		{
			Array.Resize(ref bytes, idx / 8 + 1);
		}
		bytes[idx / 8] |= (byte)(1 << (7 - idx % 8));
		return Convert.ToHexString(bytes).ToLowerInvariant();
	}
}
