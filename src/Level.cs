/// <summary>
/// Level and experience tables. XP is a running total: a player or item is level L once its XP
/// reaches the threshold of L, and level 1 starts at 0 XP. Each step needs a fixed amount more
/// than the one before:
/// player: threshold(L) = 50 × L × (L − 1), so 100 XP for level 2, 300 for 3, 600 for 4;
/// items, crew and ships: threshold(L) = 25 × L × (L − 1), so 50 XP for level 2, 150 for 3.
/// </summary>
public static class Level
{
	public const int MAX_PLAYER_LEVEL = 60;
	public const int MAX_SHIP_LEVEL = 60;

	private const int PLAYER_XP_STEP = 100;
	private const int ITEM_XP_STEP = 50;

	public static int GetPlayerXpByLevel2(int level)
	{
		return Threshold(level, PLAYER_XP_STEP);
	}

	public static int GetPlayerLevelByXp2(int xp)
	{
		return LevelOf(xp, PLAYER_XP_STEP, MAX_PLAYER_LEVEL);
	}

	public static int GetXpByLevel2(float level)
	{
		return Threshold((int)level, ITEM_XP_STEP);
	}

	public static int GetLevelByXp2(int xp)
	{
		return LevelOf(xp, ITEM_XP_STEP, int.MaxValue);
	}

	// step × L × (L − 1) / 2, clamped to int.
	private static int Threshold(int level, int step)
	{
		if (level <= 1)
		{
			return 0;
		}
		long xp = (long)step * level * (level - 1) / 2;
		return xp > int.MaxValue ? int.MaxValue : (int)xp;
	}

	private static int LevelOf(int xp, int step, int maxLevel)
	{
		int level = 1;
		while (level < maxLevel && Threshold(level + 1, step) <= xp && Threshold(level + 1, step) < int.MaxValue)
		{
			level++;
		}
		return level;
	}
}
