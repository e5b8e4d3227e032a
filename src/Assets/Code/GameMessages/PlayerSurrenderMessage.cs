/*
 * Queues a surrender on the local pump with the standard delay and logs that it was sent. On
 * execution, the game board records that the player at the message's player index surrendered.
 */
using UnityEngine;

public class PlayerSurrenderMessage : GameMessage
{
	public PlayerSurrenderMessage()
		: this(0, 0, 0, 0)
	{
	}

	public PlayerSurrenderMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kPlayerSurrender;
	}

	public static void Send()
	{
		PlayerSurrenderMessage playerSurrenderMessage = new PlayerSurrenderMessage();
		playerSurrenderMessage.m_actionType = ActionType.kPlayerSurrender;
		MessagePump.s_messagePump.AddLocalMessage(playerSurrenderMessage, MessagePump.s_standardDelay);

		Debug.Log("Surrender Sent");
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.PlayerSurrendered(m_playerIndex);
	}
}
