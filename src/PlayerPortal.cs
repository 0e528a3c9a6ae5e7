using SimpleJSON;

/// <summary>
/// A sign-in account (device, Facebook, Calbevia) linked to the player, as the login reply lists
/// them: which platform (Constants.PLATFORM_DEVICE, PLATFORM_FB or PLATFORM_GB) and the
/// account's id on it. Fields whose key is absent keep their defaults.
/// </summary>
public class PlayerPortal
{
	public long id;
	public long userId;
	public string platform;
	public string portalId;

	public PlayerPortal()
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
		if (json["Platform"] != null)
		{
			platform = json["Platform"].Value;
		}
		if (json["PortalId"] != null)
		{
			portalId = json["PortalId"].Value;
		}
	}
}
