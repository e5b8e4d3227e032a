// Stands in for the Facebook SDK (FB, FBResult, namespace Facebook): the signed-in user is the BRIDAFEN_FB_USER setting; Graph reads go to the game server stand-in.
using System;
using System.Collections.Generic;
using Facebook;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	const string c_graph = "https://graph.facebook.com/";

	static string s_userId = string.Empty;
	static bool s_loggedOut;
	static int s_requests;

	public static bool IsLoggedIn
	{
		get { return s_userId.Length > 0; }
	}

	public static string UserId
	{
		get { return s_userId; }
	}

	public static string AccessToken
	{
		get { return IsLoggedIn ? "token" + s_userId : string.Empty; }
	}

	// The Facebook user of this device (an id), or empty when nobody is signed in.
	static string SettingUser
	{
		get { return (Environment.GetEnvironmentVariable("BRIDAFEN_FB_USER") ?? string.Empty).Trim(); }
	}

	// The device's signed-in user carries over, unless the game logged out.
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
	{
		s_userId = s_loggedOut ? string.Empty : SettingUser;
		SdkRunner.Later(() => { if (onInitComplete != null) onInitComplete(); });
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		s_userId = SettingUser;
		s_loggedOut = !IsLoggedIn;
		FBResult result = IsLoggedIn
			? new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + s_userId + "\",\"access_token\":\"" + AccessToken + "\"}")
			: new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", "User cancelled login");
		Answer(callback, result);
	}

	public static void Logout()
	{
		s_userId = string.Empty;
		s_loggedOut = true;
	}

	// query is a Graph path with its query string ("me?fields=name"); "me" is the signed-in user.
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null)
	{
		string path = query.TrimStart('/');
		if (path == "me" || path.StartsWith("me?") || path.StartsWith("me/"))
		{
			if (!IsLoggedIn)
			{
				Answer(callback, new FBResult("{\"error\":{\"message\":\"An active access token must be used to query information about the current user.\",\"type\":\"OAuthException\",\"code\":2500}}", "400 Bad Request"));
				return;
			}
			path = s_userId + path.Substring(2);
		}
		string url = c_graph + path + (path.Contains("?") ? "&" : "?") + "access_token=" + AccessToken;
		// Unlike the SDK, POST and DELETE are still sent as a GET, with the method named in the
		// query string.
		if (method != HttpMethod.GET)
		{
			url += "&method=" + method.ToString().ToLowerInvariant();
		}
		SdkRunner.Get(url, (error, text) => { if (callback != null) callback(new FBResult(text, error)); });
	}

	/// <summary>
	/// No request dialog shows, unlike the SDK, and every argument except to and callback is
	/// ignored; the answer's request id is a running count.
	/// </summary>
	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn)
		{
			Answer(callback, new FBResult("{\"error\":{\"message\":\"Not signed in\",\"type\":\"OAuthException\"}}", "Not signed in"));
			return;
		}
		List<string> ids = new List<string>(to ?? new string[0]);
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["request"] = (++s_requests).ToString();
		answer["to"] = ids;
		Answer(callback, new FBResult(MiniJSON.jsonEncode(answer)));
	}

	static void Answer(FacebookDelegate callback, FBResult result)
	{
		if (callback != null)
		{
			SdkRunner.Later(() => callback(result));
		}
	}
}
