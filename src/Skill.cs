/*
 * Holds one skill's text and icon data loaded from JSON. It picks a description by level and looks
 * up localized names and descriptions, keyed by the skill type and id.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class Skill
{
	public int id;
	public string skillType;
	public string name;
	public string description;
	public string description2;
	public string description3;
	public string description4;
	public string description5;
	public string iconName;
	
	public Dictionary<int, List<SkillEffect>> effects; // per level dictionary of effect lists
	
	public Skill ()
	{
	}
	
	public int Id()
	{
		return this.id;
	}
	
	/// <summary>
	/// Levels 1 to 5 map to the five description fields. Any other level, including 0 or a negative
	/// one, falls back to the level-1 description.
	/// </summary>
	public string Description(int level) {
		switch(level) {
			case 1:	return this.description;
			case 2: return this.description2;
			case 3: return this.description3;
			case 4: return this.description4;
			case 5: return this.description5;
			default: return this.description;
		}	
	}
	
	public void init(JSONNode json)
	{
		// Effects is reset to an empty dictionary on every init call and is not filled here.
		// Callers must populate it before reading effects per level.
		this.effects = new Dictionary<int, List<SkillEffect>>();

		// Each field is assigned only when its key is present. Otherwise it keeps its earlier
		// value.
		if(json["Id"] != null)
		{		
			this.id = json["Id"].AsInt;
		}
		
		if(json["SkillType"] != null)
		{		
			this.skillType = json["SkillType"];
		}
		
		if(json["Name"] != null)
		{		
			this.name = json["Name"];
		}
		
		if(json["Description"] != null)
		{		
			this.description = json["Description"];
		}

		if(json["Description2"] != null)
		{		
			this.description2 = json["Description2"];
		}

		if(json["Description3"] != null)
		{		
			this.description3 = json["Description3"];
		}

		if(json["Description4"] != null)
		{		
			this.description4 = json["Description4"];
		}

		if(json["Description5"] != null)
		{		
			this.description5 = json["Description5"];
		}

		if(json["IconName"] != null)
		{		
			this.iconName = json["IconName"];
		}
	}
	
	public string translatedName()
	{
		string name = this.name;
		
		string sheetName = string.Empty;
		string key = string.Empty;
		
		// Only "Ulti" and "Crew" skills get a sheet and key. "Special" and any other type return
		// the stored name unchanged.
		switch(this.skillType) {
		case "Ulti":
			sheetName = "Ships and Specials";
			key = "SKILL_NAME_" + id;
			break;
		case "Crew":
			sheetName = "Crew Skills";
			key = "SKILL_NAME_" + id;
			break;
		case "Special":
			break;
		}
		
		// For example, a Crew skill with id 12 looks up "SKILL_NAME_12" in "Crew Skills", passing
		// the stored name as the fallback argument.
		if(key != string.Empty && sheetName != string.Empty) {
			name = LocalizationPackage.Language.Get(key, sheetName, this.name);
		}
		
		return name;
	}
	
	/// <summary>
	/// Uses the same type-to-sheet mapping as translatedName, with the key prefix
	/// "SKILL_DESCRIPTION_". The base description is the fallback, not a level-specific one.
	/// </summary>
	public string translatedDescription()
	{
		string description = this.description;
		
		string sheetName = string.Empty;
		string key = string.Empty;
		
		switch(this.skillType) {
		case "Ulti":
			sheetName = "Ships and Specials";
			key = "SKILL_DESCRIPTION_" + id;
			break;
		case "Crew":
			sheetName = "Crew Skills";
			key = "SKILL_DESCRIPTION_" + id;
			break;
		case "Special":
			break;
		}
		
		if(key != string.Empty && sheetName != string.Empty) {
			description = LocalizationPackage.Language.Get(key, sheetName, this.description);
		}
		
		return description;
	}
}
