/*
 * Boots the game, logs in through one of the login window's buttons, and checks which account the
 * client holds, where the board stands and what a logout leaves behind. Guest tests use
 * TestGame.LogIn, while the others boot and tap themselves so they can change the seeded account
 * or the environment before the login.
 */
using System;
using UnityEngine;
using Xunit;

// Logging in and out.
public class LoginTests
{
	[Fact]
	public void GuestLoginShowsTheSeededPlayersCountersOverTheBoard()
	{
		TestGame.LogIn();
		Assert.Equal(1, IMGameFace.m_account.PlayerID);
		Assert.Equal(GamePortion.kOnWorldMap, BridafenGameBoard.s_gameBoard.m_gamePortion);
		Assert.Contains("m_blueCubes  \"500\"", Device.Screen("CommonUI"));
		Assert.Contains("m_energy  \"20 / 20\"", Device.Screen("CommonUI"));
	}

	[Fact]
	public void AnAccountAtTheTutorialsStartGetsTheFirstTutorialBattle()
	{
		TestGame.Boot();
		TestGame.WaitFor("LoginWindow");
		// Clearing the quest flags puts account 1 back at the tutorial's start, so the login goes
		// into battle on Map_00_00 instead of the world map.
		Accounts.Find(1).QuestFlags.Clear();
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f), Device.Screen());
		Assert.Equal(GamePortion.kInBattle, BridafenGameBoard.s_gameBoard.m_gamePortion);
		Assert.Equal("Map_00_00", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
	}

	[Fact]
	public void ExpiredSessionBringsTheTokenDialogAndOkLogsOutToTheLoginWindow()
	{
		TestGame.LogIn();
		Accounts.Find(1).m_token++;   // logged in elsewhere
		// With the server's token now newer than the client's, this reload is answered with the
		// expired-session dialog.
		BridafenGameFlow.Singleton.LoadPlayer();
		TestGame.WaitFor("Session Expired");
		// OnButton1 is the dialog's OK, which logs out.
		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.WaitFor("LoginWindow");
		Assert.Null(BridafenGlobalVariables.s_globalVariables.Player);

		// logged out of Facebook too, the player signs in again with the Facebook button
		TestGame.Tap("LoginWindow/m_panel/FacebookButton");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f), Device.Screen());
		Assert.Equal(1, IMGameFace.m_account.PlayerID);
	}

	[Fact]
	public void MobageLoginWithNoUserIsCancelledBackToTheLoginWindow()
	{
		TestGame.Boot();
		TestGame.WaitFor("LoginWindow");
		TestGame.Tap("LoginWindow/m_panel/MobageButton");
		// The condition needs both the attempt in the log and the logged-out state, because the
		// attempt starts and is then cancelled.
		Assert.True(Host.RunUntil(() => Host.Log.Contains("Attempt Login  Type = mobage")
			&& BridafenGameFlow.Singleton.m_loginState == BridafenGameFlow.LoginState.kLoggedOut, 10f));
		Assert.Contains("LoginWindow", Device.Screen());
		Assert.Null(BridafenGlobalVariables.s_globalVariables.Player);
	}

	[Fact]
	public void SignedInMobageUserLogsInAtStartAsHisAccountUntilLoggedOut()
	{
		// With this variable set, the boot signs in without a tap as account 3; the finally block
		// clears it so later boots start without it.
		Environment.SetEnvironmentVariable("BRIDAFEN_MOBAGE_USER", "casey");
		try
		{
			TestGame.Boot();
			Assert.True(Host.RunUntil(() => BridafenGlobalVariables.s_globalVariables.Player != null, 30f), Device.Screen());
			Assert.Equal(3, IMGameFace.m_account.PlayerID);
			Assert.Equal("casey", IMGameFace.m_account.MobageID);

			// logged out (as the expired session's OK does): the restarted game waits at the login window
			BridafenGameFlow.Singleton.Logout();
			TestGame.WaitFor("LoginWindow");
			// The extra 3 seconds check that the restarted game stays at the login window instead
			// of signing in again.
			Host.Run(3f);
			Assert.Null(BridafenGlobalVariables.s_globalVariables.Player);
		}
		finally
		{
			Environment.SetEnvironmentVariable("BRIDAFEN_MOBAGE_USER", null);
		}
	}
}
