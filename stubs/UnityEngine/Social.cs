// Stands in for Unity's Social API (Game Center): no platform is here, so the local user never signs in and reports are refused.
using System;

namespace UnityEngine
{
	public class LocalUser
	{
		public bool authenticated { get; private set; }
	}

	public static class Social
	{
		public static LocalUser localUser { get; } = new LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback(localUser.authenticated);
		}
	}
}
