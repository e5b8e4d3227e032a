// Stand-in for the game server's store and recruiter scripts and for the Mobage bank the Mobage SDK stand-in asks (balance, items, transactions, gift codes).
using System;
using System.Collections.Generic;
using System.Text.Json;

public partial class Account
{
	public DateTime FourX { get; set; }			// the 4x speed subscription runs until then
}

public static class Store
{
	// An item of the Mobage bank; Reward gives it to the account and answers what the game reads (GetPurchase).
	class BankItem
	{
		public string Id, Name, Description, Image;
		public int Price;
		public string CashPrice;				// set for the premium currency sold for money
		public Func<Account, object[]> Reward;
	}

	class Txn
	{
		public string Id;
		public int AccountId;
		public BankItem Item;
		public string State = "new";
	}

	const string c_images = "https://images.example/store/";
	static readonly byte[] s_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

	static readonly List<BankItem> s_items = new List<BankItem>
	{
		new BankItem { Id = "asc.100", Name = "100 Gold Cubes", Description = "A handful of gold cubes", Image = "gold100", Price = 100, CashPrice = "0.99" },
		new BankItem { Id = "asc.550", Name = "550 Gold Cubes", Description = "A bag of gold cubes", Image = "gold550", Price = 550, CashPrice = "4.99" },
		new BankItem { Id = "store.energy", Name = "Energy Refill", Description = "Fills your energy", Image = "energy", Price = 10, Reward = a =>
			{
				a.Energy = a.NumEnergy;
				a.RechargeTime = DateTime.Now;
				return new object[] { new { energy = a.Energy } };
			} },
		new BankItem { Id = "store.pvpenergy", Name = "Duels Energy Refill", Description = "Fills your duels energy", Image = "pvpenergy", Price = 10, Reward = a =>
			{
				a.PvpEnergy = a.NumPVPEnergy;
				a.PvpRechargeTime = DateTime.Now;
				return new object[] { new { pvpEnergy = a.PvpEnergy } };
			} },
		new BankItem { Id = "store.bluecubes", Name = "1000 Blue Cubes", Description = "Blue cubes for fusing", Image = "bluecubes", Price = 15, Reward = a =>
			{
				int cubes = Math.Min(1000, Math.Max(0, a.NumCurrency - a.Currency1));
				a.Currency1 += cubes;
				return new object[] { new { Cubes = cubes } };
			} },
		new BankItem { Id = "store.slots", Name = "10 Hero Slots", Description = "Room for 10 more heroes", Image = "slots", Price = 20, Reward = a =>
			{
				a.NumHeroes += 10;
				return new object[] { new { numHeroes = 10 } };
			} },
		new BankItem { Id = "store.vault", Name = "Vault Upgrade", Description = "Holds 500 more blue cubes", Image = "vault", Price = 20, Reward = a =>
			{
				a.NumCurrency += 500;
				return new object[] { new { numCurrency = 500 } };
			} },
		new BankItem { Id = "store.4x", Name = "4x Speed, 30 days", Description = "Battles at 4x speed", Image = "speed4x", Price = 50, Reward = a =>
			{
				a.FourX = (a.FourX > DateTime.Now ? a.FourX : DateTime.Now).AddDays(30);
				return new object[] { new Dictionary<string, object> { { "4x", a.FourX.ToString(Server.TimeFormat) } } };
			} },
		new BankItem { Id = "gacha.gold", Name = "Gold Recruit", Description = "{\"desc\":\"A hero of the highest rarity\",\"minR\":2,\"maxR\":2}", Image = "goldrecruit", Price = 30, Reward = a => new object[] { new { rewards = new object[] { Recruit(a, 2, 2) } }, new { collection = a.Collection } } },
	};

	static readonly Dictionary<string, Txn> s_transactions = new Dictionary<string, Txn>();
	static Random s_random;

	public static void Register()
	{
		s_transactions.Clear();
		s_random = new Random(1);
		Server.Route("MobageBalance.php", r => Bank(r, a => new { balance = a.PremiumCurrency }));
		Server.Route("MobageItems.php", r => Bank(r, a => new { items = Items(r.Field("ids")) }));
		Server.Route("MobageTransaction.php", r => Bank(r, a => MoveTransaction(a, r.Field("id"), r.Field("state"))));
		Server.Route("NewTransaction.php", r => Accounts.Session(r, a => NewTransaction(a, r.Field("transID"))));
		Server.Route("Transaction.php", r => Accounts.Session(r, a => CloseTransaction(a, r.Field("transID"))));
		Server.Route("ClaimRecruiter.php", r => Accounts.Session(r, a => ClaimRecruiter(a, r.Field("recruiterID"))));
		Server.Route("/store/", r => s_png);
		Server.Route("/recruiter/", r => s_png);
	}

	// The bank answers plain JSON for the Mobage user of "mid", or {"error": ...}.
	static object Bank(Request r, Func<Account, object> answer)
	{
		Account a = Accounts.FindByMobageId(r.Field("mid"));
		return a == null ? new { error = "Unknown Mobage user " + r.Field("mid") } : answer(a);
	}

	static object Error(string message)
	{
		return new { error = message };
	}

	// ids: the items asked for, in that order (unknown ones left out); none: the premium currency on sale for money.
	static List<object> Items(string ids)
	{
		List<object> items = new List<object>();
		foreach (BankItem item in s_items)
		{
			if (ids.Length == 0 && item.CashPrice != null)
			{
				items.Add(ItemJson(item));
			}
		}
		foreach (string id in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			BankItem item = s_items.Find(i => i.Id == id && i.CashPrice == null);
			if (item != null)
			{
				items.Add(ItemJson(item));
			}
		}
		return items;
	}

