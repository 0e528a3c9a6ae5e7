/*
 * Provides the static combat maths: the damage pipeline through shield, multipliers and armor or
 * resist; hit chance; action-gauge timing; weapon damage summaries; and matchup effectiveness.
 * Most formulas add a key's value in CombatSkill.multiplier to the same key in
 * CombatSkill.multiplierWeapon. Both dictionaries must therefore hold the current skill's and
 * weapon's values before a call. Damage types are ints compared with Weapon.DamageType members.
 */
using UnityEngine;

public class CombatUtil
{
    public enum CombatType
    {
        Explore = 1,
        PVP = 2
    }

    public enum QueuedActionType
    {
        None = 0,
        BasicAtk = 1,
        ShipSpecial = 2,
        ActionCooldown = 3,
        Defend = 4
    }

    public enum DamageEffectiveness
    {
        Ineffective = 0,
        Neutral = 1,
        Effective = 2
    }

    /// <summary>
    /// The action gauge fills up to MAX_ACTION, and CalculateTimeForAction measures the remaining
    /// gap against it.
    /// </summary>
    public static float MAX_ACTION = 100.0f;
    public static float BASIC_ATK_MAX_ACTION = 0.01f;
    public static float ACTION_COOLDOWN_MAX_ACTION = 100f;
    public static float SECOND_TO_ACTION = 100.0f;
    public static float MIN_SHIP_SPEED = 10;

    /// <summary>
    /// Part of the damage, set by DamageThroughShield, bypasses the shield. The rest is scaled by
    /// DamageShield and absorbed first by t.shieldHp, which counts double against Explosive damage.
    /// For example, shield 50, explosive raw 100, through 0.2 and shield multiplier 1 give 20
    /// direct and 80 blocked. The doubled shield of 100 drops to 20, is halved to 10, and 20 is
    /// returned. With non-explosive raw 100 and no bypass against shield 50, the shield empties and
    /// 50 is returned.
    /// </summary>
    public static float CalculateDmgAfterShield(float rawDmg, int dmgType, ShipCombat t)
    {
        float shieldHp = t.shieldHp;

        if (dmgType == (int)Weapon.DamageType.Explosive)
        {
            shieldHp *= 2;
        }

        float throughMultiplierAsPercentage = CombatSkill.multiplier["DamageThroughShield"]
            + CombatSkill.multiplierWeapon["DamageThroughShield"];
        // Rounding keeps the bypassing part and the shield-facing part as whole numbers before
        // they are recombined.
        float directDamageToHp = Mathf.Round(rawDmg * throughMultiplierAsPercentage);

        rawDmg = rawDmg - directDamageToHp;

        float shieldMultiplierAsPercentage = CombatSkill.multiplier["DamageShield"]
            + CombatSkill.multiplierWeapon["DamageShield"];
        float dmg = Mathf.Round(rawDmg * shieldMultiplierAsPercentage);

        if (shieldHp >= dmg)
        {
            t.shieldHp = shieldHp - dmg;
            if (dmgType == (int)Weapon.DamageType.Explosive)
            {
                t.shieldHp = Mathf.Round(t.shieldHp * 0.5f);
            }
            dmg = 0;
        }
        else
        {
            dmg -= shieldHp;
            t.shieldHp = 0;
        }

        return dmg + directDamageToHp;
    }

    /// <summary>
    /// Applies DamageAll first, then the matching type's multiplier; an unknown type gets only
    /// DamageAll. For example, raw 100 with DamageAll summing to 1.2 and DamagePhysical summing to
    /// 1.5 gives 180.
    /// </summary>
    public static float ApplyDmgMultiplier(float rawDmg, int type)
    {
        rawDmg *= CombatSkill.multiplier["DamageAll"]
            + CombatSkill.multiplierWeapon["DamageAll"];
        switch (type)
        {
            case (int)Weapon.DamageType.Physical:
                rawDmg *= CombatSkill.multiplier["DamagePhysical"]
                    + CombatSkill.multiplierWeapon["DamagePhysical"];
                break;
            case (int)Weapon.DamageType.Energy:
                rawDmg *= CombatSkill.multiplier["DamageEnergy"]
                    + CombatSkill.multiplierWeapon["DamageEnergy"];
                break;
            case (int)Weapon.DamageType.Explosive:
                rawDmg *= CombatSkill.multiplier["DamageExplosive"]
                    + CombatSkill.multiplierWeapon["DamageExplosive"];
                break;
        }

        return rawDmg;
    }

