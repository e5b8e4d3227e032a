/*
 * Checks the first steps of a boot: the splash shows and the client takes the server location, and
 * a failed request brings a dialog whose Retry asks again. The assembly attribute runs every test
 * one after another, as they share the static game state, host and environment variables.
 */
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The start, as `dotnet run --project start` runs it.
public class StartTests
{
	[Fact]
	public void StartShowsTheSplashAndGetsTheServerLocation()
	{
		TestGame.Boot();
		Assert.True(Host.RunUntil(() => IMGameFace.m_gameServerURL == Game.ServerUrl, 10f));
		Assert.Contains("SplashScreens", Device.Screen());
		Assert.Contains(Host.Log, l => l.Contains("Server Loc " + Game.ServerUrl));
	}

	[Fact]
	public void FailedRequestOffersRetryAndRetryAsksAgain()
	{
		// Nothing listens on port 1 of the loopback address, so the first request fails.
		TestGame.Boot("http://127.0.0.1:1/");
		Assert.True(Host.RunUntil(() => Device.Screen().Contains("Retry"), 10f));
		Assert.Contains("Connection", Device.Screen("ModalDialog"));

		string server = GameServerHost.Start();
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", server);
		// Once the server is running and the variable names it, Retry repeats the request against
		// that server.
		Assert.Equal("ok", Device.Execute("tap ModalDialog OnButton1"));
		Assert.True(Host.RunUntil(() => IMGameFace.m_gameServerURL == server, 10f));
	}
}
