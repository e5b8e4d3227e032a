// Stand-in for the game server's check-in, news, announcement, achievement and reward-inbox scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public partial class Account
{
	public DateTime NewsRead { get; set; } = DateTime.MinValue;	// last NewsUpdate.php
}

public static class Inbox
{
	public const int c_rewardMinutes = 7 * 24 * 60;			// how long an earned reward waits in the inbox
	static readonly byte[] s_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	// The live event (id 0: none) and its end; the news and announcements, from Data/Server/inbox.json.
	public static int EventId;
	public static DateTime EventEnd;
	public static List<Dictionary<string, JsonElement>> News = new List<Dictionary<string, JsonElement>>();
	public static List<Dictionary<string, JsonElement>> Announcements = new List<Dictionary<string, JsonElement>>();

	public static void Register()
	{
		using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(GameServerHost.DataPath, "Server", "inbox.json"))))
		{
			JsonElement root = doc.RootElement;
			EventId = root.GetProperty("event").GetProperty("id").GetInt32();
			EventEnd = DateTime.Parse(root.GetProperty("event").GetProperty("end").GetString());
			News = Rows(root.GetProperty("news"));
			Announcements = Rows(root.GetProperty("announcements"));
		}
		Server.Route("Checkin.php", r => Accounts.Session(r, Checkin));
		Server.Route("GetNews.php", r => Accounts.Session(r, a => Server.Ok(new { news = News.FindAll(n => Running(n, "startDate", "endDate")) })));
		Server.Route("NewsUpdate.php", r => Accounts.Session(r, a => { a.NewsRead = DateTime.Now; return Server.Ok(); }));
		Server.Route("GetAnnouncements.php", r => Accounts.Session(r, a => GetAnnouncements(r)));
		Server.Route("EarnAchievement.php", r => Accounts.Session(r, a => EarnAchievement(a, r.IntField("idx"))));
		Server.Route("ClaimAchievement.php", r => Accounts.Session(r, a => ClaimAchievement(a, r.IntField("rewardID"))));
		Server.Route("collectSocial.php", r => Accounts.Session(r, CollectSocial));
		Server.Route("AwardRefBonus.php", r => Accounts.Session(r, a => AwardRefBonus(a, r.IntField("awardID"))));
		foreach (string images in new[] { "/announcements/", "/news/", "/achieveImages/" })
		{
			Server.Route(images, r => s_png);
		}
	}

	// A JSON array of objects as rows of named values.
	public static List<Dictionary<string, JsonElement>> Rows(JsonElement array)
	{
		return array.EnumerateArray().Select(e => e.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone())).ToList();
	}

	static bool Running(Dictionary<string, JsonElement> row, string start, string end)
	{
		DateTime now = DateTime.Now;
		return DateTime.Parse(row[start].GetString()) <= now && now < DateTime.Parse(row[end].GetString());
	}

	// Counts the energy come back since it was last counted (energy is counted at its recharge time).
	static void Recount(ref int energy, int max, ref DateTime time, int rate)
	{
		DateTime now = DateTime.Now;
		if (energy >= max || rate <= 0)
		{
			time = now;
			return;
		}
		int back = (int)((now - time).TotalSeconds / rate);
		energy = Math.Min(max, energy + back);
		time = energy >= max ? now : time.AddSeconds(back * rate);
	}

	// The story energy come back since it was last counted.
	public static void RecountEnergy(Account a)
	{
		int energy = a.Energy;
		DateTime time = a.RechargeTime;
		Recount(ref energy, a.NumEnergy, ref time, StaticData.Setting("m_energyRefilRateInSec"));
		a.Energy = energy;
		a.RechargeTime = time;
	}

	// The energy, whether social cubes wait and whether another player changed his allies or invitations.
	static object Checkin(Account a)
	{
		int pvpEnergy = a.PvpEnergy;
		DateTime pvpTime = a.PvpRechargeTime;
		RecountEnergy(a);
		Recount(ref pvpEnergy, a.NumPVPEnergy, ref pvpTime, StaticData.Setting("m_pvpEnergyRefilRateInSec"));
		a.PvpEnergy = pvpEnergy;
		a.PvpRechargeTime = pvpTime;
		int changed = a.SocialChanged ? 1 : 0;
		a.SocialChanged = false;

		var checkin = new
		{
			energy = a.Energy,
			rechargeTime = a.RechargeTime.ToString(Server.TimeFormat),
			pvpEnergy = a.PvpEnergy,
			pvpRechargeTime = a.PvpRechargeTime.ToString(Server.TimeFormat),
			tempCurrency2 = a.TempCurrency2,
			socialUpdate = changed
		};
		List<object> answer = new List<object> { new { checkin = checkin } };
		answer.AddRange(State(a));
		return Server.Ok(answer.ToArray());
	}

	// The live event and its end, the running announcements and whether there is unread news: sent at check-in (and at login).
	public static object[] State(Account a)
	{
		List<object> anns = new List<object>();
		foreach (Dictionary<string, JsonElement> ann in Announcements.FindAll(x => Running(x, "start", "end")))
		{
			anns.Add(new { ID = ann["ID"], annType = ann["annType"] });
		}
		bool news = News.Exists(n => Running(n, "startDate", "endDate") && DateTime.Parse(n["startDate"].GetString()) > a.NewsRead);
		return new object[] { new { @event = EventId }, new { eventTime = EventEnd.ToString(Server.TimeFormat) }, new { ann = anns }, new { news = news } };
	}

	// ids=1,2,...: {"announcements": [[announcement, ...]]}
	static object GetAnnouncements(Request r)
	{
		List<string> ids = r.Field("ids").Split(',').ToList();
		return Server.Ok(new { announcements = new[] { Announcements.FindAll(x => ids.Contains(x["ID"].GetString())) } });
	}

	static object MsgRow(RewardMsg m)
	{
		return new { id = m.Id, title = m.Title, description = m.Description, time = m.Time.ToString(Server.TimeFormat), length = m.Length, rewardID = m.RewardId, num = m.Num };
	}

	// Sets the achievement's bit (two bits each, as CPlayer.GetAchievement reads them); the first time, its reward waits in the inbox.
	static object EarnAchievement(Account a, int idx)
	{
		JsonElement? ach = StaticData.Row("Achievements", "ID", idx);
		if (idx <= 0 || ach == null)
		{
			return Server.Fail(-1000);
		}
		int bit = (idx - 1) * 2;
		byte[] bits = Convert.FromHexString(a.Achievements ?? string.Empty);
		if (bits.Length > bit / 8 && (bits[bit / 8] & (1 << (7 - bit % 8))) != 0)
		{
			return Server.Ok(new { achievements = a.Achievements });
		}
		a.Achievements = Player.SetBit(a.Achievements, bit + 1);
		int reward = ach.Value.GetProperty("m_Reward").GetInt32();
		if (reward <= 0)
		{
			return Server.Ok(new { achievements = a.Achievements });
		}
		RewardMsg m = new RewardMsg
		{
			Id = a.NewId(),
			Title = ach.Value.GetProperty("m_Title").GetString(),
			Description = ach.Value.GetProperty("m_Description").GetString(),
			Length = c_rewardMinutes,
			RewardId = reward,
			Num = 1
		};
		a.Rewards.Add(m);
		return Server.Ok(new { rewards = MsgRow(m) }, new { achievements = a.Achievements });
	}

	// Gives the reward of an inbox message: cubes (up to the vault's size), energy, or heroes, gotcha packs, summon cubes (Finish.Loot).
	static object ClaimAchievement(Account a, int id)
	{
		RewardMsg m = a.Rewards.Find(x => x.Id == id && x.RewardId > 0);
		JsonElement? desc = m == null ? null : StaticData.Row("RewardDesc", "m_RewardID", m.RewardId);
		if (desc == null || m.Time.AddMinutes(m.Length) < DateTime.Now)
		{
			return Server.Fail(-65);
		}
		a.Rewards.Remove(m);
		int table = desc.Value.GetProperty("m_TableID").GetInt32();
		List<object> rewards = new List<object>();
		switch (desc.Value.GetProperty("m_RewardType").GetString())
		{
			case "C":
				int cubes = Math.Max(0, Math.Min(StaticData.Row("CubeLootTable", "ID", table).Value.GetProperty("m_min").GetInt32() * m.Num, a.NumCurrency - a.Currency1));
				a.Currency1 += cubes;
				rewards.Add(new { Cubes = cubes });
				rewards.Add(new { balance = a.Currency1 });
				break;
			case "E":
				RecountEnergy(a);
				a.Energy += desc.Value.GetProperty("m_num").GetInt32() * m.Num;
				rewards.Add(new { eb = a.Energy });
				rewards.Add(new { Time = a.RechargeTime.ToString(Server.TimeFormat) });
				break;
			default:
				Finish.Loot(a, desc.Value, m.Num, rewards);
				break;
		}
		return Server.Ok(new { rewards = rewards });
	}

	// The social cubes earned from other players' use of the player's hero go into his balance (up to its size).
	static object CollectSocial(Account a)
	{
		int earned = Math.Max(0, Math.Min(a.TempCurrency2, a.NumSocialCurrency - a.Currency2));
		a.Currency2 += earned;
		a.TempCurrency2 = 0;
		return Server.Ok(new { earned = earned }, new { socialBal = a.Currency2 });
	}

	// A referral message (no reward id) gives the referral bonus in social cubes.
	static object AwardRefBonus(Account a, int id)
	{
		RewardMsg m = a.Rewards.Find(x => x.Id == id && x.RewardId <= 0);
		if (m == null)
		{
			return Server.Fail(-65);
		}
		a.Rewards.Remove(m);
		int bonus = StaticData.Setting("m_referralBonus");
		a.Currency2 += bonus;
		return Server.Ok(new { reward = bonus }, new { socialCurrency = a.Currency2 });
	}
}
