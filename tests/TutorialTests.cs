using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The scripted tutorial of a new account.
public class TutorialTests
{
	// A fresh login on a phone whose guest gets a new account; with flags, the guest's account that already has these quest flags.
	static Account LogInWithFlags(Dictionary<string, int> flags, Action<Account> setUp = null)
	{
		TestGame.Boot(null, null);
		TestGame.WaitFor("LoginWindow");
		if (flags.Count > 0)
		{
			PlayerPrefs.SetString("MobageGuestId", "guest9");
			Account seeded = new Account { Id = 9, MobageId = "guest9", QuestFlags = flags };
			setUp?.Invoke(seeded);
			Accounts.All.Add(seeded);
		}
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.m_rootObject.activeInHierarchy, 30f), Device.Screen());
		return Accounts.All[Accounts.All.Count - 1];
	}

	// The player reads the wizard's message, then taps the tutorial's button.
	static void Next()
	{
		Host.Run(1f);
		TestGame.Tap("TutorialWindow", "AcceptClicked");
	}

	// Through the wizard's three opening messages to the step that points at a hero spot.
	static void ToTheFirstPointer()
	{
		for (int i = 0; i < 3; i++) Next();
		TestGame.WaitFor("TutorialWindow/m_rootObject/m_handsprite");
	}

	[Fact]
	public void NewAccountIsLedThroughTheFirstBattlesOpeningSteps()
	{
		Account a = LogInWithFlags(new Dictionary<string, int>());
		Assert.Equal("Map_00_00", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		TestGame.WaitFor("m_speechText  \"Welcome, commander!");

		// while the wizard talks, the battle's own buttons are behind the tutorial
		Host.Run(1f);
		Assert.Contains("is behind", Device.Tap("BridafenGameBoardUi", "PauseClicked"));
		Assert.False(CWindowManager.Singleton.IsWindowOpen("PauseMenu"));

		TestGame.Tap("TutorialWindow", "AcceptClicked");
		TestGame.WaitFor("m_speechText  \"They come from the ice island");
		Next();
		TestGame.WaitFor("m_speechText  \"Our headquarters");
		Next();

		// the wizard points at a hero spot; a tap on it opens the heroes and moves the tutorial on
		TestGame.WaitFor("TutorialWindow/m_rootObject/m_handsprite");
		Assert.Contains("m_instructionsText  \"Tap the glowing spot.\"", Device.Screen("TutorialWindow"));
		Assert.Equal(10, TutorialManager.Singleton().m_activeEntry.m_id);
		TestGame.Tap("m_debugContainer/RangedSpot");
		Assert.True(Host.RunUntil(() => TutorialManager.Singleton().m_activeEntry != null && TutorialManager.Singleton().m_activeEntry.m_id == 11, 5f));

		// the menu offers the tutorial's hero; select and confirm him, start the wave, then the second hero on the melee spot
		Host.Run(1f);
		Assert.Contains("Entry0000/m_characterSprite  [Nagan_Idle]", Device.Screen("CharacterSelectMenu"));
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		Assert.True(Host.RunUntil(() => Entry() == 12, 5f));
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		Assert.True(Host.RunUntil(() => BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 1, 5f));
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => Entry() == 22, 30f));
		TestGame.Tap("m_debugContainer/MeleeSpot");
		Assert.True(Host.RunUntil(() => Entry() == 23, 5f));
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		Assert.True(Host.RunUntil(() => BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 2, 5f));

		// the two heroes hold the road; the victory step takes only the results' continue button
		Assert.True(Host.RunUntil(() => Entry() == 24, 150f), Device.Screen());
		TestGame.Tap("m_continueButton");
		Assert.True(Host.RunUntil(() => Entry() != 24, 2f));
		for (int i = 0; i < 10 && Entry() != 30; i++)
		{
			Host.Run(1f);
			Device.Tap("RewardsPopup", "ContinueClicked");
		}

		// the end window's tutorial Continue: the step is saved and the second tutorial battle loads
		Assert.True(Host.RunUntil(() => Entry() == 30 && Device.Tap("ContinueButton") == "ok", 5f));
		Assert.True(Host.RunUntil(() => Entry() == 35, 20f), Device.Screen());
		Assert.Equal("Map_00_01", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		Assert.True(Host.RunUntil(() => a.CurrentMap == "Map_00_01", 5f));		// started on the server (StartLevel.php)
		Assert.Equal(1, a.QuestFlags["TutorialStep"]);
		Assert.Equal(1, a.QuestFlags["WinFlag_00_00_Easy"]);

		// the second battle: its hero placed, the wizard lifts Start Wave above his overlay and a tap on it sends the wave
		Next();
		Next();
		TestGame.Tap("m_debugContainer/RangedSpot");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.WaitFor("TutorialWindow/Button  (button)");
		TestGame.Tap("TutorialWindow/Button");
		TestGame.WaitFor("m_waveCnt  \"1 / 2\"");
	}

	static int Entry()
	{
		TutorialEntry e = TutorialManager.Singleton() == null ? null : TutorialManager.Singleton().m_activeEntry;
		return e == null ? -1 : e.m_id;
	}

	[Fact]
	public void AnAccountThatWonTheFirstBattleResumesAtTheSecondAndItsStepIsSaved()
	{
		Account a = LogInWithFlags(new Dictionary<string, int> { { "WinFlag_00_00_Easy", 1 } });
		Assert.Equal("Map_00_01", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		Assert.Equal(35, TutorialManager.Singleton().m_activeEntry.m_id);
		Assert.True(Host.RunUntil(() => a.QuestFlags.GetValueOrDefault("TutorialStep") == 1, 5f));
	}

	// The tutorial world's first four stages won, at the tutorial step given.
	static Dictionary<string, int> AtStep(int step)
	{
		return new Dictionary<string, int> { { "TutorialStep", step }, { "WinFlag_00_00_Easy", 1 }, { "WinFlag_00_01_Easy", 1 }, { "WinFlag_00_02_Easy", 1 }, { "WinFlag_00_03_Easy", 1 } };
	}

	[Fact]
	public void TheSummoningStepRecruitsTheBarbarianThroughTheTutorialsRecruit()
	{
		Account a = LogInWithFlags(AtStep(5), x => x.SummoningCurrency = 10);
		Assert.Equal(144, Entry());
		TestGame.Tap("TutorialWindow/m_recruiterButton");
		Assert.True(Host.RunUntil(() => Entry() == 146, 5f));
		TestGame.Tap("RecruiterWindowNew/m_gridEx/Entry0001");
		Assert.True(Host.RunUntil(() => Entry() == 148, 10f), Device.Screen());
		Assert.Contains(a.Heroes, h => h.DefId == 5);
		Assert.Equal(9, a.SummoningCurrency);
	}

	[Fact]
	public void TheBarracksStepsCampTheBarbarianInTheKnightsPlace()
	{
		// the two tutorial heroes camped, the summoned barbarian waiting for a camp
		Account a = LogInWithFlags(AtStep(10), x => { x.AddHero(5); x.HeroDecks[0].List.AddRange(new[] { 1, 2 }); });
		Assert.Equal(301, Entry());
		// each tap on the button the wizard lifts: barracks, the knight, Uncamp, Back, the barbarian, Camp, Back, Back
		foreach (string tap in new[] { "m_barracksButton", "1Gilla", "m_bottomTween/m_uncampButton", "m_topLeftTween/m_homeButton",
			"0Barbarian", "m_bottomTween/m_campButton", "m_topLeftTween/m_homeButton", "m_topLeftTween/m_homeButton" })
		{
			TestGame.WaitFor("TutorialWindow/" + tap);
			TestGame.Tap("TutorialWindow/" + tap);
		}
		Assert.True(Host.RunUntil(() => a.HeroDecks[0].List.Count == 2 && a.HeroDecks[0].List.Contains(a.Heroes[2].Id), 5f));
		Assert.DoesNotContain(2, a.HeroDecks[0].List);	// the knight
		// the hero window's bottom bar keeps the widget it has of its own once the wizard lets go of it
		Assert.NotNull(((DescriptionWindow)CWindowManager.Singleton.GetWindow("HeroModificationWindow")).m_bottomTween.GetComponent<UIWidget>());
	}

	// The step shown, then the tap on the wizard's message that closes it.
	static void Close(int entry)
	{
		Assert.True(Host.RunUntil(() => Entry() == entry, 90f), Device.Screen());
		Next();
	}

	[Fact]
	public void TheArenaTutorialsWavesGoOutWhenSentAndItsWonMatchEndsIt()
	{
		Dictionary<string, int> flags = AtStep(22);
		flags["EvolutionTutorialDone"] = 1;
		for (int stage = 4; stage <= 11; stage++)
		{
			flags["WinFlag_00_" + stage.ToString("00") + "_Easy"] = 1;
		}
		Account a = LogInWithFlags(flags, x => x.HeroDecks[0].List.AddRange(new[] { 1, 2 }));
		Assert.Equal(1010, Entry());
		BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpGameLength = 40;	// a short match
		TestGame.Tap("TutorialWindow/m_pvpButton");
		Close(1011);
		Assert.True(Host.RunUntil(() => Entry() == 1020, 5f));
		TestGame.Tap("TutorialWindow/m_PlayButton");
		Close(1021);
		Close(1022);
		Close(1023);
		TestGame.Tap("m_debugContainer/MeleeSpot#0");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("m_debugContainer/RangedSpot#0");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		TestGame.Tap("CharacterSelectMenu/Entry0000");
		Assert.True(Host.RunUntil(() => Entry() == 1025, 5f));
		TestGame.Tap("TutorialWindow/Button");
		Close(1026);
		Assert.True(Host.RunUntil(() => Entry() == 1027, 5f));
		TestGame.Tap("MinionWaveSelection/Minion0");
		Close(1030);
		TestGame.Tap("MinionWaveSelection/Minion1");
		Assert.True(Host.RunUntil(() => Entry() == 1040, 5f));
		TestGame.Tap("TutorialWindow/Button");
		Assert.True(BridafenGameBoard.s_gameBoard.m_minionWavesReady);	// Start Wave sends the picked minions at once

		// the minions reach the end of their road or fall, and the next pick opens
		Close(1041);
		Close(1042);
		Assert.True(Host.RunUntil(() => Entry() == 1032, 120f), Device.Screen());
		TestGame.WaitFor("TutorialWindow/m_continueButton");
		TestGame.Tap("TutorialWindow/m_continueButton");
		Assert.True(Host.RunUntil(() => a.QuestFlags.GetValueOrDefault("PvpTutorialDone") == 1, 5f));
	}

	[Fact]
	public void SkipTutorialEndsItAndSavesTheUnlocksOnTheAccount()
	{
		Account a = LogInWithFlags(new Dictionary<string, int>());
		ToTheFirstPointer();
		CWindowManager.Singleton.OpenWindow("OptionsWindow");
		TestGame.Tap("OptionsWindow", "SkipTutorial");

		Assert.Null(TutorialManager.Singleton());
		Assert.False(BridafenGlobalVariables.s_globalVariables.m_inTutorial);
		Assert.DoesNotContain("m_speechText", Device.Screen("TutorialWindow"));
		Dictionary<string, int> saved = a.QuestFlags;
		Assert.True(Host.RunUntil(() => saved.GetValueOrDefault("TutorialStep") == 255, 5f));
		Assert.Equal(1, saved["EvolutionUnlocked"]);
		Assert.Equal(1, saved["SellMenuUnlocked"]);
		Assert.Equal(1, saved["PvpTutorialDone"]);
	}

	[Fact]
	public void AnEntryShownTwiceIsClearedWholeAndAnUnknownOneIsRefused()
	{
		LogInWithFlags(new Dictionary<string, int>());
		TutorialManager manager = TutorialManager.Singleton();
		TutorialManager.ShowTutorial(15);
		TutorialManager.ShowTutorial(15);
		manager.ClearTutorialEntry(15);
		Assert.DoesNotContain(manager.FindEntry(15), manager.m_activeEntryIndices);

		int active = manager.m_activeEntryIndices.Count;
		TutorialManager.ShowTutorial(9999);
		Assert.Equal(active, manager.m_activeEntryIndices.Count);
		Assert.Contains(Host.Log, l => l.Contains("Requested tutorial entry not found - ID: 9999"));
	}

	[Fact]
	public void HelpInTheTutorialBattleShowsTheMapsHelpPoints()
	{
		LogInWithFlags(new Dictionary<string, int>());
		ToTheFirstPointer();
		TestGame.Tap("BridafenGameBoardUi/m_helpButton");
		TestGame.WaitFor("HelpWindow/m_helpDisplayPrefab(Clone)/m_uiButton");
		TestGame.Tap("HelpWindow/m_helpDisplayPrefab(Clone)/m_uiButton");
		TestGame.WaitFor("HelpWindow/m_helpTextDisplay");
		Assert.Contains("m_text  \"Tap a glowing spot", Device.Screen("HelpWindow"));
	}
}
