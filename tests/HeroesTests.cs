/*
 * Drives the game through its barracks screens and checks both what the device screen shows and
 * what the test server's account holds. Most tests start from OpenHeroes. Cards reads card names
 * from the screen text, and ServerHeroDeck reads the first hero deck stored on the server for
 * account 1. Dispose clears BRIDAFEN_SERVER and stops the game server host after each test, so one
 * test's server does not carry into the next.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Heroes, minions, teams and the collection book, from the town's barracks button.
public class HeroesTests : IDisposable
{
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		GameServerHost.Stop();
	}

	static void OpenHeroes()
	{
		TestGame.LogIn();
		TestGame.Tap("CommonUI/m_barracksButton");
		// Waiting for the count to read 3 of 50 holds the test until the inventory has filled,
		// before any card is read or tapped.
		TestGame.WaitFor("InventoryWindow/m_inventoryCount  \"3 / 50\"");
	}

	// The names of the cards on the slide display, in their order.
	static string Cards(string window)
	{
		// Each card line holds "/m_name  " and then a quoted name; the text from the first quote,
		// with the quotes trimmed, is the name. For example, `.../m_name  "Archer"` gives Archer,
		// and the names are joined with commas in screen order.
		return string.Join(",", Device.Screen(window + "/m_slideDisplay").Split('\n')
			.Where(l => l.Contains("/m_name  ")).Select(l => l.Substring(l.IndexOf('"')).Trim('"')));
	}

	static Deck ServerHeroDeck()
	{
		// Account 1 is the account the guest login gets, as LoginTests asserts.
		return Accounts.Find(1).HeroDecks[0];
	}

	[Fact]
	public void InventoryListsTheHeroesAndTheDetailsShowTheirStats()
	{
		OpenHeroes();
		Assert.Equal("Frost Mage,Archer,Squire", Cards("InventoryWindow"));

		// A card's tap target is its position in the list followed by its name, so the first card,
		// Frost Mage, is "0Frost Mage".
		TestGame.Tap("0Frost Mage");
		string details = Device.Screen("HeroModificationWindow");
		Assert.Contains("m_name  \"Frost Mage\"", details);
		Assert.Contains("m_stats0  \"22/\"", details);
		Assert.Contains("m_stats1  \"60/\"", details);
		Assert.Contains("m_level  \"0/5\"", details);

		TestGame.Tap("HeroModificationWindow/m_toggleButton");
		// The toggle makes the shown hero the account's social hero on the server; the wait polls
		// the account for up to 5 seconds.
		Assert.True(Host.RunUntil(() => Accounts.Find(1).SocialHero == 3, 5f));

		// A drag of 200 to the left moves the details to the next card in inventory order, which
		// is Archer.
		Assert.Equal("ok", Device.Execute("drag HeroModificationWindow -200 0"));
		Host.Run(1f);
		Assert.Contains("m_name  \"Archer\"", Device.Screen("HeroModificationWindow"));
	}

	[Fact]
	public void SortByNameAndFilterOutMeleeAndFlyers()
	{
		OpenHeroes();
		TestGame.Tap("InventoryWindow/m_sortButtons/FilterButton");
		// With this sort toggle the three cards come out in alphabetical order.
		TestGame.Tap("InventoryWindow/m_filterPopup/m_sortToggles6");
		TestGame.Tap("InventoryWindow/m_filterPopup/CloseButton");
		Assert.Equal("Archer,Frost Mage,Squire", Cards("InventoryWindow"));

		TestGame.Tap("InventoryWindow/m_sortButtons/FilterButton");
		TestGame.Tap("InventoryWindow/m_filterPopup/m_filterToggles0");
		// These two filter toggles drop Squire and keep the other two in name order.
		TestGame.Tap("InventoryWindow/m_filterPopup/m_filterToggles2");
		TestGame.Tap("InventoryWindow/m_filterPopup/CloseButton");
		Assert.Equal("Archer,Frost Mage", Cards("InventoryWindow"));
	}

	[Fact]
	public void MinionInventoryAndDetails()
	{
		OpenHeroes();
		// The first top-left button switches from heroes to the minion inventory, which holds two
		// minions.
		TestGame.Tap("InventoryWindow/m_topLeftTween/m_buttons0");
		TestGame.WaitFor("MinionInventoryWindow/m_inventoryCount  \"2 / 50\"");
		Assert.Equal("Skeleton Archer,Goblin Runt", Cards("MinionInventoryWindow"));

		TestGame.Tap("1Goblin Runt");
		string details = Device.Screen("MinionModificationWindow");
		Assert.Contains("m_name  \"Goblin Runt\"", details);
		Assert.Contains("m_stats1  \"40/\"", details);		// its health
	}

	[Fact]
	public void DeckChangeIsSavedAndKeptAfterARestart()
	{
		OpenHeroes();
		TestGame.Tap("m_teamSelection/02Squire/m_notEmpty/RemoveButton");
		Assert.Equal("ok", Device.Execute("type m_teamSelection/m_teamName \"Vanguard\""));
		// The TeamNameChanged message on the team selection takes the typed name; the deck reaches
		// the server only once the home button is pressed.
		TestGame.Tap("InventoryWindow/m_teamSelection", "TeamNameChanged");
		TestGame.Tap("InventoryWindow/m_topLeftTween/m_homeButton");
		Assert.True(Host.RunUntil(() => ServerHeroDeck().Name == "Vanguard", 5f));
		Assert.Equal(new[] { 1, 2, 3 }, ServerHeroDeck().List.OrderBy(i => i));	// the world map shown again fills the empty camp

		// A restart on the same device and server.
		Game.Boot();
		TestGame.WaitFor("LoginWindow");
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		// The log line shows the server has loaded account 1 again; the extra 3 seconds let the
		// town come up before the barracks button is tapped.
		Assert.True(Host.RunUntil(() => Host.Log.Any(l => l.Contains("Loaded account 1")), 30f));
		Host.Run(3f);
		TestGame.Tap("CommonUI/m_barracksButton");
		Assert.Contains("m_teamItem/m_name  \"Vanguard\"", Device.Screen("InventoryWindow/m_teamSelection"));
		Assert.Equal(new[] { 1, 2, 3 }, ServerHeroDeck().List.OrderBy(i => i));
	}

	[Fact]
	public void AnEmptySlotTakesTheChosenHeroOnlyOnce()
	{
		OpenHeroes();
		// The client's own deck object is held, so its m_deckIDs show each change in place.
		CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0];
		TestGame.Tap("m_teamSelection/02Squire/m_notEmpty/RemoveButton");
		TestGame.Tap("m_teamSelection/99Empty/m_empty");
		TestGame.Tap("1Archer");
		// Choosing Archer for the empty slot leaves the IDs at 2 and 3 and opens no details
		// window, so that choice is not taken.
		Assert.Equal(new[] { 2, 3 }, deck.m_deckIDs);
		Assert.False(CWindowManager.Singleton.IsWindowOpen("HeroModificationWindow"));

		TestGame.Tap("m_teamSelection/99Empty/m_empty");
		TestGame.Tap("2Squire");
		// Squire, the removed hero, fills the slot and is appended as 1.
		Assert.Equal(new[] { 2, 3, 1 }, deck.m_deckIDs);
		Assert.Contains("m_teamSelection/02Squire/m_name  \"Squire\"", Device.Screen("InventoryWindow"));
	}

	[Fact]
	public void ServerRefusesADeckOfHeroesThePlayerDoesNotOwn()
	{
		OpenHeroes();
		CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0];
		// The account does not own hero 99, so the server refuses the saved deck.
		deck.AddToDeck(99);
		BridafenGameFlow.Singleton.SaveDeck(deck);
		Host.Run(2f);
		// Since the save was refused, m_needsSave stays set and the server's deck keeps 1, 2 and
		// 3.
		Assert.True(deck.m_needsSave);
		Assert.Equal(new[] { 1, 2, 3 }, ServerHeroDeck().List.OrderBy(i => i));
	}

	[Fact]
	public void CollectionBookCountsAndShowsTheLinesTheAccountOwns()
	{
		TestGame.LogIn();
		TestGame.Tap("m_campsContainer/Collection");
		string book = Device.Screen("CollectionWindow");
		Assert.Contains("Collection_0/m_title  \"Knights of the Vale\"", book);
		// Each row's counter shows how many of that collection line the account owns, out of the
		// line's size.
		Assert.Contains("Collection_0/m_numFound  \"1 of 8\"", book);
		Assert.Contains("Collection_1/m_numFound  \"1 of 4\"", book);
		Assert.Contains("m_ownedGrid/OwnedSquire/m_firstEvo/m_heroIcon  [Squire_Icon]", book);

		// The third button background pages the book on, so rows 1 and 2 are checked there.
		TestGame.Tap("CollectionWindow/m_buttonBGs2");
		book = Device.Screen("CollectionWindow");
		Assert.Contains("Collection_1/m_numFound  \"1 of 4\"", book);
		Assert.Contains("Collection_2/m_numFound  \"1 of 4\"", book);
	}

	// A hero or minion whose character data can't load (no definition) still ends its loading: a PvP start waits until
	// the opponent's camped ones stop loading.
	[Fact]
	public void AHeroOrMinionThatCannotLoadEndsItsLoading()
	{
		TestGame.LogIn();
		CActiveHeroItem hero = new CActiveHeroItem();
		// A definition ID of -1 matches no character data, so loading fails at once.
		hero.Hero = new CHeroItem { m_defID = -1 };
		CActiveMinionItem minion = new CActiveMinionItem();
		minion.MinionItem = new CMinionItem { m_defID = -1 };
		Assert.False(hero.m_loading);
		Assert.False(minion.m_loading);
	}
}
