/// <summary>
/// One ship special in ShipSpecialUtil's table: its timings, what its value is worked out from
/// (baseValue + the stat of multiplierType * multiplierValue), its damage type and how it picks
/// its target.
/// </summary>
public class ShipSpecialData
{
	public enum ShipSpecialMultiplierType
	{
		NONE,
		PHYSICAL_DAMAGE,
		ENERGY_DAMAGE,
		EXPLOSIVE_DAMAGE,
		POWER,
		MAX_HP,
		CURRENT_HP,
		MAX_SHIELD,
		CURRENT_SHIELD
	}

	public int skillID;
	public float castTime;
	public float cooldownTime;
	public float baseValue;
	public ShipSpecialMultiplierType multiplierType;
	public float multiplierValue;
	public int dmgType;
	public bool requiresTargetting;
	public bool canPickAnyTarget;
	public bool defaultTargetLowestHp;
}
