/// <summary>
/// A message with no payload: Send queues it on the local pump with the standard delay, and Execute
/// tells the game board the wave is ready for the message's player index.
/// </summary>
public class MinionWaveReadyMessage : GameMessage
{
	public MinionWaveReadyMessage()
		: this(0, 0, 0, 0)
	{
	}

	public MinionWaveReadyMessage(int playerIndex, int tickSent, int tickAct, int sortVal)
		: base(playerIndex, tickSent, tickAct, sortVal)
	{
		m_actionType = ActionType.kMinionWaveReady;
	}

	public static void Send()
	{
		MinionWaveReadyMessage minionWaveReadyMessage = new MinionWaveReadyMessage();
		MessagePump.s_messagePump.AddLocalMessage(minionWaveReadyMessage, MessagePump.s_standardDelay);
	}

	public override void Execute()
	{
		BridafenGameBoard.s_gameBoard.MinionWaveReady(m_playerIndex);
	}
}
