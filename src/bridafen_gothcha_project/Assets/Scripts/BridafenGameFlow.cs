/*
 * Coroutines here post forms to game-server PHP endpoints through WWWManager and poll the returned
 * request instance once per frame until it finishes. They then close the dialog and, when the
 * status is 1, apply the server's answer to the shared player state held in
 * BridafenGlobalVariables.s_globalVariables.Player and open a popup. Achievement claims pass their
 * result list to GetRewards, purchases pass theirs to GetPurchase, and social collection reads its
 * own results. GetRewards walks every result entry and dispatches on the first key it recognises,
 * updating the player's inventories, currencies, level-up increments, suggested friends,
 * collection strings and news alert. CR_NewTrans creates a transaction and passes the server's id,
 * with the caller's callback, to BankDebit.getTransaction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Mobage;
using DataEditor;
using RalveZo;

public partial class BridafenGameFlow : MonoBehaviour
{
  #region Claimable
  /// <summary>
  /// Sends one reward id to the server. On success it applies the rewards, drops the claimed
  /// message, refreshes the news alert and shows the rewards popup. On failure it only logs, so rmi
  /// stays in the player's message list. lcb runs on both paths.
  /// </summary>
  public IEnumerator CR_ClaimAchievement(CRewardMsgItem rmi,LootCallback lcb )
  {
    WWWForm form = new WWWForm();

    string URL = IMGameFace.m_gameServerURL + "ClaimAchievement.php";

    form.AddField("rewardID", rmi.m_id);

    // The waiting dialog stays up while the request runs and is closed at the first line after the
    // poll loop, whatever the outcome.
    CUIManager.Singleton.EnableWaitingDialog();

    WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();

    // The request runs as its own coroutine and fills ri; this coroutine only watches
    // ri.m_finished, yielding one frame per check.
    StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));

    while (!ri.m_finished)
      yield return null;

    CUIManager.Singleton.DisableDialog();
    if (ri.m_status != 1)
    {
      DebugConsole.Log("Claim Achievement Failed\n" + rmi.m_id + "\n" + ri.m_json);
    }
    else
    {
      DebugConsole.Log("Results\n" + ri.m_json);

      // GetRewards starts by clearing the player's reward fields, so the popup opened below shows
      // only what this claim returned.
      GetRewards(ri.m_results, URL);

      // The claimed item is removed before expired rewards are cleared, so the count tested on the
      // next line no longer includes it.
      BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Remove(rmi);
      BridafenGlobalVariables.s_globalVariables.Player.ClearExpiredRewards();
      // The news alert stays lit while any one holds: messages remain, pending temporary currency
      // is nonzero, or news is unseen. Example: claiming the last message with m_tempCurrency2 at
      // 0 and no new news turns the alert off.
      BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, (BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0 || BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0 || InfoMsgWindow.s_newNews));

    

        // GetWindow returns the existing popup instance, so the flag is set on it before
        // OpenWindow shows it.
        RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
      rp.m_levelRewards = false;
      CWindowManager.Singleton.OpenWindow("RewardsPopup");
    }

    // Reached after both branches, so callers are told the claim ended even when it failed.
    if (lcb != null)
      lcb();

  }
  #endregion



  #region Transactions
  /// <summary>
  /// Posts a transaction uid. On success it applies the purchase through GetPurchase, reports true,
  /// tags an analytics event, requests the current balance, plays a sound and opens the store
  /// popup. cb is invoked only on success, so on failure a caller receives no call.
  /// </summary>
  public IEnumerator CR_StartTrans(Transaction t,boolCallback cb = null)
  {
    DebugConsole.Log("Transaction " + t.uid);
    // This path uses the loading dialog, not the waiting dialog; DisableDialog after the poll loop
    // closes it either way.
    CUIManager.Singleton.EnableLoadingDialog();
    string URL = IMGameFace.m_gameServerURL + "Transaction.php";

    WWWForm form = new WWWForm();

    form.AddField("transID", t.uid);

    WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();

    StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));


    while (!ri.m_finished)
      yield return null;

    CUIManager.Singleton.DisableDialog();

    if( ri.m_status != 1 )
    {
      DebugConsole.Log("Error with transaction\n" + ri.m_json);
    }
    else
    {
      DebugConsole.Log("Purchase \n" + ri.m_json);

      GetPurchase(ri.m_results, URL);

      // The callback fires before the analytics, balance and popup steps below.
      if (cb != null)
        cb(true);

      // Only the first item of the transaction is tagged, so t.items must hold at least one entry.
      // Example: price 50 and itemId 7 give the attribute "Cost_50_ID_7".
      BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("Recruiter", "kGoldCube", "Cost_" + t.items[0].item.price + "_ID_" + t.items[0].item.itemId);
      // The balance is fetched asynchronously; CurrentBalanceCallback receives it after this
      // coroutine has moved on.
      SocialService.getCurrentBalance(CurrentBalanceCallback);

      BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("Purchase_SFX", 0);

      StorePopup rp = (StorePopup)CWindowManager.Singleton.GetWindow("StorePopup");
      rp.m_levelRewards = false;
      CWindowManager.Singleton.OpenWindow("StorePopup");




    }

  }

  /// <summary>
  /// Creates a new transaction for one item, takes the id from the server's reply and starts
  /// BankDebit.getTransaction with the caller's callback. If a decoded response lacks an id, it
  /// shows an error dialog whose button restarts the game, and it stops.
  /// </summary>
  public IEnumerator CR_NewTrans(ItemData item, BankDebit.getTransaction_onCompleteCallback cb)
  {
    CUIManager.Singleton.EnableWaitingDialog();
    string URL = IMGameFace.m_gameServerURL + "NewTransaction.php";

    WWWForm form = new WWWForm();

    // Builds the JSON by hand with quantity fixed at 1 and price written as a bare number.
    // Example: itemId "a1", name "Gem", price 100 give
    // {"items":[{"item":{"id":"a1","name":"Gem","price":100},"quantity":1}],"state":"new"}.
    string itemJson = "{\"items\":[{\"item\":{\"id\":\"" + item.itemId + "\",\"name\":\"" + item.name + "\",\"price\":" + item.price.ToString() + "},\"quantity\":1}],\"state\":\"new\"}";

    // The whole JSON text travels in the form field named transID.
    form.AddField("transID", itemJson);

    DebugConsole.Log("Item = " + itemJson);


    WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();

    StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri));


    while (!ri.m_finished)
      yield return null;

    CUIManager.Singleton.DisableDialog();

    if (ri.m_status != 1)
    {
      DebugConsole.Log("Error:NewTrans \n" + ri.m_json);
    }
    else
    {
      DebugConsole.Log("New \n" + ri.m_json);

      // Decodes the raw reply text instead of ri.m_results and expects a top-level "data" array of
      // hashtables.
      Hashtable ht = MiniJSON.jsonDecode(ri.m_json) as Hashtable;

      ArrayList al = ht["data"] as ArrayList;

      string id= string.Empty;

      foreach (Hashtable h in al)
      {
        foreach (DictionaryEntry d in h)
        {
          DebugConsole.Log("Key " + d.Key.ToString() + " entry " + d.Value.ToString());
        }

        if (h.ContainsKey("response"))
        {
          // The "response" value is itself JSON text, so it is decoded a second time to reach the
          // id.
          Hashtable resp = MiniJSON.jsonDecode(h["response"].ToString()) as Hashtable;

          if (resp != null)
          {
            if (resp.ContainsKey("id"))
            {
              id = resp["id"].ToString();
              DebugConsole.Log(id);
              // The id may arrive wrapped in quotes; they are stripped, so "\"abc\"" becomes abc
              // before use.
              id = id.Replace("\"", string.Empty);
              DebugConsole.Log(id);
              // An empty id skips getTransaction silently, without the error dialog.
              if (!id.Equals(string.Empty))
              {
                // The dialog closed after the request is reopened here so it stays up while
                // getTransaction runs.
                CUIManager.Singleton.EnableWaitingDialog();
                BankDebit.getTransaction(id, cb);
              }
            }
            else
            {
              // A decoded response without an id shows an error whose OK button calls Relogin;
              // yield break also skips the purchase sound.
              CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gf.error.title"), IdolLanguage.Get("gf.error.msg"), IdolLanguage.Get("gb.difficulty.ok"),Relogin);
              yield break;

            }
          }
        }
      
      }

      // Plays whenever the status was 1 and no error dialog fired, including when no entry carried
      // a response.
      BridafenGlobalVariables.s_globalVariables.PlayGlobalSound("Purchase_SFX", 0);

    }
  }

  /// <summary>
  /// Wraps Restart in a parameterless method so it can be handed to EnableDialog as the button
  /// callback.
  /// </summary>
  public void Relogin()
  {
    Restart();
  }



  #endregion


  #region Social

  /// <summary>
  /// Collects earned social currency. It zeroes the coin count, posts with no form, then reads
  /// "earned" and "socialBal" from the results, clears pending temporary currency, refreshes the
  /// news alert, reports true and opens the rewards popup. On failure it reports false.
  /// </summary>
  public IEnumerator CR_CollectSocial(boolCallback cb)
  {
    WWWForm form = new WWWForm();

    string URL = IMGameFace.m_gameServerURL + "collectSocial.php";
    CUIManager.Singleton.EnableWaitingDialog();

    // Zeroed before the request, so a failed call leaves the count at 0 instead of the previous
    // value.
    BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins = 0;
    WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();

    // Uses the overload without a form; the endpoint receives no fields from here.
    StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, ri));

    while (!ri.m_finished)
      yield return null;

    CUIManager.Singleton.DisableDialog();
    if (ri.m_status != 1)
    {
      DebugConsole.Log("CR_CollectSocial Failed\n" + ri.m_json);
      if (cb != null)
        cb(false);
    }
    else
    {
      BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();
      ArrayList al = ri.m_results;

      int energy = 0;
      string time = string.Empty;


      // Each entry sets one value, with "earned" checked first; an entry holding both keys updates
      // only the coin count.
      for (int j = 0; j < al.Count; j++)
      {
        Hashtable a = (Hashtable)al[j];
        if (a.ContainsKey("earned"))
        {
          BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins = Convert.ToInt32(a["earned"]);
        }
        else if (a.ContainsKey("socialBal"))
        {
          BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency2 = Convert.ToInt32(a["socialBal"]);
        }

      }

      // Pending temporary currency is zeroed after collection, so the alert below depends only on
      // remaining messages and unseen news.
      BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 = 0;



      BridafenGlobalVariables.s_globalVariables.Player.ClearExpiredRewards();
      BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, (BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0 || BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0 || InfoMsgWindow.s_newNews));

      // The callback runs before the popup opens.
      if (cb != null)
        cb(true);



      RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
      rp.m_levelRewards = false;
      CWindowManager.Singleton.OpenWindow("RewardsPopup");

    }

  }


  #endregion


  #region GetRewards
  /// <summary>
  /// Applies a server result list to the player. Reward fields are cleared first; each entry is
  /// then handled by the first matching top-level key among rewards, suggested, social, collection,
  /// minionCollection, sd, fd and update, and entries with none are ignored. Inside "rewards" each
  /// element also takes only the first matching key in the chain below, so an element with both
  /// Heroes and Cubes yields heroes only.
  /// </summary>
  void GetRewards(ArrayList al, string URL)
  {
    BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();
    for (int i = 0; i < al.Count; i++)
    {

      Hashtable ht = al[i] as Hashtable;
      if (ht.ContainsKey("rewards"))
      {
        ArrayList r = ht["rewards"] as ArrayList;
        for (int j = 0; j < r.Count; j++)
        {

          Hashtable rewards = r[j] as Hashtable;


          // New heroes replace m_lootHeroes, for the popup, and are appended to the owned list;
          // SetupData runs after they are added, then the evolution and bundle checks see the full
          // list.
          if (rewards.ContainsKey("Heroes"))
          {
            ArrayList h = rewards["Heroes"] as ArrayList;

            Type scriptType = System.Type.GetType("CHeroItem");

            List<CHeroItem> list = EditableDataObjectFactory.CreatePersistenceListType<CHeroItem>(scriptType, h);
            BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes = list;
            BridafenGlobalVariables.s_globalVariables.Player.m_heroes.AddRange(list);
            for (int k = 0; k < list.Count; k++)
              list[k].SetupData();

            BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();
            CheckHeroBundles(list);

          }
          else if (rewards.ContainsKey("Minions"))
          {
            ArrayList h = rewards["Minions"] as ArrayList;
            Type scriptType = System.Type.GetType("CMinionItem");

            List<CMinionItem> list = EditableDataObjectFactory.CreatePersistenceListType<CMinionItem>(scriptType, h);
            // Same pattern as heroes: the loot list is replaced and the owned list grows.
            BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions = list;
            BridafenGlobalVariables.s_globalVariables.Player.m_minions.AddRange(list);
            for (int k = 0; k < list.Count; k++)
              list[k].SetupData();

            BridafenGlobalVariables.s_globalVariables.Player.CheckMinionEvolution();
            CheckMinionBundles(list);
          }
          else if (rewards.ContainsKey("Gotcha"))
          {
            ArrayList h = rewards["Gotcha"] as ArrayList;
            Type scriptType = System.Type.GetType("CGotchaItem");

            List<CGotchaItem> list = EditableDataObjectFactory.CreatePersistenceListType<CGotchaItem>(scriptType, h);
            BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha = list;
            BridafenGlobalVariables.s_globalVariables.Player.m_gotchaItems.AddRange(list);

            // Token reward is the sum of m_num over the items, e.g. counts 3 and 2 give 5; it is
            // assigned, so a later Gotcha element overwrites it.
            int x = 0;
            for (int k = 0; k < list.Count; k++)
              x += list[k].m_num;

            BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward = x;
          }

          else if (rewards.ContainsKey("Cubes"))
          {
            // Cubes and Summon accumulate with +=, while eb, EarnedXP and XP overwrite their
            // targets.
            BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward += Convert.ToInt32(rewards["Cubes"]);
          }

          else if (rewards.ContainsKey("eb"))
          {
             // Sets energy to an absolute value, then UpdateEnergy refreshes the refill timer from
             // it.
             BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32(rewards["eb"]);
            RefillTimer.UpdateEnergy();
          }

          else if (rewards.ContainsKey("Time"))
          {
            // The recharge time is stored as the raw string from the server.
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_rechargeTime = rewards["Time"].ToString();
            RefillTimer.UpdateEnergy();
          }
          else if (rewards.ContainsKey("Summon"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_summonReward += Convert.ToInt32(rewards["Summon"]);
          }

          else if (rewards.ContainsKey("EarnedXP"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_earnedXP = Convert.ToInt32(rewards["EarnedXP"]);
          }
          else if (rewards.ContainsKey("XP"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_xp = Convert.ToInt32(rewards["XP"]);
          }
          else if (rewards.ContainsKey("LevelUp"))
          {
            // "nh" is tested on its own; the rest form one else-if chain starting at "nm". An
            // entry with nh and nc sets both, but one with nm and nf sets only nm.
            ArrayList lvl = rewards["LevelUp"] as ArrayList;

            for (int k = 0; k < lvl.Count; k++)
            {
              Hashtable h = lvl[k] as Hashtable;

              if (h.ContainsKey("nh"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_heroInc = Convert.ToInt32(h["nh"]);
              }
              if (h.ContainsKey("nm"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_minionInc = Convert.ToInt32(h["nm"]);
              }
              else if (h.ContainsKey("nf"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_friendInc = Convert.ToInt32(h["nf"]);
              }
              else if (h.ContainsKey("nc"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_cubeInc = Convert.ToInt32(h["nc"]);
              }
              else if (h.ContainsKey("ne"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_energyInc = Convert.ToInt32(h["ne"]);
              }
              else if (h.ContainsKey("ns"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_socialCubeInc = Convert.ToInt32(h["ns"]);
              }
              else if (h.ContainsKey("nmd"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_minionDeckInc = Convert.ToInt32(h["nmd"]);
              }
              else if (h.ContainsKey("nqd"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_questorDeckInc = Convert.ToInt32(h["nqd"]);
              }
              else if (h.ContainsKey("NewLevel"))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_levelUp = Convert.ToInt32(h["NewLevel"]);
              }
            }

            // Logs m_levelUp after the loop; if no entry carried NewLevel, the value logged is
            // whatever m_levelUp already held.
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PlayerData", "PlayerLevel", BridafenGlobalVariables.s_globalVariables.Player.m_levelUp.ToString());

          }

          else if (rewards.ContainsKey("PlayerData"))
          {
            Hashtable h = rewards["PlayerData"] as Hashtable;

            // Replaces the whole player data object. Values written to the old object earlier in
            // this call are lost, and later elements write to the new one.
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData = (CPlayerData)EditableDataObjectFactory.CreateObject(typeof(CPlayerData), h, null, null, null, -1, -1);
          }

          else if (rewards.ContainsKey("currentLevel"))
          {
          }

          else if (rewards.ContainsKey("balance"))
          {
            // "balance" feeds Currency1, while "socialCurrency" and "socialBal" below both feed
            // Currency2.
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(rewards["balance"]);
          }
          else if (rewards.ContainsKey("socialCurrency"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency2 = Convert.ToInt32(rewards["socialCurrency"]);
          }
          else if (rewards.ContainsKey("socialBal"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency2 = Convert.ToInt32(rewards["socialBal"]);
          }


          else if (rewards.ContainsKey("summonBal"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency = Convert.ToInt32(rewards["summonBal"]);
          }

          else if (rewards.ContainsKey("premiumBal"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.PremiumCurrency = Convert.ToInt32(rewards["premiumBal"]);
          }
          else if (rewards.ContainsKey("energy"))
          {
            DebugConsole.Log("Energy PUrchase");
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32(rewards["energy"]);
            // Energy from a purchase is absolute; the flag set next to it tells other code a
            // refill happened.
            BridafenGlobalVariables.s_globalVariables.Player.m_energyRefill = true;
            RefillTimer.UpdateEnergy();
          }
          else if (rewards.ContainsKey("4x"))
          {
            DebugConsole.Log("4x PUrchase");
            // Convert.ToDateTime parses using the current culture and throws FormatException on
            // text it cannot read.
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_4x = Convert.ToDateTime(rewards["4x"]);
            BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate = true;
          }
          else if (rewards.ContainsKey("numHeroes"))
          {
            DebugConsole.Log("Inventory PUrchase");
            // Inventory and vault sizes grow by the purchased amount and raise their upgrade
            // flags.
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes += Convert.ToInt32(rewards["numHeroes"]);
            BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade = true;

          }
          else if (rewards.ContainsKey("numCurrency"))
          {
            DebugConsole.Log("Vault PUrchase");
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency += Convert.ToInt32(rewards["numCurrency"]);
            BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade = true;

          }
          // Event Rewards

          else if (rewards.ContainsKey("EvRs"))
          {
            // Event reward heroes are appended both to the owned list and to m_eventRewardHeroes,
            // which is created from the first list when null. The collection check runs once per
            // element.
            ArrayList EvRs = rewards["EvRs"] as ArrayList;

            for (int k = 0; k < EvRs.Count; k++)
            {
              Hashtable h = EvRs[k] as Hashtable;

              if (h.ContainsKey("Heroes"))
              {
                ArrayList har = h["Heroes"] as ArrayList;

                Type scriptType = System.Type.GetType("CHeroItem");

                List<CHeroItem> list = EditableDataObjectFactory.CreatePersistenceListType<CHeroItem>(scriptType, har);

                BridafenGlobalVariables.s_globalVariables.Player.m_heroes.AddRange(list);

                if (BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes == null)
                  BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes = list;
                else
                  BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardHeroes.AddRange(list);

                for (int l = 0; l < list.Count; l++)
                  list[l].SetupData();

                BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();
                CheckHeroBundles(list);

                CollectionCheck();
              }
            }
          }

          else if (rewards.ContainsKey("EvRIds"))
          {
            ArrayList EvRs = rewards["EvRIds"] as ArrayList;

            for (int k = 0; k < EvRs.Count; k++)
            {
              // Ids are appended as integers with no duplicate check.
              int a = Convert.ToInt32(EvRs[k]);
              BridafenGlobalVariables.s_globalVariables.Player.m_eventRewardIDs.Add(a);
            }
          }

          else if (rewards.ContainsKey("HeroR"))
          {
            ArrayList EvRs = rewards["HeroR"] as ArrayList;

            for (int k = 0; k < EvRs.Count; k++)
            {
              Hashtable h = EvRs[k] as Hashtable;

              if (h.ContainsKey("Heroes"))
              {
                ArrayList har = h["Heroes"] as ArrayList;

                Type scriptType = System.Type.GetType("CHeroItem");

                List<CHeroItem> list = EditableDataObjectFactory.CreatePersistenceListType<CHeroItem>(scriptType, har);
                BridafenGlobalVariables.s_globalVariables.Player.m_heroes.AddRange(list);

                // m_eventHeroes is replaced for each element, so after the loop it holds only the
                // last element's heroes.
                BridafenGlobalVariables.s_globalVariables.Player.m_eventHeroes = list;

                for (int l = 0; l < list.Count; l++)
                  list[l].SetupData();

                BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();
                CheckHeroBundles(list);

                CollectionCheck();
              }
            }
          }
          else if (rewards.ContainsKey("EvPoints"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_eventPoints = Convert.ToInt32(rewards["EvPoints"]);
          }
        }
      }
      else if (ht.ContainsKey("suggested"))
      {
        // The suggestion list is rebuilt from scratch. Each entry uses its "hero" table, else its
        // "merc" table; entries without a display name, or whose player is already a friend, are
        // skipped.
        BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends.Clear();

        ArrayList suggested = ht["suggested"] as ArrayList;

        System.Collections.Generic.HashSet<int> hashSet = new HashSet<int>();

        for (int j = 0; j < suggested.Count; j++)
        {
          Hashtable friend = suggested[j] as Hashtable;
          Hashtable fr = null;
          if (friend.ContainsKey("hero"))
          {
            fr = friend["hero"] as Hashtable;
          }
          else if (friend.ContainsKey("merc"))
          {
            fr = friend["merc"] as Hashtable;
          }

          if (fr != null)
          {
            CSocialItem social = (CSocialItem)EditableDataObjectFactory.CreateObject(typeof(CSocialItem), fr, null, null, null, -1, -1);

            bool friendExists = BridafenGlobalVariables.s_globalVariables.Player.IsFriend(social.m_playerid);

            if (social.m_displayName != null && !friendExists)
            {
              social.SetupData();

              // Marks whether a friend request is already pending, so the UI can reflect it.
              if (!BridafenGlobalVariables.s_globalVariables.Player.RequestSent(social.m_playerid))
              {
                social.m_requestSent = false;
              }
              else
              {
                social.m_requestSent = true;
              }

              // The set drops repeated player ids within this one response, keeping the first.
              if (!hashSet.Contains(social.m_playerid))
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends.Add(social);
                hashSet.Add(social.m_playerid);
              }
              social.m_suggested = true;
            }
          }
        }
      }
      else if (ht.ContainsKey("social"))
      {
        // Elements set coins from "earned", Currency1 from "current", pending temporary currency,
        // or summoning currency; each element honours only its first matching key.
        ArrayList al2 = ht["social"] as ArrayList;

        for (int j = 0; j < al2.Count; j++)
        {
          Hashtable collection = al2[j] as Hashtable;
          if (collection.ContainsKey("earned"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_socialCoins = Convert.ToInt32(collection["earned"]);
          }
          else if (collection.ContainsKey("current"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32(collection["current"]);
          }
          else if (collection.ContainsKey("tempCurrency2"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 = Convert.ToInt32(collection["tempCurrency2"]);
          }
          else if (collection.ContainsKey("summonBal"))
          {
            BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency = Convert.ToInt32(collection["summonBal"]);
          }
        }
      }
      else if (ht.ContainsKey("collection"))
      {
        // The collection check runs only if heroes were looted, so a Heroes rewards entry must
        // come earlier in the list for this call to see them.
        BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.collection = ht["collection"].ToString();
        if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
        {
          CollectionCheck();
        }

      }
      else if (ht.ContainsKey("minionCollection"))
      {
        // Same rule as the hero collection, using the looted minions.
        BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.minioncollection = ht["minionCollection"].ToString();
        if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
        {
          MinionCollectionCheck();
        }
      }

      else if (ht.ContainsKey("sd"))
      {

        // The raw value is passed to FixedPoint.Create and stored as the story difficulty.
        BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_storyDifficulty= FixedPoint.Create( ht["sd"]);
      }

      else if (ht.ContainsKey("fd"))
      {
        string message = ht["fd"].ToString();

        // Only the first element is read, and only its "FriendData" table is used.
        ArrayList fd = ht["fd"] as ArrayList;

        if (fd != null && fd.Count > 0)
        {
          Hashtable h = fd[0] as Hashtable;
          if (h != null)
          {
            Hashtable ff = h["FriendData"] as Hashtable;
            if ( ff != null)
            {
              CFriendData friend = (CFriendData)EditableDataObjectFactory.CreateObject(typeof(CFriendData), ff, null, null, null, -1, -1);
              if (friend != null)
              {
                CSocialItem item = null;

                if(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null)
                {
                  item = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero as CSocialItem;
                }

                // The current social hero's last-used time is taken from whichever side of the
                // friendship it matches. Example: if its player id equals m_playerid1,
                // m_p1LastUsed is used.
                if (item != null && item.m_playerid == friend.m_playerid1)
                {
                  item.lastUsed = Convert.ToDateTime(friend.m_p1LastUsed);
                }
                else if (item != null && item.m_playerid == friend.m_playerid2)
                {
                  item.lastUsed = Convert.ToDateTime(friend.m_p2LastUsed);
                }
              }
            }
          }
        }
      }

      else if (ht.ContainsKey("update"))
      {
        // Each element can carry several flags; unlike the chains above, they are tested
        // independently.
        ArrayList update = ht["update"] as ArrayList;
        for (int j = 0; j < update.Count; j++)
        {
          Hashtable h = update[j] as Hashtable;

          if (h != null)
          {
            if (h.ContainsKey("temp"))
            {
              int gems = Convert.ToInt32(h["temp"]);

              // Zero or negative values leave pending temporary currency and the alert untouched;
              // a positive value lights the news alert.
              if (gems > 0)
              {
                BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 = gems;
                BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kNews, true);
              }
            }
            if (h.ContainsKey("social"))
            {
              int temp = Convert.ToInt32(h["social"]);

              if (temp > 0)
              {

                // Reloads social data in a new coroutine; SocialUpdated runs when it finishes,
                // after this method has returned.
                StartCoroutine(PlayerDatatableManager.Singleton.LoadSocial(SocialUpdated));
              }
            }

            if (h.ContainsKey("store"))
            {
              int temp = Convert.ToInt32(h["store"]);

              if (temp > 0)
              {


              }
            }
            if (h.ContainsKey("event"))
            {
              int temp = Convert.ToInt32(h["event"]);

              if (temp > 0)
              {


              }
            }

          }
        }
      }
    }
  }

  #endregion


}
