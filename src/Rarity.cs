/// <summary>
/// Rarity runs from 1 to 9 stars. It sets an item's or crew member's level cap and the colour of
/// its stars.
/// </summary>
public static class Rarity
{
	public const int MIN_CREW_EVOLVE_RARITY = 1;
	public const int MAX_CREW_EVOLVE_RARITY = 9;

	public static int GetMaxLevel(int rarity)
	{
		if (rarity < 1)
		{
			rarity = 1;
		}
		return rarity * 20;
	}

	public static string GetRaritySprite(int rarity)
	{
		if (rarity < 1)
		{
			return null;
		}
		if (rarity <= 3)
		{
			return "bronze_star";
		}
		if (rarity <= 6)
		{
			return "silver_star";
		}
		return "gold_star";
	}
}
