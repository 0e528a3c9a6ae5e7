using System.Collections;
using SimpleJSON;

/// <summary>
/// A stage the player has reached, as the server sends it: {"Id", "UserId", "StageId", "Score",
/// "Attempt", "DailyLimit", "Status", "CompleteTime", "Visible", "Difficulty"}. status 0 means
/// not yet cleared, 1 cleared; attempt counts today's tries against dailyLimit; visible puts it
/// among the sortie map's targets. stage is the Stage config for StageId. Without DailyLimit or
/// Difficulty the stage's own limit and difficulty are used.
/// </summary>
public class PlayerStage
{
	public long id;
	public long userId;
	public int stageId;
	public Stage stage;
	public int score;
	public int attempt;
	public int dailyLimit;
	public int status;
	public int completeTime;
	public bool visible;
	public int difficulty;

	public PlayerStage()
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
		if (json["StageId"] != null)
		{
			stageId = json["StageId"].AsInt;
		}
		if (json["Score"] != null)
		{
			score = json["Score"].AsInt;
		}
		if (json["Attempt"] != null)
		{
			attempt = json["Attempt"].AsInt;
		}
		if (json["Status"] != null)
		{
			status = json["Status"].AsInt;
		}
		if (json["CompleteTime"] != null)
		{
			completeTime = json["CompleteTime"].AsInt;
		}
		if (json["Visible"] != null)
		{
			visible = json["Visible"].AsBool;
		}

		Hashtable table = GameState.configs["Stage"] as Hashtable;
		if (table != null)
		{
			stage = table[stageId] as Stage;
		}

		if (json["DailyLimit"] != null)
		{
			dailyLimit = json["DailyLimit"].AsInt;
		}
		else if (stage != null)
		{
			dailyLimit = stage.limit;
		}
		if (json["Difficulty"] != null)
		{
			difficulty = json["Difficulty"].AsInt;
		}
		else if (stage != null)
		{
			difficulty = stage.difficulty;
		}
	}
}
