/*
 * Runs the in-game store window. It requests two item lists: the ASC items, and the bank inventory
 * items for the global SKU list. It shows one list on the grid, depending on the active tab, and
 * runs a purchase flow for each kind. OnOpen makes the template copies, picks a tab, schedules
 * LateOpen for the next frame and requests data; each async callback stores its list and calls
 * Refresh, which binds entries to grid children and updates currency labels. IsUSC items go
 * through purchaseASCItem, others open a bank transaction whose confirmation dialog leads to
 * authorize or cancel. m_transaction and m_startIndex carry state between these callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mobage;

public class StoreWindow : CWindow
{
	//
	// StoreWindow
	// Displays the In app purchase stuff
	//

	private const int s_numEntries = 13;
	
	/// <summary>
	/// Claimed by the first instance to run Awake; any later instance skips all of Awake's setup,
	/// including the drag hooks.
	/// </summary>
	public static StoreWindow s_storeWindow;
	
	/// <summary>
	/// Template row: it is deactivated and cloned s_numEntries times, and the copies are parented
	/// beside it.
	/// </summary>
	public StoreItem m_item;
	

	public UIScrollView m_scrollPanel;
	public UIGridExtended m_gridEx;
	public UILabel[] m_currencyCounts;
	public Collider m_goldCubeButton;
	public Collider m_itemsButton;
	public UISprite m_goldCubesButtonBG;
	public UISprite m_itemsButtonBG;
	public Texture2D m_loadingImage;
	
	/// <summary>
	/// Remembered when an ASC purchase starts so PurchaseCallback can tag the analytics event with
	/// its name.
	/// </summary>
	private ItemData m_localyticsItemClicked;
	
	[HideInInspector]
	public string m_itemToOpenTo = string.Empty;
	/// <summary>
	/// -1 means no match yet; Refresh only assigns while it is negative, so the first matching
	/// inventory entry wins.
	/// </summary>
	private int m_startIndex = -1;
	

	private StoreItem[] m_items = new StoreItem[s_numEntries];
	
	/// <summary>
	/// Both lists stay null until their service callbacks succeed, and every binding loop checks
	/// for null first.
	/// </summary>
	private List<ItemData> m_itemDataList;
	private List<ItemData> m_inventoryItemDataList;
	
	private bool m_initialized = false;
	/// <summary>
	/// False shows the ASC list and true shows the inventory list; DisplayItems lets a caller
	/// choose the tab before OnOpen reads it.
	/// </summary>
	private bool m_itemsTab = false;
	public bool DisplayItems
	{
		set
		{
			m_itemsTab = value;
		}
	}
	
	/// <summary>
	/// Set by ReceiveTransaction and read by the confirm, reject, cancel and authorize steps that
	/// follow it.
	/// </summary>
	private Transaction m_transaction;
	
	//
	
	public override void Awake()
	{
		if (s_storeWindow == null)
		{
			base.Awake();
			
			s_storeWindow = this;
			Initialize ();
			
			// Rebinds list entries to the grid's current children while the user drags and when
			// the drag ends.
			m_gridEx.onDragFinished += RefreshItems;
			m_gridEx.onDragging += RefreshItems;
		}
	}
	
	public virtual void Initialize()
	{
		// Guarded so the calls from both Awake and OnOpen clone the template only once.
		if (!m_initialized)
		{			
			m_item.gameObject.SetActive(false);
			for (int i = 0; i < s_numEntries; ++i)
			{
				GameObject go = (GameObject)Instantiate(m_item.gameObject);
				// Zero-padded to four digits: for i = 7 the name is "Entry0007".
				go.name = "Entry" + i.ToString("0000");
				m_items[i] = go.GetComponent<StoreItem>();
				m_items[i].m_index = i;
				go.transform.parent = m_item.gameObject.transform.parent;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
			}
			
			m_initialized = true;
			StartCoroutine(LateOpen(true));
		}
	}
	
	public void GetStoreData()
	{
		
		// Skipped in the editor, so there both lists stay null and nothing is bound. The waiting
		// dialog enabled here is dismissed in GotInventoryItems, not GotStoreItems.
		if (!Application.isEditor)
		{
			CUIManager.Singleton.EnableWaitingDialog();
			SocialService.getASCItems(GotStoreItems);
			
			List<string> invSkuList = BridafenGlobalVariables.s_globalVariables.m_skuList;
			
			string temp = string.Empty;
			
			// Joins the SKUs with newlines just for the debug log.
			foreach (string itemName in invSkuList)
			{
				temp += itemName + "\n";
			}
			DebugConsole.Log(temp);
			// Both requests are in flight at once and either callback may arrive first; each one
			// calls Refresh on its own.
			BankInventory.getItemsForIds(invSkuList, GotInventoryItems);
		}
	}
	
	/// <summary>
	/// Gots the store items.
	/// </summary>
	public void GotStoreItems(SimpleAPIStatus status, Error error, List<ItemData> items)
	{
		DebugConsole.Log("ASC status " + status.ToString());
		// On error only a log line is written and any earlier list is kept; on success the list is
		// replaced, rebound, and the grid and scroll position are reset.
		if (status == SimpleAPIStatus.SimpleAPIStatusError)
		{
			DebugConsole.Log("Error - " + error.description);
		}
        else if (status == SimpleAPIStatus.Success)
		{
			foreach(ItemData item in items)
			{
				DebugConsole.Log("\nName - " + item.name + 
				                 "\nPrice " + item.price + 
				                 "\nID " + item.itemId + 
				                 "\nLong Descr " + item.longDescription + 
				                 "\nOrig price Label " + item.originPriceLabel + 
				                 "\nOrig CurrencyLabel " + item.originCurrencyLabel + 
				                 "\nOrig Price " + item.originPrice + 
				                 "\nImage " + item.imageUrl +
				                 "\ncurrency " + item.currency +
				                 "\nitem4Cash " + item.itemForCash.ToString() +
				                 "\ncurrency " + item.currency);
			}
			m_itemDataList = items;
			Refresh ();
			m_gridEx.Reposition();			
			// Resets the scroll only when the scroll view already has a panel.
			if (m_scrollPanel.panel != null)
			{
				m_scrollPanel.ResetPosition();
			}
		}
	}
	
	/// <summary>
	/// Gots the inventory items.
	/// </summary>
	public void GotInventoryItems(SimpleAPIStatus status, Error error, List<ItemData> items)
	{
		
		DebugConsole.Log("Inventory status " + status.ToString());
		// Dismisses the waiting dialog from GetStoreData whatever the status.
		CUIManager.Singleton.DisableDialog();
		if (status == SimpleAPIStatus.SimpleAPIStatusError)
		{
			DebugConsole.Log("Error - " + error.description);
			// The dialog's one button runs CloseStore, so a failed inventory fetch closes the
			// store.
			CUIManager.Singleton.EnableDialog(
				IdolLanguage.Get("rw.conn.title"),
			    IdolLanguage.Get("rw.conn.msg"),
			    IdolLanguage.Get("rw.conn.retry"),
			    CloseStore);
		}
        else if (status == SimpleAPIStatus.Success)
		{
			foreach(ItemData item in items)
			{
				DebugConsole.Log("\nName - " + item.name + 
				                 "\nPrice " + item.price + 
				                 "\nID " + item.itemId + 
				                 "\nLong Descr " + item.longDescription + 
				                 "\nOrig price Label " + item.originPriceLabel + 
				                 "\nOrig CurrencyLabel " + item.originCurrencyLabel + 
				                 "\nOrig Price " + item.originPrice + 
				                 "\nImage " + item.imageUrl +
				                 "\ncurrency " + item.currency +
				                 "\nitem4Cash " + item.itemForCash.ToString() +
				                 "\ncurrency " + item.currency);
			}
			m_inventoryItemDataList = items;
			Refresh();
		}
	}
	
	public void CloseStore()
	{
		CloseWindow();
	}

	/// <summary>
	/// Called when [open].
	/// </summary>
	public override void OnOpen()
	{		
		base.OnOpen();
		// Initialize must run before Refresh so the template copies exist. The grid's child count
		// is then set from the ASC list, or 0 while it is null, whichever tab opens.
		Initialize();
		Refresh ();
		if(m_itemDataList != null)
		{
			m_gridEx.currentNumChildren = m_itemDataList.Count;
        }
		else 
		{
			m_gridEx.currentNumChildren = 0;
		}
        m_gridEx.Reposition();
		

		// Each tab handler hides every copy, then rebinds the list for its tab.
		if (m_itemsTab) 
		{
			ItemsTabClicked();
		}
		else
		{
			USCTabClicked();
		}
        m_gridEx.Reposition();
        StartCoroutine(LateOpen(true));
		// Requested last, so fresh lists arrive after the layout above and rebind through the
		// callbacks.
		GetStoreData();
	}
	
	/// <summary>
	/// Lates the open.
	/// </summary>
	/// <returns>The open.</returns>
	protected IEnumerator LateOpen(bool sort)
	{
		
		// Waits one frame, so the code below runs after OnOpen and the grid repositioning.
		yield return null;

		
		// Index 0 uses the zero position. For example, with m_startIndex 3 of 12 items, a
		// 1024-wide screen and 2048-wide bounds, screenOffset is 512 / 2048 = 0.25, so the
		// relative x is 3/12 + 0.25 = 0.5.
		if(m_startIndex > 0 && m_inventoryItemDataList != null && m_inventoryItemDataList.Count > 0)
		{
			float screenOffset = Screen.width * 0.5f / m_scrollPanel.bounds.size.x;
			m_scrollPanel.relativePositionOnReset = new Vector2((float) m_startIndex / m_inventoryItemDataList.Count + screenOffset, 0);
		}
		else
		{
			m_scrollPanel.relativePositionOnReset = Vector2.zero;
		}
        m_gridEx.Reposition();
        m_scrollPanel.ResetPosition();
		// Rounds the window's local position to whole units on every axis.
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;
	}
	
    public void Refresh()
	{

		// Finds the first inventory entry whose lowercased name contains m_itemToOpenTo. Binding
		// follows, then a forced refresh of every bound row.
		if(m_inventoryItemDataList != null)
		{
			for(int i = 0; i < m_inventoryItemDataList.Count; i++)
			{
				if(!string.IsNullOrEmpty(m_itemToOpenTo) && m_startIndex < 0 && m_inventoryItemDataList[i].name.ToLower().Contains(m_itemToOpenTo))
				{
					
					m_startIndex = i;
				}
			}
		}
		RefreshItems();
		ForceRefreshItems();

	}

	/// <summary>
	/// Binds entry i of the active tab's list to grid child i. It sets IsUSC to match the tab,
	/// reassigns storeItem only when the bound entry differs, and activates the row. An empty grid
	/// returns early, which also skips the currency update.
	/// </summary>
	protected virtual void RefreshItems()
	{		
		if (!m_itemsTab)
		{
			if (m_itemDataList != null)
			{
				Transform[] children = m_gridEx.m_currentItems;

				if (children == null || children.Length == 0)
				{
					return;
				}
				
				for (int i = 0; i < m_itemDataList.Count; ++i)
				{
					if (children[i] != null)
					{
						StoreItem item = children[i].gameObject.GetComponent<StoreItem>();
						if(item != null)
						{
							if(item.IsUSC == false)
							{
								item.IsUSC = true;
							}
							
							if(item.storeItem != m_itemDataList[i])
							{
								item.storeItem = m_itemDataList[i];
							}
							item.gameObject.SetActive(true);
						}
					}
				}
			}
		}
		else
		{		

			if (m_inventoryItemDataList != null)
			{
				Transform[] children = m_gridEx.m_currentItems;
			
				if (children == null || children.Length == 0)
				{
					return;
				}
				
				for (int i = 0; i < m_inventoryItemDataList.Count; ++i)
				{

					if(children[i] != null)
					{
						StoreItem item = children[i].gameObject.GetComponent<StoreItem>();
						if( item != null)
						{
							
							if(item.IsUSC)
							{
								item.IsUSC = false;
							}
							if(item.storeItem != m_inventoryItemDataList[i])
							{
								item.storeItem = m_inventoryItemDataList[i];
							}
							item.gameObject.SetActive(true);
						}
					}
				}
			}
		}
		UpdateCurrencyCounts ();
	}

	
	/// <summary>
	/// Walks the same list and grid as RefreshItems and fixes IsUSC, but leaves storeItem alone and
	/// calls RefreshItem on every bound row.
	/// </summary>
	protected virtual void ForceRefreshItems()
	{		
		
		if (!m_itemsTab)
		{
			if (m_itemDataList != null)
			{
				Transform[] children = m_gridEx.m_currentItems;
				
				if (children == null || children.Length == 0)
				{
					return;
				}
				
				for (int i = 0; i < m_itemDataList.Count; ++i)
				{
					if (children[i] != null)
					{
						StoreItem item = children[i].gameObject.GetComponent<StoreItem>();
						if(item != null && item.IsUSC == false)
						{
							item.IsUSC = true;
						}
						if(item != null)
						{
							item.RefreshItem();
						}
					}
				}
			}
		}
		else
		{		
			if (m_inventoryItemDataList != null)
			{
				Transform[] children = m_gridEx.m_currentItems;
				
				if (children == null || children.Length == 0)
				{
					return;
				}
				
				for (int i = 0; i < m_inventoryItemDataList.Count; ++i)
				{
					if(children[i] != null)
					{
						StoreItem item = children[i].gameObject.GetComponent<StoreItem>();
						if(item != null && item.IsUSC)
						{
							item.IsUSC = false;
						}
						if(item != null)
						{
							item.RefreshItem();
						}
					}
				}
			}
		}
		UpdateCurrencyCounts ();
	}
	
	
	/// <summary>
	/// Hides all template copies; the tab handlers call this before RefreshItems activates only the
	/// rows it binds.
	/// </summary>
	private void SetItemDisplay()
	{

		
		for (int i = 0; i < s_numEntries; ++i)
		{
			m_items[i].gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Updates the currency counts.
    /// </summary>
    public void UpdateCurrencyCounts()
    {
		// Only slots 0 and 2 of m_currencyCounts are written. "{0:n0}" adds group separators and
		// drops decimals, e.g. 12345 becomes "12,345" under an en-US culture.
		m_currencyCounts[0].text = string.Format("{0:n0}",BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
		m_currencyCounts[2].text = string.Format("{0:n0}",BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(2));
	}

	/// <summary>
	/// Items the clicked.
	/// </summary>
	/// <param name="itemClicked">Item clicked.</param>
	public void ItemClicked(StoreItem itemClicked)
	{
		
		// Energy items can't be bought when full. Names containing "duels" compare PvP energy,
		// other energy names compare regular energy; e.g. CurrentEnergy 10 with m_numEnergy 10
		// shows the full dialog and returns before the blocker opens.
		if(itemClicked.storeItem.name.ToLower().Contains("energy"))
			{
			if((!itemClicked.storeItem.name.ToLower().Contains("duels") && BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy >= BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numEnergy)||
				(itemClicked.storeItem.name.ToLower().Contains("duels") && BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy >= BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numPVPEnergy))
			{
				CUIManager.Singleton.EnableDialog(itemClicked.storeItem.name, IdolLanguage.Get("sw.item.full"), IdolLanguage.Get("sw.item.ok"));
				return;
			}
		}
		
		// Opened before branching; the callback that ends each flow closes it.
		CWindowManager.Singleton.OpenWindow("ScreenBlocker");
		
		if (!Application.isEditor)
		{
			// IsUSC rows go to purchaseASCItem, which calls back PurchaseCallback; other rows open
			// a bank transaction through a coroutine that calls back ReceiveTransaction.
			if(itemClicked.IsUSC)
			{	
				CUIManager.Singleton.EnableWaitingDialog();
				SocialService.purchaseASCItem(itemClicked.storeItem, PurchaseCallback);
				m_localyticsItemClicked = itemClicked.storeItem;
			}
			else
			{
				StartCoroutine(BridafenGameFlow.Singleton.CR_NewTrans(itemClicked.storeItem, ReceiveTransaction));
			}
		}
		// Runs immediately, before any purchase callback arrives.
		Refresh ();
	}

	/// <summary>
	/// Receives the transaction.
	/// </summary>
	private void ReceiveTransaction(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		DebugConsole.Log("Trans Open - " + status.ToString());

		CUIManager.Singleton.DisableDialog();
		// On error the blocker closes. Otherwise only the first item of the transaction is priced.
		if (error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.terror"), string.Format(IdolLanguage.Get("sw.trans.msgerror"), error.description), IdolLanguage.Get("sw.trans.ok"));
			CWindowManager.Singleton.CloseWindow("ScreenBlocker");	
		}
		else
		{
			m_transaction = transaction;
			object[] objects = new object[2];
				
			// For example, price 50 with 30 premium coins shows the shortfall dialog with
			// arguments 30 and 50 and closes the blocker. "No" cancels the transaction and "Yes"
			// switches to the ASC tab.
			if(transaction.items[0].item.price > BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins)
			{
				objects[0] = BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins;
				objects[1] = transaction.items[0].item.price;
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.title"), string.Format(IdolLanguage.Get("sw.trans.msg1"), objects), IdolLanguage.Get("sw.trans.no"), IdolLanguage.Get("sw.trans.yes"), CancelPurchase, PurchaseMoreQubes, false);
					
				CWindowManager.Singleton.CloseWindow("ScreenBlocker");	
			}
			else
			{
				// Affordable case: the blocker stays open while the confirm dialog waits for Yes
				// (authorize) or No (reject).
				objects[0] = transaction.items[0].item.name;
				objects[1] = transaction.items[0].item.price;	
				CUIManager.Singleton.EnableDialog(string.Format(IdolLanguage.Get("sw.trans.titleP"), transaction.items[0].item.name), string.Format(IdolLanguage.Get("sw.trans.msg2"), objects), IdolLanguage.Get("sw.trans.no"), IdolLanguage.Get("sw.trans.yes"), RejectItemPurchase, ConfirmItemPurchase, false);
			}
		}
	}
	
	/// <summary>
	/// Cancels the purchase.
	/// </summary>
	private void CancelPurchase()
	{	
		BankDebit.cancelTransaction(m_transaction, ItemCancelled);
	}
	
	/// <summary>
	/// Purchases the more qubes.
	/// </summary>
	private void PurchaseMoreQubes()
	{
		USCTabClicked();
	}
	
	/// <summary>
	/// Confirms the item purchase.
	/// </summary>
	private void ConfirmItemPurchase(){
		
		BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes(
			"Store",
			"Confirmed Purchase",
			m_transaction.items[0].item.name.ToString());
		
		// Tags the analytics event before authorizing; TransactionAuthorizeCallback continues the
		// flow.
		BankDebit.authorizeTransaction(m_transaction, TransactionAuthorizeCallback);
	}
	
	/// <summary>
	/// Transactions the authorize callback.
	/// </summary>
	private void TransactionAuthorizeCallback(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		DebugConsole.Log("Authorization - " + status.ToString());
		// The error dialog depends only on error being non-null, separately from the status check
		// below.
		if (error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.terror"), string.Format(IdolLanguage.Get("sw.trans.msgerror"), error.description), IdolLanguage.Get("sw.trans.ok"));
		}
		// Success hands the transaction to the game-flow coroutine without closing the blocker
		// here; any other status closes it.
		if (status == SimpleAPIStatus.Success)
		{
			StartCoroutine(BridafenGameFlow.Singleton.CR_StartTrans(m_transaction));
		}
		else
		{
			CWindowManager.Singleton.CloseWindow("ScreenBlocker");	
		}
	}

	/// <summary>
	/// Rejects the item purchase.
	/// </summary>
	private void RejectItemPurchase(){
		
		BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes(
			"Store",
			"Rejected Purchase",
			m_transaction.items[0].item.name.ToString());
		
		// This waiting dialog is dismissed in ItemCancelled.
		CUIManager.Singleton.EnableWaitingDialog();
		BankDebit.cancelTransaction(m_transaction, ItemCancelled);
	}

	/// <summary>
	/// Items the cancelled.
	/// </summary>
	private void ItemCancelled(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		// Closes the blocker whatever the cancel result.
		CUIManager.Singleton.DisableDialog();
		DebugConsole.Log("Item Cancelled - " + status.ToString());
		if (error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.terror"), string.Format(IdolLanguage.Get("sw.trans.msgerror"), error.description), IdolLanguage.Get("sw.trans.ok"));
		}
		CWindowManager.Singleton.CloseWindow("ScreenBlocker");	
	}

    /// <summary>
    /// Purchases the callback.
    /// </summary>
    private void PurchaseCallback(CancelableAPIStatus status, Error error)
    {
		CUIManager.Singleton.DisableDialog();
		DebugConsole.Log("Purchase status - " + status.ToString());
		if (error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
			// Error text containing "auth" in any case offers a relogin; any other error shows the
			// generic message.
			if(error.description.ToLower().Contains("auth"))
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.relog.title"),IdolLanguage.Get("rw.relog.msg"), IdolLanguage.Get("rw.relog.button"), new OKPressedCallback(BridafenGameFlow.Singleton.Relogin));
			}
			else
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.terror"), string.Format(IdolLanguage.Get("sw.trans.msgerror"), error.description), IdolLanguage.Get("sw.trans.ok"));
			}
		}
		// These steps run whatever the status: balance refresh, rebinding and closing the blocker.
		// The status-specific dialog and analytics tag come after.
		SocialService.getCurrentBalance(CurrentBalanceCallback);
		RefreshItems();
		CWindowManager.Singleton.CloseWindow("ScreenBlocker");
		if (status == CancelableAPIStatus.Success)
		{
			// The OK button runs CheckFacebook after a successful purchase.
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.titleC"), IdolLanguage.Get("sw.trans.msg3"), IdolLanguage.Get("sw.trans.ok"), CheckFacebook);
			
			BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes(
				"Store", 
				"Gold Purchase Success", 
				m_localyticsItemClicked.name);
		}
		else if (status == CancelableAPIStatus.CancelableAPIStatusCancel)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.titleCan"), IdolLanguage.Get("sw.trans.msg4"), IdolLanguage.Get("sw.trans.ok"));
			
			BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes(
				"Store", 
				"Gold Purchase Fail", 
				m_localyticsItemClicked.name);
		}
    }

	/// <summary>
	/// Checks the facebook.
	/// </summary>
	public void CheckFacebook()
	{
        // Prompts only when Facebook is not logged in and the user's grade is below 2.
        if (!FB.IsLoggedIn && BridafenGlobalVariables.s_globalVariables.m_user.grade < 2)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.fbconntitle"), IdolLanguage.Get("sw.trans.fbconnmsg"), IdolLanguage.Get("sw.trans.cancel"), IdolLanguage.Get("sw.trans.connect"), CancelFB, ConnectToFacebook, false);
		}
	}
	
	/// <summary>
	/// Cancels the FB.
	/// </summary>
	public void CancelFB()
	{
		DebugConsole.Log("Cancel Clicked");
	}

	
	/// <summary>
	/// Connects to facebook.
	/// </summary>
	public void ConnectToFacebook()
	{
		DebugConsole.Log("Connecting to FB");
		// Keys and values are parallel lists holding one pair.
		List<string> keys = new List<string>();
		keys.Add("SOCIAL_ACCOUNT_TYPE");
		List<string> values = new List<string>();
		values.Add ("facebook");
		
		SocialService.syncSocialAccountWithParams(keys, values, FacebookSync);
	}
	
	/// <summary>
	/// Facebook the sync.
	/// </summary>
	private void FacebookSync(SimpleAPIStatus status, Error error, List<string> keys, List<string> values)
	{
		DebugConsole.Log("Facebook sync Status " + status.ToString());
		// A successful sync starts an FB login with an empty scope string; a failed sync logs out.
		if (status == SimpleAPIStatus.Success)
		{
			CUIManager.Singleton.EnableWaitingDialog();
			FB.Login(string.Empty, FBLoggedIn);
		}
		else
		{
			FB.Logout();
		}
	}
	
	/// <summary>
	/// Facebooks the logged in.
	/// </summary>
	private void FBLoggedIn(FBResult results)
	{	
		CUIManager.Singleton.DisableDialog();

		string error = "none";
		if (results.Error != null)
		{
			error = results.Error;
		}
		DebugConsole.Log("FB Login Status " + FB.IsLoggedIn.ToString() + "\nText " + results.Text + "\nError " + error);
		
		
		if (FB.IsLoggedIn)
		{
			// CheckFinished is assigned as the popup's m_disableDialogCheck; it returns false
			// while game flow is still processing Facebook data.
			BridafenGameFlow.Singleton.GetFBSelf();
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.sync.title"), IdolLanguage.Get("sw.sync.msg"), IdolLanguage.Get("siw.cb.ok"), FinishedWithFB);
			CUIManager.Singleton.m_popup.m_disableDialogCheck = CheckFinished;
		}
		else
		{
			DebugConsole.Log("Facebook is not logged in");
		}
	}

	/// <summary>
	/// Checks the finished.
	/// </summary>
	/// <returns><c>true</c>, if finished was checked, <c>false</c> otherwise.</returns>
	private bool CheckFinished() 
	{
		return !BridafenGameFlow.Singleton.IsProcessingFacebookData();
	}
	
	/// <summary>
	/// Finisheds the with F.
	/// </summary>
	public void FinishedWithFB()
	{
		DebugConsole.Log("Finished Message");
	}

    /// <summary>
    /// Gets the balance.
    /// </summary>
    public void GetBalance()
    {
        SocialService.getCurrentBalance(CurrentBalanceCallback);
    }

    /// <summary>
    /// Currents the balance callback.
    /// </summary>
    private void CurrentBalanceCallback(SimpleAPIStatus status, Error error, string currencyName, string currencyIcon, int balance)
    {
        DebugConsole.Log("Store Balance status - " + status.ToString());
        if (error != null)
        {
            DebugConsole.Log(" Error - " + error.description);
        }
        if (status == SimpleAPIStatus.Success)
        {
            DebugConsole.Log("Name " + currencyName + "\nIcon " + currencyIcon + "\nBal " + balance.ToString());
            // The premium coin count is overwritten only on success, but the labels refresh either
            // way.
            BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins = balance;
        }
        UpdateCurrencyCounts();
    }
	/// <summary>
	/// Items the tab clicked.
	/// </summary>
	public void ItemsTabClicked()
	{
		// The active tab's background becomes "ffON" and its collider is disabled, so it can't be
		// clicked again while shown.
		WebImageManager.Singleton.ClearList();
		m_itemsTab = true;
		m_scrollPanel.ResetPosition();
		SetItemDisplay();
		RefreshItems();
		m_itemsButtonBG.spriteName = "ffON";
		m_goldCubesButtonBG.spriteName = "ButtonBlue";
		m_itemsButton.enabled = false;
		m_goldCubeButton.enabled = true;
	}
	
	/// <summary>
	/// US the C tab clicked.
	/// </summary>
	public void USCTabClicked()
	{
		WebImageManager.Singleton.ClearList();
		// Also clears the open-to target and start index, so later Refresh and LateOpen calls
		// don't scroll to an inventory entry.
		m_itemToOpenTo = string.Empty;
		m_startIndex = -1;
		m_itemsTab = false;
		m_scrollPanel.ResetPosition();
		SetItemDisplay();
		RefreshItems();
		m_itemsButtonBG.spriteName = "ButtonBlue";
		m_goldCubesButtonBG.spriteName = "ffON";
		m_itemsButton.enabled = true;
		m_goldCubeButton.enabled = false;
	}
	
	/// <summary>
	/// Opens the recruiter window.
	/// </summary>
	public void OpenRecruiterWindow()
	{
		// Blocks input for half a second around closing the store and opening
		// "RecruiterWindowNew".
		CWindowManager.Singleton.BlockInput(0.5f);
		CloseWindow();
		CWindowManager.Singleton.OpenWindow("RecruiterWindowNew");
	}
	
	/// <summary>
	/// Closes the window.
	/// </summary>
	public override void CloseWindow()
	{
		base.CloseWindow();
		// Cleared so the next open starts without a target item.
		m_itemToOpenTo = string.Empty;
		m_startIndex = -1;
	}
	
	/// <summary>
	/// Close this instance.
	/// </summary>
	public override void Close()
	{
		DebugConsole.Log("Close Store");
		
		// Before base.Close, it unloads the web image of each row bound to an inventory entry and
		// clears that row's request and url. The inventory count is used whichever tab is shown.
		Transform[] children = m_gridEx.m_currentItems;

		if (children == null || children.Length == 0)
		{
			base.Close();
			return;
		}
		if (m_inventoryItemDataList != null)
		{
			for (int i = 0; i < m_inventoryItemDataList.Count; ++i)
			{
				if (children[i] != null)
				{
					StoreItem item = children[i].gameObject.GetComponent<StoreItem>();
					if(item != null)
					{
						DebugConsole.Log("Unload " + item.m_webImage.m_imageName);
						WebImageManager.Singleton.UnloadImage(item.m_webImage.m_imageName, true);
						item.m_webImage.m_webImageRequest = null;
						item.m_webImage.m_url = string.Empty;

					}
				}
			}
		}
		base.Close();
	}
	
	/// <summary>
	/// Back this instance.
	/// </summary>
	public override void Back()
	{
		CloseWindow();
	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset()
	{
		// Resets the scroll position and rewrites the currency labels.
		base.Reset();
        m_scrollPanel.ResetPosition();
		UpdateCurrencyCounts();
	}
}
