/** Ids (in the achievements table) of achievements the game flags by name. */
public class AchievementList
{
	public enum ACHIEVEMENTS
	{
		UPGRADE_HEROES = 6,
		HERO_ATTACK_FULL_GAUGE = 7,
	}
}

public enum AchievementTag
{
	kFirst_Soldier = 8,
	kFirst_Archer = 9,
	kFirst_Bond = 10,
}
