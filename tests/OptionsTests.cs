/*
 * Tests the options window's GiveCubes debug command and the game's answer to a maintenance reply
 * from the server, both during play and before the login.
 */
using System;
using UnityEngine;
using Xunit;

// Options and debug commands; network and server errors.
public class OptionsTests
{
	[Fact]
	public void DebugGiveCubesFillsTheVaultOnTheServerAndTheCounter()
	{
		TestGame.LogIn();
		TestGame.WaitFor("CommonUI/m_blueCubes  \"500\"");
		CWindowManager.Singleton.OpenWindow("OptionsWindow");
		TestGame.Tap("OptionsWindow", "GiveCubes");
		// The counter shows 2000 with a thousands separator.
		TestGame.WaitFor("CommonUI/m_blueCubes  \"2,000\"");
		Assert.Equal(2000, Accounts.Find(IMGameFace.m_account.PlayerID).Currency1);
	}

	[Fact]
	public void MaintenanceAnswerRestartsTheGame()
	{
		TestGame.LogIn();
		// From here every GetPlayer.php request fails with code -10, which the game shows as the
		// Maintenance dialog.
		Server.Route("GetPlayer.php", r => Server.Fail(-10));
		CWindowManager.Singleton.OpenWindow("OptionsWindow");
		TestGame.Tap("OptionsWindow", "GiveCubes");
		TestGame.WaitFor("\"Maintenance\"");
		Assert.DoesNotContain("LoginWindow", Device.Screen());
		TestGame.Tap("ModalDialog", "OnButton1");
		TestGame.WaitFor("LoginWindow");   // the game started again
		// Two downloads of static data appear in the log, one from the first start and one from
		// the restart after OK.
		Assert.Equal(2, Host.Log.FindAll(l => l == "Start Static Data Download").Count);
	}

	[Fact]
	public void MaintenanceAnswerBeforeTheLoginRestartsTheGame()
	{
		// This server state makes the server answer maintenance from the first request of the
		// boot.
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER_STATE", "maintenance");
		try
		{
			TestGame.Boot();
			TestGame.WaitFor("\"Maintenance\"");
			Environment.SetEnvironmentVariable("BRIDAFEN_SERVER_STATE", null);   // over when the player taps OK
			TestGame.Tap("ModalDialog/m_button1");
			TestGame.WaitFor("LoginWindow");   // the game started again
		}
		finally
		{
			Environment.SetEnvironmentVariable("BRIDAFEN_SERVER_STATE", null);
		}
	}
}
