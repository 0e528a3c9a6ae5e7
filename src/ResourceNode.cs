using SimpleJSON;

/// <summary>
/// Resource node on the explore map, read from JSON. Stages of type 2 whose StageNodeId equals a
/// node's id are the fights that unlock it.
/// </summary>
public class ResourceNode
{
	public int id;
	/// <summary>
	/// Resource it yields, numbered like Constants.RESOURCE_TYPE (1 credits, 4 mineral, 6 gas);
	/// 0 hides the node.
	/// </summary>
	public int resourceType;
	/// <summary>Map position, used as the marker's anchored position.</summary>
	public float x;
	public float y;
	/// <summary>Texture name after "nodes/node_"; empty hides the icon.</summary>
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

	/// <summary>
	/// The key is RESOURCENODE plus the id, for example RESOURCENODE15, in the Stages sheet, with
	/// the raw name as the fallback.
	/// </summary>
	public string translatedName()
	{
		return LocalizationPackage.Language.Get("RESOURCENODE" + this.id, Constants.TRANSLATION_SHEET_STAGES, this.name);
	}
}
