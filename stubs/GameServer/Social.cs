// Stand-in for the game server's ally scripts: search, invitations, friendships, Facebook friends and referrals.
using System;
using System.Collections.Generic;

public partial class Account
{
	public List<string> FbInvites { get; set; } = new List<string>();	// Facebook ids this player invited to the game
	public bool Referred { get; set; }					// chose who brought him to the game
	public bool SocialChanged { get; set; }				// another player changed his allies or invitations
}

public static class Allies
{
	public static void Register()
	{
		Server.Route("SearchUsers.php", r => Accounts.Session(r, SearchUsers));
		Server.Route("InviteUser.php", r => Accounts.Session(r, InviteUser));
		Server.Route("AcceptRejectInvitation.php", r => Accounts.Session(r, AcceptRejectInvitation));
		Server.Route("DeleteFriend.php", r => Accounts.Session(r, DeleteFriend));
		Server.Route("GetFriendProgress.php", r => Accounts.Session(r, GetFriendProgress));
		Server.Route("RecordFBInvite.php", r => Accounts.Session(r, RecordFBInvite));
		Server.Route("SelectFBFriends.php", r => Accounts.Session(r, SelectFBFriends));
		Server.Route("GetReferrals.php", r => Accounts.Session(r, GetReferrals));
		Server.Route("AwardReferral.php", r => Accounts.Session(r, AwardReferral));
	}

	// A new id for a friendship or an invitation, unique among all players.
	static int NewLinkId()
	{
		int id = 0;
		foreach (Account x in Accounts.All)
		{
			foreach (Ally l in x.Allies) id = Math.Max(id, l.Id);
			foreach (Ally l in x.Invitations) id = Math.Max(id, l.Id);
		}
		return id + 1;
	}

	// name: players whose name holds it (any case), each with the hero he lends; friendID the friendship when already allies.
	static object SearchUsers(Request r, Account a)
	{
		string name = r.Field("name").Trim();
		List<object> found = new List<object>();
		foreach (Account other in Accounts.All)
		{
			if (other != a && name.Length > 0 && other.DisplayName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 && found.Count < 20)
			{
				Ally link = a.Allies.Find(x => x.PlayerId == other.Id) ?? new Ally { Id = 0, PlayerId = other.Id };
				found.Add(Player.SocialRow(other, link));
			}
		}
		return Server.Ok(new { search = found });
	}

	// userid: asks that player to be an ally. -22 already asked (or allies), -23 he already asked the player.
	static object InviteUser(Request r, Account a)
	{
		Account other = Accounts.Find(r.IntField("userid", -1));
		if (other == null || other == a)
		{
			return Server.Fail(-1);
		}
		if (other.Invitations.Exists(x => x.PlayerId == a.Id) || a.Allies.Exists(x => x.PlayerId == other.Id))
		{
			return Server.Fail(-22);
		}
		if (a.Invitations.Exists(x => x.PlayerId == other.Id))
		{
			return Server.Fail(-23);
		}
		other.Invitations.Add(new Ally { Id = NewLinkId(), PlayerId = a.Id });
		other.SocialChanged = true;
		return Server.Ok();
	}

	// invID: invitation ids, comma separated; accept 1 makes each inviter an ally while both lists have room, 0 drops them.
	// Answers whether the player's list (playerLimit) or an inviter's (otherLimit) was full, then the player's social tables.
	static object AcceptRejectInvitation(Request r, Account a)
	{
		bool accept = r.IntField("accept") == 1;
		bool playerLimit = false;
		bool otherLimit = false;
		foreach (string part in r.Field("invID").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			int id;
			Ally inv = int.TryParse(part.Trim(), out id) ? a.Invitations.Find(x => x.Id == id) : null;
			if (inv == null)
			{
				continue;
			}
			Account other = Accounts.Find(inv.PlayerId);
			if (accept && other != null)
			{
				if (a.Allies.Count >= a.NumFriends)
				{
					playerLimit = true;
					continue;
				}
				if (other.Allies.Count >= other.NumFriends)
				{
					otherLimit = true;
					continue;
				}
				int link = NewLinkId();
				a.Allies.Add(new Ally { Id = link, PlayerId = other.Id });
				other.Allies.Add(new Ally { Id = link, PlayerId = a.Id });
				other.SocialChanged = true;
			}
			a.Invitations.Remove(inv);
		}
		List<object> entries = new List<object> { new { playerLimit = playerLimit, otherLimit = otherLimit } };
		entries.AddRange(Player.SocialTables(a));
		return Server.Ok(entries.ToArray());
	}

	// friendID: ends that friendship on both sides.
	static object DeleteFriend(Request r, Account a)
	{
		int id = r.IntField("friendID", -1);
		Ally link = a.Allies.Find(x => x.Id == id);
		if (link == null)
		{
			return Server.Fail(-1);
		}
		a.Allies.Remove(link);
		Account other = Accounts.Find(link.PlayerId);
		if (other != null)
		{
			other.Allies.RemoveAll(x => x.Id == id);
			other.SocialChanged = true;
		}
		return Server.Ok(Player.SocialTables(a));
	}

	// ids: Facebook ids; those who play, with their player id, map progress and last login.
	static object GetFriendProgress(Request r, Account a)
	{
		List<object> progress = new List<object>();
		foreach (string fbId in r.Field("ids").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			Account other = Accounts.FindByFbId(fbId.Trim());
			if (other != null)
			{
				progress.Add(new { fbid = other.FbId, playerID = other.Id, mapProgress = other.MapProgress, login = other.m_login.ToString(Server.TimeFormat) });
			}
		}
		return Server.Ok(new { progress = progress });
	}

	// fbID: a Facebook friend the player invited to the game.
	static object RecordFBInvite(Request r, Account a)
	{
		string fbId = r.Field("fbID");
		if (fbId.Length > 0 && !a.FbInvites.Contains(fbId))
		{
			a.FbInvites.Add(fbId);
		}
		return Server.Ok();
	}

	// friends: the player's Facebook friends who play. Says whether social cubes wait and whether his allies changed.
	static object SelectFBFriends(Request r, Account a)
	{
		int changed = a.SocialChanged ? 1 : 0;
		a.SocialChanged = false;
		return Server.Ok(new { checkin = new { tempCurrency2 = a.TempCurrency2, socialUpdate = changed } });
	}

	// fbID: the player's; the Facebook ids of the players who invited him, until he chose one.
	static object GetReferrals(Request r, Account a)
	{
		List<object> referrals = new List<object>();
		string fbId = r.Field("fbID");
		foreach (Account other in Accounts.All)
		{
			if (!a.Referred && other != a && fbId.Length > 0 && other.FbInvites.Contains(fbId))
			{
				referrals.Add(new { fbid = other.FbId, playerID = other.Id });
			}
		}
		return Server.Ok(new { referrals = referrals });
	}

	// refPlayerID: the player who brought him; that player gets a referral bonus in his inbox, once.
	static object AwardReferral(Request r, Account a)
	{
		Account other = Accounts.Find(r.IntField("refPlayerID", -1));
		if (a.Referred || other == null || other == a || !other.FbInvites.Contains(a.FbId))
		{
			return Server.Fail(-1);
		}
		a.Referred = true;
		string name = r.Field("playerName", a.DisplayName);
		other.Rewards.Add(new RewardMsg { Id = other.NewId(), Title = "Referral", Description = name + " joined the game.", Length = Inbox.c_rewardMinutes, RewardId = 0, Num = StaticData.Setting("m_referralBonus") });
		return Server.Ok();
	}
}
