/*
 * Shows the player's social lists (allies, invitations, search results, Facebook invites and
 * referrals) and rebuilds the whole view from m_socialState inside Sort. The tab handlers set the
 * state and then call Sort. Server actions run as coroutines on BridafenGameFlow, and their
 * callbacks call Sort again so the view reflects the result. ItemDelete stores the chosen entry in
 * m_currentItem for ConfirmDelete to read once the dialog is confirmed. UseSocial assigns the
 * chosen hero and then either loads a board or starts a battle. Close hands m_openOnStart and
 * m_defaultStart to the game board.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class SocialInventoryWindow : InventoryWindow {
	public static SocialInventoryWindow s_socialInventoryWindow;

	/// <summary>
	/// Sort uses the integer value of each state as an index into m_buttonBGs, so this order must
	/// match the order of the tab backgrounds; for example, kSearch (2) highlights m_buttonBGs[2].
	/// </summary>
	public enum SocialWindowState {
		kSelect = 0,
		kInvitation,
		kSearch,
		kFacebook,
		kUse, 
		kReferral
	};

	/// <summary>
	/// Sort, ItemDelete, ConfirmDelete and ItemAccept all branch on this value, so changing it
	/// without calling Sort leaves the UI out of step.
	/// </summary>
	public SocialWindowState m_socialState = SocialWindowState.kSelect;
	/// <summary>
	/// Set by ItemDelete and read later by ConfirmDelete; a second ItemDelete before confirming
	/// replaces the pending entry.
	/// </summary>
	public CSocialItem m_currentItem;
	public GameObject m_topbuttons, m_searchBar, m_supportRight, m_optionBar, m_invitationBar, m_facebookBar, m_buttonBricks, m_notificaiton;
	public UISprite[] m_buttonBGs;
	public UILabel m_noItem;
	public UIButton m_acceptAllButton, m_rejectAllButton;
	public GameObject m_backButton;
	public FBFriendsListUI m_fbList;
	public UILabel m_fbInviteDesc, m_fbReferralDesc;
	public GameObject m_fbInvitePopup;
	public GameObject m_allyCountObj;
	public UILabel m_windowName;
	public UILabel m_numFriends;
	public UIInput m_searchInput;
	/// <summary>
	/// Close copies this flag and m_defaultStart onto the game board; OnOpen resets this one to
	/// false and sets m_defaultStart to true.
	/// </summary>
	public bool m_openOnStart = false;
	public bool m_defaultStart = false;
	/// <summary>
	/// Chooses the branch in UseSocial: when true a new board is loaded, otherwise a battle starts
	/// on the current board.
	/// </summary>
	[HideInInspector]
	public bool m_loadBoard = false;

	public override void Awake() {
		base.Awake();
		// Each Awake overwrites this static reference, so it points at whichever instance woke
		// last.
		s_socialInventoryWindow = this;
		m_loadData = new HeroAssetManager.HeroLoadData();
		m_inventoryWindowMode = InventoryWindowMode.kInactive;
		// Guarded so that Initialize runs only once, even if the base class already initialized.
		if(!m_initialized)
			Initialize();
	}

	public override void Start() {
		base.Start();
		// -1 means no hero definition is selected; UnselectSocial restores the same value.
		m_loadData.m_defId = -1;
	}

	/// <summary>
	/// Rebuilds the whole window for the current state: shows or hides bars, sets the title and
	/// empty-list text keys, highlights the active tab, gathers the list for the state, drops the
	/// player's own entry and duplicates, then refreshes the slide display.
	/// </summary>
	public override void Sort() {
		List<CSocialItem> friendList = null, suggestedFriendsList = null;

		// Shows current allies over capacity, e.g. "12 / 30".
		m_numFriends.text = BridafenGlobalVariables.s_globalVariables.Player.CurrentNumFriends+" / "+BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numFriends;

		m_searchBar.SetActive(m_socialState == SocialWindowState.kSearch);
		m_topbuttons.SetActive(m_socialState == SocialWindowState.kSelect || m_socialState == SocialWindowState.kUse);
		m_invitationBar.SetActive(m_socialState == SocialWindowState.kInvitation);
		m_supportRight.SetActive(m_socialState == SocialWindowState.kUse || m_socialState == SocialWindowState.kReferral);
		m_optionBar.SetActive(m_socialState != SocialWindowState.kUse && m_socialState != SocialWindowState.kReferral);
		// Both the notification badge and the social camp building alert are on only when the
		// invitation list exists and is non-empty.
		m_notificaiton.SetActive(BridafenGlobalVariables.s_globalVariables.Player.Invitations != null && BridafenGlobalVariables.s_globalVariables.Player.Invitations.Count > 0);
		BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kSocialCamp, BridafenGlobalVariables.s_globalVariables.Player.Invitations != null && BridafenGlobalVariables.s_globalVariables.Player.Invitations.Count > 0);
		// The back button is hidden only during a battle, unless the player is in a live event.
		m_backButton.SetActive(BridafenGameBoard.s_gameBoard.m_gamePortion != GamePortion.kInBattle || BridafenGlobalVariables.s_globalVariables.m_inLiveEvent);
		// The Facebook list covers the Facebook and referral states, plus search while the input
		// is empty or still shows its placeholder; the next line shows the slide display only when
		// this list is hidden.
		m_fbList.gameObject.SetActive(m_socialState == SocialWindowState.kFacebook || (m_socialState == SocialWindowState.kSearch && (m_searchInput.text == string.Empty || m_searchInput.text == "Search...")) || m_socialState == SocialWindowState.kReferral);
		m_slideDisplay.gameObject.SetActive(!m_fbList.gameObject.activeSelf);
		m_buttonBricks.SetActive(m_socialState != SocialWindowState.kFacebook && m_socialState != SocialWindowState.kReferral);
		m_facebookBar.SetActive(m_socialState == SocialWindowState.kFacebook || m_socialState == SocialWindowState.kReferral);
		m_fbInviteDesc.gameObject.SetActive(m_socialState == SocialWindowState.kFacebook);
		m_fbReferralDesc.gameObject.SetActive(m_socialState == SocialWindowState.kReferral);
		m_allyCountObj.gameObject.SetActive(m_socialState != SocialWindowState.kReferral);

		// always close the facebook popup at the beginning, the popup will be reopened when needed
		m_fbInvitePopup.SetActive(false);

		switch(m_socialState) {
			case SocialWindowState.kInvitation:
				m_windowName.textKey = "siw.sort.invite";
				m_noItem.textKey = "siw.sort.noinv";
				break;
			case SocialWindowState.kSearch:
				m_windowName.textKey = "siw.sort.search";
				m_noItem.textKey = "siw.sort.noresult";
				break;
			case SocialWindowState.kSelect:
				m_windowName.textKey = "siw.sort.select";
				m_noItem.textKey = "siw.sort.noallies";
				break;
			case SocialWindowState.kUse:
				m_windowName.textKey = "siw.sort.use";
				m_noItem.textKey = "siw.sort.noallies";
				break;
			case SocialWindowState.kFacebook:
				m_windowName.textKey = "siw.sort.facebook";
				m_noItem.textKey = "siw.sort.nofb";
				break;
			case SocialWindowState.kReferral:
				Debug.Log("Referral state");
				m_windowName.textKey = "siw.sort.facebook";
				m_noItem.textKey = "SHOULD NOT GET HERE OR SEE THIS MESSAGE!";
				break;
		}
		int ii = 0;
		// If the state's index is beyond the array length, no background gets the highlighted
		// sprite.
		for(ii = 0; ii < m_buttonBGs.Length; ii++) {
			if(ii == (int)m_socialState) {
				m_buttonBGs[ii].spriteName = "ffON";
			} else {
				m_buttonBGs[ii].spriteName = "ButtonBlue";
			}
		}

		if(m_sortButtons != null) {
			m_sortButtons.SetActive(m_socialState == SocialWindowState.kSelect);
		}

		// Facebook, referral and empty-search states leave friendList null because their content
		// is built in m_fbList instead.
		switch(m_socialState) {
			case SocialWindowState.kSelect:
				friendList = BridafenGlobalVariables.s_globalVariables.Player.m_friends;
				break;
			case SocialWindowState.kUse:
				friendList = BridafenGlobalVariables.s_globalVariables.Player.m_friends;
				suggestedFriendsList = BridafenGlobalVariables.s_globalVariables.Player.m_suggestedFriends;
				break;
			case SocialWindowState.kInvitation:
				friendList = BridafenGlobalVariables.s_globalVariables.Player.Invitations;
				break;
			case SocialWindowState.kSearch:
				if(m_searchInput.text == string.Empty || m_searchInput.text == "Search...") {
					m_fbList.SetupFriends();
				} else {
					friendList = BridafenGlobalVariables.s_globalVariables.Player.m_searchList;
				}
				break;
			case SocialWindowState.kFacebook:
				m_fbList.SetupInvites();
				break;
			case SocialWindowState.kReferral:
				m_fbList.SetupReferrals();
				break;
		}

		// An empty list stands in for null so that the copy and the counts below work in every
		// state.
		if(friendList == null) {
			friendList = new List<CSocialItem>();
		}
		// Copied so that the removals below do not change the player's own lists; suggested allies
		// are appended only in kUse.
		List<CSocialItem> displayedFriendList = new List<CSocialItem>(friendList);
		if(suggestedFriendsList != null) {
			displayedFriendList.AddRange(suggestedFriendsList);
		}
		m_inventoryList.Clear();

		int playerID = IMGameFace.m_account.PlayerID;
		// Iterates backwards so RemoveAt does not skip the entry after a removed one; this drops
		// any entry for the local player.
		for (int jj = displayedFriendList.Count - 1; jj >= 0; jj--)
		{
			if (displayedFriendList[jj].m_playerid == playerID)
			{
				displayedFriendList.RemoveAt(jj);
			}
		}

		// Only the ally states go through the filter popup's sort, which receives the raw friend
		// and suggestion lists alongside the combined list.
		if(m_socialState == SocialWindowState.kSelect || m_socialState == SocialWindowState.kUse)
		{
			List<CSocialItem> _combinedDisplayTemp = new List<CSocialItem>();
			displayedFriendList = m_filterPopup.SortFilterSocial(friendList, displayedFriendList, suggestedFriendsList, _combinedDisplayTemp);
		}

		// Keeps the first entry for each player id; an id present as both friend and suggestion
		// (e.g. 42 in both lists) appears once.
		for(ii = 0; ii < displayedFriendList.Count; ii++) {
			bool addSelectable = true;
			// Required check for duplicates
			for(int jj = 0; jj < m_inventoryList.Count; jj++) {
				if(displayedFriendList[ii].m_playerid == ((CSocialItem)m_inventoryList[jj]).m_playerid) {
					addSelectable = false;
					break;
				}
			}
			if(addSelectable) {
				m_inventoryList.Add(displayedFriendList[ii]);
			}
		}

		// The empty-list label appears only outside the Facebook and referral states, when nothing
		// is displayed and there are no suggestions; in search it also requires a typed value, so
		// it does not appear before any search.
		m_noItem.gameObject.SetActive((m_socialState != SocialWindowState.kReferral && m_socialState != SocialWindowState.kFacebook && displayedFriendList.Count == 0 &&
		   (suggestedFriendsList == null || suggestedFriendsList.Count == 0) && (m_socialState != SocialWindowState.kSearch || !String.IsNullOrEmpty(m_searchInput.value))));

		m_slideDisplay.Sort(m_inventoryList);
		m_slideDisplay.UpdateDisplay(0);
		// The bulk invitation buttons become usable again here after ItemAccept,
		// AcceptAllInvitations or RejectAllConfirmed disabled them.
		m_acceptAllButton.isEnabled = displayedFriendList.Count > 0;
		m_rejectAllButton.isEnabled = displayedFriendList.Count > 0;
	}
	
	public override void OnOpen() {
		// Use mode sorts by availability; every other state sorts newest first.
		m_filterPopup.m_sortFilter = m_socialState == SocialWindowState.kUse ? InventoryFilter.SortFilter.Available : InventoryFilter.SortFilter.Newest;
		base.OnOpen();
		CWindowManager.Singleton.BlockInput(0.5f);
		m_openOnStart = false;
		m_defaultStart = true;
		m_panel.Refresh();
		LoadDeck();
	}

	/// <summary>
	/// Assigns the current deck's heroes to camped hero slots by matching index, e.g. the deck's
	/// third hero goes to m_campedHeroes[2]. Both m_campedHeroes and the hero list must hold at
	/// least as many entries as deck.m_deckIDs, or indexing throws.
	/// </summary>
	public void LoadDeck()
	{
		CDeck deck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;
		
		List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(deck);
		
		CActiveHeroItem campHero = null;
		for (int i = 0; i < deck.m_deckIDs.Count; i++)
		{
			campHero = BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes[i];
			campHero.Hero = heroes[i];
		}
	}
	
	/// <summary>
	/// Passes the start flags to the game board after the base close, then clears the Facebook list
	/// and BridafenGameFlow's m_nonQubeFBFriends list.
	/// </summary>
	public override void Close() {
		base.Close();
		BridafenGameBoard.s_gameBoard.m_onOpenStartBattle = m_openOnStart;
		BridafenGameBoard.s_gameBoard.m_onOpenDefaultBattle = m_defaultStart;
		m_fbList.Reset();
		BridafenGameFlow.Singleton.m_nonQubeFBFriends.Clear();
	}

	/// <summary>
	/// Only the select, search and invitation states open a confirmation dialog, and invitations
	/// use a different message. In other states the item is stored but nothing happens.
	/// </summary>
	public void ItemDelete(CSocialItem item) {
		m_currentItem = item;

		switch(m_socialState) {
			case SocialWindowState.kSelect:
			case SocialWindowState.kSearch:
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.del.title"), IdolLanguage.Get("siw.del.msg1"), IdolLanguage.Get("siw.del.cancel"), IdolLanguage.Get("siw.del.confirm"), null, ConfirmDelete, false, null);
				break;
			case SocialWindowState.kInvitation:
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.del.title"), IdolLanguage.Get("siw.del.msg2"), IdolLanguage.Get("siw.del.cancel"), IdolLanguage.Get("siw.del.confirm"), null, ConfirmDelete, false, null);
				break;
		}
	}

	/// <summary>
	/// Picks the friend or the invitation delete request from the state; CallbackFunc refreshes the
	/// list afterwards.
	/// </summary>
	public void ConfirmDelete() {
		switch(m_socialState) {
			case SocialWindowState.kSelect:
			case SocialWindowState.kSearch:
				StartCoroutine(BridafenGameFlow.Singleton.CR_DeleteFriend(m_currentItem, CallbackFunc));
				break;
			case SocialWindowState.kInvitation:
				StartCoroutine(BridafenGameFlow.Singleton.CR_DeleteInvitation(m_currentItem, CallbackFunc));
				break;
		}
	}

	/// <summary>
	/// Accepting an invitation shows a waiting dialog and disables the bulk buttons until
	/// InviteCallbackFunc re-sorts. In search, a request is sent only to non-friends, and with no
	/// callback the list is not refreshed.
	/// </summary>
	public void ItemAccept(CSocialItem item, SocialItem si) {
		switch(m_socialState) {
			case SocialWindowState.kSelect:
				break;
			case SocialWindowState.kInvitation:
				CUIManager.Singleton.EnableWaitingDialog();
				m_acceptAllButton.isEnabled = false;
				m_rejectAllButton.isEnabled = false;
				StartCoroutine(BridafenGameFlow.Singleton.CR_AcceptFriendRequest(item, InviteCallbackFunc));
				break;
			case SocialWindowState.kSearch:
				if(!BridafenGlobalVariables.s_globalVariables.Player.IsFriend(item.m_playerid)) {
					StartCoroutine(BridafenGameFlow.Singleton.CR_SendRequest(item, si, null));
				}
				break;
		}
	}

	public void CallbackFuncNoSort(bool success) {
		if(!success) {
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.title"), IdolLanguage.Get("siw.cb.msg"), IdolLanguage.Get("siw.cb.ok"));
		}
	}

	/// <summary>
	/// Sort always runs, but the dialog is closed only on success, so on failure the error dialog
	/// shown above stays up.
	/// </summary>
	public void CallbackFunc(bool success) {
		if(!success) {
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.cb.title"), IdolLanguage.Get("siw.cb.msg"), IdolLanguage.Get("siw.cb.ok"));
		}
		Sort();
		if(success) {
			CUIManager.Singleton.DisableDialog();
		}
	}

	/// <summary>
	/// Re-sorts whatever the result; the dialog is dismissed only when the request succeeded.
	/// </summary>
	public void InviteCallbackFunc(bool success) {
		Sort();
		if(success) {
			CUIManager.Singleton.DisableDialog();
		}
	}

	public void Search() {
		string playerName = m_searchInput.value;

		// A search needs more than two characters: "abc" is sent, while "ab" shows a message
		// instead.
		if(playerName.Length > 2) {
			StartCoroutine(BridafenGameFlow.Singleton.CR_Search(playerName, SearchCallbackFunc));
		} else {
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.search.title"), IdolLanguage.Get("siw.search.msg"), IdolLanguage.Get("siw.search.ok"));
		}
	}

	/// <summary>
	/// Ignores the result and re-sorts; a failed search shows whatever m_searchList holds.
	/// </summary>
	void SearchCallbackFunc(bool success) {
		Sort();
	}

	public void Friends() {
		m_socialState = SocialWindowState.kSelect;
		Sort();
	}

	public void Invitations() {
		m_socialState = SocialWindowState.kInvitation;
		Sort();
	}

	/// <summary>
	/// Entering search from another tab, or pressing it again while results are shown, clears the
	/// input and the previous results. Pressing it while the Facebook list is already visible only
	/// refreshes that list.
	/// </summary>
	public void SearchFriends() {
		if(m_socialState != SocialWindowState.kSearch || !m_fbList.gameObject.activeSelf) {
			m_searchInput.value = string.Empty;
			BridafenGlobalVariables.s_globalVariables.Player.m_searchList = null;
			m_socialState = SocialWindowState.kSearch;
			Sort();
		} else {
			m_fbList.Refresh();
		}
	}

	/// <summary>
	/// Pressing the Facebook tab again while it is active refreshes the list instead of rebuilding
	/// the window.
	/// </summary>
	public void FacebookFriends() {
		if(m_socialState != SocialWindowState.kFacebook) {
			m_socialState = SocialWindowState.kFacebook;
			Sort();
		} else {
			m_fbList.Refresh();
		}
	}

	/// <summary>
	/// Closes the window without using the item.
	/// </summary>
	public void SelectSocial(CHeroItem item) {
		CloseWindow();
	}

	/// <summary>
	/// The event check comes first, so a live event takes this path even in PVP mode. The PVP and
	/// default branches do the same thing, reloading the current map spot's board.
	/// </summary>
	public void UseSocial(CHeroItem item) {
		BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero = item;
		if (m_loadBoard)
		{
			if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kEvent || BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
			{	
				CloseWindow();
				CWindowManager.Singleton.CloseWindow("EventWindow");
				BridafenGameBoard.s_gameBoard.LoadNewEventBoard();
			}
			else if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kPVP)
			{	
				CloseWindow();
				CWindowManager.Singleton.CloseWindow("CommonUI");
				BridafenGameBoard.s_gameBoard.LoadNewBoard(BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_mapProjectLocation);
			}
			else
			{	
				CloseWindow();
				CWindowManager.Singleton.CloseWindow("CommonUI");
				BridafenGameBoard.s_gameBoard.LoadNewBoard(BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_mapProjectLocation);
			}
		}
		else
		{
			CloseWindow();
			if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kEvent || BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
			{
				CWindowManager.Singleton.CloseWindow("EventWindow");
			}
			BridafenGameBoard.s_gameBoard.StartBattle(-1);
		}
	}

	public void UnselectSocial() {
		m_loadData.m_defId = -1;
	}

	/// <summary>
	/// At or over capacity (e.g. 30 allies of 30) a dialog is shown instead. Otherwise every entry
	/// in m_inventoryList, which holds the invitations while in that tab, is accepted in one
	/// request.
	/// </summary>
	public void AcceptAllInvitations() {
		CUIManager.Singleton.EnableWaitingDialog();
		if(BridafenGlobalVariables.s_globalVariables.Player.m_friends.Count >= BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numFriends) {
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("sw.accept.title"), IdolLanguage.Get("sw.accept.msg"), IdolLanguage.Get("sw.search.ok"));
		} else {
			m_acceptAllButton.isEnabled = false;
			m_rejectAllButton.isEnabled = false;
			StartCoroutine(BridafenGameFlow.Singleton.CR_AcceptFriendRequests(m_inventoryList, InviteCallbackFunc));
		}
	}

	public void RejectAllInvitations() {
		// Asks first; only RejectAllConfirmed sends the request.
		CUIManager.Singleton.EnableDialog(IdolLanguage.Get("siw.del.title"), IdolLanguage.Get("siw.delall.msg"), IdolLanguage.Get("siw.del.cancel"), IdolLanguage.Get("siw.del.confirm"), null, RejectAllConfirmed, false, null);
	}

	public void RejectAllConfirmed() {
		CUIManager.Singleton.EnableWaitingDialog();
		m_acceptAllButton.isEnabled = false;
		m_rejectAllButton.isEnabled = false;
		StartCoroutine(BridafenGameFlow.Singleton.CR_DeleteAllInvitations(m_inventoryList, InviteCallbackFunc));
	}

	public void OpenFBInvitePopup() {
		m_fbInvitePopup.SetActive(true);
	}

	public void CloseFBInvitePopup() {
		m_fbInvitePopup.SetActive(false);
	}

	/// <summary>
	/// Ignored while the tutorial has control; otherwise closes only when Sort left the back button
	/// visible.
	/// </summary>
	public override void Back() {
		if(TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl()) {
			if(m_backButton.activeSelf) {
				CloseWindow();
			}
		}
	}
}
