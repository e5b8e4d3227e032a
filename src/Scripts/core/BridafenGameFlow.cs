/*
 * Runs the client side of server calls for news, periodic check-ins, PvP opponent loading, deck
 * saving, PvP match start and finish, and profile pictures. Each request coroutine builds a
 * WWWForm, gets a request instance from WWWManager, starts WWWManager's request coroutine with it,
 * and polls m_finished once per frame. After that it reads ri.m_status and walks the hashtables in
 * ri.m_results by key, writing into shared singletons such as the player and opponent data,
 * BridafenState, the game board and UI windows. The public methods only start the private
 * coroutines. Opponent loading is split across two requests: GetOpponentQuestors creates the
 * Opponent, GetOpponentMinions waits for it, loads the board and then waits for every camped unit
 * before signalling readiness.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using DataEditor;

public partial class BridafenGameFlow : MonoBehaviour
{
    /// <summary>
    /// The announcement window opens only when announcements are allowed, the event tower is above
    /// level zero, CommonUI is the current window and the board is on the world map. Otherwise the
    /// request is recorded in CommonUI.m_showAnnouncement instead.
    /// </summary>
    private void OpenAnnouncement()
    {
        // The tutorial test is null-guarded, so a missing tutorial window counts as one that does
        // not hold control.
        if (m_allowAnnouncement && !(TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl())
            && BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(RalveZo.Building.BuildingType.kEventTower) != 0 &&
           CWindowManager.Singleton.CurrentWindow == CommonUI.s_commonUI && BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kOnWorldMap)
        {
            // The waiting dialog is enabled before the window is opened.
            CUIManager.Singleton.EnableWaitingDialog();
            CWindowManager.Singleton.OpenWindow("Announcement");
        }
        else
        {
            CommonUI.m_showAnnouncement = true;
        }
    }

    /// <summary>
    /// Reports through cb whether news is available. A result hashtable holding "news" replaces
    /// InfoMsgWindow.s_newsItems only when it has at least one item, and then calls cb(true). For
    /// example, a three-item array sets s_newsItems to those three and reports true. An empty array
    /// leaves the previous list in place.
    /// </summary>
    public IEnumerator CR_GetNews(boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "GetNews.php";
        WWWForm form = new WWWForm();

        // The request instance is shared with WWWManager's coroutine, which fills m_finished,
        // m_status, m_json and m_results. This coroutine only reads them.
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        // Yielding null resumes next frame, so this waits for as many frames as the request takes.
        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;

                if (ht.ContainsKey("news"))
                {
                    List<CNewsItem> newsItems = new List<CNewsItem>();
                    ArrayList allAnn = ht["news"] as ArrayList;
                    // CreateTable turns the raw ArrayList rows into database objects of the given
                    // type. Each object is then cast back to CNewsItem.
                    List<DatabaseObject> news = EditableDataObjectFactory.CreateTable(typeof(CNewsItem), allAnn);
                    for (int j = 0; j < news.Count; j++)
                        newsItems.Add((CNewsItem)news[j]);

                    DebugConsole.Log("News items: " + newsItems.Count);

                    if (newsItems.Count > 0)
                    {
                        InfoMsgWindow.s_newsItems = newsItems;
                        if (cb != null)
                        {
                            cb(true);
                        }
                    }
                }
            }
        }

        // After parsing, an empty news list reports false, whether the request failed or returned
        // nothing new.
        if (InfoMsgWindow.s_newsItems.Count == 0)
        {
            if (cb != null)
            {
                cb(false);
            }
        }
    }

    /// <summary>
    /// once = true makes a single immediate check. false starts a loop that repeats forever at the
    /// configured interval. Each call starts its own coroutine.
    /// </summary>
    public void Checkin(bool once = false)
    {
        StartCoroutine(CR_Checkin(once));
    }

    private IEnumerator CR_Checkin(bool once = false)
    {
        // The do-while runs at least once. With once false the condition never becomes false, so
        // the loop lasts until the coroutine is stopped or its object is destroyed.
        do
        {
            // In looping mode the wait comes before the request. For example, with m_checkinTime
            // at 60, the first check-in goes out about 60 seconds after Checkin is called.
            if (!once)
                yield return new WaitForSeconds(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_checkinTime);

            // During a battle the request is skipped, but the loop still waits and tries again on
            // the next pass.
            if (BridafenGameBoard.s_gameBoard.m_gamePortion != GamePortion.kInBattle)
            {
                string URL = IMGameFace.m_gameServerURL + "Checkin.php";
                WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
                // This overload sends no form.
                StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, ri));

                while (ri.m_finished == false)
                    yield return null;

                if (ri.m_status != WWWManager.SUCCESS)
                {
                    DebugConsole.Log("Error - " + ri.m_json);
                }
                else
                {
                    for (int i = 0; i < ri.m_results.Count; i++)
                    {
                        // Each hashtable is handled by the first matching key in the order
                        // checkin, event, eventTime, ann, eres, news. A hashtable carrying several
                        // of these keys is treated only as the first one.
                        Hashtable ht = ri.m_results[i] as Hashtable;

                        if (ht.ContainsKey("checkin"))
                        {
                            // Every field inside the checkin table is optional and is tested
                            // separately.
                            var cht = ht["checkin"] as Hashtable;
                            if (cht.ContainsKey("tempCurrency2"))
                            {
                                // Only a positive value overwrites the stored tempCurrency2 and
                                // raises the news building alert. Zero leaves both untouched.
                                var tc = Convert.ToInt32(cht["tempCurrency2"]);
                                if (tc > 0)
                                {
                                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 = tc;
                                    BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, true);
                                }
                            }
                            if (cht.ContainsKey("socialUpdate"))
                            {
                                var su = Convert.ToInt32(cht["socialUpdate"]);
                                if (su > 0)
                                {
                                    // The social data reload runs as its own coroutine and calls
                                    // SocialUpdated when done.
                                    StartCoroutine(PlayerDatatableManager.Singleton.LoadSocial(SocialUpdated));
                                }
                            }
                            if (cht.ContainsKey("storeUpdate"))
                            {
                                var stu = Convert.ToInt32(cht["storeUpdate"]);
                                if (stu > 0)
                                {
                                }
                            }
                            if (cht.ContainsKey("eventUpdate"))
                            {
                                var eu = Convert.ToInt32(cht["eventUpdate"]);
                                if (eu > 0)
                                {
                                }
                            }
                            if (cht.ContainsKey("energy"))
                            {
                                // Energy is overwritten whenever the key is present, including
                                // with zero.
                                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32(cht["energy"]);
                            }
                            if (cht.ContainsKey("rechargeTime"))
                            {
                                // Recharge times are stored as the server's text, unparsed.
                                string time = cht["rechargeTime"].ToString();
                                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_rechargeTime = time;
                            }
                            if (cht.ContainsKey("pvpEnergy"))
                            {
                                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpEnergy = Convert.ToInt32(cht["pvpEnergy"]);
                            }
                            if (cht.ContainsKey("pvpRechargeTime"))
                            {
                                string time = cht["pvpRechargeTime"].ToString();
                                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpRechargeTime = time;
                            }
                            // Runs after every checkin table, whether or not any energy fields
                            // were in it.
                            RefillTimer.UpdateEnergy();
                        }
                        else if (ht.ContainsKey("event"))
                        {
                            // An event ID of zero means no event is active.
                            int eventID = Convert.ToInt32(ht["event"]);
                            BridafenState.Singleton.eventActive = (eventID != 0);

                            if (BridafenState.Singleton.eventActive == true)
                            {
                                // Event info is fetched only when none is held or its ID differs.
                                // For example, holding ID 12 with the server reporting 12 makes no
                                // request; a report of 15 calls GetEventInfo.
                                if (BridafenState.Singleton.m_currentEventInfo == null ||
                                    Convert.ToInt32(BridafenState.Singleton.m_currentEventInfo.ID) != eventID)
                                {
                                    // Called through Singleton with no callback, so the result is
                                    // not awaited here.
                                    Singleton.GetEventInfo(null);
                                }
                            }

                            if (BridafenState.Singleton.eventActive == false)
                            {
                                // With no active event, any cached event info is dropped.
                                BridafenState.Singleton.m_currentEventInfo = null;
                            }

                        }
                        else if (ht.ContainsKey("eventTime"))
                        {
                            // Convert.ToDateTime parses the text using the current culture.
                            BridafenState.Singleton.m_eventEndTime = Convert.ToDateTime(ht["eventTime"]);
                        }
                        else if (ht.ContainsKey("ann"))
                        {
                            ArrayList annAL = ht["ann"] as ArrayList;
                            // Announcement rows are built the same way as news rows, and the once
                            // flag is passed on to CheckAnnouncements.
                            List<DatabaseObject> annDBObjs = EditableDataObjectFactory.CreateTable(typeof(Announcement), annAL);
                            List<Announcement> announcements = new List<Announcement>();
                            for (int j = 0; j < annDBObjs.Count; j++)
                                announcements.Add((Announcement)annDBObjs[j]);

                            Singleton.CheckAnnouncements(announcements, once);
                        }
                        else if (ht.ContainsKey("eres"))
                        {
                            // The waiting flag follows the count every time. The rewards display
                            // opens only on the world map with a positive count.
                            int cnt = Convert.ToInt32(ht["eres"]);
                            BridafenState.Singleton.eventRewardsWaiting = (cnt > 0);
                            if (BridafenGameBoard.s_gameBoard.m_gamePortion == GamePortion.kOnWorldMap && cnt > 0)
                            {
                                BridafenGameBoard.s_gameBoard.DisplayEventRewards();
                            }
                        }
                        else if (ht.ContainsKey("news"))
                        {
                            // The news alert is on if any reward message is queued, tempCurrency2
                            // is nonzero, or the server reports new news. For example, with no
                            // reward messages, tempCurrency2 at 0 and news false, the alert is
                            // turned off.
                            InfoMsgWindow.s_newNews = Convert.ToBoolean(ht["news"]);
                            BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, (BridafenGlobalVariables.s_globalVariables.Player != null && BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems != null && BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0) || 
                                (BridafenGlobalVariables.s_globalVariables.Player != null && BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0) ||
                                InfoMsgWindow.s_newNews);
                        }
                    }
                }
            }
        } while (!once);
    }

    public void GetOpponentQuestors(int opponentID, int id, callback cb)
    {
        StartCoroutine(CR_GetOpponentQuestors(opponentID, id, cb));
    }

    /// <summary>
    /// Posts the deck id as "id" and the opponent as "opid". On failure it shows an error dialog,
    /// leaves the network room and returns to the WorldMap board without calling cb.
    /// </summary>
    private IEnumerator CR_GetOpponentQuestors(int opponentID, int id, callback cb)
    {
        DebugConsole.Log("Get opponent (" + opponentID + ")  questor deck " + id);

        string URL = IMGameFace.m_gameServerURL + "GetOpponentQuestors.php";
        WWWForm form = new WWWForm();
        form.AddField("id", id);
        form.AddField("opid", opponentID);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.LogError("Error - " + ri.m_json);
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.opponent"), "There was an error loading your opponent.", "OK");
            PhotonNetwork.LeaveRoom();
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        }
        else
        {
            // The Opponent is created before any parsing. CR_GetOpponentMinions waits for a
            // non-null Opponent before writing minions into it.
            BridafenGlobalVariables.s_globalVariables.CreateOpponent();

            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;

                if (ht.ContainsKey("heroes"))
                {
                    ArrayList heroes = ht["heroes"] as ArrayList;
                    // The hero list type is found by name. Each hero gets SetupData right after
                    // the list is built.
                    Type t = Type.GetType("CHeroItem");
                    BridafenGlobalVariables.s_globalVariables.Opponent.m_heroes = EditableDataObjectFactory.CreatePersistenceListType<CHeroItem>(t, heroes);

                    for (int j = 0; j < BridafenGlobalVariables.s_globalVariables.Opponent.m_heroes.Count; j++)
                        BridafenGlobalVariables.s_globalVariables.Opponent.m_heroes[j].SetupData();
                }
                if (ht.ContainsKey("opponent"))
                {
                    Hashtable opponent = ht["opponent"] as Hashtable;
                    if (opponent.ContainsKey("fbid"))
                    {
                        object fbidobj = opponent["fbid"];
                        // An empty id or "0" is stored but does not trigger the picture request.
                        if (fbidobj != null)
                        {
                            string fbid = fbidobj.ToString();
                            BridafenGlobalVariables.s_globalVariables.Opponent.m_fbid = fbid;

                            if (!String.IsNullOrEmpty(BridafenGlobalVariables.s_globalVariables.Opponent.m_fbid)
                                && BridafenGlobalVariables.s_globalVariables.Opponent.m_fbid != "0")
                            {
                                GetOpponentsPic();
                            }
                        }
                    }
                    if (opponent.ContainsKey("points"))
                    {
                        int pvppoints = Convert.ToInt32(opponent["points"]);
                        BridafenGlobalVariables.s_globalVariables.Opponent.m_pvpPoints = pvppoints;
                    }

                    if (opponent.ContainsKey("displayName"))
                    {
                        string name = opponent["displayName"].ToString();
                        // The name is stored with a period appended, so "Rook" becomes "Rook.".
                        BridafenGlobalVariables.s_globalVariables.Opponent.m_displayName = name + ".";
                    }

                }
            }
            // cb is invoked without a null check, so callers must pass one. It runs only after all
            // results are parsed.
            cb();
        }
    }

    public void GetOpponentMinions(int opponentID, int mid)
    {
        StartCoroutine(CR_GetOpponentMinions(opponentID, mid));
    }

    /// <summary>
    /// Fetches the opponent's minion deck, then drives the rest of PvP loading: Opponent.Load,
    /// board switch to m_pvpMapName, and CR_WaitForOpponentLoad. Failure handling matches the
    /// questor request. m_stopWatch is shared, so each timed span starts it, stops it and resets
    /// it.
    /// </summary>
    private IEnumerator CR_GetOpponentMinions(int opponentID, int mid)
    {
        DebugConsole.Log("Get opponent (" + opponentID + ")  minion deck " + mid);

        //Performance profiling begin
        m_stopWatch.Start();

        string URL = IMGameFace.m_gameServerURL + "GetOpponentMinions.php";
        WWWForm form = new WWWForm();
        form.AddField("id", mid);
        form.AddField("opid", opponentID);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        //Performance profiling end
        m_stopWatch.Stop();
        // ElapsedMilliseconds is converted to seconds, so 1250 ms logs as 1.25.
        float timeTaken = m_stopWatch.ElapsedMilliseconds * 0.001f;
        DebugConsole.Log("<color=blue>==== CR_GetOpponentMinions ====</color> - Elapsed Time: " + timeTaken + " seconds");
        // Stopwatch.Start resumes from the accumulated total, so Reset is needed before the next
        // span is timed from zero.
        m_stopWatch.Reset();

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.opponent"), "There was an error loading your opponent.", "OK");
            PhotonNetwork.LeaveRoom();
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        }
        else
        {

            Debug.Log("Got Opponent Minions");
            if (BridafenGlobalVariables.s_globalVariables.Opponent == null)
            {
                Debug.Log("Waiting on CR_GetOpponentQuestors to finish loading");
            }
            // If the questor request has not created the Opponent yet, this waits frame by frame
            // with no limit.
            while (BridafenGlobalVariables.s_globalVariables.Opponent == null)
            {
                yield return null;
            }
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                if (ht.ContainsKey("minions"))
                {
                    ArrayList minions = ht["minions"] as ArrayList;
                    Type t = Type.GetType("CMinionItem");
                    // Without a "minions" key the opponent's existing minion list is left as is.
                    BridafenGlobalVariables.s_globalVariables.Opponent.m_minions = EditableDataObjectFactory.CreatePersistenceListType<CMinionItem>(t, minions);
                }
            }

            //Performance profiling begin
            m_stopWatch.Start();

            // Load runs after the minions are assigned and before the board changes, so the new
            // board sees a populated opponent.
            BridafenGlobalVariables.s_globalVariables.Opponent.Load();

            //Performance profiling end
            m_stopWatch.Stop();
            timeTaken = m_stopWatch.ElapsedMilliseconds * 0.001f;
            DebugConsole.Log("<color=blue>==== Opponent Load ====</color> - Elapsed Time: " + timeTaken + " seconds");
            m_stopWatch.Reset();

            //Performance profiling begin
            m_stopWatch.Start();

            BridafenGameBoard.s_gameBoard.LoadNewBoard(BridafenGameBoard.s_gameBoard.m_pvpMapName);

            //Performance profiling end
            m_stopWatch.Stop();
            timeTaken = m_stopWatch.ElapsedMilliseconds * 0.001f;
            DebugConsole.Log("<color=blue>==== Load New Board ====</color> - Elapsed Time: " + timeTaken + " seconds");
            m_stopWatch.Reset();

            //Performance profiling begin
            m_stopWatch.Start();

            // StartCoroutine runs the new coroutine up to its first yield before returning, so
            // this timing covers only that first step.
            StartCoroutine(CR_WaitForOpponentLoad());

            //Performance profiling end
            m_stopWatch.Stop();
            timeTaken = m_stopWatch.ElapsedMilliseconds * 0.001f;
            DebugConsole.Log("<color=blue>==== CR_WaitForOpponentLoad ====</color> - Elapsed Time: " + timeTaken + " seconds");
            m_stopWatch.Reset();
        }
    }

	/// <summary>
	/// Polls every frame until no camped hero or minion is still loading and the board status has
	/// left kLoading. Null slots are skipped. For example, with two camped heroes and one still
	/// loading, another frame is waited.
	/// </summary>
	private IEnumerator CR_WaitForOpponentLoad()
	{
		CUIManager.Singleton.EnableWaitingDialog();

		bool loading = true;

		Debug.Log("Waiting for Opponent Load " +  BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes.Length + " " + BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions.Length);

		while (loading)
		{
			// The flag is cleared first and then OR-ed with each check, so one busy unit keeps the
			// loop going.
			loading = false;
			for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes.Length; i++)
            {
                if (BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes[i] != null)
                {
                    loading |= BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes[i].m_loading;
                }
			}
            for (int i = 0; i < BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions.Length; i++)
            {
                if (BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions[i] != null)
                {
                    loading |= BridafenGlobalVariables.s_globalVariables.Opponent.m_campedMinions[i].m_loading;
                }
            }
            loading |= BridafenGameBoard.s_gameBoard.m_gamePortionStatus == GamePortionStatus.kLoading;
			// The yield happens even on the final pass, so at least one frame always passes before
			// the dialog closes.
			yield return null;
		}

        CUIManager.Singleton.DisableDialog();

	    PvPLoadingScreen.s_loadingScreen.DoneLoading();

        DebugConsole.Log("Done Loading PVP data");
        // In the PvP tutorial, or when a disconnect is flagged, the game starts at once. Otherwise
        // a ready message is sent and the start waits on the opponent.
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial || BridafenGameBoard.s_gameBoard.DisconnectFlagged)
        {
            DebugConsole.Log("Don't wait for message just start");
            BridafenGameBoard.s_gameBoard.ReadyToStart();
        }
        else
        {
            DebugConsole.Log("Wait on opponent message");
            MessagePump.s_messagePump.SendReadyToStartMessage();
        }
    }

    public void SaveDeck(CDeck deck)
    {
        StartCoroutine(CR_SaveDeck(deck));
    }

    /// <summary>
    /// Posts deckID, list, icon and name. Any DeckID in the response replaces the local one; for
    /// example, a reply with DeckID 57 sets deck.m_deckID to 57.
    /// </summary>
    private IEnumerator CR_SaveDeck(CDeck deck)
    {
        string URL = IMGameFace.m_gameServerURL + "SaveDeck.php";
        WWWForm form = new WWWForm();
        form.AddField("deckID", deck.m_deckID);
        form.AddField("list", deck.deckList);
        form.AddField("icon", deck.m_icon);
        form.AddField("name", deck.m_deckName);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
        }
        else
        {
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                if (ht.ContainsKey("DeckID"))
                {
                    int id = Convert.ToInt32(ht["DeckID"]);
                    deck.m_deckID = id;
                }
            }
            // m_needsSave is cleared only on success, so a failed save leaves the deck marked as
            // unsaved.
            deck.m_needsSave = false;
        }
    }

    public void SaveMinionDeck(CDeck deck)
    {
        StartCoroutine(CR_SaveMinionDeck(deck));
    }

    /// <summary>
    /// Same flow as CR_SaveDeck, but posted to the minion deck endpoint, with the same field names
    /// and the same handling of DeckID and m_needsSave.
    /// </summary>
    private IEnumerator CR_SaveMinionDeck(CDeck deck)
    {
        string URL = IMGameFace.m_gameServerURL + "SaveMinionDeck.php";
        WWWForm form = new WWWForm();
        form.AddField("deckID", deck.m_deckID);
        form.AddField("list", deck.deckList);
        form.AddField("icon", deck.m_icon);
        form.AddField("name", deck.m_deckName);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
        }
        else
        {
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                if (ht.ContainsKey("DeckID"))
                {
                    int id = Convert.ToInt32(ht["DeckID"]);
                    deck.m_deckID = id;
                }
            }
            deck.m_needsSave = false;
        }
    }

    public void StartPVPGame(string pid, string oid)
    {
        StartCoroutine(CR_StartPVPGame(pid, oid));
    }

    /// <summary>
    /// Posts pid and oid. On failure the request status is forwarded through SendFailToStart.
    /// </summary>
    private IEnumerator CR_StartPVPGame(string pid, string oid)
    {
        string URL = IMGameFace.m_gameServerURL + "StartPVP.php";
        WWWForm form = new WWWForm();
        form.AddField("pid", pid);
        form.AddField("oid", oid);

        Debug.Log("Start PVP - " + pid + " " + oid);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("PVP start Error - " + ri.m_json);

            Debug.Log("Status " + ri.m_status);

            MessagePump.s_messagePump.SendFailToStart(ri.m_status);
        }
        else
        {
            PVPWindow win = CWindowManager.Singleton.GetWindow("PvPWindow") as PVPWindow;

            int gameID = 0;
            int receipt = 0;
            string mapName = string.Empty;
            // Values are collected across all result hashtables, so a later table overrides an
            // earlier one. Missing keys leave gameID and receipt at 0 and mapName empty.
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                if (ht.ContainsKey("map"))
                {
                    mapName = ht["map"].ToString();
                }

                if (ht.Contains("receipt"))
                {
                    receipt = Convert.ToInt32(ht["receipt"]);
                }

                if (ht.Contains("game"))
                {
                    gameID = Convert.ToInt32(ht["game"]);
                }
            }
            BridafenGameBoard.s_gameBoard.SetPVPServerData(mapName, receipt, gameID, true);

            // Analytics are tagged only when the local player index is 0.
            if (BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0)
            {
                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_Start", "Map ID", mapName);
            }
        }
    }

    public delegate void LootCallback();
    /// <summary>
    /// The tutorial completion flag is saved and cleared before the server call, so it is kept
    /// whatever the request returns.
    /// </summary>
    public void FinishPVPGame(bool win, int dc, LevelRewards lr, LootCallback lcb)
    {
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial)
        {
            BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.SetBool(true);
            BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.SaveData();

            BridafenGameBoard.s_gameBoard.inPvPTutorial = false;
        }

        StartCoroutine(CR_FinishPVPGame(win, dc, lr, lcb));
    }

    private IEnumerator CR_FinishPVPGame(bool win, int dc, LevelRewards lr, LootCallback lcb)
    {
        Debug.Log("Send Finish PVP Game");

        // With player 100 and opponent 200, a win gives winner 100 and looser 200; a loss swaps
        // them.
        int winner = win ? IMGameFace.m_account.PlayerID : BridafenGameBoard.s_gameBoard.m_pvpOpponentID;
        int looser = win ? BridafenGameBoard.s_gameBoard.m_pvpOpponentID : IMGameFace.m_account.PlayerID;
        int receipt = BridafenGameBoard.s_gameBoard.m_pvpReceipt;
        int gameID = BridafenGameBoard.s_gameBoard.m_pvpGameID;

        // The values are joined with no separators. gameID 7, receipt 3, player 100, looser 200,
        // winner 100, dc 0 and level 5 give "Z7310020010005".
        string data = "Z" + gameID + receipt + IMGameFace.m_account.PlayerID + looser + winner + dc + BridafenGlobalVariables.s_globalVariables.Player.PVPLevel;

        string key = IMGameFace.m_account.MobageID.ToString();

        // The signature is an HMAC-SHA1 of the ASCII data, keyed by the ASCII text of the
        // account's ID. It is Base64-encoded and sent as the "signature" field.
        var hmacsha1 = new HMACSHA1(Encoding.ASCII.GetBytes(key));
        var signatureBytes = hmacsha1.ComputeHash(Encoding.ASCII.GetBytes(data));

        string sig = Convert.ToBase64String(signatureBytes);
        DebugConsole.Log(data + "\n" + sig);

        FixedPoint finishedStoryDifficulty = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_storyDifficulty;

        BridafenGameboardUi gbui = BridafenGameboardUi.Singleton();
        // The result screen is shown before the request. A loss adds a one-second wait before
        // sending.
        gbui.LevelComplete(win, finishedStoryDifficulty);
        if (!win) {
            yield return new WaitForSeconds(1);
        }

        string URL = IMGameFace.m_gameServerURL + "FinishPVP.php";
        WWWForm form = new WWWForm();
        form.AddField("receipt", receipt);
        form.AddField("gameID", gameID);
        form.AddField("Winner", winner);
        // HOST carries the same value as Winner.
        form.AddField("HOST", winner);
        form.AddField("Looser", looser);
        form.AddField("disconnect", dc);
        form.AddField("signature", sig);
        form.AddField("LevelID", BridafenGlobalVariables.s_globalVariables.Player.PVPLevel);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
        }
        else
        {
            // Rewards and level rewards are processed only when the request succeeded.
            GetRewards(ri.m_results, URL);
            ProcessLevelRewards(win, lr);

            var time = string.Empty;
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                if (ht.ContainsKey("pvpData"))
                {
                    Hashtable s = null;
                    s = (ht["pvpData"] as Hashtable);
                    if (s != null)
                    {
                        // The returned PvP data replaces the player's copy, then the rewards popup
                        // is told to display PvP.
                        BridafenGlobalVariables.s_globalVariables.Player.m_pvpData = (PVPData)EditableDataObjectFactory.CreateObject(typeof(PVPData), s, null, null, null, -1, -1);
                        var rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
                        rp.DisplayPvP(false);
                    }
                }
                // Within one hashtable a recharge time is read only when no energy value is
                // present; the PvP pair works the same way.
                if (ht.ContainsKey("energy"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32(ht["energy"]);
                }
                else if (ht.ContainsKey("time"))
                {
                    time = ht["time"].ToString();
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_rechargeTime = time;
                }

                if (ht.ContainsKey("pvpEnergy"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpEnergy = Convert.ToInt32(ht["pvpEnergy"]);
                }
                else if (ht.ContainsKey("pvptime"))
                {
                    time = ht["pvptime"].ToString();
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpRechargeTime = time;
                }
            }
            Debug.Log("Game finished - got results");
        }
        // From here on the steps run whether or not the request succeeded, so lcb, the sound and
        // the analytics tag always follow a finish.
        RefillTimer.UpdateEnergy();
        if (lcb != null)
        {
            lcb();
        }
        if (win)
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Battle_Win");
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Battle_Lose");
        }

        if (BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0)
        {
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_End", "Match Wave Count", BridafenGameBoard.s_gameBoard.m_minionWaveNumber.ToString());
        }
    }

    public void GetPVPData(callback cb)
    {
        StartCoroutine(CR_GetPVPData(cb));
    }

    /// <summary>
    /// Sends no form. The player's PvP data is replaced from any "pvpData" table, and cb runs only
    /// on success, without a null check.
    /// </summary>
    private IEnumerator CR_GetPVPData(callback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "GetPVPData.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, ri));

        while (ri.m_finished == false)
            yield return null;

        if (ri.m_status != WWWManager.SUCCESS)
        {
            DebugConsole.Log("Error - " + ri.m_json);
        }
        else
        {
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;

                if (ht.ContainsKey("pvpData"))
                {
                    Hashtable s = null;
                    s = (ht["pvpData"] as Hashtable);
                    if (s != null)
                    {
                        BridafenGlobalVariables.s_globalVariables.Player.m_pvpData = (PVPData)EditableDataObjectFactory.CreateObject(typeof(PVPData), s, null, null, null, -1, -1);
                    }
                }
            }
            cb();
        }
    }

    public delegate void EvolveCallback(bool success, CHeroItem hero);
    public delegate void EvolveMinionCallback(bool success, CMinionItem hero);
    public delegate void CollectionCallbackDelegate(bool success, List<int> collectionIds);

    public void LoadProfilePic(string picPath, UITexture uiTex, Texture defaultPic, textureCallback cb)
    {
        StartCoroutine(CR_LoadProfilePic(picPath, uiTex, defaultPic, cb));
    }

    /// <summary>
    /// Any default picture is applied to uiTex at once. A non-empty path is then downloaded, and on
    /// success the image goes to cb only; uiTex is not given the download here. On error cb is not
    /// called, and the WWW object is disposed either way.
    /// </summary>
    public IEnumerator CR_LoadProfilePic(string picPath, UITexture uiTex, Texture defaultPic, textureCallback cb)
    {
        Texture2D picTexture = null;
        if (defaultPic != null)
        {
            CUtilFunctions.SetUITexture(uiTex, defaultPic);
        }
        if (!String.IsNullOrEmpty(picPath))
        {
            if (picTexture == null)
                picTexture = new Texture2D(4, 4, TextureFormat.PVRTC_RGBA4, false);
            WWW www = new WWW(picPath);
            while (!www.isDone)
            {
                // Unity treats a yielded float as waiting one frame, so this polls once per frame.
                yield return www.progress;
            }
            if (string.IsNullOrEmpty(www.error))
            {
                www.LoadImageIntoTexture(picTexture);
                if (cb != null)
                {
                    cb(picTexture);
                }
            }
            www.Dispose();
        }
        yield break;
    }

    public delegate void EventCallback(EventInfo ei);

    /// <summary>
    /// callback, boolCallback and textureCallback are the completion signatures used by the request
    /// coroutines above.
    /// </summary>
    public delegate void callback();
    public delegate void boolCallback(bool success);
    public delegate void textureCallback(Texture2D tex);

    public enum LoginState
    {
        kLoggedOut,
        kLoggingIn,
        kLoggedIn,
    };
}
