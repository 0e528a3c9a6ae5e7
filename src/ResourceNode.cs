using SimpleJSON;

/// <summary>
/// Resource node on the explore map, read from JSON. Stages of type 2 whose StageNodeId equals a
/// node's id are the fights that unlock it.
/// </summary>
public class ResourceNode
{
	public int id;
	public int resourceType;
	public float x;
	public float y;
	public string image = string.Empty;
	// Fallback text for translatedName.
	private string name;

	public ResourceNode()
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
		if (json["ResourceType"] != null)
		{
			this.resourceType = json["ResourceType"].AsInt;
		}
		if (json["X"] != null)
		{
			this.x = json["X"].AsFloat;
		}
		if (json["Y"] != null)
		{
			this.y = json["Y"].AsFloat;
		}
		if (json["Image"] != null)
		{
			this.image = json["Image"].Value;
		}
	}

	public string translatedName()
	{
		return LocalizationPackage.Language.Get("RESOURCENODE" + this.id, Constants.TRANSLATION_SHEET_STAGES, this.name);
	}
}
