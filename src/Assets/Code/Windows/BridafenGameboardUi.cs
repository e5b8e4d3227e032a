/*
 * Runs the in-battle overlay for single-player and multiplayer boards: it shows health, money,
 * wave count and countdowns, the early-release buttons, capture icons and pooled crit, block and
 * minion-power icons. It also drives the 2x and 4x speed toggles. Awake registers the instance in
 * one of two static slots, and Singleton() picks between them by level mode. A battle ends through
 * ShowWinner or ShowWithdraw, which pop up the result menu. ShowWinner sets m_lootLoadPending,
 * which LootLoadedCallback clears. LevelComplete then starts CR_WaitForCont, which waits for that
 * flag and then for GameOverContinueClicked before calling GameOver and closing the window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BridafenGameboardUi : CWindow
{
    /// <summary>
    /// The health, money and throb arrays are indexed by the UI slot from GetUIIndex: slot 0 is the
    /// local player and slot 1 the opponent in multiplayer. Single-player always uses slot 0.
    /// </summary>
    public ObjectThrob[] m_healthThrob;
    public ObjectThrob[] m_moneyThrob;
    public UILabel[] m_healthLabel;
    public UILabel[] m_moneyLabel;
    /// <summary>
    /// SetupPlayers sets up element 0 as the player and element 1 as the opponent, so two entries
    /// are needed.
    /// </summary>
    public PlayerInfoUI[] m_playerInfos;
    public UILabel m_waveCnt;
    public GameObject m_moneyMsg;
    public UISprite m_selectSpotPrefab;
    public GameObject m_spotPrefab;

    public Transform m_messageContainer;
    public GameObject m_menu;

    /// <summary>
    /// ShowWinner uses index 0 for a win where the local player lost health, index 1 for a loss and
    /// index 2 for a win with health unchanged. ShowWithdraw shows index 1. Back reads all three,
    /// so the array needs at least three entries.
    /// </summary>
    public UITexture[] m_resultsMsg;
    public UIWidget m_inputBlocker;
    public UIButton m_continueButton;
    /// <summary>
    /// NextWaveAvailable fills these from the front, one per wave path. Whether any of them is
    /// active decides the countdown text in Update.
    /// </summary>
    public EarlyRelease[] m_earlyReleases;

    public GameObject m_2xSelected;
    public GameObject m_4xSelected;
    /// <summary>
    /// Only the first two are slid by SlideButtons, against the home positions stored in
    /// m_buttonPos.
    /// </summary>
    public GameObject[] m_bottomsButtons;

    public GameObject m_selectSupportTarget;
    public UIButton m_4xButton;
    public UIButton m_2xButton;
    public UISprite m_4xLock;
    public CritBlockIcon m_critIcon;

    public UIButton m_helpButton;

    private UIHelpData[] m_uiHelpData;
    private bool m_4xAvailable = false;

    public UIButton m_pauseButton;
    private BoxCollider m_pauseCollider;

    public TweenAlpha m_flash;

    /// <summary>
    /// Holds the home local positions of the two bottom buttons, captured one frame after Start.
    /// Until then both are zero vectors.
    /// </summary>
    private Vector3[] m_buttonPos = new Vector3[2];

    private bool m_inputEnabled = true;

    public GameObject m_collectorCollider;

    /// <summary>
    /// Toggled between 0 and 1 by SwitchMPBoardPos to choose the camera position.
    /// </summary>
    public int m_mpCurrentLocation;
	
    public GameObject[] m_attackerObjects;
    public GameObject[] m_defenderObjects;
    public GameObject[] m_headToHeadObjects;
    public UILabel m_countdown;
    public UILabel m_monies;
    
    public UISprite[] m_buttonBGs;
	
	/// <summary>
	/// Holds one entry per money label, set by UpdateMoney to the last amount shown in that slot.
	/// </summary>
	private int[] m_availableGold;
	
	public UIGrid m_captureGrid;
	public UISprite m_captureIcon;
	/// <summary>
	/// The first m_numCaptures icons in this list are visible. The list grows by cloning
	/// m_captureIcon when every existing icon is in use.
	/// </summary>
	private List<UISprite> m_captureIcons = new List<UISprite>();
	private int m_numCaptures = 0;
	
	[HideInInspector]
	public GameObjectPoolManager m_rewardObjectManager;
	/// <summary>
	/// The crit, block and minion-power icons move between this free stack and the active list. The
	/// scene's m_critIcon is the first free entry, and clones are added when the stack is empty.
	/// </summary>
	private Stack<CritBlockIcon> m_critIconFreeList = new Stack<CritBlockIcon>();
	private LinkedList<CritBlockIcon> m_critIconActiveList = new LinkedList<CritBlockIcon>();
	
	/// <summary>
	/// These three flags carry across fights. ShowWinner and ShowWithdraw clear them whenever the
	/// board reports m_wmSequencePlayed, and then reset that board flag.
	/// </summary>
	[HideInInspector]
	public bool m_wonPreviously = false;
	[HideInInspector]
	public bool m_flawlessPreviously;
	[HideInInspector]
	public bool m_wonLastFight;
	
	
	/// <summary>
	/// Keeps a handle to the victory particle system so that a later win or the end of the game can
	/// stop it.
	/// </summary>
	protected ParticleSystem2DManager.ParticleSystemPointer m_activeSystemPointer = new ParticleSystem2DManager.ParticleSystemPointer(); 
    private Texture2D[] m_picTextures = new Texture2D[2];
	
	/// <summary>
	/// Single-player and multiplayer instances are kept apart; Awake picks the slot from the
	/// GameObject's name.
	/// </summary>
	private static BridafenGameboardUi s_gameboardUi = null;
    public static BridafenGameboardUi s_mpGameboardUI = null;
	
	/// <summary>
	/// True from ShowWinner until LootLoadedCallback runs. CR_WaitForCont does not show the
	/// continue button while it is set.
	/// </summary>
	private bool m_lootLoadPending = false;

    private BridafenGameFlow.callback m_slideCallback;

	/// <summary>
	/// The setter ignores assignments, so this window always reports itself as an overlay.
	/// </summary>
	public override eWindowType WindowType { get { return eWindowType.kOverlay; } set { } }

	/// <summary>
	/// Enables or disables the blocker and continue button components only. Their GameObjects'
	/// active state is controlled separately, for example by TurnOffWin and the end-of-game
	/// coroutines.
	/// </summary>
	public void EnableInput(bool enabled)
    {
        m_inputEnabled = enabled;
        m_inputBlocker.enabled = enabled;
        m_continueButton.enabled = enabled;
    }

    /// <summary>
    /// Picks the instance by the board's current level mode. It returns null if the matching
    /// instance has not run Awake.
    /// </summary>
    public static BridafenGameboardUi Singleton()
    {
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            return s_mpGameboardUI;
        }
        else
        {
            return s_gameboardUi;
        }
    }

	/// <summary>
	/// Sets up the message pool under a new "Messages" holder in the board's debug container. It
	/// seeds the crit-icon free list with the hidden template and sizes m_availableGold to the
	/// money labels. It then registers the instance: a case-insensitive "mp" anywhere in the
	/// GameObject name, for example "BoardUI_MP", makes it the multiplayer instance.
	/// </summary>
	public override void Awake ()
    {
        base.Awake();
		m_rewardObjectManager = new GameObjectPoolManager();
		GameObject holder = new GameObject("Messages");
		CUtilFunctions.ParentAndZeroTransforms(holder, BridafenGameBoard.s_gameBoard.m_debugContainer);
		
		m_rewardObjectManager.PreloadObject(m_moneyMsg, 100, holder.transform);
		
		m_critIconFreeList.Push(m_critIcon);
		m_critIcon.gameObject.SetActive(false);
		
		m_availableGold = new int[m_moneyLabel.Length];
		
		if (m_captureIcon != null)
		{
			m_captureIcons.Add(m_captureIcon);
		}

        if (gameObject.name.ToLower().Contains("mp"))
        {
            s_mpGameboardUI = this;
        }
        else
        {
            s_gameboardUi = this;
        }
	}

    /// <summary>
    /// Hides the result menu and its input blocker. It moves the character-select window under this
    /// window with unit scale and zero local position, then defers capture of the button positions
    /// by one frame.
    /// </summary>
    public override void Start()
    {
        base.Start();
        m_menu.SetActive(false);
        m_inputBlocker.gameObject.SetActive(false);
        m_continueButton.gameObject.SetActive(false);
        m_pauseCollider = m_pauseButton.GetComponent<BoxCollider>();
        CampSelectWindow campWindow = (CampSelectWindow)CWindowManager.Singleton.GetWindow("CharacterSelectUI");
        campWindow.transform.parent = gameObject.transform;
        campWindow.transform.localScale = Vector3.one;
        campWindow.transform.localPosition = Vector3.zero;
        StartCoroutine(CR_LateStart());
    }

    /// <summary>
    /// Waits one frame so the bottom buttons have their laid-out positions before they are stored
    /// as slide targets.
    /// </summary>
    private IEnumerator CR_LateStart()
    {
        yield return null;
        m_buttonPos[0] = m_bottomsButtons[0].transform.localPosition;
        m_buttonPos[1] = m_bottomsButtons[1].transform.localPosition;

    }
	
	/// <summary>
	/// Resets per-battle state on each open: result messages, speed back to 1x, the support-target
	/// prompt and capture icons are cleared. Ticking is unpaused and the board is marked loaded and
	/// ready. Multiplayer also rearranges objects by level type.
	/// </summary>
	public override void OnOpen ()
	{
		TurnOffWin();
		ResetSpeed();
        m_selectSupportTarget.SetActive(false);
        CheckSpeed();

        TickManager.s_tickManager.Unpause();
        BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
        DisplayCamps();
		
		ClearCaptures();
		
		if (m_collectorCollider != null)
		{
			m_collectorCollider.gameObject.SetActive(false);
		}
		
		if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
		{
			SetupByLevelType();

		}
        

	}
	
	/// <summary>
	/// Rewrites the countdown label every frame. Remaining time is truncated to whole seconds and
	/// shown as minutes:seconds with the seconds zero-padded. For example, 125.7 seconds left
	/// becomes 125, so 125/60 = 2 and 125%60 = 5, which gives "2:05".
	/// </summary>
	public void Update()
	{
		
		if (m_countdown != null)
		{
			if (BridafenGameBoard.s_gameBoard.m_creepsStarted)
			{
				// While the game countdown is paused, the label shows the pause timer instead. It
				// reads "Wave Starts" only when the minion wave selection window is the current
				// window.
				if (!BridafenGameBoard.s_gameBoard.CountDownPaused)
				{
					string output = string.Empty;
					int intTime = (int)(decimal)(BridafenGameBoard.s_gameBoard.m_gameCountDownLength - BridafenGameBoard.s_gameBoard.m_gameCountDownTimer);
					
					output += (intTime / 60);
					output += ":";
					
					int seconds = (intTime % 60);
					if (seconds < 10)
					{
						output += "0";
					}
					output += seconds;
					
					m_countdown.text = "Game Ends:\n" + output; 	
				}
				else
				{ 	 
					string output = string.Empty;
					int intTime = (int)(decimal)BridafenGameBoard.s_gameBoard.m_pauseTimer;
					
					output += (intTime / 60);
					output += ":";
					
					int seconds = (intTime % 60);
					if (seconds < 10)
					{
						output += "0";
					}
					output += seconds;
					
					
					if (MinionWaveSelection.s_minionWaveSelection == CWindowManager.Singleton.CurrentWindow)
					{
						m_countdown.text = "Wave Starts:\n" + output;
					}
					else
					{
						m_countdown.text = "Waiting on Opponent: " + output;
					}
				}
			}
			else
			{
                // Before creeps start, a visible early-release button means the local player is
                // still placing. Otherwise the early-release buttons are turned off every frame
                // through Singleton(), which in multiplayer is the MP instance.
                if (EarlyReleaseActive())
                {
                    m_countdown.text = "Place Questors:\n" + (int)(decimal)(BridafenGameBoard.s_gameBoard.m_creepsCountDownLength - BridafenGameBoard.s_gameBoard.m_creepsCountDownTimer);
                }
                else
                {
                    m_countdown.text = "Waiting on Opponent: " + (int)(decimal)(BridafenGameBoard.s_gameBoard.m_creepsCountDownLength - BridafenGameBoard.s_gameBoard.m_creepsCountDownTimer);
                    Singleton().TurnOffEarlyRelease();
                }
			}
		}
		if (m_monies != null)
		{
			// Shows the player's minion timer truncated to a whole number.
			m_monies.text = ((int)(decimal)BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer).ToString();
		}
	}
	
	/// <summary>
	/// Hides the input blocker, the continue button and every result message.
	/// </summary>
	public void TurnOffWin()
	{
		m_inputBlocker.gameObject.SetActive(false);
		m_continueButton.gameObject.SetActive(false);
		
		for (int i = 0; i < m_resultsMsg.Length; i++)
		{
			m_resultsMsg[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Hides the capture icons but keeps them in the list for reuse by ShowCaptureIcon.
	/// </summary>
	public void ClearCaptures()
	{
		foreach (UISprite icon in m_captureIcons)
		{
			icon.gameObject.SetActive(false);
		}
		
		m_numCaptures = 0;
	}
	
	
	/// <summary>
	/// Pulses every melee and ranged camp spot of the active waves for three seconds. It ping-pongs
	/// each spot's scale to 1.25 in x and y, keeping z at 1, over 0.25 seconds. Nothing is pulsed
	/// when the player's map progress equals this level's ID and that ID is 0 or 9. Any exception,
	/// such as missing wave data, is swallowed, so the pulse is skipped without error.
	/// </summary>
	private void DisplayCamps()
	{
		int mapSpotID = -1;
        try
        {
            mapSpotID = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_levelReward.m_levelID;
            if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_mapProgress == mapSpotID)
            {
                if (mapSpotID == 0 || mapSpotID == 9)
                {
                    return;
                }
            }

            RalveZo.CreepWaves wave = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;

            Vector3 scale = Vector3.one * 1.25f;
            scale.z = 1;
            for (int iSpot = 0; iSpot < wave.m_meleeSpots.Count; iSpot++)
            {
                TweenScale ts = TweenScale.Begin(wave.m_meleeSpots[iSpot].m_spot.gameObject, 0.25f, scale);
                ts.style = UITweener.Style.PingPong;
            }
            for (int iSpot = 0; iSpot < wave.m_rangedSpots.Count; iSpot++)
            {
                TweenScale ts = TweenScale.Begin(wave.m_rangedSpots[iSpot].m_spot.gameObject, 0.25f, scale);
                ts.style = UITweener.Style.PingPong;
            }
            StartCoroutine(CR_ShutoffCampspotTween());
        }
        catch (Exception)
        {
        }
	}
	
	/// <summary>
	/// After three seconds, it disables each spot's scale tween and restores unit scale. It reads
	/// the active waves again at that moment instead of reusing the list from DisplayCamps.
	/// </summary>
	private IEnumerator CR_ShutoffCampspotTween()
	{
		yield return new WaitForSeconds(3f);

        RalveZo.CreepWaves wave = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
        Vector3 scale = Vector3.one;
        scale.z = 1;
        TweenScale ts = null;
        for (int i = 0; i < wave.m_meleeSpots.Count; i++)
        {
            ts = wave.m_meleeSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
            if (ts != null)
            {
                ts.enabled = false;
            }
            wave.m_meleeSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
        }
        for (int i = 0; i < wave.m_rangedSpots.Count; i++)
        {
            ts = wave.m_rangedSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
            if (ts != null)
            {
                ts.enabled = false;
            }
            wave.m_rangedSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
        }
	}
	
    public override void Close()
    {
        base.Close();
        // Hides the early-release buttons and updates the wave counter whenever the window closes.
        TurnOffEarlyRelease();
    }

    /// <summary>
    /// Unlocks the 4x speed and hides its lock icon with no conditions.
    /// </summary>
    private void CheckSpeed()
    {
        m_4xAvailable = true;
        m_4xLock.gameObject.SetActive(false);
    }
	
	/// <summary>
	/// Stores the amount and shows it in the player's slot, then throbs the label three times. A
	/// slot with no matching label is ignored.
	/// </summary>
	public void UpdateMoney(int money, int index)
	{
        int playerIndex = GetUIIndex(index);
        if (m_moneyLabel.Length > playerIndex)
        {
			m_availableGold[playerIndex] = money;
			
            string moneyDisplay = money.ToString();

            m_moneyLabel[playerIndex].text = moneyDisplay;
            m_moneyThrob[playerIndex].m_throbCount = 3;
        }
    }
	
	/// <summary>
	/// Searches the whole scene for UIHelpData components on each click. It passes them to the help
	/// window with the board's active map help and its unique active creeps.
	/// </summary>
	public void HelpClicked()
	{
		
		
		List<RalveZo.MapHelp> mapHelpList = BridafenGameBoard.s_gameBoard.GetActiveHelp();
		m_uiHelpData = FindObjectsOfType(typeof(UIHelpData)) as UIHelpData[];

        List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.GetUniqueActiveCreeps();
		HelpWindow.s_helpWindow.ShowHelp(mapHelpList, m_uiHelpData, creeps);
	}
	
	public void PauseClicked()
	{
        CWindowManager.Singleton.OpenWindow("PauseMenu");
	}
	
	
		
    /// <summary>
    /// Flips between the two prototype camera positions by moving the board. The index flips even
    /// when m_cameraPos0 is null and the board does not move. For example, going from 0 to 1 places
    /// the board at m_cameraPos1.
    /// </summary>
    public void SwitchMPBoardPos()
    {
        m_mpCurrentLocation = 1 - m_mpCurrentLocation;
        if (BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData.m_cameraPos0 != null)
        {
            RalveZo.MapRadius pos = (m_mpCurrentLocation == 0 ? BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData.m_cameraPos0 : BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData.m_cameraPos1);
            BridafenGameBoard.s_gameBoard.transform.localPosition = pos.m_position.ToVector3();            
        }
    }

    /// <summary>
    /// Works as a toggle: when the tick speed factor already equals the 2x setting, it falls back
    /// to 1x. Otherwise it selects 2x and clears the 4x highlight. Speed4Clicked mirrors this for
    /// 4x.
    /// </summary>
    public void Speed2Clicked()
    {
        if (TickManager.s_tickManager.m_speedFactor != BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed2x)
        {
            m_2xSelected.gameObject.SetActive(true);
            m_4xSelected.gameObject.SetActive(false);
            float speed = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed2x;
            BridafenGameBoard.s_gameBoard.SpeedUpTime(speed);
        }
        else
        {
            ResetSpeed();
        }
    }

    public void Speed4Clicked()
    {
        if (TickManager.s_tickManager.m_speedFactor != BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed4x)
        {
            m_2xSelected.gameObject.SetActive(false);
            m_4xSelected.gameObject.SetActive(true);
            float speed = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed4x;
            BridafenGameBoard.s_gameBoard.SpeedUpTime(speed);
        }
        else
        {
            ResetSpeed();
        }
    }

    /// <summary>
    /// Clears both speed highlights and applies the 1x speed setting.
    /// </summary>
    public void ResetSpeed()
    {
        m_2xSelected.gameObject.SetActive(false);
        m_4xSelected.gameObject.SetActive(false);
        float speed = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_speed1x;
        BridafenGameBoard.s_gameBoard.SpeedUpTime(speed);
    }

    /// <summary>
    /// In multiplayer, the local player index maps to slot 0 and any other index to slot 1. Outside
    /// multiplayer, every index maps to slot 0.
    /// </summary>
    public int GetUIIndex(int playerIndex)
    {
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            return (playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex ? 0 : 1);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Indexes the health arrays directly with the slot, so both arrays need an entry for slot 1
    /// whenever multiplayer can call it.
    /// </summary>
    public void UpdateHealth(int health, int index)
    {
        int playerIndex = GetUIIndex(index);
        m_healthLabel[playerIndex].text = health.ToString();
        m_healthThrob[playerIndex].m_throbCount = 3;
    }

    /// <summary>
    /// Takes a pooled message and passes it the pool so it can release itself. If the pool returns
    /// no object, the reward is not shown.
    /// </summary>
    public void DisplayReward(int amount, Vector2 pos)
    {
        GameObject item = m_rewardObjectManager.GetNextObject(m_moneyMsg, true);
        if (item != null)
        {
            MessageRise rise = item.GetComponent<MessageRise>();
            rise.Go(amount, pos, m_rewardObjectManager);
        }
    }

    /// <summary>
    /// Returns null when the pool hands out no object. A non-null result stays out of the pool
    /// until ReleaseDebugSpot is called with it.
    /// </summary>
    public MessageRise DisplayDebugSpot(string msg)
    {
        GameObject item = m_rewardObjectManager.GetNextObject(m_moneyMsg, true);
        MessageRise rise = null;
        if (item != null)
        {
            rise = item.GetComponent<MessageRise>();
            rise.UseAsDebug(msg);
           
        }
        return rise;
    }

    public void ReleaseDebugSpot(MessageRise dbg)
    {
        m_rewardObjectManager.ReleaseObject(dbg.gameObject);
    }

    /// <summary>
    /// Clones the template only when every icon is already shown. For example, with one icon and
    /// one capture, the count equals 1, so a second icon is made before being activated. The grid
    /// is repositioned so the new icon is laid out.
    /// </summary>
    public void ShowCaptureIcon()
    {
        if (m_numCaptures == m_captureIcons.Count)
        {
            GameObject icon = CUtilFunctions.InstantiateSharedParent(m_captureIcon.gameObject);
            UISprite iconSprite = icon.GetComponent<UISprite>();
            m_captureIcons.Add(iconSprite);
        }
        m_captureIcons[m_numCaptures].gameObject.SetActive(true);
        m_numCaptures++;
        m_captureGrid.Reposition();
    }
	
    /// <summary>
    /// Shows the result menu with the loss message after a withdrawal. The menu scales up from
    /// 0.001 with a bounce. The continue button stays hidden until CR_LevelQuit shows it.
    /// </summary>
    public void ShowWithdraw()
    {
		if (m_collectorCollider != null)
		{
			m_collectorCollider.gameObject.SetActive(false);
		}
        m_menu.transform.localScale = Vector3.one * 0.001f;
        TweenScale ts = TweenScale.Begin(m_menu, 0.75f, Vector3.one);
        ts.method = UITweener.Method.BounceIn;
        ts.value = Vector3.one * 0.001f;
        m_continueButton.gameObject.SetActive(false);
        m_inputBlocker.gameObject.SetActive(true);
        m_resultsMsg[0].gameObject.SetActive(false);
        m_resultsMsg[1].gameObject.SetActive(true);
        m_resultsMsg[2].gameObject.SetActive(false);
		// When m_wmSequencePlayed is set, the carried win flags are cleared; otherwise they keep
		// their values.
		m_wonLastFight = (BridafenGameBoard.s_gameBoard.m_wmSequencePlayed == false) && m_wonLastFight;
		m_wonPreviously = (BridafenGameBoard.s_gameBoard.m_wmSequencePlayed == false) && m_wonPreviously;
		m_flawlessPreviously = (BridafenGameBoard.s_gameBoard.m_wmSequencePlayed == false) && m_flawlessPreviously;
	
		BridafenGameBoard.s_gameBoard.m_wmSequencePlayed = false;
        m_menu.SetActive(true);
        BridafenGameBoard.s_gameBoard.m_charSelectMenu.CloseForReal();
		
        StartCoroutine(CR_LevelQuit());
    }

    /// <summary>
    /// Stops any running victory system before creating a new one at the result sprite, drawn four
    /// depth levels below it.
    /// </summary>
    public void LevelWonEffect(UITexture sprite)
    {
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }
        if (BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_victoryParticleSystem != null)
        {
            ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_victoryParticleSystem, m_activeSystemPointer, sprite.transform, Vector3.zero, m_panel, sprite.depth - 4, 0);
        }
    }

    /// <summary>
    /// Ends the game display. It records the result for the tutorial, closes the pause menu in
    /// multiplayer, and pops up the result menu after clearing every crit icon. It picks the result
    /// message and works out the progress flags and coverage. It then hands off to the game flow
    /// with LootLoadedCallback.
    /// </summary>
    public void ShowWinner(bool won, int disconnect = 0)
    {
        BridafenGameBoard.s_gameBoard.m_gameOverTickMode = false;
	 	if (BridafenGlobalVariables.s_globalVariables.m_inTutorial)
		{
			TutorialManager.Singleton().m_userWonLastBattle = won;
		}

        CWindowManager.Singleton.ColliderClicked();
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            CWindowManager.Singleton.CloseWindow("PauseMenu");
        }
        
		if (m_collectorCollider != null)
		{
			m_collectorCollider.gameObject.SetActive(false);
		}
		m_menu.transform.localScale = Vector3.one * 0.001f;
        TweenScale ts = TweenScale.Begin(m_menu, 0.75f, Vector3.one);
        ts.method = UITweener.Method.BounceIn;
        ts.value = Vector3.one * 0.001f;
        ResetIcons();
        m_continueButton.gameObject.SetActive(false);
        m_inputBlocker.gameObject.SetActive(true);
        int localIndex = (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer ? BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex : 0);
        // True when the local player's health is unchanged from its start.
        bool failHealth = (BridafenGameBoard.s_gameBoard.m_players[localIndex].m_startHealth == BridafenGameBoard.s_gameBoard.m_players[localIndex].m_health);
        // Checks if the player used a hero and lost them to consider it not flawless
        if (failHealth && BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            failHealth &= (BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count == 0);
        }
        // For example, a win with health lost shows index 0, a loss shows index 1, and a win with
        // full health shows index 2.
        m_resultsMsg[0].gameObject.SetActive(won && !failHealth);
        m_resultsMsg[1].gameObject.SetActive(!won);
        m_resultsMsg[2].gameObject.SetActive(won && failHealth);
        if (won)
        {
            LevelWonEffect(m_resultsMsg[0]);
        }
        m_menu.SetActive(true);
        // Set before the game flow is called so that LootLoadedCallback, whenever it runs, clears
        // it afterwards and not before.
        m_lootLoadPending = true;
		
		// Coverage is 0 for a loss or during a live event. It is 1 for a win, and 2 for a win when
		// the win flag for this difficulty is already set.
		int coverage = 0;
		if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent == false)
		{
			bool storyAlreadyComplete = false;
			if (won && (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null))
			{
				if (m_wonLastFight == false)
				{
					// Records the map spot's ClearedLevel result only when the previous fight was
					// not a carried win.
					m_flawlessPreviously = BridafenGameBoard.s_gameBoard.m_currentMapSpot.ClearedLevel((RalveZo.CreepWaves.StageDifficulty)BridafenGameBoard.s_gameBoard.m_levelID);
				}
		        // Level ID 0 reads the easy win flag and 1 the medium flag. Any other ID reads the
		        // hard flag.
		        if (BridafenGameBoard.s_gameBoard.m_levelID == 0)
		        {
		            storyAlreadyComplete = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winEasyFlag.GetBool();
		        }
		        else if (BridafenGameBoard.s_gameBoard.m_levelID == 1)
		        {
		            storyAlreadyComplete = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winMedFlag.GetBool();
		        }
		        else
		        {
		            storyAlreadyComplete = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winHardFlag.GetBool();
		        }
			}
			if (m_wonLastFight == false)
			{
				m_wonPreviously = storyAlreadyComplete;
			}
			
			if (won)
			{
		        coverage = 1;
				if (storyAlreadyComplete)
				{
					coverage++;
				}
			}
			// A win always sets the flag. A loss keeps the earlier value unless m_wmSequencePlayed
			// is set.
			m_wonLastFight = won || ((BridafenGameBoard.s_gameBoard.m_wmSequencePlayed == false) && m_wonLastFight);
			
			BridafenGameBoard.s_gameBoard.m_wmSequencePlayed = false;
		}
		
        BridafenGameBoard.s_gameBoard.m_charSelectMenu.CloseForReal();

        // In multiplayer the rewards popup opens at once. Single-player opens it after the
        // continue click in CR_WaitForCont.
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            CWindowManager.Singleton.OpenWindow("RewardsPopup");
            BridafenGameFlow.Singleton.FinishPVPGame(won,disconnect, BridafenGameBoard.s_gameBoard.m_waves.m_levelReward, LootLoadedCallback);
        }
        else
        {
            BridafenGameFlow.Singleton.FinishLevel(won, coverage, BridafenGameBoard.s_gameBoard.m_waves.m_levelReward, LootLoadedCallback);
        }
	}
	
	public void LootLoadedCallback()
	{
        m_lootLoadPending = false;
	}
	
    /// <summary>
    /// Saves the creep quest flags first. For single-player fights on a map spot outside live
    /// events, it reports the win or loss with player 0's health and gold. Then the board returns
    /// to setup mode.
    /// </summary>
    public void LevelComplete(bool won, FixedPoint finishedStoryDifficulty)
    {
		BridafenGlobalVariables.s_globalVariables.SaveCreepQuestFlags();
		bool notUsed = false;
		
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            TutorialManager.LevelComplete(won);
        }
        
		if (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null && BridafenGlobalVariables.s_globalVariables.m_inLiveEvent == false && BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
		{   		
			if (won)
			{
                BridafenGameBoard.s_gameBoard.m_currentMapSpot.LevelWon(BridafenGameBoard.s_gameBoard.m_players[0].m_startHealth, BridafenGameBoard.s_gameBoard.m_players[0].m_health, BridafenGameBoard.s_gameBoard.m_players[0].m_scoreGold, BridafenGameBoard.s_gameBoard.m_waves.m_stageDifficulty, out notUsed, finishedStoryDifficulty);
			}
			else
			{
                BridafenGameBoard.s_gameBoard.m_currentMapSpot.LevelLost(BridafenGameBoard.s_gameBoard.m_players[0].m_scoreGold, BridafenGameBoard.s_gameBoard.m_waves.m_stageDifficulty, out notUsed);
			}
            
		}
        BridafenGameBoard.s_gameBoard.EnterSetupMode();

        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            // Multiplayer score is local health × 10000 (only on a win), plus opponent health lost
            // × 5000, plus (active heroes − dead heroes, floored at 0) × 1000, plus whole seconds
            // left. For example, a win with 8 health, an opponent down 3, 3 heroes with 1 dead and
            // 45 seconds left scores 80000 + 15000 + 2000 + 45 = 97045.
            int score = 0;
            int factorWin = (BridafenGameBoard.s_gameBoard.m_players[BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex].m_health * 10000);
            if (!won)
            {
                factorWin = 0;
            }
            int factorOpponentHealth = Mathf.Max(BridafenGameBoard.s_gameBoard.m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false)].m_startHealth - BridafenGameBoard.s_gameBoard.m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false)].m_health, 0) * 5000;
            int factorOpponentHeroes = Mathf.Max(BridafenGameBoard.s_gameBoard.NumPlayerActiveHeroes - BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count, 0) * 1000;
            int factorTimeRemaining = (int)(decimal)(BridafenGameBoard.s_gameBoard.m_gameCountDownLength - BridafenGameBoard.s_gameBoard.m_gameCountDownTimer);
            score = Mathf.Max(factorWin + factorOpponentHealth + factorOpponentHeroes + factorTimeRemaining, 0);
            BridafenState.Singleton.m_lastScore = score;
            BridafenState.Singleton.m_highScore = false;
        }

        StartCoroutine(CR_WaitForCont());
    }

    /// <summary>
    /// Set true by the end-of-game coroutines and cleared only by GameOverContinueClicked.
    /// </summary>
    private bool m_waitingForContinue = false;
	
    /// <summary>
    /// Waits for the loot, then waits for a continue. In multiplayer the continue button is not
    /// shown here, so the wait ends only when GameOverContinueClicked is called some other way.
    /// After that it hides the menu, stops the victory particles and calls GameOver. Single-player
    /// then opens the rewards popup.
    /// </summary>
    private IEnumerator CR_WaitForCont()
    {
        //Make sure we have our loot data, because we'll need it in a bit
        while (m_lootLoadPending)
        {
            yield return null;
        }

        m_waitingForContinue = true;
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            m_continueButton.gameObject.SetActive(true);
        }
        while (m_waitingForContinue)
        {
            yield return null;
        }
        m_menu.SetActive(false);
        if (m_activeSystemPointer.m_system != null)
        {
            m_activeSystemPointer.m_system.StopAndKillParticles();
        }

        BridafenGameBoard.s_gameBoard.GameOver();
        CUIManager.Singleton.DisableDialog();
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            m_continueButton.gameObject.SetActive(false);
            m_inputBlocker.gameObject.SetActive(false);
            CWindowManager.Singleton.OpenWindow("RewardsPopup");
        }
        CloseWindow();
    }
	
	/// <summary>
	/// One second after a withdrawal, it reports a tutorial loss and enters setup mode. In
	/// multiplayer m_waitingForContinue is not set here, so the loop only waits if the flag is
	/// already true. Unlike CR_WaitForCont, this path also calls EndBattle.
	/// </summary>
	private IEnumerator CR_LevelQuit()
    {
        yield return new WaitForSeconds(1f);
		TutorialManager.LevelComplete(false);
        BridafenGameBoard.s_gameBoard.EnterSetupMode();
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            m_waitingForContinue = true;
            m_continueButton.gameObject.SetActive(true);
        }
        while (m_waitingForContinue)
        {
            yield return null;
        }
        m_menu.SetActive(false);

        BridafenGameBoard.s_gameBoard.GameOver();
        CUIManager.Singleton.DisableDialog();
        BridafenGameBoard.s_gameBoard.EndBattle();
        CloseWindow();
		m_continueButton.gameObject.SetActive(false);
		m_inputBlocker.gameObject.SetActive(false);
    }
	
    /// <summary>
    /// Ends whichever continue wait is running.
    /// </summary>
    public void GameOverContinueClicked()
    {
        m_waitingForContinue = false;
    }
	
    /// <summary>
    /// Outside the opening call, multiplayer returns at once. Otherwise each path takes the next
    /// early-release button and its start time. The button is shown only for a local path, in
    /// single-player, or for player index 2. Paths beyond the button count are counted but not
    /// shown, and buttons left over are hidden.
    /// </summary>
    public void NextWaveAvailable(RalveZo.CreepPath[] paths, FixedPoint timeBtwWave, bool start = false)
    {
        int paths2Show = 0;
		if (!start && BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer) // Don't show minion power messages for wave releases
		{
			return;
		}
		for (int i = 0; i < paths.Length; i++)
        {
            bool redundant = false;
            for (int j = i + 1; j < paths.Length; j++)
            {
            }
            bool locCheck = paths[i].m_isLocal || (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer) || (paths[i].m_playerIndex == 2) ? true : false;
            if (!redundant)
            {
                if (paths2Show < m_earlyReleases.Length)
                {
                    m_earlyReleases[paths2Show].gameObject.SetActive(locCheck);
                    m_earlyReleases[paths2Show].m_startTime = timeBtwWave;
                    m_earlyReleases[paths2Show].Locator = paths[i];
                }
                paths2Show++;
            }
           
			
        }
        for (int k = paths2Show; k < m_earlyReleases.Length; k++)
        {
            m_earlyReleases[k].gameObject.SetActive(false);
        }
        if (m_waveCnt != null)
        {
			// Game starts at wave 0
			m_waveCnt.text = BridafenGameBoard.s_gameBoard.m_waves.m_waveNumber.ToString() + " / " + BridafenGameBoard.s_gameBoard.m_waves.m_waves.Count.ToString();
        }
    }

    /// <summary>
    /// Hides every early-release button and advances the wave display to the next wave number.
    /// </summary>
    public void TurnOffEarlyRelease()
    {
        for (int k = 0; k < m_earlyReleases.Length; k++)
        {
            m_earlyReleases[k].gameObject.SetActive(false);
        }
        if (m_waveCnt != null)
        {
			// Game starts at wave 0
			m_waveCnt.text = (BridafenGameBoard.s_gameBoard.m_waves.m_waveNumber+1).ToString() + " / " + BridafenGameBoard.s_gameBoard.m_waves.m_waves.Count.ToString();
        }
    }

    /// <summary>
    /// Checks activeSelf, so a button counts as active even when a parent is hidden.
    /// </summary>
    public bool EarlyReleaseActive()
    {
        bool someActive = false;
        for (int k = 0; k < m_earlyReleases.Length; k++)
        {
            if (m_earlyReleases[k].gameObject.activeSelf)
            {
                someActive = true;
                break;
            }
        }
        return someActive;
    }

    /// <summary>
    /// Tweens both bottom buttons over 0.25 seconds after the delay, either to their stored home
    /// positions or to 150 units below them.
    /// </summary>
    public void SlideButtons(bool slideOn, float delay)
    {
        TweenPosition tp = null;
        for (int i = 0; i < 2; i++)
        {
            tp = (TweenPosition.Begin(m_bottomsButtons[i], 0.25f, m_buttonPos[i] + (slideOn ? Vector3.zero : Vector3.down * 150f)));
            tp.delay = delay;
        }
    }

    public void ActivateCollectorCollider()
    {
        if (m_collectorCollider != null)
        {
            m_collectorCollider.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Closes the board's range display and highlight, and hides the collector collider when one is
    /// assigned.
    /// </summary>
    public void CloseCollectorRange()
    {
        BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
        if (m_collectorCollider != null)
        {
            m_collectorCollider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For attack/defend levels, local player 0 sees the defender objects and any other local index
    /// sees the attacker objects. Single, split and scale levels show the head-to-head objects.
    /// Level types not listed leave the objects unchanged. Minion waves then hide the attacker
    /// objects in every case, before the two player panels are set up.
    /// </summary>
    public void SetupByLevelType()
    {
        switch (BridafenGameBoard.s_gameBoard.m_levelType)
        {
            case eLevelType.kAttDef:
                if (BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0)
                {
                    for (int i = 0; i < m_headToHeadObjects.Length; i++)
                    {
                        m_headToHeadObjects[i].gameObject.SetActive(false);
                    }
                    for (int i = 0; i < m_attackerObjects.Length; i++)
                    {
                        m_attackerObjects[i].gameObject.SetActive(false);
                    }
                    for (int i = 0; i < m_defenderObjects.Length; i++)
                    {
                        m_defenderObjects[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    for (int i = 0; i < m_headToHeadObjects.Length; i++)
                    {
                        m_headToHeadObjects[i].gameObject.SetActive(false);
                    }
                    for (int i = 0; i < m_defenderObjects.Length; i++)
                    {
                        m_defenderObjects[i].gameObject.SetActive(false);
                    }
                    for (int i = 0; i < m_attackerObjects.Length; i++)
                    {
                        m_attackerObjects[i].gameObject.SetActive(true);
                    }
                }
                break;
            case eLevelType.kSingle:
            case eLevelType.kSplit:
            case eLevelType.kScale:
                for (int i = 0; i < m_attackerObjects.Length; i++)
                {
                    m_attackerObjects[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < m_defenderObjects.Length; i++)
                {
                    m_defenderObjects[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < m_headToHeadObjects.Length; i++)
                {
                    m_headToHeadObjects[i].gameObject.SetActive(true);
                }
                break;
        }
        if (BridafenGameBoard.s_gameBoard.m_minionWavesEnabled)
        {
            for (int i = 0; i < m_attackerObjects.Length; i++)
            {
                m_attackerObjects[i].gameObject.SetActive(false);
            }
        }
        SetupPlayers();
    }

    public void SetupPlayers()
    {
        m_playerInfos[0].SetupPlayer();
        m_playerInfos[1].SetupOpponent(false);
    }
	
	/// <summary>
	/// Pops a free icon, cloning the template first when none is free, and tracks it as active.
	/// DisplayCrit passes true to SetCharacter and DisplayBlock passes false.
	/// </summary>
	public void DisplayCrit(BridafenCharacter character)
	{
		if (m_critIconFreeList.Count == 0)
		{
			GameObject icon = CUtilFunctions.InstantiateSharedParent(m_critIcon.gameObject);
			CritBlockIcon script = icon.GetComponent<CritBlockIcon>();
			m_critIconFreeList.Push(script);
		}
		
		CritBlockIcon iconInUse = m_critIconFreeList.Pop();
        m_critIconActiveList.AddLast(iconInUse);
    	iconInUse.SetCharacter(character, true);
	}
	
	public void DisplayBlock(BridafenCharacter character)
	{
		if (m_critIconFreeList.Count == 0)
		{
			GameObject icon = CUtilFunctions.InstantiateSharedParent(m_critIcon.gameObject);
			CritBlockIcon script = icon.GetComponent<CritBlockIcon>();
			m_critIconFreeList.Push(script);
		}
		
		CritBlockIcon iconInUse = m_critIconFreeList.Pop();
        m_critIconActiveList.AddLast(iconInUse);
    	iconInUse.SetCharacter(character, false);
	}
    /// <summary>
    /// Uses the same pooled icons as crits and blocks, but shows a minion.
    /// </summary>
    public void DisplayMinionPower(BridafenMinion minion)
    {
        if (m_critIconFreeList.Count == 0)
        {
            GameObject icon = CUtilFunctions.InstantiateSharedParent(m_critIcon.gameObject);
            CritBlockIcon script = icon.GetComponent<CritBlockIcon>();
            m_critIconFreeList.Push(script);
        }

        CritBlockIcon iconInUse = m_critIconFreeList.Pop();
        m_critIconActiveList.AddLast(iconInUse);
        iconInUse.SetMinion(minion);
    }
	
	/// <summary>
	/// Returns an icon to the free stack after hiding it and removing it from the active list.
	/// </summary>
	public void HideCritBlock(CritBlockIcon icon)
	{
		icon.gameObject.SetActive(false);
        m_critIconActiveList.Remove(icon);
		m_critIconFreeList.Push(icon);		
	}
	
	/// <summary>
	/// Releases active icons from the tail until the active list is empty.
	/// </summary>
	public void ResetIcons()
	{
		while (m_critIconActiveList.Count > 0)
		{
			HideCritBlock(m_critIconActiveList.Last.Value);
		}
	}

    /// <summary>
    /// Opens the pause menu only when no tutorial window holds control and no result message is
    /// visible.
    /// </summary>
    public override void Back()
    {
        if (TutorialWindow.s_tutorialWindow == null || TutorialWindow.s_tutorialWindow.HasControl() == false)
        {
            if (m_resultsMsg[0].gameObject.activeSelf == false && m_resultsMsg[1].gameObject.activeSelf == false && m_resultsMsg[2].gameObject.activeSelf == false)
            {
                PauseClicked();
            }
        }
    }
}
