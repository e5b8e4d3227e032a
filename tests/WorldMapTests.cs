using System;
using UnityEngine;
using Xunit;

// Jobs 6 and 7: the world map's stage spots and locks, the level info window, starting a level.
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
