using UnityEngine;
using System.Collections.Generic;
using Mobage;


/// <summary>
/// This class displays the recruiter items, both from the recruiter table and from the store inventory.
/// </summary>

public class RecruiterWindow : CModalWindow
{	
	/// <summary>
	/// Template entry. Initialize hides it and clones s_numEntries copies under the same parent, so
	/// the template itself is never shown.
	/// </summary>
	public RecruiterItem m_item;
	public UIScrollView m_scrollPanel;
	public UIGridExtended m_gridEx;
	public UIButton[]		m_tutorialDisableButtons;
	public UIButton			m_backButton;
	
	public static RecruiterWindow s_recruiterWindow;

	public UILabel[]		m_currencyCounts;

	public Texture2D	m_loadingImage;

	/// <summary>
	/// Sized by s_numEntries (13). The constant is declared below but can still be used in this
	/// field initializer.
	/// </summary>
	protected RecruiterItem[]	m_items = new RecruiterItem[s_numEntries];
	
	protected const int s_numEntries = 13;
	
	private List<DatabaseObject>		m_recruiterObjList;
	/// <summary>
	/// Table rows are added first by AddItems, then store items by GotGachaItems. Index i of this
	/// list is bound to grid child i in RefreshItems, LoadImage and Close.
	/// </summary>
	private List<RecruiterLoot>			m_recruiterList = new List<RecruiterLoot>();
	
	private List<GameObject>	m_activeList = new List<GameObject>();
	private UIWebImage			m_lastWebImage;
	private bool				m_newHero;
	/// <summary>
	/// OnOpen sets this false, and only GotGachaItems or CR_FakeGetItems set it true. Until then
	/// CloseWindow and Back do nothing.
	/// </summary>
	private bool				m_canExit;
		
	private bool		m_initialized;
	
	public	bool		m_imagesLoaded;
	
	Transaction				m_transaction;

	/// <summary>
	/// AddItems leaves entries with this ID out of the list. AddDisabledTurialButtons gives it to
	/// one entry for the tutorial, and RestoreAfterTutorial swaps it back.
	/// </summary>
	private const string c_tutorialGachaId = "9999";
	private string m_cachedTutorialGachaId;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{
		base.Start();
		Initialize();
	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		m_scrollPanel.ResetPosition();
	}
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		// Whichever instance ran Awake last is the one referenced here.
		s_recruiterWindow = this;
		
		// Awake and Start both call Initialize. The m_initialized flag makes the second call do
		// nothing.
		if( m_initialized == false)
		{
			Initialize();
		}
		
