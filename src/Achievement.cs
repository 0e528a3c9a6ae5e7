using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Achievement definition read from JSON. Its requirements are separate AchievementRequirement
/// entries that point back by achievementId; the achievement screens attach them to
/// AchievementRequirementDict, which stays null until then.
/// </summary>
public class Achievement
{
	public int id;
	public string title;
	/// <summary>
	/// Where it is listed: "DAILY", "SOCIAL", "OBJECTIVE" (the objectives panel) and "SOCIAL2"
	/// (the fixed social buttons) are special; any other value goes to the long-term list.
	/// </summary>
	public string archtype;
	/// <summary>Sort key: higher values are listed first, ties by ascending id.</summary>
	public int ordering;
	/// <summary>
	/// Reward as "resourceType:amount" pairs separated by commas, resource types numbered like
	/// Constants.RESOURCE_TYPE, for example "1:500" for 500 credits. Only the first pair is shown.
	/// Empty when the achievement gives no resource.
	/// </summary>
	public string rewardParamString = string.Empty;
	/// <summary>Requirements by requirement id; null until the achievement screens fill it.</summary>
	public Dictionary<int, AchievementRequirement> AchievementRequirementDict;

	public Achievement()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			this.id = json["Id"].AsInt;
		}
		if (json["Title"] != null)
		{
			this.title = json["Title"].Value;
		}
		if (json["Archtype"] != null)
		{
			this.archtype = json["Archtype"].Value;
		}
		if (json["Ordering"] != null)
		{
			this.ordering = json["Ordering"].AsInt;
		}
		if (json["RewardParam"] != null)
		{
			this.rewardParamString = json["RewardParam"].Value;
		}
	}
}