	static object ItemJson(BankItem item)
	{
		bool cash = item.CashPrice != null;
		return new
		{
			id = item.Id,
			name = item.Name,
			price = item.Price,
			longDescription = item.Description,
			imageUrl = c_images + item.Image + ".png",
			originPrice = cash ? item.CashPrice : string.Empty,
			originPriceLabel = cash ? "$" + item.CashPrice : string.Empty,
			originCurrencyLabel = cash ? "USD" : string.Empty,
			currency = cash ? "USD" : "Gold Cubes",
			itemForCash = cash
		};
	}

	static object TxnJson(Txn t)
	{
		return new { id = t.Id, state = t.State, items = new object[] { new { item = new { id = t.Item.Id, name = t.Item.Name, price = t.Item.Price }, quantity = 1 } } };
	}

	// The game opens a transaction for an item sold for premium currency: {"items":[{"item":{"id":...}}],"state":"new"}.
	static object NewTransaction(Account a, string json)
	{
		string id = null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				id = doc.RootElement.GetProperty("items")[0].GetProperty("item").GetProperty("id").GetString();
			}
		}
		catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is IndexOutOfRangeException)
		{
		}
		BankItem item = s_items.Find(i => i.Id == id && i.CashPrice == null);
		if (item == null)
		{
			return Server.Fail(-1000);
		}
		Txn t = new Txn { Id = "T" + (s_transactions.Count + 1), AccountId = a.Id, Item = item };
		s_transactions[t.Id] = t;
		return Server.Ok(new { response = JsonSerializer.Serialize(new { id = t.Id }) });
	}

	// The player authorizes (when his balance covers the price) or cancels his open transaction; no state: read it.
	static object MoveTransaction(Account a, string id, string state)
	{
		Txn t;
		if (!s_transactions.TryGetValue(id, out t) || t.AccountId != a.Id)
		{
			return Error("No transaction " + id);
		}
		if (state == "authorized")
		{
			if (t.State != "new")
			{
				return Error("Transaction " + id + " is " + t.State);
			}
			if (a.PremiumCurrency < t.Item.Price)
			{
				return Error("Insufficient balance");
			}
			t.State = state;
		}
		else if (state == "canceled")
		{
			if (t.State != "new" && t.State != "authorized")
			{
				return Error("Transaction " + id + " is " + t.State);
			}
			t.State = state;
		}
		else if (state.Length > 0)
		{
			return Error("Unknown state " + state);
		}
		return TxnJson(t);
	}

	// The game server closes an authorized transaction: the price is debited and the item given.
	static object CloseTransaction(Account a, string id)
	{
		Txn t;
		if (!s_transactions.TryGetValue(id, out t) || t.AccountId != a.Id || t.State != "authorized")
		{
			return Server.Fail(-1000);
		}
		if (a.PremiumCurrency < t.Item.Price)
		{
			return Server.Fail(-200);
		}
		a.PremiumCurrency -= t.Item.Price;
		t.State = "closed";
		List<object> answer = new List<object>(t.Item.Reward(a));
		answer.Add(new { premiumBal = a.PremiumCurrency });
		return Server.Ok(answer.ToArray());
	}

	// The tutorial's summon (RecruiterWindow.c_tutorialGachaId) calls the barbarian that its next steps camp (hero 5).
	const string c_tutorialRecruiter = "9999";
	const int c_tutorialHero = 5;

	// A recruiter of the RecruiterTable: its cost in social, summon or premium cubes buys a hero of its rarities.
	static object ClaimRecruiter(Account a, string recruiterId)
	{
		JsonElement? row = null;
		foreach (JsonElement r in StaticData.Table("RecruiterTable"))
		{
			if (r.GetProperty("ID").GetString() == recruiterId)
			{
				row = r;
			}
		}
		if (row == null)
		{
			return Server.Fail(-1000);
		}
		int cost = row.Value.GetProperty("m_cost").GetInt32();
		int type = row.Value.GetProperty("m_costType").GetInt32();
		int balance = type == 2 ? a.Currency2 : type == 3 ? a.SummoningCurrency : a.PremiumCurrency;
		if (balance < cost)
		{
			return Server.Fail(-200);
		}
		balance -= cost;
		object paid;
		if (type == 2)
		{
			a.Currency2 = balance;
			paid = new { socialBal = balance };
		}
		else if (type == 3)
		{
			a.SummoningCurrency = balance;
			paid = new { summonBal = balance };
		}
		else
		{
			a.PremiumCurrency = balance;
			paid = new { premiumBal = balance };
		}
		object hero = recruiterId == c_tutorialRecruiter ? HeroReward(a.AddHero(c_tutorialHero))
			: Recruit(a, row.Value.GetProperty("m_minRarity").GetInt32(), row.Value.GetProperty("m_maxRarity").GetInt32());
		return Server.Ok(new { rewards = new object[] { hero, paid } }, new { collection = a.Collection });
	}

	// A hero of a rarity in [minR, maxR] (first evolution) joins the account: the reward {"Heroes":[row]}.
	static object Recruit(Account a, int minR, int maxR)
	{
		List<int> keys = new List<int>();
		foreach (JsonElement hero in StaticData.Table("HeroDefs"))
		{
			int rarity = hero.GetProperty("m_rarity").GetInt32();
			if (rarity >= minR && rarity <= maxR && hero.GetProperty("m_evolution").GetInt32() == 1)
			{
				keys.Add(hero.GetProperty("key").GetInt32());
			}
		}
		return HeroReward(a.AddHero(keys[s_random.Next(keys.Count)]));
	}

	static object HeroReward(Item item)
	{
		return new { Heroes = new object[] { Player.ItemRow(item) } };
	}
}
