/// <summary>
/// A message with no payload: Send queues it on the local pump with the standard delay, and Execute
/// tells the game board the wave ended for the message's player index.
/// </summary>
public class MinionWaveEndedMessage : GameMessage
{
	public MinionWaveEndedMessage()
		: this(0, 0, 0, 0)
	{
	}

	public MinionWaveEndedMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kMinionWaveEnded;
	}

	public static void Send()
	{
		MinionWaveEndedMessage minionWaveEndedMessage = new MinionWaveEndedMessage();
		MessagePump.s_messagePump.AddLocalMessage(minionWaveEndedMessage, MessagePump.s_standardDelay);
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.MinionWaveEnded(m_playerIndex);
	}
}
