// Stand-in for the Facebook Graph paths the game reads (/ID, /ID/friends, /ID/picture), answered from the accounts.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Answers Graph-style requests for a numeric user id, his friends or his picture from the game's
/// accounts and their seeded friends rather than from Facebook.
/// </summary>
public static class Graph
{
	static readonly byte[] s_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	public static void Register()
	{
		Server.Route("/", Answer);
	}

	static object Answer(Request r)
	{
		string[] parts = r.Path.Trim('/').Split('/');
		if (parts.Length > 2 || !Regex.IsMatch(parts[0], "^[0-9]+$"))
		{
			return null;
		}
		string id = parts[0];
		string what = parts.Length == 2 ? parts[1] : string.Empty;
		Match m = Regex.Match(r.Field("fields"), @"picture\.width\((\d+)\)");
		int size = m.Success ? int.Parse(m.Groups[1].Value) : 50;
		Account a = Accounts.FindByFbId(id);

		if (what == "picture")
		{
			// Every picture request gets the same fixed image whatever size is asked, while
			// Facebook serves the user's own profile picture.
			return s_png;
		}
		// Friends are both ways: the user's seeded friends and every player who has him among his.
		if (what == "friends")
		{
			List<object> data = new List<object>();
			List<string> listed = new List<string>();
			foreach (Friend f in a != null ? a.Friends : new List<Friend>())
			{
				data.Add(User(f.Id, f.Name, Accounts.FindByFbId(f.Id) != null, size));
				listed.Add(f.Id);
			}
			foreach (Account x in Accounts.All)
			{
				if (x.FbId.Length > 0 && !listed.Contains(x.FbId) && x.Friends.Exists(f => f.Id == id))
				{
					data.Add(User(x.FbId, x.DisplayName, true, size));
				}
			}
			return new { data = data };
		}
		if (what.Length == 0)
		{
			if (a != null)
			{
				return User(id, a.DisplayName, true, size);
			}
			foreach (Account x in Accounts.All)
			{
				Friend f = x.Friends.Find(y => y.Id == id);
				if (f != null)
				{
					return User(id, f.Name, false, size);
				}
			}
		}
		return new { error = new { message = "Unsupported get request.", type = "GraphMethodException", code = 100 } };
	}

	// Facebook sends "installed" only for users of the app.
	static Dictionary<string, object> User(string id, string name, bool installed, int size)
	{
		int space = name.IndexOf(' ');
		Dictionary<string, object> user = new Dictionary<string, object>();
		user["id"] = id;
		user["name"] = name;
		user["first_name"] = space < 0 ? name : name.Substring(0, space);
		user["last_name"] = space < 0 ? name : name.Substring(space + 1);
		if (installed)
		{
			user["installed"] = true;
		}
		string url = "https://graph.facebook.com/" + id + "/picture?width=" + size + "&height=" + size;
		user["picture"] = new { data = new { url = url } };
		return user;
	}
}
