using SimpleJSON;

/// <summary>
/// One condition of an achievement, read from JSON. achievementId must name an existing
/// Achievement: the achievement screen looks it up without checking.
/// </summary>
public class AchievementRequirement
{
	public int id;
	public int achievementId;
	public string requirementType;
	public string requirementCount;
	public string requirementDescription;

	public AchievementRequirement()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			this.id = json["Id"].AsInt;
		}
		if (json["AchievementId"] != null)
		{
			this.achievementId = json["AchievementId"].AsInt;
		}
		if (json["RequirementType"] != null)
		{
			this.requirementType = json["RequirementType"].Value;
		}
		if (json["RequirementCount"] != null)
		{
			this.requirementCount = json["RequirementCount"].Value;
		}
		if (json["RequirementDescription"] != null)
		{
			this.requirementDescription = json["RequirementDescription"].Value;
		}
	}
}
