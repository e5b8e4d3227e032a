/*
 * Shows the player's first three minions one card at a time. OnOpen fills the list and calls
 * NextCapture, which hides both result widgets and shows the next card; after the last card it
 * closes and opens "EndBattleUi". Both the chance and pay buttons raise the waiting dialog and
 * then resolve at once, to missed and captured respectively.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaptureWindow : CModalWindow
{
    public MinionCard m_card;
    public GameObject m_captured;
    public GameObject m_missed;

    public List<MinionStatData> m_minions = new List<MinionStatData>();
    /// <summary>
    /// Starts at -1 so the first NextCapture moves it to 0.
    /// </summary>
    private int m_currentMinion = -1;

    public override void OnOpen()
    {
        m_minions.Clear();
        // The player must have at least three minions.
        m_minions.Add(BridafenGlobalVariables.s_globalVariables.Player.m_minions[0].m_data);
        m_minions.Add(BridafenGlobalVariables.s_globalVariables.Player.m_minions[1].m_data);
        m_minions.Add(BridafenGlobalVariables.s_globalVariables.Player.m_minions[2].m_data);
        m_currentMinion = -1;
        NextCapture();
    }

	public void ChanceClicked ()
	{
        DebugConsole.Log("Chance Clicked");
        
        CUIManager.Singleton.EnableWaitingDialog();
        DisplayMissed();
	}

	public void PayClicked ()
	{
        DebugConsole.Log("Pay Clicked");

        CUIManager.Singleton.EnableWaitingDialog();
        DisplayCapture();
	}
    
    public void DisplayCapture()
    {
        CUIManager.Singleton.DisableDialog();
        
        DebugConsole.Log("Captured!");

        m_captured.SetActive(true);
    }

    public void DisplayMissed()
    {
        CUIManager.Singleton.DisableDialog();
        
        DebugConsole.Log("Missed...");

        m_missed.SetActive(true);
	}

    public void NextCapture()
    {
        m_captured.SetActive(false);
        m_missed.SetActive(false);
        m_currentMinion++;
        if (m_currentMinion < m_minions.Count)
        {
            m_card.MinionData = m_minions[m_currentMinion];
        }
        else
        {
            CloseWindow();
            CWindowManager.Singleton.OpenWindow("EndBattleUi");
        }
    }
}
