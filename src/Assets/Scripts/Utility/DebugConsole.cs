using UnityEngine;
using System.Collections.Generic;

/** The game's log: every line goes to Debug. Debug commands are registered by name. */
public static class DebugConsole
{
	public delegate void CommandCallback(string[] args);

	static Dictionary<string, CommandCallback> s_commands = new Dictionary<string, CommandCallback>();

	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	public static void RegisterCommand(string name, CommandCallback callback)
	{
		s_commands[name] = callback;
	}
}

