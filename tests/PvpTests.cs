using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Qube Duels: two starts of the game play each other through the relay; the rules of the lock-step messages.
public class PvpTests : IDisposable
{
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", null);
		GameServerHost.Stop();
	}

	// A start of the game in its own process, on its own device (past the tutorial), driven over stdin.
	class Phone : IDisposable
	{
		readonly Process m_process;
		readonly StringBuilder m_output = new StringBuilder();

		public Phone(string server, string fbUser)
		{
			string device = Path.Combine(Path.GetTempPath(), "bridafen-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(device);
			File.WriteAllText(Path.Combine(device, "playerprefs.json"), "{\"Ints\":{\"QuestFlag.TutorialStep\":255}}");
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false,
			};
			info.Environment["BRIDAFEN_SERVER"] = server;
			info.Environment["BRIDAFEN_DEVICE"] = device;
			info.Environment["BRIDAFEN_FB_USER"] = fbUser;	// the guest gets that Facebook user's account
			m_process = Process.Start(info);
			m_process.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
			m_process.BeginOutputReadLine();
		}

		public string Output
		{
			get { lock (m_output) return m_output.ToString(); }
		}

		public void Send(string command)
		{
			m_process.StandardInput.WriteLine(command);
			m_process.StandardInput.Flush();
		}

		public void Dispose()
		{
			try
			{
				Send("quit");
				if (!m_process.WaitForExit(10000))
				{
					m_process.Kill(true);
				}
			}
			catch (Exception)
			{
			}
			m_process.Dispose();
		}
	}

	// Lets both games run, half a second at a time, until the condition holds.
	static void RunBoth(Phone a, Phone b, Func<bool> done, int seconds, string what)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!done())
		{
			if (DateTime.Now > end)
			{
				string tailA = a.Output, tailB = b.Output;
				Assert.Fail("not reached: " + what + "\n--- A\n" + tailA.Substring(Math.Max(0, tailA.Length - 3000)) + "\n--- B\n" + tailB.Substring(Math.Max(0, tailB.Length - 3000)));
			}
			a.Send("wait 0.5");
			b.Send("wait 0.5");
			Thread.Sleep(500);
		}
	}

	static void FindGame(Phone me, Phone other, string account, string found)
	{
		me.Send("tap LoginWindow/m_panel/GuestButton");
		RunBoth(me, other, () => me.Output.Contains(" Loaded account " + account + " "), 60, "login of account " + account);
		me.Send("wait 5");
		me.Send("tap CommonUI/m_pvpButton");
		me.Send("wait 3");
		me.Send("tap PvPWindow/m_PlayButton");
		RunBoth(me, other, () => me.Output.Contains(found), 60, found);
	}

	[Fact]
	public void TwoStartsPlayEachOtherToASurrender()
	{
		string server = GameServerHost.Start();
		using (Phone a = new Phone(server, "100000000000001"))
		using (Phone b = new Phone(server, "100000000000002"))
		{
			a.Send("wait 2");
			b.Send("wait 2");
			FindGame(a, b, "1", "Creating a room");
			FindGame(b, a, "2", "Joining a room");

			// Decks exchanged, both boards start together in lock step.
			const string started = "Starting Game from ReadyToStart, network active: True";
			RunBoth(a, b, () => a.Output.Contains(started) && b.Output.Contains(started), 90, "both boards started");
			Assert.Contains("Get opponent (2)  questor deck 14", a.Output);
			Assert.Contains("Get opponent (1)  questor deck 1", b.Output);
			b.Send("screen MPGameBoardUI/m_playerInfos1");
			RunBoth(a, b, () => b.Output.Contains("m_playerInfos1/m_rank  \"Rank 5\""), 10, "opponent shown");

			// B places a hero on its own side's spot: both boards add it for player 1.
			b.Send("tap m_debugContainer/MeleeSpot");
			b.Send("tap CharacterSelectMenu/Entry0000");
			b.Send("tap CharacterSelectMenu/Entry0000");
			RunBoth(a, b, () => a.Output.Contains("Added Tower Triggered 1 ") && b.Output.Contains("Added Tower Triggered 1 "), 20, "B's hero on both boards");

			// A surrenders: both games end, B the winner; each reports the match to the server once.
			a.Send("tap GameBoard ForceQuit");
			RunBoth(a, b, () => a.Output.Contains("Game finished - got results") && b.Output.Contains("Game finished - got results"), 60, "both finished");
			Assert.Contains("Player Surrendered 0", b.Output);
			Account loser = Accounts.Find(1), winner = Accounts.Find(2);
			Assert.Equal(new[] { 1, 0, 0 }, new[] { loser.PvpGames, loser.PvpPoints, loser.PvpWinStreak });
			Assert.Equal(new[] { 1, 1, 1 }, new[] { winner.PvpGames, winner.PvpPoints, winner.PvpWinStreak });
			Assert.Equal(4, loser.PvpEnergy);
			Assert.Equal(20, loser.Energy);		// a PvP match costs PvP energy only
			b.Send("screen RewardsPopup/m_pvp");
			RunBoth(a, b, () => b.Output.Contains("m_pvp/m_starDiff  \"+1\""), 10, "rank change on the result screen");
		}
	}

	// Each rank is four of the rank table's stars, as the result screen counts them: the win that crosses a rank is one star.
	[Fact]
	public void AWinAcrossARankShowsOneStar()
	{
		TestGame.LogIn();
		CPlayer player = BridafenGlobalVariables.s_globalVariables.Player;
		RewardPopup popup = (RewardPopup)CWindowManager.Singleton.CacheWindow("RewardsPopup");
		player.m_pvpData = new PVPData { m_points = 3 };
		popup.DisplayPvP(true);
		player.m_pvpData.m_points = 4;
		popup.DisplayPvP(false);
		Assert.Equal(new[] { "+1", "+1", "Rank 4" }, new[] { popup.m_pvp.m_starDiff.text, popup.m_pvp.m_rankDiff.text, popup.m_pvp.m_rank.text });
	}

	class Recorded : GameMessage
	{
		public static List<string> s_order = new List<string>();
		readonly string m_name;

		public Recorded(string name, int playerIndex, int tickAct, int sortVal) : base(playerIndex, 0, tickAct, sortVal)
		{
			m_name = name;
		}

		public override void Execute()
		{
			s_order.Add(m_name);
		}
	}

	static MessagePump NewPump()
	{
		GameObject go = new GameObject("MessagePump");
		go.AddComponent<PhotonView>();
		MessagePump pump = go.AddComponent<MessagePump>();
		TickManager.s_tickManager.ResetTicks();
		return pump;
	}

	// Due messages run by tick, then player, then the sender's order; later ones wait for their tick.
	[Fact]
	public void MessagesRunInTickPlayerAndSendOrder()
	{
		TestGame.Boot();
		MessagePump pump = NewPump();
		Recorded.s_order.Clear();
		pump.ReceivedRemoteMessage(new Recorded("later", 0, 5, 0));
		pump.ReceivedRemoteMessage(new Recorded("p1", 1, 0, 0));
		pump.ReceivedRemoteMessage(new Recorded("p0 second", 0, 0, 1));
		pump.ReceivedRemoteMessage(new Recorded("p0 first", 0, 0, 0));
		pump.TickUpdate(0);
		Assert.Equal(new[] { "p0 first", "p0 second", "p1" }, Recorded.s_order);
	}

	// The opponent's frame hash is checked against this board's for the same tick.
	[Fact]
	public void FrameCrcMismatchIsReported()
	{
		TestGame.LogIn();
		MessagePump pump = NewPump();
		BridafenGameBoard.s_gameBoard.m_crcTest = new CrcDataTest("crc.txt", true);
		BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 0;
		pump.m_networkActive = true;
		pump.TickUpdate(111);
		pump.TickUpdate(111);
		pump.ReceivedRemoteMessage(new FrameMessage(1, 0, 0, 0) { m_frameCrc = 111 });
		pump.ReceivedRemoteMessage(new FrameMessage(1, 0, 0, 1) { m_frameCrc = 222 });
		Host.Log.Clear();
		pump.TickUpdate(111);
		Assert.Single(Host.Log.FindAll(l => l.Contains("Crc Mismatch")));
	}

	// Frames the opponent stopped sending pause the board, and after 15 seconds count as a disconnect.
	[Fact]
	public void SilentOpponentPausesThenDisconnects()
	{
		TestGame.LogIn();
		MessagePump pump = NewPump();
		BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex = 0;
		BridafenGameBoard.s_gameBoard.DisconnectFlagged = false;
		pump.m_networkActive = true;
		for (int i = 0; i <= MessagePump.c_minTickDelay; i++)
		{
			TickManager.s_tickManager.ResetTicks();
			typeof(TickManager).GetField("m_lastTickProcessed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(TickManager.s_tickManager, i);
			pump.TickUpdate(0);
		}
		Assert.True(TickManager.s_tickManager.Paused);
		Assert.True(Host.RunUntil(() => BridafenGameBoard.s_gameBoard.DisconnectFlagged, 20f));
	}
}
