/*
 * Plays the first stage to its end and follows the client through the result screen, the rewards
 * popup's pages and the end-battle menu. Each test checks what the popup shows, what the server
 * account holds and what the client's player data holds afterwards. A test starts the level,
 * through StartFirstLevel or its own login, and then ends the board with EndBoard, which always
 * leaves the rewards popup on screen. Continue or ContinueToMenu then steps the popup. EndBoard
 * chooses the outcome: a real play, the board's forced win, or removing all the player's hearts.
 */
using System;
using UnityEngine;
using Xunit;

// A level's end: FinishLevel.php, the rewards popup, the end-battle menu, back to the world map.
public class FinishTests
{
	static Account Account()
	{
		return Accounts.Find(IMGameFace.m_account.PlayerID);
	}

	// From the map: the first stage on Easy beside the suggested player's Frost Mage (Alex Sample's).
	static BridafenGameBoard StartFirstLevel()
	{
		TestGame.LogIn();
		TestGame.StartFirstStage();
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"), 30f), Device.Screen());
		Host.Run(1f);
		return BridafenGameBoard.s_gameBoard;
	}

	// Camps the Squire (tapping the spot and the menu) and the Archer and calls the first wave: the board plays to its end.
	static void PlayToTheEnd(BridafenGameBoard b)
	{
		// The Squire goes through the spot and the menu taps (select, then confirm) while the
		// Archer is put straight onto the first ranged spot; the wave is called only once both
		// heroes are active.
		TestGame.Tap("m_debugContainer/MeleeSpot");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		b.m_waves.m_rangedSpots[0].m_spot.PlaceHero(b.m_heroDeck[1]);
		Assert.True(Host.RunUntil(() => b.m_activeHeroes.Count == 2, 5f));
		TestGame.Tap("m_earlyReleases0/Button");
	}

	// The board's end (played out, or the win the board forces, or no hearts left), then the result's Continue;
	// answers the result shown.
	static string EndBoard(BridafenGameBoard b, bool win, bool play = false)
	{
		// play is checked before win, so with play true the board is played out whatever win
		// holds, and the play's own result decides the outcome.
		if (play)
			PlayToTheEnd(b);
		else if (win)
			b.ForceWin();
		else
			b.m_players[0].RemoveHealth(b.m_players[0].m_health);
		// The long limit covers a played-out board, which has to run its waves before the continue
		// button shows.
		TestGame.WaitFor("BridafenGameBoardUi/m_continueButton", 150f);
		// The result screen is captured before Continue replaces it; callers look for
		// m_resultsMsg0 on a win and m_resultsMsg1 on a loss.
		string result = Device.Screen("BridafenGameBoardUi");
		TestGame.Tap("BridafenGameBoardUi/m_continueButton");
		TestGame.WaitFor("RewardsPopup/m_XPDisplay");
		return result;
	}

	static void ContinueToMenu()
	{
		// Taps Continue until the end-battle menu opens, at most eight times and half a second
		// apart, so it works whatever number of reward pages come first; the assert after the loop
		// fails with the screen if the menu never opened.
		for (int i = 0; i < 8 && !CWindowManager.Singleton.IsWindowOpen("EndBattleUi"); i++)
		{
			TestGame.Tap("RewardsPopup", "ContinueClicked");
			Host.Run(0.5f);
		}
		Assert.True(CWindowManager.Singleton.IsWindowOpen("EndBattleUi"), Device.Screen());
	}

	static void Continue(string next)
	{
		// One tap, then a wait for the given text, which names the page expected next.
		TestGame.Tap("RewardsPopup", "ContinueClicked");
		TestGame.WaitFor(next);
	}

