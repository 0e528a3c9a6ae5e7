using SimpleJSON;

/// <summary>
/// A resource node the player owns, as the server sends it (also as UpdatedResourceNode after a
/// collection): {"ResourceNodeId", "CollectionTime", "InvadeStageId", "InvadeTime"}. The times
/// are UTC in the form "2016-02-23T03:17:40Z": resources can be collected from CollectionTime on,
/// and from InvadeTime on stage InvadeStageId attacks the node (0 means no invader).
/// </summary>
public class PlayerResourceNode
{
	public int resourceNodeId;
	public string collectionTime = string.Empty;
	public int invadeStageId;
	public string invadeTime = string.Empty;

	public PlayerResourceNode()
	{
	}

	public void init(JSONNode json)
	{
		if (json["ResourceNodeId"] != null)
		{
			resourceNodeId = json["ResourceNodeId"].AsInt;
		}
		if (json["CollectionTime"] != null)
		{
			collectionTime = json["CollectionTime"].Value;
		}
		if (json["InvadeStageId"] != null)
		{
			invadeStageId = json["InvadeStageId"].AsInt;
		}
		if (json["InvadeTime"] != null)
		{
			invadeTime = json["InvadeTime"].Value;
		}
	}
}
