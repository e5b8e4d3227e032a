// Stand-in for the game server's hero and deck scripts: the showcase hero, hero and minion decks, the collection.
using System;
using System.Collections.Generic;

public static class Heroes
{
	public static void Register()
	{
		Server.Route("SetMyHero.php", r => Accounts.Session(r, SetMyHero));
		Server.Route("SaveDeck.php", r => Accounts.Session(r, (q, a) => SaveDeck(q, a, a.HeroDecks, a.Heroes)));
		Server.Route("SaveMinionDeck.php", r => Accounts.Session(r, (q, a) => SaveDeck(q, a, a.MinionDecks, a.Minions)));
		Server.Route("GetCollection.php", r => Accounts.Session(r, GetCollection));
	}

	// The hero lent to friends: one the player owns.
	static object SetMyHero(Request r, Account a)
	{
		int hero = r.IntField("hero", -1);
		if (!a.Heroes.Exists(h => h.Id == hero))
		{
			return Server.Fail(-91);
		}
		a.SocialHero = hero;
		return Server.Ok();
	}

	// Saves a deck (deckID -1 or 0: a new one, within the player's deck count) of items the player owns; answers its DeckID.
	static object SaveDeck(Request r, Account a, List<Deck> decks, List<Item> items)
	{
		List<int> list = new List<int>();
		foreach (string id in r.Field("list").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int itemId;
			if (!int.TryParse(id, out itemId) || list.Contains(itemId))
			{
				return Server.Fail(-1000);
			}
			if (!items.Exists(i => i.Id == itemId))
			{
				return Server.Fail(-91);
			}
			list.Add(itemId);
		}
		int deckId = r.IntField("deckID", -1);
		Deck deck = decks.Find(d => d.Id == deckId);
		if (deck == null)
		{
			if (deckId > 0 || decks.Count >= a.DeckCount)
			{
				return Server.Fail(-1000);
			}
			deck = new Deck { Id = a.NewId() };
			decks.Add(deck);
		}
		deck.List = list;
		deck.Icon = r.IntField("icon");
		deck.Name = r.Field("name", deck.Name);
		return Server.Ok(new { DeckID = deck.Id });
	}

	static object GetCollection(Account a)
	{
		foreach (Item i in a.Heroes)
		{
			a.Collection = Player.SetBit(a.Collection, i.DefId);
		}
		return Server.Ok(new { collection = a.Collection });
	}
}
