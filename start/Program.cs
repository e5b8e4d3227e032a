// Starts the game and takes the device's commands (tap, drag, key, wait, screen, quit) from standard input.
using System;
using UnityEngine;

Game.Boot();
Host.Step();
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
	if (line.Trim().Length == 0)
	{
		continue;
	}
	string output = Device.Execute(line);
	if (!string.IsNullOrEmpty(output))
	{
		Console.WriteLine(output);
	}
}
GameServerHost.Stop();
