/// <summary>
/// Rarity runs from 1 to 9 stars. It sets an item's or crew member's level cap and the colour of
/// its stars.
/// </summary>
public static class Rarity
{
	/// <summary>
	/// Crew at their level cap can evolve (gain a rarity) only from MIN_CREW_EVOLVE_RARITY up to
	/// below MAX_CREW_EVOLVE_RARITY, so the top rarity cannot evolve further.
	/// </summary>
	public const int MIN_CREW_EVOLVE_RARITY = 1;
	public const int MAX_CREW_EVOLVE_RARITY = 9;

	/// <summary>20 levels per star: rarity 1 caps at 20, rarity 3 at 60. Below 1 counts as 1.</summary>
	public static int GetMaxLevel(int rarity)
	{
		if (rarity < 1)
		{
			rarity = 1;
		}
		return rarity * 20;
	}

	/// <summary>
	/// "bronze_star" for rarity 1 to 3, "silver_star" for 4 to 6, "gold_star" from 7 up; null below
	/// 1, where no star is shown.
	/// </summary>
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
