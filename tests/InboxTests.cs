using System;
using UnityEngine;
using Xunit;

// Jobs 3 and 19: check-in, news, announcements, achievements and the rewards inbox.
public class InboxTests
{
	static CPlayer Player { get { return BridafenGlobalVariables.s_globalVariables.Player; } }

	// The periodic check-in (every m_checkinTime seconds of play) has come back.
	static void WaitForCheckin(Func<bool> done)
	{
		Assert.True(Host.RunUntil(done, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_checkinTime + 20f), "no check-in\n" + Device.Screen());
	}

	[Fact]
	public void CheckinTakesEnergyAndRefillTimeFromTheServer()
	{
		TestGame.LogIn();
		Account a = Accounts.Find(IMGameFace.m_account.PlayerID);
		a.Energy = 3;
		a.RechargeTime = DateTime.Now.AddSeconds(-100);

		WaitForCheckin(() => Player.m_playerDBData.m_energy == 3);
		Assert.Equal(a.RechargeTime.ToString("yyyy-MM-dd HH:mm:ss"), Player.m_playerDBData.m_rechargeTime);
		Assert.Equal(3, Player.m_playerDBData.CurrentEnergy);
	}

	[Fact]
	public void NewsListFillsAndReadingItIsSent()
	{
		TestGame.LogIn();
		TestGame.Tap("m_campsContainer/News");
		TestGame.Tap("InfoMsgWindow", "NewsClicked");
		TestGame.WaitFor("Double cubes weekend");
		Assert.True(Host.RunUntil(() => Accounts.Find(IMGameFace.m_account.PlayerID).NewsRead > DateTime.Now.AddMinutes(-1), 5f));
	}

	[Fact]
	public void AnnouncementsShowAndJoinEventOpensTheEventWindow()
	{
		TestGame.LogIn();
		Inbox.EventId = 1;
		WaitForCheckin(() => CWindowManager.Singleton.CurrentWindow is AnnouncementUI);
		TestGame.WaitFor("Welcome, Commander!", 5f);

		// The event banner comes next, its image from the image server, then "Join event".
		TestGame.Tap("Announcement", "CloseWindow");
		Assert.True(Host.RunUntil(() => Device.Screen("Announcement").Contains("Announcement/m_eventPopup"), 5f), Device.Screen("Announcement"));
		TestGame.Tap("Announcement", "JoinEventClicked");
		TestGame.WaitFor("UIRoot(Clone)/EventWindow", 5f);
		Assert.Equal("2", PlayerPrefs.GetString("LastAnnID"));
	}

	[Fact]
	public void WinningALevelFlagsItsAchievementAndClaimingItAddsTheReward()
	{
		TestGame.LogIn();
		RalveZo.MapSpot spot = BridafenGameBoard.s_gameBoard.m_mapSpots[0];
		int id = 27 + spot.m_provinceNumber;
		bool highScore;
		// What the end of a won battle calls (BridafenGameboardUi.LevelComplete).
		spot.LevelWon(5, 5, 0, RalveZo.CreepWaves.StageDifficulty.kEasy, out highScore, FixedPoint.One);
		string title = BridafenGlobalVariables.s_globalVariables.m_achievementDict[id].m_achievementTableEntry.m_Title;
		// The popup slides in.
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is AchievementPopup, 5f), CWindowManager.Singleton.CurrentWindow.ToString());
		Assert.True(Player.GetAchievement(id));
		Assert.Equal(Vector3.zero, AchievementPopup.s_achievementPopup.m_slide.GetComponent<TweenPosition>().to);
		Assert.True(Host.RunUntil(() => Player.m_rewardMsgItems.Exists(m => m.m_title == title), 5f));
		TestGame.Tap("AchievementPopup", "ButtonClicked");

		CRewardMsgItem reward = Player.m_rewardMsgItems.Find(m => m.m_title == title);
		int cubes = Player.m_playerDBData.m_currency1;
		TestGame.Tap("m_campsContainer/News");
		InfoMsgItem item = Array.Find(InfoMsgWindow.s_infoMsgWindow.GetComponentsInChildren<InfoMsgItem>(), i => i.RewardItem == reward);
		Assert.Contains(item.name + "/m_title  \"" + title + "\"", Device.Screen("InfoMsgWindow"));
		TestGame.Tap("m_gridEx/" + item.name, "ClaimReward");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is RewardPopup, 5f));
		Assert.Equal(cubes + 50, Player.m_playerDBData.m_currency1);
		Assert.Equal(cubes + 50, Accounts.Find(IMGameFace.m_account.PlayerID).Currency1);
		Assert.DoesNotContain(reward, Player.m_rewardMsgItems);

		// A reward is given once: claimed again, the server refuses it.
		Host.Log.Clear();
		BridafenGameFlow.Singleton.StartCoroutine(BridafenGameFlow.Singleton.CR_ClaimAchievement(reward, null));
		Assert.True(Host.RunUntil(() => Host.Log.Exists(l => l.Contains("Claim Achievement Failed")), 5f));
		Assert.Equal(cubes + 50, Accounts.Find(IMGameFace.m_account.PlayerID).Currency1);
	}
}
