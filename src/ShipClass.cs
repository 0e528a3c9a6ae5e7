using SimpleJSON;

/// <summary>
/// Ship class read from JSON (nested in each Ship entry as "ShipClass").
/// </summary>
public class ShipClass
{
	public int id;
	public string name;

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
	}

	public string translatedName()
	{
		return LocalizationPackage.Language.Get("SHIPCLASS" + this.id, Constants.TRANSLATION_SHEET_SHIPS_N_SPECIALS, this.name);
	}
}
