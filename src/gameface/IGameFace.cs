/*
 * Holds the client's network session state and turns server login replies into that state.
 * IMGameFace keeps the static session fields and the current IMGameFaceAccount, helpers that open
 * web requests with account fields appended, and lookups that pull one value out of a decoded
 * reply's nested Hashtable and ArrayList shape. IMGameFaceAuthenticate either posts a debug login
 * itself and waits on a WWWManager request instance, or takes a result list decoded elsewhere. In
 * both cases it fills IMGameFace.m_account and pushes event, announcement, reward and news flags
 * into the game's singletons. IMPlayerRecord decides from its privacy bits which name and image
 * may be shown for a player.
 */
using UnityEngine;
using System.Collections;

public class IMGameFace
{
    public enum ConfigLoadState
    {
		kNotRequested,
		kLoading,
		kFailed,
		kSucceeded,
    }
    static public long m_uniqueUserID = 0;
    static public int m_accessToken = 0;
    static public long m_opponentUniqueId = 0;
    static public string m_opponentName = null;

    static public IMGameFaceAccount m_account = null;    // login info

    /// <summary>
    /// Endpoint names such as debuglogin.php are appended straight onto this string, so it has to
    /// end with a slash.
    /// </summary>
    public static string m_gameServerURL = "https://gameserver.example/";

    static public bool m_authenticated = false;

    /// <summary>
    /// Set by CR_DebugLogin when the login request finishes with a status other than 1.
    /// </summary>
    static public bool m_authFailed = false;

    public static string c_testSuffix = string.Empty;

    public delegate void NetworkCallbackDelegate(
        bool success,
        string errorString);

    /// <summary>
    /// Set by CR_DebugLogin when the device reports no reachability, before any request is built.
    /// </summary>
    static public bool m_bNoNetwork = false;

    /// <summary>
    /// Added to every form that passes through SetFormAccountVerify, even before an account exists.
    /// </summary>
    static public string s_clientVersion = null;

    /// <summary>
    /// Starts empty; CR_DebugLogin writes a failure tag into it on its no-network and bad-status
    /// paths.
    /// </summary>
    static public string s_lastServerFail = string.Empty;

    /// <summary>
    /// Online and Offline are exact complements. A missing account counts as offline, and an
    /// account counts as online only once its own m_authenticated flag is true.
    /// </summary>
    public static bool Online
    {
        get { return (m_account != null) && (m_account.m_authenticated == true); }
    }

    public static bool Offline
    {
        get { return (m_account == null) || (m_account.m_authenticated == false); }
    }

    /// <summary>
    /// Posts to url with only the verification fields. If building the request throws, the message
    /// is logged and null is returned, so callers must check for null before waiting on the result.
    /// </summary>
    public static WWW OpenURL(string url)
    {
        WWWForm form = new WWWForm();
        SetFormAccountVerify(form);

        WWW result = null;
        try
        {
            result = new WWW(url, form);
        }
        catch (System.Exception error)
        {
            Debug.Log(error.Message);
        }

        return result;
    }

    /// <summary>
    /// Appends the verification fields to the caller's form, so that form is changed in place and
    /// its own fields are sent along with them.
    /// </summary>
    public static WWW OpenURL(string url, WWWForm form)
    {
        SetFormAccountVerify(form);

        WWW result = null;
        try
        {
            result = new WWW(url, form);
        }
        catch (System.Exception error)
        {
            Debug.Log(error.Message);
        }

        return result;
    }

