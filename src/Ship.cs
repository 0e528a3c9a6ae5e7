using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Ship definition read from JSON: base stats, prices, look and special. The class (ShipClass) and
/// the skins (Skins) come nested in the same entry. special is not set here: SkillUlti holds the
/// special's skill id, and whoever loads the configs resolves it from the ItemSkill config.
/// Each field keeps its default when its key is absent.
/// </summary>
public class Ship
{
	public int id;
	public string name;
	public ShipClass shipClass;
	public string shipPrefab;
	public string shipPrefabSimple;
	public string textureBody = string.Empty;
	public string textureWeapon = string.Empty;

	public float baseHp;
	public float baseArmor;
	public float baseResist;
	public float baseCharge;
	public float baseSpeed;
	public float baseCritical;
	public float baseEvasion;

	public int credits;
	public int mineral;
	public int unobtainium;
	public bool isLocked;
	public string lockReason;
	public int unlockUnobtainium;
	public bool forSale;

	public int skillUlti;
	public Skill special;
	public Dictionary<int, ShipSkin> skinList = new Dictionary<int, ShipSkin>();

	public Ship()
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
		if (json["ShipClass"] != null)
		{
			this.shipClass = new ShipClass();
			this.shipClass.init(json["ShipClass"]);
		}
		if (json["ShipPrefab"] != null)
		{
			this.shipPrefab = json["ShipPrefab"].Value;
		}
		if (json["ShipPrefabSimple"] != null)
		{
			this.shipPrefabSimple = json["ShipPrefabSimple"].Value;
		}
		if (json["TextureBody"] != null)
		{
			this.textureBody = json["TextureBody"].Value;
		}
		if (json["TextureWeapon"] != null)
		{
			this.textureWeapon = json["TextureWeapon"].Value;
		}
		if (json["BaseHp"] != null)
		{
			this.baseHp = json["BaseHp"].AsFloat;
		}
		if (json["BaseArmor"] != null)
		{
			this.baseArmor = json["BaseArmor"].AsFloat;
		}
		if (json["BaseResist"] != null)
		{
			this.baseResist = json["BaseResist"].AsFloat;
		}
		if (json["BaseCharge"] != null)
		{
			this.baseCharge = json["BaseCharge"].AsFloat;
		}
		if (json["BaseSpeed"] != null)
		{
			this.baseSpeed = json["BaseSpeed"].AsFloat;
		}
		if (json["BaseCritical"] != null)
		{
			this.baseCritical = json["BaseCritical"].AsFloat;
		}
		if (json["BaseEvasion"] != null)
		{
			this.baseEvasion = json["BaseEvasion"].AsFloat;
		}
		if (json["Credits"] != null)
		{
			this.credits = json["Credits"].AsInt;
		}
		if (json["Mineral"] != null)
		{
			this.mineral = json["Mineral"].AsInt;
		}
		if (json["Unobtainium"] != null)
		{
			this.unobtainium = json["Unobtainium"].AsInt;
		}
		if (json["IsLocked"] != null)
		{
			this.isLocked = json["IsLocked"].AsBool;
		}
		if (json["LockReason"] != null)
		{
			this.lockReason = json["LockReason"].Value;
		}
		if (json["UnlockUnobtainium"] != null)
		{
			this.unlockUnobtainium = json["UnlockUnobtainium"].AsInt;
		}
		if (json["ForSale"] != null)
		{
			this.forSale = json["ForSale"].AsBool;
		}
		if (json["SkillUlti"] != null)
		{
			this.skillUlti = json["SkillUlti"].AsInt;
		}
		if (json["Skins"] != null)
		{
			JSONNode skins = json["Skins"];
			this.skinList = new Dictionary<int, ShipSkin>();
			for (int i = 0; i < skins.Count; i++)
			{
				ShipSkin skin = new ShipSkin();
				skin.init(skins[i]);
				// A repeated skin id keeps the last entry.
				this.skinList[skin.id] = skin;
			}
		}
	}

	public string translatedName()
	{
		return LocalizationPackage.Language.Get("SHIP" + this.id, Constants.TRANSLATION_SHEET_SHIPS_N_SPECIALS, this.name);
	}
}
