/*
 * Holds a stage node's name, image, image version and x/y/z position, read from JSON, and looks up
 * its localized name.
 */
using UnityEngine;
using SimpleJSON;

public class StageNode
{
	public int id;
	public string name;
	public string image;
	public int image_version;
	public string description;
	public int x;
	public int y;
	public int z;
	
	public StageNode ()
	{
	}

	public int Id()
	{
		return this.id;
	}
	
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
		if(json["X"] != null)
		{		
			this.x = json["X"].AsInt;
		}
		if(json["Y"] != null)
		{		
			this.y = json["Y"].AsInt;
		}
		if(json["Z"] != null)
		{		
			this.z = json["Z"].AsInt;
		}
		if(json["Image"] != null)
		{		
			this.image = json["Image"].Value;
		}
		if(json["ImageVersion"] != null)
		{		
			this.image_version = json["ImageVersion"].AsInt;
		}
		if(json["Description"] != null)
		{		
			this.description = json["Description"].Value;
		}
	}
	
	public string translatedName() {
		string name = this.name;
		
		string sheetName = "Stages";
		// Shares the "Stages" sheet with Stage but uses the "STAGENODE" prefix. For example, id 3
		// gives "STAGENODE3", so it does not collide with the key of stage 3.
		string key = "STAGENODE" + id;
		
		if(key != string.Empty && sheetName != string.Empty) {
			name = LocalizationPackage.Language.Get(key, sheetName, name);
		}
		
		return name;
	}
}