    /// <summary>
    /// Only NotReachable returns false. Carrier and local network reachability both return true,
    /// which says nothing about whether the server answers.
    /// </summary>
    public static bool IsNetworkReachable()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("No network connection");
            return false;
        }
        return true;
    }

    public delegate void ConfigLoadedCallback(bool success);

    /// <summary>
    /// Reads ht[tableKey] as a list and scans it in order. It returns the value from the first
    /// element that has entryKey and whose nested table has valueKey. Elements that have entryKey
    /// but lack valueKey are passed over, and a missing tableKey gives defaultVal.
    /// </summary>
    public static float JsonFloat(Hashtable ht,
                                  string tableKey,
                                  string entryKey,
                                  string valueKey,
                                  float defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        // Convert.ToSingle accepts any IConvertible, so a boxed number or a
                        // numeric string from the decoder both become a float. A value that cannot
                        // be converted throws instead of falling back to defaultVal.
                        return System.Convert.ToSingle(objVal);
                    }
                }
            }
        }
        return defaultVal;
    }

    public static string JsonString(Hashtable ht,
                                    string tableKey,
                                    string entryKey,
                                    string valueKey,
                                    string defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        // Convert.ToString turns a null object into an empty string, so a key that
                        // is present but holds null yields empty rather than defaultVal.
                        return System.Convert.ToString(objVal);
                    }
                }
            }
        }
        return defaultVal;
    }

    /// <summary>
    /// Example: ht maps account to a list holding one table, that table maps player to a table with
    /// id 42, and the keys are account, player, id with default -1; the result is 42. If the first
    /// list element lacked player, the next element would be checked.
    /// </summary>
    public static int JsonInt(Hashtable ht,
                              string tableKey,
                              string entryKey,
                              string valueKey,
                              int defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        // A value outside the 32-bit range makes Convert.ToInt32 throw
                        // OverflowException.
                        return System.Convert.ToInt32(objVal);
                    }
                }
            }
        }

        return defaultVal;
    }

    /// <summary>
    /// Same search as JsonInt but converts to 64 bits, so values beyond the int range come back
    /// whole.
    /// </summary>
    public static long JsonInt64(Hashtable ht,
                              string tableKey,
                              string entryKey,
                              string valueKey,
                              long defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        return System.Convert.ToInt64(objVal);
                    }
                }
            }
        }

        return defaultVal;
    }

    /// <summary>
    /// Writes the client version first and stops there when there is no account, so a request made
    /// before login carries only that field.
    /// </summary>
    public static void SetFormAccountVerify(WWWForm form)
    {
        form.AddField("cv", s_clientVersion);

        if (m_account == null)
            return;

        // With an account, the token and player ID are added. Then the data version from the
        // global version table is added, or -1 when that table is not loaded, and finally a fixed
        // platform field.
        form.AddField("tk", m_account.AccessToken);
        form.AddField("ac", m_account.PlayerID);

        if (BridafenGlobalVariables.s_globalVariables.m_versionTable != null)
            form.AddField("dv", BridafenGlobalVariables.s_globalVariables.m_versionTable.m_staticVersion);
        else
            form.AddField("dv", -1);

        form.AddField("ngServer-platform", "I");
    }
};

public class IMPlayerRecord
{
    /// <summary>
    /// Bit flags with values 1, 2 and 4 that can be combined. For example, 3 lets both friends and
    /// others see the image, while 4 alone hides the image from everyone but shows the real name to
    /// non-friends.
    /// </summary>
    public enum PrivacyFlags
    {
        kShowFriendsImage = 1 << 0,
        kShowOthersImage = 1 << 1,
        kShowOthersName = 1 << 2,
    }

    public int recordId;
    public int currencyAddValid = -1;
    public long uniqueNick;
    string playerName;

    /// <summary>
    /// Write-only; the stored name is read back only through NameToShow.
    /// </summary>
    public string PlayerName { set { playerName = value; } }

    string userName;
    public string UserName
    {
        get { return userName; }
        set { userName = value; }
    }

    public string email;
    public int currency;

    public bool isFriend;
    public PrivacyFlags privacyFlags;

    /// <summary>
    /// Friends are tested against the friends bit and everyone else against the others bit, so for
    /// any one viewer only one of the two bits matters.
    /// </summary>
    public bool ShowImage
    {
        get
        {
            if (isFriend)
                return ((privacyFlags & PrivacyFlags.kShowFriendsImage) != 0);
            else
                return ((privacyFlags & PrivacyFlags.kShowOthersImage) != 0);
        }
    }

    /// <summary>
    /// Friends always see the real name, whatever the flags say.
    /// </summary>
    public bool ShowRealName
    {
        get
        {
            if (isFriend)
                return true;
            else
                return ((privacyFlags & PrivacyFlags.kShowOthersName) != 0);
        }
    }

