/*
 * Shows the evolution screen for a hero: the two parent heroes, the evolved result, the predicted
 * stats and the coin cost of evolving. OnOpen reads both parents from the shared game state and
 * looks up the next-evolution hero data and preview. RefreshItem then fills every label from
 * m_item; Reset and UndoClick change only the second parent and refresh again. StartEvolution runs
 * the game-flow evolve coroutine alongside a fade. MoveOn opens the hero modification window only
 * once both the evolve callback and the fade have finished, in whichever order they arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvolutionWindow : CWindow
{
	public TweenPosition m_tweenH1;

	public TweenPosition m_tweenH2;

	public TweenScale m_tweenScale1;

	public TweenScale m_tweenScale2;

	public TweenColor m_tweenColor;

	public UILabel[] m_attack;

	public UILabel[] m_health;

	public UILabel[] m_speed;

	public UILabel[] m_dps;

	public GameObject[] m_dpsGOs;

	public HeroIcon[] m_heroImage;

	public UnityEngine.Color m_hiddenColor;

	public UnityEngine.Color m_secondaryColor;

	public UILabel[] m_bonusPer;

	public GameObject m_selectGO;

	public GameObject[] m_upgradeGOs;

	public UISprite[] m_attackSecondary;

	public UISprite[] m_attackIcons;

	public UISprite[] m_DPSIcons;

	public UILabel m_coins;

	public Vector2 m_offset;

	public UILabel[] m_cost;

	public UISlideDetector m_slideDet;

	public UISprite m_fadeSprite;

	public UIButton m_pickNewHeroButton;

	public UIButton m_homeButton;

	protected bool m_initialized;

	private int m_evoCost;

	/// <summary>
	/// Slot 0 holds the hero being evolved and slot 1 the second parent, which stays null until one
	/// is picked. Slot 2 is never assigned in this class, but Close clears it.
	/// </summary>
	private CHeroItem[] m_item;

	private bool m_evolutionStarted;

	[HideInInspector]
	public float[] m_attackTotal;

	[HideInInspector]
	public float[] m_healthTotal;

	[HideInInspector]
	public float[] m_speedTotal;

	[HideInInspector]
	public float[] m_dpsTotal;

	private HeroData m_evoHeroData;

	private RalveZo.HeroPreview m_evoPreviewData;

	private Vector2 m_faceDir = new Vector2(0f, -1f);

	private RalveZo.HeroPreview[] m_parents = new RalveZo.HeroPreview[2];

	/// <summary>
	/// RefreshItem restores the first image to this position after tweens have moved or scaled it.
	/// </summary>
	private Vector3 m_hero1StartingPos;

	/// <summary>
	/// m_receivedMsg and m_finishTween gate MoveOn. EvolveCallback and CR_NextWindow each set their
	/// own flag and call MoveOn only if the other flag is already set.
	/// </summary>
	private bool m_receivedMsg;

	private bool m_finishTween;

	public override void Awake()
	{
		base.Awake();
		m_attackTotal = new float[3];
		m_healthTotal = new float[3];
		m_speedTotal = new float[3];
		m_dpsTotal = new float[3];
		m_item = new CHeroItem[3];
		// This is read in Awake, before any refresh can move the image, so it holds the layout
		// position.
		m_hero1StartingPos = m_heroImage[0].transform.localPosition;
	}

	public override void Start()
	{
		base.Start();
		Initialize();
	}

	/// <summary>
	/// Rebuilds the whole screen from m_item. Slot 0 must be non-null, because its rarity,
	/// evolution, level and target type are read unconditionally. Slot 1 picks one of two layouts:
	/// offset image, secondary colour, bonus and predicted totals; or '?' labels, hidden colour and
	/// the select prompt.
	/// </summary>
	protected void RefreshItem()
	{
		if (m_item != null)
		{
			// EvolveCallback leaves shrink tweens on the parent images. Disabling them before the
			// scale reset stops them from shrinking the images again.
			if (m_tweenScale1 != null) {
				m_tweenScale1.enabled = false;
			}
            if (m_tweenScale2 != null) {
				m_tweenScale2.enabled = false;
            }

			// Hides the fade overlay that StartEvolution raises.
			m_fadeSprite.alpha = 0f;
			m_fadeSprite.gameObject.SetActive(false);

			m_coins.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.GetCurrency (0));

			for (int i = 0; i < m_upgradeGOs.Length; i++)
			{
				m_upgradeGOs[i].SetActive(m_item[1] != null);
			}
			m_selectGO.SetActive(m_item[1] == null);
			m_heroImage[0].transform.localScale = Vector3.one;
			m_heroImage[1].transform.localScale = Vector3.one;
			m_heroImage[0].transform.localPosition = m_hero1StartingPos;
			if (m_item[1] == null)
			{
				// The empty placeholder sits at the first image's height, with x and z zeroed.
				m_heroImage[1].transform.localPosition = Vector3.up * m_heroImage[0].transform.localPosition.y;
				m_heroImage[1].color = m_hiddenColor;
			}
			else
			{
				// The second parent is offset from the first by m_offset. For example, a start of
				// (0,0,0) and an offset of (40,-20) place it at (40,-20,0).
				m_heroImage[1].transform.localPosition = m_heroImage[0].transform.localPosition + (Vector3.up * m_offset.y) + (Vector3.right * m_offset.x);
				m_heroImage[1].color = m_secondaryColor;

				m_slideDet.Init ();
			}
			// Indices 0 and 1 of the stat label arrays are the per-parent columns. Index 2 holds
			// the predicted total and index 3 the total plus diff.
			for (int j = 0; j < 2; j++)
			{
				if (m_item[j] == null)
				{
					m_attack[j].text = "?";
					m_health[j].text = "?";
					m_speed[j].text = "?";
					m_dps[j].text = "?";
					m_selectGO.SetActive(true);
				}
				else
				{
					m_attack[j].text = m_item[j].m_attack.ToString("0.#");
					// Health and speed are truncated by the int cast, while attack keeps one
					// optional decimal. For example, 12.34 shows as 12.3 and 12 shows as 12.
					m_health[j].text = ((int)m_item[j].m_health).ToString();
					m_speed[j].text = ((int)m_item[j].m_attSpeed).ToString();
					m_dps[j].text = string.Format(IdolLanguage.Get("ew.ref.persec"), CalcDPS(m_item[j].m_attack, m_item[j].m_attSpeed).ToInt().ToString("0"));

					// Heroes that target friends show their status-effect icons. A stat-altering
					// effect makes attack and DPS percentages, which is why the suffix is added.
					if (m_item[j].m_data.m_targetType == TargetType.kFriendArea || m_item[j].m_data.m_targetType == TargetType.kFriends)
					{
						foreach (UISprite icon in m_attackSecondary)
						{
							CUtilFunctions.SetSprite(icon, m_item[j].m_data.statusEffect.UiSecondaryIcon());
						}

						foreach (UISprite icon in m_attackIcons)
						{
							CUtilFunctions.SetSprite(icon, m_item[j].m_data.statusEffect.UiIconString());
						}

						foreach (UISprite icon in m_DPSIcons)
						{
							CUtilFunctions.SetSprite(icon, m_item[j].m_data.statusEffect.UiIconString() + "_sec");
						}
						
						if (m_item[j].m_data.statusEffect.statusType == StatusType.kStatAltering)
						{
							m_attack[j].text += "%";
							m_dps[j].text += "%";
						}
					}
				}
			}

			// The cost is a formula string from game settings, evaluated with R as the first
			// hero's rarity and E as its current evolution. The result is truncated to an int and
			// cached in m_evoCost, which HeroSelect uses for its affordability check.
			Dictionary<string,Fixed32> evoVariables = new Dictionary<string,Fixed32>();

			string evoCostString = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_evolutionCost;
			evoVariables.Add("R", m_item[0].m_data.m_rarity);
			evoVariables.Add("E", m_item[0].m_data.m_evolution);

			m_evoCost = BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(evoCostString, evoVariables).ToInt();

			foreach (UILabel lbl in m_cost)
			{
				lbl.text = string.Format ("{0:n0}", m_evoCost);
			}

			int newEvoXp = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_rarityEvoXPTable[m_item[0].m_data.m_rarity - 1, m_item[0].m_data.m_evolution - 1];

			// Each parent contributes its stats times 5 hundredths, or FixedPoint.Point1 at level
			// 5. The bonus label shows the multiplier times 100, rounded, so the base case reads
			// '5%'.
			FixedPoint item1mult = FixedPoint.FromHundreths(5);

			if (m_item [0].m_level == 5) {
				item1mult = FixedPoint.Point1;
			}

			m_bonusPer[0].text = (item1mult * 100).RoundToInt () + "%";

			if (m_item[1] != null)
			{
				FixedPoint item2mult = FixedPoint.FromHundreths(5);

				m_selectGO.SetActive(false);

				if (m_item[1].m_level == 5) {
					item2mult = FixedPoint.Point1;
				}

				m_bonusPer[1].text = (item2mult * 100).RoundToInt ()  + " %";

				int i = 2;

				// Predicted stat = evolved hero's base + each parent's stat × its multiplier. For
				// example, base attack 100 with parents at 40 and 60, both at 5 hundredths, gives
				// 100 + 2 + 3 = 105. The '/ ' figure also adds the evolved hero's diff.
				Fixed32 totalAttack = m_evoHeroData.m_baseAttack + m_item[0].m_attack * item1mult + m_item[1].m_attack * item2mult;
				Fixed32 totalAttackWithDiff = totalAttack + m_evoHeroData.m_baseAttackDiff;

				Fixed32 totalHealth = m_evoHeroData.m_baseHealth + m_item[0].m_health * item1mult + m_item[1].m_health * item2mult;
				Fixed32 totalHealthWithDiff = totalHealth + m_evoHeroData.m_baseHealthDiff;

				FixedPoint totalSpeed = m_evoHeroData.m_baseAttSpeed + m_item[0].m_attSpeed * item1mult + m_item[1].m_attSpeed * item2mult;
				FixedPoint totalSpeedWithDiff = totalSpeed + m_evoHeroData.m_baseAttSpeedDiff;

				m_attack[i].text = totalAttack.ToInt().ToString();
				m_attack[3].text = "/ " + totalAttackWithDiff.ToInt().ToString();

				m_health[i].text = totalHealth.ToInt().ToString();
				m_health[3].text = "/ " + totalHealthWithDiff.ToInt().ToString();

				m_speed[i].text = totalSpeed.ToInt().ToString();
				m_speed[3].text = "/ " + totalSpeedWithDiff.ToInt().ToString();

				// DPS is predicted from the totals without the diffs.
				m_dps[i].text = string.Format(IdolLanguage.Get("ew.ref.persec"), CalcDPS(totalAttack, totalSpeed).ToInt().ToString("0"));
			}
			else
			{
				int i = 2;

				m_attack[i].text = "?";
				m_attack[3].text = "/ ?";

				m_health[i].text = "?";
				m_health[3].text = "/ ?";

				m_speed[i].text = "?";
				m_speed[3].text = "/ ?";

				m_dps[i].text = "?";
				m_bonusPer[1].text = "?%";
			}

			UpdateIcons ();

			for (int i = 0; i < m_dpsGOs.Length; i++)
			{
				// DPS rows are hidden only when the first hero targets friends with a
				// stat-altering effect. In that case the attack total gets '%', unless it still
				// reads '?'.
				m_dpsGOs[i].SetActive(!((m_item[0].m_data.m_targetType == TargetType.kFriendArea || m_item[0].m_data.m_targetType == TargetType.kFriends) && m_item[0].m_data.statusEffect.statusType == StatusType.kStatAltering));
			}
			if (!m_dpsGOs[0].activeSelf && !m_attack[3].text.Contains("?"))
			{
				m_attack[3].text += "%";
			}
		}
	}

	/// <summary>
	/// When the first hero's m_charType is not 4, this hides the secondary attack icons and resets
	/// the attack and DPS icons to hit sprites. That overrides whatever RefreshItem's per-hero loop
	/// set; charType 4 keeps those icons.
	/// </summary>
	private void UpdateIcons()
	{
		if (m_item[0].m_data.m_charType != 4)
		{
			for (int i = 0; i < m_attackSecondary.Length; i++)
			{
				m_attackSecondary[i].gameObject.SetActive(false);
			}
			
			foreach (UISprite icon in m_attackIcons)
			{
				CUtilFunctions.SetSprite(icon, "icon_hit");
			}
			
			foreach (UISprite icon in m_DPSIcons)
			{
				CUtilFunctions.SetSprite(icon, "icon_hit_sec");
			}
		}
	}

	/// <summary>
	/// Multiplies attack by a rate interpolated between the settings' min and max speed, using
	/// speed × one thousandth as the factor. For example, speed 500 gives factor 0.5, so with min 1
	/// and max 3 the rate is 2 and attack 10 yields 20.
	/// </summary>
	private Fixed32 CalcDPS(Fixed32 att, FixedPoint speed)
	{
		return att * Fixed32.Lerp((Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, speed * FixedPoint.FromThousandths(1));
	}

	public virtual void Initialize()
	{
		if (!m_initialized)
		{
			m_initialized = true;
		}
	}

	/// <summary>
	/// Choosing a second parent requires at least m_evoCost of currency 0, which RefreshItem must
	/// already have computed. With less, a dialog offers to open the store.
	/// </summary>
	public void HeroSelect()
	{
		if (BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(0) < m_evoCost)
        {
          CUIManager.Singleton.EnableDialog( IdolLanguage.Get( "ew.heroSel.title" ),
                                             IdolLanguage.Get( "ew.heroSel.msg" ), 
                                             IdolLanguage.Get( "ew.heroSel.cancel" ), 
                                             IdolLanguage.Get( "ew.heroSel.store" ), 
                                             null,
                                             OpenStore );
        }
        else
        {
            InventoryWindow window = (InventoryWindow)CWindowManager.Singleton.GetWindow("InventoryWindow");
            CWindowManager.s_windowManager.OpenWindow("InventoryWindow");
        }
	}

	public void OpenStore()
	{
		// Ignored while the tutorial has control.
		if (TutorialWindow.s_tutorialWindow != null && TutorialWindow.s_tutorialWindow.HasControl())
		{
			return;
		}
		
		// The store window is configured before it opens, so it opens on its item list at the
		// "blue" entry.
		StoreWindow window = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
		window.DisplayItems = true;
		window.m_itemToOpenTo = "blue";
		CWindowManager.Singleton.OpenWindow("StoreWindow");
	}

	private IEnumerator CR_LateOpen()
	{
		yield return null;

		m_heroImage[0].Depth = 100;
		m_heroImage[1].Depth = 90;

		m_heroImage[2].color = m_hiddenColor;
	}

	/// <summary>
	/// Needs a current selected hero, since its m_nextEvolution keys the evolved HeroData and that
	/// data's key finds the preview. The depths keep the first parent drawn above the second.
	/// </summary>
	public override void OnOpen()
	{
		base.OnOpen();
		m_evolutionStarted = false;
		m_item[0] = BridafenState.Singleton.m_currentSelectedHero;
		m_item[1] = BridafenState.Singleton.m_selectedEvolveHero;
		m_heroImage[0].HeroItem = m_item[0];
		m_heroImage[1].HeroItem = m_item[1];
		m_heroImage[0].Depth = 100;
		m_heroImage[1].Depth = 90;
		m_evoHeroData = (HeroData)StaticDatatableManager.Singleton.GeTableObjPtr("HeroDefs", m_item[0].m_data.m_nextEvolution);
		m_evoPreviewData = CStaticDataCache.Singleton.FindPreviewData(m_evoHeroData.key);

		if (m_tweenColor != null) {
			m_tweenColor.enabled = false;
		}
		
		// The third image shows the evolved hero, dimmed to the hidden colour until a successful
		// evolve tints it white.
		m_heroImage[2].DefID = Convert.ToInt32(m_evoPreviewData.m_heroData.key);
		m_heroImage[2].color = m_hiddenColor;
		
		RefreshItem();
	}

	/// <summary>
	/// Reloads only slot 1 from the shared state. Slot 0 and the evolved data stay as OnOpen set
	/// them.
	/// </summary>
	public override void Reset()
	{
		m_item[1] = BridafenState.Singleton.m_selectedEvolveHero;
		m_heroImage[1].HeroItem = m_item[1];
		RefreshItem();
	}

	void StartSlide()
	{
		m_evolutionStarted = true;
	}

	/// <summary>
	/// Clears both gate flags first so a previous run cannot satisfy the gate. It then starts the
	/// evolve coroutine and a 0.5 s fade to opaque after a 0.1 s delay; when the fade ends,
	/// AlphaFinished is called by name on this object.
	/// </summary>
	void StartEvolution()
	{
		m_receivedMsg = false;
		m_finishTween = false;

		StartCoroutine(BridafenGameFlow.Singleton.CR_Evolve(m_item[0], m_item[1], new BridafenGameFlow.EvolveCallback(EvolveCallback)));

		m_fadeSprite.gameObject.SetActive (true);
		TweenAlpha fadeAlpha = TweenAlpha.Begin (m_fadeSprite.gameObject, 0.5f, 1f);
		fadeAlpha.delay = 0.1f;
		fadeAlpha.callWhenFinished = "AlphaFinished";
		fadeAlpha.eventReceiver = this.gameObject;
	}

	private void AlphaFinished()
	{
		StartCoroutine (CR_NextWindow ());
	}

	/// <summary>
	/// Waits a further 0.25 s, then marks the fade done. MoveOn runs here only if the evolve
	/// callback has already arrived.
	/// </summary>
	private IEnumerator CR_NextWindow()
	{
		yield return new WaitForSeconds (0.25f);

		m_finishTween = true;
		if (m_finishTween && m_receivedMsg)
		{
			MoveOn();
		}
	}

	/// <summary>
	/// Closes this window and opens the hero modification window flagged as coming from evolution,
	/// with its evolve background shown.
	/// </summary>
	private void MoveOn()
	{
		CloseWindow();
		DescriptionWindow window = (DescriptionWindow)CWindowManager.Singleton.GetWindow("HeroModificationWindow");
		window.m_fromEvolve = true;
		window.m_fromEvoleBG.gameObject.SetActive (true);
		CWindowManager.Singleton.OpenWindow("HeroModificationWindow");
	}

	/// <summary>
	/// Clears only the local slot. The shared m_selectedEvolveHero is untouched, so Reset would
	/// bring that hero back.
	/// </summary>
	public void UndoClick()
	{
		m_item[1] = null;
		RefreshItem();
    }

	private IEnumerator CR_TEST(BridafenGameFlow.EvolveCallback ecb)
	{
		yield return new WaitForSeconds(1f);
		ecb(true, BridafenState.Singleton.m_currentSelectedHero);
	}

	/// <summary>
	/// On success, stores the evolved hero as current, shrinks both parents to 0.01 scale and tints
	/// the evolved image white over 0.5 s. On failure, closes the related windows, shows a sync
	/// dialog and reloads the player.
	/// </summary>
	private void EvolveCallback(bool success, CHeroItem item)
	{
		if (success)
		{
			BridafenState.Singleton.m_currentSelectedHero = item;
			BridafenState.Singleton.m_currentUIHeroState = BridafenState.UIHeroState.Info;

			m_tweenScale1 = TweenScale.Begin(m_heroImage[0].gameObject, 0.5f, Vector3.one * 0.01f);
			m_tweenScale2 = TweenScale.Begin(m_heroImage[1].gameObject, 0.5f, Vector3.one * 0.01f);
			m_tweenColor = TweenColor.Begin(m_heroImage[2].gameObject, 0.5f, Color.white);
			
			for (int i = 0; i < m_upgradeGOs.Length; i++)
			{
				m_upgradeGOs[i].SetActive(false);
			}
			m_receivedMsg = true;
			if (m_receivedMsg && m_finishTween)
			{
				MoveOn();
			}
		}
		else
		{
			CWindowManager.s_windowManager.CloseWindow("EvolutionResultsWindow");
			CWindowManager.s_windowManager.CloseWindow("HeroModificationWindow");
			CWindowManager.s_windowManager.CloseWindow("InventoryWindow");
			CUIManager.Singleton.EnableWaitingDialog();
			CUIManager.Singleton.EnableDialog( IdolLanguage.Get( "gb.sync.title" ), IdolLanguage.Get( "gb.sync.msg" ), IdolLanguage.Get( "gb.start.ok" ));
            BridafenGameFlow.Singleton.LoadPlayer();
		}
	}

	/// <summary>
	/// Slot 0 and the evolved preview must still be set here, because their icon names are unloaded
	/// before the slots are cleared.
	/// </summary>
	public override void Close()
	{
		base.Close();
		WebImageManager.Singleton.UnloadImage(m_item[0].m_previewData.m_iconBigName, false);
		WebImageManager.Singleton.UnloadImage(m_item[0].m_previewData.m_iconBigName, false);
		WebImageManager.Singleton.UnloadImage(m_evoPreviewData.m_iconBigName, false);
		Resources.UnloadUnusedAssets();

		for (int i = 0; i < 3; i++)
		{
			m_item[i] = null;
		}
	}

	/// <summary>
	/// Closes only when the home button is enabled, the tutorial does not hold control and
	/// StartSlide has not begun an evolution.
	/// </summary>
	public override void Back ()
	{
		if (m_homeButton.enabled)
		{
			if(TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl())
			{
		        if (!m_evolutionStarted)
		        {
		          CloseWindow();
		        }
	      	}
		}
	}
}
