using UnityEngine;

// The battle's pause menu (the "PauseMenu" window of BridafenGameboardUi.PauseClicked and of a resume from the
// background): the single-player board stands still while it is open and goes on when it is closed.
public class PauseMenu : CModalWindow
{
    public override void OnOpen()
    {
        base.OnOpen();

        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
        {
            BridafenGameBoard.s_gameBoard.UiPause = true;
        }
    }

    public override void Close()
    {
        if (TutorialManager.Singleton() == null ||
            TutorialManager.Singleton().m_activeEntry == null ||
            TutorialManager.Singleton().m_activeEntry.CurrentStateIsPaused() == false)
        {
            BridafenGameBoard.s_gameBoard.UiPause = false;
        }

        base.Close();
    }
}
