/*
 * Drives the logged-in town through taps and checks both the screen dump and the server-side
 * account. Each test logs in through LogInToTown, then reads camps and building flags straight off
 * the live game board by node name. The tests that switch phones reboot the game on a new device
 * folder and check that camp state comes back from the server account with id 1.
 */
using System;
using UnityEngine;
using Xunit;

// The town's buildings and camps, the castle and the vault.
public class TownTests
{
	/// <summary>
	/// Find returns null for an unknown node name, so a misspelt camp throws on m_camp instead of
	/// returning null.
	/// </summary>
	static Camp FindCamp(string name)
	{
		return BridafenGameBoard.s_gameBoard.m_campSpots.Find(cs => cs.m_nodeName == name).m_camp;
	}

	/// <summary>
	/// Returns the building's own flag object, so SetByte on it changes what the next tap on that
	/// building sees.
	/// </summary>
	static EngineData.QuestFlagData TownFlag(string name)
	{
		return BridafenGameBoard.s_gameBoard.m_buildings.Find(b => b.m_nodeName == name).m_buildingFlag;
	}

	static void LogInToTown()
	{
		TestGame.LogIn();
		// Once Camp1 shows, the town board has loaded its camp spots, so FindCamp works from here
		// on.
		TestGame.WaitFor("m_campsContainer/Camp1");
	}

	[Fact]
	public void TheTownShowsItsBuildingsAndCampsAndACampTapOpensTheHeroes()
	{
		LogInToTown();
		string screen = Device.Screen("m_campsContainer");
		foreach (string name in new[] { "Castle", "Barracks", "Vault", "Recruiter", "Collection", "AllyCamp" })
			Assert.Contains("m_campsContainer/" + name, screen);
		Assert.DoesNotContain("News/m_exclamationSprite", screen);		// no news, no alert

		TestGame.Tap("Camp1", "CampClicked");
		TestGame.WaitFor("InventoryWindow/m_slideDisplay/2Squire");
		Assert.Same(FindCamp("Camp1"), BridafenState.Singleton.m_lastSelectedCamp);
		Assert.DoesNotContain(Host.Log, l => l.Contains("{\"status\":-91}"));   // empty camps put no hero -1 in a deck
	}

	[Fact]
	public void ABuildingOpensFromLevelOneOnAndOtherwiseSaysItIsLocked()
	{
		LogInToTown();
		Assert.Same(BridafenGlobalVariables.s_globalVariables.GetBuildingFlag(RalveZo.Building.BuildingType.kCastle), TownFlag("Castle"));
		TownFlag("Castle").SetByte(0x80);   // an alert, but level 0
		TestGame.Tap("m_campsContainer/Castle");
		Assert.Contains("The castle unlocks as you play.", Device.Screen("BuildingClosedWindow"));
		Assert.DoesNotContain("CastleWindow", Device.Screen());
		// Tapping the fallthrough collider closes the open popup before the next building is
		// tapped.
		TestGame.Tap("m_fallthroughCollider");

		// 0x81 is the alert bit 0x80 plus 1; with it the same tap opens the CastleWindow instead
		// of the locked notice.
		TownFlag("Castle").SetByte(0x81);
		TestGame.Tap("m_campsContainer/Castle");
		string castle = Device.Screen("CastleWindow");
		Assert.Contains("m_playerLevel  \"1\"", castle);
		Assert.Contains("m_xp  \"0 / 100\"", castle);
		Assert.Contains("m_numHeroes  \"3/50\"", castle);
		Assert.Contains("m_numCubes  \"2,000\"", castle);
		TestGame.Tap("m_fallthroughCollider");

		TestGame.Tap("m_campsContainer/Vault");
		string vault = Device.Screen("VaultPopup");
		Assert.Contains("m_currentCubes  \"500 / 2,000\"", vault);
		Assert.Contains("m_nextUpgrade  \"Level 2\"", vault);
		Assert.Contains("m_nextMax  \"2,500\"", vault);
	}

