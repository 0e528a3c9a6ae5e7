/*
 * Describes armor item stats. init reads the base Item fields first, then a base value, a
 * per-level increment and a per-rarity increment for each stat. Each stat method combines these as
 * base + level × upgrade + rarity × perRarity. Evasion, shield HP and recovery rate are stored as
 * plain values and have no scaling method.
 */
using UnityEngine;

public class Armor : Item
{
    public float hp { get; private set; }
    public float hpUpgrade { get; private set; }
    public float hpPerRarity { get; private set; }

    public float armor { get; private set; }
    public float armorUpgrade { get; private set; }
    public float armorPerRarity { get; private set; }

    public float resist { get; private set; }
    public float resistUpgrade { get; private set; }
    public float resistPerRarity { get; private set; }

    public float charge { get; private set; }
    public float chargeUpgrade { get; private set; }
    public float chargePerRarity { get; private set; }

    public float speed { get; private set; }
    public float speedUpgrade { get; private set; }
    public float speedPerRarity { get; private set; }

    public float evasion { get; private set; }

    public float shieldHp { get; private set; }
    public float recoveryRate { get; private set; }
    
    public Armor()
    {
    }

    /// <summary>
    /// A rarity of 0 means "use this item's own rarity", so zero itself cannot be requested.
    /// Example: hp 100, hpUpgrade 10, hpPerRarity 5, level 3 and rarity 2 give 100 + 30 + 10 = 140.
    /// The int cast truncates toward zero.
    /// </summary>
    public int Hp(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        return (int)(hp + nlevel * hpUpgrade + nrarity * hpPerRarity);
    }

    public float Defense(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        // The default level of 1 still adds one armorUpgrade step, so the bare base value comes
        // back only when armorUpgrade is 0.
        return armor + nlevel * armorUpgrade + nrarity * armorPerRarity;
    }

    public float Resist(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        return resist + nlevel * resistUpgrade + nrarity * resistPerRarity;
    }

    public int ChargeCost(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }
        // The sum is truncated to int first and then floored at zero. For example, charge 5,
        // chargeUpgrade -2, level 4 and no rarity bonus give 5 - 8 = -3, which is returned as 0.
        int retVal = (int)(charge + nlevel * chargeUpgrade + nrarity * chargePerRarity);
        if (retVal < 0)
        {
            retVal = 0;
        }
        return retVal;
    }

    public float Speed(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }
        // The sum is truncated to a whole number even though the method returns float, so 12.7
        // comes back as 12.0.
        return (int) (speed + nlevel * speedUpgrade + nrarity * speedPerRarity);
    }

    public void init(SimpleJSON.JSONNode json)
    {
        // The base Item fields load first. Each stat key below is assigned only when present;
        // otherwise the property keeps its earlier value, which is 0 on a fresh instance.
        base.init(json);

        if (json["Hp"] != null)
        {
            hp = json["Hp"].AsFloat;
        }
        if (json["HpUpgrade"] != null)
        {
            hpUpgrade = json["HpUpgrade"].AsFloat;
        }
        if (json["HpPerRarity"] != null)
        {
            hpPerRarity = json["HpPerRarity"].AsFloat;
        }
        if (json["Armor"] != null)
        {
            armor = json["Armor"].AsFloat;
        }
        if (json["ArmorUpgrade"] != null)
        {
            armorUpgrade = json["ArmorUpgrade"].AsFloat;
        }
        if (json["ArmorPerRarity"] != null)
        {
            armorPerRarity = json["ArmorPerRarity"].AsFloat;
        }
        if (json["Resist"] != null)
        {
            resist = json["Resist"].AsFloat;
        }
        if (json["ResistUpgrade"] != null)
        {
            resistUpgrade = json["ResistUpgrade"].AsFloat;
        }
        if (json["ResistPerRarity"] != null)
        {
            resistPerRarity = json["ResistPerRarity"].AsFloat;
        }
        if (json["Charge"] != null)
        {
            charge = json["Charge"].AsFloat;
        }
        if (json["ChargeUpgrade"] != null)
        {
            chargeUpgrade = json["ChargeUpgrade"].AsFloat;
        }
        if (json["ChargePerRarity"] != null)
        {
            chargePerRarity = json["ChargePerRarity"].AsFloat;
        }
        if (json["Speed"] != null)
        {
            speed = json["Speed"].AsFloat;
        }
        if (json["SpeedUpgrade"] != null)
        {
            speedUpgrade = json["SpeedUpgrade"].AsFloat;
        }
        if (json["SpeedPerRarity"] != null)
        {
            speedPerRarity = json["SpeedPerRarity"].AsFloat;
        }
        if (json["Evasion"] != null)
        {
            evasion = json["Evasion"].AsFloat;
        }
        if (json["ShieldHp"] != null)
        {
            shieldHp = json["ShieldHp"].AsFloat;
        }
        if (json["RecoveryRate"] != null)
        {
            recoveryRate = json["RecoveryRate"].AsFloat;
        }
    }

    public enum ArmorType
    {
        None,
        Armor,
        Resist,
        Neutral
    };
}
