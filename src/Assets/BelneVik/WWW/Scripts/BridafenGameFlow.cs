/*
 * Applies server responses to the global player and game state, and sends the game's leaderboard,
 * score, event and announcement requests. GetPurchase walks a list of parsed response hashtables
 * and writes rewards, balances and upgrades into BridafenGlobalVariables.s_globalVariables.Player.
 * It then hands new loot to the bundle checks and, when loot heroes exist, to the collection
 * achievement scan. The coroutines post a WWWForm through WWWManager, poll the request instance
 * each frame until it is finished, and on status 1 parse m_results into the leaderboard cache,
 * BridafenState.Singleton or AnnouncementUI. Most steps depend on the order of entries in the
 * response list, since later entries can overwrite or rely on earlier ones.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataEditor;
using RalveZo;

public partial class BridafenGameFlow : MonoBehaviour 
{
	/// <summary>
	/// Each element of al is a Hashtable, and only the first key matched in the else-if chain is
	/// applied. An entry holding both "Cubes" and "balance" therefore only adds cubes.
	/// </summary>
	void GetPurchase(ArrayList al, string URL)
	{
		// Runs before any entry is applied; every Cubes or Summon entry below then adds to the
		// reward counters with +=.
		BridafenGlobalVariables.s_globalVariables.Player.ClearRewards();
		
		for( int i = 0 ; i < al.Count ; ++i )
		{
			Hashtable ht = al[i] as Hashtable;
			// A "rewards" entry holds a list of nested hashtables, each handled by its first
			// matching key among Heroes, Minions, Cubes and Summon.
			if( ht.ContainsKey("rewards") )
			{
				ArrayList rewards = ht["rewards"] as ArrayList;
				for( int j = 0 ; j < rewards.Count ; ++j )
				{
					Hashtable hti = rewards[j] as Hashtable;
					if( hti.ContainsKey("Heroes") )
					{
						ArrayList heroes = hti["Heroes"] as ArrayList;
						Type t = Type.GetType("CHeroItem");
						List<CHeroItem> hero = EditableDataObjectFactory.CreatePersistenceListType<CHeroItem>(t, heroes);
						
						// m_lootHeroes is replaced, not appended, so with several Heroes entries
						// only the last list stays as loot, while m_heroes gains all of them. The
						// "collection" branch below reads m_lootHeroes.Count.
						BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes = hero;
						BridafenGlobalVariables.s_globalVariables.Player.m_heroes.AddRange(hero);
                        
                        for (int k = 0; k < hero.Count; k++)
                        {
                            // SetupData runs on each new hero before CheckHeroEvolution, so the
                            // evolution check sees set-up heroes.
                            hero[k].SetupData();
                        }
                        
                        BridafenGlobalVariables.s_globalVariables.Player.CheckHeroEvolution();
						
						CheckHeroBundles(hero);
					}
					else if( hti.ContainsKey("Minions") )
					{
						ArrayList minions= hti["Minions"] as ArrayList;
						Type t = Type.GetType("CMinionItem");
						List<CMinionItem> minion = EditableDataObjectFactory.CreatePersistenceListType<CMinionItem>(t, minions);
						
						BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions = minion;
						BridafenGlobalVariables.s_globalVariables.Player.m_minions.AddRange(minion);
						for( int k = 0 ; k < minion.Count ; ++k )
						{
							minion[k].SetupData();
						}
						BridafenGlobalVariables.s_globalVariables.Player.CheckMinionEvolution();
						
						CheckMinionBundles(minion);
					}
					else if( hti.ContainsKey("Cubes") )
					{
						// Cubes are counted twice: once in the reward tally and once in the
						// balance. Two entries of 10 each raise both fields by 20.
						BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward += Convert.ToInt32(hti["Cubes"]);
						BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 += Convert.ToInt32(hti["Cubes"]);
					}
					else if( hti.ContainsKey("Summon") )
					{
						BridafenGlobalVariables.s_globalVariables.Player.m_summonReward += Convert.ToInt32(hti["Summon"]);
						BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency += Convert.ToInt32(hti["Summon"]);
					}
				}
			}
			else if( ht.ContainsKey("Cubes") )
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward += Convert.ToInt32(ht["Cubes"]);
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 += Convert.ToInt32(ht["Cubes"]);
			}
			else if( ht.ContainsKey("Summon") )
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_summonReward += Convert.ToInt32(ht["Summon"]);
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency += Convert.ToInt32(ht["Summon"]);
			}
			else if( ht.ContainsKey("PlayerData")) {
				// pd - is the playerdata hash
				Hashtable pd = ht["PlayerData"] as Hashtable;
				// Replaces the whole player data object. Changes that earlier entries in al made
				// to m_playerDBData went into the replaced object, so only entries after this one
				// land in the new data.
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData = EditableDataObjectFactory.CreateObject(typeof(CPlayerData), pd) as CPlayerData;
			}
			else if( ht.ContainsKey("balance"))
			{
				// Sets the balance outright, unlike "Cubes", which adds to it. Cubes 10 followed
				// by balance 50 leaves Currency1 at 50.
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency1 = Convert.ToInt32( ht["balance"] );
			}
			else if( ht.ContainsKey("socialBal"))
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.Currency2 = Convert.ToInt32( ht["socialBal"] );
			}
			else if( ht.ContainsKey("summonBal"))
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency = Convert.ToInt32( ht["summonBal"] );
			}
			else if( ht.ContainsKey("premiumBal"))
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.PremiumCurrency = Convert.ToInt32( ht["premiumBal"] );
			}
			else if( ht.ContainsKey("energy") )
			{
				DebugConsole.Log("Energy PUrchase");
				// Energy is set to the server value, not added, and the refill flag is raised
				// before the timer is told to update.
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = Convert.ToInt32( ht["energy"] );
				BridafenGlobalVariables.s_globalVariables.Player.m_energyRefill = true;
				RefillTimer.UpdateEnergy();
			}
			else if( ht.ContainsKey("pvpEnergy") )
			{
				DebugConsole.Log("PVP Energy PUrchase");
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_pvpEnergy = Convert.ToInt32( ht["pvpEnergy"] );
				BridafenGlobalVariables.s_globalVariables.Player.m_pvpEnergyRefill = true;
				RefillTimer.UpdateEnergy();
			}
			else if( ht.ContainsKey("4x") )
			{
				// Convert.ToDateTime on a string value parses it with the current culture.
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_4x = Convert.ToDateTime( ht["4x"] );
				BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate = true;
				DebugConsole.Log("4x Purchase " + Convert.ToString( ht["4x"] ) );
			}
			else if( ht.ContainsKey("numHeroes") )
			{
				DebugConsole.Log("Inventory PUrchase");
				// Adds to the stored capacity rather than setting it, so each entry adds its
				// amount to the current m_numHeroes.
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes += Convert.ToInt32( ht["numHeroes"] );
				BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade = true;
			}
			else if( ht.ContainsKey("numCurrency") )
			{
				DebugConsole.Log("Vault PUrchase");
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency += Convert.ToInt32( ht["numCurrency"] );
				BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade = true;
			}
			else if( ht.ContainsKey("collection") )
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.collection = ht["collection"].ToString();
                // CollectionCheck runs only if m_lootHeroes holds heroes at this point. Whether it
                // runs for a purchase depends on a Heroes entry coming earlier in al.
                if (BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
                {
				    CollectionCheck();
                }
			}
			else if( ht.ContainsKey("minionCollection") )
			{
				BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.minioncollection = ht["minionCollection"].ToString();
                if (BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
                {
					MinionCollectionCheck();
				}
			}
		}
	}
	
	void SocialUpdated(bool success)
	{
		// Only a successful update turns the social camp alert on; a failure leaves the alert as
		// it was.
		if( success )
		{
			BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kSocialCamp, true);
		}
	}
	
	/// <summary>
	/// Queues three asset paths per hero (model, UI and icon, each with ".bytes" appended) and
	/// passes them in one call. Two heroes give six paths; an empty list still makes the call with
	/// no paths.
	/// </summary>
	public void CheckHeroBundles(List<CHeroItem> loot)
	{
		List<string> assetList = new List<string>();
		foreach(CHeroItem hero in loot)
		{
			string s = hero.m_previewData.m_projectLocation + ".bytes";
			assetList.Add(s);
			s = hero.m_previewData.m_uiProjectLocation + ".bytes";
			assetList.Add(s);
			s = hero.m_previewData.m_iconProjectLocation + ".bytes";
			assetList.Add(s);
		}
		CBundleManifester.Singleton.CheckForNew(assetList);
	}
	/// <summary>
	/// Same path building as CheckHeroBundles, read from each minion's preview data.
	/// </summary>
	public void CheckMinionBundles(List<CMinionItem> loot)
	{
		List<string> assetList = new List<string>();
		foreach(CMinionItem minion in loot)
		{
			string s = minion.m_previewData.m_projectLocation + ".bytes";
			assetList.Add(s);
			s = minion.m_previewData.m_uiProjectLocation + ".bytes";
			assetList.Add(s);
			s = minion.m_previewData.m_iconProjectLocation + ".bytes";
			assetList.Add(s);
		}
		CBundleManifester.Singleton.CheckForNew(assetList);
	}
	/// <summary>
	/// Same path building as CheckHeroBundles, read from each social item's preview data.
	/// </summary>
	public void CheckSocialBundles(List<CSocialItem> loot)
	{
		List<string> assetList = new List<string>();
		foreach(CSocialItem social in loot)
		{
			string s = social.m_previewData.m_projectLocation + ".bytes";
			assetList.Add(s);
			s = social.m_previewData.m_uiProjectLocation + ".bytes";
			assetList.Add(s);
			s = social.m_previewData.m_iconProjectLocation + ".bytes";
			assetList.Add(s);
		}
		CBundleManifester.Singleton.CheckForNew(assetList);
	}
	
	/// <summary>
	/// The loading dialog stays up until the request completes, and is then closed without the
	/// response being read.
	/// </summary>
	public IEnumerator CR_DBG_RefillEnergy()
	{
		CUIManager.Singleton.EnableLoadingDialog(null);
		
		string URL =  IMGameFace.m_gameServerURL + "DBG_RefillEnergy.php";
		WWW www = IMGameFace.OpenURL(URL);
		
		yield return www;
		
		CUIManager.Singleton.DisableDialog();
	}
	
	/// <summary>
	/// Builds one bool[4] per collection index, one slot per evolution (m_evolution 1–4 maps to
	/// slots 0–3), starting all true. Each slot is cleared when the player lacks that hero. Owned
	/// heroes are counted per rarity in column 0 of rach. Achievements are then flagged for
	/// complete evolution runs and for rarities with at least five owned heroes.
	/// </summary>
	public void CollectionCheck()
	{
		Dictionary<int, bool[]> heroes = new Dictionary<int, bool[]>();
		byte[] bc = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.bitCollection;
		int[] ach = new int[] {14, 15, 16, 17, 44, 45, 46, 47, 48, 49, 50, 51, 18, 19, 20, 21};
		int[,] rach = new int[,] 
		{
			{0, 52}, 
			{0, 53}, 
			{0, 54}, 
			{0, 55}, 
			{0, -1},
			{0, -1},
		};
		// With no achievement dictionary, nothing is scanned or flagged.
		if (BridafenGlobalVariables.s_globalVariables.m_achievementDict == null) return;

		// Tries every key from 0 up to bc.Length * 128; keys with no HeroData are skipped.
		for (int i = 0; i < bc.Length * 128; ++i)
		{
			HeroData hd = GetHeroByKey(i);
			if (hd == null) continue;
			if (!heroes.ContainsKey(hd.m_collectionIndex))
			{
				heroes.Add(hd.m_collectionIndex, new bool[] {true, true, true, true});
			}
			// A missing hero clears its evolution slot; an owned hero counts toward row m_rarity -
			// 1. A rarity-3 hero increments rach[2, 0].
			if (!BridafenGlobalVariables.s_globalVariables.Player.GetCollection(i))
				heroes[hd.m_collectionIndex][hd.m_evolution - 1] = false;
			else
				rach[hd.m_rarity - 1, 0]++;
		}
		
		for (int i = 0; i < heroes.Count; ++i)
		{
			// ach holds 16 ids, four per collection index, so only indexes 0–3 have achievements
			// (4 * 3 + 3 = 15 is the last).
			if (i >= 4) continue;
			for (int j = 0; j < heroes[i].Length; ++j)
			{
				// Flags achievements in evolution order and stops at the first missing one. For
				// index 1 with evolutions 1 and 2 owned and 3 missing, ach[4] and ach[5] are
				// flagged and the rest are not.
				if (heroes[i][j])
				{
					int ida = ach[4 * i + j];
					if (BridafenGlobalVariables.s_globalVariables.Player.AchievementExists(ida))
						BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(ida);
				}
				else break;
			}
		}
		
		// rach.Length is 12 for the 6×2 array, so this visits all 6 rarity rows. A row with five
		// or more owned heroes flags its id, provided AchievementExists accepts that id.
		for (int i = 0; i < rach.Length / 2; ++i)
		{
			if (rach[i, 0] >= 5)
			{
				int ida = rach[i, 1];
				if (BridafenGlobalVariables.s_globalVariables.Player.AchievementExists(ida))
					BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(ida);
			}
		}
	}
	
	public void MinionCollectionCheck()
	{
		Dictionary<int, bool[]> heroes = new Dictionary<int, bool[]>();
		byte[] bc = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.bitCollection;
		int[] ach = new int[] {14, 15, 16, 17, 44, 45, 46, 47, 48, 49, 50, 51, 18, 19, 20, 21};
		int[,] rach = new int[,] 
		{
			{0, 52}, 
			{0, 53}, 
			{0, 54}, 
			{0, 55}, 
			{0, -1},
			{0, -1},
		};
		if (BridafenGlobalVariables.s_globalVariables.m_achievementDict == null) return;

		// Same key scan as CollectionCheck, but keys are looked up in the minion table.
		for (int i = 0; i < bc.Length * 128; ++i)
		{
			MinionStatData hd = GetMinionByKey(i);
			if (hd == null) continue;
			if (!heroes.ContainsKey(hd.m_collectionIndex))
			{
				heroes.Add(hd.m_collectionIndex, new bool[] {true, true, true, true});
			}
			if (!BridafenGlobalVariables.s_globalVariables.Player.GetCollection(i))
				heroes[hd.m_collectionIndex][hd.m_evolution - 1] = false;
			else
				rach[hd.m_rarity - 1, 0]++;
		}
		
	}
	
	/// <summary>
	/// Linear search of the HeroDefs table on every call, returning null when no key matches.
	/// CollectionCheck calls it once per key, so its cost grows with keys × table size.
	/// </summary>
	HeroData GetHeroByKey(int key)
	{
		List<DatabaseObject> heroes = StaticDatatableManager.Singleton.GetTable("HeroDefs");
		for (int i =0; i < heroes.Count; ++i)
		{
			HeroData hd = heroes[i] as HeroData;
			if (hd.key == key) return hd;
		}
		return null;
	}
	
	/// <summary>
	/// Linear search of the MinionDefs table; returns null when no key matches.
	/// </summary>
	MinionStatData GetMinionByKey(int key)
	{
		List<DatabaseObject> minions = StaticDatatableManager.Singleton.GetTable("MinionDefs");
		for (int i =0; i < minions.Count; ++i)
		{
			MinionStatData md = minions[i] as MinionStatData;
			if (md.key == key) return md;
		}
		return null;
	}
	
	public IEnumerator CR_ReadNews()
	{
		// pack up and send URL request
		string URL =  IMGameFace.m_gameServerURL + "NewsUpdate.php";
		
		WWW www = IMGameFace.OpenURL(URL);
		
		yield return www;
		
		// Runs only after the request has completed, whatever its response; the response itself is
		// not read.
		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_news = System.DateTime.UtcNow;
        InfoMsgWindow.s_newNews = false; // resolve red update circle
        // s_newNews was cleared just above, so the alert is on only when the player has reward
        // message items or a nonzero m_tempCurrency2.
        BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(Building.BuildingType.kNews, 
            ((BridafenGlobalVariables.s_globalVariables.Player != null)
            && ((BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems != null && BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count > 0)
                || BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0))
                 || InfoMsgWindow.s_newNews);
	}
	
	/// <summary>
	/// Cache entries are keyed by province * 15 + stage. Province 2, stage 3 gives 33, and the
	/// first entry with that level is returned.
	/// </summary>
	public FBLevelLB FindLevelLB(MapSpot ms)
	{
		foreach (FBLevelLB flb in BridafenGlobalVariables.s_globalVariables.m_cacheLBs)
		{
			if (flb.m_level == ms.m_provinceNumber * 15 + ms.m_stageNumber)
				return flb;
		}
		return null;
	}
	
	public void GetLevelLB(MapSpot ms, callback cb)
	{
		StartCoroutine(CR_GetLevelLB(ms, cb));
	}
	
	/// <summary>
	/// A cached leaderboard younger than 30 minutes is reused without a request. Otherwise the
	/// stale entry, the oldest cached entry, or a new one is refilled from the server. On a failed
	/// request the callback is not called.
	/// </summary>
	IEnumerator CR_GetLevelLB(MapSpot ms, callback cb, bool includePlayer = false)
	{
		FBLevelLB lb = FindLevelLB(ms);
		
		// we have a leaderboard to show
		if (lb != null)
		{
			// m_time is stamped with DateTime.Now below, so this compares local times. An entry
			// fetched at 12:00 is reused until 12:30.
			System.DateTime dt = lb.m_time.AddMinutes(30);
			if (System.DateTime.Now <= dt)
			{
				cb();
				yield break;
			}
		}
		else if (BridafenGlobalVariables.s_globalVariables.m_cacheLBs.Count > 0)
		{
			// recycle the oldest one
			lb = BridafenGlobalVariables.s_globalVariables.m_cacheLBs[0];
		}
		
		string ids = null;
		// Friend ids come from the game board when the player has friends, or always in the
		// editor. The player's own id is then appended, so "a,b" becomes "a,b,p", or just "p" when
		// there are no friends.
		if (Singleton.m_fbFriends.Count > 0 || Application.isEditor == true)
			ids = BridafenGameBoard.s_gameBoard.GetFriendsIDList();
		
		if (string.IsNullOrEmpty(ids))
		{
			ids = IMGameFace.m_account.PlayerID.ToString(); // otherwise get your own highscore
		}
		else
		{
			ids = ids + ","+ IMGameFace.m_account.PlayerID;
		}
		// Sends the three difficulty level ids as one comma-separated string.
		string levels = ms.m_levelRewardEasy.ID+","+ms.m_levelRewardMed.ID+","+ms.m_levelRewardHard.ID;
				
		// pack up and send URL request
		string URL =  IMGameFace.m_gameServerURL + "GetLevelLB.php";
		WWWForm form = new WWWForm();
		form.AddField("ids", ids);
        form.AddField("lv", levels);
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri) );
		
		// CR_WWWRequest runs as its own coroutine; this loop waits a frame at a time until it sets
		// m_finished. An m_status of 1 means success.
		while(!ri.m_finished)
		{
			yield return null;
		}
		
		if (ri.m_status != 1)
		{ // failed
			DebugConsole.Log("Error - "+ri.m_json);
		}
		else
		{
			for( int i = 0 ; i < ri.m_results.Count ; ++i )
			{
				Hashtable dataHash = ri.m_results[i] as Hashtable;
				
				if( dataHash.ContainsKey("scores") )
				{
					ArrayList singleData = dataHash["scores"] as ArrayList;
					Type t = Type.GetType("FBFriendScore");
					List<FBFriendScore> fbScores = new List<FBFriendScore>();
					Hashtable ht = null;
					for(int j = 0; j < singleData.Count; ++j)
					{
						ht = singleData[j] as Hashtable;
					  	FBFriendScore obj = EditableDataObjectFactory.CreateObject(t, ht) as FBFriendScore;
					    fbScores.Add(obj);
					}
					// Highest score first. OrderByDescending is a stable sort, so tied scores keep
					// the server's order.
					List<FBFriendScore> sorted = fbScores.OrderByDescending(a => a.m_score).ToList();
					// recache lb
					if (lb == null)
						lb = new FBLevelLB();
					// Remove then Add moves the entry to the end of the cache; for a new entry,
					// Remove simply finds nothing.
					BridafenGlobalVariables.s_globalVariables.m_cacheLBs.Remove(lb);
					BridafenGlobalVariables.s_globalVariables.m_cacheLBs.Add(lb);
					
					lb.m_scores = sorted;
					int lvl = ms.m_provinceNumber * 15 + ms.m_stageNumber;
					lb.m_level = lvl;
					lb.m_time = System.DateTime.Now;
				}
			}
			if (cb != null)
				cb();
		}
	}
	
	// same function, runs without a web call, used for updating scores only
	public void UpdateLBForPlayer(MapSpot ms, int score)
	{
		// Changes only the player's score in a cached leaderboard and makes no request. Nothing
		// happens if the level is not cached or the player is not in it.
		FBLevelLB lb = FindLevelLB(ms);
		
		// we have a leaderboard to show
		if (lb != null)
		{
			int id = IMGameFace.m_account.PlayerID;
			FBFriendScore friend = lb.m_scores.Find(delegate(FBFriendScore a)
			{	return a.m_playerID == id;	}
			);
			
			if (friend != null)
			{
				friend.m_score = score;
			}
		}
	}
	
	public void HighScore(int score, int level)
	{
		StartCoroutine (CR_HighScore ( score, level ));
	}
	
	IEnumerator CR_HighScore(int score, int level)
	{
		string URL =  IMGameFace.m_gameServerURL + "HighScore.php";
		WWWForm form = new WWWForm();
		form.AddField("hs", score);
		form.AddField("lv", level);
		
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri) );
		while(!ri.m_finished) yield return null;
		
		// Only failure is handled, by logging; a successful response is not read.
		if (ri.m_status != 1)
		{ // failed
			DebugConsole.Log("High Score Error - "+ ri.m_json );
		}
	}
	
	public void GetEventInfo(EventCallback cb)
	{
		StartCoroutine(CR_GetEventInfo(cb));
	}
	
	/// <summary>
	/// Result hashtables are read in order. Points, rewards and leaderboard rewards attach only to
	/// an EventInfo parsed before them, from an earlier result or earlier in the same one. On
	/// failure BridafenState is left untouched and the callback is not called.
	/// </summary>
	IEnumerator CR_GetEventInfo(EventCallback cb)
	{
		// pack up and send URL request
		string URL =  IMGameFace.m_gameServerURL + "GetEventInfo.php";
		WWWForm form = new WWWForm();
		
		bool eventActive = false;
		
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri) );
		
		while(!ri.m_finished)
		{
			yield return null;
		}
		
		if (ri.m_status != 1)
		{ // failed
			DebugConsole.Log("Error - "+ri.m_json);
		}
		else
		{
			EventInfo ei = null;
			for( int i = 0 ; i < ri.m_results.Count ; ++i )
			{
				Hashtable dataHash = ri.m_results[i] as Hashtable;

				if (dataHash.ContainsKey("eventInfo"))
				{
					Hashtable eiHash = dataHash["eventInfo"] as Hashtable;
					if (eiHash != null)
					{
						Type t = Type.GetType("EventInfo");
						eventActive = true;
						
						ei = EditableDataObjectFactory.CreateObject(t, eiHash) as EventInfo;
					}
				}
				if (dataHash.ContainsKey("eventPoints"))
				{
					Hashtable eiHash = dataHash["eventPoints"] as Hashtable;
					if (eiHash != null)
					{
						Type t = Type.GetType("EventPoints");
						if (ei != null) ei.m_points = EditableDataObjectFactory.CreateObject(t, eiHash) as EventPoints;
					}
				}
				if (dataHash.ContainsKey("eventRewards"))
				{
					ArrayList eiAL = dataHash["eventRewards"] as ArrayList;
					List<EventLoot> loot = new List<EventLoot>();
					for (int j = 0; j < eiAL.Count; ++j)
					{
						Hashtable eiHash = eiAL[j] as Hashtable;
						Type t = Type.GetType("EventLoot");
						EventLoot el = EditableDataObjectFactory.CreateObject(t, eiHash) as EventLoot;
						loot.Add(el);
					}
					if (ei != null) ei.m_loot = loot;
				}
				if (dataHash.ContainsKey("eventLBRewards"))
				{
					ArrayList eiAL = dataHash["eventLBRewards"] as ArrayList;
					List<EventLBLoot> loot = new List<EventLBLoot>();
					for (int j = 0; j < eiAL.Count; ++j)
					{
						Hashtable eiHash = eiAL[j] as Hashtable;
						Type t = Type.GetType("EventLBLoot");
						EventLBLoot el = EditableDataObjectFactory.CreateObject(t, eiHash) as EventLBLoot;
						loot.Add(el);
					}
					if (ei != null) ei.m_LBloot = loot;
				}
				if (dataHash.ContainsKey("lbData"))
				{
					ArrayList eiAL = dataHash["lbData"] as ArrayList;
					// The leaderboard data is created on first use; m_top and m_around are cleared
					// only when their own keys arrive.
					if (BridafenState.Singleton.m_lbData == null)
						BridafenState.Singleton.m_lbData = new LeaderboardData();
					
					for (int j = 0; j < eiAL.Count; ++j)
					{
						Hashtable eiHash = eiAL[j] as Hashtable;
						if (eiHash.ContainsKey("rank"))
						{
							BridafenState.Singleton.m_lbData.m_rank = Convert.ToInt32(eiHash["rank"]);
						}
						else if (eiHash.ContainsKey("score"))
						{
							BridafenState.Singleton.m_lbData.m_score = Convert.ToInt32(eiHash["score"]);
						}
						else if (eiHash.ContainsKey("leaderboard"))
						{
							BridafenState.Singleton.m_lbData.m_top.Clear();
							
							ArrayList lba = eiHash["leaderboard"] as ArrayList;
							for (int k = 0; k < lba.Count; ++k)
							{
								Hashtable lbht = lba[k] as Hashtable;
								ArrayList lbrow = lbht["row"] as ArrayList;
								
								LeaderboardEntry lbe = new LeaderboardEntry();
								// The first row cell is "id&name". "42&Foo&Bar" splits into three
								// parts, giving id 42 and name "Foo".
								string[] idAndName = lbrow[0].ToString().Split('&');
								lbe.m_id = Convert.ToInt32(idAndName[0]);
								lbe.m_name = idAndName[1];
								lbe.m_score = Convert.ToInt32(lbrow[1]);
								int heroID = Convert.ToInt32(lbrow[2]);
								
								HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData( heroID );
								lbe.m_picPath = preview.m_iconBigName;
								// Every "Big." in the icon name is replaced, so "heroBig.png"
								// becomes "hero.png"; a null name is left null.
								if (lbe.m_picPath != null)
									lbe.m_picPath = lbe.m_picPath.Replace("Big.", ".");
								// Top-list ranks come from position alone: the first row is rank
								// 1.
								lbe.m_rank = k + 1;
								BridafenState.Singleton.m_lbData.m_top.Add(lbe);
							}
						}
						else if (eiHash.ContainsKey("lba"))
						{
							BridafenState.Singleton.m_lbData.m_around.Clear();
							
							ArrayList lba = eiHash["lba"] as ArrayList;
							// Rows get rank startRank + aCnt, where startRank comes from an
							// element holding "s". Elements [{s:40}, {row}, {row}] give ranks 40
							// and 41. A row sharing an element with "s" uses the previous start,
							// because the row is read before "s".
							int startRank = -1;
							int aCnt = 0;
							for (int k = 0; k < lba.Count; ++k)
							{
								Hashtable lbht = lba[k] as Hashtable;
								if (lbht.ContainsKey("row"))
								{
									ArrayList lbrow = lbht["row"] as ArrayList;
									
									LeaderboardEntry lbe = new LeaderboardEntry();
									string[] idAndName = lbrow[0].ToString().Split('&');
									lbe.m_id = Convert.ToInt32(idAndName[0]);
									lbe.m_name = idAndName[1];
									lbe.m_score = Convert.ToInt32(lbrow[1]);
									int heroID = Convert.ToInt32(lbrow[2]);
									
									HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData( heroID );
									lbe.m_picPath = preview.m_iconBigName;
									if (lbe.m_picPath != null)
										lbe.m_picPath = lbe.m_picPath.Replace("Big.", ".");
									lbe.m_rank = startRank + aCnt;
									BridafenState.Singleton.m_lbData.m_around.Add(lbe);
									aCnt++;
								}
								if (lbht.ContainsKey("s"))
								{
									startRank = Convert.ToInt32(lbht["s"]);
								}
							}
						}
					}
				}
			}
			BridafenState.Singleton.eventActive = eventActive;
			
			// Without server points, zeroed points are built from the event id so the UI has a
			// value to show. Convert.ToInt32 on ei.ID throws if the id is not numeric.
			if (ei != null && ei.m_points == null) // we need to query points to be presented in UI
			{
				ei.m_points = new EventPoints();
				ei.m_points.m_eventid = System.Convert.ToInt32(ei.ID);
				ei.m_points.m_level = 0;
				ei.m_points.m_playerID = IMGameFace.m_account.PlayerID;
				ei.m_points.m_points = 0;
			}
			
			// Stored even when null, which clears any previous event. The world map image name is
			// only updated when an event exists.
			BridafenState.Singleton.m_currentEventInfo = ei;
			
			if (ei != null)
				BridafenState.Singleton.m_currentEventInfoWorldMapImageProjName = ei.m_worldMapImageProjName;
			
			if (cb != null)
				cb(ei);
		}
	}
	
	public void IntegrateHighScores(string scores, string ids, int lvl)
	{
		StartCoroutine(CR_IntegrateHighScores(scores, ids, lvl));
	}
	
	IEnumerator CR_IntegrateHighScores(string scores, string ids, int lvl)
	{		
		// pack up and send URL request
		string URL =  IMGameFace.m_gameServerURL + "IntegrateHighScores.php";
		WWWForm form = new WWWForm();
		form.AddField("hs", scores);
		form.AddField("lvs", ids);
		form.AddField("p", lvl);
		
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri) );
		// Only waits for the request to finish; the status and results are not inspected.
		while(!ri.m_finished)
			yield return null;
	}
	
	// ANOUNCEMENTS
	
	public void CheckAnnouncements(List<Announcement> anns, bool fromLogin)
	{
		// With no stored LastAnnID, every id is requested. Otherwise an id is requested only if it
		// is above LastAnnID, or if it is an every-login announcement and the call comes from
		// login. With LastAnnID "5" and ids 4 (every login), 5 and 6, login requests "4,6" and
		// other calls request "6". int.Parse throws on non-numeric ids.
		string ids = string.Empty;
		DebugConsole.Log("CheckAnn: "+ anns.Count);
		string lastID = PlayerPrefs.GetString("LastAnnID");
		for (int i = 0; i < anns.Count; ++i)
		{
			if (string.IsNullOrEmpty(lastID))
			{
				if (ids != string.Empty)
				{
					ids += ",";
				}
				ids += anns[i].ID;
			}
			else
			{
				bool skipped = int.Parse(anns[i].ID) <= int.Parse(lastID);
				if ((anns[i].m_annType == eAnnouncementType.kEveryLogin && fromLogin) || !skipped)
				{
					if (ids != string.Empty)
					{
						ids += ",";
					}
					ids += anns[i].ID;
				}
			}
		}
		// An empty id list sends no request.
		if (!string.IsNullOrEmpty(ids))
		{
			// ann ready, do the request
			StartCoroutine(CR_GetAnnouncements(ids));
		}
	}
	
	/// <summary>
	/// The "announcements" value is a list of lists of hashtables; inner items that are not
	/// hashtables are skipped.
	/// </summary>
	IEnumerator CR_GetAnnouncements(string ids)
	{
		// pack up and send URL request
		string URL =  IMGameFace.m_gameServerURL + "GetAnnouncements.php";
		WWWForm form = new WWWForm();
		form.AddField("ids", ids);
		
		WWWManager.WWWRequestInstance ri = WWWManager.Singleton.GetWebRequestInstance();
		StartCoroutine(WWWManager.Singleton.CR_WWWRequest(URL, form, ri) );
		
		while(!ri.m_finished)
		{
			yield return null;
		}
		
		if (ri.m_status != 1)
		{ // failed
			DebugConsole.Log("Error - "+ri.m_json);
		}
		else
		{
			for( int i = 0 ; i < ri.m_results.Count ; ++i )
			{
				Hashtable dataHash = ri.m_results[i] as Hashtable;

				if (dataHash.ContainsKey("announcements"))
				{
					List<Announcement> announcements = new List<Announcement>();
					ArrayList allAnn = dataHash["announcements"] as ArrayList;
					for (int j = 0; j < allAnn.Count; ++j)
					{
						ArrayList annAL = allAnn[j] as ArrayList;
						for (int k = 0; k < annAL.Count; ++k)
						{
							Hashtable annHash = annAL[k] as Hashtable;
							if (annHash != null)
							{
								Announcement ann = EditableDataObjectFactory.CreateObject(typeof(Announcement), annHash) as Announcement;
								announcements.Add(ann);
							}
						}
					}
					// show fetched announcements
					DebugConsole.Log("GetAnnouncements: " + announcements.Count);
					// Only a non-empty result replaces AnnouncementUI.s_announcements and opens
					// the window; an empty one leaves the previous list in place.
					if (announcements.Count > 0)
					{
						AnnouncementUI.s_announcements = announcements;
						OpenAnnouncement();
					}
				}
			}
		}
	}
}
