/*
 * Runs a modal help overlay that marks points of interest with bouncing prompt buttons and shows a
 * text or creep panel when one is picked. ShowHelp is the entry point: it lazily builds a pool of
 * prompt objects, places one prompt per map help entry, UI help element and active creep, resets
 * to the prompt list and opens the window by name. HelpDisplayObject.Clicked forwards to
 * HelpClicked, which hides all prompts and enters help mode; a background click returns to the
 * prompts or, from the prompt list, closes the window. Opening pauses the board outside
 * multiplayer, and closing unpauses it unless a tutorial step holds the pause.
 */
using UnityEngine;
using System.Collections.Generic;
using DataEditor;
using RalveZo;
using System;

/// <summary>
/// Prompt button that hops at random intervals above its resting position; m_pos is where it rests
/// and m_bouncePos where it is drawn, which LateUpdate turns into a local position.
/// </summary>
public class HelpDisplayObject : MonoBehaviour
{
    public UIButton m_uiButton;
    [HideInInspector]
    public HelpData m_helpData;
    [HideInInspector]
    public HelpWindow m_helpWindow;
    [HideInInspector]
    public BridafenCreep m_creep;

    /// <summary>
    /// Setting Pos also resets m_bouncePos so the prompt is drawn at the new place even before the
    /// next Update.
    /// </summary>
    [HideInInspector]
    public Vector2 Pos
    {
        get
        {
            return m_pos;
        }
        set
        {
            m_pos = value;
            m_bouncePos = value;
        }
    }
    
    Vector2 m_bouncePos;
    Vector2 m_pos;
    BounceState m_state;
    float m_bounceTimer;
    float m_bounceHeight;
    float m_bounceSpeed;
    const float c_minBounce = 30f;
    const float c_maxBounce = 60f;
    const float c_minBounceDelay = 0.1f;
    const float c_maxBounceDelay = 0.3f;
    const float c_bounceGravity = -100f;
    enum BounceState
    {
        kIdle,
        kBouncing,
    }

    [HideInInspector]
    public bool m_worldCoords;

