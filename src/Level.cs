/// <summary>
/// Level and experience tables. XP is a running total: a player or item is level L once its XP
/// reaches the threshold of L, and level 1 starts at 0 XP. Each step needs a fixed amount more
/// than the one before:
/// player: threshold(L) = 50 × L × (L − 1), so 100 XP for level 2, 300 for 3, 600 for 4;
/// items, crew and ships: threshold(L) = 100 × (L² − 1), so 300 XP for level 2, 800 for 3.
/// </summary>
public static class Level
{
	public const int MAX_PLAYER_LEVEL = 60;
	public const int MAX_SHIP_LEVEL = 60;

	private const int PLAYER_XP_STEP = 100;
	private const int ITEM_XP_FIRST = 300;
	private const int ITEM_XP_STEP = 200;

	public static int GetPlayerXpByLevel2(int level)
	{
		return Threshold(level, PLAYER_XP_STEP, PLAYER_XP_STEP);
	}

	public static int GetPlayerLevelByXp2(int xp)
	{
		return LevelOf(xp, PLAYER_XP_STEP, PLAYER_XP_STEP, MAX_PLAYER_LEVEL);
	}

	public static int GetXpByLevel2(float level)
	{
		return Threshold((int)level, ITEM_XP_FIRST, ITEM_XP_STEP);
	}

	public static int GetLevelByXp2(int xp)
	{
		return LevelOf(xp, ITEM_XP_FIRST, ITEM_XP_STEP, int.MaxValue);
	}

	// The step to level 2 needs first XP, each later step step more; clamped to int.
	private static int Threshold(int level, int first, int step)
	{
		if (level <= 1)
		{
			return 0;
		}
		long xp = (long)first * (level - 1) + (long)step * (level - 1) * (level - 2) / 2;
		return xp > int.MaxValue ? int.MaxValue : (int)xp;
	}

	private static int LevelOf(int xp, int first, int step, int maxLevel)
	{
		int level = 1;
		while (level < maxLevel && Threshold(level + 1, first, step) <= xp && Threshold(level + 1, first, step) < int.MaxValue)
		{
			level++;
		}
		return level;
	}
}
