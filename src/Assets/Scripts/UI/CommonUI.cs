using UnityEngine;

/**
 * The bar over the town and world map: the player's name and currencies, the alert of the buildings,
 * and the buttons to the barracks, the recruiter and PvP.
 * */
public class CommonUI : CWindow {

	public static CommonUI s_commonUI = null;
	/** An announcement came while another window was up: show it when this one is current again. */
	public static bool m_showAnnouncement = false;

	public UILabel m_playerName;
	public UILabel m_blueCubes;
	public UILabel m_premiumCubes;
	public UILabel m_energy;
	public GameObject m_controls;
	public GameObject m_alert;
	public UIButton m_mapButton;
	public UIButton m_barracksButton;
	public UIButton m_recruiterButton;
	public UIButton m_pvpButton;
	public UITweener m_barracksTween;
	public UITweener m_recruiterTween;
	public UITweener m_pvpTween;

	bool m_pvpLive = false;

	public override eWindowType WindowType { get { return eWindowType.kOverlay; } set { } }

	public override void Awake() {
		base.Awake();
		s_commonUI = this;
		EventDelegate.Add(m_barracksButton.onClick, BarracksClicked);
		EventDelegate.Add(m_recruiterButton.onClick, RecruiterClicked);
		EventDelegate.Add(m_pvpButton.onClick, PvPClicked);
	}

	public override void OnOpen() {
		base.OnOpen();
		UpdateCurrency();
		SetPlayerName();
		UpdateAlertsShowing();
		m_pvpLive |= BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.GetBool();
		m_pvpButton.gameObject.SetActive(m_pvpLive);
		if(m_showAnnouncement && !(TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl())) {
			m_showAnnouncement = false;
			CUIManager.Singleton.EnableWaitingDialog();
			CWindowManager.Singleton.OpenWindow("Announcement");
		}
	}

	/** Shows the bar, with its buttons when the board has a map to act on. */
	public void Display(bool showControls) {
		m_controls.SetActive(showControls);
		CWindowManager.Singleton.OpenWindow(this);
	}

	public void Hide() {
		CWindowManager.Singleton.CloseWindow(this);
	}

	public void UpdateCurrency() {
		CPlayer player = BridafenGlobalVariables.s_globalVariables.Player;
		UpdateCubes();
		m_energy.text = player.m_playerDBData.CurrentEnergy + " / " + player.m_playerDBData.m_numEnergy;
	}

	/** The cube counters follow the balances as rewards, fusions and shreds change them (the energy is the RefillTimer's). */
	void Update() {
		UpdateCubes();
	}

	void UpdateCubes() {
		CPlayer player = BridafenGlobalVariables.s_globalVariables.Player;
		m_blueCubes.text = string.Format("{0:n0}", player.GetCurrency(eCurrencyType.kBlueCubes));
		m_premiumCubes.text = string.Format("{0:n0}", player.GetCurrency(eCurrencyType.kPremium));
	}

	public void SetPlayerName() {
		Mobage.User user = BridafenGlobalVariables.s_globalVariables.m_user;
		m_playerName.text = user != null ? user.displayName : string.Empty;
	}

	/** The alert shows while a building has something new. */
	public void UpdateAlertsShowing() {
		bool alert = false;
		foreach(RalveZo.Building.BuildingType type in System.Enum.GetValues(typeof(RalveZo.Building.BuildingType))) {
			EngineData.QuestFlagData flag = BridafenGlobalVariables.s_globalVariables.GetBuildingFlag(type);
			alert |= flag != null && (flag.GetByte() & 128) != 0;
		}
		m_alert.SetActive(alert);
	}

	public void SetPvPLive() {
		m_pvpLive = true;
		m_pvpButton.gameObject.SetActive(true);
	}

	/** PvP is open to the player and its button on screen. */
	public bool IsPVPRunning() {
		return m_pvpLive && m_pvpButton.gameObject.activeInHierarchy;
	}

	/** An empty camp was tapped: pick a hero for it (BridafenState.m_lastSelectedCamp). */
	public void OpenInventoryForSelection() {
		BridafenState.Singleton.m_currentUIHeroState = BridafenState.UIHeroState.Info;
		CWindowManager.Singleton.OpenWindow("InventoryWindow");
	}

	public void OpenHeroDetails(CHeroItem hero, Camp camp) {
		BridafenState.Singleton.m_lastSelectedCamp = camp;
		BridafenState.Singleton.m_currentSelectedHero = hero;
		BridafenState.Singleton.m_currentUIHeroState = BridafenState.UIHeroState.Info;
		((InventoryWindow)CWindowManager.Singleton.CacheWindow("InventoryWindow")).m_teamSelection.SetupHeroes();	// the deck the details camp into
		CWindowManager.Singleton.OpenWindow("HeroModificationWindow");
	}

	public void SocialCampClicked() {
		SocialInventoryWindow window = (SocialInventoryWindow)CWindowManager.Singleton.CacheWindow("SocialWindow");
		window.m_socialState = SocialInventoryWindow.SocialWindowState.kSelect;
		CWindowManager.Singleton.OpenWindow(window);
	}

	/** The heroes, with no camp to fill. */
	public void BarracksClicked() {
		BridafenState.Singleton.m_lastSelectedCamp = null;
		OpenInventoryForSelection();
	}

	public void RecruiterClicked() {
		CWindowManager.Singleton.OpenWindow("RecruiterWindowNew");
	}

	public void PvPClicked() {
		CWindowManager.Singleton.OpenWindow("PvPWindow");
	}

	public UIButton GetBarracksButton() { return m_barracksButton; }
	public UITweener GetBarracksTweener() { return m_barracksTween; }
	public UIButton GetRecruiterButton() { return m_recruiterButton; }
	public UITweener GetRecruiterTweener() { return m_recruiterTween; }
	public UIButton GetPvPButton() { return m_pvpButton; }
	public UITweener GetPvPTweener() { return m_pvpTween; }

	void OnDestroy() {
		if(s_commonUI == this) {
			s_commonUI = null;
		}
	}
}
