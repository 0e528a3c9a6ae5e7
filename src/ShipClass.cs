using SimpleJSON;

/// <summary>
/// Ship class read from JSON (nested in each Ship entry as "ShipClass"). The class id doubles as
/// its ShipType and as the 1-based slot of its icon in the class icon libraries.
/// </summary>
public class ShipClass
{
	/// <summary>
	/// Numbered from 1 in the order of the shipyard's class buttons (button i is type i + 1).
	/// </summary>
	public enum ShipType
	{
		Light = 1,
		Medium = 2,
		Heavy = 3,
		Tank = 4,
		Tactical = 5,
	}

	public int id;
	public string name;
	// Fallback text for translatedShipTypeDesc.
	private string description;

	public ShipClass()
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
	}

	/// <summary>Class id 1 is Light, 2 Medium, 3 Heavy, 4 Tank, 5 Tactical.</summary>
	public ShipType GetShipType()
	{
		return (ShipType)this.id;
	}

	/// <summary>
	/// The key is SHIPCLASS plus the id, for example SHIPCLASS2, in the Ships and Specials sheet,
	/// with the raw name as the fallback.
	/// </summary>
	public string translatedName()
	{
		return LocalizationPackage.Language.Get("SHIPCLASS" + this.id, Constants.TRANSLATION_SHEET_SHIPS_N_SPECIALS, this.name);
	}

	/// <summary>
	/// The type name under the same key the shipyard's class buttons use ("Light", "Medium", ...),
	/// which is also the fallback.
	/// </summary>
	public string translatedShipTypeName()
	{
		string key = GetShipType().ToString();
		return LocalizationPackage.Language.Get(key, Constants.TRANSLATION_SHEET_SHIPS_N_SPECIALS, key);
	}

	/// <summary>
	/// Keys such as LIGHT_DESC, with the class's raw Description as the fallback.
	/// </summary>
	public string translatedShipTypeDesc()
	{
		string key = GetShipType().ToString().ToUpperInvariant() + "_DESC";
		return LocalizationPackage.Language.Get(key, Constants.TRANSLATION_SHEET_SHIPS_N_SPECIALS, this.description);
	}
}
