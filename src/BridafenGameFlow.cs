/*
 * These coroutines send player actions to the game server and apply the replies to the global
 * player state and game board. The actions are shredding heroes or minions, fusing, claiming
 * social, gotcha and recruiter rewards, starting and finishing levels, and debug grants. Most
 * follow the same path: build a WWWForm, take a request instance from WWWManager, run
 * CR_WWWRequest as a separate coroutine, and poll its m_finished flag each frame. A status of 1 is
 * treated as success, and the m_results list of Hashtables is then read key by key. CR_StartLevel
 * stores its callback in m_startCB, and ReturnToTown later calls it with false and clears it.
 * Callers must start the IEnumerator methods with StartCoroutine; FinishLevel and
 * GiveStarterMinions do that for them.
 */
using DataEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BridafenGameFlow : MonoBehaviour {
    #region Callback classes
    #endregion

    #region Helper functions

    //shred
    public IEnumerator CR_Shred(
        List<CHeroItem> heroList, boolCallback ecb
        )
    {
        // The popup and the waiting dialog open before the request is sent. Both result paths
        // below disable the dialog again, and the failure path shows a reward of 0.
        CWindowManager.Singleton.OpenWindow("ShredPopup");
        CUIManager.Singleton.EnableWaitingDialog();

        // The reward is reset first so that a reply without a "cubes" entry cannot leave an
        // earlier shred's value in m_shredReward.
        BridafenGlobalVariables.s_globalVariables.Player.m_shredReward = 0;

        ShredPopup shredWindow = (ShredPopup)CWindowManager.Singleton.GetWindow("ShredPopup");
        WWWForm form = new WWWForm();
        // All IDs go in one comma-separated field. For example, heroes with ids 12, 40 and 7 send
        // HeroID "12,40,7", and an empty list sends an empty string.
        string[] ha = heroList.Select(x => x.m_id.ToString()).ToArray();
        string heroIDs = string.Join(",", ha);
        form.AddField("HeroID", heroIDs);

        string URL = IMGameFace.m_gameServerURL + "Shred.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        // The request runs in its own coroutine and writes into ri. This coroutine only polls
        // ri.m_finished once per frame until the request is done.
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));

        while (!ri.m_finished)
        {
            yield return null;
        }

        // Any status other than 1 takes the failure path. The popup is told the reward is 0 and
        // the callback receives false.
        if (ri.m_status != 1) {
            shredWindow.ShredDone(0);
            // With status -91 the listed heroes are still removed from the local hero list and
            // from the camps, but the callback still reports false.
            if (ri.m_status == -91) {
                List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.m_heroes;
                foreach (CHeroItem hi in heroList) {
                    heroes.Remove(hi);
                    BridafenGameBoard.s_gameBoard.RemoveFromCamps(hi.m_id);
                }
            }
            CUIManager.Singleton.DisableDialog();
            ecb(false);
            yield break;
        }
        else
        {
            // Each result entry is a Hashtable checked on its own, so the order of the "cubes" and
            // "total" entries in the reply does not matter.
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; ++i)
            {

                Hashtable results = al[i] as Hashtable;

                // The heroes leave the local list and the camps only inside this branch. If a
                // successful reply has no "cubes" entry, they stay local even though the callback
                // gets true.
                if (results.ContainsKey("cubes"))
                {
                    BridafenGlobalVariables.s_globalVariables.Player.m_shredReward = Convert.ToInt32(results["cubes"]);
                    shredWindow.ShredDone(BridafenGlobalVariables.s_globalVariables.Player.m_shredReward);
                    // Remove heroes from system
                    List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.m_heroes;
                    foreach (CHeroItem hi in heroList) {
                        heroes.Remove(hi);
                        BridafenGameBoard.s_gameBoard.RemoveFromCamps(hi.m_id);
                        // One analytics event is tagged per shredded hero, carrying the hero's
                        // data ID.
                        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Sold Heroes",
                                                    hi.m_data.ID.ToString()); //Stat Tracking
                    }
                    // The selection is cleared because the selected hero may be one of those just
                    // removed.
                    BridafenState.Singleton.m_currentSelectedHero = null;
                    BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();
                    BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Shred", 0.0f);

                }
                else if (results.ContainsKey("total"))
                {

                    // The server total replaces Currency1 outright; nothing is added to the old
                    // value.
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(results["total"]);
                }
            }
            CUIManager.Singleton.DisableDialog();
            // The dialog is disabled before the callback runs, so the callback sees the UI without
            // the waiting dialog.
            ecb(true);
            yield break;
        }

    }

    /// <summary>
    /// This follows the same flow as CR_Shred but for minions. It sends MinionID to ShredMinion.php
    /// and removes entries from m_minions and the minion camps. It tags no per-item analytics,
    /// clears the selected minion and rechecks minion evolution.
    /// </summary>
    public IEnumerator  CR_ShredMinion(
        List<CMinionItem> minionList, boolCallback ecb
        )
    {
        
        CWindowManager.Singleton.OpenWindow("ShredPopup");
        CUIManager.Singleton.EnableWaitingDialog();
        
        BridafenGlobalVariables.s_globalVariables.Player.m_shredReward = 0;
        
        ShredPopup shredWindow = (ShredPopup)CWindowManager.Singleton.GetWindow("ShredPopup");
        WWWForm form = new WWWForm();
        string[] ha = minionList.Select(x => x.m_id.ToString()).ToArray();
        string minionIDs = string.Join(",", ha);
        form.AddField("MinionID", minionIDs);
        
        string URL = IMGameFace.m_gameServerURL + "ShredMinion.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        
        // Any status other than 1 fails. The popup shows 0 and the callback gets false.
        if (ri.m_status != 1) {
            shredWindow.ShredDone(0);
            // With status -91 the listed minions are removed locally even though the call failed.
            if (ri.m_status == -91) {
                List<CMinionItem> minions = BridafenGlobalVariables.s_globalVariables.Player.m_minions;
                foreach (CMinionItem mi in minionList) {
                    minions.Remove(mi);
                    BridafenGameBoard.s_gameBoard.RemoveFromMinionCamps(mi.m_id);
                }
            }
            CUIManager.Singleton.DisableDialog();
            ecb(false);
            yield break;
        }
        else
        {
            ArrayList al = ri.m_results;
            for (int i = 0; i < al.Count; ++i)
            {
                
                Hashtable results = al[i] as Hashtable;
                
                if (results.ContainsKey("cubes"))
                {
                    // The "cubes" entry sets the stored reward and updates the popup. It is also
                    // the only place where the minions are removed from local state.
                    BridafenGlobalVariables.s_globalVariables.Player.m_shredReward = Convert.ToInt32(results["cubes"]);
                    shredWindow.ShredDone(BridafenGlobalVariables.s_globalVariables.Player.m_shredReward);
                    // Remove minions from system
                    List<CMinionItem> minions = BridafenGlobalVariables.s_globalVariables.Player.m_minions;
                    foreach (CMinionItem mi in minionList) {
                        minions.Remove(mi);
                        BridafenGameBoard.s_gameBoard.RemoveFromMinionCamps(mi.m_id);
                    }
                    // The selected minion may be one that was just removed, so it is cleared.
                    BridafenState.Singleton.m_currentSelectedMinion = null;
                    BridafenGlobalVariables.s_globalVariables.Player.CheckMinionEvolution();
                    BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Shred", 0.0f);
                    
                }
                else if (results.ContainsKey("total"))
                {
                    
                    // The server total overwrites Currency1.
                    BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(results["total"]);
                }
            }
            CUIManager.Singleton.DisableDialog();
            ecb(true);
        }
        
    }

    /// <summary>
    /// The request sends the hero id and the three cube counts a, h and s as the fields acubes,
    /// hcubes and scubes.
    /// </summary>
    public  IEnumerator CR_Fuse( CHeroItem hero1, int a, int h, int s, EvolveCallback ecb)
    {
        WWWForm form = new WWWForm();
        form.AddField("HeroID", hero1.m_id);
        form.AddField("acubes", a);
        form.AddField("hcubes", h);
        form.AddField("scubes", s);
        string URL = IMGameFace.m_gameServerURL + "Fuse.php";


        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        // On failure the callback gets false and the unchanged hero1, and no achievements or
        // analytics run.
        if (ri.m_status != 1) {
            DebugConsole.Log("Fuse Failed\nid "+hero1.m_id + "\n" + ri.m_json);
            ecb(false, hero1);
            yield break;
        }

        // The type is resolved by name so the data factory can build a CHeroItem from the reply
        // hash.
        Type t = Type.GetType("CHeroItem");
        ArrayList al = ri.m_results;
        CHeroItem hero = null;
        for (int i = 0; i < al.Count; ++i)
        {
            Hashtable ht = al[i] as Hashtable;

            if (ht.ContainsKey("hero"))
            {
                Hashtable heroHash = ht["hero"] as Hashtable;

                // A new CHeroItem is built from the "hero" hash and handed to hero1.Copy. The
                // gauge math after the callback reads hero1's fields.
                object o = EditableDataObjectFactory.CreateObject(t, heroHash);
                hero = o as CHeroItem;
                hero1.Copy(hero);                
            }
            else if (ht.ContainsKey("currency"))
            {
                // The server's currency value replaces Currency1.
                int currency = Convert.ToInt32(ht["currency"]);
                // Update
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = currency;
            }
        }
        // The callback receives the newly built object. It is null if the reply had no "hero"
        // entry.
        ecb(true, hero);

        // Achievements, analytics and the sound run only after a successful reply and after the
        // callback has returned.
        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementList.ACHIEVEMENTS.UPGRADE_HEROES);
        // The gauge level is the attack gained over base, divided by the per-level step
        // (m_baseAttackDiff / c_upgradeLevelsFP), rounded. For example, a step of 40 / 4 = 10 with
        // attack 110 over base 80 gives 30 / 10 = 3.
        int lvl = Fixed32.RoundToInt((hero1.m_attack - hero1.m_baseAttack) / (Fixed32) (hero1.m_data.m_baseAttackDiff / c_upgradeLevelsFP));
        // A gauge level of exactly 5 flags the full-gauge achievement.
        if(lvl == 5) {
            BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementList.ACHIEVEMENTS.HERO_ATTACK_FULL_GAUGE);
        }
        // Two analytics events are tagged: the gauge level reached and the upgraded hero's data
        // ID.
        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Upgraded Gauge",
                                     lvl.ToString()); //Stat Tracking
        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Upgraded Heroes",
                                        hero1.m_data.ID.ToString()); //Stat Tracking
        BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Fuse", 0.0f);
        yield break;
    }

    /// <summary>
    /// This works like CR_Fuse but sends a level value, fLvl, to Fuse2.php in place of cube counts.
    /// It reads the gauge level from hero1.Level instead of deriving it from attack values.
    /// </summary>
    public IEnumerator CR_Fuse2(CHeroItem hero1, int fLvl, EvolveCallback ecb)
    {
        
        WWWForm form = new WWWForm();
        form.AddField("HeroID", hero1.m_id);
        form.AddField("lvl", fLvl);
        string URL = IMGameFace.m_gameServerURL + "Fuse2.php";
        
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        
        while (!ri.m_finished)
        {
            yield return null;
        }
        // A status other than 1 returns false with the unchanged hero1 and skips all follow-up
        // work.
        if (ri.m_status != 1) {
            DebugConsole.Log("Fuse Failed\nid " + hero1.m_id + "\n" + ri.m_json);
            ecb(false, hero1);
            yield break;
        }
        
        Type t = Type.GetType("CHeroItem");
        ArrayList al = ri.m_results;
        CHeroItem hero = null;
        for (int i = 0; i < al.Count; ++i)
        {
            Hashtable ht = al[i] as Hashtable;
            
            if (ht.ContainsKey("hero"))
            {
                Hashtable heroHash = ht["hero"] as Hashtable;
                
                // The reply's "hero" hash becomes a new CHeroItem that is passed to hero1.Copy.
                // CalcHeroValues then runs on hero1 so its derived values match the new data.
                object o = EditableDataObjectFactory.CreateObject(t, heroHash);
                hero = o as CHeroItem;
                hero1.Copy(hero);
                hero1.CalcHeroValues();
            }
            else if (ht.ContainsKey("currency"))
            {
                int currency = Convert.ToInt32(ht["currency"]);
                // Update
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = currency;
            }
        }
        // The callback gets the built hero, or null when the reply had no "hero" entry.
        ecb(true, hero);
        
        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementList.ACHIEVEMENTS.UPGRADE_HEROES);
        // The level comes from hero1 after CalcHeroValues ran. Level 5 flags the full-gauge
        // achievement.
        int lvl = hero1.Level;
        if(lvl == 5) {
            BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementList.ACHIEVEMENTS.HERO_ATTACK_FULL_GAUGE);
        }
        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Upgraded Gauge",
                                    lvl.ToString()); //Stat Tracking
        BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("HeroData", "Upgraded Heroes",
                                        hero1.m_data.ID.ToString()); //Stat Tracking
        BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Fuse", 0.0f);
    }
    
    /// <summary>
    /// This is the minion form of CR_Fuse2. It posts MinionID and lvl to FuseMinion.php and applies
    /// the reply to the passed minion.
    /// </summary>
    public IEnumerator  CR_FuseMinion( CMinionItem minion, int lvl, EvolveMinionCallback ecb)
    {
        float initialMinionXP = minion.XP;
        WWWForm form = new WWWForm();
        form.AddField("MinionID", minion.m_id);
        form.AddField("lvl", lvl);
        string URL = IMGameFace.m_gameServerURL + "FuseMinion.php";
        
        
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));
        
        while (!ri.m_finished)
        {
            yield return null;
        }
        // On failure the callback gets false and the original minion, and nothing else runs.
        if (ri.m_status != 1) {
            DebugConsole.Log("Fuse Failed\nid "+minion.m_id + "\n" + ri.m_json);
            ecb(false, minion);
            yield break;
        }
        
        Type t = Type.GetType("CMinionItem");
        ArrayList al = ri.m_results;
        CMinionItem minionCopy = null;
        for (int i = 0; i < al.Count; ++i)
        {
            Hashtable ht = al[i] as Hashtable;
            
            if (ht.ContainsKey("minion"))
            {
                Hashtable minionHash = ht["minion"] as Hashtable;
                
                // A CMinionItem built from the "minion" hash is passed to minion.Copy.
                // CalcMinionValues then refreshes the minion's derived values.
                object o = EditableDataObjectFactory.CreateObject(t, minionHash);
                minionCopy = o as CMinionItem;
                minion.Copy(minionCopy);                
                minion.CalcMinionValues();
            }
            else if (ht.ContainsKey("currency"))
            {
                int currency = Convert.ToInt32(ht["currency"]);
                // Update
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = currency;
            }
        }
        // The callback receives the built copy, or null when the reply had no "minion" entry.
        ecb(true, minionCopy);
        
        // After a successful minion fuse the UPGRADE_HEROES achievement is flagged and the fuse
        // sound plays.
        BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementList.ACHIEVEMENTS.UPGRADE_HEROES);
        BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Fuse", 0.0f);
    }

    /// <summary>
    /// This calls the debug inventory endpoint through IMGameFace.OpenURL with no form and waits
    /// for the WWW to complete. The reply is not read; the player is reloaded through
    /// PlayerDatatableManager with PlayerLoaded as the callback.
    /// </summary>
    public IEnumerator CR_DGB_Inventory_Give_All()
    {
        CUIManager.Singleton.EnableLoadingDialog();

        string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_All.php";
        WWW www = IMGameFace.OpenURL(URL);

        // Yielding the WWW suspends the coroutine until the download finishes, so the reload below
        // sees the server's changes.
        yield return www;
        //Load player including new heroes
        StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
       

    }
    #endregion

    //*******************************************************************************
    // 
    //  Get a random reward
    //  This function issues a reward for debugging.
    //  * lcb            => function to callback after we've gotten our results
    public IEnumerator CR_GiveRandom(LootCallback lcb)
    {
        // This request has no form, so the CR_WWWRequest overload without one is used.
        string URL = IMGameFace.m_gameServerURL + "DBG_AwardHero.php";

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        // lcb runs on both branches when it is not null, so callers are notified whether or not
        // the grant succeeded.
        if (ri.m_status != 1)
        {
            if (lcb != null)
            {
                lcb();
            }

        }
        else
        {
            // hide dialog
            CUIManager.Singleton.DisableDialog();
            DebugConsole.Log("Results\n" + ri.m_json);
            // GetRewards receives the result list and the endpoint URL and applies the granted
            // items.
            GetRewards(ri.m_results, URL);
            if (lcb != null)
            {
                lcb();
            }
        }
    }

    /// <summary>
    /// This wrapper lets code that cannot start coroutines trigger the starter minion grant.
    /// </summary>
    public void GiveStarterMinions() {
        StartCoroutine(CR_GiveStarterMinions());
    }
    
    /// <summary>
    /// This follows the same pattern as CR_DGB_Inventory_Give_All. It shows a loading dialog, waits
    /// for GiveStarterMinions.php, ignores the reply and reloads the player.
    /// </summary>
    public IEnumerator CR_GiveStarterMinions()
    {
        CUIManager.Singleton.EnableLoadingDialog();

        string URL = IMGameFace.m_gameServerURL + "GiveStarterMinions.php";
        WWW www = IMGameFace.OpenURL(URL);
        yield return www;
        //Load player including new heroes
        StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
    }

    //*******************************************************************************
    // 
    //  Claim a social reward
    //  This function issues a request to get a new social reward.
    //  * rare            => type of social reward; 0 for regular, 1 for rare
    //  * all            => whether we should update all rewards at once or not
    //  * lcb            => function to callback after we've gotten our results
    public IEnumerator CR_ClaimSocial(bool rare, bool all, LootCallback lcb)
    {
        string URL = IMGameFace.m_gameServerURL + "claimSocial.php";
        WWWForm form = new WWWForm();
        // socialType is 1 for rare and 0 for regular. socialNum is 1 when all rewards are claimed
        // and -1 otherwise.
        form.AddField("socialType", rare ? 1 : 0);
        form.AddField("socialNum", all ? 1 : -1);
        
        CUIManager.Singleton.EnableWaitingDialog();
        
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));        
        
        while (!ri.m_finished)
        {
            yield return null;
        }
        // The dialog is closed before the status check, so both branches leave the UI without it.
        CUIManager.Singleton.DisableDialog();
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Claim Social Failed\n" + ri.m_json);
            if (lcb != null) {
                lcb();
            }
        }
        else
        {
            DebugConsole.Log("Results\n" + ri.m_json);
            // On success the rewards are applied before lcb runs; on failure lcb runs with nothing
            // applied.
            GetRewards(ri.m_results, URL);
            if (lcb != null) {
                lcb();
            }
        }
    }

    //*******************************************************************************
    // 
    //  Start a level
    //  This function issues a request to start a level.
    //  * waves            => which mission we're starting
    //  * cb            => function to callback with the result
    public IEnumerator CR_StartLevel(RalveZo.CreepWaves waves, boolCallback cb) {
        DebugConsole.Log("Tutorial Step " + BridafenGlobalVariables.s_globalVariables.TutorialStep);
        LevelRewards lr = waves.m_levelReward;
        // The callback is stored so that ReturnToTown, passed to the failure dialogs below, can
        // report false later.
        m_startCB = cb;
        CUIManager.Singleton.EnableWaitingDialog();
        CSocialItem si = null;
        DebugConsole.Log("Starting with mission difficulty " + waves.DifficultyScale);
        if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null)
        {
            si = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero as CSocialItem;
        }
        // The value -2 is sent when there is no social hero or it is not a CSocialItem.
        // CR_FinishLevel uses the same default.
        int friendID = -2;

        if (si != null)
        {
            friendID = si.m_friendID;
        }
        WWWForm form = new WWWForm();
        string URL = IMGameFace.m_gameServerURL + "StartLevel.php";
        form.AddField("LevelID", lr.ID);
        form.AddField("map", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap);
        form.AddField("friendID", friendID);
        // The current event id goes with every start request; the analytics below treat values
        // above 0 as event levels.
        form.AddField("eventID", BridafenGameBoard.s_gameBoard.m_eventID);
        

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        CUIManager.Singleton.DisableDialog();
        ArrayList al = ri.m_results;

        if (ri.m_status != 1)
        {
            DebugConsole.Log("Start Level Failed\n "+lr.ID +" "+ friendID + "\n" + ri.m_json);
            // Statuses -20, -21 and -2000 each open a dialog and do not call cb here. The dialog
            // handlers ReturnToTown or ReturnToTown2 later call the stored callback with false.
            // Any other failure status calls cb(false) at once.
            switch (ri.m_status)
            {
                case -20:
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.title"),
                                                       IdolLanguage.Get("gb.begin.msg"), IdolLanguage.Get("gb.start.ok"), IdolLanguage.Get("gb.click.store"),
                                                       null,
                                                       OpenStoreToEnergy,
                                                       false,
                                                       ReturnToTown);
                    // For -20 the reply's "Energy" and "Time" entries refresh the stored energy
                    // and recharge time. RefillTimer.UpdateEnergy then picks up the new values.
                    string time = "";
                    for (int i = 0; i < ri.m_results.Count; ++i) {
                        Hashtable ht = ri.m_results[i] as Hashtable;
                        
                        if (ht.ContainsKey("Energy")) {

                            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32(ht["Energy"]);
                            
                        } else if (ht.ContainsKey("Time")) {
                            time = ht["Time"].ToString();
                            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_rechargeTime = time;
                        }
                    }
                    RefillTimer.UpdateEnergy();

                    break;
                case -21:
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.title2"),
                                                      IdolLanguage.Get("gb.begin.msg2"), IdolLanguage.Get("gb.start.ok"), ReturnToTown2);
                    // For -21 a suggested hero is also fetched while the dialog is shown.
                    StartCoroutine(CR_GetSuggestedHero());

                    break;
                case -2000:
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.begin.evTitle"),
                                                      IdolLanguage.Get("gb.begin.evMsg"), IdolLanguage.Get("gb.start.ok"), ReturnToTown2);
                    break;
                default:
                    if (cb != null)
                    {
                        cb(false);
                    }
                    break;
            }
        }
        else
        {
            // When the tutorial is at step 4 or later and networking is off, the coroutine waits
            // frame by frame until the social hero's Hero is set.
            if (BridafenGlobalVariables.s_globalVariables.TutorialStep >= 4 && BridafenGlobalVariables.s_globalVariables.m_networkEnabled == false) {
                // Wait for the SocialItem to load
                while(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero == null) {
                    yield return null;
                }
            }

            // A "HighScore" entry is stored at index m_levelID of the current map spot's high
            // score array. It is skipped when no map spot is current.
            if (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null)
            {
                for (int i = 0; i < ri.m_results.Count; ++i)
                {
                    Hashtable ht = ri.m_results[i] as Hashtable;

                    if (ht.ContainsKey("HighScore"))
                    {
                        BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_highScore[BridafenGameBoard.s_gameBoard.m_levelID] = Convert.ToInt32(ht["HighScore"]);
                    }
                }
            }


            // The caller learns of success before any analytics are tagged.
            if (cb != null)
            {
                cb(true);
            }

            // Analytics past this point run only when m_networkEnabled is false.
            if (BridafenGlobalVariables.s_globalVariables.m_networkEnabled == true) {
                yield break;
            }
            if (BridafenGameBoard.s_gameBoard.m_eventID > 0) {
                int id;
                // If lr.ID does not parse, id stays 0. For example, with a recorded event level of
                // 3, starting level 2 tags "Level Start Grind" and level 4 tags "First Level
                // Start".
                int.TryParse(lr.ID, out id);
                if (BridafenState.Singleton.m_currentEventInfo.m_points != null && BridafenState.Singleton.m_currentEventInfo.m_points.m_level >= id)
                {
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("EventData", "Level Start Grind", BridafenGameBoard.s_gameBoard.m_eventID + "_" + lr.ID); //Stat Tracking
                } else {
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("EventData", "First Level Start", BridafenGameBoard.s_gameBoard.m_eventID + "_" + lr.ID); //Stat Tracking
                }
            } else {
                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("CampData", "Level Start", lr.m_mapID + "_" + lr.m_campID + "_" + lr.m_levelID); //Stat Tracking
                bool wonPreviously;
                // m_levelID 0 reads the easy win flag, 1 reads the medium one, and any other value
                // reads the hard one. A set flag tags the start as a grind instead of a first
                // start.
                if (BridafenGameBoard.s_gameBoard.m_levelID == 0)
                {
                    wonPreviously = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winEasyFlag.GetBool();
                }
                else if (BridafenGameBoard.s_gameBoard.m_levelID == 1)
                {
                    wonPreviously = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winMedFlag.GetBool();
                }
                else
                {
                    wonPreviously = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winHardFlag.GetBool();
                }
                if (wonPreviously)
                {
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("CampData", "Level Start Grind", lr.m_mapID + "_" + lr.m_campID + "_" + lr.m_levelID); //Stat Tracking
                }
                else
                {
                    BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("CampData", "First Level Start", lr.m_mapID + "_" + lr.m_campID + "_" + lr.m_levelID); //Stat Tracking
                }
            }
        }
    }
    /// <summary>
    /// Social data is reloaded with a callback that does nothing, and then the pending start
    /// callback is failed through ReturnToTown.
    /// </summary>
    public void ReturnToTown2()
    {
        StartCoroutine(PlayerDatatableManager.Singleton.LoadSocial(SocialUpdated2));
        ReturnToTown();
    }
    /// <summary>
    /// The stored start callback gets false once and is then cleared, so calling this again does
    /// nothing.
    /// </summary>
    public void ReturnToTown()    {
        if (m_startCB != null) {
            m_startCB(false);
        }
        m_startCB = null;
    }
    private void SocialUpdated2(bool success) {
    }
    /// <summary>
    /// The store window is set to show items and open on "energy" before it is opened, so it
    /// appears on that entry.
    /// </summary>
    public void OpenStoreToEnergy()
    {
        StoreWindow sw = (StoreWindow)(CWindowManager.Singleton.GetWindow("StoreWindow"));
        sw.DisplayItems = true;
        sw.m_itemToOpenTo = "energy";
        
        CWindowManager.Singleton.OpenWindow("StoreWindow");
    }

    //*******************************************************************************
    // 
    //  Finish a level
    //  This function issues a request on completing a level.
    //  * win            => whether the party won
    //  * lr            => the corresponding level reward
    //  * lcb            => function to callback with the results
    public void FinishLevel( bool win, int numwins, LevelRewards lr, LootCallback lcb)
    {
        // This wrapper starts CR_FinishLevel for callers that cannot yield.
        StartCoroutine(CR_FinishLevel(win, numwins, lr, lcb));
    }

    //*******************************************************************************
    // 
    //  Finish a level
    //  This function formats a request for the client to send, sends the request, reads the 
    //  response, and takes the appropriate actions to reflect the data in the response.
    //  * win            => whether the party won
    //  * lr            => the corresponding level reward
    //  * lcb            => function to callback with the results
    public IEnumerator CR_FinishLevel(bool win, int numwins, LevelRewards lr, LootCallback lcb)
    {
        WWWForm form = new WWWForm();
        string URL = IMGameFace.m_gameServerURL + "FinishLevel.php";


        form.AddField("LevelID", lr.ID);
        form.AddField("eventID", BridafenGameBoard.s_gameBoard.m_eventID);
        // w is 1 for a win and 0 for a loss. The same value is sent both as "status" and as
        // "secret".
        int w = (win ? 1 : 0);
        int stat = w;
        int friendID = -2;
        CSocialItem si = null;
        if (BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null)
        {
            si = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero as CSocialItem;
        }
        // As in CR_StartLevel, -2 is sent when there is no social CSocialItem. It is sent as a
        // string field.
        friendID = (si == null) ? -2 : si.m_friendID;
        form.AddField("status", w);
        form.AddField("secret", stat);
        form.AddField("numWin", numwins);
        string fid = friendID.ToString();
        form.AddField("friendID", fid);
        DebugConsole.Log("fid " + fid);
        DebugConsole.Log("Win " + w + "\nfriend" + friendID + "\nLvl" + lr.ID + "\nNumWin" + numwins);
        int per = -1;
        //only give it 1 if there are no heroes wounded
        per = BridafenGameBoard.s_gameBoard.m_players[0].m_startHealth == BridafenGameBoard.s_gameBoard.m_players[0].m_health ? 1 : 0;

        form.AddField("per", per);
        
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        // The request starts first. The level-complete UI then shows at once with the story
        // difficulty read before any reply arrives.
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));


        FixedPoint finishedStoryDifficulty = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_storyDifficulty;
        BridafenGameboardUi gbui = BridafenGameboardUi.Singleton();
        gbui.LevelComplete(win, finishedStoryDifficulty);

        while (!ri.m_finished)
        {
            yield return null;
        }

        // A failed reply is only logged. The callback, the sounds, the loss analytics and the
        // achievement save below still run.
        if (ri.m_status != 1)
        {
            DebugConsole.LogError("Level finished just failed " + ri.m_json);
        }
        else
        {
            DebugConsole.Log("Win vars : " + win + " " + numwins);
            DebugConsole.Log("Results\n" + ri.m_json);
            // On success the tutorial step is updated first, then the server rewards are applied,
            // then local rewards such as camp unlocks.
            UpdateTutorialLocation();
            GetRewards(ri.m_results, URL);
            ProcessLevelRewards(win, lr);
        }
        if (lcb != null)
        {
            lcb();
        }



        // The sound depends only on the local win flag, not on the server status. Losses also tag
        // a "Level Lost" event.
        if (win)
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Battle_Win", 0.0f);
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("UI_Battle_Lose", 0.0f);
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("CampData", "Level Lost",
                                                                 lr.m_mapID + "_" + lr.m_campID + "_" + lr.m_levelID); //Stat Tracking
        }

        // Achievements are saved at the end of every finish, whatever the request outcome.
        BridafenGlobalVariables.s_globalVariables.Player.SaveAchievements();

    }

    //*******************************************************************************
    // 
    //  Update Tutorial Location
    //  When the information is available from elsewhere in the code (related to winning, which province/stage we're in, and which level), update the appropriate variables.
    private void UpdateTutorialLocation() {
        // The step changes only when all checks pass: map progress is below 15, a tutorial manager
        // exists and reports the last battle won, the level was not won before, and the current
        // spot is in province 0 at level 0.
        if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_mapProgress < 15 
            && TutorialManager.Singleton() != null
            && TutorialManager.Singleton().m_userWonLastBattle
            && !BridafenGameboardUi.Singleton().m_wonPreviously
            && BridafenGameBoard.s_gameBoard.m_currentMapSpot != null
            && BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_provinceNumber == 0
            && BridafenGameBoard.s_gameBoard.m_levelID == 0) {
            // Stage 4 raises the step to DINNER_WITH_MADA only if it is lower. Stage 7 sets
            // FIGHT_WATER_DRAGON whenever the step is below START_FOURTH_BATTLE. Other stages
            // change nothing.
            switch (BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_stageNumber) {
            
            case 4:
                // Dinner with Mada.  "Kyou wa...ramen wo tabemashou.  Okasan! Ramen wo tabemasu." - "Let's eat some ramen!"
                if (BridafenGlobalVariables.s_globalVariables.TutorialStep < (int)eTutorialStep.DINNER_WITH_MADA)
                    BridafenGlobalVariables.s_globalVariables.TutorialStep = (int)eTutorialStep.DINNER_WITH_MADA;
                break;
            case 7:
                // Fight Water Dragon (for the first time)
                if (BridafenGlobalVariables.s_globalVariables.TutorialStep < (int)eTutorialStep.START_FOURTH_BATTLE)
                    // Don't advance the tutorial step yet, the player needs to actually enter their second tap battle first.
                    BridafenGlobalVariables.s_globalVariables.TutorialStep = (int)eTutorialStep.FIGHT_WATER_DRAGON;
                break;
            }
        }
    }

    //*******************************************************************************
    // 
    //  Process Level Rewards
    //  Check for any additional rewards that need to be processed before proceeding.
    private void ProcessLevelRewards(bool win, LevelRewards lr) {
        // Camp spots unlock only on a win and only when the reward lists unlocks.
        if (win && lr.m_campUnlocks != null) {
            BridafenGlobalVariables.s_globalVariables.UnlockCampSpot(lr.m_campUnlocks);
        }
    }


    //*******************************************************************************
    // 
    //  Claim a gotcha package
    //  This function formats a request for the client to send, sends the request, and reads the 
    //  response to be returned to the callback method provided.
    //  * gi            => the gotcha package to claim
    //  * lcb            => callback fuction to return the response
    public IEnumerator CR_ClaimGotcha(CGotchaItem gi, LootCallback lcb)
    {
        // The gotcha is identified to the server by its ID alone.
        WWWForm form = new WWWForm();
        string URL = IMGameFace.m_gameServerURL + "ClaimGotcha.php";
        form.AddField("gotchaID", gi.ID);
        
        CUIManager.Singleton.EnableWaitingDialog();
        
        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form,ri));        
        
        while (!ri.m_finished)
        {
            yield return null;
        }
        // The dialog closes before the status check, and lcb runs afterwards on both branches.
        CUIManager.Singleton.DisableDialog();
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Claim Gotcha Failed\n" + ri.m_json);
        }
        else
        {
            DebugConsole.Log("Results\n" + ri.m_json);
            GetRewards(ri.m_results, URL);
            // The claimed gotcha leaves the player's local list only after a successful reply, so
            // a failed claim leaves it available to try again.
            BridafenGlobalVariables.s_globalVariables.Player.m_gotchaItems.Remove(gi);
        }
        if (lcb != null)
        {
            lcb();
        }
    }

    //*******************************************************************************
    // 
    //  Claim a recruiter package
    //  This function sends the claim request for a recruiter and processes the rewards returned.
    //  * rl            => the recruiter to claim
    //  * lcb            => callback fuction to return the response
    public IEnumerator CR_ClaimRecruiter(RecruiterLoot rl, LootCallback lcb)
    {
        // The recruiter is identified by its ID. The waiting dialog covers the request and closes
        // before the status check.
        WWWForm form = new WWWForm();
        string URL = IMGameFace.m_gameServerURL + "ClaimRecruiter.php";
        form.AddField("recruiterID", rl.ID);

        CUIManager.Singleton.EnableWaitingDialog();

        WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
        StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

        while (!ri.m_finished)
        {
            yield return null;
        }
        CUIManager.Singleton.DisableDialog();
        // A failed claim is only logged. lcb is still called below.
        if (ri.m_status != 1)
        {
            DebugConsole.Log("Recruiter Failed\n" + rl.ID + "\n" + ri.m_json);
        }
        else
        {
            DebugConsole.Log("Recruiter Json\n" + ri.m_json);
            GetRewards(ri.m_results, URL);
            // The analytics event is named by the recruiter's cost type and records its key and
            // title. The purchase sound then plays.
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("Recruiter", rl.m_costType.ToString(),
                                        "key_" + rl.key.ToString() + " " + rl.m_title); //Stat Tracking
            BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("Purchase_SFX", 0.0f);
        }
        if (lcb != null)
        {
            lcb();
        }
    }

}