    /// <summary>
    /// Returns the user name whenever ShowRealName is false; either name is null if it was never
    /// assigned.
    /// </summary>
    public string NameToShow
    {
        get
        {
            if (ShowRealName)
                return playerName;
            else
                return userName;
        }
    }
}

/// <summary>
/// Session data for the logged-in player. It holds the IDs and token sent with requests, a local
/// currency counter, and the server login time with its offset from the device clock.
/// </summary>
public class IMGameFaceAccount
{
    public bool m_authenticated;        // login info

    int m_playerID = 0;
    public int PlayerID { get { return m_playerID; } set { m_playerID = value; } }

    int m_accessToken = 0;
    public int AccessToken { get { return m_accessToken; } set { m_accessToken = value; } }

    string m_debugID = string.Empty;

    string m_facebookID = string.Empty;
    public string FacebookID { get { return m_facebookID; } set { m_facebookID = value; } }

    string m_mobageID;

    string m_gamecenterID = string.Empty;
    public string GameCenterID { get { return m_gamecenterID; } set { m_gamecenterID = value; } }

    string m_googleID = string.Empty;
    public string GoogleID { get { return m_googleID; } set { m_googleID = value; } }

    int m_currency;

    System.DateTime m_login;

    System.DateTime m_localLogin;

    /// <summary>
    /// Setting the server login time also stamps the local time and stores server minus local in
    /// m_deltaTime. Example: a server time of 12:00:10 assigned when the device clock reads
    /// 12:00:00 gives a delta of +10 seconds.
    /// </summary>
    public System.DateTime Login
    {
        get { return m_login; }
        set
        {
            m_login = value;
            m_localLogin = System.DateTime.Now;
            m_deltaTime = m_login.Subtract(m_localLogin);
        }
    }

    public System.DateTime LocalLogin { get { return m_localLogin; } }

    public IMPlayerRecord m_playerRecord;

    public System.TimeSpan m_deltaTime;

    public string DebugID { get { return m_debugID; } set { m_debugID = value; } }
    public string MobageID { get { return m_mobageID; } set { m_mobageID = value; } }

    /// <summary>
    /// Adds only the token and player ID. The static IMGameFace.SetFormAccountVerify also adds the
    /// client version, the data version and the platform field.
    /// </summary>
    public void SetFormAccountVerify(WWWForm form)
    {
        form.AddField("tk", m_accessToken);
        form.AddField("ac", m_playerID);
    }

    public void AddCurrency(int amount)
    {
        // Adjusts only the local counter. A negative amount subtracts from it.
        m_currency += amount;
    }

    public void SetCurrency(int amount)
    {
        m_currency = amount;
    }

    public int GetCurrency()
    {
        return m_currency;
    }
};

public static class IMGameFaceAuthenticate
{
    /// <summary>
    /// While this still equals UNSET, CR_DebugLogin ends at once. It records no failure and does
    /// not call the callback.
    /// </summary>
    static public string m_uniqueID = "UNSET";

    public delegate void LoginCallback();
    
    /// <summary>
    /// kMaxAuthMethods comes last, so its value, 4, equals the number of methods listed before it.
    /// </summary>
    public enum authMethod
    {
        kDebug,
        kFacebook,
        kGameCenter,
        kGoogle,
        kMaxAuthMethods
    }

