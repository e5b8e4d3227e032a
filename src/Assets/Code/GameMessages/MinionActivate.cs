/*
 * Queues a minion power activation on the local message pump after a caller-chosen delay. When it
 * executes, the minion id and power string go to the game board along with the message's player
 * index.
 */
using UnityEngine;

public class MinionActivate : GameMessage
{
	public int m_id;
	public string m_power;

	public MinionActivate()
		: this(0, 0, 0, 0)
	{
	}

	public MinionActivate(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kMinionActivate;
	}

	public static void Send(int id, string power, FixedPoint delay)
	{
		MinionActivate minionActivate = new MinionActivate();
		minionActivate.m_actionType = ActionType.kMinionActivate;
		minionActivate.m_id = id;
		minionActivate.m_power = power;
		MessagePump.s_messagePump.AddLocalMessage(minionActivate, delay);
		Debug.Log("Power Sent");
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.ActivateMinion(m_playerIndex, m_id, m_power);
	}
}
