using System;
using UnityEngine;
using Xunit;

// The battle on the first level's map (Data/Projects/Map_00_03.json, the tutorial world's fourth stage: two paths, two melee and two ranged spots, two waves).
public class BattleTests
{
	// From the start: guest login, the first stage on Easy beside the suggested ally; the battle board loads Map_00_03.
	static BridafenGameBoard StartBattle(Action<Account> seed = null)
	{
		for (int i = 0; i < 4; i++)
			CAssetManager.Singleton.UnloadProject("Map_00_03", null);	// a previous test's board, left loaded
		if (seed == null)
			TestGame.LogIn();
		else
		{
			TestGame.Boot();
			seed(Accounts.Find(1));
			TestGame.WaitFor("LoginWindow");
			TestGame.Tap("LoginWindow/m_panel/GuestButton");
			Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("GameBoard"), 30f));
			Host.Run(1f);
		}
		BridafenGameBoard b = BridafenGameBoard.s_gameBoard;
		TestGame.StartFirstStage();
		Assert.True(Host.RunUntil(() => CWindowManager.Singleton.IsWindowOpen("BridafenGameBoardUi"), 60f), Device.Screen());
		Assert.Equal("Map_00_03", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
		return b;
	}

	// Taps a spot, then a hero of the menu twice (select, confirm).
	static void Place(BridafenGameBoard b, string spot, string entry, int heroes)
	{
		TestGame.Tap(spot);
		TestGame.Tap("CharacterSelectMenu/" + entry);
		TestGame.Tap("CharacterSelectMenu/" + entry);
		Assert.True(Host.RunUntil(() => b.m_activeHeroes.Count == heroes, 5f));
	}

	// Calls the first wave and plays until the board has shown its winner (the level's end goes to the server: FinishLevel);
	// answers the run of per-frame sync hashes (the lock-step hash of every hero and creep, which only PvP checks).
	static ulong ReleaseAndPlayOut(BridafenGameBoard b)
	{
		TestGame.Tap("m_earlyReleases0/Button");
		ulong hashes = 0;
		Assert.True(Host.RunUntil(() =>
		{
			P31.IdolCrc32 frame = new P31.IdolCrc32();
			b.m_activeHeroes.ForEach(h => h.Hash(frame));
			b.m_activeCreeps.ForEach(c => c.Hash(frame));
			hashes = hashes * 31 + frame.CrcValue;
			return Host.Log.Exists(l => l.Contains("Level Lost")) || (b.m_waves.WavesDone() && b.m_activeCreeps.Count == 0);
		}, 150f));
		Host.Run(1f);
		return hashes;
	}

	static string PlayOut(BridafenGameBoard b)
	{
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		Assert.Equal(50, b.m_players[0].m_gold);		// the first camp costs 0
		Place(b, "m_debugContainer/RangedSpot#0", "Entry0001", 2);		// the Archer
		Assert.Equal(0, b.m_players[0].m_gold);		// the second 50
		ulong hashes = ReleaseAndPlayOut(b);
		Assert.NotEqual(0UL, hashes);
		return b.m_players[0].m_health + "/" + b.m_players[0].m_gold + "/" + b.m_monsterScore + "/" + hashes;
	}

	[Fact]
	public void BattleFromTheBoardToItsEndRepeats()
	{
		BridafenGameBoard b = StartBattle();
		Assert.Contains("m_healthLabel0  \"5\"", Device.Screen());
		string first = PlayOut(b);
		Assert.True(b.m_monsterScore > 0 && b.m_players[0].m_gold > 0, first);	// creeps were killed and their coins collected
		Assert.True(BridafenGameboardUi.Singleton().m_wonLastFight);
		Assert.Equal(first, PlayOut(StartBattle()));
	}

	// The Squire fights the creep that reaches it and hits it on its attack's seventh frame.
	[Fact]
	public void TheMeleeHeroHitsTheCreepItFights()
	{
		BridafenGameBoard b = StartBattle();
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => b.m_activeCreeps.Exists(c => c.m_health < c.m_baseHealth), 60f));
	}

	[Fact]
	public void UpgradeAndSellFromTheRadialMenu()
	{
		BridafenGameBoard b = StartBattle();
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		BridafenHero hero = b.m_activeHeroes[0];
		FixedPoint damage = hero.m_damage;
		TestGame.Tap("m_debugContainer/MeleeSpot");
		TestGame.Tap("m_radialItems1");
		Assert.True(Host.RunUntil(() => hero.m_damage > damage, 2f));
		Assert.Equal(25, b.m_players[0].m_gold);		// the first upgrade costs 25 of the level's 50
		TestGame.Tap("m_debugContainer/MeleeSpot");
		TestGame.Tap("m_radialItems3");
		Assert.True(Host.RunUntil(() => b.m_activeHeroes.Count == 0, 2f));
		Assert.Equal(25, b.m_players[0].m_gold);		// a camp that cost 0 refunds 0
	}

	// Each health upgrade sets the hero's health to its level's share of the whole; one past the settings' last is refused.
	[Fact]
	public void HealthUpgradesScaleToTheirLevelAndStopAtTheLast()
	{
		BridafenGameBoard b = StartBattle();
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		BridafenHero hero = b.m_activeHeroes[0];
		b.m_players[0].m_gold = 10000;
		for (int i = 0; i < 6; i++)
			b.UpgradedTower(0, hero.m_ID, "kHealth");
		Assert.Equal(5, hero.m_battleHealthLvl);
		Assert.InRange(hero.m_health.ToInt(), hero.BattleHealth - 1, hero.BattleHealth);
		Assert.Equal(10000 - 25 - 50 - 100 - 200 - 400, b.m_players[0].m_gold);
	}

	// An empty board: each of the five creeps takes one of the five hearts.
	[Fact]
	public void CreepsThatGetThroughTakeTheHeartsAndLose()
	{
		BridafenGameBoard b = StartBattle();
		ReleaseAndPlayOut(b);
		Assert.Contains("m_healthLabel0  \"0\"", Device.Screen());
		Assert.False(BridafenGameboardUi.Singleton().m_wonLastFight);
		Assert.Contains(Host.Log, l => l.Contains("Level Lost"));
	}

	[Fact]
	public void CallingTheNextWaveEarlyPaysItsBonus()
	{
		BridafenGameBoard b = StartBattle();
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => b.m_waves.m_waveNumber == 1 && b.m_waves.WaitingForNextWave(b.GameClock), 60f));
		int gold = b.m_players[0].m_gold;
		int bonus = FixedPoint.RoundToInt(b.m_waves.TimeUntilNextWave(b.GameClock)) + 10;
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => b.m_players[0].m_gold > gold, 5f));
		Assert.InRange(b.m_players[0].m_gold - gold, bonus - 1, bonus);	// the coin flies out before it counts
		Assert.False(b.m_waves.WaitingForNextWave(b.GameClock));
	}

	// A tap beside a placed hero's menu closes it; the pause button's menu then stops the board and closing it (a tap
	// beside it) lets it go on; a return from the background in battle opens it again. The help shows the map's entries.
	[Fact]
	public void PauseMenuStopsTheBoardUntilItIsClosed()
	{
		BridafenGameBoard b = StartBattle();
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		TestGame.Tap("m_debugContainer/MeleeSpot");
		TestGame.Tap("m_fallthroughCollider");
		Assert.False(CWindowManager.Singleton.IsWindowOpen("CharacterSellMenu"));
		TestGame.Tap("m_earlyReleases0/Button");
		TestGame.Tap("m_pauseButton");
		Assert.True(CWindowManager.Singleton.IsWindowOpen("PauseMenu"));
		FixedPoint clock = b.GameClock;
		Host.Run(2f);
		Assert.Equal(clock, b.GameClock);
		TestGame.Tap("m_fallthroughCollider");
		Assert.False(CWindowManager.Singleton.IsWindowOpen("PauseMenu"));
		Assert.True(Host.RunUntil(() => b.GameClock > clock, 2f));

		Assert.Equal("ok", Device.Execute("pause"));
		Assert.Equal("ok", Device.Execute("resume"));
		Assert.True(CWindowManager.Singleton.IsWindowOpen("PauseMenu"));
		clock = b.GameClock;
		Host.Run(1f);
		Assert.Equal(clock, b.GameClock);
		TestGame.Tap("m_fallthroughCollider");

		TestGame.Tap("BridafenGameBoardUi/m_helpButton");
		TestGame.Tap("m_helpDisplayPrefab(Clone)/m_uiButton#0");
		Assert.Contains("HelpWindow/m_title  \"The Road\"", Device.Screen());
		TestGame.Tap("m_fallthroughCollider");
		TestGame.Tap("m_fallthroughCollider");
		Assert.False(CWindowManager.Singleton.IsWindowOpen("HelpWindow"));
	}

	// The map's trap (an area effect on the south path, active from the start) slows the creeps that walk through it.
	[Fact]
	public void TheMapsTrapSlowsTheCreepsOnItsPath()
	{
		BridafenGameBoard b = StartBattle();
		RalveZo.MapAreaEffect trap = (RalveZo.MapAreaEffect)b.m_mapData.m_activeWaves.m_passiveEvents[0];
		TestGame.Tap("m_earlyReleases0/Button");
		Assert.True(Host.RunUntil(() => b.m_activeCreeps.Exists(c => c.ContainsStatusEffect(trap.m_statusEffect)), 60f));
		BridafenCreep slowed = b.m_activeCreeps.Find(c => c.ContainsStatusEffect(trap.m_statusEffect));
		BridafenCreep other = b.m_activeCreeps.Find(c => c.m_path != trap.m_path);
		Assert.Same(trap.m_path, slowed.m_path);
		Assert.False(other.ContainsStatusEffect(trap.m_statusEffect));
		Assert.True(slowed.m_walkSpeed < other.m_walkSpeed);	// the same bat, slowed
	}

	// The Cleric on the support spot heals the hero picked with the radial menu's support item, not the most hurt one.
	[Fact]
	public void TheHealerHealsTheSupportTargetPickedFromTheRadialMenu()
	{
		BridafenGameBoard b = StartBattle(a => a.HeroDecks[0].List[2] = a.AddHero(106).Id);	// the Cleric for the Frost Mage
		Place(b, "m_debugContainer/MeleeSpot", "Entry0000", 1);
		b.m_players[0].AddMoney(100);
		b.m_waves.m_rangedSpots[0].m_spot.PlaceHero(b.m_heroDeck[1]);
		b.m_waves.m_rangedSpots[2].m_spot.PlaceHero(b.m_heroDeck[2]);
		Assert.True(Host.RunUntil(() => b.m_activeHeroes.Count == 3, 5f));
		Host.Run(3f);
		BridafenHero squire = b.m_waves.m_meleeSpots[1].m_occupied, archer = b.m_waves.m_rangedSpots[0].m_occupied;
		TestGame.Tap("m_debugContainer/RangedSpot");		// the support spot
		Assert.Contains("m_radialItems1/m_icon  [icon_help_sec]", Device.Screen());	// its upgrade heals more
		TestGame.Tap("m_radialItems0/m_icon");				// the support target item
		TestGame.Tap("m_debugContainer/MeleeSpot");			// the Squire
		Assert.True(Host.RunUntil(() => Host.Log.Exists(l => l.Contains("Support Target Selected")), 2f));
		squire.m_health = squire.m_baseHealth - 20;
		archer.m_health = (FixedPoint)5;					// the one it would pick by itself
		Assert.True(Host.RunUntil(() => squire.m_health > squire.m_baseHealth - 20, 10f));
		Assert.Equal((FixedPoint)5, archer.m_health);
	}

	[Fact]
	public void FixedPointRules()
	{
		FixedPoint half = FixedPoint.FromThousandths(500);
		Assert.Equal(3, (FixedPoint.FromInt(7) * half).ToInt());
		Assert.Equal(4, FixedPoint.RoundToInt(FixedPoint.FromInt(7) * half));
		Assert.Equal(14, (FixedPoint.FromInt(7) / half).ToInt());
		Assert.Equal(5, FixedPoint.Sqrt(FixedPoint.FromInt(25)).ToInt());
		Assert.Equal(5, Fixed2.Distance(new Fixed2(FixedPoint.FromInt(0), FixedPoint.FromInt(0)), new Fixed2(FixedPoint.FromInt(3), FixedPoint.FromInt(4))).ToInt());
		Assert.Throws<DivideByZeroException>(() => FixedPoint.One / FixedPoint.Zero);
	}
}
