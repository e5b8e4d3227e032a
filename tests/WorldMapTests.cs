using System;
using UnityEngine;
using Xunit;

// The world map's stage spots and locks, the level info window, starting a level.
public class WorldMapTests
{
	static Account Account()
	{
		return Accounts.Find(IMGameFace.m_account.PlayerID);
	}

	[Fact]
	public void TappingAStageAndAnAllyStartsTheLevel()
	{
		TestGame.LogIn();
		string map = Device.Screen();
		Assert.Contains("GameBoard/m_deckContainer/Stage0_4", map);
		Assert.DoesNotContain("Stage0_5", map);

		TestGame.StartFirstStage();
		TestGame.WaitFor("LoadingScreen");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"), 20f), Device.Screen());
		Assert.Equal("Map_00_03", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		Assert.Equal(17, Account().Energy);
	}

	// Back on the map after winning spot on Easy, as the end-battle menu leaves the board after a first win.
	static void ReturnAfterFirstEasyWin(RalveZo.MapSpot spot)
	{
		BridafenGameBoard gb = BridafenGameBoard.s_gameBoard;
		gb.m_currentMapSpot = spot;
		gb.m_levelID = 0;
		gb.m_positioningMode = eWorldMapPositioning.kPlayNext;
		BridafenGameboardUi.Singleton().m_wonLastFight = true;
		gb.LoadNewBoard("WorldMap");
	}

	static void WinEasy(RalveZo.MapSpot spot)
	{
		spot.m_winEasyFlag.SetBool(true);
		spot.m_winEasyFlag.SaveData();
	}

	[Fact]
	public void WinningTheProvincesLastEasyStageUnlocksMedium()
	{
		TestGame.LogIn();
		BridafenGameBoard gb = BridafenGameBoard.s_gameBoard;
		gb.m_mapSpots.ForEach(WinEasy);
		ReturnAfterFirstEasyWin(gb.m_mapSpots[14]);
		TestGame.WaitFor("Medium Unlocked!");
		TestGame.Tap("ModalDialog/m_button1");

		TestGame.Tap("Stage0_1/m_button");
		TestGame.WaitFor("LevelInfoWindow");
		string info = Device.Screen("LevelInfoWindow");
		Assert.Contains("m_difficulties1/m_button  (button)", info);
		Assert.Contains("m_difficulties2/m_button  (button, disabled)", info);
		Assert.Equal("LevelInfoWindow HardClicked is disabled", Device.Tap("LevelInfoWindow", "HardClicked"));
	}

	// A device's wins of the first stage on every difficulty (its flags, no scores on the server yet) reach the server as
	// the stage's score on each of its levels, and the furthest level as the map's progress.
	[Fact]
	public void TheDevicesHighScoresReachTheServerAsScoresOfTheirLevels()
	{
		TestGame.Boot(null, null);
		TestGame.WaitFor("LoginWindow");
		PlayerPrefs.SetString("MobageGuestId", "guest9");
		Account a = new Account { Id = 9, MobageId = "guest9", QuestFlags = new System.Collections.Generic.Dictionary<string, int> {
			{ "TutorialStep", 255 }, { "WinFlag_00_00_Easy", 1 }, { "WinFlag_00_00_Med", 1 }, { "WinFlag_00_00_Hard", 1 }, { "HighScore_00_00", (5000 << 3) | 7 } } };
		Accounts.All.Add(a);
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => a.HighScores.Count > 0, 30f), Device.Screen());
		Assert.Equal(5000, a.HighScores["1"]);
		Assert.Equal(5000, a.HighScores["3"]);
		Assert.Equal(3, a.MapProgress);
	}

	[Fact]
	public void NoEnergyOnTheServerRefusesTheStartAndOffersTheStore()
	{
		TestGame.LogIn();
		Account().Energy = 0;

		TestGame.StartFirstStage();
		TestGame.WaitFor("Out of Energy");
		Assert.Equal(0, Account().Energy);
		Assert.False(CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"));
		TestGame.Tap("ModalDialog", "OnButton2");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("StoreWindow"), 5f), Device.Screen());
	}
}