    /// <summary>
    /// Diminishing reduction: armor 0 keeps all damage, 50 keeps two thirds and 100 keeps half.
    /// </summary>
    public static float CalculateDmgAfterArmorMultiplier(float armor)
    {
        return 100 / (100 + armor);
    }

    public static float CalculateDmgAfterResistMultiplier(float resist)
    {
        return 100 / (100 + resist);
    }

    /// <summary>
    /// Scales raw damage by DamageHp. The target's armor and resist are first multiplied by the
    /// Multiply sums, then the Add sums are added. For example, armor 50 with multiply 1 and add 0
    /// turns 150 physical into 100. Explosive splits raw damage half against armor and half against
    /// resist. Any other type returns 0.
    /// </summary>
    public static float CalculateDmg(float rawDmg, int type, ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null)
            return 0;

        float dmg = 0;

        rawDmg *= CombatSkill.multiplier["DamageHp"]
            + CombatSkill.multiplierWeapon["DamageHp"];

        float armorAddMultiplier = CombatSkill.multiplier["ArmorAdd"]
            + CombatSkill.multiplierWeapon["ArmorAdd"];

        float armorMultiplyMultiplier = CombatSkill.multiplier["ArmorMultiply"]
            + CombatSkill.multiplierWeapon["ArmorMultiply"];

        float resistAddMultiplier = CombatSkill.multiplier["ResistAdd"]
            + CombatSkill.multiplierWeapon["ResistAdd"];

        float resistMultiplyMultiplier = CombatSkill.multiplier["ResistMultiply"]
            + CombatSkill.multiplierWeapon["ResistMultiply"];

        float finalArmor = t.armor * armorMultiplyMultiplier + armorAddMultiplier;
        float finalResist = t.resist * resistMultiplyMultiplier + resistAddMultiplier;

        switch (type)
        {
            case (int)Weapon.DamageType.Physical:
                // Direct damage reduced by armor
                dmg = rawDmg * CalculateDmgAfterArmorMultiplier(finalArmor);
                break;
            case (int)Weapon.DamageType.Energy:
                // Direct damage reduced by resist
                dmg = rawDmg * CalculateDmgAfterResistMultiplier(finalResist);
                break;
            case (int)Weapon.DamageType.Explosive:
                // 50% of weapon damage considered as armor damage, additional 50% considered as resist damage
                float armorDmg = rawDmg * 0.5f;
                dmg = armorDmg * CalculateDmgAfterArmorMultiplier(finalArmor) + armorDmg * CalculateDmgAfterResistMultiplier(finalResist);
                break;
        }

