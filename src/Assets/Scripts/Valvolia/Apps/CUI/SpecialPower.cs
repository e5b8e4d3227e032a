// A player's special power on the battle board (BridafenGameBoard.m_specialPowers), run on each lock-step tick.
public abstract class SpecialPower
{
	public abstract void UpdateTick();
}
