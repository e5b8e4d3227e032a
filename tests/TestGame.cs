using System;
using System.IO;
using UnityEngine;
using Xunit;

// Starts the game as the start does, on a fresh device (its own storage folder) and a fresh server stand-in.
public static class TestGame
{
	public static void Boot(string server = null)
	{
		GameServerHost.Stop();
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", server);
		string device = Path.Combine(Path.GetTempPath(), "bridafen-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("BRIDAFEN_DEVICE", device);
		IMGameFace.m_gameServerURL = "https://gameserver.example/";
		Game.Boot();
	}

	// Runs frames until the screen shows the text.
	public static void WaitFor(string text, float seconds = 20f)
	{
		Assert.True(Host.RunUntil(() => Device.Screen().Contains(text), seconds), "not shown: " + text + "\n" + Device.Screen());
	}

	public static string Tap(string path, string message = null)
	{
		string result = Device.Tap(path, message);
		Assert.Equal("ok", result);
		return result;
	}
}
