using System.Collections;
using SimpleJSON;

/// <summary>
/// A ship style the player has unlocked, as the server sends it: {"Id", "UserId", "ShipId",
/// "SkinId"}, where ShipId is the player ship it was unlocked on. skin is the ShipSkin with that
/// id, found in the skin list of the Ship configs; null when no ship lists it.
/// </summary>
public class PlayerShipSkin
{
	public long id;
	public long userId;
	public long shipId;
	public int skinId;
	public ShipSkin skin;

	public PlayerShipSkin()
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
		if (json["ShipId"] != null)
		{
			shipId = json["ShipId"].AsLong;
		}
		if (json["SkinId"] != null)
		{
			skinId = json["SkinId"].AsInt;
		}

		Hashtable table = GameState.configs["Ship"] as Hashtable;
		if (table == null)
		{
			return;
		}
		foreach (DictionaryEntry entry in table)
		{
			Ship s = entry.Value as Ship;
			if (s != null && s.skinList != null && s.skinList.ContainsKey(skinId))
			{
				skin = s.skinList[skinId];
				break;
			}
		}
	}
}
