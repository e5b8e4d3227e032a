/*
 * Shows tutorial prompts in a timed window. Awake stores this instance as s_tutorialWindow.
 * OpenTutorialWithPointer records whether an arrow or a finger pointer is used and whether accept
 * is shown. It can pan the game board to a spot first, then reaches OpenTutorial through
 * OpenTutorialWithPointerPanned. OpenTutorial fills the labels, fades the window manager's
 * darkened background, and scales the root up from almost nothing. When that scale finishes,
 * TutorialWindowOpened runs the opened delegate, shows the pointer and sets m_fullyOpened. Only
 * after that do accept clicks or Escape set m_acceptClicked. The Position methods place the
 * sprites relative to half the reference resolution, with the origin at the centre.
 */
using System.Collections;
using RalveZo;
using UnityEngine;

public class TutorialWindow : CTimedWindow
{
    public delegate void TutorialOpenedDelegate();

    public static TutorialWindow s_tutorialWindow = null;

    public GameObject m_rootObject;

    public UILabel m_instructionsText;
    public UILabel m_speechText;
    public UISprite m_handsprite;
    public UISprite m_arrowSprite;
    public UISprite m_instructionsBubble;
    public UISprite m_speechBubble;
    public UISprite m_wizardSprite;
    public GameObject m_tapToContinueOverlay;
    public GameObject m_darkenedOverlay;
    public GameObject m_inputDisablingOverlay;

    private TutorialDesc m_tutoDesc;
    private TweenPosition m_tweenPosition;
    private TweenScale m_tweenScale;
    private bool m_activateArrow;
    private bool m_activateFinger;
    /// <summary>
    /// Public flag that stays set until the next OpenTutorial or OpenTutorialWithPointer clears it.
    /// </summary>
    public bool m_acceptClicked;
    private bool m_initialized;
    private TutorialOpenedDelegate m_openedDelegate;
    private bool m_showAccept;
    private bool m_closing;
    /// <summary>
    /// Cleared by Abort. While it is false, OpenTutorial returns at once.
    /// </summary>
    public bool m_enabled = true;
    private bool m_fullyOpened;
    /// <summary>
    /// When set, closing the tutorial leaves the input-blocking overlay active.
    /// </summary>
    public bool m_leaveInputBlocked;

    private void Update()
    {
        // Escape counts as accept under the same rule as AcceptClicked: only once the window is
        // fully opened.
        if (Input.GetKeyDown(KeyCode.Escape) && m_fullyOpened)
        {
            m_acceptClicked = true;
        }
    }

    public bool IsOpen()
    {
        return gameObject.activeInHierarchy;
    }

    public bool HasControl()
    {
        // Stays true during a board pan, while the root is still hidden but the pan tween is
        // running.
        return IsOpen() &&
               (m_rootObject.activeSelf ||
                ((m_tweenPosition != null) && m_tweenPosition.enabled));
    }

    public override IEnumerator CR_Waiting()
    {
        // Breaks at once, so this window adds no waiting step.
        yield break;
    }

    public override bool DarkenBackground
    {
        // Returns false because OpenTutorial fades the window manager's darkened background
        // itself.
        get { return false; }
    }

    public override void Awake()
    {
        base.Awake();

        // Holds the most recently awakened instance.
        s_tutorialWindow = this;
    }

    public void AcceptClicked()
    {
        if (m_fullyOpened)
        {
            m_acceptClicked = true;
        }
    }

    private void Init()
    {
        if (m_initialized == false)
            m_initialized = true;
    }

    public void HideFinger()
    {
        m_handsprite.gameObject.SetActive(false);
        m_activateFinger = false;
    }

