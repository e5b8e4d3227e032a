/*
 * Bottom-of-screen strip for picking a hero to place on a spot. Refresh builds a single scrollable
 * row of unplaced, unselected heroes for the spot's type, ordered by dps from high to low.
 * Selecting a hero shows a ghost and a detail window, and confirming places the hero and hides the
 * strip. OnOpen pauses play outside multiplayer and slides the strip up. HideWindow starts
 * CR_Close, which slides the strip down and finishes in SlideDown, where the pause is lifted.
 * m_placedHeroCount drives the cost and "remaining" labels and the multiplayer placement limit.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CharacterSelectMenu : SelectMenu {
  private Vector3 m_charaterDetailPos;
  public GameObject m_go;
  
  public UIPanel m_scrollPanel;
  public UIScrollView m_scrollView;

  public UILabel m_cost;
  public GameObject m_costObj;
  public UILabel m_heroesRemaining;
  public GameObject m_remainingObj;

  public RadialItem[] m_radialItems;

  /// <summary>
  /// Item chosen by the first click and still awaiting confirmation; HideWindow confirms it if it
  /// is set.
  /// </summary>
  [HideInInspector]
  private RadialItem m_selectedRadialItem;
  [HideInInspector]
  public Transform m_parent;
  [HideInInspector]
  public GameObject m_locator;

  public int m_currentDisplayNum;

  protected float m_scale = 1.0f;
  public float Scale {
    set {
      // Cell size is taken from the first entry's collider plus padding, so every entry is assumed
      // to share that size.
      for (int i = 0; i < m_numEntries; i++) {
        m_radialItems[i].Scale = value;
      }

      m_scale = value;
      Vector3 size = m_radialItems[0].m_boxCollider.size;
      m_cellHeight = size.y + m_padding.y;
      m_cellWidth = size.x + m_padding.x;
    }
  }

  protected bool m_initialized;

  protected int m_numEntries;
  public Vector2 m_offset;
  public Vector2 m_padding;
  public Vector2 m_backgroundPad;
  public Vector4 m_deadSpace;
  public UISprite m_gridBackground;
  public UISprite m_gridBackgroundInterior;

  private Bounds m_bounds;
  private float m_cellHeight;
  private float m_cellWidth;
  protected float m_right;
  protected float m_left;
  protected int m_edge;


  public int m_placedHeroCount;

  protected bool m_open;
  public bool IsOpen {
    get {
      return m_open;
    }
  }

  protected bool m_shouldClose;

  private Spot m_spot;
  public Spot CurrentSpot {
    get {
      return m_spot;
    }
    set {
      m_spot = value;
      if (m_spot != null) {
        m_locator = value.gameObject;
      } else {
        m_locator = null;
      }
    }
  }

  [HideInInspector]
  public bool m_shouldUnpause;

  private bool m_closing;
  public bool IsClosing {
    get {
      return m_closing;
    }
  }

  public override void Awake() {
    base.Awake();
    m_scrollView = m_scrollPanel.gameObject.GetComponent<UIScrollView>();
  }

  /// <summary>
  /// Runs once. Entry 0 is the template object itself, and entries 1 to num-1 are clones placed
  /// under the same parent.
  /// </summary>
  public virtual void Initialize(int num) {
    if (m_initialized) {
      return;
    }

    m_numEntries = num;

    m_radialItems = new RadialItem[num];

    m_go.name = "Entry0000";//by convention, this object should be named with the suffix 0000
    m_radialItems[0] = m_go.GetComponent<RadialItem>() as RadialItem;
    m_radialItems[0].m_parent = this;

    for (int i = 1; i < m_numEntries; i++) {
      GameObject go = (GameObject)GameObject.Instantiate(m_go);
      go.name = "Entry" + i.ToString("0000");
      m_radialItems[i] = go.GetComponent<RadialItem>() as RadialItem;
      go.transform.parent = m_go.gameObject.transform.parent;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;

      m_radialItems[i].Initialize();
      m_radialItems[i].m_parent = this;
    }

    m_selectedRadialItem = null;
    m_initialized = true;
  }

  public void Refresh() {
    // Heroes already placed or already chosen are excluded, and the rest are sorted by descending
    // dps.
    List<CActiveHeroItem> activeHeroes = BridafenGameBoard.s_gameBoard.m_heroDeck.FindAll((ahi) => {
      return ahi.Hero != null && ahi.Hero.m_data.SpotType == m_spot.m_spotType &&
        !ahi.m_placed && !ahi.m_selected;
    });
    activeHeroes.Sort((aa, ba) => {
      return ba.Hero.dps.CompareTo(aa.Hero.dps);
    });
    // At least one item is always filled. With no heroes the single item gets a null CampHero and
    // shows the empty-slot look.
    m_currentDisplayNum = Mathf.Max(activeHeroes.Count, 1);
    CharacterRadialItem item = null;

    for (int i = 0; i < m_currentDisplayNum; i++) {
      item = m_radialItems[i] as CharacterRadialItem;
      item.m_spotType = m_spot.m_spotType;
      item.CampHero = activeHeroes.Count == 0 ? null : activeHeroes[i];
    }

    Vector3 pos = m_locator.transform.localPosition;
    BridafenGameBoard.s_gameBoard.DisplayHighlight(pos, m_spot);
    pos.y -= 50;

    if (activeHeroes.Count > 0) {
      if (BridafenGameBoard.s_gameBoard.m_limitNumHeroesMode) {
        m_heroesRemaining.text = (BridafenGameBoard.s_gameBoard.m_mpHeroLimit - m_placedHeroCount) + " / " + BridafenGameBoard.s_gameBoard.m_mpHeroLimit + " Questors Remaining";
      } else {
        // The cost label shows the first, highest-dps hero's cost.
        m_cost.text = activeHeroes[0].GetCost(true).ToString();
      }
    }

    if (m_locator == null) {
      return;
    }

    // Cell width and height come from the first item's bounds, so each item must already have its
    // background sized.
    InitializeBounds();

    float middle = m_bounds.center.y;

    // All entries are hidden first so entries left over from a longer earlier list do not remain
    // visible.
    for (int i = 0; i < m_numEntries; i++) {
      m_radialItems[i].gameObject.SetActive(false);
    }

    m_scrollView.ResetPosition();
    m_selectedRadialItem = null;

    int numItemsToDisplay = m_currentDisplayNum;
    int gridRows = 1;
    int gridCols = m_currentDisplayNum;

    float gridWidth = (gridCols * m_cellWidth + m_padding.x * (gridCols - 1));
    float gridHeight = gridRows * m_cellHeight + m_padding.y * (gridRows - 1);
    float startPosX = 0;
    float startPosY = (-384 + m_cellHeight * 0.5f + m_backgroundPad.y) * transform.localScale.y;

    Vector3 temp = m_scrollPanel.transform.localPosition;
    temp.x = 0;
    m_scrollPanel.transform.localPosition = temp;
    float refWidth = (float)BridafenGlobalVariables.s_globalVariables.m_refWidth;
    // Full row width is the cells plus gaps plus padding on both sides. For example, 3 cells of
    // 100 with padding 10 and side padding 20 give 360.
    float tWidth = (m_cellWidth * gridCols + m_padding.x * (gridCols - 1) + m_backgroundPad.x * 2f);
    Vector4 cr = m_scrollPanel.baseClipRegion;

    int bgWidthDiff = m_gridBackground.width - m_gridBackgroundInterior.width;
    bool canScroll = false;
    m_gridBackground.width = (int)tWidth;
    // Scrolling is enabled when the row nears the reference width (within 150). The background is
    // stretched to the full reference width in both cases.
    if (tWidth > (refWidth - 150f)) {
      m_gridBackground.width = (int)refWidth;
      canScroll = true;
    } else {
      m_gridBackground.width = (int)refWidth;
    }

    // The interior keeps the same border difference from the outer background that it had before
    // resizing.
    m_gridBackgroundInterior.width = m_gridBackground.width - bgWidthDiff;

    // The clip width is set 8 units narrower than the interior.
    cr.z = (m_gridBackgroundInterior.width) - 8;
    m_scrollPanel.baseClipRegion = cr;
    m_scrollPanel.clipOffset = Vector2.zero;
    m_scrollPanel.Refresh();

    // The first item is placed against the left edge of the interior. For example, interior 1000,
    // cell 100 and side padding 20 give x = -430, and padding 10 puts the next item at -320.
    Vector3 pos2 = Vector3.left * ((m_gridBackgroundInterior.width - m_cellWidth) * 0.5f - m_backgroundPad.x);
    for (int i = 0; i < numItemsToDisplay; i++) {
      m_radialItems[i].gameObject.SetActive(true);
      m_radialItems[i].transform.localPosition = pos2;
      pos2.x += m_cellWidth + m_padding.x;
      m_radialItems[i].Refresh();
    }

    m_scrollView.enabled = canScroll;
  }

  /// <summary>
  /// Must run after items exist, since it measures entry 0.
  /// </summary>
  public void InitializeBounds() {
    m_bounds = m_radialItems[0].Bounds();

    Vector3 size = m_bounds.size;
    m_cellHeight = size.y;
    m_cellWidth = size.x;
  }

  /// <summary>
  /// Ignored while the strip is sliding closed. In multiplayer the strip does nothing once the hero
  /// limit is reached.
  /// </summary>
  public override void Select(RadialItem ri) {
    if (m_closing) {
      return;
    }
    if ((BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
      || m_placedHeroCount < BridafenGameBoard.s_gameBoard.m_mpHeroLimit) {

      for (int i = 0; i < m_numEntries; i++) {
        if (m_radialItems[i] != ri) {
          m_radialItems[i].ClearState();
        }
      }

      m_selectedRadialItem = ri;
      CharacterRadialItem item = ri as CharacterRadialItem;

      Vector3 parentSide = m_locator.transform.localPosition;
      parentSide.z = m_locator.transform.localPosition.z;

      if (item.CampHero.Hero.m_data.m_charType != (int)eCharType.kMelee
        && item.CampHero.Hero.m_data.m_charType != (int)eCharType.kHealer) {
        BridafenGameBoard.s_gameBoard.DisplayRange(parentSide, (int)item.CampHero.Hero.m_data.m_rangeMax * 2);
      } else {
        BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
      }

      // Shows a preview of the chosen hero on the spot before it is confirmed.
      m_spot.PlaceHeroGhost(item.CampHero);
      Vector3 angleVec = ri.transform.localPosition.normalized;

      CampSelectWindow cui = CWindowManager.Singleton.GetWindow("CharacterSelectUI") as CampSelectWindow;
      cui.m_item = item.CampHero.Hero;
      Vector3 parentPosition = Vector3.zero;
      CWindowManager.Singleton.OpenWindow("CharacterSelectUI");

      int sideMultiplier = 1;

      Bounds detailBounds = NGUIMath.CalculateRelativeWidgetBounds(cui.transform, false);

      // The detail window opens on the side of the screen opposite the spot. For example, with
      // reference width 1024 and half-width 200, a spot on the right puts the window at x = -312
      // and one on the left at x = 312. m_parentSide records the side as -1 or 1.
      if (parentSide.x > 0) {
        parentPosition.x = detailBounds.extents.x - BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f;
        sideMultiplier = -1;
      } else {
        parentPosition.x = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f - detailBounds.extents.x;
      }
      // Places the detail window vertically so it sits just above the grid background at the
      // bottom of the screen.
      parentPosition.y = detailBounds.extents.y - detailBounds.center.y + m_gridBackground.height - BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f;

      cui.transform.localPosition = parentPosition;
      cui.m_parentSide = sideMultiplier;
    }
  }

  public override void ConfirmSelection(RadialItem ri) {
    if (m_closing) {
      return;
    }
    if ((BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
      || m_placedHeroCount < BridafenGameBoard.s_gameBoard.m_mpHeroLimit) {
      base.ConfirmSelection(ri);
      CharacterRadialItem item = ri as CharacterRadialItem;

      // Marking the hero as selected keeps it out of later Refresh lists.
      item.CampHero.m_selected = true;
      m_spot.RemoveGhost();
      m_spot.PlaceHero(item.CampHero);
      // The pending item is cleared before HideWindow. Otherwise HideWindow would call
      // ConfirmSelection again.
      m_selectedRadialItem = null;
      HideWindow();
    }
  }

  public void ClearSelection() {
    m_selectedRadialItem = null;
    m_spot.RemoveGhost();
    // Close takes the hide path here unless m_shouldClose was set.
    Close();
  }

  public void OnEnable() {
    if (BridafenGameBoard.s_gameBoard != null && BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer) {
      m_costObj.SetActive(false);
      m_remainingObj.SetActive(true);
    } else {
      m_costObj.SetActive(true);
      m_remainingObj.SetActive(false);
    }
  }

	/// <summary>
	/// Reopening during a slide-down resets m_closing, and CR_Close checks that flag and stops
	/// early.
	/// </summary>
	public override void OnOpen() {
    if (m_closing) {
      m_closing = false;
    }

    Vector3 pos = this.transform.localPosition;

    // Without a spot the strip is reset to a hidden resting state: count 0, first camp cost, and
    // positioned below the screen by half the reference height plus half a cell.
    if (m_spot == null || m_locator == null) {
      CurrentSpot = null;
      m_placedHeroCount = 0;
      m_cost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts[0].ToString();
      m_heroesRemaining.text = (BridafenGameBoard.s_gameBoard.m_mpHeroLimit - m_placedHeroCount) + " / " + BridafenGameBoard.s_gameBoard.m_mpHeroLimit + " Questors Remaining";
      InitializeBounds();
      // Inverts the parent's scale so the strip's overall scale is 1. For example, a parent scale
      // of 2 gives a local scale of 0.5.
      Vector3 WTF = new Vector3(1f / m_parent.localScale.x, 1f / m_parent.localScale.y, 1f / m_parent.localScale.z);
      this.transform.localScale = WTF;
      pos.y = (BridafenGlobalVariables.s_globalVariables.m_refHeight + m_cellHeight) * -0.5f * transform.localScale.y;
      this.transform.localPosition = pos;
      m_open = false;
      m_shouldClose = false;
      CloseWindow();
      return;
    } else {
      if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer) {
        //Radio game pause
        BridafenGameBoard.s_gameBoard.UiPause = true;
      }
      // Records that SlideDown should lift the UI pause when the strip goes away.
      m_shouldUnpause = true;
    }

    Vector3 WTF2 = new Vector3(1f / m_parent.localScale.x, 1f / m_parent.localScale.y, 1f / m_parent.localScale.z);
    transform.localScale = WTF2;
    Refresh();
    BridafenGameboardUi.Singleton().SlideButtons(false, 0);
    pos = Vector3.zero;
    pos.y = (-384 + m_cellHeight * 0.5f + m_backgroundPad.y) * transform.localScale.y;
    // The slide-up starts after a 0.25-second delay.
    TweenPosition tp = TweenPosition.Begin(gameObject, 0.25f, pos);

    tp.delay = 0.25f;
    m_open = true;
	}

  /// <summary>
  /// campCosts must have an entry for each count up to the limit. For example, after two placements
  /// the label shows campCosts[2] and, with a limit of 5, "3 / 5".
  /// </summary>
  public void HeroPlaced() {
    m_placedHeroCount += 1;
    m_cost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts[m_placedHeroCount].ToString();
    m_heroesRemaining.text = (BridafenGameBoard.s_gameBoard.m_mpHeroLimit - m_placedHeroCount) + " / " + BridafenGameBoard.s_gameBoard.m_mpHeroLimit + " Questors Remaining";
  }

  /// <summary>
  /// Must follow a matching HeroPlaced, so the count stays at least 0 and can index campCosts.
  /// </summary>
  public void HeroSold() {
    m_placedHeroCount -= 1;
    m_cost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts[m_placedHeroCount].ToString();
    m_heroesRemaining.text = (BridafenGameBoard.s_gameBoard.m_mpHeroLimit - m_placedHeroCount) + " / " + BridafenGameBoard.s_gameBoard.m_mpHeroLimit + " Questors Remaining";
  }

  /// <summary>
  /// Called by the slide-down tween when it finishes. It clears all items, removes the window and
  /// lifts the pause unless a tutorial state is holding it.
  /// </summary>
  public void SlideDown() {
    m_closing = false;
    for (int i = 0; i < m_numEntries; i++) {
      m_radialItems[i].Clear();
    }
    m_selectedRadialItem = null;
    CWindowManager.Singleton.RemoveWindow(this);
    if (m_shouldUnpause) {
      if (TutorialManager.Singleton() == null || TutorialManager.Singleton().m_activeEntry == null || !TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused()) {
        BridafenGameBoard.s_gameBoard.UiPause = false;
      }
    }
  }

  public void ShowCost(bool showCost) {
    if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer) {
      m_costObj.SetActive(showCost);
    } else {
      m_remainingObj.SetActive(showCost);
    }
  }

  /// <summary>
  /// With a pending selection, hiding confirms it instead. ConfirmSelection then calls back here
  /// with no selection and takes the closing branch.
  /// </summary>
  public void HideWindow() {
    if (!m_open) {
      return;
    }
    if (m_selectedRadialItem != null) {
      ConfirmSelection(m_selectedRadialItem);
    } else {
      for (int i = 0; i < m_numEntries; i++) {
        m_radialItems[i].ClearState();
      }
      m_selectedRadialItem = null;
      BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
      m_closing = true;
      m_open = false;
      // Unity cannot start coroutines on an inactive GameObject, so the slide-down runs only while
      // the strip is active.
      if (gameObject.activeSelf) {
        StartCoroutine(CR_Close());
      }
    }
  }

  /// <summary>
  /// Setting m_shouldClose makes Close do a full teardown instead of just hiding. Any running slide
  /// tween is then disabled.
  /// </summary>
  public void CloseForReal() {
    m_shouldClose = true;
    HideWindow();
    Close();
    TweenPosition tp = gameObject.GetComponent("TweenPosition") as TweenPosition;
    if (tp != null) {
      tp.enabled = false;
    }
  }

  public override void Close() {
    if (m_shouldClose) {
      for (int i = 0; i < m_numEntries; i++) {
        m_radialItems[i].ClearState();
      }
      m_shouldClose = false;
      m_selectedRadialItem = null;
      base.Close();
      CWindowManager.Singleton.RemoveWindow(this);
      BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
      if (TutorialManager.Singleton() == null || TutorialManager.Singleton().m_activeEntry == null || !TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused()) {
        BridafenGameBoard.s_gameBoard.UiPause = false;
      }
    } else {
      HideWindow();
    }
  }

  /// <summary>
  /// Waits two frames. If OnOpen reopened the strip in the meantime, m_closing is false and the
  /// close is abandoned.
  /// </summary>
  System.Collections.IEnumerator CR_Close() {
    yield return null;
    yield return null;
    if (!m_closing) {
      Debug.Log(m_closing);
      yield break;
    }
    m_locator = null;

    CWindow csw = CWindowManager.Singleton.GetWindow("CharacterSelectUI");
    csw.CloseWindow();
    BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
    BridafenGameboardUi.Singleton().SlideButtons(true, 0.25f);
    // Slides the strip down by the background height less three times the vertical padding.
    // SlideDown runs when the tween finishes.
    TweenPosition tp = TweenPosition.Begin(gameObject, 0.25f, this.transform.localPosition + Vector3.down * ((m_gridBackground.height - m_backgroundPad.y * 3) * transform.localScale.y));
    tp.delay = 0f;
    tp.eventReceiver = this.gameObject;
    tp.callWhenFinished = "SlideDown";
  }

  /// <summary>
  /// Back input is ignored while the tutorial window has control.
  /// </summary>
  public override void Back() {
    if (TutorialWindow.s_tutorialWindow == null || !TutorialWindow.s_tutorialWindow.HasControl()) {
      CloseWindow();
    }
  }
}
