// Definitions the tables' numbers stand for.
public static class CDefinitions
{
	// a character's class as written in m_charType (eCharType's numbers)
	public enum CharacterTypes
	{
		None = 0,
		Tank = 1,
		Ranged = 2,
		Magic = 3,
		Support = 4,
	}
}
