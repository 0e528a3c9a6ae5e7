/*
 * Represents one equipment item and builds it from the JSON record that GameEquipmentData holds
 * for an id. The (id, level) constructor looks up that record, copies each field it finds, and
 * adds per-level damage to the base. The parameterless constructor leaves every value at its
 * default. GameEquipmentData.initData must have loaded the records first; otherwise getData
 * returns null and only Level is set.
 */
using UnityEngine;
using SimpleJSON;

public class GameEquipment
{
	public int Id { get; set;}
	public int Type { get; set;}
	public string Name { get; set;}
	public string IconName { get; set;}
	public int Level { get; set;}
	public int Cooldown { get; set;}
	public int Damage { get; set;}
	public int DmgPerLevel { get; set; }
	public int ChargeCost { get; set;}
	public int DmgType { get; set;}
	public int Range { get; set;}
	public float Accuracy { get; set;}
	public int SlotId { get; set;}
	public bool IsSelectedForActivation { get; set;}
	public bool IsActivatableInCombat { get; set;}

	/// <summary>
	/// Neither constructor sets this, so it stays 0 until other code assigns it.
	/// </summary>
	public int TurnsRequiredForCooldown { get; set;}

	public GameEquipment()
	{
        IsSelectedForActivation = false;
	}

    public GameEquipment(int id, int level)
	{
	    this.Level = level;

	    // A null node means the data is not loaded or the id is unknown. In that case Id stays 0
	    // instead of taking the passed id, because Id is only read from the record.
	    JSONNode node = GameEquipmentData.Instance.getData(id);
	    if(node != null)
	    {
	        // Each key is checked before it is read, so a key that is absent leaves its property
	        // at its default value.
	        if(node["Id"] != null)
	        {
	            this.Id = node["Id"].AsInt;
	        }
	        if(node["BaseDmg"] != null)
	        {
                this.Damage = node["BaseDmg"].AsInt;
	        }
	        if(node["DmgPerLevel"] != null)
	        {
                this.DmgPerLevel = node["DmgPerLevel"].AsInt;
                // This must follow the BaseDmg read, or the base value would overwrite the sum.
                // Example: BaseDmg 10, DmgPerLevel 3, level 4 gives 10 + 3 × 4 = 22. Without
                // BaseDmg it is just 12.
                this.Damage += DmgPerLevel * level;
	        }
	        if(node["Type"] != null)
	        {
                this.Type = node["Type"].AsInt;
	        }
	        if(node["DmgType"] != null)
	        {
                this.DmgType = node["DmgType"].AsInt;
	        }
	        if(node["Name"] != null)
	        {
                this.Name = (string)node["Name"];
	        }
	        if(node["IconName"] != null)
	        {
                this.IconName = (string)node["IconName"];
	        }
	        // The data key is spelled "CoolDown" while the property is Cooldown, so the key must
	        // match the data exactly as written.
	        if(node["CoolDown"] != null)
	        {
                this.Cooldown = node["CoolDown"].AsInt;
	        }
	        if(node["ChargeCost"] != null)
	        {
                this.ChargeCost = node["ChargeCost"].AsInt;
	        }
	        if(node["Range"] != null)
	        {
                this.Range = node["Range"].AsInt;
	        }
	        if(node["Accuracy"] != null)
	        {
                this.Accuracy = node["Accuracy"].AsFloat;
	        }
	        if(node["IsActivatableInCombat"] != null)
	        {
                this.IsActivatableInCombat = node["IsActivatableInCombat"].AsBool;
	        }
	    }

	    IsSelectedForActivation = false;
	}

	/// <summary>
	/// Type and DmgType are stored as plain ints. Casting them to these enums gives names, and
	/// values outside the listed ones still cast without error.
	/// </summary>
	public enum DamageType
	{
		None = 0,
		Physical = 1,
		Energy = 2,
		Explosive = 3,
	}

	public enum EquipmentType
	{
		Weapon = 1,
		Armor = 2,
		Engine = 3,
		Shield = 4,
		Aux = 5,
	}
}
