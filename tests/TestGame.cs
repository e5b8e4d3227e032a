using System;
using System.IO;
using UnityEngine;
using Xunit;

// Starts the game as the start does, on a fresh device (its own storage folder) and a fresh server stand-in.
public static class TestGame
{
	// fbUser: the Facebook user the phone is signed in to (Robin's by default, whose guest login gets Robin's seeded
	// account, past the tutorial); null: none, and the guest gets a new account.
	public static void Boot(string server = null, string fbUser = "100000000000001")
	{
		GameServerHost.Stop();
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", server);
		Environment.SetEnvironmentVariable("BRIDAFEN_FB_USER", fbUser);
		FB.Login();	// after another test's logout
		string device = Path.Combine(Path.GetTempPath(), "bridafen-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("BRIDAFEN_DEVICE", device);
		IMGameFace.m_gameServerURL = "https://gameserver.example/";
		Game.Boot();
	}

	// Boots, logs in as this device's Mobage guest (Robin's seeded account, through his Facebook id), and runs until the board the game opens after login shows (the GameBoard window with the town
	// and world map, the CommonUI counters over it).
	public static void LogIn()
	{
		Boot();
		WaitFor("LoginWindow");
		Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f), "no board after login\n" + Device.Screen());
		Host.Run(1f);
	}

	// Runs frames until the screen shows the text.
	public static void WaitFor(string text, float seconds = 20f)
	{
		Assert.True(Host.RunUntil(() => Device.Screen().Contains(text), seconds), "not shown: " + text + "\n" + Device.Screen());
	}

	// From the world map, once the Facebook friends who play are known (their scores make the leaderboard): the first
	// stage's level info (once it shows `shown`), a difficulty, the first ally offered.
	public static void StartFirstStage(string difficulty = "EasyClicked", string shown = "52,000")
	{
		Assert.True(Host.RunUntil(() => BridafenGameFlow.Singleton.m_fbFriends.Exists(f => f.m_id > 0), 20f), "no Facebook friends' progress");
		Tap("Stage0_4/m_button");
		WaitFor(shown);
		Tap("LevelInfoWindow", difficulty);
		WaitFor("SocialWindow/m_slideDisplay/0");
		Tap("m_slideDisplay/0Frost Mage", "Clicked");
	}

	public static string Tap(string path, string message = null)
	{
		string result = Device.Tap(path, message);
		Assert.Equal("ok", result);
		return result;
	}
}
