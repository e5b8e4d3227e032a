/*
 * Drives login and social features through Mobage, Facebook and the game server's PHP endpoints.
 * On a successful Mobage login, loggingIn fetches the current user and starts CR_Login. The
 * server's oauth_token is authorized through Mobage.Auth, and CR_GetAuth trades the verifier for
 * credentials before LoggedIn loads settings and player data, ending in CR_GetSuggestedHero.
 * Referral gifts follow a second chain (CR_GetReferralAuth, ReferralAuthCallback,
 * CR_CollectReferralBonus, GiftASCCallback, CR_RemoveReferralBonus, GiftRewardPopup) that shares
 * m_referralReward and m_referralFailCB. Each server call posts a form through WWWManager, polls
 * the request's m_finished once per frame, and treats m_status 1 as success.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mobage;

public partial class BridafenGameFlow : MonoBehaviour
{
    /// <summary>
    /// Fetches the player's Facebook friends page by page and appends those not marked as having
    /// the app to m_nonQubeFBFriends; a later call resumes from the stored next-page URL unless
    /// fromBeginning is set. The callback runs only after the last page; on a parse failure the
    /// coroutine stops without calling it.
    /// </summary>
    public IEnumerator CR_GetNonQubeFriends(bool fromBeginning, OKPressedCallback callback)
    {
        // m_gettingFriends is a busy flag: a second call made while a fetch is running exits at
        // once, and its callback is never invoked.
        if (m_gettingFriends)
        {
            yield break;
        }
        m_gettingFriends = true;
        DebugConsole.Log("CR_GetNonQubeFriends");
        // An empty URL means no fetch has run yet or the previous one reached the last page, so
        // the request starts again at the first page. Restarting does not clear
        // m_nonQubeFBFriends, so entries collected earlier stay in the list.
        if (string.IsNullOrEmpty(m_nextNonQubeURL) || fromBeginning)
        {
            m_nextNonQubeURL = "https://graph.facebook.com/" + FB.UserId +
                "/friends?fields=first_name,last_name,installed,picture.width(128).height(128)&access_token=" + FB.AccessToken;
        }
        bool done = false;
        FBFriend fbf = null;
        int cnt = 0;
        while (!done)
        {
            WWW loader = new WWW(m_nextNonQubeURL);
            yield return loader;
            string json = loader.text;
            DebugConsole.Log("CR_GetNonQubeFriends Got " + json);
            Hashtable decodedHash = null;
            // A body that is not a JSON object decodes to null. The busy flag is then released so
            // later calls can run, and m_nextNonQubeURL is left as it was, so the next call
            // retries the same page.
            decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
            if (decodedHash == null)
            {
                DebugConsole.LogWarning("Unable to parse Json file from friends request");
                DebugConsole.Log(loader.text);
                m_gettingFriends = false;
                yield break;
            }

            ArrayList al = decodedHash["data"] as ArrayList;

            for (int i = 0; i < al.Count; i++)
            {
                Hashtable entry = al[i] as Hashtable;
                // Only entries that lack an "installed" key are kept, meaning friends the response
                // does not mark as having the app.
                if (!entry.ContainsKey("installed"))
                {
                    fbf = new FBFriend();

                    fbf.m_name = entry["first_name"].ToString();
                    string lastName = entry["last_name"].ToString();
                    // The last name is cut to initials; each later word adds only its first
                    // letter. For example, "Ann" with "de la Cruz" gives "Ann d."; the space at
                    // index 2 adds " l", the space at 5 adds " C", and no further space ends at
                    // "Ann d. l C". The loop stops on a leading space (index 0) or on a trailing
                    // space.
                    fbf.m_name += " " + lastName.Substring(0, 1) + ".";
                    int space = lastName.IndexOf(" ");
                    while (space > 0 && lastName.Length > space + 1)
                    {
                        fbf.m_name += " " + lastName.Substring(space + 1, 1);
                        space = lastName.IndexOf(" ", space + 1);
                    }
                    fbf.m_fbid = entry["id"].ToString();
                    // The picture URL is nested as picture.data.url, at the 128x128 size asked for
                    // in the query string.
                    Hashtable picData = entry["picture"] as Hashtable;
                    Hashtable pd = picData["data"] as Hashtable;
                    string path = pd["url"].ToString();
                    fbf.m_largePicPath = path;

                    m_nonQubeFBFriends.Add(fbf);
                    cnt++;
                }
            }
            // A "paging.next" link becomes the next request's URL. If either "paging" or "next" is
            // missing, the fetch ends and the URL is emptied, so the next call starts over at the
            // first page.
            if (decodedHash.ContainsKey("paging"))
            {
                Hashtable paging = decodedHash["paging"] as Hashtable;
                if (paging.ContainsKey("next"))
                {
                    m_nextNonQubeURL = paging["next"].ToString();
                }
                else
                {
                    m_nextNonQubeURL = string.Empty;
                    done = true;
                }
            }
            else
            {
                m_nextNonQubeURL = string.Empty;
                done = true;
            }
        }
        // cnt counts only the friends added during this run, not the list's total.
        DebugConsole.Log("CR_GetNonQubeFriends " + cnt.ToString());
        m_gettingFriends = false;
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Tells the server that the given Facebook ID was invited. The callback always receives true
    /// once the request finishes, whatever m_status is, because this endpoint's reply is not read.
    /// </summary>
    public IEnumerator CR_RecordFBInvite(string fbID, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "RecordFBInvite.php";
        WWWForm form = new WWWForm();
        DebugConsole.Log("CR_RecordFBInvite");
        form.AddField("fbID", fbID);
        // The request coroutine fills ri; this method only waits on ri.m_finished and then reads
        // ri's fields.
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        DebugConsole.Log("(RecordFBInvite.php does not return a json)");
        if (cb != null)
            cb(true);
    }

    /// <summary>
    /// Asks the server which players referred the current Facebook user and matches each referral's
    /// fbid against m_fbFriends. Matched friends are appended to Player.m_fbInvites without
    /// clearing it first; fbids not found among m_fbFriends are counted but not added.
    /// </summary>
    public IEnumerator CR_GetFBInvites(boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "GetReferrals.php";
        WWWForm form = new WWWForm();
        DebugConsole.Log("CR_GetFBInvites");
        form.AddField("fbID", FB.UserId);
        DebugConsole.Log("FBID: " + FB.UserId);
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        int cnt = 0;
        // On failure the callback gets false, m_fbInvites is left unchanged, and the closing log
        // line still runs.
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Error - " + ri.m_json);
            if (cb != null)
                cb(false);
        }
        else
        {
            List<FBFriend> inviters = new List<FBFriend>();
            for (int i = 0; i < ri.m_results.Count; i++)
            {
                Hashtable ht = ri.m_results[i] as Hashtable;

                if (ht.ContainsKey("referrals"))
                {
                    ArrayList referrals = ht["referrals"] as ArrayList;
                    for (int j = 0; j < referrals.Count; j++)
                    {
                        Hashtable entry = referrals[j] as Hashtable;
                        string fbID = entry["fbid"].ToString();
                        // A linear search in which the first friend with an equal m_fbid wins.
                        for (int k = 0; k < m_fbFriends.Count; k++)
                        {
                            if (m_fbFriends[k].m_fbid == fbID)
                            {
                                inviters.Add(m_fbFriends[k]);
                                break;
                            }
                        }
                        // cnt counts every referral entry, matched or not, so the final log shows
                        // the whole m_fbInvites count against the number of referrals the server
                        // returned.
                        cnt++;
                    }
                }
            }
            BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites.AddRange(inviters);
            if (cb != null)
                cb(true);
        }
        DebugConsole.Log("CR_GetFBInvites " + BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites.Count + "/" + cnt.ToString() + " found\n" + ri.m_json);
    }

    /// <summary>
    /// Starts the referral check without waiting for it or reporting a result.
    /// </summary>
    public void CheckReferral()
    {
        StartCoroutine(CR_CheckReferral());
    }

    public IEnumerator CR_CheckReferral()
    {
        // Waits frame by frame until the global flags object exists and reports DataLoaded,
        // because the quest flag below can only be read after that.
        while (BridafenGlobalVariables.s_globalVariables.m_globalFlags == null || !BridafenGlobalVariables.s_globalVariables.m_globalFlags.DataLoaded)
        {
            yield return null;
        }
        // Invites are fetched only while this quest flag is false, and no callback is passed, so
        // the result only reaches Player.m_fbInvites.
        if (!BridafenGlobalVariables.s_globalVariables.m_globalFlags.GetQuestBool("WinFlag_00_07_Easy"))
        {
            StartCoroutine(CR_GetFBInvites(null));
        }
    }

    /// <summary>
    /// Sends the chosen referrer's player ID (m_id, not its fbid), together with the player's own
    /// Facebook ID and display name. On success it clears m_fbInvites, so no further referrers are
    /// offered.
    /// </summary>
    public IEnumerator CR_ChooseReferral(FBFriend referral, boolCallback cb)
    {
        string URL = IMGameFace.m_gameServerURL + "AwardReferral.php";
        WWWForm form = new WWWForm();
        DebugConsole.Log("CR_ChooseReferral");
        form.AddField("fbid", FB.UserId);
        form.AddField("playerName", BridafenGlobalVariables.s_globalVariables.m_user.displayName);
        form.AddField("refPlayerID", referral.m_id);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("AwardReferral failed \nFBID" + FB.UserId + "\nFriend's Player ID " + referral.m_id + "\n" + ri.m_json);
            if (cb != null)
                cb(false);
            yield break;
        }
        DebugConsole.Log("Success!");
        BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites.Clear();
        if (cb != null)
            cb(true);
    }

    /// <summary>
    /// Claims one reward message item by its m_id while a waiting dialog is shown. On success it
    /// applies the balances the server returns, removes the item, refreshes the news alert and
    /// opens the rewards popup.
    /// </summary>
    public IEnumerator CR_ClaimReferral(CRewardMsgItem rewardItem, boolCallback cb)
    {
        // Rewards are cleared before the request is sent, so they stay cleared even when the claim
        // fails.
        BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();
        string URL = IMGameFace.m_gameServerURL + "AwardRefBonus.php";
        WWWForm form = new WWWForm();
        form.AddField("awardID", rewardItem.m_id);
        CUIManager.Singleton.EnableWaitingDialog();
        DebugConsole.Log("CR_ClaimReferral " + rewardItem.m_id);
        BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        // The waiting dialog is closed before the status is checked, so it closes on both success
        // and failure.
        CUIManager.Singleton.DisableDialog();
        if (ri.m_status != 1)
        {
            DebugConsole.Log("CR_ClaimReferral Failed\n" + ri.m_json);
            if (cb != null)
                cb(false);
            yield break;
        }
        ArrayList al = ri.m_results;
        for (int i = 0; i < al.Count; i++)
        {
            Hashtable ht = al[i] as Hashtable;
            if (ht.ContainsKey("reward"))
            {
                // The server's values replace the local totals rather than adding to them. Because
                // of the else-if, a result that holds both keys sets only m_socialCoins.
                BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins = System.Convert.ToInt32(ht["reward"]);
            }
            else if (ht.ContainsKey("socialCurrency"))
            {
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency2 = System.Convert.ToInt32(ht["socialCurrency"]);
            }
        }
        BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Remove(rewardItem);
        BridafenGlobalVariables.s_globalVariables.Player.ClearExpiredRewards();
        // The news building keeps its alert while the news flag is set or any reward message items
        // remain.
        BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, 
            InfoMsgWindow.s_newNews || BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0);
        // The callback runs before the popup opens, so it sees the reward already removed but the
        // popup not yet shown.
        if (cb != null)
            cb(true);
        RewardPopup rp = (RewardPopup)(CWindowManager.Singleton.GetWindow("RewardsPopup"));
        rp.m_levelRewards = false;
        CWindowManager.Singleton.OpenWindow("RewardsPopup");
    }

    /// <summary>
    /// Starts the referral gift chain. A non-null m_referralReward works as a lock until the chain
    /// ends: each failure path sets it back to null, and so does GiftRewardPopup. m_referralFailCB
    /// is called only on failure, with false; success is shown through the reward popup instead.
    /// </summary>
    public IEnumerator CR_GetReferralAuth(CRewardMsgItem rewardItem, boolCallback cb)
    {
        if(m_referralReward != null)
        {
            // already checking for another referral reward
            yield break;
        }
        m_referralReward = rewardItem;
        m_referralFailCB = cb;

        // m_goldReward is reset so that CR_RemoveReferralBonus shows the popup only when
        // GiftASCCallback has stored a positive amount during this run.
        BridafenGlobalVariables.s_globalVariables.Player.m_goldReward = 0;
        DebugConsole.Log("CR_GetReferralAuth");
        string URL = IMGameFace.m_gameServerURL + "GetASCGiftAuth.php";
        WWWForm form = new WWWForm();
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Error getting referral token!\n" + ri.m_json);
            m_referralReward = null;
            if (m_referralFailCB != null)
                m_referralFailCB(false);
            m_referralFailCB = null;
        }
        else
        {
            DebugConsole.Log("Received token - ");
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                if (ht.ContainsKey("oauth_token"))
                {
                    string token = ht["oauth_token"].ToString();
                    // Each oauth_token in the results starts a Mobage authorization, and
                    // ReferralAuthCallback continues the chain with its verifier.
                    Mobage.Auth.authorizeToken(token, new Mobage.Auth.authorizeToken_onCompleteCallback(ReferralAuthCallback));
                }
            }
        }
    }

    /// <summary>
    /// A null verifier means authorization failed: the lock is released and the failure callback is
    /// called once, then cleared. Otherwise the verifier is sent on to the server.
    /// </summary>
    void ReferralAuthCallback(SimpleAPIStatus status, Error error, string verifier)
    {
        DebugConsole.Log("ReferralAuthCallback " + (verifier != null));
        if (verifier == null)
        {
            DebugConsole.Log("error " + error.ToString());
            m_referralReward = null;
            if (m_referralFailCB != null)
                m_referralFailCB(false);
            m_referralFailCB = null;
            return;
        }
        StartCoroutine(CR_CollectReferralBonus(verifier));
    }

    /// <summary>
    /// Exchanges the verifier for gift codes and hands each "gift_code" to Mobage's giftASC, whose
    /// result arrives in GiftASCCallback.
    /// </summary>
    IEnumerator CR_CollectReferralBonus(string verifier)
    {
        string URL = IMGameFace.m_gameServerURL + "GetASCGiftCode.php";
        WWWForm form = new WWWForm();
        form.AddField("verifier", verifier);
        DebugConsole.Log("CR_CollectReferralBonus");

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("GetASCGiftCode failed\n" + ri.m_json);
            m_referralReward = null;
            if (m_referralFailCB != null)
                m_referralFailCB(false);
            m_referralFailCB = null;
            yield break;
        }
        DebugConsole.Log("Success!");
        for (int i = 0; i < ri.m_results.Count; i++)
        {
            Hashtable ht = ri.m_results[i] as Hashtable;
            // Any result entry without a "mobage" key takes the failure path and releases the
            // lock, even when another entry held codes. The callback fires at most once because it
            // is cleared after its first use.
            if (ht.ContainsKey("mobage"))
            {
                ArrayList mobageResponse = ht["mobage"] as ArrayList;
                for (int j = 0; j < mobageResponse.Count; j++)
                {
                    Hashtable entry = mobageResponse[j] as Hashtable;
                    if (entry.ContainsKey("gift_code"))
                    {
                        string giftCode = entry["gift_code"].ToString();
                        Mobage.SocialService.giftASC(giftCode, new SocialService.giftASC_onCompleteCallback(GiftASCCallback));
                    }
                }
            }
            else
            {
                m_referralReward = null;
                if (m_referralFailCB != null)
                    m_referralFailCB(false);
                m_referralFailCB = null;
            }
        }
    }
    /// <summary>
    /// Runs after a successful gift and asks the server to remove the award held in
    /// m_referralReward. On success the award is dropped from the local reward list, and the popup
    /// is shown only when a positive gold amount was received.
    /// </summary>
    IEnumerator CR_RemoveReferralBonus()
    {
        string URL = IMGameFace.m_gameServerURL + "RemoveBonus.php";
        WWWForm form = new WWWForm();
        DebugConsole.Log("CR_RemoveReferralBonus");
        form.AddField("awardID", m_referralReward.m_id);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("RemoveBonus failed \nReward ID: " + m_referralReward.m_id + "\n" + ri.m_json);
            yield break;
        }
        DebugConsole.Log("RemoveBonus Success!");
        BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Remove(m_referralReward);
        if (BridafenGlobalVariables.s_globalVariables.Player.m_goldReward > 0)
            GiftRewardPopup();
    }
    /// <summary>
    /// On success the removal coroutine is started before m_goldReward is set. This works because
    /// the coroutine reads m_goldReward only after waiting for its request, and by then the amount
    /// below is already in place.
    /// </summary>
    void GiftASCCallback(SimpleAPIStatus status, Error error, Int32 amount)
    {
        if (status == SimpleAPIStatus.SimpleAPIStatusSuccess)
        {
            DebugConsole.Log("Player received " + amount + " Gold Qubes");
            StartCoroutine(CR_RemoveReferralBonus());
            BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();
            BridafenGlobalVariables.s_globalVariables.Player.m_goldReward = amount;
        }
        else
        {
            DebugConsole.LogError("GiftASC Failed! " + error.ToString());
            m_referralReward = null;
            if (m_referralFailCB != null)
                m_referralFailCB(false);
            m_referralFailCB = null;
            // On failure, a localized error dialog is shown after the lock is released and the
            // failure callback has run.
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.gift.errortitle"), IdolLanguage.Get("siw.gift.errordesc"), IdolLanguage.Get("siw.gift.ok"));
        }
    }
    /// <summary>
    /// Ends the gift chain: it releases the lock, closes any dialog, calls InfoMsgWindow's OnOpen
    /// directly without opening that window, and opens the rewards popup.
    /// </summary>
    void GiftRewardPopup()
    {
        m_referralReward = null;
        CUIManager.Singleton.DisableDialog();
        InfoMsgWindow iw = (InfoMsgWindow)(CWindowManager.Singleton.GetWindow("InfoMsgWindow"));
        iw.OnOpen();
        RewardPopup rp = (RewardPopup)(CWindowManager.Singleton.GetWindow("RewardsPopup"));
        rp.m_levelRewards = false;
        CWindowManager.Singleton.OpenWindow("RewardsPopup");
    }
    /// <summary>
    /// Shortens the player's Facebook name to the first word plus the next letter and a period. For
    /// example, "Ann Lee" has its space at 3, takes Substring(0, 5) = "Ann L" and gives "Ann L."; a
    /// name with no space gives IndexOf -1, so "Cher" becomes "C.". On error p_fbName is left as it
    /// was.
    /// </summary>
    void FacebookAPICallBack(FBResult result)
    {
        if (result.Error != null)
        {
            DebugConsole.Log("FB Error " + result.Error.ToString());
        }
        else
        {
            DebugConsole.Log("Facebook Response\n" + result.Text);
            Hashtable ht = MiniJSON.jsonDecode(result.Text) as Hashtable;
            DebugConsole.Log(ht.ContainsKey("name").ToString());
            DebugConsole.Log(ht.Count.ToString());
            p_fbName = ht["name"].ToString();
            int idx = p_fbName.IndexOf(" ");
            p_fbName = p_fbName.Substring(0, idx + 2) + ".";
        }
        DebugConsole.Log("FB Name " + p_fbName);
    }

    /// <summary>
    /// Forwards the Mobage login result to loggingIn.
    /// </summary>
    void MobageLoggingIn(CancelableAPIStatus loginStatus, Error loginError)
    {
        loggingIn(loginStatus, loginError);
    }

    /// <summary>
    /// On cancel or error the state goes back to logged out and the login window reopens. On
    /// success the state is set to logged in before the user is fetched. Any other status does
    /// nothing.
    /// </summary>
    void loggingIn(CancelableAPIStatus loginStatus, Error loginError)
    {
        DebugConsole.Log("Logging In " + loginStatus.ToString() + "\nFB Status " + FB.IsLoggedIn.ToString());
        switch (loginStatus)
        {
            case CancelableAPIStatus.CancelableAPIStatusCancel:
                // On cancel the error may be null, so it is checked; the error branch below reads
                // it without a check.
                if (loginError != null)
                {
                    DebugConsole.Log("Login Cancelled. " + loginError.description);
                }
                m_loginState = LoginState.kLoggedOut;
                DebugConsole.Log("Login Cancelled. Open Login");
                CWindowManager.Singleton.OpenWindow("LoginWindow");
                break;
            case CancelableAPIStatus.CancelableAPIStatusError:
                DebugConsole.Log("Login Failed: " + loginError.localizedDescription);
                CWindowManager.Singleton.OpenWindow("LoginWindow");
                m_loginState = LoginState.kLoggedOut;
                break;
            case CancelableAPIStatus.CancelableAPIStatusSuccess:
                m_loginState = LoginState.kLoggedIn;
                Mobage.People.getCurrentUser(
                    delegate(SimpleAPIStatus getUserStatus, Error getUserError, User currentUser)
                    {
                        switch (getUserStatus)
                        {
                            case SimpleAPIStatus.SimpleAPIStatusSuccess:
                                string output = string.Empty;
                                // When Facebook is logged in, the Mobage display name is replaced
                                // with p_fbName. That shortened name exists only if
                                // FacebookAPICallBack has already run; otherwise whatever p_fbName
                                // currently holds is used.
                                if (FB.IsLoggedIn)
                                {
                                    currentUser.displayName = p_fbName;
                                }

                                BridafenGlobalVariables.s_globalVariables.m_user = currentUser;
                                output += "Nick : " + currentUser.nickname + "\n";
                                output += "uid : " + currentUser.uid + "\n";
                                output += "display : " + currentUser.displayName + "\n";
                                output += "about : " + currentUser.aboutMe + "\n";

                                m_mobageID = currentUser.uid;
                                DebugConsole.Log(output);
                                StartCoroutine(CR_Login());

                                break;
                            case SimpleAPIStatus.SimpleAPIStatusError:
                                DebugConsole.Log("getCurrentUser failed: " + getUserError.localizedDescription);
                                // If the current user cannot be fetched, the player is logged out
                                // through Mobage, and LoggedOut handles what follows.
                                Mobage.SocialService.executeLogout(new SocialService.executeLogout_onCompleteCallback(LoggedOut));
                                break;
                        }
                        return;
                    }
                );
                break;
        }  // end switch
    }

    /// <summary>
    /// Starts the server session with the Mobage ID, the display name (falling back to the nickname
    /// when it is empty) and the Facebook ID, which is empty when Facebook is not logged in. Each
    /// returned oauth_token is authorized, and AuthCallback continues. A failed request is only
    /// logged, and no window is reopened.
    /// </summary>
    IEnumerator CR_Login()
    {
        if (BridafenGlobalVariables.s_globalVariables.m_user.displayName.Length == 0)
            BridafenGlobalVariables.s_globalVariables.m_user.displayName = BridafenGlobalVariables.s_globalVariables.m_user.nickname;
        DebugConsole.Log("CR_LogIn - " + BridafenGlobalVariables.s_globalVariables.m_user.displayName);
        string URL = IMGameFace.m_gameServerURL + "start_user_session.php";
        WWWForm form = new WWWForm();
        form.AddField("mid", m_mobageID);
        form.AddField("displayName", BridafenGlobalVariables.s_globalVariables.m_user.displayName);
        string id = string.Empty;
        if (FB.IsLoggedIn)
            id = FB.UserId;
        form.AddField("fbid", id);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Error Logging IN!!" + ri.m_json);
        }
        else
        {
            DebugConsole.Log("Log In - " + ri.m_results.Count + " results");
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;
                if (ht.ContainsKey("oauth_token"))
                {
                    string token = ht["oauth_token"].ToString();
                    Mobage.Auth.authorizeToken(token, new Mobage.Auth.authorizeToken_onCompleteCallback(AuthCallback));
                }
            }
        }
    }

    /// <summary>
    /// A null verifier sends the player back to the login window as logged out; otherwise the
    /// verifier is sent to the server in CR_GetAuth.
    /// </summary>
    void AuthCallback(SimpleAPIStatus status, Error error, string verifier)
    {
        DebugConsole.Log("AuthCallback " + (verifier != null));
        if (verifier == null)
        {
            DebugConsole.Log("Opening Login window - error " + error.ToString());
            CWindowManager.Singleton.OpenWindow("LoginWindow");
            m_loginState = LoginState.kLoggedOut;
            return;
        }
        StartCoroutine(CR_GetAuth(verifier));
    }

    /// <summary>
    /// Exchanges the verifier for the server account, letting the server's stored display name
    /// override the local one, then passes all results to IMGameFaceAuthenticate.Login, which calls
    /// LoggedIn. A failed request only logs and stops the flow.
    /// </summary>
    IEnumerator CR_GetAuth(string verifier)
    {
        string URL = IMGameFace.m_gameServerURL + "get_authorized_credential.php";
        WWWForm form = new WWWForm();
        form.AddField("mid", m_mobageID);
        form.AddField("verifier", verifier);

        string id = string.Empty;
        if (FB.IsLoggedIn)
            id = FB.UserId;
        DebugConsole.Log("FB ID sent " + id);
        form.AddField("fbid", id);

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Error with login " + ri.m_json);
            DebugConsole.Log("Data :" + m_mobageID.ToString());
            yield break;
        }

        for (int i = 0; i < ri.m_results.Count; i++)
        {
            Hashtable ht = ri.m_results[i] as Hashtable;

            if (ht.ContainsKey("account") && BridafenGlobalVariables.s_globalVariables.m_user != null)
            {
              // Reads the nested account, player and displayName value, passing the current name
              // as the final argument.
              BridafenGlobalVariables.s_globalVariables.m_user.displayName = IMGameFaceAuthenticate.JsonString(ht, "account", "player", "displayName", BridafenGlobalVariables.s_globalVariables.m_user.displayName);
              DebugConsole.Log("Display Name after login: " + BridafenGlobalVariables.s_globalVariables.m_user.displayName);
            }
        }
        /** Login IMGameFace User Manager **/
        IMGameFaceAuthenticate.Login(ri.m_results, LoggedIn);
    }
    /// <summary>
    /// Stores the unique name before choosing how to authenticate; only the debug method is
    /// handled, and any other method does nothing.
    /// </summary>
    public void LoginAccount(string uniqueName, IMGameFaceAuthenticate.authMethod authType)
    {
        IMGameFaceAuthenticate.m_uniqueID = uniqueName;
        switch (authType)
        {
            case IMGameFaceAuthenticate.authMethod.kDebug:
                StartCoroutine(IMGameFaceAuthenticate.CR_DebugLogin(LoggedIn));
                break;
        }
    }

    /// <summary>
    /// Runs once authentication completes. Game settings must be fetched and initialised before
    /// analytics and notifications start, and PlayerDatatableManager must be created before its
    /// Singleton is used. The load then continues through PlayerLoaded and SocialLoaded.
    /// </summary>
    void LoggedIn()
    {
        if (FB.IsLoggedIn)
        {
            DebugConsole.Log("LoggedIn nickname contains fb");
            // The player's own Facebook profile is fetched in parallel; the data loading below
            // does not wait for it.
            StartCoroutine(CR_GetFBSelf());
        }

        BridafenGlobalVariables.s_globalVariables.m_gameSettings = (GameSettings)StaticDatatableManager.Singleton.GeTableObjPtrByKey("GameSettings", 0);
        BridafenGlobalVariables.s_globalVariables.m_gameSettings.Init();
        BridafenGlobalVariables.s_globalVariables.StartLocalytics();
        CNotificationManager.Singleton.PlayerLogin();

        PlayerDatatableManager.Create();
        StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(new PlayerDatatableManager.LoadedPlayerCallback(PlayerLoaded)));
        // The splash screen is optional; when it exists, its status text is set and its progress
        // is filled to 1.
        if (s_splash != null)
        {
            s_splash.SetStatus("Loading  your data...");
            s_splash.SetDelta(1f);
        }

        CWindowManager.Singleton.CloseWindow("LoginWindow");
    }

    /// <summary>
    /// Only logs the Game Center result and changes no state.
    /// </summary>
    void ProcGCAuthenticate(bool success)
    {
        if (success)
        {
            DebugConsole.Log("Authenticated - GameCenter");
        }
        else
        {
            DebugConsole.Log("Failed - GameCenter");
        }
    }

    /// <summary>
    /// Restarts the player load chain without calling Create, so PlayerDatatableManager must
    /// already exist.
    /// </summary>
    public void LoadPlayer()
    {
        StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(new PlayerDatatableManager.LoadedPlayerCallback(PlayerLoaded)));
    }

    /// <summary>
    /// The success flag is ignored, so social data loads even when the player load failed.
    /// </summary>
    public void PlayerLoaded(bool success)
    {
        StartCoroutine(PlayerDatatableManager.Singleton.LoadSocial(new PlayerDatatableManager.LoadedPlayerCallback(SocialLoaded)));
    }

    /// <summary>
    /// Player data is applied only when the social load succeeded, while LoadData and the
    /// suggested-friend request always run. The currency balance query is skipped in the editor.
    /// </summary>
    public void SocialLoaded(bool success)
    {
        if (success)
            BridafenGlobalVariables.s_globalVariables.LoadPlayerData();
        BridafenGlobalVariables.s_globalVariables.LoadData();
        if (!Application.isEditor)
            Mobage.SocialService.getCurrentBalance(new SocialService.getCurrentBalance_onCompleteCallback(CurrentBalanceCallback));
        StartCoroutine(CR_GetSuggestedHero());
    }
    /// <summary>
    /// Requests suggested friends for the player's level and rebuilds Player.m_suggestedFriends
    /// from the "suggested" list. Each entry is built from its "hero" or "merc" table and kept only
    /// if it has a display name and the player is not already a friend. Parsing errors are caught
    /// and logged together with the raw JSON.
    /// </summary>
    IEnumerator CR_GetSuggestedHero()
    {
        string URL = IMGameFace.m_gameServerURL + "GetSuggestedHero.php";
        WWWForm form = new WWWForm();
        form.AddField("xpLevel", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level);
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        while (!ri.m_finished)
        {
            yield return null;
        }

        // The server may return duplicate IDs, so suggestions are kept unique by player ID.
        HashSet<int> uniqueIDs = new HashSet<int>();

        if (ri.m_status != 1)
        {
            DebugConsole.LogError("Error:  No Suggested friend returned!!\n level " + BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level + "\n" + ri.m_json);
            yield break;
        }
        try
        {
            bool friendFound = false;
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; i++)
            {
                Hashtable ht = al[i] as Hashtable;

                if (ht.ContainsKey("suggested"))
                {
                    // The list is cleared only when a "suggested" block is present, so a failed
                    // request or a missing key leaves the earlier suggestions in place.
                    BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends.Clear();
                    ArrayList sal = ht["suggested"] as ArrayList;
                    for (int j = 0; j < sal.Count; j++)
                    {
                        Hashtable sht = sal[j] as Hashtable;
            
                        // Suggested friends can be virtual or player, impacts how we build the data object
                        Hashtable targetedSuggestedFriendHT = null;
                        // "hero" is checked first, so an entry that holds both keys is built from
                        // its hero table.
                        if (sht.ContainsKey("hero"))
                        {
                            targetedSuggestedFriendHT = sht["hero"] as Hashtable;
                        } 
                        else if (sht.ContainsKey("merc"))
                        {
                            targetedSuggestedFriendHT = sht["merc"] as Hashtable;
                        }

                        if (targetedSuggestedFriendHT != null)
                        {
                            CSocialItem t_si = (CSocialItem)EditableDataObjectFactory.CreateObject(typeof(CSocialItem), targetedSuggestedFriendHT, null, null, null, -1, -1);
                            bool isFriend = BridafenGlobalVariables.s_globalVariables.Player.IsFriend(t_si.m_playerid);
                            
                            if (t_si.m_displayName != null && !isFriend)
                            {
                                t_si.SetupData();

                                // m_requestSent is set from the player's sent requests, so a
                                // suggestion the player has already asked shows as sent.
                                if (BridafenGlobalVariables.s_globalVariables.Player.RequestSent(t_si.m_playerid))
                                    t_si.m_requestSent = true;
                                else
                                    t_si.m_requestSent = false;

                                // Only the first item with a given player ID is added. For IDs 5,
                                // 7, 5 the list becomes 5, 7; the second 5 is still set up but
                                // then discarded.
                                if (!uniqueIDs.Contains(t_si.m_playerid))
                                {
                                    BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends.Add(t_si);
                                    uniqueIDs.Add(t_si.m_playerid);
                                }

                                // friendFound is set for every accepted entry, duplicates
                                // included.
                                t_si.m_suggested = true;
                                friendFound = true;
                            }
                        }
                    }
                    // CheckSocialBundles receives the whole rebuilt list once per "suggested"
                    // block.
                    CheckSocialBundles(BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends);
                } // end if suggested
            }
            // No accepted suggestion is logged as an error but not raised, and the list stays as
            // it is.
            if (!friendFound)
            {
                DebugConsole.LogError("No Suggested friend returned!! ID " +  IMGameFace.m_account.PlayerID + " LVL: " + 
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Level + "\n" + ri.m_json);
            }
        } 
        catch (System.Exception ex)
        {
            // Any exception while parsing is caught here, so the suggestion list may be only
            // partly filled.
            DebugConsole.LogError("Friend Error " + ex.ToString());
            DebugConsole.Log("Json - " + ri.m_json);
        }
    }
} // End File