        return dmg;
    }

    /// <summary>
    /// Adds 0.05 per row of both ships; with rows in 0 to 2, that is 0 up to 0.2. For example, an
    /// attacker in row 1 and a target in row 2 give 0.15.
    /// </summary>
    public static float CalculateRangePenalty(ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null)
            return 0;

        float rangePenalty = 0;
        int rangeFactor = c.row + t.row;

        if (rangeFactor > 0)
        {
            rangePenalty = rangeFactor * 0.05f;
        }

        return rangePenalty;
    }

    /// <summary>
    /// Scales the range penalty by RangePenaltyAll times the weapon type's entry, reading only
    /// CombatSkill.multiplier. A negative product becomes 0, so buffs cannot turn the penalty into
    /// a bonus. For example, base 0.9, penalty 0.15 and evasion 0.1 give 0.65 plus c.accuracy. The
    /// result is not clamped, and weapon must be non-null.
    /// </summary>
    public static float CalculateAccuracy(float baseAccuracy, ShipCombat c, ShipCombat t, Weapon weapon)
    {
        if (c == null || t == null)
            return 0;

        float rangePenalty = CalculateRangePenalty(c, t);
        float multiplier = CombatSkill.multiplier["RangePenaltyAll"];

        if (weapon.damageType == (int)Weapon.DamageType.Physical)
        {
            multiplier *= CombatSkill.multiplier["RangePenaltyPhysical"];
        }
        else if (weapon.damageType == (int)Weapon.DamageType.Energy)
        {
            multiplier *= CombatSkill.multiplier["RangePenaltyEnergy"];
        }
        else if (weapon.damageType == (int)Weapon.DamageType.Explosive)
        {
            multiplier *= CombatSkill.multiplier["RangePenaltyExplosive"];
        }

        // RangePenalty cannot be inverted
        if (multiplier < 0)
            multiplier = 0;

        rangePenalty *= multiplier;
        return baseAccuracy + c.accuracy - rangePenalty - t.evasion - t.defendEvasionBonus;
    }

    /// <summary>
    /// Rounds half up for values of zero or more (2.5 becomes 3). Negative values truncate toward
    /// zero, so -1.7 becomes -1.
    /// </summary>
    public static int toNearestInt(float value)
    {
        return (int)(value + 0.5);
    }

    /// <summary>
    /// dmgType 0 sums every equip's damageFinal; any other value keeps only weapons of that type.
    /// Unlike CalculateSelectedWeaponDamage, this ignores isSelectedForActivation.
    /// </summary>
    public static int GetTotalWeaponDamage(ShipCombat c, int dmgType = 0)
    {
        if (c == null)
            return 0;

        if (c.shipEquips == null || c.shipEquips.Count == 0)
            return 0;

        bool isAll = dmgType == 0 ? true : false;

        int total = 0;
        for (int i=0; i<c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null)
                continue;

            if (!isAll && c.shipEquips[i].weapon.damageType != dmgType)
                continue;

            total += c.shipEquips[i].damageFinal;
        }

        return total;
    }

    /// <summary>
    /// Time is the remaining gauge divided by speed; for example, action 60 at speed 20 gives
    /// (100-60)/20 = 2. A gauge already past MAX_ACTION returns 0.
    /// </summary>
    public static float CalculateTimeForAction(float currentAction, float speed)
    {
        float diff = MAX_ACTION - currentAction;

        // Cannot have negative time
        if (diff < 0)
        {
            return 0;
        }

        return diff / speed;
    }

    /// <summary>
    /// Armor at 75% or more of armor plus resist counts as Physical, resist at 75% or more as
    /// Energy, and anything else as Explosive. For example, 80 armor and 20 resist give Physical.
    /// When both are 0, the ratios are NaN, both comparisons fail and Explosive is returned.
    /// </summary>
    public static int CalculateDominantArmorType(ShipCombat c)
    {
        float armor = c.armor;
        float resist = c.resist;
        float total = armor + resist;

        int dominantArmorType = 0;

        if (((float)armor / (float)(total)) >= 0.75f)
        {
            dominantArmorType = (int)Weapon.DamageType.Physical;
        }
        else if (((float)resist / (float)(total)) >= 0.75f)
        {
            dominantArmorType = (int)Weapon.DamageType.Energy;
        }
        else
        {
            dominantArmorType = (int)Weapon.DamageType.Explosive;
        }

        return dominantArmorType;
    }

    /// <summary>
    /// Keeps a running total per type over equips selected for activation. A type takes the lead
    /// only by strictly exceeding the current highest, so a tie keeps the earlier leader: physical
    /// 30 then energy 30 returns Physical. An invalid ship or no selected weapons returns 0.
    /// </summary>
    public static int CalculateDominantWeaponDamage(ShipCombat c)
    {
        int dominantWeaponDamage = 0;

        if (!IsValidTarget(c) || c.shipEquips == null)
        {
            return dominantWeaponDamage;
        }

        int physicalDmg = 0;
        int energyDmg = 0;
        int explosiveDmg = 0;
        int highestDmg = 0;

        for (int i = 0; i < c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null || !c.shipEquips[i].isSelectedForActivation)
            {
                continue;
            }

            switch (c.shipEquips[i].weapon.damageType)
            {
                case (int)Weapon.DamageType.Physical:
                    physicalDmg += c.shipEquips[i].damageFinal;
                    if (physicalDmg > highestDmg)
                    {
                        highestDmg = physicalDmg;
                        dominantWeaponDamage = (int)Weapon.DamageType.Physical;
                    }
                    break;
                case (int)Weapon.DamageType.Energy:
                    energyDmg += c.shipEquips[i].damageFinal;
                    if (energyDmg > highestDmg)
                    {
                        highestDmg = energyDmg;
                        dominantWeaponDamage = (int)Weapon.DamageType.Energy;
                    }
                    break;
                case (int)Weapon.DamageType.Explosive:
                    explosiveDmg += c.shipEquips[i].damageFinal;
                    if (explosiveDmg > highestDmg)
                    {
                        highestDmg = explosiveDmg;
                        dominantWeaponDamage = (int)Weapon.DamageType.Explosive;
                    }
                    break;
            }
        }

        return dominantWeaponDamage;
    }

    /// <summary>
    /// Any damage type outside the three known ones falls back to the default shield sound.
    /// </summary>
    public static string GetShieldImpactSFX(int dmgType)
    {
        string sfx = "sfx_shielded";
        switch(dmgType)
        {
            case (int)Weapon.DamageType.Physical:
                sfx = "combat/weapons/sfx_zap_reverb";
                break;
            case (int)Weapon.DamageType.Energy:
                sfx = "sfx_energy_dissipate";
                break;
            case (int)Weapon.DamageType.Explosive:
                sfx = "sfx_energy_reverb";
                break;
        }

        return sfx;
    }

    /// <summary>
    /// Unlike the two speed helpers below, this applies no minimum speed.
    /// </summary>
    public static float CalculateActionDelay(float currentSpeed, float maxAction)
    {
        return (maxAction / currentSpeed);
    }

    /// <summary>
    /// Speed is raised to at least MIN_SHIP_SPEED, then 100/speed - 1 is returned. Speed 50 gives
    /// 1, 100 gives 0, 200 gives -0.5, and 5 is treated as 10, giving 9.
    /// </summary>
    public static float GetAttackSpeedDelayPercent(float speed)
    {
        if (speed < MIN_SHIP_SPEED)
        {
            speed = MIN_SHIP_SPEED;
        }

        return ((100f / speed) - 1);
    }

    /// <summary>
    /// Speed is floored at MIN_SHIP_SPEED, so the delay is at most 10.
    /// </summary>
    public static float GetAttackSpeedDelay(float speed)
    {
        if (speed < MIN_SHIP_SPEED)
        {
            speed = MIN_SHIP_SPEED;
        }

        return 100f / speed;
    }

    public static bool IsValidTarget(ShipCombat c)
    {
        if (c == null || c.hp <= 0 || c.deactivated || c.isWarpingIn)
            return false;

        return true;
    }

    /// <summary>
    /// Uses the same 75% split as CalculateDominantArmorType. Physical is Ineffective and Energy
    /// Effective against armor-heavy targets, and the reverse holds against resist-heavy ones.
    /// Explosive damage, a null target, balanced defences, or zero total armor and resist all give
    /// Neutral (1).
    /// </summary>
    public static int CalculateDamageTypeEffectiveness(int dmgType, ShipCombat t)
    {
        int effectiveness = 1;
        if (t != null)
        {
            float armor = (float)t.armor;
            float resist = (float)t.resist;
            float total = (float)(armor + resist);

            if (total != 0)
            {
                if (((float)armor / (float)(total)) >= 0.75f)
                {
                    if (dmgType == (int)Weapon.DamageType.Physical)
                    {
                        effectiveness = (int)DamageEffectiveness.Ineffective;
                    }
                    else if (dmgType == (int)Weapon.DamageType.Energy)
                    {
                        effectiveness = (int)DamageEffectiveness.Effective;
                    }
                }
                else if (((float)resist / (float)(total)) >= 0.75f)
                {
                    if (dmgType == (int)Weapon.DamageType.Physical)
                    {
                        effectiveness = (int)DamageEffectiveness.Effective;
                    }
                    else if (dmgType == (int)Weapon.DamageType.Energy)
                    {
                        effectiveness = (int)DamageEffectiveness.Ineffective;
                    }
                }
            }
        }

        return effectiveness;
    }

    /// <summary>
    /// One weapon fired costs 40 of the gauge and two cost 75. Any other count, including 0 or
    /// three and more, costs the full 100.
    /// </summary>
    public static float CalculateBasicAtkCooldown(int weaponsFired)
    {
        float cooldown = ACTION_COOLDOWN_MAX_ACTION;

        switch (weaponsFired)
        {
            case 1:
                cooldown *= 0.4f;
                break;
            case 2:
                cooldown *= 0.75f;
                break;
        }

        return cooldown;
    }

    /// <summary>
    /// Sums damageFinal only over equips selected for activation; null entries are skipped.
    /// </summary>
    public static int CalculateSelectedWeaponDamage(ShipCombat c)
    {
        int damage = 0;
        if (c == null || c.shipEquips == null)
        {
            return damage;
        }

        for (int i = 0; i < c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null || !c.shipEquips[i].isSelectedForActivation)
            {
                continue;
            }
            damage += c.shipEquips[i].damageFinal;
        }

        return damage;
    }
}
