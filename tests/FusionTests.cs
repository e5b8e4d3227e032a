/*
 * Drives the barracks' inventory, fusion and evolution windows against the game server and checks
 * each result twice: on the server account, read through Server, and in the client's player data
 * and screen. OpenBarracks seeds the account between boot and guest login, so the login loads the
 * added Squires and cubes, and then it opens the inventory. PickTwoSquires carries on from there
 * into the evolution window. Several tests change the account while a window is open, so that the
 * server refuses the request and the client's handling of that refusal can be checked.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Shred, fuse and evolve heroes, from the town's barracks button.
public class FusionTests : IDisposable
{
	public void Dispose()
	{
		// xUnit calls Dispose after each test of this class, so no test inherits this one's server
		// setting or running host.
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		GameServerHost.Stop();
	}

	/// <summary>
	/// Looks up account 1 each time it is read; tests change its heroes, cubes and flags through
	/// it.
	/// </summary>
	static Account Server { get { return Accounts.Find(1); } }

	// Logs in as the first seeded account, given extra Squires (shredding and evolving must leave at least
	// as many heroes as unlocked camps), and opens the barracks.
	static void OpenBarracks(int squires, int cubes = 500)
	{
		// The account is changed only once the login window is up and before the guest button is
		// pressed, so the login picks up the seeded data.
		TestGame.Boot();
		TestGame.WaitFor("LoginWindow");
		for (int i = 0; i < squires; i++) Server.AddHero(101);
		Server.Currency1 = cubes;
		Server.QuestFlags["EvolutionUnlocked"] = 1;
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f), Device.Screen());
		Host.Run(1f);
		TestGame.Tap("CommonUI/m_barracksButton");
		// The expected count is three heroes plus the added Squires, out of 50: with 9 Squires it
		// reads 12 / 50.
		TestGame.WaitFor("InventoryWindow/m_inventoryCount  \"" + (3 + squires) + " / 50\"");
	}

	// From the first Squire's details to the evolution window with the second Squire picked.
	static void PickTwoSquires()
	{
		// The first Squire's details open the evolution, and the second Squire is picked as its
		// partner; the wait is on the attack value the window then shows.
		TestGame.Tap("0Squire");
		TestGame.Tap("HeroModificationWindow/m_bottomTween/m_evolveButton");
		TestGame.Tap("EvolutionResultsWindow/m_selectGO");
		TestGame.Tap("1Squire");
		TestGame.WaitFor("EvolutionResultsWindow/m_attack2  \"27\"");
	}

	[Fact]
	public void ShreddingTwoHeroesRemovesThemAndPaysTheirCubes()
	{
		OpenBarracks(9);
		// Dragging a hero down 400 marks it for shredding; with two marked the shred amount reads
		// 20.
		Assert.Equal("ok", Device.Execute("drag 1Squire 0 -400"));
		Assert.Equal("ok", Device.Execute("drag 2Squire 0 -400"));
		Assert.Contains("m_shredAmount  \"20\"", Device.Screen("InventoryWindow"));

		TestGame.Tap("InventoryWindow/m_shredSelectedGroup/ShredButton");
		Assert.Contains("m_message  \"Shred 2 heroes?\"", Device.Screen("ModalDialog"));
		TestGame.Tap("ModalDialog", "OnButton2");
		TestGame.WaitFor("ShredPopup/m_message  \"+20 Blue Cubes\"");
		// 12 heroes less the 2 shredded leave 10, and 500 cubes plus 20 make 520, on the server,
		// in the client and on screen.
		Assert.Equal(10, Server.Heroes.Count);
		Assert.Equal(520, Server.Currency1);
		Assert.Equal(10, BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count);
		Assert.Contains("InventoryWindow/m_inventoryCount  \"10 / 50\"", Device.Screen());
		Assert.Contains("m_blueCubes  \"520\"", Device.Screen("CommonUI"));
	}

	[Fact]
	public void FusingRaisesTheLevelAndTheShownStatsAndSpendsTheCubes()
	{
		OpenBarracks(0);
		TestGame.Tap("1Archer");
		TestGame.Tap("HeroModificationWindow/m_upgradeButton");
		TestGame.Tap("FusionWindow/m_addButton");
		TestGame.Tap("FusionWindow/m_addButton");
		string fusion = Device.Screen("FusionWindow");
		// Two presses of the add button bring the fusion's total cost to 40.
		Assert.Contains("m_totalCost  \"40\"", fusion);
		Assert.Contains("m_addedAttrVal0  \"+2\"", fusion);

		TestGame.Tap("FusionWindow/m_confirmButton");
		// The wait is on the server's hero with id 2 reaching level 2, and the extra second lets
		// the client take the answer before cubes are compared: 500 less 40 is 460.
		Assert.True(Host.RunUntil(() => Server.Heroes.Find(h => h.Id == 2).Level == 2, 5f));
		Host.Run(1f);
		Assert.Equal(460, Server.Currency1);
		Assert.Equal(460, BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes));

		TestGame.Tap("FusionWindow/m_homeButton");
		string details = Device.Screen("HeroModificationWindow");
		Assert.Contains("m_level  \"2/5\"", details);
		Assert.Contains("m_stats0  \"18/\"", details);
		Assert.Contains("m_stats1  \"78/\"", details);
	}

	// Closing a full window shows the one it covered: the fusion window, opened again from the hero's details (which
	// brought the barracks forward under them), closes to the details each time, and they close to the barracks.
	[Fact]
	public void ClosingTheFusionWindowShowsTheHerosDetailsItCovered()
	{
		OpenBarracks(0);
		TestGame.Tap("1Archer");
		// Runs twice, so the second open starts from the details the first close returned to; each
		// close must show the details and not the inventory.
		for (int i = 0; i < 2; i++)
		{
			TestGame.Tap("HeroModificationWindow/m_upgradeButton");
			Host.Run(1f);
			Assert.Equal("ok", Device.Execute("key escape"));
			TestGame.WaitFor("HeroModificationWindow/m_name  \"Archer\"");
			Assert.False(CWindowManager.Singleton.IsWindowOpen("InventoryWindow"));
		}
		Host.Run(1f);
		Assert.Equal("ok", Device.Execute("key escape"));
		TestGame.WaitFor("InventoryWindow/m_inventoryCount");
	}

	[Fact]
	public void EvolvingTwoSquiresGivesAKnight()
	{
		OpenBarracks(9);
		PickTwoSquires();
		// Dragging the slider up 300 confirms the evolution.
		Assert.Equal("ok", Device.Execute("drag EvolutionResultsWindow/m_slideDet 0 300"));
		TestGame.WaitFor("HeroModificationWindow/m_name  \"Knight\"");
		Assert.Contains("m_stats1  \"271/\"", Device.Screen("HeroModificationWindow"));	// as the evolution window promised
		Assert.False(CWindowManager.Singleton.IsWindowOpen("EvolutionResultsWindow"));
		Assert.Equal(0, Server.Currency1);
		// Two of the ten Squires are gone, leaving eight, and the Knight, definition 102, is last
		// in the server's list.
		Assert.Equal(new[] { 101, 103, 105, 101, 101, 101, 101, 101, 101, 101, 102 }, Server.Heroes.Select(h => h.DefId));
		// The client's selected hero must be the new Knight object itself, so the details shown
		// belong to it.
		Assert.Same(BridafenState.Singleton.m_currentSelectedHero, BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Find(h => h.m_defID == 102));
	}

	[Fact]
	public void EvolvingWithoutTheCubesIsRefusedAndTheGameResyncs()
	{
		OpenBarracks(9);
		PickTwoSquires();
		// The server's cubes drop to 100 after the window is open, so the client still offers the
		// evolution and the server refuses it.
		Server.Currency1 = 100;
		Assert.Equal("ok", Device.Execute("drag EvolutionResultsWindow/m_slideDet 0 300"));
		TestGame.WaitFor("ModalDialog/m_title  \"Syncing\"");
		// The server keeps all 12 heroes, and once synced the client holds 100 cubes and no
		// Knight.
		Assert.Equal(12, Server.Heroes.Count);
		Assert.True(Host.RunUntil(() => BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes) == 100, 10f));
		Assert.DoesNotContain(BridafenGlobalVariables.s_globalVariables.Player.m_heroes, h => h.m_defID == 102);

		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.Tap("CommonUI/m_barracksButton");
		TestGame.Tap("0Squire");
		TestGame.Tap("HeroModificationWindow/m_bottomTween/m_evolveButton");
		TestGame.Tap("EvolutionResultsWindow/m_selectGO");
		Assert.Contains("m_title  \"Select Heroes\"", Device.Screen("ModalDialog"));
	}

	[Fact]
	public void FusingBeyondTheAccountsCubesIsRefused()
	{
		// With 30 cubes the add button is disabled after a single add.
		OpenBarracks(0, 30);
		TestGame.Tap("1Archer");
		TestGame.Tap("HeroModificationWindow/m_upgradeButton");
		TestGame.Tap("FusionWindow/m_addButton");
		Assert.Contains("m_addButton  (button, disabled)", Device.Screen("FusionWindow"));

		// The server's cubes drop to 10 before confirming, so the server answers with status -90,
		// the hero stays at level 0 on both sides and the cubes stay at 10.
		Server.Currency1 = 10;
		TestGame.Tap("FusionWindow/m_confirmButton");
		Assert.True(Host.RunUntil(() => Host.Log.Any(l => l.Contains("\"status\":-90")), 5f));
		Assert.Equal(0, Server.Heroes.Find(h => h.Id == 2).Level);
		Assert.Equal(0, BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Find(h => h.m_id == 2).m_level);
		Assert.Equal(10, Server.Currency1);
	}

	[Fact]
	public void ShreddingAHeroTheServerNoLongerHasDropsIt()
	{
		OpenBarracks(9);
		Assert.Equal("ok", Device.Execute("drag 1Squire 0 -400"));
		// The one hero the drag marked is found through the inventory's checked state and then
		// deleted on the server only, so the client still asks to shred it.
		CHeroItem marked = BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Single(h => InventoryWindow.s_inventoryWindow.IsChecked(h));
		Server.Heroes.RemoveAll(h => h.Id == marked.m_id);

		TestGame.Tap("InventoryWindow/m_shredSelectedGroup/ShredButton");
		TestGame.Tap("ModalDialog", "OnButton2");
		// The refusal leaves the cubes at 500, and the client drops the hero the server no longer
		// has: 12 heroes less that one make 11.
		TestGame.WaitFor("ModalDialog/m_title  \"These heroes could not be shredded.\"");
		Assert.Equal(500, Server.Currency1);
		Assert.DoesNotContain(marked, BridafenGlobalVariables.s_globalVariables.Player.m_heroes);
		Assert.Equal(11, BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count);
	}
}