    public Color color
    {
        set
        {
            m_uiButton.defaultColor = value;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Alternates between an idle wait of 0.1–0.3 s and a hop launched at 30–60 units/s against a
    /// gravity of −100; m_bounceTimer starts at 0, so the first frame already launches a hop.
    /// </summary>
    void Update()
    {
        switch(m_state)
        {
            case BounceState.kIdle:
                {
                    m_bounceTimer -= Time.deltaTime;
                    if (m_bounceTimer < 0)
                    {
                        m_state = BounceState.kBouncing;
                        m_bounceSpeed = UnityEngine.Random.Range(c_minBounce, c_maxBounce);
                        m_bounceHeight = 0.0f;
                    }
                }
                break;
            case BounceState.kBouncing:
                {
                    // Gravity is applied in two half steps around the height update, which stays
                    // exact for constant gravity: a launch at 50 peaks at 50² / 200 = 12.5 and
                    // lands after 1 s.
                    m_bounceSpeed = m_bounceSpeed + c_bounceGravity * Time.deltaTime / 2.0f;
                    m_bounceHeight = m_bounceHeight + m_bounceSpeed * Time.deltaTime;
                    m_bounceSpeed = m_bounceSpeed + c_bounceGravity * Time.deltaTime / 2.0f;
                    if (m_bounceHeight < 0.0f)
                    {
                        m_bounceHeight = 0.0f;
                        m_bounceTimer = UnityEngine.Random.Range(c_minBounceDelay, c_maxBounceDelay);
                        m_bounceHeight = 0.0f;
                        m_state = BounceState.kIdle;
                    }
                }
                break;
        }

        m_bouncePos = m_pos;
        m_bouncePos.y += m_bounceHeight;
    }

    public void LateUpdate()
    {
        // Board positions are multiplied by the game board's local scale and offset by its local
        // position, so the prompt follows changes to that transform; UI positions are used
        // unchanged. Only x and y carry over, leaving z at 0.
        if (m_worldCoords)
        {
            Vector2 ss = m_bouncePos;
            var scale = BridafenGameBoard.s_gameBoard.transform.localScale;
            ss.x *= scale.x;
            ss.y *= scale.y;
            Vector3 pos = ss + (Vector2)(BridafenGameBoard.s_gameBoard.transform.localPosition);
            transform.localPosition = pos;
        }
        else
        {
            transform.localPosition = m_bouncePos;
        }
    }

    public void Clicked()
    {
        m_helpWindow.HelpClicked(this);
    }
}

public class HelpWindow : CModalWindow
{
    /// <summary>
    /// Number of prompt objects preloaded into the pool; ShowHelp skips any entry for which
    /// GetNextObject returns null.
    /// </summary>
    const int c_maxHelpItems = 32;

    public HelpDisplayObject m_helpDisplayPrefab;
    public GameObject m_helpTextDisplay;
    public UILabel m_title;
    public UILabel m_text;
    public UIScrollView m_scrollView;

    public GameObject m_normalHelpRoot;
    public GameObject m_creepHelpRoot;
    Transform m_mapItemParent;
    Transform m_uiItemParent;
    public UILabel m_creepText;
    public UIWebImage m_creepWebImage;
    public UISprite m_creepAffinity;
    public static HelpWindow s_helpWindow;
    CreepPreview m_creepPreview;
    bool m_initialized;

    [HideInInspector]
    public GameObjectPoolManager m_helpPromptManager;
    List<HelpDisplayObject> m_activeHelpDisplays = new List<HelpDisplayObject>();

    #region Members_Functions

    enum Mode
    {
        kIdle,
        kShowingQuestions,
        kShowingHelp,
    }
    /// <summary>
    /// kShowingQuestions means the prompts are visible; kShowingHelp means a help panel is open
    /// with the prompts hidden.
    /// </summary>
    Mode m_mode;

    static Color s_monsterColor = new Color(0.7294118f, 0.1882353f, 0.1882353f);
    static Color s_normalColor = Color.white;
    public override void Awake()
    {
        base.Awake();
        s_helpWindow = this;
    }

    #region SuperClass_Overrides

    void PauseVanished()
    {
        if (TutorialManager.Singleton() == null ||
            TutorialManager.Singleton().m_activeEntry == null ||
            TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused() == false)
        {
            BridafenGameBoard.s_gameBoard.UiPause = false;
        }

        CloseWindow();
    }

    public override void OnOpen()
    {
        base.OnOpen();

        // Multiplayer games are not paused while help is shown.
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            BridafenGameBoard.s_gameBoard.UiPause = true;
        }
        // Routes background clicks to BgClicked and enables the board drag panel while open; Close
        // undoes both.
        CWindowManager.s_windowManager.m_colliderCallback = BgClicked;

        CWindowManager.s_windowManager.EnableDragPanel(BridafenGameBoard.s_gameBoard.m_boardDragPanel);
    }

    public override void Close()
    {
        CWindowManager.s_windowManager.m_colliderCallback = null;
        CWindowManager.s_windowManager.EnableDragPanel(null);
        // Returns every prompt to the pool; the pause check below matches the one in
        // PauseVanished, so a paused tutorial step stays paused.
        m_activeHelpDisplays.Clear();
        m_helpPromptManager.ReleaseAllObjects(m_helpDisplayPrefab.gameObject);

        if (TutorialManager.Singleton() == null ||
            TutorialManager.Singleton().m_activeEntry == null ||
            TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused() == false)
        {
            BridafenGameBoard.s_gameBoard.UiPause = false;
        }

        base.Close();
    }

    #endregion

    /// <summary>
    /// Returns true only when it closed the window; from help mode it goes back to the prompt list
    /// and returns false.
    /// </summary>
    public bool BgClicked()
    {
        if (m_mode == Mode.kShowingQuestions)
        {
            CloseWindow();
            return true;
        }
        
        if (m_mode == Mode.kShowingHelp)
        {
            RemoveHelpText();
        }

        return false;
    }

    public void HelpClicked(HelpDisplayObject hdo)
    {
        for (int i = 0; i < m_activeHelpDisplays.Count; ++i)
        {
            m_activeHelpDisplays[i].gameObject.SetActive(false);
        }

        // Creep prompts carry a creep and no help data, so m_creep decides which panel opens.
        if (hdo.m_creep == null)
        {
            ShowNormalHelp(hdo);
        }
        else
        {
            ShowCreepHelp(hdo);
        }

        m_mode = Mode.kShowingHelp;
    }

    /// <summary>
    /// Shows a screen of help for a normal helpdata icon.
    /// </summary>
    /// <param name="hdo"></param>
    void ShowNormalHelp(HelpDisplayObject hdo)
    {
        m_title.text = hdo.m_helpData.m_Title;
        m_text.text = hdo.m_helpData.m_Text;
        m_scrollView.ResetPosition();
        m_helpTextDisplay.SetActive(true);
        
        m_scrollView.ResetPosition();

        m_normalHelpRoot.SetActive(true);
        m_creepHelpRoot.SetActive(false);

        // Cleared so RemoveHelpText does not try to unload a creep image for a text panel.
        m_creepPreview = null;
    }

    /// <summary>
    /// Shows a screen of help for a creep.
    /// </summary>
    /// <param name="hdo"></param>
    void ShowCreepHelp(HelpDisplayObject hdo)
    {
        m_creepPreview = null;
        var creepList = BridafenGlobalVariables.s_globalVariables.m_previewCreeps;
        // Takes the first preview whose creep definition is the same reference as this creep's;
        // its image is loaded here and released later by RemoveHelpText.
        for (int i = 0; i < creepList.Count; ++i)
        {
            if (hdo.m_creep.m_creepCharacterData.m_creepDefinition == creepList[i].m_creepData)
            {
                m_creepPreview = creepList[i];
                break;
            }
        }

        WebImageManager.Singleton.LoadImage(m_creepPreview.m_imageName, m_creepWebImage, null);
        m_normalHelpRoot.SetActive(false);
        m_creepHelpRoot.SetActive(true);

        m_title.text = m_creepPreview.m_creepData.m_displayName;
        m_creepText.text = m_creepPreview.m_creepData.m_cardDescription;
        CUtilFunctions.SetSprite(m_creepAffinity, m_creepPreview.m_creepData.GetSmallAffinitySpriteName(), true);
        m_helpTextDisplay.SetActive(true);
    }

    /// <summary>
    /// Returns from a help panel to the prompt list: hides the text display, reactivates every
    /// prompt, releases any creep image and sets kShowingQuestions. ShowHelp also calls it to start
    /// in that state.
    /// </summary>
    void RemoveHelpText()
    {
        m_helpTextDisplay.SetActive(false);
        for (int i = 0; i < m_activeHelpDisplays.Count; ++i)
        {
            m_activeHelpDisplays[i].gameObject.SetActive(true);
        }

        if (m_creepPreview != null)
        {
            UnloadMonsterImage();
            m_creepPreview = null;
        }

        m_mode = Mode.kShowingQuestions;
    }

    /// <summary>
    /// Sums local positions from us up to, but not including, ancestor, ignoring parent scale and
    /// rotation; a button at (10, 5) in a panel at (100, −50) under ancestor gives (110, −45). If
    /// ancestor is not above us, the sum runs to the root.
    /// </summary>
    public Vector2 LocalRelativePosition(Transform us, Transform ancestor)
    {
        Vector2 result = Vector2.zero;
        for (; us != null && us != ancestor; us = us.parent)
        {
            result += (Vector2)us.localPosition;
        }

        return result;
    }

    /// <summary>
    /// Shows the list of HelpData in the given pre-placed locations.
    /// </summary>
    /// <param name="mapHelpObjects"></param>
    /// <param name="uiHelpData"></param>
    public void ShowHelp(List<MapHelp> mapHelpObjects, UIHelpData[] uiHelpData, List<BridafenCreep> activeCreeps)
    {
        // Returns without opening only when both the map and UI help lists are null or empty;
        // creeps alone do not open the window.
        if (mapHelpObjects == null || mapHelpObjects.Count == 0)
        {
            if (uiHelpData == null || uiHelpData.Length == 0)
            {
                return;
            }
        }

        // The pool is built on first use with c_maxHelpItems prompts under this window; later
        // calls return all prompts to it before reusing them.
        if (m_initialized == false)
        {
            m_mapItemParent = BridafenGameBoard.s_gameBoard.m_miscDisplayContainer;

            m_helpPromptManager = new GameObjectPoolManager();
            m_helpPromptManager.PreloadObject(m_helpDisplayPrefab.gameObject, c_maxHelpItems, transform);
            m_initialized = true;
        }
        else
        {
            m_activeHelpDisplays.Clear();
            m_helpPromptManager.ReleaseAllObjects(m_helpDisplayPrefab.gameObject);

        }

        if (mapHelpObjects != null)
        {
            for (int i = 0; i < mapHelpObjects.Count; ++i)
            {
                var mh = mapHelpObjects[i];
                // Map prompts use board coordinates (m_worldCoords true), so LateUpdate applies
                // the board transform; entries missing a help entry or a position are skipped.
                if (mh.m_helpEntry == null || mh.m_helpPosition == null)
                    continue;

                GameObject helpDisplay = (m_helpPromptManager.GetNextObject(m_helpDisplayPrefab.gameObject, false));
                if (helpDisplay != null)
                {
                    HelpDisplayObject hdo = helpDisplay.GetComponent<HelpDisplayObject>();
                    hdo.m_helpData = mh.m_helpEntry as HelpData;
                    hdo.Pos = mh.m_helpPosition.m_position.ToVector2();
                    hdo.m_helpWindow = this;
                    hdo.m_worldCoords = true;
                    hdo.m_creep = null;
                    hdo.color = s_normalColor;
                    m_activeHelpDisplays.Add(hdo);
                }
            }
        }

        if (uiHelpData != null)
        {
            for (int i = 0; i < uiHelpData.Length; ++i)
            {
                var ui = uiHelpData[i];
                GameObject helpDisplay = (m_helpPromptManager.GetNextObject(m_helpDisplayPrefab.gameObject, false));
                if (helpDisplay != null)
                {
                    // UI prompts look up their HelpData by id, sit at the element's position
                    // relative to the game-board UI root plus its offset, and use UI coordinates
                    // without board scaling.
                    HelpData hd = StaticDatatableManager.Singleton.GeTableObjPtr("HelpData", ui.m_helpDataID) as HelpData;
                    HelpDisplayObject hdo = helpDisplay.GetComponent<HelpDisplayObject>();
                    hdo.m_helpData = hd;
                    hdo.Pos = LocalRelativePosition(ui.transform, BridafenGameboardUi.Singleton().transform) + ui.m_positionOffset;
                    hdo.m_helpWindow = this;
                    hdo.m_worldCoords = false;
                    hdo.m_creep = null;
                    hdo.color = s_normalColor;
                    m_activeHelpDisplays.Add(hdo);
                }
            }

            // Creep prompts are added only inside the UI-help branch, so they appear only when
            // uiHelpData is non-null; each sits at the creep's current position in board
            // coordinates and uses the monster colour.
            if (activeCreeps != null)
            {
                // show creep stats
                for (int i = 0; i < activeCreeps.Count; ++i)
                {
                    BridafenCreep creep = activeCreeps[i];
                    GameObject helpDisplay = (m_helpPromptManager.GetNextObject(m_helpDisplayPrefab.gameObject, false));
                    if (helpDisplay != null)
                    {
                        HelpDisplayObject hdo = helpDisplay.GetComponent<HelpDisplayObject>();
                        hdo.m_helpData = null;
                        hdo.Pos = creep.m_currPos.ToVector2();
                        hdo.m_helpWindow = this;
                        hdo.m_worldCoords = true;
                        hdo.m_creep = creep;
                        hdo.color = s_monsterColor;
                        m_activeHelpDisplays.Add(hdo);
                    }
                }
            }
        }


        // Resets to the prompt list before the window manager opens this window.
        RemoveHelpText();
        CWindowManager.s_windowManager.OpenWindow("HelpWindow");
    }

    void UnloadMonsterImage()
    {
        // The image is released only if a texture was assigned; the texture is cleared first, then
        // unloaded by name, which needs m_creepPreview still set.
        if (m_creepWebImage.m_uiTexture.mainTexture != null)
        {
            m_creepWebImage.m_uiTexture.mainTexture = null;
            WebImageManager.Singleton.UnloadImage(m_creepPreview.m_imageName, false);
        }
    }

    #endregion
}
