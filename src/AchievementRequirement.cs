using SimpleJSON;

/// <summary>
/// One condition of an achievement, read from JSON. achievementId must name an existing
/// Achievement: the achievement screen looks it up without checking.
/// </summary>
public class AchievementRequirement
{
	public int id;
	public int achievementId;
	/// <summary>What is counted, for example "WIN_STAGES" or "REACH_LEVEL_X" (shown without progress).</summary>
	public string requirementType;
	/// <summary>
	/// Target count as text; progress is shown as " (3 / 5)" only when it parses as an integer.
	/// </summary>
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
