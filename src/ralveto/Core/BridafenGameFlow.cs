/*
 * Runs the game's startup and player session as a scene singleton. It finds the game server,
 * downloads and links the static data tables, starts the social SDKs and logs the player in, then
 * fetches Facebook profile, friend and opponent data. Control passes through a chain of callbacks:
 * CR_GetServerLoc calls StartStaticDataDownload, the table manager calls back into
 * StaticDataLoaded, which leads to ManifestChecked and then StaticDataCacheLoaded, where login
 * begins. Facebook coroutines that share a busy flag do not overlap, and a call made while one of
 * them is busy returns at once. Logout and Restart reset shared subsystems and reload an empty
 * scene, and the Awake of each instance points the static Singleton at itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Facebook;

public partial class BridafenGameFlow : MonoBehaviour
{
	/// <summary>
	/// Name of the encrypted local file that holds the editor login identity; StaticDataCacheLoaded
	/// creates it on the first run and reads it on later runs.
	/// </summary>
	private const string c_loginAccountName = "login.account";
	public const int c_upgradeLevels = 5;
	/// <summary>
	/// Fixed-point copy of c_upgradeLevels, computed once when the class is first used.
	/// </summary>
	public static FixedPoint c_upgradeLevelsFP = (FixedPoint)c_upgradeLevels;
	/// <summary>
	/// Awake sets this, and Singleton returns it, so it refers to whichever instance woke most
	/// recently.
	/// </summary>
	private static BridafenGameFlow s_instance = null;
	/// <summary>
	/// The login entry points set this to kLoggingIn; a cancel, an error or a device logout sets it
	/// back to kLoggedOut.
	/// </summary>
	public LoginState m_loginState = LoginState.kLoggedOut;
	public static SplashScreenDisplay s_splash = null;
	/// <summary>
	/// Only CR_GetServerLoc sets this, and only to true, when the server reply carries the matching
	/// dev value; StaticDataCacheLoaded uses it to choose the sandbox environment.
	/// </summary>
	public bool m_mobageDev = false;
	public static BridafenGameFlow Singleton { get { return s_instance;}}
	/// <summary>
	/// CR_GetServerLoc stores its callback here so CallbackYes can retry the lookup with the same
	/// continuation.
	/// </summary>
	callback m_serverCallback = null;
	private bool thereIsConnection = false;
	/// <summary>
	/// Static, so SDK initialization happens once per process, even after Restart reloads the scene
	/// and a new instance runs the login path again.
	/// </summary>
	private static bool s_mobageInit = false;
	private static bool achievementLock = false;
	
	/*******        Facebook			*************/
	public Dictionary<string, int> m_collectionIdToCollectionIndex = new Dictionary<string, int> ();
	/// <summary>
	/// Profile of the logged-in player from CR_GetFBSelf. That coroutine sets it to null when it
	/// starts and recreates it only when the reply qualifies, so readers must allow null.
	/// </summary>
	[HideInInspector]
	public FBFriend m_fbSelf = new FBFriend();
	/// <summary>
	/// Friends whose Graph entry has an installed key, gathered across all pages by CR_GetFriends;
	/// CR_GetFriendsPictures adds large picture paths to these same objects.
	/// </summary>
	public List<FBFriend> m_fbFriends = new List<FBFriend>();
	public List<FBFriend> m_nonQubeFBFriends = new List<FBFriend>();
	/// <summary>
	/// Display name built by CR_GetFBSelf; being static, it survives a scene reload, and only the
	/// device path of Logout clears it.
	/// </summary>
	private static string p_fbName = string.Empty;

	private string m_mobageID = string.Empty;
	
	/**************************************************/
	
	public bool m_staticDataLoaded = false;
	
	/// <summary>
	/// Busy flags: CR_GetFriends and CR_GetFriendsPictures share m_gettingFriends, while
	/// CR_GetFBSelf and CR_GetOpponentsPic share m_gettingSelf.
	/// </summary>
	bool m_gettingFriends = false;
	bool m_gettingSelf = false;

	string m_nextNonQubeURL = null;
	CRewardMsgItem m_referralReward = null;
	boolCallback m_referralFailCB = null;
	DateTime m_friendsCheckTime;
	boolCallback m_startCB = null;
	
	public bool m_allowAnnouncement = true;
	private System.Diagnostics.Stopwatch m_stopWatch = new System.Diagnostics.Stopwatch();
	/*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****/
	// unity
	/*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****//*****/
	
	void Awake ()
	{
		s_instance = this;
		achievementLock = false;   // a request still holding it died with the previous game flow
	}
	
	/// <summary>
	/// Opens the splash, then starts the connection test and the server lookup as separate
	/// coroutines. The lookup continues into StartStaticDataDownload, which starts the loading and
	/// login chain, while FB.Init runs alongside.
	/// </summary>
	void Start()
	{
		CWindowManager.Singleton.OpenWindow ("SplashScreens");
		CWindowManager.Singleton.CacheWindow ("ModalDialog");

		StartCoroutine(TestConnection());
		StartCoroutine (CR_GetServerLoc(StartStaticDataDownload));

		FB.Init(OnInitComplete, OnHideUnity);

		if (!Application.isEditor)
		{
			// Mobage events are subscribed only outside the editor, which matches
			// StaticDataCacheLoaded, whose editor path never initializes Mobage.
			Mobage.Mobage.MobageUIVisible += MobageUIVisiableCallback;
			
			Mobage.SocialService.BalanceUpdate += MobageBankBalanceCallback;
		}

		string test_string = "hello";

		HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(test_string));

		string data = "123data";

		byte[] hash = hmac.ComputeHash(Encoding.ASCII.GetBytes(data));
		string byteString = string.Empty;
		for ( int i = 0 ; i < hash.Length ; ++i )
		{
			byteString += hash[i].ToString("X2");
		}
		DebugConsole.Log(byteString);
	}

	/// <summary>
	/// If Facebook reports an existing session, the name is requested at once; in the editor
	/// CR_GetFBSelf runs in any case, using a fixed profile URL.
	/// </summary>
	void OnInitComplete()
	{
		DebugConsole.Log ("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		if ( FB.IsLoggedIn )
		{
			FB.API("me?fields=name", Facebook.HttpMethod.GET, FacebookAPICallBack);
		}

		if (Application.isEditor)
		{
			DebugConsole.Log ("is Editor getfbself");
			StartCoroutine(CR_GetFBSelf());
		}
	}

	void OnHideUnity(bool isGameShown)
	{
		DebugConsole.Log ("Is game showing? " + isGameShown);
	}

	/// <summary>
	/// Shows a waiting dialog while the Mobage overlay is visible and clears it when the overlay
	/// hides.
	/// </summary>
	public void MobageUIVisiableCallback (Mobage.Mobage.MobageUIVisibleNotification note)
	{
		bool visible = note.visible;

		DebugConsole.Log ("Mobage UI Visible " + visible);

		if ( visible )
		{
			CUIManager.Singleton.EnableWaitingDialog();
		}
		else
		{
			CUIManager.Singleton.DisableDialog ();
		}
	}

	public void MobageBankBalanceCallback (Mobage.SocialService.BalanceUpdateNotification note)
	{

		// The notification itself is not read; the current balance is fetched again and delivered
		// to CurrentBalanceCallback.
		Mobage.SocialService.getCurrentBalance (CurrentBalanceCallback);
	}

	void CurrentBalanceCallback(Mobage.SimpleAPIStatus status, Mobage.Error error, string currencyName, string currencyIcon, int balance)
	{
		DebugConsole.Log("GameFlow Balance status - " + status.ToString());
		if ( error != null ){
			DebugConsole.Log(" Error - " + error.description);
		}

		// Only a successful status updates m_premiumCoins, but the currency displays are refreshed
		// in every case, so a failed fetch redraws the previous value.
		if ( status == Mobage.SimpleAPIStatus.SimpleAPIStatusSuccess ){
			DebugConsole.Log("Name " + currencyName + "\nIcon " + currencyIcon + "\nBal " + balance);

			if ( BridafenGlobalVariables.s_globalVariables.Player != null ){
				BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins = balance;
			}
		}
		if ( CommonUI.s_commonUI != null ) {
			CommonUI.s_commonUI.UpdateCurrency ();
		}
		CWindowManager.Singleton.MessageOpenWindows ("UpdateCurrencyCounts");

	}

	/// <summary>
	/// Polls the server-location request once per frame until it finishes. On status 1 it applies
	/// each returned row and runs cb; otherwise it shows a retry dialog whose button restarts this
	/// coroutine with the stored callback, so cb never runs on a failed attempt.
	/// </summary>
	public IEnumerator CR_GetServerLoc(callback cb)
	{
		// Stored before the first yield so that a retry started from the failure dialog resumes
		// the same chain.
		m_serverCallback = cb;
		yield return new WaitForSeconds (0.1f);
		
		string URL = "https://game-server.example/GetServerLoc.php";
		// build the form
		WWWForm form = new WWWForm ();
		
		// add client version 
		form.AddField ("clientVersion", IMGameFace.s_clientVersion);
		
		// Request a connection
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance ();
		StartCoroutine (WWWManager.Singleton.CR_WWWRequest (URL, form, ri));
		
		while (!ri.m_finished)
		{
			yield return null;
		}
		
		// Set the parameters based on the results from the server
		if (ri.m_status == 1)
		{
			// parse each entry in the results
			ArrayList al = ri.m_results;
			// Rows are applied in order, so if several rows carry a server key, the last one wins.
			for (int i = 0 ; i < al.Count ; ++i)
			{
				  Hashtable ht = al[i] as Hashtable;
				
				if (ht.ContainsKey ("server"))
				{
					string server = ht ["server"].ToString();

					IMGameFace.m_gameServerURL = server;
					DebugConsole.Log ("Game Version " + IMGameFace.s_clientVersion + "\nServer Loc " + IMGameFace.m_gameServerURL);
				}
				
				if ( ht.ContainsKey ("dev")){
					if ( Convert.ToInt32(ht["dev"]) == 51279 ){
						m_mobageDev = true;
					}
				}
			}
			if (cb != null)
			{
				cb();
			}
		}
		else
		{
			// The localized dialog text is used only when the language tables contain
			// wwwman.title; otherwise the built-in English text is shown.
			if (IdolLanguage.Has("wwwman.title"))
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.title"), 
				                                  IdolLanguage.Get("wwwman.msg"), 
				                                  IdolLanguage.Get("wwwman.retry"), 
				                                  CallbackYes);
			}else {
				CUIManager.Singleton.EnableDialog("Connection", 
				                                  "There was a network error, please ensure that you have network connectivity before retrying", 
				                                  "Retry", 
				                                  CallbackYes);				                                 				
			}
		}
	}

	public void CallbackYes()
	{
		StartCoroutine (CR_GetServerLoc (m_serverCallback));
	}

	
	/// <summary>
	/// Pings a host and waits up to maxTime seconds of accumulated frame time. A reply within that
	/// time sets thereIsConnection to true, and a timeout leaves it false. Example: at 60 frames
	/// per second the loop gives up after about 240 frames.
	/// </summary>
	IEnumerator TestConnection()
	{
		float timeTaken = 0.0f;
		float maxTime = 4;
		
		Ping testPing = new Ping ("google.com");
		timeTaken = 0.0f;
		DebugConsole.Log ("Pinging google.com");
		while (!testPing.isDone)
		{
			timeTaken += Time.deltaTime;
			if (timeTaken > maxTime)
			{
				thereIsConnection = false;
				break;
			}
			yield return null;
		}
		// After the break, timeTaken is above maxTime, so this check tells a finished ping from a
		// timeout.
		if (timeTaken <= maxTime)
		{
			thereIsConnection = true;
		}
		
		DebugConsole.Log ("Connection " + thereIsConnection);
		
		yield return null;
	}
	
	/// <summary>
	/// Second step of startup. It runs only after a successful server lookup, so m_gameServerURL is
	/// already set when CheckVersions uses it.
	/// </summary>
	void StartStaticDataDownload ()
	{
		DebugConsole.Log ("Start Static Data Download");
		if (s_splash != null)
		{
			s_splash.SetStatus ("Checking Data...");
			s_splash.SetDelta (0.4f);
		}

		StaticDatatableManager.Create(gameObject);
		// The success and failure handlers are passed by name as strings, so renaming
		// StaticDataLoaded or StaticDataFailed must be matched here.
		StaticDatatableManager.Singleton.SetStartCallback(gameObject, "StaticDataLoaded", "StaticDataFailed");
		
		StaticDatatableManager.Singleton.LoadVersions();
		StaticDatatableManager.Singleton.CheckVersions(IMGameFace.m_gameServerURL);
	}
	
	/// <summary>
	/// Runs once the tables are current. It initializes the language text, then links each hero,
	/// minion and monster row to its collection before it checks bundle versions.
	/// </summary>
	void StaticDataLoaded()
	{
		IdolLanguage.Initialize ();
		
		// The map is cleared and rebuilt in row order, so each index follows the CollectionDef
		// table; Add throws if two rows share an ID. Example: rows with IDs X and Y give X→0 and
		// Y→1.
		m_collectionIdToCollectionIndex.Clear ();
		List<DatabaseObject> collDefs = StaticDatatableManager.Singleton.GetTable ("CollectionDef");
		for (int i = 0; i < collDefs.Count; ++i) 
		{
			CollectionDef collDef = collDefs [i] as CollectionDef;
			m_collectionIdToCollectionIndex.Add (collDef.ID, i);
		}
		
		List<DatabaseObject> baseHeroDefs = StaticDatatableManager.Singleton.GetTable("HeroDefs");
		for (int i = 0; i < baseHeroDefs.Count; ++i) 
		{

			HeroData hd = baseHeroDefs[i] as HeroData;
			// Collection IDs are compared as strings. A hero whose collection is missing is
			// logged, gets no index assigned, and is not passed to FindParent.
			if(m_collectionIdToCollectionIndex.ContainsKey(hd.m_collectionID.ToString()))
			{
				hd.m_collectionIndex = m_collectionIdToCollectionIndex[hd.m_collectionID.ToString()];
				hd.FindParent(baseHeroDefs, i);
			}else{
				Debug.LogError("Missing Collection " + hd.m_collectionID.ToString() + " used by hero: " + hd.m_name);
			}			
		}	

		List<DatabaseObject> baseMinionDefs = StaticDatatableManager.Singleton.GetTable("MinionDefs");
		for (int i = 0; i < baseMinionDefs.Count; ++i) 
		{
			MinionStatData minionData = baseMinionDefs[i] as MinionStatData;
			if(m_collectionIdToCollectionIndex.ContainsKey(minionData.m_collectionID.ToString()))
			{
				minionData.m_collectionIndex = m_collectionIdToCollectionIndex[minionData.m_collectionID.ToString()];
				minionData.FindParent(baseMinionDefs, i);
			}else{
				Debug.LogError("Missing Collection " + minionData.m_collectionID.ToString() + " used by hero: " + minionData.m_displayName);
			}			
		}			

		// Monsters receive only the collection index; unlike heroes and minions, they are not
		// passed to FindParent.
		List<DatabaseObject> monsterDefs = StaticDatatableManager.Singleton.GetTable("DT_monsterDefs");
		for (int i = 0; i < monsterDefs.Count; ++i) 
		{
			MonsterStatData monsterData = monsterDefs[i] as MonsterStatData;
			if(m_collectionIdToCollectionIndex.ContainsKey(monsterData.m_collectionID.ToString()))
			{
				monsterData.m_collectionIndex = m_collectionIdToCollectionIndex[monsterData.m_collectionID.ToString()];
			}else{
				Debug.LogError("Missing Collection: " + monsterData.m_collectionID.ToString() + " used by monster: " + monsterData.m_displayName);
			}			
		}	
		
		// Bundle versions are checked next, and ManifestChecked continues the chain.
		CBundleManifester.Singleton.LoadVersions(ManifestChecked);
	}
	
	void ManifestChecked()
	{
		// Set before the cache is built, so the flag means the tables and manifest are ready, not
		// that the cache is.
		m_staticDataLoaded = true;
		CStaticDataCache.Create(StaticDataCacheLoaded); 
	}
	
	void StaticDataFailed()
	{
		DebugConsole.LogError ("Error loading static data");
	}
	
	/// <summary>
	/// Last loading step. Outside the editor it initializes Mobage once and starts a session login
	/// answered by loggingIn; in the editor it logs in with a locally stored debug identity.
	/// </summary>
	void StaticDataCacheLoaded()
	{
		if (s_splash != null)
		{
			s_splash.SetStatus ("Logging In...");
			s_splash.SetDelta (0.6f);
		}
		
		if (!Application.isEditor)
		{
			if (!s_mobageInit)
			{
				// In the startup chain, the server lookup that sets m_mobageDev has finished
				// before this runs.
				if ( m_mobageDev ){
					Mobage.Mobage.initializeMobageWithStandardParameters(Mobage.ServerEnvironment.Sandbox, 
					                                                   "YOUR_MOBAGE_APP_ID", 
					                                                   BridafenGlobalVariables.s_globalVariables.m_version,
					                                                   "YOUR_SANDBOX_CONSUMER_KEY", 
					                                                   "YOUR_SANDBOX_CONSUMER_SECRET");

				}else {
					Mobage.Mobage.initializeMobageWithStandardParameters(Mobage.ServerEnvironment.Production, 
					                                                   "YOUR_MOBAGE_APP_ID", 
					                                                   BridafenGlobalVariables.s_globalVariables.m_version,
					                                                   "YOUR_PRODUCTION_CONSUMER_KEY", 
					                                                   "YOUR_PRODUCTION_CONSUMER_SECRET");
				}

				s_mobageInit = true;
			}
			// Log into Mobage
			DebugConsole.Log ("Mobage Start Login");
			List<string> keys = new List<string>();
			keys.Add("LOGIN_TYPE");
			
			List<string> vals = new List<string>();
			vals.Add("establish_session");
			Mobage.SocialService.executeLoginWithParams(keys, vals, loggingIn);
		}else{
			
			string ident;
			try
			{
				// The first editor run creates a random identity from 0 to 99,999,999 and saves it
				// encrypted; later runs reuse it, so the same debug account logs in.
				if (!CFileWriter.FileExistsEncrypted (c_loginAccountName)) 
				{
					// Create a login
					ident = UnityEngine.Random.Range (0, 100000000).ToString ();
					CFileWriter.SaveTextEncrypted (c_loginAccountName, ident);
				} else {
					ident = CFileWriter.LoadTextEncrypted (c_loginAccountName);
				}
			} catch (Exception e)
			{
				DebugConsole.LogError ("Exception Caught: " + e);
				Debug.Log ("You probably need to delete your data and restart.  This will only happen here on PC");
				ident = UnityEngine.Random.Range (0, 100000000).ToString ();
				CFileWriter.SaveTextEncrypted (c_loginAccountName, ident);
			}
			IMGameFaceAuthenticate.authMethod auth = IMGameFaceAuthenticate.authMethod.kDebug;

			LoginAccount(ident, auth);
		}
	}
	
	/// <summary>
	/// Login happens in two steps: Mobage first logs in with the facebook type, then FBLoggingIn
	/// performs the Facebook SDK login.
	/// </summary>
	public void FacebookLogin ()
	{
		m_loginState = LoginState.kLoggingIn;
		List<string>keys = new List<string>();
		keys.Add("LOGIN_TYPE");
		List<string> vals = new List<string>();
		vals.Add("facebook");
		Mobage.SocialService.executeLoginWithParams(keys, vals, FBLoggingIn);		
	}

	/// <summary>
	/// Guest and Mobage logins go through CR_MobageLogin, which waits one frame before it calls the
	/// SDK; MobageLoggingIn receives the result.
	/// </summary>
	public void GuestLogin ()
	{
		m_loginState = LoginState.kLoggingIn;
		StartCoroutine (CR_MobageLogin ("guest"));
	}

	public void MobageLogin ()
	{
		m_loginState = LoginState.kLoggingIn;
		StartCoroutine (CR_MobageLogin ("mobage"));
	}

	IEnumerator CR_MobageLogin (string loginType)
	{
		yield return null;
		DebugConsole.Log ("Attempt Login  Type = " + loginType);
		List<string> keys = new List<string> ();
		keys.Add ("LOGIN_TYPE");
		
		List<string> vals = new List<string> ();
		vals.Add (loginType);
		
		Mobage.SocialService.executeLoginWithParams (keys, vals, MobageLoggingIn);
	}
	
	/// <summary>
	/// Clears two saved preferences, then logs out. On a device the Mobage result arrives later in
	/// LoggedOut, while the local state is reset at once. In the editor LoggedOut is called
	/// directly with success, so Restart runs immediately.
	/// </summary>
	public void Logout ()
	{
		PlayerPrefs.SetInt ("WorldMap",0);
		PlayerPrefs.SetString ("LastAnnID","");
		if (!Application.isEditor)
		{
			Mobage.SocialService.executeLogout (LoggedOut);
			FB.Logout ();
		
			m_loginState = LoginState.kLoggedOut;
			p_fbName = string.Empty;
		} else
		{
			LoggedOut (Mobage.SimpleAPIStatus.SimpleAPIStatusSuccess, null);
		}
	}

	void LoggedOut(Mobage.SimpleAPIStatus status, Mobage.Error error)
	{
		// Any status other than success leaves the game running without a restart.
		if (status == Mobage.SimpleAPIStatus.SimpleAPIStatusSuccess)
		{
			Restart();
		}
	}
	
	/// <summary>
	/// Resets shared subsystems and windows, hides the persistent UI and board, and loads the empty
	/// scene. Static fields of this class, such as s_mobageInit and p_fbName, survive the reload.
	/// </summary>
	public void Restart()
	{
		CWindowManager.Singleton.CloseAllWindows ();
		IdolLanguage.Restart();
		EditableDataObjectFactory.Restart();
		LevelInfoWindow.Restart ();
		CAssetLoader.Singleton.Restart ();

		CommonUI.s_commonUI.gameObject.SetActive (false);
		BridafenGameBoard.s_gameBoard.gameObject.SetActive (false);
		Application.LoadLevel ("EmptyScene");
	}
	
	/// <summary>
	/// Resets the language text and, if they exist, the vault window and monster-collection window;
	/// the tab at index 1 is reset only when there are at least two tabs.
	/// </summary>
	void RestartVars()
	{

		IdolLanguage.Restart();

		VaultPopup vw = (VaultPopup)CWindowManager.Singleton.GetWindow ("VaultPopup");
		if (vw)	{
			vw.Restart ();
		}
		CollectionWindow cw= (CollectionWindow)CWindowManager.Singleton.GetWindow ("CollectionWindow");
		if (cw != null && cw.m_tabs.Length > 1) {
			((MonsterCollectionTab)cw.m_tabs [1]).Restart ();
		}
	}

	/// <summary>
	/// Handles the Mobage half of the Facebook login. Success moves on to the Facebook SDK login,
	/// while cancel or error reopens the login window and sets the state to kLoggedOut; other
	/// statuses are ignored.
	/// </summary>
	void FBLoggingIn(Mobage.CancelableAPIStatus loginStatus, Mobage.Error loginError)
	{
		DebugConsole.Log ("Logged in With FB, now log into FB");
		switch (loginStatus)
		{
			
		case Mobage.CancelableAPIStatus.CancelableAPIStatusSuccess:{		
				DebugConsole.Log ("Get FB ID...");
				FB.Login (string.Empty, FBLoggedIn);
				break;
			}
		case Mobage.CancelableAPIStatus.CancelableAPIStatusCancel:{
				if(loginError != null) {DebugConsole.Log ("Login Cancelled. " + loginError.description);}
				m_loginState = LoginState.kLoggedOut;

				// reopen login window
				DebugConsole.Log ("Login Cancelled. Open Login");
				CWindowManager.Singleton.OpenWindow("LoginWindow");
				break;
			}
		case Mobage.CancelableAPIStatus.CancelableAPIStatusError:{
				DebugConsole.Log ("Login Failed: " + loginError.localizedDescription);
				CWindowManager.Singleton.OpenWindow("LoginWindow");
				m_loginState = LoginState.kLoggedOut;
				break;
			}
		}
	}

	void FBLoggedIn(FBResult results)
	{
		// On success, completion is reported to loggingIn as a Mobage success, then the name and
		// the Facebook ID are requested; GotFBID later requests the name again.
		if (results.Error == null)
		{
			loggingIn (Mobage.CancelableAPIStatus.CancelableAPIStatusSuccess, null);
			FB.API("me?fields=name", Facebook.HttpMethod.GET, FacebookAPICallBack);
			Mobage.SocialService.getFacebookId(GotFBID);
		}else{
			DebugConsole.Log ("Login Failed: " + results.Error.ToString());
			CWindowManager.Singleton.OpenWindow("LoginWindow");
			m_loginState = LoginState.kLoggedOut;
		}
	}
	
	void GotFBID( Mobage.SimpleAPIStatus status, 
	              Mobage.Error err, 
	              string id,
	              string fbid)
	{
		DebugConsole.Log ("status - " + status + " ID " + id + " fb id " + fbid);
		FB.API("me?fields=name", Facebook.HttpMethod.GET, FacebookAPICallBack);
	}

	// Hides the access token when a Graph URL is written to the log.
	static string StripToken(string url)
	{
		if (url == null)
		{
			return url;
		}
		// Example: "...?fields=x&access_token=abc" becomes "...?fields=x&access_token=***".
		// Everything after the first access_token= is dropped, and a URL without it comes back
		// unchanged.
		int idx = url.IndexOf ("access_token=");
		return idx < 0 ? url : url.Substring (0, idx) + "access_token=***";
	}

	/// <summary>
	/// Downloads the friend list page by page, following each reply's paging next URL until no next
	/// URL is given, and keeps only entries with an installed key. If any friends were found, it
	/// then starts CR_GetFriendsPictures to get larger pictures.
	/// </summary>
	IEnumerator CR_GetFriends()
	{
		if (m_gettingFriends){
			yield break;
		}
		m_gettingFriends = true;
		DebugConsole.Log ("CR_GetFriends");
		string URL;

		if (Application.isEditor) {
			URL = "https://graph.facebook.com/100000000000001/friends?fields=name,first_name,last_name,installed,picture.width(48).height(48)&access_token=YOUR_FACEBOOK_ACCESS_TOKEN";
		} else{
			URL = "https://graph.facebook.com/" + FB.UserId + "/friends?fields=first_name,last_name,installed,picture.width(48).height(48)&access_token=" + FB.AccessToken;
		}

		DebugConsole.Log ("Facebook URL " + StripToken (URL));
		bool done = false;
		// Cleared once before the first page so that results from every page accumulate; an
		// unparsable page ends the download with the friends read so far.
		m_fbFriends.Clear();
		FBFriend fbf = null;

		while (!done)
		{
			WWW loader = new WWW(URL);
			yield return loader;
			
			string json = loader.text;
			DebugConsole.Log ("CR_GetFriends Got");
			Hashtable decodedHash = null;
			decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
			if(decodedHash == null)
			{
				DebugConsole.LogWarning ("Unable to parse Json file: " + StripToken (loader.url));
				DebugConsole.Log (loader.text);
				DebugConsole.Log (StripToken (URL));
				m_gettingFriends = false;
				yield break;
			}

			ArrayList al = decodedHash["data"] as ArrayList;
			int cnt = 0;
			
			for ( int i = 0 ; i < al.Count ; ++i )
			{
				Hashtable entry = (Hashtable)al[i];
				
				if ( entry.ContainsKey("installed"))
				{
					fbf = new FBFriend();
					// Names are shortened to the first name plus initials of the last name;
					// last_name must not be empty, because its first character is always taken.
					fbf.m_name = entry["first_name"].ToString();
					string lastName = entry["last_name"].ToString();
					fbf.m_name += " " + lastName.Substring (0, 1) + ".";
					int space = lastName.IndexOf (" ");
					// Each later word of the last name adds its initial. Example: Ann with de la
					// Cruz gives Ann d., then l, then C, for Ann d. l C. A leading space gives
					// index 0, so no later initials are added.
					while ( space > 0 && lastName.Length > space + 1)
					{
						fbf.m_name += " " + lastName.Substring(space + 1, 1);
						space = lastName.IndexOf (" ", space + 1);
					}

					fbf.m_fbid = entry["id"].ToString();

					Hashtable picData = entry["picture"] as Hashtable;
					Hashtable pd = picData["data"] as Hashtable;
					var path = pd["url"].ToString();
					fbf.m_picPath = path;
					m_fbFriends.Add (fbf);
					cnt++;
				}
			}
			
			if ( decodedHash.ContainsKey ("paging"))
			{
				Hashtable paging = decodedHash["paging"] as Hashtable;
				if ( paging.ContainsKey ("next"))
				{
					URL = paging ["next"].ToString();
				}else{
					done = true;
				}
			}else{
				done = true;
			}
		}
		DebugConsole.Log ("CR_GetFriends " + m_fbFriends.Count);
		// The flag must be cleared before CR_GetFriendsPictures starts, because that coroutine
		// shares it and would otherwise exit immediately.
		m_gettingFriends = false;
		
		if (m_fbFriends.Count > 0)
		{
			StartCoroutine(CR_GetFriendsPictures());
		}

	}

	/// <summary>
	/// Requests the friend list again with 128-pixel pictures and copies each picture URL onto the
	/// already loaded friend with the same ID; entries not in m_fbFriends are skipped.
	/// </summary>
	IEnumerator CR_GetFriendsPictures()
	{
		if (m_gettingFriends){
			yield break;
		}
		m_gettingFriends = true;
		DebugConsole.Log ("CR_GetFriendsPictures");
		string URL;
		if (Application.isEditor) {
			URL = "https://graph.facebook.com/100000000000001/friends?fields=name,installed,picture.width(128).height(128)&access_token=YOUR_FACEBOOK_ACCESS_TOKEN";
		} else {
			URL = "https://graph.facebook.com/" + FB.UserId + "/friends?fields=name,installed,picture.width(128).height(128)&access_token=" + FB.AccessToken;
		}

		bool done = false;
		FBFriend fbf = null;
		int cnt = 0;

		while (!done)
		{
			WWW loader = new WWW(URL);
			yield return loader;
			
			string json = loader.text;
			DebugConsole.Log ("CR_GetFriendsPictures Got");

			Hashtable decodedHash = null;
			decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
			if(decodedHash == null)
			{
				DebugConsole.LogWarning ("Unable to parse Json file: " + StripToken (loader.url));
				DebugConsole.Log (loader.text);
				DebugConsole.Log (StripToken (URL));
				m_gettingFriends = false;
				yield break;
			}

			ArrayList al = decodedHash["data"] as ArrayList;
			
			for ( int i = 0 ; i < al.Count ; ++i )
			{
				Hashtable entry = (Hashtable)al[i];
				
				if ( entry.ContainsKey("installed"))
				{
					string fbID = entry["id"].ToString();
					// Linear search for each entry, so the cost grows with the number of friends
					// times the number of entries.
					for ( int j = 0 ; j < m_fbFriends.Count ; ++j)
					{
						if ( m_fbFriends[j].m_fbid == fbID){
							Hashtable picData = entry["picture"] as Hashtable;
							Hashtable pd = picData["data"] as Hashtable;
							var path = pd["url"].ToString();
							m_fbFriends[j].m_largePicPath = path;
							break;
						}
					}
					// Counts installed entries whether they matched or not; the total is only
					// logged.
					cnt++;
				}
			}

			if ( decodedHash.ContainsKey ("paging"))
			{
				Hashtable paging = decodedHash["paging"] as Hashtable;
				if ( paging.ContainsKey ("next"))
				{
					URL = paging ["next"].ToString();
				}else{
					done = true;
				}
			}else{
				done = true;
			}
		}
		DebugConsole.Log ("CR_GetFriendsPictures " + cnt);
		m_gettingFriends = false;
	}

	public void GetOpponentsPic ()
	{
		StartCoroutine (CR_GetOpponentsPic ());
	}

	/// <summary>
	/// Fetches the opponent's 140-pixel picture by Facebook ID without an access token and hands it
	/// to player slot 1 of the PvP loading screen. It shares m_gettingSelf with CR_GetFBSelf, so a
	/// call made while either is running does nothing.
	/// </summary>
	IEnumerator CR_GetOpponentsPic()
	{
		if (m_gettingSelf){
			yield break;
		}
		m_gettingSelf = true;
		DebugConsole.Log ("CR_GetOpponentsPic");

		string URL = "https://graph.facebook.com/" + BridafenGlobalVariables.s_globalVariables.Opponent.m_fbid + "?fields=picture.width(140).height(140)";

		DebugConsole.Log ("Facebook URL " + URL);
		bool done = false;

		// The loop sets done on its first pass, so at most one request is made.
		while (!done)
		{
			WWW loader = new WWW(URL);
			yield return loader;

			string json = loader.text;
			DebugConsole.Log ("CR_GetOpponentsPic Got " + json);

			Hashtable decodedHash = null;
			decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
			if(decodedHash == null)
			{
				DebugConsole.LogWarning ("Unable to parse Json file: " + loader.url);
				DebugConsole.Log (loader.text);
				DebugConsole.Log (URL);
				m_gettingSelf = false;
				yield break;
			}

			Hashtable entry = decodedHash; 

			if ( entry.ContainsKey("picture") || Application.isEditor )
			{
				Hashtable picData = entry["picture"] as Hashtable;
				Hashtable pd = picData["data"] as Hashtable;
				var path = pd["url"].ToString();
				BridafenGlobalVariables.s_globalVariables.Opponent.m_picPath = path;
				Debug.Log ("Opp Pic - " + path);
				
				PvPLoadingScreen.s_loadingScreen.m_playerInfos [1].SetupOpponent (false);
			}

			done = true;
		}
		m_gettingSelf = false;
	}
	
	/// <summary>
	/// True while any of the four Facebook coroutines holds its flag.
	/// </summary>
	public bool IsProcessingFacebookData  ()
	{
		return m_gettingFriends || m_gettingSelf;
	}

	public void GetFBSelf()
	{
		DebugConsole.Log ("GetFBSelf -> CR_GetFBSelf");
		StartCoroutine (CR_GetFBSelf ());
	}
	
	/// <summary>
	/// Fetches the player's own profile, builds the short display name, passes it to the user
	/// record and the common UI, then starts CR_GetFriends.
	/// </summary>
	IEnumerator CR_GetFBSelf()
	{
		if (m_gettingSelf){
			yield break;
		}
		m_gettingSelf = true;
		DebugConsole.Log ("CR_GetFBSelf");
		string URL;
		
		if (Application.isEditor) {
			URL = "https://graph.facebook.com/100000000000001?fields=name,first_name,last_name,installed,picture.width(140).height(140)";
		} else {
			URL = "https://graph.facebook.com/" + FB.UserId + "?fields=name,first_name,last_name,installed,picture.width(140).height(140)&access_token=" + FB.AccessToken;
		}
		DebugConsole.Log ("Facebook URL " + StripToken (URL));
		bool done = false;
		// Cleared before the request; outside the editor, a reply without installed leaves it null
		// afterwards.
		m_fbSelf = null;

		while (!done)
		{

			WWW loader = new WWW(URL);
			yield return loader;
			
			string json = loader.text;
			DebugConsole.Log ("CR_GetFBSelf Got");


			Hashtable decodedHash = null;
			decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
			if(decodedHash == null)
			{
				DebugConsole.LogWarning ("Unable to parse Json file: " + StripToken (loader.url));
				DebugConsole.Log (loader.text);
				DebugConsole.Log (StripToken (URL));
				m_gettingSelf = false;
				yield break;
			}
			
			Hashtable entry = decodedHash; 
			
			if (entry.ContainsKey ("installed") || Application.isEditor) {
				if (m_fbSelf == null) {
					m_fbSelf = new FBFriend ();
				}
				m_fbSelf.m_name = entry ["first_name"].ToString ();
				string lastName = entry ["last_name"].ToString ();
				m_fbSelf.m_name += " " + lastName.Substring (0, 1) + ".";
				int space = lastName.IndexOf (" ");
				while (space > 0 && lastName.Length > space + 1) {
					m_fbSelf.m_name += " " + lastName.Substring (space + 1, 1);
					space = lastName.IndexOf (" ", space + 1);
				}

				p_fbName = m_fbSelf.m_name;
				// The name is kept in p_fbName even when no user record exists yet.
				if (BridafenGlobalVariables.s_globalVariables.m_user != null){
					BridafenGlobalVariables.s_globalVariables.m_user.displayName = p_fbName;
					if ( CommonUI.s_commonUI != null ){
						CommonUI.s_commonUI.SetPlayerName ();
					}
				}
				else{
					Debug.Log ("m_user is null");
				}

				m_fbSelf.m_fbid = entry ["id"].ToString ();

				Hashtable picData = entry["picture"] as Hashtable;
				Hashtable pd = picData["data"] as Hashtable;
				var path = pd["url"].ToString();
				m_fbSelf.m_picPath = path;
			}
			done = true;
		}
		// Friends are fetched next whether or not the profile qualified; an unparsable reply exits
		// earlier and skips this step.
		StartCoroutine (CR_GetFriends ());
		m_gettingSelf = false;
	}
}
