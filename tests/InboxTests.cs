using System;
using UnityEngine;
using Xunit;

// Check-in, news, announcements, achievements and the rewards inbox.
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
		TestGame.Tap("InfoMsgWindow/m_newsButtonBG");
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
		TestGame.Tap("m_fallthroughCollider");
		Assert.True(Host.RunUntil(() => Device.Screen("Announcement").Contains("Announcement/m_eventPopup"), 5f), Device.Screen("Announcement"));
		TestGame.Tap("Announcement/m_eventPopup/m_eventButton");
		TestGame.WaitFor("UIRoot(Clone)/EventWindow", 5f);
		Assert.Equal("2", PlayerPrefs.GetString("LastAnnID"));
	}

	[Fact]
	public void WinningALevelFlagsItsAchievementAndClaimingItAddsTheReward()
	{
		TestGame.LogIn();
		RalveZo.MapSpot spot = BridafenGameBoard.s_gameBoard.m_mapSpots[3];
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
		TestGame.Tap("AchievementPopup/m_slide");

		CRewardMsgItem reward = Player.m_rewardMsgItems.Find(m => m.m_title == title);
		int cubes = Player.m_playerDBData.m_currency1;
		TestGame.Tap("m_campsContainer/News");
		InfoMsgItem item = Array.Find(InfoMsgWindow.s_infoMsgWindow.GetComponentsInChildren<InfoMsgItem>(), i => i.RewardItem == reward);
		Assert.Contains(item.name + "/m_title  \"" + title + "\"", Device.Screen("InfoMsgWindow"));
		TestGame.Tap("m_gridEx/" + item.name + "/m_button");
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

	// An inbox reward of a gotcha pack (RewardDesc 'G': GotchaLootTable 1, 3 packs), as the player's RewardTable
	// brings it: claimed, the account holds the pack and the rewards popup shows it.
	[Fact]
	public void ClaimingAGotchaRewardGivesItsPack()
	{
		TestGame.LogIn();
		Account a = Accounts.Find(IMGameFace.m_account.PlayerID);
		RewardMsg m = new RewardMsg { Id = a.NewId(), Title = "Cube pack", Length = 60, RewardId = 6, Num = 1 };
		a.Rewards.Add(m);
		CRewardMsgItem reward = new CRewardMsgItem { m_id = m.Id, m_title = m.Title, m_time = m.Time, m_length = m.Length, m_rewardID = m.RewardId, m_num = m.Num };
		Player.m_rewardMsgItems.Add(reward);

		TestGame.Tap("m_campsContainer/News");
		InfoMsgItem item = Array.Find(InfoMsgWindow.s_infoMsgWindow.GetComponentsInChildren<InfoMsgItem>(), i => i.RewardItem == reward);
		TestGame.Tap("m_gridEx/" + item.name + "/m_button");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is RewardPopup, 5f));
		Assert.Contains("RewardsPopup/m_itemDisplay/m_numItems  \"3\"", Device.Screen("RewardsPopup"));
		Gotcha pack = Assert.Single(a.Gotchas);
		Assert.Equal(3, pack.Num);
		Assert.Contains(Player.m_gotchaItems, g => g.ID == pack.Id && g.m_num == 3);
		Assert.DoesNotContain(reward, Player.m_rewardMsgItems);
	}

	// Social cubes others earned the player (the account's temporary balance, brought by the check-in): the inbox's
	// social row collects them into the balance (up to its size) and the rewards popup shows them.
	[Fact]
	public void CollectingSocialCubesFromTheInboxAddsThemToTheBalance()
	{
		TestGame.LogIn();
		Account a = Accounts.Find(IMGameFace.m_account.PlayerID);
		a.TempCurrency2 = 20;
		WaitForCheckin(() => Player.m_playerDBData.m_tempCurrency2 == 20);

		TestGame.Tap("m_campsContainer/News");
		InfoMsgItem item = Array.Find(InfoMsgWindow.s_infoMsgWindow.GetComponentsInChildren<InfoMsgItem>(), i => i.RewardItem == InfoMsgWindow.s_infoMsgWindow.m_socialAward);
		Assert.Contains(item.name + "/m_awardCount  \"20\"", Device.Screen("InfoMsgWindow"));
		TestGame.Tap("m_gridEx/" + item.name + "/m_button");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is RewardPopup, 5f));
		Assert.Contains("RewardsPopup/m_itemDisplay/m_numItems  \"20\"", Device.Screen("RewardsPopup"));
		Assert.Equal(120, a.Currency2);
		Assert.Equal(0, a.TempCurrency2);
		Assert.Equal(120, Player.m_playerDBData.Currency2);
	}
}