    /// <summary>
    /// Any close in progress is finished first, so the new prompt starts from a hidden state. Both
    /// pointer sprites stay hidden until the scale tween ends. showAccept only toggles the
    /// tap-to-continue overlay.
    /// </summary>
    public void OpenTutorial(TutorialDesc td,
        TutorialOpenedDelegate openedDelegate,
        bool showAccept, bool activateArrow)
    {
        if (m_enabled == false)
            return;

        if (m_closing)
        {
            TutorialWindowClosed();
        }

        m_tutoDesc = td;
        Init();

        m_arrowSprite.gameObject.SetActive(false);
        m_handsprite.gameObject.SetActive(false);
        m_openedDelegate = openedDelegate;
        m_activateArrow = activateArrow;
        m_speechText.text = td.m_EnglishBody;
        // Text containing '[' is drawn white. All other text is drawn black.
        if (td.m_EnglishBody.Contains("["))
            m_speechText.color = Color.white;
        else
            m_speechText.color = Color.black;

        m_instructionsText.text = td.m_EnglishStory;
        if (td.m_EnglishStory.Contains("["))
            m_instructionsText.color = Color.white;
        else
            m_instructionsText.color = Color.black;

        Vector2 totalPrintedTextSize =
            NGUIText.CalculatePrintedSize(td.m_EnglishBody);

        m_rootObject.SetActive(true);

        // Alpha is reset to 0 before the tween, so the fade to 0.7 over 0.5 s always starts from
        // clear.
        CWindowManager.s_windowManager.m_darkenedBackground.alpha = 0;
        TweenAlpha darken = TweenAlpha.Begin(CWindowManager.s_windowManager.m_darkenedBackground.gameObject, 0.5f,
            0.7f);
        darken.method = UITweener.Method.EaseInOut;

        Vector3 scaleVec = new Vector3(.001f, .001f, 1.0f);
        // The root starts at 0.001 scale and eases out to full size over 0.3 s. Set replaces any
        // earlier finish callback with TutorialWindowOpened.
        m_rootObject.transform.localScale = scaleVec;
        m_tweenScale = TweenScale.Begin(m_rootObject.gameObject, 0.3f, Vector3.one);
        m_tweenScale.method = UITweener.Method.EaseOut;
        EventDelegate.Set(m_tweenScale.onFinished, TutorialWindowOpened);

        // Cleared here so that an accept from an earlier prompt does not end this one.
        m_acceptClicked = false;

        m_tapToContinueOverlay.gameObject.SetActive(showAccept);
    }