    static public IEnumerator CR_DebugLogin(LoginCallback lc)
    {
		if (m_uniqueID == "UNSET")
			yield break;

        // The reply is saved here, under persistent data, in one file per unique ID.
        string filepath = Application.persistentDataPath + "/" + m_uniqueID + "_account.json";

        // With no network, the coroutine records the failure and ends before any request is built.
        // The callback is not called.
        if (!IMGameFace.IsNetworkReachable())
        {
			Debug.Log(" No Network for gameface connection ");

            bool loadFromFile = false;

            if (loadFromFile)
            {
                IMGameFace.s_lastServerFail = "NETWORK_ERROR_LOAD_FROM_FILE";
            }
            else
            {
				IMGameFace.s_lastServerFail = "NETWORK_ERROR";
            }
            IMGameFace.m_bNoNetwork = true;

            yield break;
        }

        Debug.Log("Debug login attempt");
        Debug.Log("  uniqueID " + m_uniqueID);

        WWWForm form = new WWWForm();
	
		form.AddField("debugid", m_uniqueID.ToString());

        string URL = IMGameFace.m_gameServerURL + "debuglogin.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();

        // The request runs as its own coroutine on the WWWManager. This coroutine then polls the
        // shared request instance once per frame until it reports finished.
        WWWManager.Singleton.StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
        {
            yield return null;
        }

        // Any status other than 1 counts as failure. m_authFailed is set and the coroutine ends
        // without touching the account or calling the callback.
        if (ri.m_status != 1)
        {
			IMGameFace.m_authFailed = true;
			IMGameFace.s_lastServerFail = "NETWORK_ERROR";
			yield break;
        }
        if (IMGameFace.m_account == null)
        {
            IMGameFace.m_account = new IMGameFaceAccount();
        }
        // The account is marked authenticated before the reply is read, so Online becomes true
        // even if no entry carries account data.
        IMGameFace.m_account.m_authenticated = true;

        ArrayList al = ri.m_results;
        string json = ri.m_json;
			
        // Each decoded entry is handled on its own. The account check is a separate if, so one
        // entry can update both the account and the event state. The event check and the checks
        // after it form one else chain, so an entry that has event skips eventTime, ann, eres and
        // news.
        for (int i = 0; i < al.Count; ++i)
        {
            Hashtable decodedHash = al[i] as Hashtable;

            if (decodedHash.ContainsKey("account"))
            {
                // Each time an account entry is met, the whole reply text is written encrypted to
                // filepath, not just that entry.
                CFileWriter.SaveTextEncrypted(filepath, json);

                IMGameFace.m_account.PlayerID = JsonInt(decodedHash, "account", "player", "id", -1);
                IMGameFace.m_account.AccessToken = JsonInt(decodedHash, "account", "player", "tokenID", -1);
                IMGameFace.m_account.DebugID = JsonString(decodedHash, "account", "player", "debugid", string.Empty);
                IMGameFace.m_account.FacebookID = JsonString(decodedHash, "account", "player", "fbid", string.Empty);
                string mid = JsonString(decodedHash, "account", "player", "mobageID", string.Empty);
                if (mid.Length == 0)
                    IMGameFace.m_account.MobageID = "debug";

                string date = JsonString(decodedHash, "account", "player", "login", string.Empty);
                // Assigning Login also records the local time and the clock offset in m_deltaTime.
                IMGameFace.m_account.Login = System.DateTime.Parse(date);
                Debug.Log(" Loaded account " + IMGameFace.m_account.PlayerID + " " + IMGameFace.m_account.DebugID);
            }

            if (decodedHash.ContainsKey("event"))
            {
                // An event ID of 0 means no event is active, and the cached event info is then
                // cleared.
                int eventID = System.Convert.ToInt32(decodedHash["event"]);

                BridafenState.Singleton.eventActive = eventID != 0;

                if (BridafenState.Singleton.eventActive)
                {					
                    // New event info is requested only when none is cached or the cached ID
                    // differs from the reply's. Repeated logins during the same event therefore do
                    // not fetch it again.
                    if (BridafenState.Singleton.m_currentEventInfo == null || System.Convert.ToInt32(BridafenState.Singleton.m_currentEventInfo.ID) != eventID)
                        BridafenGameFlow.Singleton.GetEventInfo(null);
                }
                else
                    BridafenState.Singleton.m_currentEventInfo = null;
            }
            else if (decodedHash.ContainsKey("eventTime"))
            {
                DebugConsole.Log(decodedHash["eventTime"].ToString());
                // The value is converted through its string form here, while Login passes the raw
                // object to Convert.ToDateTime.
                BridafenState.Singleton.m_eventEndTime = System.Convert.ToDateTime(decodedHash["eventTime"].ToString());
            }
            else if (decodedHash.ContainsKey("ann"))
            {
                ArrayList annAL = decodedHash["ann"] as ArrayList;
				
                // The factory builds the announcement rows as database objects. Each one is then
                // cast into a typed list before being checked.
                System.Collections.Generic.List<DatabaseObject> annDBObjs = EditableDataObjectFactory.CreateTable(typeof(Announcement), annAL);
                System.Collections.Generic.List<Announcement> announcements = new System.Collections.Generic.List<Announcement>();

                for (int j = 0; j < annDBObjs.Count; ++j)
                {
                    announcements.Add(annDBObjs[j] as Announcement);
                }

                BridafenGameFlow.Singleton.CheckAnnouncements(announcements, true);
            }
            else if (decodedHash.ContainsKey("eres"))
            {
                int cnt = System.Convert.ToInt32(decodedHash["eres"]);

                // Only whether the count is above zero is kept.
                BridafenState.Singleton.eventRewardsWaiting = cnt > 0;
            }
            else if (decodedHash.ContainsKey("news"))
            {
                InfoMsgWindow.s_newNews = System.Convert.ToBoolean(decodedHash["news"]);
				// The news alert is on when the player exists and has reward messages or a
				// non-zero m_tempCurrency2, or when the reply flags new news. Because && binds
				// tighter than ||, s_newNews alone turns it on even with no player.
				BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews,
																		BridafenGlobalVariables.s_globalVariables.Player != null &&
																		(BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems != null && BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0 ||
																		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0)
																		|| InfoMsgWindow.s_newNews);
            }
        }
		
