// Stands in for UnityEngine.Application: a player that is not the editor; level loads go to the host.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		// The scene named is built by the host (Host.LoadScene) after the objects not kept by DontDestroyOnLoad are destroyed.
		public static void LoadLevel(string name)
		{
			Host.LoadLevel(name);
		}

		public static void Quit()
		{
			if (!Host.QuitRequested)
			{
				Host.SendToAll("OnApplicationQuit", null, false);
				Host.QuitRequested = true;
			}
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		// The device's storage: the folder BRIDAFEN_DEVICE names, else one under the temp directory.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("BRIDAFEN_DEVICE");
				path = string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "Bridafen") : path;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}
	}
}
