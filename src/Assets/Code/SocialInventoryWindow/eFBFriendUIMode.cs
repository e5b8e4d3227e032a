/** What a Facebook friend's button does: invite them, ask them as an ally (they play), or name them as referrer. */
public enum eFBFriendUIMode
{
	kInvite,
	kInstalled,
	kReferral,
}
