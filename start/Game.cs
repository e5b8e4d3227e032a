// The host's part of Unity: builds the first scene with the game's own components, runs the player loop.
using System;
using UnityEngine;

public static class Game
{
	// What Unity's first scene holds: object path = the game's components on it (found by name in the game's assembly).
	static readonly string[][] s_firstScene =
	{
		new[] { "GlobalVariables", "BridafenGlobalVariables" },
		new[] { "WWWManager", "WWWManager" },
		new[] { "GameFlow", "BridafenGameFlow" },
		new[] { "GameState", "BridafenState" },
		new[] { "TickManager", "TickManager" },
		new[] { "SpriteSorter", "IMSpriteSorter" },
		new[] { "ParticleManager", "ParticleManager" },
		new[] { "ParticleSystem2DManager", "ParticleSystem2DManager" },
		new[] { "VoxelManager", "VoxelManager" },
		new[] { "HeroAssetManager", "HeroAssetManager" },
		new[] { "HeroIconManager", "HeroIconManager" },
		new[] { "HeroUiSheetManager", "HeroUiSheetManager" },
		new[] { "MinionAssetManager", "MinionAssetManager" },
		new[] { "MinionIconManager", "MinionIconManager" },
		new[] { "MinionUiSheetManager", "MinionUiSheetManager" },
	};

	public static string ServerUrl { get; private set; }

	// Starts the game server stand-in on loopback unless BRIDAFEN_SERVER names one, then builds the first scene.
	public static void Boot()
	{
		ServerUrl = Environment.GetEnvironmentVariable("BRIDAFEN_SERVER");
		if (string.IsNullOrEmpty(ServerUrl))
		{
			ServerUrl = GameServerHost.Start();
			Environment.SetEnvironmentVariable("BRIDAFEN_SERVER", ServerUrl);
		}
		Host.Reset();
		SingletonManager.ShutdownAll();   // a previous run's, when booted again in one process
		SyncedRandom.SetSeeds(0, 0);      // the battle's random numbers as at a fresh start
		CAssetLoader.Singleton.Restart();
		LevelInfoWindow.Restart();        // its stage, kept in a static
		Host.LoadScene = LoadScene;
		BuildFirstScene();
	}

	public static void LoadScene(string scene)
	{
		// The empty scene the game loads on restart hands straight on to the first scene.
		BuildFirstScene();
	}

	static void BuildFirstScene()
	{
		var game = System.Reflection.Assembly.Load("Bridafen");
		foreach (var entry in s_firstScene)
		{
			var type = game.GetType(entry[1]);
			if (type == null)
			{
				Debug.LogError("First scene: no component " + entry[1]);
				continue;
			}
			if (UnityEngine.Object.FindObjectOfType(type) != null)
			{
				continue;   // kept through the load (DontDestroyOnLoad)
			}
			// As the editor made it: wired before its Awake runs.
			var go = new GameObject(entry[0]);
			go.SetActive(false);
			Host.Wire(go.AddComponent(type));
			go.SetActive(true);
		}
	}
}
