/// <summary>
/// The actions a player picks for a ship on its turn, numbered as CombatUtil.QueuedActionType
/// (Combat2.ToggleShipAction takes these numbers): the primary attack is the basic attack.
/// </summary>
public enum PlayerActionType
{
	PrimaryAttack = 1,
}
