using SimpleJSON;

/// <summary>
/// The player's record of one achievement or objective, as player/achievement/get sends it:
/// {"Id", "UserId", "AchievementId", "RewardClaimed", "IsCompleted", "Progress",
/// "ProgressParam"}. progressParam holds "requirementId:value" pairs separated by commas, e.g.
/// "3:5,4:2", and is empty, never null, when absent. isNewAchievement is set locally for records
/// first seen in a reward reply.
/// </summary>
public class PlayerAchievement
{
	public long id;
	public long userId;
	public int achievementId;
	public bool rewardClaimed;
	public bool isCompleted;
	public int progress;
	public string progressParam = string.Empty;
	public bool isNewAchievement;

	public PlayerAchievement()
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
		if (json["AchievementId"] != null)
		{
			achievementId = json["AchievementId"].AsInt;
		}
		if (json["RewardClaimed"] != null)
		{
			rewardClaimed = json["RewardClaimed"].AsBool;
		}
		if (json["IsCompleted"] != null)
		{
			isCompleted = json["IsCompleted"].AsBool;
		}
		if (json["Progress"] != null)
		{
			progress = json["Progress"].AsInt;
		}
		if (json["ProgressParam"] != null)
		{
			progressParam = json["ProgressParam"].Value;
		}
	}
}
