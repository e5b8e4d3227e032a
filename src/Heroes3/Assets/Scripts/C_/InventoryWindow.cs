/*
 * Screen that lists the player's heroes and tracks which of them are marked for shredding. Cards
 * report checks through IsChecked and CheckedItem, which keep m_checkedItems and a running shred
 * total. ShredSelectedPressed validates the selection and asks for confirmation, ShredConfirmed
 * runs the shred coroutine, and MassShredCallback re-sorts the list and updates the coin label.
 * Sort rebuilds the list from a copy of the player's heroes through the filter popup and also
 * clears all checks, so opening the window, resetting it, closing the filter or finishing a shred
 * each drop the selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InventoryWindow : CWindow {
	/// <summary>
	/// OnOpen sets kSelection or kActive from the UI state, and Close sets kInactive.
	/// </summary>
	public enum InventoryWindowMode { kInactive, kActive, kSelection, kEvolution }

	public List<CHeroItem> m_inventoryList = new List<CHeroItem>();
	public UIHeroSlideDisplay m_slideDisplay;
	public UILabel m_inventoryCount;
	public UILabel m_noHeroes;
	public UIButton[] m_buttons;
	public UILabel m_coins;
    public TweenPosition m_topLeftTween;
	public GameObject m_sortButtons;
    public UIButton m_homeButton;
	public GameObject m_shredSelectedGroup;
	public UILabel m_shredAmount;

	public TeamSelection m_teamSelection;
	/// <summary>
	/// Heroes marked for shredding. Sort, OnOpen and Close clear it.
	/// </summary>
	private List<CHeroItem> m_checkedItems = new List<CHeroItem>();

	public static InventoryWindow s_inventoryWindow;

	protected InventoryWindowMode m_inventoryWindowMode;
	public InventoryWindowMode WindowMode {
		get {
			return m_inventoryWindowMode;
		}
		set {
			m_inventoryWindowMode = value;
		}
	}

	public InventoryFilter m_filterPopup;
	protected HeroAssetManager.HeroLoadData m_loadData;

	protected Vector2 m_faceDir = new Vector2(0,-1);
	/// <summary>
	/// When true, a tap in the Info state adds the hero to the current deck instead of opening it.
	/// </summary>
	private bool m_selectingMember = false;

	public override void Start() {
		base.Start();
	}

	public override void Reset() { 
		base.Reset();
		Sort();
	}

	public void RefreshSelected() {
	}

	// Use this for initialization
	public override void Awake () 
	{
		base.Awake ();
		// Only the first window to run Awake is stored in the static.
		if (s_inventoryWindow == null)
		{	
			s_inventoryWindow = this;
		}
		m_loadData = new HeroAssetManager.HeroLoadData();
		m_inventoryWindowMode = InventoryWindowMode.kInactive;

		if(!m_initialized) {
			Initialize();
		}
	}

	protected bool m_initialized = false;
	/// <summary>
	/// Sets up the filter popup when one is assigned.
	/// </summary>
	public virtual void Initialize() {
		if(m_filterPopup != null) {
			m_filterPopup.Setup();
		}
	}

	public bool IsChecked(CHeroItem hi) {
		return m_checkedItems.Contains(hi);
	}

    /// <summary>
    /// Sum of the checked items' shred values. CheckedItem recomputes it, and ShredSelectedPressed
    /// uses it for the currency cap check.
    /// </summary>
    private int m_shredTotal = 0;
    /// <summary>
    /// Returns true only for an accepted check; an uncheck returns false. The player's current
    /// hero, and items with definition 9 while map progress is below 9, are refused with a dialog.
    /// </summary>
    public bool CheckedItem(CHeroItem hi, bool check) {
		bool ret = false;
		if(!check) {
			m_checkedItems.Remove(hi);
		} else {
			if(hi.m_id == BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_hero) {
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg5"), IdolLanguage.Get("iw.sell.ok"));
				return false;
			} else if(hi.m_defID == 9 && BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_mapProgress < 9) {		
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg9"), IdolLanguage.Get("iw.sell.ok"));
				return false;
			}
			m_checkedItems.Add (hi);
			ret = true;
		}
        // Recomputed from scratch on every call, so checked items worth 30 and 45 give 75.
        m_shredTotal = 0;
        if(m_shredAmount != null && m_checkedItems.Count > 0) {
            for(int i = 0; i < m_checkedItems.Count; i++) {
                m_shredTotal += m_checkedItems[i].GetShredValue();
            }
			m_shredAmount.text = m_shredTotal.ToString();
		}
		if(m_shredSelectedGroup != null) {
			m_shredSelectedGroup.SetActive(m_checkedItems.Count > 0);
		}
		return ret;
	}

	/// <summary>
	/// Info-state taps either add to the deck or open hero modification. Evolve-state taps store
	/// the hero and close the window.
	/// </summary>
	public virtual void SelectItem(InventoryItem item) {
		switch(BridafenState.Singleton.m_currentUIHeroState) {
		case BridafenState.UIHeroState.Info:
			if(m_selectingMember) {
				m_teamSelection.CurrentDeck.AddToDeck(item.HeroItem.m_id);
				m_teamSelection.UpdateItems();
				SetSelectionMode(false);
			} else {
				BridafenState.Singleton.m_currentSelectedHero = item.HeroItem;
				CWindowManager.Singleton.OpenWindow("HeroModificationWindow");
			}
			break;
		case BridafenState.UIHeroState.Evolve:
			BridafenState.Singleton.m_selectedEvolveHero = item.HeroItem;
			CloseWindow();
			break;
		}
	}

	/// <summary>
	/// Waits one frame, then rounds the local position to whole units and optionally sorts.
	/// </summary>
	protected IEnumerator LateStart(bool sort) {
		yield return null;
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;
		if(sort) {
			Sort();
		}
	}

	public void OpenFilterPopup() {
		m_filterPopup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Closing the filter re-sorts so the new filter takes effect.
	/// </summary>
	public void ClosePopupLists() {
		if(m_filterPopup.gameObject.activeSelf) {
			m_filterPopup.gameObject.SetActive(false);
			Sort();
		}
	}

	/// <summary>
	/// Checks are dropped because Sort clears them.
	/// </summary>
	public void ClearAllSelectedShreds() {
		Sort();
	}

	public void ShredSelectedPressed() {
		// Before tutorial step 10, and while the named flag is unset, a selection containing
		// definition 17 is blocked.
		if(BridafenGlobalVariables.s_globalVariables.TutorialStep < 10 && !BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_04_Easy").GetBool()) {
			for(int i = 0; i < m_checkedItems.Count; i++) {
				if(m_checkedItems[i].m_defID == 17) {
					CUIManager.Singleton.EnableDialog(IdolLanguage.Get("dw.sell.title"), IdolLanguage.Get("dw.sell.msg"), IdolLanguage.Get("dw.uncamp.ok"));
					return;
				}
			}
		}
		// At least as many heroes as unlocked camps must remain. With 8 heroes, 5 camps and 4
		// checked, 4 is less than 5, so i = 3 and msg2 receives 3 and 4; if i is 0 or less, msg1
		// is shown.
		if(BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count - m_checkedItems.Count < BridafenGameBoard.s_gameBoard.NumUnlockedCamps()) {
			int i = BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Count - BridafenGameBoard.s_gameBoard.NumUnlockedCamps();
			if (i <= 0) {
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), IdolLanguage.Get("iw.sell.msg1"), IdolLanguage.Get("iw.sell.ok"));
			} else {
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), string.Format(IdolLanguage.Get("iw.sell.msg2"), i, m_checkedItems.Count), IdolLanguage.Get("iw.sell.ok"));
			}
		} else if(m_checkedItems.Count == 1) {
			string txt = IdolLanguage.Get("iw.sell.msg3");
			// If the sale would exceed m_numCurrency, the message shows the room left, clamped at
			// 0. A cap of 1000, a balance of 950 and a total of 120 give 50.
			if(BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + m_shredTotal > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency) {
				int tm = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
				txt = string.Format(IdolLanguage.Get("iw.sell.msg7"), Mathf.Max(tm, 0), m_shredTotal);
			}
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), txt, IdolLanguage.Get("iw.sell.cancel"), IdolLanguage.Get("iw.sell.sell"), null, ShredConfirmed);
		} else {
			string txt = string.Format(IdolLanguage.Get("iw.sell.msg4"), m_checkedItems.Count);
			if(BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) + m_shredTotal > BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency) {
				int tm = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency - BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0);
				txt = string.Format(IdolLanguage.Get("iw.sell.msg8"), Mathf.Max(tm, 0), m_shredTotal, m_checkedItems.Count);
			}
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.sell.title"), txt, IdolLanguage.Get("iw.sell.cancel"), IdolLanguage.Get("iw.sell.sell"), null, ShredConfirmed);
		}
	}

	public void ShredConfirmed() {
		// The live checked list is passed in, and the callback's Sort then clears it.
		StartCoroutine(BridafenGameFlow.Singleton.CR_Shred(m_checkedItems, MassShredCallback));
	}

	public void MassShredCallback(bool success) {
		ClearAllSelectedShreds();
		if(!success) {
			CUIManager.Singleton.EnableDialog(IdolLanguage.Get("iw.shred.error"), IdolLanguage.Get("iw.shred.msg"), IdolLanguage.Get("iw.sell.ok"));
		}
		if(m_coins != null) {
			m_coins.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
		}
	}
	
	public void ExitInventory() {
        CloseWindow();
	}

	 public virtual void Sort() {

	  	List<CHeroItem> heroesCopy = BridafenGlobalVariables.s_globalVariables.Player.m_heroes; // MUST only read from original collection and NOT edit by reference
        List<CHeroItem> heroes = new List<CHeroItem>(heroesCopy);
        
	  	if(m_inventoryCount != null) {
			m_inventoryCount.text = heroesCopy.Count +" / "+BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes;
	  	}

        m_checkedItems.Clear();
        if(m_shredSelectedGroup != null) {
            m_shredSelectedGroup.SetActive(m_checkedItems.Count > 0);
        }

        // The filter popup filters and orders the copy before the strip shows it from index 0.
        m_inventoryList = m_filterPopup.SortFilterHeroes(heroes);
        m_slideDisplay.Sort(m_inventoryList);
        m_slideDisplay.UpdateDisplay(0);
        m_noHeroes.gameObject.SetActive(m_inventoryList.Count == 0);

	  	// The team panel gets the current deck's heroes, or deck 0 when no team selection is set.
	  	if(m_teamSelection != null) {
	  		heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(m_teamSelection.CurrentDeck);
	  	} else {
	  		heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[0]);
	  	}
	  	heroes = m_filterPopup.SortHeroes(heroes);
	  	if(m_teamSelection != null) {
	  		m_teamSelection.SetupHeroesTeam(heroes, true);
	  	}
	}

	public override void OnOpen() {
        base.OnOpen();
		if(m_teamSelection != null) {
			m_teamSelection.SetupForInventory();
			m_teamSelection.SetupHeroes();
		}
		m_filterPopup.gameObject.SetActive(false);
	    m_checkedItems.Clear();
		m_inventoryWindowMode = BridafenState.Singleton.m_currentUIHeroState == BridafenState.UIHeroState.Select ? InventoryWindowMode.kSelection : InventoryWindowMode.kActive;
		if(m_coins != null) {
			m_coins.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0));
		}
		Sort();
	}

	public override void Close() {
		base.Close();
        Debug.Log("Closing inv");
		m_inventoryWindowMode = InventoryWindowMode.kInactive;
		m_checkedItems.Clear();
	}

	public override void CloseWindow() {
	    base.CloseWindow();
        // In the Evolve state the hero chosen in SelectItem is kept. In every other state the
        // selection is cleared and the decks are saved.
        if(BridafenState.Singleton.m_currentUIHeroState != BridafenState.UIHeroState.Evolve) {
            BridafenState.Singleton.m_currentSelectedHero = null;
            BridafenGlobalVariables.s_globalVariables.Player.SaveHeroDecks();
        }
        m_inventoryList.Clear();
        // Blocks input for 0.25 seconds after closing.
        CWindowManager.Singleton.BlockInput(0.25f);
	}

	public void OpenStore() {
		// Does nothing while the tutorial window has control.
		if(TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl()) {
			return;
		}
		StoreWindow sw = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
		sw.DisplayItems = true;
		sw.m_itemToOpenTo = "blue";
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}

	public void OpenMinionInventory() {
		CWindowManager.Singleton.ReplaceWindow("MinionInventoryWindow", "InventoryWindow");		
	}

	public void SetSelectionMode(bool selectingMember) {
		m_selectingMember = selectingMember;
	}

	public override void Back() {
		// Closes only when the home button is enabled and the tutorial does not have control.
		if(m_homeButton.enabled) {
			if(TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl()) {
				CloseWindow();
			}
		}
	}
}
