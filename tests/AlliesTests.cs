/*
 * Drives the game end to end against a local game server, tapping window paths and then checking
 * both the screen text and the server's Account records. Each test starts with TestGame.LogIn as
 * account 1. LogInOn reboots the game as another phone or as the same phone, taking the device and
 * Facebook user from environment variables. LogInWith edits the server's accounts between two
 * logins. Dispose clears the server and Facebook variables and stops GameServerHost, so the next
 * test brings up its own.
 */
using System;
using UnityEngine;
using Xunit;

// Allies: search, invite, accept as the other player, delete; the full-list and sort rules.
public class AlliesTests : IDisposable
{
	/// <summary>
	/// Clearing BRIDAFEN_SERVER matters beyond this class: the WWW stub reads it on each request,
	/// so without it later requests go to their own URLs.
	/// </summary>
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		Environment.SetEnvironmentVariable("BRIDAFEN_FB_USER", null);
		GameServerHost.Stop();
	}

	// Another phone on the same server, signed in to Facebook as fbUser: its guest gets that user's account.
	static void LogInOn(string device, string fbUser)
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_DEVICE", device);
		Environment.SetEnvironmentVariable("BRIDAFEN_FB_USER", fbUser);
		Game.Boot();
		TestGame.WaitFor("LoginWindow");
		PlayerPrefs.SetInt("QuestFlag.TutorialStep", 255);
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		// Waits up to 30 seconds for the board, then runs one more second, so the frames after
		// login have run before the caller taps anything.
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f), "no board after login");
		Host.Run(1f);
	}

	static void OpenAllies(int tab)
	{
		TestGame.Tap("m_campsContainer/SocialCamp");
		// The tab number is the suffix of the option bar button's name. The tests use 0 for the
		// ally list with delete, 1 for invitations, 2 for search and 3 for the Facebook list.
		TestGame.Tap("SocialWindow/m_optionBar/m_buttonBGs" + tab);
	}

	/// <summary>
	/// Both sides share one Id, built from how many allies they already have. With none on either
	/// side the Id is 100; a second call for the same a against an empty b gives 101. Only a's side
	/// gets LastUsed.
	/// </summary>
	static void Befriend(Account a, Account b, DateTime? used = null)
	{
		int id = 100 + a.Allies.Count + b.Allies.Count;
		a.Allies.Add(new Ally { Id = id, PlayerId = b.Id, LastUsed = used });
		b.Allies.Add(new Ally { Id = id, PlayerId = a.Id });
	}

	[Fact]
	public void SearchInviteAcceptMakesAlliesOnBothAndDeleteEndsIt()
	{
		TestGame.LogIn();
		string robin = Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE");
		OpenAllies(2);
		Assert.Equal("ok", Device.Execute("type SocialWindow/m_searchInput \"alex\""));
		TestGame.Tap("SocialWindow/m_searchBar/SearchButton");
		Assert.Contains("m_friendName  \"Alex Sample\"", Device.Screen("SocialWindow/m_slideDisplay"));
		TestGame.Tap("SocialWindow/m_slideDisplay/0Frost Mage/m_accept");
		// After the invite the accept button is disabled, which is the screen's only sign that the
		// invitation was sent.
		Assert.Contains("m_accept  (button, disabled)", Device.Screen("SocialWindow/m_slideDisplay/0Frost Mage"));

		// A device name built from the first one gives a separate phone. That Facebook user maps
		// to account 2, as the next assert checks.
		LogInOn(robin + "-alex", "100000000000002");
		Assert.Equal(2, IMGameFace.m_account.PlayerID);
		OpenAllies(1);
		TestGame.Tap("SocialWindow/m_slideDisplay/0Squire/m_accept");
		Assert.Contains("\"1 / 23\"", Device.Screen("SocialWindow/m_numFriends"));

		LogInOn(robin, "100000000000001");
		Assert.Equal(1, IMGameFace.m_account.PlayerID);
		OpenAllies(0);
		Assert.Equal(2, BridafenGlobalVariables.s_globalVariables.Player.m_friends[0].m_playerid);
		Assert.Contains("m_friendName  \"Alex Sample\"", Device.Screen("SocialWindow/m_slideDisplay"));	// his name kept over his phone's guest nickname
		TestGame.Tap("SocialWindow/m_slideDisplay/0Frost Mage/m_delete");
		TestGame.Tap("ModalDialog", "OnButton2");
		// Deleting needs the server, so the test waits up to 5 seconds for the count to reach
		// zero. It then checks that both accounts lost the ally, not only the one that deleted.
		Assert.True(Host.RunUntil(() => Device.Screen("SocialWindow/m_numFriends").Contains("\"0 / 20\""), 5f));
		Assert.Empty(Accounts.Find(1).Allies);
		Assert.Empty(Accounts.Find(2).Allies);
	}

	[Fact]
	public void AnInvitationFromAnotherPhoneShowsAfterTheCheckIn()
	{
		TestGame.LogIn();
		// The invitation and the SocialChanged flag are put straight on the server account. The
		// list can then show the inviter only if the forced check-in carried the change to the
		// phone.
		Accounts.Find(1).Invitations.Add(new Ally { Id = 77, PlayerId = 3 });	// as InviteUser.php does for Casey's phone
		Accounts.Find(1).SocialChanged = true;
		BridafenGameFlow.Singleton.Checkin(true);
		Host.Run(2f);
		OpenAllies(1);
		Assert.Contains("m_friendName  \"Casey Rivers\"", Device.Screen("SocialWindow/m_slideDisplay"));
	}

	// Logs in, then changes the server's accounts and logs in again on the same device.
	static void LogInWith(Action<Account> seed)
	{
		// The seed edits account 1 after the first login. Logging in again on the same device
		// makes the game load the edited data instead of what it already holds.
		TestGame.LogIn();
		seed(Accounts.Find(1));
		LogInOn(Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE"), "100000000000001");
	}

	[Fact]
	public void AFullListRefusesAcceptingButRejectAllStillWorks()
	{
		LogInWith(robin =>
		{
			// A limit of 1 with one ally already present makes the list full. Both accept-all and
			// a single accept must show the full dialog, and the server must keep one ally and one
			// invitation.
			robin.NumFriends = 1;
			Befriend(robin, Accounts.Find(2));
			robin.Invitations.Add(new Ally { Id = 50, PlayerId = 3 });
		});
		OpenAllies(1);
		TestGame.Tap("m_invitationBar/m_acceptAllButton");
		Assert.Contains("Your list of allies is full.", Device.Screen("ModalDialog"));
		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.Tap("SocialWindow/m_slideDisplay/0Archer/m_accept");
		Assert.Contains("Your list of allies is full.", Device.Screen("ModalDialog"));
		TestGame.Tap("ModalDialog", "OnButton1");
		Assert.Single(Accounts.Find(1).Allies);
		Assert.Single(Accounts.Find(1).Invitations);

		// Rejecting is still allowed on a full list. OnButton2 is the button the tests tap to go
		// ahead, as with delete.
		TestGame.Tap("m_invitationBar/m_rejectAllButton");
		TestGame.Tap("ModalDialog", "OnButton2");
		Assert.True(Host.RunUntil(() => Accounts.Find(1).Invitations.Count == 0, 5f));
		Assert.Empty(BridafenGlobalVariables.s_globalVariables.Player.Invitations);
	}

	[Fact]
	public void UseModeListsRestedAlliesFirstAndThePickedOneGoesWithTheLevelStart()
	{
		LogInWith(robin =>
		{
			// Player 2 gets a LastUsed of now and player 3 none, so the list must put 3 first and
			// 2 last.
			Befriend(robin, Accounts.Find(2), DateTime.Now);
			Befriend(robin, Accounts.Find(3));
		});
		TestGame.Tap("Stage0_4/m_button");
		TestGame.Tap("LevelInfoWindow", "EasyClicked");
		TestGame.WaitFor("SocialWindow/m_slideDisplay/0");
		SocialInventoryWindow window = SocialInventoryWindow.s_socialInventoryWindow;
		int last = window.m_inventoryList.Count - 1;
		Assert.Equal(3, ((CSocialItem)window.m_inventoryList[0]).m_playerid);
		Assert.Equal(2, ((CSocialItem)window.m_inventoryList[last]).m_playerid);

		// Picking the recently used ally opens a dialog and leaves no social hero chosen.
		// OnButton1 closes that dialog before the rested ally is picked.
		TestGame.Tap("SocialWindow/m_slideDisplay/" + last + "Frost Mage", "Clicked");
		Assert.Null(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero);
		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.Tap("SocialWindow/m_slideDisplay/0Archer", "Clicked");
		Ally casey = Accounts.Find(1).Allies.Find(x => x.PlayerId == 3);
		// The server sets LastUsed only when the level start carries the picked ally, so the wait
		// fails if the pick was dropped.
		Assert.True(Host.RunUntil(() => casey.LastUsed.HasValue, 10f), "the ally did not go with StartLevel.php");
	}

	[Fact]
	public void FacebookTabListsFriendsWhoDoNotPlayAndRecordsTheInvite()
	{
		TestGame.LogIn();
		OpenAllies(3);
		// The list must hold a Facebook friend who has no account yet and leave out one who
		// already plays.
		string list = Device.Screen("SocialWindow/m_fbList/m_gridEx");
		Assert.Contains("m_name  \"Jordan E.\"", list);
		Assert.DoesNotContain("Alex S.", list);
		TestGame.Tap("SocialWindow/m_fbList/m_gridEx/Jordan E.");
		Assert.True(Host.RunUntil(() => Accounts.Find(1).FbInvites.Contains("100000000000003"), 5f));
	}

	[Fact]
	public void ChoosingWhoInvitedYouGivesThemTheReferralBonus()
	{
		TestGame.LogIn();
		Account robin = Accounts.Find(1);
		int rewards = robin.Rewards.Count;
		// Account 1 has already recorded an invite to this Facebook id. The new player logging in
		// with it should therefore get exactly one entry in m_fbInvites.
		robin.FbInvites.Add("100000000000003");
		LogInOn(Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE") + "-jordan", "100000000000003");	// a new player
		Assert.True(Host.RunUntil(() => BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites.Count == 1, 5f));
		// as the end-battle menu opens it after the first win of stage 7
		SocialInventoryWindow window = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
		// The state must be set before OpenWindow so that the window shows the referral list. The
		// end-battle menu does the same.
		window.m_socialState = SocialInventoryWindow.SocialWindowState.kReferral;
		CWindowManager.Singleton.OpenWindow("SocialWindow");
		TestGame.Tap("SocialWindow/m_fbList/m_gridEx/Robin T.");
		Assert.True(Host.RunUntil(() => robin.Rewards.Count == rewards + 1, 5f));
		// The inviter gets one new reward worth 50, and the new player's invite list is emptied
		// once a choice is made.
		Assert.Equal(50, robin.Rewards[rewards].Num);
		Assert.Empty(BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites);
	}
}
