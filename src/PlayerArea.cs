using System.Collections;
using SimpleJSON;

/// <summary>
/// An area the player has reached, as the server sends it: {"Id", "UserId", "AreaId",
/// "UnlockLevel", "ClearCount", "TotalCount"}; clearCount of totalCount stages are cleared. area
/// is the Area config for AreaId.
/// </summary>
public class PlayerArea
{
	public long id;
	public long userId;
	public int areaId;
	public Area area;
	public int unlockLevel;
	public int clearCount;
	public int totalCount;

	public PlayerArea()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			id = json["Id"].AsLong;
		}
		if (json["UserId"] != null)
		{
			userId = json["UserId"].AsLong;
		}
		if (json["AreaId"] != null)
		{
			areaId = json["AreaId"].AsInt;
		}
		if (json["UnlockLevel"] != null)
		{
			unlockLevel = json["UnlockLevel"].AsInt;
		}
		if (json["ClearCount"] != null)
		{
			clearCount = json["ClearCount"].AsInt;
		}
		if (json["TotalCount"] != null)
		{
			totalCount = json["TotalCount"].AsInt;
		}

		Hashtable table = GameState.configs["Area"] as Hashtable;
		if (table != null)
		{
			area = table[areaId] as Area;
		}
	}
}
