/// <summary>
/// Shared combat constants. A damage type here has the number of the same type in
/// GameEquipment.DamageType, which the weapons carry.
/// </summary>
public static class Constant
{
	public enum DamageType
	{
		NONE = GameEquipment.DamageType.None,
		PHYSICAL = GameEquipment.DamageType.Physical,
		ENERGY = GameEquipment.DamageType.Energy,
		EXPLOSIVE = GameEquipment.DamageType.Explosive
	}
}
