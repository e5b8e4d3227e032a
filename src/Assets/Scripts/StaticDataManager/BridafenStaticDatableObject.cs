// Numbers the static tables use for the game's content.
public class BridafenStaticDatableObject : DatabaseObject
{
	// the cube packs, as GotchaLoot.m_displayID shows them
	public enum ContentPackType
	{
		ECOMMON = 0,
		ESOCIAL,
		ERARE,
		ESKELETON,
		EGOBLIN,
		EUNDEAD,
		EIMPERIAL,
	}
}
