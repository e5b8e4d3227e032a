/*
 * Drives the PvP minion deck picker. Opening shows a waiting dialog and fills the player's minion
 * choices. OpponentLoaded fills the opponent's heroes and rank, then closes that dialog.
 * ReadyClicked hands the chosen deck ID to the PvP window.
 */
using UnityEngine;

public class MinionDeckSelection : CWindow
{
    public TeamSelection m_minionSelection;
    public TeamSelection m_opponentDeck;
    public UILabel m_opponentRank;

    public override void OnOpen()
    {
        CUIManager.Singleton.EnableWaitingDialog();
        m_minionSelection.SetupMinions();
    }

    public void OpponentLoaded()
    {
        m_opponentDeck.SetupHeroesTeam( BridafenGlobalVariables.s_globalVariables.Opponent.m_heroes, true );
        m_opponentRank.text = BridafenGlobalVariables.s_globalVariables.Opponent.PVPLevel.ToString();
        CUIManager.Singleton.DisableDialog();
    }

    public void ReadyClicked()
    {
		PVPWindow pwindow = (PVPWindow)CWindowManager.Singleton.GetWindow("PvPWindow");
		pwindow.MinionsSelected( m_minionSelection.CurrentDeck.m_deckID );
    }
}
