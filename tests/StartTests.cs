using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Job 1: the start, as `dotnet run --project start` runs it.
public class StartTests : IDisposable
{
	public StartTests()
	{
		IMGameFace.m_gameServerURL = "https://gameserver.example/";
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		GameServerHost.Stop();
	}

	[Fact]
	public void StartShowsTheSplashAndGetsTheServerLocation()
	{
		Game.Boot();
		Assert.True(Host.RunUntil(() => IMGameFace.m_gameServerURL == Game.ServerUrl, 10f));
		Assert.Contains("SplashScreens", Device.Screen());
		Assert.Contains(Host.Log, l => l.Contains("Server Loc " + Game.ServerUrl));
	}

	[Fact]
	public void FailedRequestOffersRetryAndRetryAsksAgain()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", "http://127.0.0.1:1/");
		Game.Boot();
		Assert.True(Host.RunUntil(() => Device.Screen().Contains("Retry"), 10f));
		Assert.Contains("Connection", Device.Screen("ModalDialog"));

		string server = GameServerHost.Start();
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", server);
		Assert.Equal("ok", Device.Execute("tap ModalDialog OnButton1"));
		Assert.True(Host.RunUntil(() => IMGameFace.m_gameServerURL == server, 10f));
	}
}
