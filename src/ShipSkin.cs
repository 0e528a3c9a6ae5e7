using SimpleJSON;

/// <summary>
/// An alternative look for a ship, read from JSON (nested in each Ship entry under "Skins").
/// body and weapon name the textures that replace the ship's textureBody and textureWeapon.
/// </summary>
public class ShipSkin
{
	public int id;
	public string name;
	public string icon;
	public string body = string.Empty;
	public string weapon = string.Empty;
	public int credits;
	public int mineral;
	public int unobtainium;

	public ShipSkin()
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
		if (json["Icon"] != null)
		{
			this.icon = json["Icon"].Value;
		}
		if (json["Body"] != null)
		{
			this.body = json["Body"].Value;
		}
		if (json["Weapon"] != null)
		{
			this.weapon = json["Weapon"].Value;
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
	}
}
