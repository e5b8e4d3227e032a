/*
 * Lists Facebook friends in one of three modes: playing friends, friends to invite, or referrals.
 * A pool of ten row objects is built once, and RefreshItems binds the sorted m_friendList to the
 * rows the grid currently holds, again during and after each drag. The Setup methods clear the
 * list and refill it from their own source, sorted by name. ConnectToFacebook chains a Mobage
 * account sync, a Facebook login and a popup, after which FinishedWithFB rebuilds the current
 * mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBFriendsListUI : MonoBehaviour 
{
	/// <summary>
	/// Size of the row pool: the template m_item plus nine clones.
	/// </summary>
	private const int c_numVisible = 10;
	
	public UIScrollView m_scrollView;
	public UIGridExtended m_gridEx;
	
	public FBFriendUI m_item;
	
	public UILabel m_title;
	public UILabel m_noFriends;
	public GameObject m_connectToFB;
	
	private eFBFriendUIMode m_mode;
	
	/// <summary>
	/// Init is called from Awake and from every Setup method; this flag stops the pool from being
	/// built twice.
	/// </summary>
	private bool m_initialized;
	
	List<FBFriend> m_friendList = new List<FBFriend>();
	List<FBFriendUI> m_itemList = new List<FBFriendUI>();
	
	// Use this for initialization
	public void Awake() 
	{
		Init();
		
		// The grid changes which rows it holds while scrolling, so rows are rebound both during
		// and after a drag.
		m_gridEx.onDragFinished += RefreshItems;
		m_gridEx.onDragging += RefreshItems;
	}
	
	public void Init()
	{
		if(!m_initialized)
		{
			m_itemList.Add(m_item);
			
			for(int i = 1; i < c_numVisible; i++)
			{
				GameObject item = CUtilFunctions.InstantiateSharedParent(m_item.gameObject);
				
				FBFriendUI itemUI = item.GetComponent<FBFriendUI>();
				
				m_itemList.Add(itemUI);
			}
			
			m_initialized = true;
		}
	}
	
	public void SetupInvites()
	{
		Init();
		Reset();
		
		m_connectToFB.SetActive(false);
		
		m_title.textKey = "siw.fb.nottitle";
		
		m_noFriends.gameObject.SetActive(false);
		
		m_mode = eFBFriendUIMode.kInvite;
		
		// Fetches non-playing friends only when the cache is empty, outside the editor and while
		// logged in. Otherwise the cached list, possibly empty, is used at once.
		// NonIxridexFriendsLoaded closes the waiting dialog.
		if(BridafenGameFlow.Singleton.m_nonQubeFBFriends.Count == 0 && !Application.isEditor && FB.IsLoggedIn) 
		{
			CUIManager.Singleton.EnableWaitingDialog();
			StartCoroutine(BridafenGameFlow.Singleton.CR_GetNonQubeFriends(true, NonIxridexFriendsLoaded));
		}
		else
		{
			NonIxridexFriendsLoaded();
		}
	}
	
	/// <summary>
	/// There are three outcomes: friends to list, not logged in (show the connect button), or
	/// logged in with nobody left to invite (show the all-friends message).
	/// </summary>
	public void NonIxridexFriendsLoaded()
	{		
		CUIManager.Singleton.DisableDialog();
		
		if(BridafenGameFlow.Singleton.m_nonQubeFBFriends.Count > 0)
		{
			m_friendList.AddRange(BridafenGameFlow.Singleton.m_nonQubeFBFriends);		
			
			Sort();
			
			DebugConsole.Log("Facebook Friends NOT playing Tower: " + m_friendList.Count);
			
			m_mode = eFBFriendUIMode.kInvite;		
			
			Refresh();
		}
		else if(!FB.IsLoggedIn)
		{
			m_noFriends.gameObject.SetActive(false);
			m_connectToFB.SetActive(true);
		}
		else
		{
			m_noFriends.textKey = "siw.fb.allfriends";
			m_noFriends.gameObject.SetActive(true);
		}
	}
	
	public void SetupFriends()
	{
		Init();
		Reset();
		
		m_connectToFB.SetActive(false);
		
		m_title.textKey = "siw.fb.playtitle";
		
		m_friendList.AddRange(BridafenGameFlow.Singleton.m_fbFriends);
		
		if(m_friendList.Count > 0)
		{
			m_noFriends.gameObject.SetActive(false);
			
			Sort();
		}
		else
		{
			m_noFriends.gameObject.SetActive(true);
			
			// When logged out, the message text is blanked and the connect button is shown
			// instead.
			if(!FB.IsLoggedIn) 
			{
				m_connectToFB.SetActive(true);
				m_noFriends.textKey = string.Empty;
			}
			else
			{
				m_noFriends.textKey = "siw.fb.nofriends";
			}
		}
		
		DebugConsole.Log("Facebook Friends: " + m_friendList.Count);
		
		m_mode = eFBFriendUIMode.kInstalled;
		
		Refresh();
	}
	
	public void SetupReferrals()
	{
		Init();
		Reset();
		
		m_connectToFB.SetActive(false);
		
		m_title.textKey = "siw.fb.reftitle";
		
		m_noFriends.gameObject.SetActive(false);
		
		m_friendList.AddRange(BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites);
		
		Sort();
		
		DebugConsole.Log("Facebook Invites: " + m_friendList.Count);
		
		m_mode = eFBFriendUIMode.kReferral;
		
		Refresh();
	}
	
	public void Sort()
	{
		// Sorts alphabetically by m_name using string.CompareTo, which compares by the current
		// culture.
		m_friendList.Sort(delegate(FBFriend a, FBFriend b) {
		    return a.m_name.CompareTo(b.m_name);
		});
	}
	
	public void Refresh()
	{
		//hardcode it to the top
		m_scrollView.ResetPosition();
		
		// The grid shows at most maxLength rows; e.g. 25 friends with a maxLength of 10 gives 10
		// rows.
		m_gridEx.currentNumChildren = Mathf.Min(m_friendList.Count, m_gridEx.maxLength);
        m_gridEx.Reposition();
		
		RefreshItems();
	}
	
	/// <summary>
	/// Binds friend i to the grid's current row i for the first min(friend count, maxLength)
	/// entries and activates each bound row. Rows that are null or lack an FBFriendUI are skipped.
	/// </summary>
	protected void RefreshItems()
    {
		Transform[] visibleItems = m_gridEx.m_currentItems;
		
		if(visibleItems == null || visibleItems.Length == 0) 
			return;
		
        for (int i = 0; i < m_friendList.Count && i < m_gridEx.maxLength; i++) 
		{  
			if(visibleItems[i] != null)
			{
				FBFriendUI item = visibleItems[i].gameObject.GetComponent<FBFriendUI>();
				
	            if (item != null) 
				{
					switch(m_mode)
					{
					case eFBFriendUIMode.kInstalled:
						// Assigns only when the row holds a different friend, so the setter does
						// not rerun on every drag callback.
						if(!object.ReferenceEquals(item.Friend, m_friendList[i])) 
							item.Friend = m_friendList[i];
						break;
					case eFBFriendUIMode.kInvite:
						if(!object.ReferenceEquals(item.FriendInvite, m_friendList[i])) 
							item.FriendInvite = m_friendList[i];
						break;
					case eFBFriendUIMode.kReferral:
						if(!object.ReferenceEquals(item.Referral, m_friendList[i])) 
							item.Referral = m_friendList[i];
						break;
					}

					item.gameObject.SetActive(true);
	            }
    	    }
        }
		
	}
	
	/// <summary>
	/// Scrolls to the top, empties the friend list and resets every pooled row, not only those in
	/// the grid.
	/// </summary>
	public void Reset()
	{
		m_scrollView.ResetPosition();
		m_gridEx.Reposition();
		
		m_friendList.Clear();
		
		for(int i = 0; i < m_itemList.Count; i++)
		{
			m_itemList[i].Reset();
		}
	}
	
	public void ConnectToFacebook()
	{
		// Asks Mobage to link a Facebook social account; the result arrives in FacebookSync.
		Mobage.SocialService.syncSocialAccountWithParams(new List<string>{ "SOCIAL_ACCOUNT_TYPE" }, new List<string>{ "facebook" }, this.FacebookSync);

	}
	
	/**
	 * Callback from calling syncSocialAccountWithParams
	 */
	private void FacebookSync(Mobage.SimpleAPIStatus status, Mobage.Error error, List<string> keys, List<string> values) 
	{
		DebugConsole.Log("Facebook sync Status " + status);
	  	
		if(status == Mobage.SimpleAPIStatus.SUCCESS)
		{
			CUIManager.Singleton.EnableWaitingDialog();
			FB.Login("", new Facebook.FacebookDelegate(this.FBLoggedIn));
		}
		else
		{
			FB.Logout();
		}
	}
	
	private void FBLoggedIn(FBResult results)
	{
		CUIManager.Singleton.DisableDialog();
		
		string error = "none";
		
		if(results.Error != null)
		{
			error = results.Error;
		}
		
		DebugConsole.Log("FB Login Status " + FB.IsLoggedIn + "\nText " + results.Text + "\nError " + error);
		
		// On login, fetches the player's own Facebook data and shows a popup. CheckFinished is
		// installed as its m_disableDialogCheck and reports true once BridafenGameFlow has stopped
		// processing Facebook data; pressing OK calls FinishedWithFB.
		if(FB.IsLoggedIn)
		{
			BridafenGameFlow.Singleton.GetFBSelf();
			
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.sync.title"), IdolLanguage.Get("sw.sync.msg"), IdolLanguage.Get("siw.cb.ok"), FinishedWithFB);
			CUIManager.Singleton.m_popup.m_disableDialogCheck = CheckFinished;
		}
		else 
		{
			DebugConsole.Log("Facebook is not logged in");
		}
	}
	
	private bool CheckFinished()
	{
		return !BridafenGameFlow.Singleton.IsProcessingFacebookData();
	}
	
	/// <summary>
	/// Rebuilds the list for the mode that was shown, so that data loaded after login appears.
	/// </summary>
	public void FinishedWithFB()
	{
		DebugConsole.Log("Finished Message");
		
		switch(m_mode)
		{
		case eFBFriendUIMode.kInstalled:
			SetupFriends();
			break;
			
		case eFBFriendUIMode.kReferral:
			SetupReferrals();
			break;
			
		case eFBFriendUIMode.kInvite:
			SetupInvites();
			break;
		}
	}
	
}
