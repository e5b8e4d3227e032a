/*
 * Drives the client through the live event and checks the result on the server account and on
 * screen. The tests open the event window from the town's event tower or event camp, list the
 * event's levels and start the first level beside an offered ally. OpenEventLevels expects the
 * list step to follow the camp tap, and PlayFirstEventLevel expects that level list to be on
 * screen already.
 */
using System;
using UnityEngine;
using Xunit;

// The live event window and the endless dungeon's levels.
public class EventsTests
{
	static Account Account()
	{
		// Looks up the server-side account by the player ID the client holds, so the assertions
		// read what the server stored rather than the client's copy.
		return Accounts.Find(IMGameFace.m_account.PlayerID);
	}

	// From the town's event camp to the event's level list.
	static void OpenEventLevels()
	{
		TestGame.Tap("EventCamp", "CampClicked");
		// Waiting for the points label to read 0 means this helper assumes an account with no
		// score for the event yet.
		TestGame.WaitFor("EventWindow/m_eventPointsLabel  \"0\"");
		TestGame.Tap("EventWindow/m_buttons/LevelsButton");
		TestGame.WaitFor("EventItem1/m_title  \"Level 1\"");
	}

	// Play on the first level and the first ally offered.
	static void PlayFirstEventLevel()
	{
		TestGame.Tap("EventItem1/m_playButton");
		// The ally list must be up before its first slide is tapped, and that tap starts the
		// level.
		TestGame.WaitFor("SocialWindow/m_slideDisplay/0");
		TestGame.Tap("m_slideDisplay/0Frost Mage", "Clicked");
	}

	[Fact]
	public void TheEventTowerOpensTheEventAndItsLevelPlaysTheDungeonForEventPoints()
	{
		TestGame.LogIn();
		TestGame.Tap("m_campsContainer/EventTower");
		TestGame.WaitFor("EventWindow/m_eventPointsLabel  \"0\"");
		// Captured once, so the tier and reward checks all run against one snapshot of the window.
		string main = Device.Screen("EventWindow");
		Assert.Contains("m_timerLabels0  \"", main);
		Assert.Contains("TierEntry0000/m_remainingText  \"0 Remaining\"", main);
		Assert.Contains("TierEntry0001/m_reward  \"Tier 2\"", main);
		Assert.Contains("TierEntry0001/m_remainingText  \"38 Remaining\"", main);
		Assert.Contains("m_nextReward/m_rewardName  \"50 Blue Cubes\"", main);
		TestGame.Tap("EventWindow/m_buttons/LevelsButton");
		TestGame.WaitFor("EventItem1/m_title  \"Level 1\"");
		PlayFirstEventLevel();
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"), 30f), Device.Screen());
		BridafenGameBoard b = BridafenGameBoard.s_gameBoard;
		Assert.Equal("LE_01_Map", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		Assert.Equal(2, b.m_waves.m_waves.Count);			// the two easy waves of level 1
		Assert.Equal("Ghoul", ((RalveZo.CreepPosition)b.m_waves.m_waves[1].m_children[1]).m_creepDef.m_name);	// from the first monster set
		Assert.Equal(10, b.m_players[0].m_health);		// the level's hearts and start gold
		Assert.Equal(60, b.m_players[0].m_gold);
		Assert.Equal(17, Account().Energy);

		// Heroes are put straight onto the spots' objects rather than through the menus, and then
		// the first wave is called; the wait ends when the server has recorded points for event 1.
		b.m_waves.m_meleeSpots[0].m_spot.PlaceHero(b.m_heroDeck[0]);
		b.m_waves.m_rangedSpots[0].m_spot.PlaceHero(b.m_heroDeck[1]);
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => Account().EventScores.ContainsKey(1) && Account().EventScores[1].Points > 0, 120f), Device.Screen());
		Assert.Equal(100, Account().EventScores[1].Points);
		Assert.Equal(1001, Account().EventScores[1].Level);
	}

	[Fact]
	public void PlayingAfterTheEventEndedSaysTheEventIsOver()
	{
		TestGame.LogIn();
		OpenEventLevels();
		// The end is moved one second into the past only after the list is open, so the check made
		// when a level is played is exercised, not the one made when the window opens.
		Inbox.EventEnd = DateTime.Now.AddSeconds(-1);
		PlayFirstEventLevel();
		TestGame.WaitFor("Event Over");
		// Energy is expected at 20 here, against the 17 left after a level that does start.
		Assert.Equal(20, Account().Energy);

		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.Tap("EventCamp", "CampClicked");
		TestGame.WaitFor("EventWindow/m_finished");
		Assert.DoesNotContain("EventWindow/m_levelSelect", Device.Screen("EventWindow"));
	}

	// The levels won so far and the next one show; the next reward is the first whose points are still ahead.
	[Fact]
	public void TheLevelListAndNextRewardFollowThePlayersStanding()
	{
		TestGame.LogIn();
		// The score is written straight into the server account before the camp opens; its Level
		// value is the same one the first test's win records.
		Account().EventScores[1] = new EventScore { Points = 250, Level = 1001 };
		TestGame.Tap("EventCamp", "CampClicked");
		TestGame.WaitFor("EventWindow/m_eventPointsLabel  \"250\"");
		Assert.Contains("m_nextReward/m_rewardName  \"100 Blue Cubes\"", Device.Screen("EventWindow"));

		TestGame.Tap("EventWindow/m_buttons/LevelsButton");
		TestGame.WaitFor("m_title  \"Level 2\"");
		string levels = Device.Screen("m_levelSelect");
		// Splitting on a label and subtracting one counts its occurrences: exactly one Replay and
		// one Play button.
		Assert.Equal(1, levels.Split("m_playButtonText  \"Replay\"").Length - 1);
		Assert.Equal(1, levels.Split("m_playButtonText  \"Play\"").Length - 1);
		Assert.DoesNotContain("Level 3", levels);
	}
}
