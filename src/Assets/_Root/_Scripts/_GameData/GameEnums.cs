// The game's enums of currency, hero class, affinity, targeting, status effects and level modes.

// Currencies, as CPlayer.GetCurrency takes them.
public enum eCurrencyType
{
	kBlueCubes = 0,
	kSocial = 1,
	kPremium = 2,
	kSummon = 3,
}

// A character's class: HeroData/MinionStatData.m_charType (1 based).
public enum eCharType
{
	kNone = 0,
	kMelee = 1,
	kRanged = 2,
	kMagic = 3,
	kHealer = 4,
	kTimeCat = 5,
}

public enum eAffinity
{
	kNone = 0,
	kMetal,
	kNature,
	kSpirit,
	kFire,
	kIce,
}

public enum eInventoryItemType
{
	NONE = 0,
	SHIPSYSTEM = 1,
}

// Whom an attack or a status effect aims at.
public enum TargetType
{
	kEnemy = 0,
	kEnemies,
	kEnemyArea,
	kFriends,
	kFriendArea,
}

public enum StatusType
{
	kNone = 0,
	kNull = kNone,
	kBasicAttack = kNone,
	kAttack = kNone,
	kDamageOverTime,
	kBonusDamage,
	kStatAltering,
}

public enum eLevelMode
{
	kNormal = 0,
	kMultiplayer,
	kPVP = kMultiplayer,
	kEvent,
}

public enum eLevelType
{
	kSingle = 0,
	kSplit,
	kScale,
	kAttDef,
}

// The classes as the hero windows name them.
public static class CHeroData
{
	public const int CHAR_MELEE = (int)eCharType.kMelee;
	public const int CHAR_RANGE = (int)eCharType.kRanged;
	public const int CHAR_MAGE = (int)eCharType.kMagic;
	public const int CHAR_SUPPORT = (int)eCharType.kHealer;
}
