/*
 * Holds one stage's settings read from JSON and builds localized names from the "Stages" sheet,
 * keyed by id. init stores only the id links to the area, fleet, next stage and stage node. The
 * object reference fields for these are not set here.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class Stage
{
	public int id;
	public string name;
	public string description;
	public int areaId;
	/// <summary>
	/// Stays null after init. Only areaId is read from JSON.
	/// </summary>
	public Area area;
	public int difficulty;
	public int starRating;
	public int stageOrder;
	public bool isBoss;
	public long fleetId;
	public PlayerFleet fleet;
	public string scene;
	public int nextStageId;
	public Stage nextStage;
	public int stageType;
	public int stageNodeId;
	public StageNode stageNode;
	public int fuelCost;
	public int rewardXp;
	public int rewardCredits;
	public int limit;
	
	public enum StageType {
		Default = 0,
		Story = 1,
	}
	
	public Stage ()
	{
	}

	public int Id()
	{
		return this.id;
	}
	
	/// <summary>
	/// Strings are read through .Value. A key that is absent leaves the field's earlier value in
	/// place.
	/// </summary>
	public void init(JSONNode json)
	{
		if(json["Id"] != null)
		{		
			this.id = json["Id"].AsInt;
		}
		
		if(json["Name"] != null)
		{		
			this.name = json["Name"].Value;
		}
		
		if(json["Description"] != null)
		{		
			this.description = json["Description"].Value;
		}
		
		if(json["Scene"] != null)
		{		
			this.scene = json["Scene"].Value;
		}
		
		if(json["AreaId"] != null)
		{		
			this.areaId = json["AreaId"].AsInt;
		}
		
		if(json["Difficulty"] != null)
		{		
			this.difficulty = json["Difficulty"].AsInt;
		}
		
		if(json["StarRating"] != null)
		{		
			this.starRating = json["StarRating"].AsInt;
		}
		
		if(json["StageOrder"] != null)
		{		
			this.stageOrder = json["StageOrder"].AsInt;
		}

		if(json["IsBoss"] != null)
		{		
			this.isBoss = json["IsBoss"].AsBool;
		}		
		
		if(json["FleetId"] != null)
		{		
			this.fleetId = json["FleetId"].AsLong;
		}
		
		if(json["FuelCost"] != null)
		{		
			this.fuelCost = json["FuelCost"].AsInt;
		}
		// The JSON key "DailyLimit" fills the field named limit.
		if(json["DailyLimit"] != null)
		{		
			this.limit = json["DailyLimit"].AsInt;
		}
		
		if(json["RewardXp"] != null)
		{		
			this.rewardXp = json["RewardXp"].AsInt;
		}
		// The JSON key "NextStage" holds the id of the next stage. nextStage itself is not
		// resolved here.
		if(json["NextStage"] != null)
		{		
			this.nextStageId = json["NextStage"].AsInt;
		}
		
		if(json["RewardCredits"] != null)
		{		
			this.rewardCredits = json["RewardCredits"].AsInt;
		}
		
		if(json["Type"] != null)
		{		
			this.stageType = json["Type"].AsInt;
		}
		if(json["StageNodeId"] != null)
		{		
			this.stageNodeId = json["StageNodeId"].AsInt;
		}
	}
	
	/// <summary>
	/// For example, id 5 looks up "STAGE5" in "Stages", passing the stored name as the fallback
	/// argument.
	/// </summary>
	public string translatedName() {
		string name = this.name;
		
		string sheetName = "Stages";
		string key = "STAGE" + id;
		
		if(key != string.Empty && sheetName != string.Empty) {
			name = LocalizationPackage.Language.Get(key, sheetName, name);
		}
		
		return name;
	}
	
	public string translatedDescription() {
		string description = this.description;
		
		string sheetName = "Stages";
		// For example, id 5 gives the key "STAGE5_DESC" in the same sheet, with the stored
		// description as the fallback argument.
		string key = "STAGE" + id +"_DESC";
		
		if(key != string.Empty && sheetName != string.Empty) {
			description = LocalizationPackage.Language.Get(key, sheetName, description);
		}
		
		return description;
	}
}
