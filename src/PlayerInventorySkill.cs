using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A skill carried by one owned item or crew, read from the inventory entry's Skills array:
/// {"SkillId", "SkillLevel", "IsSpecial"}. skill is the ItemSkill config entry for SkillId and
/// effects its effect list for the skill's level. isSpecial is 0 for an ordinary skill, 1 for a
/// special and 2 for the unique skill; a JSON true or false reads as 1 or 0.
/// </summary>
public class PlayerInventorySkill
{
	public int skillId;
	public Skill skill;
	public int level = 1;
	public int isSpecial;
	public List<SkillEffect> effects;

	public PlayerInventorySkill()
	{
	}

	public void init(JSONNode json)
	{
		if (json["SkillId"] != null)
		{
			skillId = json["SkillId"].AsInt;
		}
		if (json["SkillLevel"] != null)
		{
			level = json["SkillLevel"].AsInt;
		}
		if (json["IsSpecial"] != null)
		{
			string v = json["IsSpecial"].Value;
			if (v == "true" || v == "True")
			{
				isSpecial = 1;
			}
			else
			{
				isSpecial = json["IsSpecial"].AsInt;
			}
		}

		Hashtable table = GameState.configs["ItemSkill"] as Hashtable;
		SetSkill(table != null ? table[skillId] as Skill : null, level);
	}

	public void SetSkill(Skill s, int skillLevel)
	{
		skill = s;
		level = skillLevel;
		effects = null;
		if (s == null || s.effects == null)
		{
			return;
		}
		for (int l = skillLevel; l >= 0; l--)
		{
			if (s.effects.ContainsKey(l))
			{
				effects = s.effects[l];
				return;
			}
		}
	}
}
