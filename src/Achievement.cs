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
	public string archtype;
	public int ordering;
	public string rewardParamString = string.Empty;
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
