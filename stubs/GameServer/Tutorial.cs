// Stand-in for the game server's quest flag script: a progress flag the game saved (the tutorial step, a building's level...) kept on the player's account.
using System.Collections.Generic;

public partial class Account
{
	public Dictionary<string, int> QuestFlags { get; set; } = new Dictionary<string, int>();
}

public static class Tutorial
{
	public static void Register()
	{
		Server.Route("SaveQuestFlag.php", r => Accounts.Session(r, SaveQuestFlag));
	}

	// The flag's new value; GetPlayer.php sends it back in the QuestFlags table.
	static object SaveQuestFlag(Request r, Account a)
	{
		string name = r.Field("name");
		int value;
		if (name.Length == 0 || !int.TryParse(r.Field("value"), out value))
		{
			return Server.Fail(-1000);
		}
		a.QuestFlags[name] = value;
		return Server.Ok();
	}
}
