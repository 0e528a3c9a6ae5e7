/// <summary>
/// What one weapon did in a basic attack: whether it hit glancing or critical, the shield damage,
/// the hull damage (shipDmg as worked out, actualShipDmg cut to the hull the defender had left)
/// and the line of the damage info panel it is shown on.
/// </summary>
public class CombatResultWeapon
{
	public ShipEquip equip;
	public Weapon weap;
	public bool isGlancingBlow;
	public bool isCriticalHit;
	public int shipDmg;
	public int actualShipDmg;
	public int shieldDmg;
	public int infoIndex;
}
