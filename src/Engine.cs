/// <summary>
/// Describes engine item stats read from JSON after the base Item fields, with each key assigned
/// only when present. Speed and Capacity compute base + level × upgrade + rarity × perRarity and
/// truncate it to a whole number. For example, capacity 10, upgrade 2.5 and perRarity 1 at level 3
/// and rarity 2 give 10 + 7.5 + 2 = 19.5, returned as 19. Evasion ignores the level argument and
/// adds only the rarity term. In every method, a rarity of 0 falls back to the item's own rarity.
/// Shield HP and recovery rate are stored without scaling methods.
/// </summary>
public class Engine : Item
{
    public float capacity { get; private set; }
    public float capacityUpgrade { get; private set; }
    public float capacityPerRarity { get; private set; }

    public float evasion { get; private set; }
    public float evasionPerRarity { get; private set; }

    public float speed { get; private set; }
    public float speedUpgrade { get; private set; }
    public float speedPerRarity { get; private set; }

    public float shieldHp { get; private set; }
    public float recoveryRate { get; private set; }
    
    public Engine()
    {
    }

    public float Speed(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }
        return (int) (speed + nlevel * speedUpgrade + nrarity * speedPerRarity);
    }  

    public int Capacity(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        return (int) (capacity + nlevel * capacityUpgrade + nrarity * capacityPerRarity);
    }

    public float Evasion(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        return evasion + nrarity * evasionPerRarity;
    }


    public void init(SimpleJSON.JSONNode json)
    {
        base.init(json);

        if (json["Capacity"] != null)
        {
            capacity = json["Capacity"].AsFloat;
        }
        if (json["CapacityUpgrade"] != null)
        {
            capacityUpgrade = json["CapacityUpgrade"].AsFloat;
        }
        if (json["CapacityPerRarity"] != null)
        {
            capacityPerRarity = json["CapacityPerRarity"].AsFloat;
        }
        if (json["Evasion"] != null)
        {
            evasion = json["Evasion"].AsFloat;
        }
        if (json["EvasionPerRarity"] != null)
        {
            evasionPerRarity = json["EvasionPerRarity"].AsFloat;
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
        if (json["ShieldHp"] != null)
        {
            shieldHp = json["ShieldHp"].AsFloat;
        }

        if (json["RecoveryRate"] != null)
        {
            recoveryRate = json["RecoveryRate"].AsFloat;
        }
    }
}
