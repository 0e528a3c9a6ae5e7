using System.Collections.Generic;

/// <summary>
/// One basic attack worked out before it is played: the attacker c, the defender t, the result
/// of each weapon fired and the total damage done to shield and hull together.
/// </summary>
public class CombatSingleRound
{
	public ShipCombat c;
	public ShipCombat t;
	public List<CombatResultWeapon> weapList;
	public int totalDmg;
}
