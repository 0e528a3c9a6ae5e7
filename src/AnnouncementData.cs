using SimpleJSON;

/// <summary>
/// One announcement of the announcement service: the picture to show and the page its tap opens.
/// Both are empty, never null, when the entry lacks them: an empty picture shows nothing and an
/// empty link opens nothing.
/// </summary>
public class AnnouncementData
{
	public string imgUrl = string.Empty;
	public string link = string.Empty;

	public void init(JSONNode json)
	{
		if (json["imgUrl"] != null)
		{
			imgUrl = json["imgUrl"].Value;
		}
		if (json["link"] != null)
		{
			link = json["link"].Value;
		}
	}
}
