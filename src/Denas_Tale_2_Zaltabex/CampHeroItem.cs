/// <summary>
/// Pairs a hero entry with the camp it belongs to.
/// </summary>
public class CampHeroItem
{
	public CHeroItem m_hero;
	public Camp m_camp;
}
