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
	/// <summary>
	/// Category code from the JSON Type key, numbered like Item.Type; 6 marks a skill item, which
	/// the loot panel shows without level or rarity.
	/// </summary>
	public int type;
	/// <summary>
	/// Base rarity of the definition. The stat formulas of the subclasses use it when a caller
	/// passes rarity 0.
	/// </summary>
	public float rarity;
	/// <summary>Premium-currency price (unobtainium); the gacha shop shows it for bought crates.</summary>
	public int price;
	/// <summary>Credit cost; 0 or less means the gacha opens for free.</summary>
	public int cost;
	/// <summary>
	/// Whether the item can go in a ship slot; the equipment list skips items that cannot. Items
	/// without the key count as equippable.
	/// </summary>
	public bool canEquip = true;
	public string iconName;
	/// <summary>Icon used in lists; init sets it to iconName, and Crew replaces it.</summary>
	public string iconNameThumb;
	/// <summary>Which asset bundle the icons load from; init sets Equipment, and Crew replaces it.</summary>
	public Utils.TextureType textureType = Utils.TextureType.Equipment;
	/// <summary>
	/// Ids of the skills (the ItemSkill config) that the item carries, from the SkillIds array.
	/// init does not resolve them: whoever loads the configs fills skills from these ids.
	/// </summary>
	public List<int> skillIds = new List<int>();
	/// <summary>The skills the item carries, in skillIds order. Empty until resolved.</summary>
	public List<Skill> skills = new List<Skill>();

	public Item()
	{
	}

	/// <summary>
	/// Subclasses declare their own init that calls this one first, so a loader must call init on
	/// the concrete type (a Crew through a Crew reference) to read the subclass keys too.
	/// </summary>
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

	/// <summary>
	/// The key is the class name in capitals plus the id, for example WEAPON3 or CREW16, in the
	/// sheet of the item's kind (see TranslationSheet). The raw name is the fallback.
	/// </summary>
	public string translatedName()
	{
		string key = GetType().Name.ToUpperInvariant() + id;
		return LocalizationPackage.Language.Get(key, TranslationSheet(), this.name);
	}

	/// <summary>
	/// Same sheet as translatedName, with keys such as WEAPON3_DESC. The raw description is the
	/// fallback.
	/// </summary>
	public string translatedDescription()
	{
		string key = GetType().Name.ToUpperInvariant() + id + "_DESC";
		return LocalizationPackage.Language.Get(key, TranslationSheet(), this.description);
	}

	/// <summary>
	/// Chosen by class name: Weapon uses the Weapons sheet, Armor, Shield and Engine the Parts sheet,
	/// Crew the Crew sheet, and Gacha crates and plain items the Gacha sheet.
	/// </summary>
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
