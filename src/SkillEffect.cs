/*
 * Holds one skill effect row read from JSON, storing codes such as target, action, trigger and
 * requirement as plain ints and strings. The nested enums give names to the numeric codes, and
 * init copies only the keys that are present.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class SkillEffect
{
	public int id;
	public int skillId;
	public int level;
	public int triggerAt;
	public int effectOrder;
	public int target;
	public int action;
	public string actionTarget;
	public float effectValueBase;
	public float effectValue;
	public string valueDisplay;
	public string valueOf;
	public float valueMax;
	public string valueMaxOf;
	public bool valueMaxIsFinal;
	public int cooldown;
	public int duration;
	public float chance;
	public float requireValue;
	public int requireOp;
	public string requireOf;
	public bool alwaysOn;
	public bool isPermanent;
	public bool showDisplay;
	
	/// <summary>
	/// Values are not in declaration order. EnemyHpLowest and EnemyHpMost are 8 and 9, and they
	/// come after the ally values 5 to 7. Code must match these by number, not by position in the
	/// list.
	/// </summary>
	public enum Target {
		Default = 0,
		Self = 1,
		EnemyRow = 2,
		EnemyCol = 3,
		EnemyAll = 4,
		EnemyHpLowest = 8,
		EnemyHpMost = 9,
		AllyRow = 5,
		AllyCol = 6,
		AllyAll = 7,
		AllyHpLowest = 10,
		AllyHpMost = 11,
	}
	
	/// <summary>
	/// Numbering starts at 1, so an action field left at its default 0 matches no named Action.
	/// </summary>
	public enum Action {
		Heal = 1,
		Modifier = 2,
		Apply = 3,
		Damage = 4,
	}
	
	/// <summary>
	/// Stats is 0, so an effect whose TriggerAt key is absent has the same value as Stats.
	/// </summary>
	public enum Trigger {
		Stats = 0,
		StartTurn = 1,
		StartAttack = 2,
		AttackOnHit = 3,
		StartDefend = 4,
		DefendOnHit = 5,
		OnDeath = 6,
		OnCritical = 7,
		OnGlancing = 8,
		EndDefend = 9,
		EndAttack = 10,
		Ulti = 11,
	}
	
	public enum Operation {
		None = 0,
		Equals = 1,
		More = 2,
		Less = 3,
		Not = 4,
	}
	
	public SkillEffect ()
	{
	}

	public int Id()
	{
		return this.id;
	}
	
	/// <summary>
	/// Numeric fields use AsInt, AsFloat and AsBool. String fields take the node directly. A key
	/// that is absent leaves the field's earlier value in place.
	/// </summary>
	public void init(JSONNode json)
	{
		if(json["Id"] != null)
		{		
			this.id = json["Id"].AsInt;
		}
		if(json["SkillId"] != null)
		{		
			this.skillId = json["SkillId"].AsInt;
		}
		if(json["Level"] != null)
		{		
			this.level = json["Level"].AsInt;
		}
	
		if(json["TriggerAt"] != null)
		{		
			this.triggerAt = json["TriggerAt"].AsInt;
		}
		
		if(json["EffectOrder"] != null)
		{		
			this.effectOrder = json["EffectOrder"].AsInt;
		}

		if(json["Target"] != null)
		{		
			this.target = json["Target"].AsInt;
		}
		if(json["Action"] != null)
		{		
			this.action = json["Action"].AsInt;
		}
		
		if(json["ActionTarget"] != null)
		{		
			this.actionTarget = json["ActionTarget"];
		}
		if(json["ValueDisplay"] != null)
		{		
			this.valueDisplay = json["ValueDisplay"];
		}
		
		if(json["EffectValueBase"] != null)
		{		
			this.effectValueBase = json["EffectValueBase"].AsFloat;
		}
		if(json["EffectValue"] != null)
		{		
			this.effectValue = json["EffectValue"].AsFloat;
		}

		if(json["ValueOf"] != null)
		{		
			this.valueOf = json["ValueOf"];
		}
		
		if(json["ValueMax"] != null)
		{		
			this.valueMax = json["ValueMax"].AsFloat;
		}

		if(json["ValueMaxOf"] != null)
		{		
			this.valueMaxOf = json["ValueMaxOf"];
		}

		if(json["ValueMaxIsFinal"] != null)
		{		
			this.valueMaxIsFinal = json["ValueMaxIsFinal"].AsBool;
		}

		if(json["Cooldown"] != null)
		{		
			this.cooldown = json["Cooldown"].AsInt;
		}
		
		if(json["Duration"] != null)
		{		
			this.duration = json["Duration"].AsInt;
		}
		
		if(json["Chance"] != null)
		{		
			this.chance = json["Chance"].AsFloat;
		}
		
		if(json["RequireValue"] != null)
		{		
			this.requireValue = json["RequireValue"].AsFloat;
		}

		if(json["RequireOp"] != null)
		{		
			this.requireOp = json["RequireOp"].AsInt;
		}
		
		if(json["RequireOf"] != null)
		{		
			this.requireOf = json["RequireOf"];
		}
		
		if(json["IsPermanent"] != null)
		{		
			this.isPermanent = json["IsPermanent"].AsBool;
		}
		
		if(json["ShowDisplay"] != null)
		{		
			this.showDisplay = json["ShowDisplay"].AsBool;
		}

		// Unlike the other fields, alwaysOn is reset to false when its key is absent. A reused
		// instance therefore cannot carry over a stale true value.
		if(json["AlwaysOn"] != null)
		{		
			this.alwaysOn = json["AlwaysOn"].AsBool;
		} else {
			this.alwaysOn = false;
		}
	}
}
