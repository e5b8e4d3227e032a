/*
 * Runs the game's server-backed social, achievement, purchase and evolution actions as Unity
 * coroutines on this MonoBehaviour. Most coroutines post a WWWForm to a PHP endpoint under
 * IMGameFace.m_gameServerURL through a request instance from WWWManager, poll that instance's
 * m_finished flag once per frame, and then branch on m_status, where 1 means success. Successful
 * replies arrive as an ArrayList of Hashtables, each keyed by what it carries, and the code copies
 * those values into the player data held by BridafenGlobalVariables and BridafenState before
 * reporting to the caller's callback. Achievement requests are serialized through the shared
 * achievementLock flag, and purchases chain Mobage bank callbacks into CR_StartTrans.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mobage;
using P31;
using System.Linq;

#region Game Flow
public partial class BridafenGameFlow : MonoBehaviour
{
    /// <summary>
    /// Refreshes the level progress and last login of the cached Facebook friends in m_fbFriends
    /// from the server, then reorders them newest login first. It returns without a request when
    /// there are no friends outside the editor, or when less than an hour has passed since
    /// m_friendsCheckTime; this coroutine reads that time but does not set it.
    /// </summary>
    public IEnumerator CR_CheckFriendsProgress()
    {
        // Earliest moment a new check is allowed. Example: a last check at 10:00 gives 11:00, so a
        // call at 10:40 stops at the second guard.
        DateTime dt = m_friendsCheckTime.AddHours(1);
        DebugConsole.Log("FB Friends count " + m_fbFriends.Count);
        // Outside the editor an empty friend list stops here; in the editor the request still goes
        // out.
        if (m_fbFriends.Count == 0 && !Application.isEditor)
        {
            yield break;
        }
        if (dt > DateTime.Now)
        {
            yield break;
        }

        string URL = IMGameFace.m_gameServerURL + "GetFriendProgress.php";
        WWWForm form = new WWWForm();

        // The ids sent come from the game board, not from m_fbFriends; only friends whose m_fbid
        // matches a returned record are updated below.
        string friendsList = BridafenGameBoard.s_gameBoard.GetFriendsList();

        form.AddField("ids", friendsList);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        // The request runs as its own coroutine and reports through ri; the loop below yields one
        // frame at a time until it sets m_finished.
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        // Only status 1 counts as success; any other value leaves m_fbFriends unchanged and is
        // only logged.
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Get Friends Progress Failed \nIDs " + friendsList + "\n" + ri.m_json);
        }
        else
        {
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;
                // Only result entries carrying a progress key are read; each element of that list
                // is one friend's record.
                if (ht.ContainsKey("progress"))
                {
                    ArrayList progress = ht["progress"] as ArrayList;
                    DebugConsole.Log("Count " + progress.Count.ToString());
                    // The type is looked up by name so the factory can fill an FBFriendProgress
                    // from each progress Hashtable.
                    Type t = Type.GetType("FBFriendProgress");
                    Hashtable fht = null;
                    for (int j = 0; j < progress.Count; j++)
                    {

                        fht = progress[j] as Hashtable;

                        FBFriendProgress fbp = (FBFriendProgress)EditableDataObjectFactory.CreateObject(t, fht, null, null, null, -1, -1);

                        // Linear match on Facebook id: every friend with the same m_fbid gets the
                        // values, and a record with no matching friend is ignored.
                        // Convert.ToDateTime parses m_login with the current culture and throws
                        // FormatException if the text is not a date.
                        for (int k = 0; k < m_fbFriends.Count; k++)
                        {
                            if (m_fbFriends[k].m_fbid == fbp.m_fbid)
                            {
                                m_fbFriends[k].m_id = fbp.m_playerID;
                                m_fbFriends[k].m_levelProgress = fbp.m_mapProgress;
                                m_fbFriends[k].m_login = Convert.ToDateTime(fbp.m_login);
                            }
                        }
                    }
                }
                // The sort sits inside the loop over result entries, so it runs once per entry,
                // including entries without progress. Ordering by m_login descending puts a friend
                // who logged in today ahead of one who logged in last week.
                m_fbFriends = m_fbFriends.OrderByDescending(o => o.m_login).ToList();
                DebugConsole.Log("Get Friends Progress Success \nIDs" + friendsList + "\n" + ri.m_json);
            }
        }
    }

    /// <summary>
    /// Asks the server to remove the friendship with item.m_friendID. On success the reply is
    /// loaded as fresh player data and the friend list rebuilt before cb(true); on failure only
    /// cb(false) runs. cb may be null.
    /// </summary>
    public IEnumerator CR_DeleteFriend(CSocialItem item, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "DeleteFriend.php";
        WWWForm form = new WWWForm();

        form.AddField("friendID", item.m_friendID);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Delete Friend Request Failed\nFriend ID" + item.m_friendID + "\n" + ri.m_json);
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            // Local friend lists are rebuilt from the player data in the reply rather than by
            // removing the item locally.
            bool retVal = PlayerDatatableManager.Singleton.LoadPlayerData(ri.m_results);
            BridafenGlobalVariables.s_globalVariables.Player.UpdateFriends();
            if (cb != null)
            {
                cb(true);
            }
        }
    }

    /// <summary>
    /// Rejects one invitation by posting its id to the same endpoint that accepts invitations, with
    /// accept set to 0; success and failure handling match CR_DeleteFriend.
    /// </summary>
    public IEnumerator CR_DeleteInvitation(CSocialItem item, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "AcceptRejectInvitation.php";
        WWWForm form = new WWWForm();

        form.AddField("invID", item.m_friendID);
        form.AddField("accept", 0);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Delete Invitation Failed\nFriend ID" + item.m_friendID + "\n" + ri.m_json);
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            bool retVal = PlayerDatatableManager.Singleton.LoadPlayerData(ri.m_results);
            BridafenGlobalVariables.s_globalVariables.Player.UpdateFriends();
            if (cb != null)
            {
                cb(true);
            }
        }
    }

    /// <summary>
    /// Rejects several invitations in one request. Every element of items must be a CSocialItem:
    /// the as cast gives null for anything else, and reading m_friendID then throws.
    /// </summary>
    public IEnumerator CR_DeleteAllInvitations(List<CHeroItem> items, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "AcceptRejectInvitation.php";
        WWWForm form = new WWWForm();

        string list = string.Empty;
        CSocialItem item = null;
        // Joins the ids with commas and no trailing separator. Example: ids 4, 7 and 9 give
        // "4,7,9"; an empty list leaves list as string.Empty.
        for (int i = 0; i < items.Count; i++)
        {
            item = items[i] as CSocialItem;
            list += item.m_friendID.ToString();
            if (i < items.Count - 1)
                list += ",";
        }

        form.AddField("invID", list);
        form.AddField("accept", 0);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Delete Invitation Failed\nFriend IDs: " + list + "\n" + ri.m_json);
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            bool retVal = PlayerDatatableManager.Singleton.LoadPlayerData(ri.m_results);
            BridafenGlobalVariables.s_globalVariables.Player.UpdateFriends();
            if (cb != null)
            {
                cb(true);
            }
        }
    }

    /// <summary>
    /// Sends a friend invitation to item.m_playerid. Status -22 and -23 each show a localized
    /// dialog before cb(false); any other failure only logs and calls cb(false). On success the id
    /// is recorded as a pending request, cb(true) runs, then the row si is refreshed and
    /// achievement 43 is incremented.
    /// </summary>
    public IEnumerator CR_SendRequest(CSocialItem item, SocialItem si, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "InviteUser.php";
        WWWForm form = new WWWForm();

        form.AddField("userid", item.m_playerid);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Send Request Failed\nUser ID" + item.m_playerid + "\n" + ri.m_json);
            // The two codes choose between two dialog texts; other failure codes show no dialog.
            if (ri.m_status == -22)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.youreqinvtxt"), IdolLanguage.Get("siw.cb.ok"));
            }
            else if (ri.m_status == -23)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.theyreqinvtxt"), IdolLanguage.Get("siw.cb.ok"));
            }

            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            // Local state changes only after the server reports status 1.
            BridafenGlobalVariables.s_globalVariables.Player.AddFriendRequest(item.m_playerid);

            if (cb != null)
            {
                cb(true);
            }

            si.RefreshItem();

            BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement(43); // Send invite
        }
    }

    /// <summary>
    /// Same invitation by raw player id, without a row to refresh. Unlike the overload above,
    /// status -22 and -23 show their dialog but do not call cb, so a caller waiting on the callback
    /// gets no answer in those two cases.
    /// </summary>
    public IEnumerator CR_SendRequest(int playerID, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "InviteUser.php";
        WWWForm form = new WWWForm();

        form.AddField("userid", playerID);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Send Request Failed\nUser ID" + playerID + "\n" + ri.m_json);
            if (ri.m_status == -22)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.youreqinvtxt"), IdolLanguage.Get("siw.cb.ok"));
            }
            else if (ri.m_status == -23)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.theyreqinvtxt"), IdolLanguage.Get("siw.cb.ok"));
            }
            else
            {
                if (cb != null)
                {
                    cb(false);
                }
            }
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.Player.AddFriendRequest(playerID);

            if (cb != null)
            {
                cb(true);
            }

            BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement(43); // Send invite
        }
    }

    /// <summary>
    /// Accepts one invitation with accept set to 1. A successful reply can still report that the
    /// player's or the other side's limit was reached; cb then receives false even though the reply
    /// is loaded as player data.
    /// </summary>
    public IEnumerator CR_AcceptFriendRequest(CSocialItem item, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "AcceptRejectInvitation.php";
        WWWForm form = new WWWForm();

        form.AddField("invID", item.m_friendID);
        form.AddField("accept", 1);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Accept Request Failed\nFriend ID" + item.m_friendID + "\n" + ri.m_json);

            if (ri.m_status == -22)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.accept.title"), IdolLanguage.Get("sw.accept.msg"), IdolLanguage.Get("sw.search.ok"));
            }
            else if (ri.m_status == -23)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.invtxt"), IdolLanguage.Get("siw.cb.ok"));
            }
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            bool playerLim = false;
            bool otherLim = false;

            ArrayList al = ri.m_results;
            // Flags are read from whichever result entries carry them; a later entry overwrites an
            // earlier one, and a missing key leaves the flag false.
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;

                if (ht.ContainsKey("playerLimit"))
                {
                    playerLim = Convert.ToBoolean(ht["playerLimit"]);
                }

                if (ht.ContainsKey("otherLimit"))
                {
                    otherLim = Convert.ToBoolean(ht["otherLimit"]);
                }
            }

            // Example: playerLimit true and otherLimit false shows the sw.accept dialog and ends
            // in cb(false); both false shows no dialog and ends in cb(true).
            if (playerLim && !otherLim)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.accept.title"), IdolLanguage.Get("sw.accept.msg"), IdolLanguage.Get("sw.search.ok"));
            }
            else if (otherLim && !playerLim)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.invtxt"), IdolLanguage.Get("siw.cb.ok"));
            }
            else if (playerLim && otherLim)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.ptitle"), IdolLanguage.Get("siw.cb.msg2"), IdolLanguage.Get("siw.cb.ok"));
            }

            // Player data is reloaded after the dialog is chosen but before cb, whatever the limit
            // flags say.
            bool retVal = PlayerDatatableManager.Singleton.LoadPlayerData(ri.m_results);
            BridafenGlobalVariables.s_globalVariables.Player.UpdateFriends();
            if (cb != null)
            {
                cb(!playerLim && !otherLim);
            }
        }
    }

    /// <summary>
    /// Accepts several invitations in one request, with the id list built as in
    /// CR_DeleteAllInvitations and the same rule that every element must be a CSocialItem.
    /// </summary>
    public IEnumerator CR_AcceptFriendRequests(List<CHeroItem> items, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "AcceptRejectInvitation.php";
        WWWForm form = new WWWForm();

        string list = string.Empty;
        CSocialItem item = null;
        for (int i = 0; i < items.Count; i++)
        {
            item = items[i] as CSocialItem;
            list += item.m_friendID.ToString();
            if (i < items.Count - 1)
                list += ",";
        }

        {
            form.AddField("invID", list);
            form.AddField("accept", 1);

            WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
            StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

            while (!ri.m_finished)
            {
                yield return null;
            }

            if (ri.m_status != 1)
            {
                // item still holds the last element from the loop above, so the log names only the
                // last id.
                DebugConsole.Log("Accept Request Failed\nFriend ID" + item.m_friendID + "\n" + ri.m_json);
                if (ri.m_status == -22)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.accept.title"), IdolLanguage.Get("sw.accept.msg"), IdolLanguage.Get("sw.search.ok"));
                }
                else if (ri.m_status == -23)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.invtitle"), IdolLanguage.Get("siw.cb.invtxt"), IdolLanguage.Get("siw.cb.ok"));
                }

                if (cb != null)
                {
                    cb(false);
                }
            }
            else
            {
                // Unlike the single-item version, player data is reloaded before the limit flags
                // are read, and every limit case uses the siw.cb.ptitle title.
                bool retVal = PlayerDatatableManager.Singleton.LoadPlayerData(ri.m_results);
                BridafenGlobalVariables.s_globalVariables.Player.UpdateFriends();

                bool playerLim = false;
                bool otherLim = false;

                ArrayList al = ri.m_results;
                for (int i = 0; i < al.Count; i++)
                {
                    Hashtable ht = al[i] as Hashtable;

                    if (ht.ContainsKey("playerLimit"))
                    {
                        playerLim = Convert.ToBoolean(ht["playerLimit"]);
                    }

                    if (ht.ContainsKey("otherLimit"))
                    {
                        otherLim = Convert.ToBoolean(ht["otherLimit"]);
                    }
                }

                if (playerLim && !otherLim)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.ptitle"), IdolLanguage.Get("siw.cb.pmsg"), IdolLanguage.Get("siw.cb.ok"));
                }
                else if (otherLim && !playerLim)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.ptitle"), IdolLanguage.Get("siw.cb.invtxt"), IdolLanguage.Get("siw.cb.ok"));
                }
                else if (playerLim && otherLim)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.ptitle"), IdolLanguage.Get("siw.cb.msg2"), IdolLanguage.Get("siw.cb.ok"));
                }

                if (cb != null)
                {
                    cb(!playerLim && !otherLim);
                }
            }
        }
    }

    /// <summary>
    /// Searches users by name and stores the matches in Player.m_searchList. The list is cleared
    /// first, so after any failure it stays null rather than holding the previous search.
    /// </summary>
    public IEnumerator CR_Search(string name, boolCallback cb)
    {
        BridafenGlobalVariables.s_globalVariables.Player.m_searchList = null;

        string URL = IMGameFace.m_gameServerURL + "SearchUsers.php";
        WWWForm form = new WWWForm();

        form.AddField("name", name);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Search Request Failed\nName" + name + "\n" + ri.m_json);
            if (cb != null)
            {
                cb(false);
            }
        }
        else
        {
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                // An entry with a status key is checked only for that key. A status other than 1
                // ends the coroutine with cb(false); this branch and the search branch call cb
                // without a null check, so cb must not be null once the request succeeds.
                if (ht.ContainsKey("status"))
                {
                    if (Convert.ToInt32(ht["status"]) != 1)
                    {
                        cb(false);
                        yield break;
                    }
                }
                else
                if (ht.ContainsKey("search"))
                {
                    // If no entry carries a search key, cb is never called.
                    ArrayList heroArray = ht["search"] as ArrayList;
                    // A value that is null or not an ArrayList shows the sw.search dialog and
                    // reports false.
                    if (heroArray == null)
                    {
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.search.title"), IdolLanguage.Get("sw.search.msg"), IdolLanguage.Get("sw.search.ok"));
                        cb(false);
                    }
                    else
                    {
                        Type t = Type.GetType("CSocialItem");
                        // The factory builds one CSocialItem per element of heroArray, and
                        // SetupData runs on each before cb(true), so the callback sees prepared
                        // items.
                        BridafenGlobalVariables.s_globalVariables.Player.m_searchList = EditableDataObjectFactory.CreatePersistenceListType<CSocialItem>(t, heroArray);

                        List<CSocialItem> slist = BridafenGlobalVariables.s_globalVariables.Player.m_searchList;
                        CSocialItem si = null;
                        for (int j = 0; j < slist.Count; j++)
                        {
                            slist[j].SetupData();
                        }
                        cb(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the given inventory item as the player's hero on the server. The local m_hero changes
    /// only after status 1; failure is only logged.
    /// </summary>
    public IEnumerator CR_SetMyHero(int inventoryID)
    {
        string URL = IMGameFace.m_gameServerURL + "SetMyHero.php";
        WWWForm form = new WWWForm();

        form.AddField("hero", inventoryID);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Set My hero failed!\nHero ID" + inventoryID + "\n" + ri.m_json);
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hero = inventoryID;
        }
    }

    /// <summary>
    /// Fetches the collection with a request that carries no form fields.
    /// </summary>
    public IEnumerator CR_GetCollection(CollectionCallbackDelegate cb)
    {
        string URL = IMGameFace.m_gameServerURL + "GetCollection.php";

        bool called = false;

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
        }
        else
        {
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                if (ht.ContainsKey("status"))
                {
                    continue;
                }

                if (ht.ContainsKey("collection"))
                {
                    string data = ht["collection"].ToString();
                }
            }
        }

        if (cb != null && !called)
        {
            cb(false, null);
        }
    }

    // Earn the Achievement here
    public void EarnAchievement(int idx)
    {
        // The caller is not told the outcome; the coroutine updates player data when the reply
        // arrives.
        StartCoroutine(CR_EarnAchievement(idx));
    }

    /// <summary>
    /// Reports one achievement index to the server. achievementLock lets only one such request be
    /// in flight: coroutines all run on Unity's main thread, so a waiter that sees the flag clear
    /// sets it before any other waiter resumes, and queued calls go out one at a time.
    /// </summary>
    IEnumerator CR_EarnAchievement(int idx)
    {
        // wait for lock to clear
        while (achievementLock)
        {
            yield return null;
        }

        achievementLock = true; // lock any further achievement gets

        WWWForm form = new WWWForm();

        form.AddField("idx", idx);

        string URL = IMGameFace.m_gameServerURL + "EarnAchievement.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        // The lock is released as soon as the reply arrives, before the result is read, so a
        // failed request never holds it.
        achievementLock = false; // unlock achievement gets

        if (ri.m_status != 1)
        {
            DebugConsole.LogError("Bad Result from EarnAchivement");
        }
        else
        {
            // Check result
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable results = al[i] as Hashtable;
                // is there a reward
                if (results.ContainsKey("rewards"))
                {
                    // Get the reward
                    Hashtable rht = results["rewards"] as Hashtable;
                    // A rewards entry becomes a CRewardMsgItem added to the player's reward
                    // messages and turns on the news building alert. An entry with both keys is
                    // handled only as rewards.
                    if (rht != null)
                    {
                        CRewardMsgItem rmi = null;
                        Type t = Type.GetType("CRewardMsgItem");
                        object obj = EditableDataObjectFactory.CreateObject(t, rht, null, null, null, -1, -1);
                        rmi = obj as CRewardMsgItem;

                        BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Add(rmi);

                        BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, true);
                    }
                }
                else
                    if (results.ContainsKey("achievements"))
                {
                    // The achievements value is stored as its string form, replacing the previous
                    // one.
                    string ach = results["achievements"].ToString();
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.achievements = ach;
                }
            }
        }

    }

    /// <summary>
    /// Starts a Mobage purchase as a callback chain: the item lookup by id calls GotItem, which
    /// opens a transaction for one unit that calls CompleteTransaction, which hands the transaction
    /// to CR_StartTrans.
    /// </summary>
    public void BeginPurchase(string itemid)
    {
        BankInventory.getItemForId(itemid, GotItem);
    }

    void GotItem(SimpleAPIStatus status, Mobage.Error error, ItemData itemData)
    {
        // The error is logged whenever present, independent of status; any status other than
        // SUCCESS ends the chain here.
        if (error != null)
        {
            DebugConsole.LogError(error.ToString());
        }
        if (status == SimpleAPIStatus.SUCCESS)
        {
            BankDebit.createTransactionForItem(itemData, 1, "", CompleteTransaction);
        }
    }
    void CompleteTransaction(CancelableAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
    {
        // Only SUCCESS continues; every other status is logged along with the error text when
        // there is one.
        if (status == CancelableAPIStatus.SUCCESS)
        {
            StartCoroutine(CR_StartTrans(transaction, null));
        }
        else
        {
            string err = string.Empty;
            if (error != null)
            {
                err = error.ToString();
            }

            DebugConsole.Log("Error " + status.ToString() + " " + err);
        }
    }

    /// <summary>
    /// Merges two heroes into one on the server. ecb must not be null: it is called without a
    /// check, with false and hero1 on failure, or with true and the new hero on success.
    /// </summary>
    public IEnumerator CR_Evolve(CHeroItem hero1, CHeroItem hero2, EvolveCallback ecb)
    {
        // Levels are captured before the request for the analytics tags at the end.
        float[] initialHeroLevel = new float[] { hero1.m_level, hero2.m_level };

        WWWForm form = new WWWForm();

        form.AddField("HeroID1", hero1.m_id);
        form.AddField("HeroID2", hero2.m_id);

        // Parent preview data is stored in BridafenState before the request, so it is set even
        // when the evolve fails.
        BridafenState.Singleton.m_evolveParentA = hero1.m_previewData;
        BridafenState.Singleton.m_evolveParentB = hero2.m_previewData;

        String URL = IMGameFace.m_gameServerURL + "Evolve2.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("EvolveFailed\nIDs" + hero1.m_id + " " + hero2.m_id + "\n" + ri.m_json);

            ecb(false, hero1);
        }
        else
        {
            // Entries are handled in server order, so a balance, collection or socialHero entry
            // that follows the hero entry is applied after ecb has already run.
            ArrayList al = ri.m_results;
            Type t = Type.GetType("CHeroItem");
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                if (ht.ContainsKey("hero"))
                {
                    Hashtable heroHT = ht["hero"] as Hashtable;
                    object obj = EditableDataObjectFactory.CreateObject(t, heroHT, null, null, null, -1, -1);
                    List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.m_heroes;
                    CHeroItem hero = obj as CHeroItem;
                    hero.m_evolvable = false;
                    hero.SetupData();
                    // The new hero is added and both parents removed by reference, then the
                    // parents are taken out of camps by id.
                    heroes.Add(hero);
                    heroes.Remove(hero1);
                    heroes.Remove(hero2);

                    BridafenState.Singleton.m_currentSelectedHero = hero;

                    BridafenGameBoard.s_gameBoard.RemoveFromCamps(hero1.m_id);
                    BridafenGameBoard.s_gameBoard.RemoveFromCamps(hero2.m_id);

                    BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();

                    // The callback runs before the sound, achievement flags and analytics below.
                    ecb(true, (CHeroItem)obj);

                    BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Evolve");

                    // Evolution stage 2, 3 or 4 of the new hero flags achievement 23, 24 or 25
                    // respectively.
                    if (hero.m_data.m_evolution == 2)
                    {
                        // First Evolution
                        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(23);
                    }
                    if (hero.m_data.m_evolution == 3)
                    {
                        // Second Evolution
                        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(24);
                    }
                    if (hero.m_data.m_evolution == 4)
                    {
                        // Third Evolution
                        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(25);
                    }

                    // Tagged with the first parent's data ID, not the new hero's.
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Evolved Heroes", hero1.m_data.ID.ToString());

                    // Tracking times for  max level 5 and 5 OR level 0 and 0 OR Mixed levels //

                    if (initialHeroLevel[0] == 5 && initialHeroLevel[1] == 5) { BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Evolve Gauge", "Maxed"); }
                    // With the Maxed check above: both 5 is Maxed, both 0 is Nil, and either level
                    // strictly between 0 and 5 is Mixed. Example: levels 5 and 3 tag only Mixed; 5
                    // and 0 tag nothing.
                    if (initialHeroLevel[0] == 0 && initialHeroLevel[1] == 0) { BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Evolve Gauge", "Nil"); }
                    if (((initialHeroLevel[0] < 5) && (initialHeroLevel[0] > 0)) || ((initialHeroLevel[1] < 5) && (initialHeroLevel[1] > 0))) { BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Evolve Gauge", "Mixed"); }

                }
                else if (ht.ContainsKey("collection"))
                {
                    // The hero collection string is replaced, then CollectionCheck runs.
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.collection = ht["collection"].ToString();
                    CollectionCheck();
                }
                else if (ht.ContainsKey("balance"))
                {
                    // Currency1 is overwritten with the server's balance, not adjusted locally.
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(ht["balance"]);
                }
                else if (ht.ContainsKey("socialHero"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hero = Convert.ToInt32(ht["socialHero"]);
                }
            }
        }
    }

    /// <summary>
    /// Merges two minions on the server in the same way as CR_Evolve, and ecb is likewise called
    /// without a null check. A collection entry updates minioncollection instead of the hero
    /// collection, and there is no socialHero entry or analytics.
    /// </summary>
    public IEnumerator CR_EvolveMinion(CMinionItem minion1, CMinionItem minion2, EvolveMinionCallback ecb)
    {
        float[] initialMinionLevel = new float[] { minion1.XP, minion2.XP };

        WWWForm form = new WWWForm();

        form.AddField("MinionID1", minion1.m_id);
        form.AddField("MinionID2", minion2.m_id);

        BridafenState.Singleton.m_evolveMinionParentA = minion1.m_previewData;
        BridafenState.Singleton.m_evolveMinionParentB = minion2.m_previewData;
        String URL = IMGameFace.m_gameServerURL + "EvolveMinion.php";


        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        if (ri.m_status != 1)
        {
            DebugConsole.Log("EvolveFailed\nIDs" + minion1.m_id + " " + minion2.m_id + "\n" + ri.m_json);

            ecb(false, minion1);
        }
        else
        {
            ArrayList al = ri.m_results;
            Type t = Type.GetType("CMinionItem");
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                if (ht.ContainsKey("minion"))
                {
                    Hashtable minionHT = ht["minion"] as Hashtable;
                    object obj = EditableDataObjectFactory.CreateObject(t, minionHT, null, null, null, -1, -1);
                    List<CMinionItem> minions = BridafenGlobalVariables.s_globalVariables.Player.m_minions;
                    CMinionItem minion = obj as CMinionItem;
                    minion.m_evolvable = false;
                    minion.SetupData();

                    // Parents leave the decks before the minion list is changed.
                    BridafenGlobalVariables.s_globalVariables.Player.RemoveMinionFromDecks(minion1.m_id);
                    BridafenGlobalVariables.s_globalVariables.Player.RemoveMinionFromDecks(minion2.m_id);

                    minions.Add(minion);
                    minions.Remove(minion1);
                    minions.Remove(minion2);

                    BridafenState.Singleton.m_currentSelectedMinion = minion;

                    BridafenGlobalVariables.s_globalVariables.Player.CheckMinionEvolution();

                    ecb(true, (CMinionItem)obj);

                    BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Evolve");
                }
                else if (ht.ContainsKey("collection"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.minioncollection = ht["collection"].ToString();
                    CollectionCheck();
                }
                else if (ht.ContainsKey("balance"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(ht["balance"]);
                }
            }
        }
    }
}
#endregion
