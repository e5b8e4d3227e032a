/// <summary>
/// Carries a released minion's id and whether it belongs to a minion wave. Send queues it on the
/// local message pump with the standard delay, and Execute hands both values and the message's
/// player index to the game board.
/// </summary>
public class MinionReleasedMessage : GameMessage
{
	public int m_minionId;
	public bool m_isMinionWave;

	public MinionReleasedMessage()
		: this(0, 0, 0, 0)
	{
	}

	public MinionReleasedMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kMinionReleased;
	}

	public static void Send(int minionId, bool isMinionWave = false)
	{
		MinionReleasedMessage minionReleasedMessage = new MinionReleasedMessage();
		minionReleasedMessage.m_minionId = minionId;
		minionReleasedMessage.m_isMinionWave = isMinionWave;

		MessagePump.s_messagePump.AddLocalMessage(minionReleasedMessage, MessagePump.s_standardDelay);
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.ReleasedMinion(m_playerIndex, m_minionId, m_isMinionWave);
	}
}