		// Reached only after every entry has been processed on the success path; none of the early
		// exits above call it.
		if (lc != null)
		{
			lc();
        }
			
    }

    /// <summary>
    /// Applies a reply that is already decoded, the same way as CR_DebugLogin but with no request,
    /// no reachability check and no file save. The callback runs inside the account branch: once
    /// per account entry, before later entries in the list are applied, and not at all if no entry
    /// has account data.
    /// </summary>
    static public void Login(ArrayList al, LoginCallback lc)
    {
        if (IMGameFace.m_account == null)
        {
            IMGameFace.m_account = new IMGameFaceAccount();
        }
        IMGameFace.m_account.m_authenticated = true;

        for (int j = 0; j < al.Count; ++j)
        {
            Hashtable decodedHash = al[j] as Hashtable;

            if (decodedHash.ContainsKey("account"))
            {
                IMGameFace.m_account.PlayerID = JsonInt(decodedHash, "account", "player", "id", -1);
                IMGameFace.m_account.AccessToken = JsonInt(decodedHash, "account", "player", "tokenID", -1);
                IMGameFace.m_account.DebugID = JsonString(decodedHash, "account", "player", "debugid", string.Empty);
                // Here MobageID is taken straight from the reply, and is empty when the reply
                // lacks it.
                IMGameFace.m_account.MobageID = JsonString(decodedHash, "account", "player", "mobageID", string.Empty);
                IMGameFace.m_account.FacebookID = JsonString(decodedHash, "account", "player", "fbid", string.Empty);

                string date = JsonString(decodedHash, "account", "player", "login", string.Empty);
                IMGameFace.m_account.Login = System.DateTime.Parse(date);
                Debug.Log(" Loaded account " + IMGameFace.m_account.PlayerID + " " + IMGameFace.m_account.DebugID);

                if (lc != null)
                    lc();
            }
            if (decodedHash.ContainsKey("event"))
            {
                int eventID = System.Convert.ToInt32(decodedHash["event"]);

                BridafenState.Singleton.eventActive = eventID != 0;

                if (BridafenState.Singleton.eventActive)
                {
                    if (BridafenState.Singleton.m_currentEventInfo == null || System.Convert.ToInt32(BridafenState.Singleton.m_currentEventInfo.ID) != eventID)
                        BridafenGameFlow.Singleton.GetEventInfo(null);
                }
                else
                    BridafenState.Singleton.m_currentEventInfo = null;
            }
            else if (decodedHash.ContainsKey("eventTime"))
            {
                // The raw object goes straight to Convert.ToDateTime, which accepts a DateTime or
                // a parsable string.
                BridafenState.Singleton.m_eventEndTime = System.Convert.ToDateTime(decodedHash["eventTime"]);
            }
            else if (decodedHash.ContainsKey("ann"))
            {
                ArrayList annAL = decodedHash["ann"] as ArrayList;

                System.Collections.Generic.List<DatabaseObject> annDBObjs = EditableDataObjectFactory.CreateTable(typeof(Announcement), annAL);
                System.Collections.Generic.List<Announcement> announcements = new System.Collections.Generic.List<Announcement>();

                for (int k = 0; k < annDBObjs.Count; ++k)
                {
                    announcements.Add(annDBObjs[k] as Announcement);
                }

                BridafenGameFlow.Singleton.CheckAnnouncements(announcements, true);
            }
            else if (decodedHash.ContainsKey("eres"))
            {
                int cnt = System.Convert.ToInt32(decodedHash["eres"]);

                BridafenState.Singleton.eventRewardsWaiting = cnt > 0;
            }
            else if (decodedHash.ContainsKey("news"))
            {
                InfoMsgWindow.s_newNews = System.Convert.ToBoolean(decodedHash["news"]);
				BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews,
																		BridafenGlobalVariables.s_globalVariables.Player != null &&
																		(BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems != null && BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0 ||
																		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0)
																		|| InfoMsgWindow.s_newNews);
            }
        }
    }
    /// <summary>
    /// The login methods above call these helpers unqualified, so they resolve to the copies in
    /// this class rather than the IMGameFace ones. Both sets search the nested tables the same way.
    /// </summary>
    public static float JsonFloat(Hashtable ht,
                                  string tableKey,
                                  string entryKey,
                                  string valueKey,
                                  float defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        return System.Convert.ToSingle(objVal);
                    }
                }
            }
        }
        return defaultVal;
    }

    public static string JsonString(Hashtable ht,
                                    string tableKey,
                                    string entryKey,
                                    string valueKey,
                                    string defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        return System.Convert.ToString(objVal);
                    }
                }
            }
        }
        return defaultVal;
    }

    public static int JsonInt(Hashtable ht,
                              string tableKey,
                              string entryKey,
                              string valueKey,
                              int defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        return System.Convert.ToInt32(objVal);
                    }
                }
            }
        }

        return defaultVal;
    }

    public static long JsonInt64(Hashtable ht,
                              string tableKey,
                              string entryKey,
                              string valueKey,
                              long defaultVal)
    {
        if (ht.ContainsKey(tableKey))
        {
            ArrayList al = ht[tableKey] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable txdataArray = al[i] as Hashtable;

                if (txdataArray.ContainsKey(entryKey))
                {
                    Hashtable account = txdataArray[entryKey] as Hashtable;

                    if (account.ContainsKey(valueKey))
                    {
                        object objVal = account[valueKey];
                        return System.Convert.ToInt64(objVal);
                    }
                }
            }
        }

        return defaultVal;
    }

    /// <summary>
    /// Walks the packages list and appends to the caller's lists without clearing them. A package
    /// ID of 0 and a power ID of -1 are skipped. Example: one entry with packageID 5 and powerID -1
    /// and a second with packageID 0 and powerID 2 add 5 to purchases and 2 to powers.
    /// </summary>
    private static void UnpackPurchases(Hashtable ht, ref System.Collections.Generic.List<int> purchases, ref System.Collections.Generic.List<int> powers)
    {
        if (ht.ContainsKey("packages"))
        {
            ArrayList al = ht["packages"] as ArrayList;

            for (int i = 0; i < al.Count; ++i)
            {
                Hashtable package = al[i] as Hashtable;

                if (package.ContainsKey("package"))
                {
                    Hashtable purchase = package["package"] as Hashtable;

                    if (purchase.ContainsKey("packageID"))
                    {
                        object packageID = purchase["packageID"];
                        int iPackageID = System.Convert.ToInt32(packageID);

                        if (iPackageID != 0)
                            purchases.Add(iPackageID);
                    }
                    // Checked separately from packageID, so a package whose ID is skipped can
                    // still contribute its power.
                    if (purchase.ContainsKey("powerID"))
                    {
                        object powerID = purchase["powerID"];
                        int iPowerID = System.Convert.ToInt32(powerID);

                        if (iPowerID != -1)
                            powers.Add(iPowerID);
                    }
                }
            }
        }
    }

    public static void UnpackConfig(Hashtable json)
    {
    }

    private static void UnpackNews(Hashtable json)
    {
    }
}
