/// <summary>
/// Records which target a support unit was aimed at. Send fills both ids and queues the message on
/// the local pump with the standard delay. Execute passes both ids, with the message's player
/// index, to the game board.
/// </summary>
public class SupportTargetSelectedMessage : GameMessage
{
	public int m_supportId;
	public int m_targetId;

	public SupportTargetSelectedMessage()
		: this(0, 0, 0, 0)
	{
	}

	public SupportTargetSelectedMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kSupportTargetSelected;
	}

	public static void Send(int supportId, int targetId)
	{
		SupportTargetSelectedMessage supportTargetSelectedMessage = new SupportTargetSelectedMessage();
		supportTargetSelectedMessage.m_actionType = ActionType.kSupportTargetSelected;
		supportTargetSelectedMessage.m_supportId = supportId;
		supportTargetSelectedMessage.m_targetId = targetId;

		MessagePump.s_messagePump.AddLocalMessage(supportTargetSelectedMessage, MessagePump.s_standardDelay);
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.SupportTargetSelected(m_playerIndex, m_supportId, m_targetId);
	}
}
