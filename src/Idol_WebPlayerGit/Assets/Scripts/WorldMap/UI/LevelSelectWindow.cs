/*
 * A modal window for picking one of several creep-wave levels and starting a battle. Opening it
 * hides glow slots beyond the level count, selects the level with the lowest level number, opens
 * the window and fades in the darkened background. Selecting a level moves the glow, shows its
 * hearts and starting money, and stores its waves on the game board for StartBattle.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelSelectWindow : CModalWindow
{
    public UILabel m_livesLabel;
    public UILabel m_cubesLabel;

    public GameObject m_highScore;
    public UILabel m_highScoreHearts;
    public UILabel m_highScoreCoins;
    public UILabel m_highScoreLabel;

    public UISprite[] m_selectedGlows;

    public UIButton m_battleButton;
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one reachable here.
    /// </summary>
    public static LevelSelectWindow s_levelSelectWindow;

    private int m_levelSelectedIndex = -1;
    private List<RalveZo.CreepWaves> m_levels;
    private bool m_initialized;

    public override void Awake()
    {
        base.Awake();
        s_levelSelectWindow = this;
    }

    /// <summary>
    /// Turns off the previous glow, if any, before lighting the new one; the index must be valid
    /// for both the glow array and m_levels.
    /// </summary>
    public void SelectLevel(int index)
    {
        if (m_levelSelectedIndex != -1)
        {
            m_selectedGlows[m_levelSelectedIndex].gameObject.SetActive(false);
        }
        m_levelSelectedIndex = index;
        m_selectedGlows[m_levelSelectedIndex].gameObject.SetActive(true);
        RalveZo.CreepWaves waves = m_levels[index];
        m_livesLabel.text = waves.Hearts.ToString();
        m_cubesLabel.text = waves.StartingMoney.ToString();
        BridafenGameBoard.s_gameBoard.m_waves = waves;
    }

    /// <summary>
    /// This overload keeps whatever list m_levels already holds.
    /// </summary>
    public void OpenLevelSelect(Camp camp)
    {
        Init();
        
        _OpenLevelSelect();

    }

    public void OpenLevelSelect(List<RalveZo.CreepWaves> levels)
    {
        Init();
        m_levels = levels;

        _OpenLevelSelect();
        
    }

    private void _OpenLevelSelect()
    {
        //disable extra buttons

        for (int ii = 0; ii < m_selectedGlows.Length; ii++)
        {
            // Each glow's parent object is the button, shown only when a level exists for it.
            m_selectedGlows[ii].gameObject.transform.parent.gameObject.SetActive((ii < m_levels.Count));
        }

        //highlight the level with the lowest level number
        int selectedIdx = -1;
        int lowestLevelNum = -1;
        for (int ii = 0; ii < m_levels.Count && ii < m_selectedGlows.Length; ii++)
        {

            m_selectedGlows[ii].gameObject.SetActive(false);


            // Keeps the first index with the smallest level number, e.g. numbers 5, 2, 2 select
            // index 1.
            if (selectedIdx == -1 || lowestLevelNum > m_levels[ii].m_levelNum)
            {
                selectedIdx = ii;
                lowestLevelNum = m_levels[ii].m_levelNum;
            }
        }

        // When no level was scanned, index 0 is used.
        if (selectedIdx == -1)
        {
            selectedIdx = 0;
        }

        m_selectedGlows[selectedIdx].gameObject.SetActive(true);
        SelectLevel(selectedIdx);

        CWindowManager.s_windowManager.OpenWindow("LevelSelectWindow");


        // The background starts fully transparent and fades to 0.7 alpha over half a second.
        CWindowManager.s_windowManager.m_darkenedBackground.alpha = 0.0f;
        TweenAlpha darkening = TweenAlpha.Begin(CWindowManager.s_windowManager.m_darkenedBackground.gameObject, 0.5f, 0.7f);
        darkening.method = UITweener.Method.EaseInOut;
    }

    public void LevelButtonClicked()
    {
        LevelSelectButton button = UIButton.current.gameObject.GetComponent<LevelSelectButton>();
        SelectLevel(button.m_levelIndex);
    }

    private void Init()
    {
        if (m_initialized)
            return;
        m_initialized = true;
    }

    /// <summary>
    /// The window closes first; the battle starts only if the game board says it is OK to start.
    /// </summary>
    public void BattleCLicked()
    {
        CWindowManager.s_windowManager.CloseLastWindow();
        string dialogTitle;
        if (BridafenGameBoard.s_gameBoard.OkToStart(out dialogTitle, false))
        {
            BridafenGameBoard.s_gameBoard.StartBattle();
        }
    }

    public void XClicked()
    {
        CWindowManager.s_windowManager.CloseLastWindow();
    }
}