		// Visible grid items are rebound to list data while dragging and when a drag ends.
		m_gridEx.onDragFinished += RefreshItems;
		m_gridEx.onDragging += RefreshItems;
	}

	/// <summary>
	/// Add disabled button to the tutorial so it can be re-enabled after the tutorial is done.
	/// </summary>
	public void AddDisabledTurialButtons(List<MonoBehaviour> toDisable)
	{
		// Only the first kSummonCube entry takes the tutorial ID and keeps its button. Every other
		// entry has its button disabled, and every entry has dragging disabled.
		bool hasConvertedPass = false;

		for (int i = 0; i < m_items.Length; ++i)
		{
			if (m_items[i].recruiterItem == null)
			{
				// If we're out of recruiters, we can stop
				break;
			}

			// WARNING!!
			// The tutorial requires the player to use convert one pass in the tutorial, so we temporarily switch a free recruit pass
			// with that ID, so we can use that.
			if (!hasConvertedPass
				&& m_items[i].recruiterItem.m_costType == RecruiterLoot.RecruiterCostType.kSummonCube)
			{
				hasConvertedPass = true;
				// The real ID is cached so RestoreAfterTutorial can put it back.
				m_cachedTutorialGachaId = m_items[i].recruiterItem.ID;
				m_items[i].recruiterItem.ID = c_tutorialGachaId;
			}
			else
			{
				var script = m_items[i].GetComponent<UIButton>();
				script.enabled = false;
				toDisable.Add(script);
			}

			var drag = m_items[i].GetComponent<UIDragScrollView>();
			drag.enabled = false;
			toDisable.Add(drag);
		}

		for (int i = 0; i < m_tutorialDisableButtons.Length; ++i)
		{
			m_tutorialDisableButtons[i].enabled = false;
			toDisable.Add(m_tutorialDisableButtons[i]);
		}

		// The grid's last child is disabled as well, both for dragging and as a button.
		var lastChild = m_gridEx.LastChild.GetComponent<UIDragScrollView>();
		lastChild.enabled = false;
		toDisable.Add(lastChild);

		var lastChildButton = m_gridEx.LastChild.GetComponent<UIButton>();
		lastChildButton.enabled = false;
		toDisable.Add(lastChildButton);
	
		// The scroll panel is disabled half a second later, not at once.
		StartCoroutine(CR_LateStart());
	}

	/// <summary>
	/// Restores the after tutorial.
	/// </summary>
	public void RestoreAfterTutorial()
	{
		m_scrollPanel.enabled = true;
		// Looks through the table for the kSummonCube row carrying the tutorial ID. Only the first
		// match gets the cached ID back.
		m_recruiterObjList = StaticDatatableManager.Singleton.GetTable( "RecruiterTable" );
		for ( int i = 0; i < m_recruiterObjList.Count; i++ )
		{
			var recruiterItem = (RecruiterLoot)(m_recruiterObjList[i]);
			if (recruiterItem.m_costType == RecruiterLoot.RecruiterCostType.kSummonCube
			&& recruiterItem.ID == c_tutorialGachaId)
			{
				recruiterItem.ID = m_cachedTutorialGachaId;
				break;
			}
		}
	}
	
	/// <summary>
	/// Lates the start.
	/// </summary>
	/// <returns>The start.</returns>
	private System.Collections.IEnumerator CR_LateStart()
	{
		yield return new WaitForSeconds(0.5f);
		m_scrollPanel.enabled = false;
	}

	/// <summary>
	/// Gives the basic gacha button.
	/// </summary>
	/// <returns>The basic gacha button.</returns>
    public UIButton GiveMeBasicGachaButton()
	{
		return null;
	}
	
	/// <summary>
	/// Clears out the current recruiter items, adds the table items and requests the gacha data.
	/// </summary>
	public void Refresh()
	{
		m_recruiterList.Clear();
		AddItems();
		
		// Store items arrive later through GotGachaItems, or through CR_FakeGetItems in the
		// editor. They are appended after the table rows.
		GetGachaData();
	}

	/// <summary>
	/// Loads the image.
	/// </summary>
	private void LoadImage()
	{
		// Set the loading dialog.
		CUIManager.Singleton.EnableWaitingDialog();

		// Get the currently visible items.
		UnityEngine.Transform[] items;
		// The waiting dialog stays up until CR_WaitForImage sees every image loaded. With no grid
		// items it is removed at once.
		items = m_gridEx.m_currentItems;
		
		// Clear out active list.
		m_activeList.Clear();
		
		// See if the items exist.
		if (items == null || items.Length == 0)
		{
			CUIManager.Singleton.DisableDialog();
			return;
		}
		
		// Cycle through the items, setting up the object data.
		for (int i = 0; i < m_recruiterList.Count; i++)
		{
			if (items[i] != null)
			{
				var recruiterItem = items[i].gameObject.GetComponent<RecruiterItem>();
				if (recruiterItem != null)
				{
					if(recruiterItem.recruiterItem != m_recruiterList[i])
					{
						recruiterItem.recruiterItem = m_recruiterList[i];
					}
					
					// Items stay hidden while their images load. RefreshItems makes them active
					// again after LastLoaded.
					recruiterItem.gameObject.SetActive(false);
					m_activeList.Add(recruiterItem.gameObject);
					recruiterItem.m_webImage.m_loadedCallback = null;
					m_lastWebImage = recruiterItem.m_webImage;
				}
			}
		}

		StartCoroutine(CR_WaitForImage());
	}
	
	/// <summary>
	/// Waits until all active images are loaded.
	/// </summary>
	private System.Collections.IEnumerator CR_WaitForImage()
	{
		// Waits one frame before the first check.
		yield return null;
		
		RecruiterItem ri = null;
		bool m_allLoaded = false;
		
		// Checks once per frame until every item in m_activeList reports m_loaded. An empty list
		// passes on the first check.
		while(m_allLoaded == false)
		{
			m_allLoaded = true;
			for(int i=0; i<m_activeList.Count; i++)
			{
				ri = m_activeList[i].gameObject.GetComponent<RecruiterItem>();
				m_allLoaded &= ri.m_webImage.m_loaded;
			}
			
			yield return null;
		}
		
		m_imagesLoaded = true;
		CUIManager.Singleton.DisableDialog();
		LastLoaded ();	
	}
	
	/// <summary>
	/// Closes the window. Overrides the CModal Close, because we need to wait for the images to load.
	/// </summary>
	public override void CloseWindow()
	{
		// Close requests are ignored until the gacha data request has answered.
		if( m_canExit )
		{
			base.CloseWindow();
		}
	}
	
	/// <summary>
	/// Closes this instance. It unloads the unused assets.
	/// </summary>
	public override void Close()
	{
		DebugConsole.Log ("Close Recruiter");
		
		// Clear dialog with disable.
		CUIManager.Singleton.DisableDialog();
		
		// Get the currently visible items.
		UnityEngine.Transform[] items;
		items = m_gridEx.m_currentItems;
		
		// See if the items exist.
		if (items == null || items.Length == 0)
		{
			// With no grid items, an array of nulls of the same length makes the loop below skip
			// every entry.
			items = new UnityEngine.Transform[m_recruiterList.Count];
		}

		// Cycle through the items, clearing the object data.
		for (int i = 0; i < m_recruiterList.Count; i++)
		{
			if (items[i] != null)
			{
				var recruiterItem = items[i].gameObject.GetComponent<RecruiterItem>();
				if (recruiterItem != null)
				{
					DebugConsole.Log ("Unload " + recruiterItem.m_webImage.m_imageName);
					// The image request, URL and bound loot are cleared so the next OnOpen loads
					// them again.
					WebImageManager.Singleton.UnloadImage(recruiterItem.m_webImage.m_imageName, false);
					recruiterItem.m_webImage.m_webImageRequest = null;
					recruiterItem.m_webImage.m_url = string.Empty;
					recruiterItem.recruiterItem = null;
					recruiterItem.gameObject.SetActive(false);
				}
			}
		}
		
		// Runs after the per-image unloads so the released textures can be freed.
		Resources.UnloadUnusedAssets();
		base.Close();
		
		// m_newHero is set by ShowLoot or by a successful authorization. AutoCamp runs once, then
		// the flag is reset.
		if(m_newHero)
		{
			BridafenGameBoard.s_gameBoard.AutoCamp();
		}
		m_newHero = false;
		
		BridafenGameBoard.s_gameBoard.UpdateAlertIcons();
	}
			
	/// <summary>
	/// Initialize this instance. Create all store items as game objects and position it.
	/// </summary>
	public virtual void Initialize()
	{
		if( m_initialized == false)
		{
			m_item.gameObject.SetActive(false );
			
			for( int i = 0; i < s_numEntries; i++)
			{
				GameObject obj = (GameObject)Instantiate(m_item.gameObject);
				// The index is zero-padded to four digits, for example Entry0007.
				obj.name = "Entry" + i.ToString("0000");
				m_items[i] = obj.GetComponent<RecruiterItem>();
				m_items[i].m_index = i;
				obj.transform.parent = m_item.gameObject.transform.parent;
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				m_items[i].Initialize();
			}
			
			m_initialized = true;
			StartCoroutine(LateStart(true) );
		}
	}

	/// <summary>
	/// Runs one frame later. The holder's local position is rounded to whole units, for example
	/// (12.4, -3.6, 0) becomes (12, -4, 0).
	/// </summary>
	protected System.Collections.IEnumerator LateStart(bool sort)
	{
		yield return null;
		m_panel.Refresh();

		// Round the position of the holder.
		Vector3 pos = this.transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		this.transform.localPosition = pos;
	}

	/// <summary>
	/// Refreshs the items by sending the data to the existing store items.
	/// </summary>
	protected virtual void RefreshItems()
	{
		// Get the currently visible items.
		UnityEngine.Transform[] items;
		items = m_gridEx.m_currentItems;
		
		// See if the items exist.
		if (items == null || items.Length == 0)
		{
			return;
		}
		
		// Cycle through the items, setting up the object data.
		for (int i = 0; i < m_recruiterList.Count; i++)
		{
			if (items[i] != null)
			{
				var recruiterItem = items[i].gameObject.GetComponent<RecruiterItem>();
				if (recruiterItem != null)
				{
					if(recruiterItem.recruiterItem != m_recruiterList[i])
					{
						recruiterItem.recruiterItem = m_recruiterList[i];
					}
					
					recruiterItem.gameObject.SetActive(true);
				}
			}
		}
		UpdateCurrencyCounts();
	}
	
	/// <summary>
	/// Forces each existing store item to refresh its display.
	/// </summary>
	protected virtual void ForceRefreshItems()
	{
		// Get the currently visible items.
		UnityEngine.Transform[] items;
		items = m_gridEx.m_currentItems;
		
		// See if the items exist.
		if (items == null || items.Length == 0)
		{
			return;
		}
		
		// Cycle through the items, refreshing them.
		for (int i = 0; i < m_recruiterList.Count; i++)
		{
			if (items[i] != null)
			{
				var recruiterItem = items[i].gameObject.GetComponent<RecruiterItem>();
				if (recruiterItem != null)
				{
					recruiterItem.RefreshItem();
				}
			}
		}
		UpdateCurrencyCounts();
	}
	
	/// <summary>
	/// Lasts the loaded and resets the positions.
	/// </summary>
	private void LastLoaded()
	{
		DebugConsole.Log("Last Loaded");
		
		CUIManager.Singleton.DisableDialog();
		// Data is bound and items activated first, then each item redraws, and only then are the
		// grid and scroll reset.
		RefreshItems();
		ForceRefreshItems();
		m_gridEx.Reposition();
		m_scrollPanel.ResetPosition();
	}
	
	/// <summary>
	/// Sets the item display.
	/// </summary>
	private void SetItemDisplay()
	{
		for( int i = 0; i < s_numEntries; i++)
		{
			m_items[i].gameObject.SetActive( false );
		}
	}

	public void UpdateCurrencyCounts()
	{
		// Slot 0 is summon, 1 is social, 2 is premium. The n0 format adds group separators and
		// drops decimals, for example 12345 becomes "12,345" under an English culture.
		m_currencyCounts[0].text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kSummon));
		m_currencyCounts[1].text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kSocial));
		m_currencyCounts[2].text = string.Format("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kPremium));
	}
	
	/// <summary>
	/// Called when the window opens.
	/// </summary>
	public override void OnOpen()
	{
		m_imagesLoaded = false;
		base.OnOpen();
		
		Initialize();
		
		Refresh();
		// For now this counts table rows only. GotGachaItems sets it again once store items are
		// added.
		m_gridEx.currentNumChildren = m_recruiterList.Count;
		StartCoroutine(LateStart(true) );
		
		BridafenGlobalVariables.s_globalVariables.m_showRecruiterAlert = false;
		
		m_newHero = false;
		
		UpdateCurrencyCounts();
		
		m_canExit = false;
	}

	public void GachaClicked(RecruiterLoot item)
	{		
		// At tutorial step 5 the affordability checks are skipped. Only a premium shortfall offers
		// a way to the store.
		if(BridafenGlobalVariables.s_globalVariables.TutorialStep != 5)
		{
		// If player doesn't have enough to do it...
		if(item.m_costType == RecruiterLoot.RecruiterCostType.kSocialCube && BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kSocial) < item.m_cost)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.title"), IdolLanguage.Get("rw.click.msg1"), IdolLanguage.Get("rw.ok"));
			return;
		}
		else if(item.m_costType == RecruiterLoot.RecruiterCostType.kSummonCube && BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kSummon) < item.m_cost)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.title"), IdolLanguage.Get("rw.click.msg3"), IdolLanguage.Get("rw.ok"));
			return;
		}
		else if(item.m_costType == RecruiterLoot.RecruiterCostType.kGoldCube && BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kPremium) < item.m_cost)
		{
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.title"), IdolLanguage.Get("rw.click.msg2"), IdolLanguage.Get("rw.ok"), IdolLanguage.Get("rw.click.store"), null, OpenStore, false, null);
			return;
		}
		}

		// Table rows have no itemData and are claimed directly. Store items go through a bank
		// transaction.
		if(item.itemData == null)
		{
			// Use claim when the item is the basic chest.
			StartCoroutine(BridafenGameFlow.Singleton.CR_ClaimRecruiter(item, ShowLoot));
		}
		else
		{
			StartTransaction(item);
		}
	}
	
	/// <summary>
	/// Start the transaction.
	/// </summary>
	/// <param name="itemClicked">Item clicked.</param>
	public void StartTransaction(RecruiterLoot itemClicked)
	{
		// In the editor no transaction is started. Only the items are refreshed.
		if(! Application.isEditor)
		{
		StartCoroutine(BridafenGameFlow.Singleton.CR_NewTrans(itemClicked.itemData, ReceiveTransaction) );
		}
		RefreshItems();
	}
	
	/// <summary>
	/// Receives the transaction.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	/// <param name="transaction">Transaction.</param>
	private void ReceiveTransaction(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		DebugConsole.Log("Trans Open - " + status.ToString());
		if(error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
		}
		
		if(status == SimpleAPIStatus.SimpleAPIStatusSuccess)
		{			
			m_transaction = transaction;
			
			// Only the first transaction item's price is compared, and it is checked against the
			// locally cached premium balance. Yes opens the store; No cancels the transaction.
			if(transaction.items[0].item.price > BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins)
			{
				object[] vals = new object[2];
				vals[0] = BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins;
				vals[1] = transaction.items[0].item.price;
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.trans.insuff"),
					                                  string.Format(IdolLanguage.Get("rw.trans.msg1"), vals), IdolLanguage.Get("rw.no"), IdolLanguage.Get("rw.yes"), CancelPurchase, PurchaseMoreQubes, false, null);
			}
			else
			{
				object[] vals = new object[2];
				vals[0] = transaction.items[0].item.name;
				vals[1] = transaction.items[0].item.price;
				CUIManager.Singleton.EnableDialog(string.Format(IdolLanguage.Get("rw.trans.purchase"), transaction.items[0].item.name),
					                                  string.Format(IdolLanguage.Get("rw.trans.msg2"), vals), IdolLanguage.Get("rw.no"), IdolLanguage.Get("rw.yes"), RejectItemPurchase, ConfirmItemPurchase, false, null);
			}
		}
	}
	
	/// <summary>
	/// Cancels the purchase.
	/// </summary>
	private void CancelPurchase()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		BankDebit.cancelTransaction(m_transaction, ItemCancelled);
	}

	/// <summary>
	/// Purchases the more qubes.
	/// </summary>
	private void PurchaseMoreQubes()
	{
		OpenStore();
	}
	
	/// <summary>
	/// Confirms the item purchase.
	/// </summary>
	private void ConfirmItemPurchase()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		BankDebit.authorizeTransaction(m_transaction, TransactionAuthorizeCallback);
	}
	
	/// <summary>
	/// Transactions the authorize callback.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	/// <param name="transaction">Transaction.</param>
	private void TransactionAuthorizeCallback(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		DebugConsole.Log("Authorization - " + status.ToString());
		if(error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
		}
		
		CUIManager.Singleton.DisableDialog();
		
		// m_newHero is set only when authorization succeeds. The balance is refreshed after
		// CR_StartTrans, whatever its success flag.
		if(status == SimpleAPIStatus.SimpleAPIStatusSuccess)
		{
			StartCoroutine( BridafenGameFlow.Singleton.CR_StartTrans(m_transaction, TransactionCompleteCB) );
			m_newHero = true;
		}
	}
	
	/// <summary>
	/// Transactions the complete cb.
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	private void TransactionCompleteCB(bool success)
	{
		SocialService.getCurrentBalance(CurrentBalanceCallback);
	}
	
	/// <summary>
	/// Rejects the item purchase.
	/// </summary>
	private void RejectItemPurchase()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		BankDebit.cancelTransaction(m_transaction, ItemCancelled);
	}
	
	/// <summary>
	/// Items the cancelled.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	/// <param name="transaction">Transaction.</param>
	private void ItemCancelled(SimpleAPIStatus status, Error error, Transaction transaction)
	{
		DebugConsole.Log("Item Cancelled - " + status.ToString());
		if(error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
		}
		
		CUIManager.Singleton.DisableDialog();
	}
	
	/// <summary>
	/// Purchases the callback.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	private void PurchaseCallback(CancelableAPIStatus status, Error error)
	{
		DebugConsole.Log("Purchase status - " + status.ToString());
		if(error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
		}

		SocialService.getCurrentBalance(CurrentBalanceCallback);
		
		RefreshItems();
		CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.trans.titleC"), IdolLanguage.Get("sw.trans.msg3"), IdolLanguage.Get("sw.trans.ok"));
	}
	
	/// <summary>
	/// Currents the balance callback.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	/// <param name="currencyName">Currency name.</param>
	/// <param name="currencyIcon">Currency icon.</param>
	/// <param name="balance">Balance.</param>
	private void CurrentBalanceCallback(SimpleAPIStatus status, Error error, string currencyName, string currencyIcon, int balance)
	{
		DebugConsole.Log("Recruiter Balance status - " + status.ToString());
		if(error != null)
		{
			DebugConsole.Log(" Error - " + error.description);
		}
		
		if(status == SimpleAPIStatus.SimpleAPIStatusSuccess)
		{
			DebugConsole.Log ("Name " + currencyName + "\nIcon " + currencyIcon + "\nBal " + balance.ToString());
			// Only the premium coin balance comes from this call. The counts are redrawn even on
			// failure.
			BridafenGlobalVariables.s_globalVariables.Player.m_premiumCoins = balance;
		}
		UpdateCurrencyCounts();
	}

	/// <summary>
	/// Opens the store.
	/// </summary>
	public	void OpenStore()
	{
		CWindowManager.Singleton.BlockInput(0.5f);
		CloseWindow();
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}

	/// <summary>
	/// Opens the store to gold.
	/// </summary>
	public	void OpenStoreToGold()
	{
		CloseWindow();
		StoreWindow storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
		storeWindow.DisplayItems = false;
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}

	/// <summary>
	/// Opens the store to items.
	/// </summary>
	public	void OpenStoreToItems()
	{
		CloseWindow();
		StoreWindow storeWindow = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
		storeWindow.DisplayItems = true;
		storeWindow.m_itemToOpenTo = "blue";
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}
	
	/// <summary>
	/// Golds the clicked.
	/// </summary>
	/// <param name="item">Item.</param>
	public 	void GoldClicked(RecruiterLoot item)
	{
	}
	
	/// <summary>
	/// Shows the loot.
	/// </summary>
	public 	void ShowLoot()
	{
		RefreshItems();
		RewardPopup chestLoot = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
		chestLoot.m_levelRewards = false;
		CWindowManager.Singleton.OpenWindow("RewardsPopup");
		
		m_newHero = true;
	}

	/// <summary>
	/// Gets the gacha data.
	/// </summary>
	public void GetGachaData()
	{
		// The editor skips the bank call and simulates a one-second wait.
		if(! Application.isEditor)
		{
			DebugConsole.Log("GetGacha");
			CUIManager.Singleton.EnableWaitingDialog();
			List<string> mitems = BridafenGlobalVariables.s_globalVariables.m_gachaList;
			BankInventory.getItemsForIds(mitems, GotGachaItems);
		}
		else
		{
			StartCoroutine(CR_FakeGetItems() );
		}
	}
	
	// Fake getting the gacha items for testing in editor
	private System.Collections.IEnumerator CR_FakeGetItems()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		
		yield return new WaitForSeconds(1f);
		
		LoadImage();
		m_scrollPanel.ResetPosition();
		
		m_canExit = true;
	}
	
	/// <summary>
	/// Adds the items.
	/// </summary>
	private void AddItems()
	{
		m_recruiterObjList = StaticDatatableManager.Singleton.GetTable( "RecruiterTable" );
		RecruiterLoot recruiterItem = null;
		
		for( int i = 0; i < m_recruiterObjList.Count; i++ )
		{
			recruiterItem = (RecruiterLoot)(m_recruiterObjList[i]);
			// The tutorial entry is still logged but never shown.
			if (!recruiterItem.ID.Equals(c_tutorialGachaId))
			{
				m_recruiterList.Add( (RecruiterLoot)(m_recruiterObjList[i]) );
			}
			
			DebugConsole.Log( "\nName - " + recruiterItem.m_title + 
					 "\nPrice " + recruiterItem.m_cost + 
					 "\nID ?" + 
					 "\nLong Descr " + recruiterItem.m_description +
					 "\nImage " + recruiterItem.m_imageName +
					 "\ncurrency " + recruiterItem.m_costType);
		}
		
	}
	
	/// <summary>
	/// Gots the gacha items.
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="error">Error.</param>
	/// <param name="items">Items.</param>
	public  void GotGachaItems(SimpleAPIStatus status, Error error, List<ItemData> items)
	{
		CUIManager.Singleton.DisableDialog();
		
		DebugConsole.Log ("Inventory status " + status.ToString());
		if (status == SimpleAPIStatus.SimpleAPIStatusError)
		{
			DebugConsole.Log ("Error - " + error.description);
			
			// An error description containing "auth" (case-insensitive) offers a relogin. Any
			// other error shows a connection dialog that closes the window.
			if(error.description.ToLower().Contains("auth"))
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.relog.title"), IdolLanguage.Get("rw.relog.msg"), IdolLanguage.Get("rw.relog.button"), BridafenGameFlow.Singleton.Relogin);
			}
			else
			{
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("rw.conn.title"), IdolLanguage.Get("rw.conn.msg"), IdolLanguage.Get("rw.ok"), CloseRecruiter);
			}
		}
		else if (status == SimpleAPIStatus.SimpleAPIStatusSuccess)
		{
			foreach(ItemData item in items)
			{
					DebugConsole.Log( "\nName - " + item.name + 
					          "\nPrice " + item.price + 
					          "\nID " + item.itemId + 
					          "\nLong Descr " + item.longDescription +
					          "\nOrig price Label " + item.originPriceLabel +
					          "\nOrig CurrencyLabel " + item.originCurrencyLabel + 
					          "\nOrig Price " + item.originPrice + 
					          "\nImage " + item.imageUrl + 
					          "\ncurrency " + item.currency + "\nitem4Cash " + item.itemForCash + "\ncurrency " + item.currency);
				RecruiterLoot recruiterItem = new RecruiterLoot();
				recruiterItem.itemData = item;
				m_recruiterList.Add( recruiterItem );
			}
			// The count now covers table rows plus store items.
			m_gridEx.currentNumChildren = m_recruiterList.Count;
			m_gridEx.Reposition();
			LoadImage();
			m_scrollPanel.ResetPosition();
		}
		
		// Set for any status, so the window can be closed even after an error.
		m_canExit = true;
	}

	public override void Back ()
	{
		if( m_backButton.enabled == true)
		{
			// All three must hold to go back: the back button is enabled, the tutorial does not
			// have control, and the gacha data has answered.
			if(TutorialWindow.s_tutorialWindow == null || TutorialWindow.s_tutorialWindow.HasControl() == false)
			{
				if(m_canExit)
				{
					base.Back ();
				}
			}
		}
	}

	/// <summary>
	/// Closes the recruiter.
	/// </summary>
	public void CloseRecruiter()
	{
		CloseWindow();
	}
}