	[Fact]
	public void AHeroPutInACampComesBackOnAnotherPhoneUntilTakenOut()
	{
		LogInToTown();
		TestGame.Tap("Camp1", "CampClicked");
		TestGame.Tap("2Squire", "Clicked");
		TestGame.Tap("HeroModificationWindow", "CampClicked");
		Assert.True(Host.RunUntil(() => FindCamp("Camp1").Hero != null, 5f));
		TestGame.Tap("HeroModificationWindow/m_topLeftTween/m_homeButton");
		TestGame.Tap("InventoryWindow/m_topLeftTween/m_homeButton");	// the town shows again
		Assert.Contains("[Squire_Idle]", Device.Screen("m_deckContainer"));

		// the same player on another phone: the camp comes back from his account
		string guest = PlayerPrefs.GetString("MobageGuestId");
		Environment.SetEnvironmentVariable("BRIDAFEN_DEVICE", Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE") + "-2");
		Game.Boot();
		TestGame.WaitFor("LoginWindow");
		PlayerPrefs.SetString("MobageGuestId", guest);
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		TestGame.WaitFor("m_campsContainer/Camp1");
		Assert.True(Host.RunUntil(() => FindCamp("Camp1").Hero != null, 5f));
		Assert.Equal("Squire", FindCamp("Camp1").Hero.m_data.m_name);
		Assert.Null(FindCamp("Camp2").Hero);
		TestGame.Tap("Camp1", "CampClicked");		// its details, camped in the deck the camps fill
		Assert.Contains("m_uncampButton", Device.Screen("HeroModificationWindow"));
		Assert.DoesNotContain("m_campButton", Device.Screen("HeroModificationWindow"));
		TestGame.Tap("HeroModificationWindow/m_topLeftTween/m_homeButton");

		TestGame.Tap("Camp1", "RemoveClicked");
		Assert.Null(FindCamp("Camp1").Hero);
		// The removal must also reach the server: account 1's Town_Camp1Hero flag drops to 0.
		Assert.True(Host.RunUntil(() => Accounts.Find(1).QuestFlags["Town_Camp1Hero"] == 0, 5f));
	}

	// The same player logs in again on another phone; the town loads.
	static void LogInAgain()
	{
		// Each call appends another "-2", so a second call gets a fresh folder again. The Facebook
		// user set by TestGame.Boot stays in the environment, and the guest login reaches the same
		// seeded account through it.
		Environment.SetEnvironmentVariable("BRIDAFEN_DEVICE", Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE") + "-2");
		Game.Boot();
		TestGame.WaitFor("LoginWindow");
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		TestGame.WaitFor("m_campsContainer/Camp1");
	}

	// The deck the server holds after the player's own (the town's camp deck).
	static string CampDeck()
	{
		// Deck 0 is the player's own, so the camp deck is index 1. Two camped heroes with ids 1
		// and 2 give "1,2", and with no second deck the result is "".
		return Accounts.Find(1).HeroDecks.Count > 1 ? string.Join(",", Accounts.Find(1).HeroDecks[1].List) : "";
	}

	[Fact]
	public void AtEachLoadTheCampDeckHoldsExactlyTheCampsHeroes()
	{
		LogInToTown();
		foreach (string[] camp in new[] { new[] { "Camp1", "2Squire" }, new[] { "Camp2", "1Archer" } })
		{
			TestGame.Tap(camp[0], "CampClicked");
			TestGame.Tap(camp[1], "Clicked");
			TestGame.Tap("HeroModificationWindow", "CampClicked");
			Assert.True(Host.RunUntil(() => FindCamp(camp[0]).Hero != null, 5f));
			TestGame.Tap("HeroModificationWindow/m_topLeftTween/m_homeButton");
			TestGame.Tap("InventoryWindow/m_topLeftTween/m_homeButton");
		}
		LogInAgain();	// the load saves the camps' deck
		// CampDeck() in the message runs after RunUntil returns, so a failure shows the deck as it
		// ended.
		Assert.True(Host.RunUntil(() => CampDeck() == "1,2", 5f), CampDeck());

		// Only Camp2 is emptied, so the reloaded deck should keep just the remaining hero's id.
		TestGame.Tap("Camp2", "RemoveClicked");	// the Archer leaves his camp
		LogInAgain();
		Assert.True(Host.RunUntil(() => CampDeck() == "1", 5f), CampDeck());
	}
}
