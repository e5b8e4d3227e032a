using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FusionTests : IDisposable
{
	readonly ITestOutputHelper m_out;
	public FusionTests(ITestOutputHelper o) { m_out = o; }
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		GameServerHost.Stop();
	}
	void P(string s) { m_out.WriteLine(string.Join("\n", s.Split('\n').Where(l => !l.Contains("GameBoard") && !l.Contains("CommonUI") && !l.Contains("m_teamSelection") && !l.Contains("m_slideDisplay/") && !l.Contains("Manager") && !l.Contains("GlobalVariables")))); }

	[Fact]
	public void Probe()
	{
		TestGame.Boot();
		TestGame.WaitFor("LoginWindow");
		for (int i = 0; i < 9; i++) Accounts.Find(1).AddHero(101);
		Accounts.Find(1).QuestFlags["EvolutionUnlocked"] = 1;
		TestGame.Tap("LoginWindow", "GuestClicked");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f));
		Host.Run(1f);
		TestGame.Tap("CommonUI", "BarracksClicked");
		Host.Run(1f);
		m_out.WriteLine(string.Join(",", Device.Screen("InventoryWindow/m_slideDisplay").Split((char)10).Where(l => l.Contains("/m_name  ")).Select(l => l.Substring(0, l.IndexOf("/m_name")).Split((char)47).Last())));
		m_out.WriteLine(Device.Execute("tap 0Squire Select"));
		m_out.WriteLine(Device.Execute("tap HeroModificationWindow EvolveClicked"));
		Host.Run(1f);
		P(Device.Screen("EvolutionResultsWindow"));
		m_out.WriteLine(Device.Execute("tap EvolutionResultsWindow HeroSelect"));
		Host.Run(1f);
		m_out.WriteLine(string.Join(",", Device.Screen("InventoryWindow/m_slideDisplay").Split((char)10).Where(l => l.Contains("/m_name  ")).Select(l => l.Substring(0, l.IndexOf("/m_name")).Split((char)47).Last())));
		m_out.WriteLine(Device.Execute("tap 1Squire Select"));
		Host.Run(1f);
		P(Device.Screen("EvolutionResultsWindow"));
		m_out.WriteLine(Device.Execute("drag EvolutionResultsWindow/m_slideDet 0 300"));
		Host.Run(3f);
		P(Device.Screen());
		m_out.WriteLine(string.Join("\n", Host.Log.Where(l => !l.StartsWith("Exception") && !l.StartsWith("   at")).TakeLast(20)));
	}
}
