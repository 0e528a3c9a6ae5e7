/// <summary>
/// The steps of the screen after a battle, as Combat2.combatEndState holds them: empty while the
/// result shows, "loot" while the loot shows, "summary" for the summary (see CombatEndClick).
/// </summary>
public static class COMBAT_END_STATE
{
	public const string LOOT = "loot";
}
