using SimpleJSON;

/// <summary>
/// One day of the daily login calendar, read from JSON. The id is the day number: the calendar
/// ticks every reward whose id is at most the player's login count.
/// </summary>
public class DailyLoginReward
{
	public int id;
	public string type;
	public int qty;
	public int itemId;

	public DailyLoginReward()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			this.id = json["Id"].AsInt;
		}
		if (json["Type"] != null)
		{
			this.type = json["Type"].Value;
		}
		if (json["Qty"] != null)
		{
			this.qty = json["Qty"].AsInt;
		}
		if (json["ItemId"] != null)
		{
			this.itemId = json["ItemId"].AsInt;
		}
	}
}
