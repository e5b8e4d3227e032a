using System;
using System.Threading;
using UnityEngine;
using Xunit;

// The store (premium currency for money, items for premium currency), the recruiter, energy.
public class StoreTests
{
	static CPlayer Player { get { return BridafenGlobalVariables.s_globalVariables.Player; } }

	// Boots, gives the first seeded account (the guest's) its premium balance and energy (counted that long ago), logs in as the guest.
	static Account LogIn(int premium, int energy, int countedSecondsAgo = 0)
	{
		TestGame.Boot();
		RefillTimer.s_instances.Clear();	// the last test's timers, dropped without OnDestroy
		Account a = Accounts.All[0];
		a.PremiumCurrency = premium;
		a.Energy = energy;
		a.RechargeTime = DateTime.Now.AddSeconds(-countedSecondsAgo);
		TestGame.WaitFor("LoginWindow");
		TestGame.Tap("LoginWindow/m_panel/GuestButton");
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard") && Player.m_premiumCoins == premium, 30f), "no board after login\n" + Device.Screen());
		Host.Run(1f);
		return a;
	}

	// Opens the store from its building in town, on a tab, until that tab's first item shows.
	static void OpenStore(string tab, string firstItem)
	{
		TestGame.Tap("m_campsContainer/Store");
		TestGame.WaitFor("StoreWindow");
		if (tab != null) TestGame.Tap("StoreWindow/" + tab);
		TestGame.WaitFor("Entry0000/m_title  \"" + firstItem);
	}

	[Fact]
	public void BuyingEnergyWithPremiumCurrencyRefillsItAndSpendsTheBalance()
	{
		Account a = LogIn(25, 5);
		OpenStore("m_itemsButton", "Energy Refill");
		TestGame.Tap("m_gridEx/Entry0000");
		TestGame.WaitFor("Buy Energy Refill for 10 gold?");
		TestGame.Tap("ModalDialog", "OnButton2");

		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is StorePopup, 10f), Device.Screen());
		Assert.Contains("Energy Refilled", Device.Screen("StorePopup"));
		Assert.Equal(20, Player.m_playerDBData.CurrentEnergy);
		Assert.Equal(20, a.Energy);
		Assert.Equal(15, a.PremiumCurrency);
		Assert.True(Host.RunUntil(() => Player.m_premiumCoins == 15, 5f));
	}

	[Fact]
	public void AnItemCostingMoreThanTheBalanceOffersGoldAndSpendsNothing()
	{
		Account a = LogIn(5, 5);
		OpenStore("m_itemsButton", "Energy Refill");
		TestGame.Tap("m_gridEx/Entry0000");
		TestGame.WaitFor("You have 5 gold; this costs 10. Buy more gold?");
		TestGame.Tap("ModalDialog", "OnButton1");
		Host.Run(1f);
		Assert.Equal(5, a.PremiumCurrency);
		Assert.Equal(5, a.Energy);
		Assert.Equal(5, Player.m_playerDBData.CurrentEnergy);
	}

	[Fact]
	public void OpeningTheStoreAtEnergyShowsTheItemsAsTheyArrive()
	{
		LogIn(0, 0);
		BridafenGameFlow.Singleton.OpenStoreToEnergy();		// the store button of the out-of-energy dialog
		TestGame.WaitFor("Energy Refill");
		Assert.Contains("[ffON]", Device.Screen("StoreWindow/m_itemsButtonBG"));
	}

	[Fact]
	public void BuyingPremiumCurrencyForMoneyIsCancelledByTheBilling()
	{
		Account a = LogIn(25, 20);
		OpenStore(null, "100 Gold Cubes");	// it opens on its gold cubes tab
		TestGame.Tap("m_gridEx/Entry0000");
		TestGame.WaitFor("Your purchase was cancelled.");
		Assert.Equal(25, a.PremiumCurrency);
		Assert.Equal(25, Player.m_premiumCoins);
	}

	[Fact]
	public void ARecruiterClaimSpendsSocialCubesAndAddsTheDrawnHero()
	{
		Account a = LogIn(0, 20);
		int heroes = Player.m_heroes.Count;
		TestGame.Tap("CommonUI/m_recruiterButton");
		TestGame.WaitFor("Basic Recruit");
		TestGame.Tap("RecruiterWindowNew/m_gridEx/Entry0000");

		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.CurrentWindow is RewardPopup, 10f), Device.Screen());
		Assert.Equal(50, a.Currency2);
		Assert.Equal(50, Player.m_playerDBData.Currency2);
		Assert.Equal(heroes + 1, Player.m_heroes.Count);
		Assert.Equal(a.Heroes[a.Heroes.Count - 1].Id, Player.m_heroes[heroes].m_id);
	}

	[Fact]
	public void TheRefillTimerCountsDownRefillsAndSchedulesTheEnergyFullNotification()
	{
		LogIn(0, 5, 295);
		Assert.Contains(Host.Log, l => l.Contains("Notification scheduled") && l.Contains("Energy Full"));
		Assert.Contains("\"5 / 20\"", Device.Screen("CommonUI/m_energy"));
		Assert.Matches("m_timer  \"00:0[0-5]\"", Device.Screen("CommonUI/m_energy"));

		// Real time passes: the next point comes back and the timer starts again.
		Assert.True(Host.RunUntil(() => { Thread.Sleep(10); return Device.Screen("CommonUI/m_energy").Contains("\"6 / 20\""); }, 60f), Device.Screen("CommonUI"));
		Assert.Matches("m_timer  \"0[45]:[0-5][0-9]\"", Device.Screen("CommonUI/m_energy"));
	}

	// Energy that came back to full and is then spent shows the new balance.
	[Fact]
	public void EnergySpentAfterItRefilledShowsTheNewBalance()
	{
		LogIn(0, 19, 295);
		Assert.Contains("\"19 / 20\"", Device.Screen("CommonUI/m_energy"));
		Assert.True(Host.RunUntil(() => { Thread.Sleep(10); return Device.Screen("CommonUI/m_energy").Contains("\"20 / 20\""); }, 60f), Device.Screen("CommonUI"));
		Player.m_playerDBData.m_energy = 18;	// one spent: counted at the same time, one less
		Host.Run(0.5f);
		Assert.Contains("\"19 / 20\"", Device.Screen("CommonUI/m_energy"));
	}
}
