using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Fields every item definition shares, read from JSON: weapons, armor, shields, engines, crew and
/// gacha crates all derive from it, and the "Item" config holds plain items. Each field keeps its
/// default when its key is absent.
/// </summary>
public class Item
{
	/// <summary>
	/// Item categories, numbered as the server's ItemType codes: 1 weapon, 2 armor, 3 shield,
	/// 4 engine, 5 crew. Code that casts inventory itemType ints to this enum relies on the numbers.
	/// </summary>
	public enum Type
	{
		Weapon = 1,
		Armor = 2,
		Shield = 3,
		Engine = 4,
		Crew = 5,
	}

	/// <summary>
	/// Weapon density codes as combat tells weapons apart (Weapon.density holds the raw int). They
	/// share the numbering of Weapon.Density: Turret is 1 like Light, Missile is 2 like Heavy.
	/// </summary>
	public enum DensityType
	{
		Turret = 1,
		Missile = 2,
	}

	public int id;
	public string name;
	public string description;
	public int type;
	public float rarity;
	public int price;
	public int cost;
	public bool canEquip = true;
	public string iconName;
	public string iconNameThumb;
	public Utils.TextureType textureType = Utils.TextureType.Equipment;
	public List<int> skillIds = new List<int>();
	public List<Skill> skills = new List<Skill>();

	public Item()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			this.id = json["Id"].AsInt;
		}
		if (json["Name"] != null)
		{
			this.name = json["Name"].Value;
		}
		if (json["Description"] != null)
		{
			this.description = json["Description"].Value;
		}
		if (json["IconName"] != null)
		{
			this.iconName = json["IconName"].Value;
		}
		// Equipment lists show the icon itself; Crew.init overrides both after this runs.
		this.iconNameThumb = this.iconName;
		this.textureType = Utils.TextureType.Equipment;

		if (json["Type"] != null)
		{
			this.type = json["Type"].AsInt;
		}
		if (json["Rarity"] != null)
		{
			this.rarity = json["Rarity"].AsFloat;
		}
		if (json["Price"] != null)
		{
			this.price = json["Price"].AsInt;
		}
		if (json["Cost"] != null)
		{
			this.cost = json["Cost"].AsInt;
		}
		if (json["CanEquip"] != null)
		{
			this.canEquip = json["CanEquip"].AsBool;
		}
		if (json["SkillIds"] != null)
		{
			JSONNode ids = json["SkillIds"];
			this.skillIds = new List<int>();
			for (int i = 0; i < ids.Count; i++)
			{
				this.skillIds.Add(ids[i].AsInt);
			}
		}
	}

	public string translatedName()
	{
		string key = GetType().Name.ToUpperInvariant() + id;
		return LocalizationPackage.Language.Get(key, TranslationSheet(), this.name);
	}

	public string translatedDescription()
	{
		string key = GetType().Name.ToUpperInvariant() + id + "_DESC";
		return LocalizationPackage.Language.Get(key, TranslationSheet(), this.description);
	}

	private string TranslationSheet()
	{
		switch (GetType().Name)
		{
		case "Weapon":
			return Constants.TRANSLATION_SHEET_WEAPONS;
		case "Armor":
		case "Shield":
		case "Engine":
			return Constants.TRANSLATION_SHEET_PARTS;
		case "Crew":
			return Constants.TRANSLATION_SHEET_CREW;
		default:
			return Constants.TRANSLATION_SHEET_GACHA;
		}
	}
}