    public void OpenTutorialWithPointer(TutorialDesc tutoDesc,
        Vector2 mapPanPos, Vector2 arrowPos, float arrowRotate,
        TutorialOpenedDelegate openedDelegate, bool panMap,
        TutorialEntryData.PromptState windowType, UIAnchor.Side anchoredPointerSide)
    {
        // kFinger hides accept and enables the finger. kArrow enables the arrow. Any other type
        // enables neither pointer but shows accept.
        m_showAccept = !(windowType == TutorialEntryData.PromptState.kFinger);
        m_activateArrow = (windowType == TutorialEntryData.PromptState.kArrow);
        m_activateFinger = (windowType == TutorialEntryData.PromptState.kFinger);

        m_tutoDesc = tutoDesc;
        m_openedDelegate =
            openedDelegate;

        // Only the chosen pointer's alpha and rotation are set. Both stay inactive until
        // TutorialWindowOpened turns on the flagged one.
        if (windowType == TutorialEntryData.PromptState.kArrow)
        {
            m_arrowSprite.alpha = 1.0f;
            m_arrowSprite.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, arrowRotate);
        }
        else
        {
            m_handsprite.alpha = 1.0f;
            m_handsprite.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, arrowRotate);
        }

        m_arrowSprite.gameObject.SetActive(false);
        m_handsprite.gameObject.SetActive(false);

        m_acceptClicked = false;

        if (panMap)
        {
            GameObject go = BridafenGameBoard.s_gameBoard.gameObject;
            Vector3 cameraLocalPos = go.transform.localPosition;

            // The pan time grows with distance at 500 units per second, so 1000 units takes 2 s. A
            // move of 1 unit or less opens at once with no tween.
            float moveDist = Vector2.Distance(cameraLocalPos, mapPanPos);
            if (moveDist > 1.0f)
            {
                float transitionTime = moveDist / 500.0f;
                (m_tweenPosition =
                    TweenPosition.Begin(go, transitionTime, mapPanPos)).method = UITweener.Method.EaseInOut;
                EventDelegate.Set(m_tweenPosition.onFinished, OpenTutorialWithPointerPanned);
            }

            else
                panMap = false;
        }

        if (!panMap)
        {
            OpenTutorialWithPointerPanned();
        }
    }

    /// <summary>
    /// The finish callback is detached first, so a repeat of this tween's end does not run the
    /// opened steps twice.
    /// </summary>
    private void TutorialWindowOpened()
    {
        EventDelegate.Set(m_tweenScale.onFinished, (EventDelegate.Callback) null);

        if (m_openedDelegate != null)
        {
            m_openedDelegate();
        }

        int id = TutorialManager.Singleton().m_activeEntry.m_id;
        if (m_activateArrow)
        {
            m_arrowSprite.alpha = 1.0f;
        }

        // The flags are consumed here and then reset, so a later plain OpenTutorial shows no
        // pointer unless it sets the flags again.
        m_arrowSprite.gameObject.SetActive(m_activateArrow);

        if (m_activateFinger)
        {
            m_handsprite.alpha = 1.0f;
        }

        m_handsprite.gameObject.SetActive(m_activateFinger);

        m_activateArrow = false;
        m_activateFinger = false;

        m_fullyOpened = true;
    }

    /// <summary>
    /// Passes on the values stored by OpenTutorialWithPointer. m_activateFinger survives the call
    /// because OpenTutorial never writes it.
    /// </summary>
    private void OpenTutorialWithPointerPanned()
    {
        if (m_tweenPosition != null)
        {
            EventDelegate.Set(m_tweenPosition.onFinished, (EventDelegate.Callback) null);
        }

        OpenTutorial(m_tutoDesc, m_openedDelegate, m_showAccept, m_activateArrow);
    }

    /// <summary>
    /// Places the wizard against the reference-area edges. With a reference width of 1024, wizardW
    /// is 512, so TopLeft puts x at -475. Top, Bottom and Center keep the current position with no
    /// rotation. Left-side anchors mirror the sprite with x scale -1.
    /// </summary>
    public void PositionWizard(UIAnchor.Side anchorAlignment, bool showWizard)
    {
        if (showWizard)
        {
            float wizardW = GeneralGlobalVariables.s_generalGLobalVariables.m_refWidth * 0.5f;
            float wizardH = GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight * 0.5f;
            Vector3 wizardPosRef = m_wizardSprite.transform.localPosition;
            float rotAngle = 0.0f;
            switch (anchorAlignment)
            {
                case UIAnchor.Side.TopLeft:
                    rotAngle = -48.0f;
                    wizardPosRef.x = -wizardW + 37.0f;
                    wizardPosRef.y = wizardH - 204.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
                case UIAnchor.Side.TopRight:
                    rotAngle = 48.0f;
                    wizardPosRef.x = wizardW - 37.0f;
                    wizardPosRef.y = wizardH - 204.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
                case UIAnchor.Side.Right:
                    rotAngle = 48.0f;
                    wizardPosRef.x = wizardW - 26.0f;
                    wizardPosRef.y = 0.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
                case UIAnchor.Side.BottomRight:
                    rotAngle = 0.0f;
                    wizardPosRef.x = wizardW - 63.0f;
                    wizardPosRef.y = -wizardH + 132.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
                case UIAnchor.Side.BottomLeft:
                    rotAngle = 0.0f;
                    wizardPosRef.x = -wizardW + 63.0f;
                    wizardPosRef.y = -wizardH + 132.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
                case UIAnchor.Side.Left:
                    rotAngle = -48.0f;
                    wizardPosRef.x = -wizardW + 26.0f;
                    wizardPosRef.y = 0.0f;
                    m_wizardSprite.transform.localPosition = wizardPosRef;
                    break;
            }

            m_wizardSprite.transform.localRotation = Quaternion.AngleAxis(rotAngle, Vector3.forward);
            bool showLeft = (anchorAlignment == UIAnchor.Side.TopLeft || anchorAlignment == UIAnchor.Side.Left ||
                             anchorAlignment == UIAnchor.Side.BottomLeft);
            Vector3 scl = Vector3.one;
            scl.x = showLeft ? -1 : 1;
            m_wizardSprite.transform.localScale = scl;
        }

        m_wizardSprite.gameObject.SetActive(showWizard);
    }

    public void PositionInstructions(bool showInstructions, Vector2 anchorOffsets, UIAnchor.Side side,
        int textWidth)
    {
        if (showInstructions)
        {
            m_instructionsText.gameObject.SetActive(true);
            float instructionsW = GeneralGlobalVariables.s_generalGLobalVariables.m_refWidth * 0.5f;
            float instructionsH = GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight * 0.5f;
            // The margin is half the text width plus 105. With textWidth 300 it is 255, so with a
            // reference width of 1024, TopRight puts the text's x at 257 plus the offset.
            int margin = (textWidth / 2) + 30 + 75;
            Vector3 instructionsPosRef = m_instructionsText.transform.localPosition;
            switch (side)
            {
                case UIAnchor.Side.Center:
                    instructionsPosRef.x = 0 + anchorOffsets.x;
                    instructionsPosRef.y = 0 + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.TopLeft:
                    instructionsPosRef.x = -instructionsW + margin + anchorOffsets.x;
                    // Top and bottom rows sit 75 units in from the edge before the offset is
                    // added.
                    instructionsPosRef.y = instructionsH - 75.0f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.Top:
                    instructionsPosRef.x = 0 + anchorOffsets.x;
                    instructionsPosRef.y = instructionsH - 75.0f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.TopRight:
                    instructionsPosRef.x = instructionsW - margin + anchorOffsets.x;
                    instructionsPosRef.y = instructionsH - 75.0f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.Right:
                    instructionsPosRef.x = instructionsW - margin + anchorOffsets.x;
                    instructionsPosRef.y = 0 + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.BottomRight:
                    instructionsPosRef.x = instructionsW - margin + anchorOffsets.x;
                    instructionsPosRef.y = -instructionsH + 75.0f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.Bottom:
                    instructionsPosRef.x = 0 + anchorOffsets.x;
                    instructionsPosRef.y = -instructionsH + 75.0f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.BottomLeft:
                    instructionsPosRef.x = -instructionsW + margin + anchorOffsets.x;
                    instructionsPosRef.y = -instructionsH + 75.00f + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
                case UIAnchor.Side.Left:
                    instructionsPosRef.x = -instructionsW + margin + anchorOffsets.x;
                    instructionsPosRef.y = 0 + anchorOffsets.y;
                    m_instructionsText.transform.localPosition = instructionsPosRef;
                    break;
            }

            m_instructionsText.width = textWidth;
        }

        else
        {
            m_instructionsText.gameObject.SetActive(false);
        }
    }

    public void PositionSpeechBubble(UIAnchor.Side anchorAlignment, int textWidth, bool showSpeech)
    {
        if (showSpeech)
        {
            float speechW = GeneralGlobalVariables.s_generalGLobalVariables.m_refWidth * 0.5f;
            float speechH = GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight * 0.5f;
            Vector3 speechPosRef = m_speechText.transform.localPosition;
            // The horizontal inset is half the text width plus 30, plus the 170 anchor offset.
            // With textWidth 200 and a reference width of 1024, TopLeft puts x at -182.
            int margin = (textWidth / 2) + 30;
            int anchorOffset = 170;
            switch (anchorAlignment)
            {
                case UIAnchor.Side.TopLeft:
                    speechPosRef.x = -speechW + margin + anchorOffset;
                    speechPosRef.y = speechH - 137.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
                case UIAnchor.Side.TopRight:
                    speechPosRef.x = speechW - (margin + anchorOffset);
                    speechPosRef.y = speechH - 137.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
                case UIAnchor.Side.Right:
                    speechPosRef.x = speechW - (margin + anchorOffset);
                    speechPosRef.y = 73.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
                case UIAnchor.Side.BottomRight:
                    // Bottom corners move a further 40 in, for a total offset of 210.
                    anchorOffset += 40;
                    speechPosRef.x = speechW - (margin + anchorOffset);
                    speechPosRef.y = -speechH + 175.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
                case UIAnchor.Side.BottomLeft:
                    anchorOffset += 40;
                    speechPosRef.x = -speechW + margin + anchorOffset;
                    speechPosRef.y = -speechH + 175.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
                case UIAnchor.Side.Left:
                    speechPosRef.x = -speechW + margin + anchorOffset;
                    speechPosRef.y = 73.0f;
                    m_speechText.transform.localPosition = speechPosRef;
                    break;
            }

            m_speechText.width = textWidth;
            // Only the bubble is mirrored for left-side anchors. The text keeps a positive scale,
            // so it still reads left to right. Top, Bottom and Center leave the text where it was.
            bool showLeft = (anchorAlignment == UIAnchor.Side.TopLeft || anchorAlignment == UIAnchor.Side.Left ||
                             anchorAlignment == UIAnchor.Side.BottomLeft);
            Vector3 scl = Vector3.one;
            scl.x = showLeft ? -1 : 1;
            m_speechBubble.transform.localScale = scl;
        }

        m_speechText.gameObject.SetActive(showSpeech);
        m_speechBubble.gameObject.SetActive(showSpeech);
    }

    public void PositionPointer(Vector2 anchorOffsets, UIAnchor.Side side)
    {
        float handW = GeneralGlobalVariables.s_generalGLobalVariables.m_refWidth * 0.5f;
        float handH = GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight * 0.5f;
        // The position starts from the arrow's own, so its z is kept. The arrow and the hand are
        // always moved to the same point on the edge or centre, plus the offsets.
        Vector3 posRef = m_arrowSprite.transform.localPosition;
        switch (side)
        {
            case UIAnchor.Side.TopLeft:
                posRef.x = -handW + anchorOffsets.x;
                posRef.y = handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.Top:
                posRef.x = 0 + anchorOffsets.x;
                posRef.y = handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.TopRight:
                posRef.x = handW + anchorOffsets.x;
                posRef.y = handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.Right:
                posRef.x = handW + anchorOffsets.x;
                posRef.y = 0 + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.BottomRight:
                posRef.x = handW + anchorOffsets.x;
                posRef.y = -handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.Bottom:
                posRef.x = 0 + anchorOffsets.x;
                posRef.y = -handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.BottomLeft:
                posRef.x = -handW + anchorOffsets.x;
                posRef.y = -handH + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.Left:
                posRef.x = -handW + anchorOffsets.x;
                posRef.y = 0 + anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
            case UIAnchor.Side.Center:
                posRef.x = anchorOffsets.x;
                posRef.y = anchorOffsets.y;
                m_arrowSprite.transform.localPosition = posRef;
                m_handsprite.transform.localPosition = posRef;
                break;
        }
    }

    public void SetupOverlays(bool disableInput, bool darken, bool tapToContinue)
    {
        // Each overlay follows its own flag, so any mix of blocking, darkening and tap-to-continue
        // can be shown.
        m_inputDisablingOverlay.SetActive(disableInput);
        m_darkenedOverlay.SetActive(darken);
        m_tapToContinueOverlay.SetActive(tapToContinue);
    }

    public override void OnOpen()
    {
        // The root is hidden before the base opens the window, so nothing shows until OpenTutorial
        // scales it in.
        m_rootObject.SetActive(false);

        base.OnOpen();
    }

    public override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Only hides the tutorial content, without calling base.CloseWindow. That way the window stays
    /// available for the next prompt.
    /// </summary>
    public override void CloseWindow()
    {
        m_fullyOpened = false;
        TutorialWindowClosed();
    }

    public void Abort()
    {
        // Closes the window through the base class and blocks any later OpenTutorial on this
        // instance.
        base.CloseWindow();
        m_enabled = false;
    }

    private void TutorialWindowClosed()
    {
        // The tween finish callbacks are detached, so a pan or scale that is still running cannot
        // reopen the prompt after it has closed.
        if (m_tweenScale)
        {
            EventDelegate.Set(m_tweenScale.onFinished, (EventDelegate.Callback) null);
        }

        if (m_tweenPosition)
        {
            EventDelegate.Set(m_tweenPosition.onFinished, (EventDelegate.Callback) null);
        }

        m_rootObject.SetActive(false);
        m_tapToContinueOverlay.SetActive(false);
        m_darkenedOverlay.SetActive(false);
        // Input stays blocked after closing only when m_leaveInputBlocked is set. The other
        // overlays are always turned off.
        m_inputDisablingOverlay.SetActive(m_leaveInputBlocked);

        m_closing = false;
    }
}
