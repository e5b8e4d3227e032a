/// <summary>
/// Keeps four views of one attack rate in step: a speed rating, attacks per second (aps), frames
/// per attack and seconds per attack. Setting any one recomputes the rest. The rating is scaled by
/// 1/1000 and mapped linearly between the game settings' m_minSpeed and m_maxSpeed, so a rating of
/// 500 gives an aps halfway between them. Frames are 30 divided by aps, so 2 aps gives 15 frames,
/// and the inverse of 2 aps is 0.5.
/// </summary>
public struct CAttackPerSec
{
	private FixedPoint p_attSpeed;
	private FixedPoint p_aps;
	private FixedPoint p_frames;
	private FixedPoint p_invAps;
	
	public FixedPoint m_attSpeed
	{
		get
		{
			return p_attSpeed;
		}
		set
		{
			p_attSpeed = value;
			p_aps = FixedPoint.Lerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, value * FixedPoint.FromThousandths(1));
			p_frames = FixedPoint.FromInt(30) / p_aps;
			p_invAps = p_aps.Inverse();
		}
	}
	
	public FixedPoint m_aps
	{
		get
		{
			return p_aps;
		}
		set
		{
			p_aps = value;
			p_attSpeed = FixedPoint.InverseLerp(BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, p_aps) * 1000;
			p_frames = FixedPoint.FromInt(30) / p_aps;
			p_invAps = p_aps.Inverse();
		}
	}
	
	public FixedPoint m_frames
	{
		get
		{
			return p_frames;
		}
		set
		{
			// Goes through the m_aps setter so the rating and inverse are recomputed too; 15
			// frames becomes 2 aps.
			m_aps = FixedPoint.FromInt(30) / value;
		}
	}
	
	public FixedPoint m_invAps
	{
		get
		{
			return p_invAps;
		}
		set
		{
			// An inverse of 0.25 becomes 4 aps, and the m_aps setter then refreshes the other
			// three values.
			m_aps = value.Inverse();
		}
	}
}