	[Fact]
	public void WinningTheFirstLevelGivesTheServersRewardsAndTheHeroWalksOn()
	{
		BridafenGameBoard b = StartFirstLevel();
		Assert.Contains("m_resultsMsg0", EndBoard(b, true, true));		// won, hearts lost
		string xp = Device.Screen("RewardsPopup/m_XPDisplay");
		Assert.Contains("m_earnedXP  \"+30\"", xp);
		Assert.Contains("m_xp  \"30 / 100\"", xp);

		// Here the pages come in this order: experience, the ally's social page, the item count,
		// the first-win item, and then the menu.
		Continue("m_socialDisplay/m_friend/m_friendName  \"Alex Sample\"");
		Assert.Contains("m_socialPoints  \"5\"", Device.Screen("RewardsPopup/m_socialDisplay"));
		TestGame.Tap("RewardsPopup/m_socialDisplay/m_friendRequest");
		// The friend request is checked on the server: account 2, the ally's, must hold an
		// invitation from this player.
		Assert.True(Host.RunUntil(() => Accounts.Find(2).Invitations.Exists(i => i.PlayerId == Account().Id), 5f));
		TestGame.WaitFor("m_requestLabel  \"Sent!\"");

		Continue("RewardsPopup/m_itemDisplay/m_numItems  \"50\"");
		Continue("RewardsPopup/m_itemDisplay/m_itemMsg  \"Summon Cubes\"");		// the stage's first-win reward
		TestGame.Tap("RewardsPopup", "ContinueClicked");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("EndBattleUi"), 5f), Device.Screen());
		Assert.Contains("m_buttonTable/m_nextButton  (button)", Device.Screen("EndBattleUi"));
		Assert.Equal(30, Account().Xp);
		// Currency is compared on the server account and in the client's player data, and the two
		// must agree after the finish.
		Assert.Equal(550, Account().Currency1);
		Assert.Equal(105, Account().Currency2);
		Assert.Equal(550, BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1);
		Assert.Equal(17, BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy);	// the finish's balance

		TestGame.Tap("EndBattleUi/m_nonTutorialButtons/m_buttonTable/TownButton");
		// TownButton walks the hero on the world map, and the wait ends when the board's current
		// map spot is Stage0_5.
		Assert.True(Host.RunUntil(() => b.m_currentMapSpot != null && b.m_currentMapSpot.m_nodeName == "Stage0_5", 30f), Device.Screen());
		Assert.Contains("Stage0_5/m_button", Device.Screen("m_deckContainer"));
	}

	[Fact]
	public void LosingShowsTheLossAndGivesNothing()
	{
		BridafenGameBoard b = StartFirstLevel();
		Assert.Contains("m_resultsMsg1", EndBoard(b, false));
		Assert.Contains("m_earnedXP  \"+0\"", Device.Screen("RewardsPopup/m_XPDisplay"));
		Continue("m_socialDisplay/m_socialPoints  \"0\"");
		TestGame.Tap("RewardsPopup", "ContinueClicked");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("EndBattleUi"), 5f), Device.Screen());
		Assert.Contains("m_buttonTable/m_mapButton  (button)", Device.Screen("EndBattleUi"));
		Assert.Equal(0, Account().Xp);
		Assert.Equal(500, Account().Currency1);
		// The unlocked camp count and the first map spot's Easy win flag show that the loss
		// unlocked and marked nothing.
		Assert.Equal(9, b.NumUnlockedCamps());
		Assert.False(b.m_mapSpots.Count > 0 && b.m_mapSpots[0].m_winEasyFlag.GetBool());
	}

	[Fact]
	public void ExperiencePastALevelShowsTheLevelUpWithItsNewLimits()
	{
		BridafenGameBoard b = StartFirstLevel();
		// XP is set on the server account before the forced win, so 90 plus the win's 30 gives the
		// 120 shown, now out of the next level's 400.
		Account().Xp = 90;
		EndBoard(b, true);
		Assert.Contains("m_xp  \"120 / 400\"", Device.Screen("RewardsPopup/m_XPDisplay"));
		Continue("m_levelUpDisplay/m_level");
		string up = Device.Screen("RewardsPopup/m_levelUpDisplay");
		Assert.Contains("+5 Hero Limit", up);
		Assert.Contains("+1 Ally Limit", up);
		// The new limits are checked on the server account and in the client's player data, and
		// the log must hold no exception from applying them.
		Assert.Equal(21, Account().NumEnergy);
		Assert.Equal(21, Account().Energy);
		Assert.Equal(55, Account().NumHeroes);
		Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
		Assert.Equal(55, BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes);	// the castle's limit
	}

	[Fact]
	public void NextAfterAFirstWinWalksOnAndOpensTheNextStage()
	{
		BridafenGameBoard b = StartFirstLevel();
		EndBoard(b, true);
		// Any number of reward pages is fine here, so ContinueToMenu steps through them to the
		// menu.
		ContinueToMenu();
		TestGame.Tap("EndBattleUi/m_nonTutorialButtons/m_buttonTable/m_nextButton");
		TestGame.WaitFor("LevelInfoWindow/m_levelName", 30f);
		// The board's current spot and the info window's spot must both be the next stage.
		Assert.Equal("Stage0_5", b.m_currentMapSpot.m_nodeName);
		Assert.Equal("Stage0_5", LevelInfoWindow.s_mapSpot.m_nodeName);
	}

	// The first stage's Medium reward is a hero (RewardDesc 'H', HeroLootTable 1: the Cleric): shown on the level's
	// info, given by the first win and revealed by the rewards popup.
	[Fact]
	public void AFirstWinOnMediumRevealsItsNewHero()
	{
		TestGame.LogIn();
		// The cheat flag unlocks the stage's other difficulties, so the Medium button can be
		// pressed on a fresh account.
		BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls = true;
		// The second argument is the text waited for: the Medium row names the Cleric as its
		// reward.
		TestGame.StartFirstStage("MedClicked", "m_difficulties1/m_rewardName  \"Cleric\"");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"), 30f), Device.Screen());
		Host.Run(1f);
		EndBoard(BridafenGameBoard.s_gameBoard, true);
		// Continue is tapped at most four times, one second apart, until the new-hero page names
		// the Cleric, so that page can come on any of the first few taps.
		for (int i = 0; i < 4 && !Device.Screen().Contains("m_newHeroDisplay/m_newItem/m_name  \"Cleric\""); i++)
		{
			TestGame.Tap("RewardsPopup", "ContinueClicked");
			Host.Run(1f);
		}
		Assert.Contains("m_gotALabel  \"You got a Questor!\"", Device.Screen("RewardsPopup"));
		// Definition 106 must now be on the server account and in the client's hero list.
		Assert.Contains(Account().Heroes, h => h.DefId == 106);
		Assert.Contains(BridafenGlobalVariables.s_globalVariables.Player.m_heroes, h => h.m_defID == 106);

		Host.Run(1f);
		// Tapping the new-hero display dismisses it, and the Cleric is then first in the popup's
		// hero list.
		TestGame.Tap("RewardsPopup/m_newHeroDisplay");
		Assert.True(Host.RunUntil(() => !Device.Screen().Contains("m_newHeroDisplay/m_newItem"), 5f), Device.Screen());
		Assert.Contains("RewardsPopup/m_heroList/m_gridEx/Entry0000/m_name  \"Cleric\"", Device.Screen());
		ContinueToMenu();
	}
}
