// Stand-in for the game server's record of a player's progress flags (the tutorial step and the like), sent with GetPlayer.php.
using System.Collections.Generic;

public partial class Account
{
	public Dictionary<string, int> QuestFlags { get; set; } = new Dictionary<string, int>();
}
