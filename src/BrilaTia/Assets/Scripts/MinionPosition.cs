/// <summary>
/// One wave entry: a minion, its release offset and released flag.
/// </summary>
public class MinionPosition
{
	public FixedPoint m_offset = FixedPoint.Zero;

	public CActiveMinionItem m_minion;

	public bool m_released;
}
