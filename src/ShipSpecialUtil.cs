/*
 * Holds a fixed table of ship special skills keyed by skill ID and turns an entry into a single
 * number, either from hangar stat dictionaries or from a live ShipCombat. The static constructor
 * fills the table once, before either calculator can run. Both calculators follow the same rule:
 * pick one input by the entry's multiplierType, multiply it by multiplierValue and add baseValue.
 * An ID missing from the table yields 0 rather than an error. The hangar calculator sums a base
 * stat and a bonus stat for power, HP and shield, while the combat calculator reads one value from
 * the ship.
 */
using System.Collections.Generic;

public static class ShipSpecialUtil {
	/// <summary>
	/// Maps skill ID to its tuning. Only the static constructor writes to it; both calculators only
	/// read it.
	/// </summary>
	private static Dictionary<int, ShipSpecialData> allShipSpecialData;
	
	/// <summary>
	/// Runs once, before the class is first used. Dictionary.Add throws on a duplicate key, so
	/// every skillID below must be unique, or type initialization fails and every later call into
	/// this class fails with it.
	/// </summary>
	static ShipSpecialUtil() {
		allShipSpecialData = new Dictionary<int, ShipSpecialData>();

		// Each entry is built field by field on a new object and then added under its own skillID.
		ShipSpecialData data = new ShipSpecialData();
		data.skillID = 92;
		data.castTime = 2f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 152;
		data.castTime = 2f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)Constant.DamageType.ENERGY;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		// Worked example for this entry in the hangar: with statsVal Power 100 and invstats Power
		// 20, the value is (100 + 20) * 35 + 1000 = 5200.
		data = new ShipSpecialData();
		data.skillID = 119;
		data.castTime = 2f;
		data.cooldownTime = 2f;
		data.baseValue = 1000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 35f;
		data.dmgType = (int)Constant.DamageType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		// Worked example in the hangar: with invstats Physical Damage 400, the value is 400 * 1.5
		// + 1500 = 2100.
		data = new ShipSpecialData();
		data.skillID = 113;
		data.castTime = 1.5f;
		data.cooldownTime = 1f;
		data.baseValue = 1500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 91;
		data.castTime = 1.5f;
		data.cooldownTime = 2f;
		data.baseValue = 1500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE;
		data.multiplierValue = 1.25f;
		data.dmgType = (int)Constant.DamageType.EXPLOSIVE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 149;
		data.castTime = 1.5f;
		data.cooldownTime = 2f;
		data.baseValue = 2000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 20f;
		data.dmgType = (int)Constant.DamageType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 94;
		data.castTime = 2f;
		data.cooldownTime = 3f;
		data.baseValue = 1000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE;
		data.multiplierValue = 3f;
		data.dmgType = (int)Constant.DamageType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 132;
		data.castTime = 1.5f;
		data.cooldownTime = 3f;
		data.baseValue = 3000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 40f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 87;
		data.castTime = 1.5f;
		data.cooldownTime = 2f;
		data.baseValue = 1000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 35f;
		data.dmgType = (int)Constant.DamageType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		// With multiplier 1 and baseValue 0, the value equals the shield total. In the hangar,
		// statsVal Shield 800 plus invstats Shield 200 gives 1000; in combat it is c.shieldHpMax.
		data = new ShipSpecialData();
		data.skillID = 120;
		data.castTime = 2f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD;
		data.multiplierValue = 1f;
		data.dmgType = (int)Constant.DamageType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 148;
		data.castTime = 1f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD;
		data.multiplierValue = 1f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		// Worked example in combat: with hpMax 10000, the value is 10000 * 0.35 + 0 = 3500.
		data = new ShipSpecialData();
		data.skillID = 89;
		data.castTime = 1.5f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_HP;
		data.multiplierValue = 0.35f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 153;
		data.castTime = 2f;
		data.cooldownTime = 2f;
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_HP;
		data.multiplierValue = 0.15f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 88;
		data.castTime = 0f;
		data.cooldownTime = 2f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 30f;
		data.dmgType = (int)Constant.DamageType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 112;
		data.castTime = 0f;
		data.cooldownTime = 2f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 2f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 133;
		data.castTime = 0f;
		data.cooldownTime = 2f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 20f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 115;
		data.castTime = 0f;
		data.cooldownTime = 2f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)Constant.DamageType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 185;
		data.castTime = 0f;
		data.cooldownTime = 3f;
		data.baseValue = 1000f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 30f;
		data.dmgType = (int)Constant.DamageType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		// No switch case handles NONE, so the contribution stays 0. With baseValue 0, both
		// calculators return 0 for this ID, the same as for an unknown ID.
		data = new ShipSpecialData();
		data.skillID = 114;
		data.castTime = 1f;
		data.cooldownTime = 2f; 
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.NONE;
		data.multiplierValue = 0f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 139;
		data.castTime = 0f;
		data.cooldownTime = 3f; 
		data.baseValue = 0f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.NONE;
		data.multiplierValue = 0f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 150;
		data.castTime = 0.5f;
		data.cooldownTime = 1f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 10f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 90;
		data.castTime = 0.5f;
		data.cooldownTime = 2f;
		data.baseValue = 500f;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 25f;
		data.dmgType = (int)Constant.DamageType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
	}
	
	/// <summary>
	/// Computes a special's value from two stat dictionaries keyed by display names. statsVal
	/// supplies the base Power, HP and Shield. invstats supplies the damage totals and the bonus
	/// Power, HP and Shield. A missing key counts as 0.
	/// </summary>
	public static float CalculateSpecialValueForHangar(int skillID, Dictionary<string, float> statsVal, Dictionary<string, float> invstats) {
		float skillValue = 0;
		
		// An unknown skillID skips all of this and leaves skillValue at 0.
		if(allShipSpecialData != null && allShipSpecialData.ContainsKey(skillID)) {
			ShipSpecialData sp = allShipSpecialData[skillID];
			if(sp != null) {
				float baseContributionVal = 0;
				float bonusContributionVal = 0;
				
				// Determine baseContributionVal value
				switch(sp.multiplierType) {
				// Damage types read only invstats. statsVal is not consulted, and
				// bonusContributionVal stays 0.
				case ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE:
					baseContributionVal = invstats.ContainsKey("Physical Damage")?invstats["Physical Damage"]:0;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE:
					baseContributionVal = invstats.ContainsKey("Energy Damage")?invstats["Energy Damage"]:0;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE:
					baseContributionVal = invstats.ContainsKey("Explosive Damage")?invstats["Explosive Damage"]:0;
					break;
				// Power, HP and shield add the base stat from statsVal and the bonus stat from
				// invstats under the same key, and the sum is then multiplied.
				case ShipSpecialData.ShipSpecialMultiplierType.POWER:
					baseContributionVal = statsVal.ContainsKey("Power")?statsVal["Power"]:0;
					bonusContributionVal = invstats.ContainsKey("Power")?invstats["Power"]:0;
					break;
				// CURRENT_HP and MAX_HP read the same HP total here. CURRENT_SHIELD and MAX_SHIELD
				// likewise share Shield. Only the combat calculator tells current values apart
				// from max values.
				case ShipSpecialData.ShipSpecialMultiplierType.MAX_HP:
				case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_HP:
					baseContributionVal = statsVal.ContainsKey("HP")?statsVal["HP"]:0;
					bonusContributionVal = invstats.ContainsKey("HP")?invstats["HP"]:0;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD:
				case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_SHIELD:
					baseContributionVal = statsVal.ContainsKey("Shield")?statsVal["Shield"]:0;
					bonusContributionVal = invstats.ContainsKey("Shield")?invstats["Shield"]:0;
					break;
				}
				
				// Calculate contribution
				float contribution = (baseContributionVal + bonusContributionVal) * sp.multiplierValue;
				
				// Calculate final skill value
				skillValue = sp.baseValue + contribution;
			}
		}
		
		return skillValue;
	}
	
	/// <summary>
	/// Computes a special's value from the live ship c. Damage types ask
	/// CombatUtil.GetTotalWeaponDamage for the matching damage type, and the other types read one
	/// field of c. There is no bonus term, so the result is baseValue + contributionVal *
	/// multiplierValue.
	/// </summary>
	public static float CalculateSpecialValueForCombat(int skillID, ShipCombat c) {
		float skillValue = 0;
		if(allShipSpecialData != null && allShipSpecialData.ContainsKey(skillID)) {
			ShipSpecialData sp = allShipSpecialData[skillID];
			if(sp != null) {
				float contributionVal = 0;
				
				// Determine contribution value
				switch(sp.multiplierType) {
				case ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE:
					// Which weapon damage is read depends only on multiplierType. The entry's
					// dmgType field takes no part in this calculation.
					contributionVal = CombatUtil.GetTotalWeaponDamage(c, (int)Constant.DamageType.PHYSICAL);
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE:
					contributionVal = CombatUtil.GetTotalWeaponDamage(c, (int)Constant.DamageType.ENERGY);
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE:
					contributionVal = CombatUtil.GetTotalWeaponDamage(c, (int)Constant.DamageType.EXPLOSIVE);
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.POWER:
					contributionVal = c.power;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.MAX_HP:
					contributionVal = c.hpMax;
					break;
				// The CURRENT_ variants read present values, so the result falls as the ship loses
				// HP or shield. The MAX_ variants do not change this way.
				case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_HP:
					contributionVal = c.hp;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD:
					contributionVal = c.shieldHpMax;
					break;
				case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_SHIELD:
					contributionVal = c.shieldHp;
					break;
				}
				
				// Calculate contribution
				float contribution = contributionVal * sp.multiplierValue;
				
				// Calculate final skill value
				skillValue = sp.baseValue + contribution;
			}
		}
		// Returns 0 for an unknown ID. For entry 153 (MAX_HP, 0.15, base 0) with hpMax 8000, it
		// returns 1200.
		return skillValue;
	}
}
