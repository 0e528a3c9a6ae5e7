/*
 * Holds a weapon's stats loaded from a JSON definition and computes damage, charge cost and speed
 * scaled by level and rarity. init fills the properties after the base Item parse. Damage,
 * ChargeCost and Speed each add per-level and per-rarity increments to a base value, and use the
 * inherited rarity when no rarity is passed.
 */
using UnityEngine;
using SimpleJSON;

// weapon class template
public class Weapon : Item
{
    public enum DamageType
    {
        None,
        Physical,
        Energy,
        Explosive
    }

    /// <summary>
    /// Light and Heavy are numbered 1 and 2 explicitly; the density property stores the raw integer
    /// read from JSON rather than this enum.
    /// </summary>
    public enum Density
    {
        Light = 1,
        Heavy = 2
    }
	
	public Weapon()
	{
	}
	
	//weapon specific property
	public int damageType {get;private set;}
	public int cooldown {get;private set;}
	public float chargeCost {get;private set;}
	public float chargeUpgrade {get;private set;}
	public float chargePerRarity {get;private set;}
	public float damageBase {get;private set;}
	public float damagePerLvl {get;private set;}
	public float damagePerRarity {get;private set;}
	public float speed {get;private set;}
	public float speedUpgrade {get;private set;}
	public float speedPerRarity {get;private set;}
	public float accuracy {get;private set;}
	public int density {get;private set;}
	public int totalShot {get;private set;}
	public float travelTime {get;private set;}
	public float delayTime {get;private set;}
	
	public string prefabWeapon {get;private set;}
	public string prefabOnshoot {get;private set;}
	public string prefabExplosion {get;private set;}
	
	public string sfxWeapon {get;private set;}
	public string sfxExplosion {get;private set;}
	
	/// <summary>
	/// Damage grows linearly with level and rarity and is truncated to int. For example, base 10,
	/// perLvl 2 and perRarity 1.5 at level 3 and rarity 2 give 10+6+3 = 19. A rarity of 0 stands
	/// for the item's own rarity, so rarity zero cannot be asked for explicitly.
	/// </summary>
	public int Damage(float nlevel = 1f,float nrarity = 0f)
	{
		if(nrarity == 0f)
		{
			nrarity = this.rarity;
		}
		return (int)(this.damageBase + nlevel*damagePerLvl + nrarity*damagePerRarity);
	}
	
	public int ChargeCost(float nlevel = 1f,float nrarity = 0f)
	{
		if(nrarity == 0f)
		{
			nrarity = this.rarity;
		}
		int cc = (int)(this.chargeCost + nlevel*this.chargeUpgrade + nrarity*this.chargePerRarity);
		// Negative upgrade or rarity terms can push the total below zero, so the cost is floored
		// at 0.
		if(cc < 0)
		{
			cc = 0;
		}
		return cc;
	}
	
	public float Speed(float nlevel = 1f,float nrarity = 0f)
	{
		if(nrarity == 0f)
		{
			nrarity = this.rarity;
		}
		// The sum is truncated to a whole number before being returned as a float, so 12.7 becomes
		// 12.
		return (int)(this.speed + nlevel*this.speedUpgrade + nrarity*this.speedPerRarity);
	}
	
	public void init(JSONNode json)
	{
		// Only these two are reset, so they default to 0 when their keys are absent; other
		// properties keep any earlier value.
		travelTime = 0f;
		delayTime = 0f;
		base.init(json);
		// Each key is read only when present, and the property is left untouched otherwise.
		if(json["DamageBase"] != null)
		{
			damageBase = json["DamageBase"].AsFloat;
		}
		if(json["DamagePerLvl"] != null)
		{
			damagePerLvl = json["DamagePerLvl"].AsFloat;
		}
		if(json["DamagePerRarity"] != null)
		{
			damagePerRarity = json["DamagePerRarity"].AsFloat;
		}
		if(json["DamageType"] != null)
		{
			damageType = json["DamageType"].AsInt;
		}
		if(json["Cooldown"] != null)
		{
			cooldown = json["Cooldown"].AsInt;
		}
		if(json["ChargeCost"] != null)
		{
			chargeCost = json["ChargeCost"].AsFloat;
		}
		if(json["ChargeUpgrade"] != null)
		{
			chargeUpgrade = json["ChargeUpgrade"].AsFloat;
		}
		if(json["ChargePerRarity"] != null)
		{
			chargePerRarity = json["ChargePerRarity"].AsFloat;
		}
		if(json["Accuracy"] != null)
		{
			accuracy = json["Accuracy"].AsFloat;
		}
		if(json["Density"] != null)
		{
			density = json["Density"].AsInt;
		}
		if(json["TotalShot"] != null)
		{
			totalShot = json["TotalShot"].AsInt;
		}
		if(json["TravelTime"] != null)
		{
			travelTime = json["TravelTime"].AsFloat;
		}
		if(json["DelayTime"] != null)
		{
			delayTime = json["DelayTime"].AsFloat;
		}
		if(json["PrefabWeapon"] != null)
		{
			prefabWeapon = json["PrefabWeapon"];
		}
		if(json["PrefabOnshoot"] != null)
		{
			prefabOnshoot = json["PrefabOnshoot"];
		}
		if(json["PrefabExplosion"] != null)
		{
			prefabExplosion = json["PrefabExplosion"];
		}
		if(json["SfxWeapon"] != null)
		{
			sfxWeapon = json["SfxWeapon"];
		}
		if(json["SfxExplosion"] != null)
		{
			sfxExplosion = json["SfxExplosion"];
		}
		if(json["Speed"] != null)
		{
			speed = json["Speed"].AsFloat;
		}
		if(json["SpeedUpgrade"] != null)
		{
			speedUpgrade = json["SpeedUpgrade"].AsFloat;
		}
		if(json["SpeedPerRarity"] != null)
		{
			speedPerRarity = json["SpeedPerRarity"].AsFloat;
		}
		
	}
}
