/*
 * Reads one server inventory entry and ties it to its game config entry. initInventory copies the
 * fields, resolves item through SetItem, then builds the skill list. SetItem tries three config
 * tables in turn: the one named after the Item.Type member, then "Item", then "Gacha". GetStatsVal
 * computes stats for each part or crew kind at a chosen or current level and rarity. GetStats
 * turns those numbers into display strings, and GetSellPrice derives a credit price from rarity
 * and level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One owned item, crew member or crate, as the server sends inventory entries:
/// {"Id", "UserId", "ShipId", "ItemId", "ItemType", "ItemRarity", "ItemOrder", "Xp", "Level",
/// "Status", "Skills": [...]}. itemType follows Item.Type: 1 weapon, 2 armor, 3 shield, 4 engine,
/// 5 crew; other types (crates and the like) are looked up in the Item and Gacha configs.
/// status 2 means equipped on ship shipId in slot itemOrder, 1 means in storage.
/// </summary>
public class PlayerInventory
{
	public long id;
	public long shipId;
	public int itemId;
	public int itemType;
	public int rarity;
	public int itemOrder;
	public int xp;
	/// <summary>
	/// Level starts at 1, so an entry without a Level field still counts as level one.
	/// </summary>
	public int level = 1;
	public int status;
	public Item item;
	public List<PlayerInventorySkill> skills = new List<PlayerInventorySkill>();

	public const int SELL_PRICE_PER_RARITY = 100;
	public const int SELL_PRICE_PER_LEVEL = 50;

	/// <summary>
	/// These stats are held as fractions, and GetStats shows them multiplied by 100 with a percent
	/// sign.
	/// </summary>
	static readonly string[] PERCENT_STATS = { "Accuracy", "Critical", "Evasion" };

	public PlayerInventory()
	{
	}

	public void initInventory(JSONNode json)
	{
		if (json["Id"] != null)
		{
			id = json["Id"].AsLong;
		}
		if (json["ShipId"] != null)
		{
			shipId = json["ShipId"].AsLong;
		}
		if (json["ItemRarity"] != null)
		{
			rarity = json["ItemRarity"].AsInt;
		}
		if (json["ItemOrder"] != null)
		{
			itemOrder = json["ItemOrder"].AsInt;
		}
		if (json["Xp"] != null)
		{
			xp = json["Xp"].AsInt;
		}
		if (json["Level"] != null)
		{
			level = json["Level"].AsInt;
		}
		if (json["Status"] != null)
		{
			status = json["Status"].AsInt;
		}

		// The item is resolved before the skills, because the fallback skill list below is read
		// from item.
		SetItem(json["ItemId"].AsInt, json["ItemType"].AsInt);

		// A new list is made on each call, so calling init again replaces the skills instead of
		// adding to them.
		skills = new List<PlayerInventorySkill>();
		if (json["Skills"] != null)
		{
			foreach (JSONNode n in json["Skills"].Childs)
			{
				PlayerInventorySkill pis = new PlayerInventorySkill();
				pis.init(n);
				skills.Add(pis);
			}
		}
		else if (item != null && item.skills != null)
		{
			// Without a Skills array, each skill in the item config is attached at level 1.
			foreach (Skill s in item.skills)
			{
				PlayerInventorySkill pis = new PlayerInventorySkill();
				pis.skillId = s.id;
				pis.SetSkill(s, 1);
				skills.Add(pis);
			}
		}
	}

	public void SetItem(int itemId, int itemType)
	{
		this.itemId = itemId;
		this.itemType = itemType;
		// Cleared first, so a failed lookup leaves null rather than the previous item.
		item = null;

		// The typed table is only tried for values named in Item.Type; any other type goes
		// straight to the "Item" and then "Gacha" lookups.
		if (Enum.IsDefined(typeof(Item.Type), itemType))
		{
			item = FindConfig(((Item.Type)itemType).ToString(), itemId);
		}
		if (item == null)
		{
			item = FindConfig("Item", itemId);
		}
		if (item == null)
		{
			item = FindConfig("Gacha", itemId);
		}
	}

	static Item FindConfig(string kind, int itemId)
	{
		// A missing config table, or one that is not a Hashtable, gives null rather than throwing.
		Hashtable table = GameState.configs[kind] as Hashtable;
		if (table == null)
		{
			return null;
		}
		return table[itemId] as Item;
	}

	public Dictionary<string, float> GetStatsVal(int nlevel, int nrarity)
	{
		Dictionary<string, float> stats = new Dictionary<string, float>();
		// A 0 argument means the entry's own value, so GetStatsVal(0, 3) uses the current level
		// with rarity 3.
		float lv = nlevel != 0 ? nlevel : level;
		float ra = nrarity != 0 ? nrarity : rarity;

		if (item is Weapon)
		{
			Weapon w = (Weapon)item;
			string damageKey;
			// Damage types outside the three known ones fall back to the plain "Damage" key.
			switch (w.damageType)
			{
				case (int)Weapon.DamageType.Energy:
					damageKey = "Energy Damage";
					break;
				case (int)Weapon.DamageType.Explosive:
					damageKey = "Explosive Damage";
					break;
				case (int)Weapon.DamageType.Physical:
					damageKey = "Physical Damage";
					break;
				default:
					damageKey = "Damage";
					break;
			}
			stats[damageKey] = w.Damage(lv, ra);
			stats["Accuracy"] = w.accuracy;
			stats["Power Cost"] = w.ChargeCost(lv, ra);
			stats["Speed"] = w.Speed(lv, ra);
		}
		else if (item is Armor)
		{
			Armor a = (Armor)item;
			stats["HP"] = a.Hp(lv, ra);
			stats["Armor"] = a.Defense(lv, ra);
			stats["Resist"] = a.Resist(lv, ra);
			stats["Shield"] = a.shieldHp;
			stats["Recovery"] = a.recoveryRate;
			stats["Power Cost"] = a.ChargeCost(lv, ra);
			stats["Speed"] = a.Speed(lv, ra);
			stats["Evasion"] = a.evasion;
		}
		else if (item is Engine)
		{
			Engine e = (Engine)item;
			stats["Power"] = e.Capacity(lv, ra);
			stats["Evasion"] = e.Evasion(lv, ra);
			stats["Speed"] = e.Speed(lv, ra);
			stats["Shield"] = e.shieldHp;
			stats["Recovery"] = e.recoveryRate;
		}
		else if (item is Crew)
		{
			Crew c = (Crew)item;
			stats["HP"] = c.Hp(lv, ra);
			stats["Shield"] = c.Shield(lv, ra);
			stats["Speed"] = c.Initiative(lv, ra);
			stats["Evasion"] = c.Evasion(lv, ra);
			stats["Accuracy"] = c.Accuracy(lv, ra);
			stats["Critical"] = c.Critical(lv, ra);
		}
		// An item that is none of the four kinds, such as a crate, returns an empty dictionary.
		return stats;
	}

	public Dictionary<string, string> GetStats(int nlevel = 0, int nrarity = 0, bool format = true)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		// Crew Speed is an initiative value and gets no sign; part Speed is shown as a signed
		// modifier.
		bool isCrew = item is Crew;
		foreach (KeyValuePair<string, float> kv in GetStatsVal(nlevel, nrarity))
		{
			if (!format)
			{
				result[kv.Key] = kv.Value.ToString();
			}
			else if (Array.IndexOf(PERCENT_STATS, kv.Key) >= 0)
			{
				// For example, 0.125 shows as "12.5%".
				result[kv.Key] = string.Format("{0:#,##0.##}%", kv.Value * 100f);
			}
			else if (kv.Key == "Speed" && !isCrew)
			{
				// Three format sections: 3 shows as "+3", -2.5 as "-2.5" and 0 as "+0".
				result[kv.Key] = string.Format("{0:+#,##0.##;-#,##0.##;+0}", kv.Value);
			}
			else
			{
				// Group separators and up to two decimals, so 1234.5 shows as "1,234.5".
				result[kv.Key] = string.Format("{0:#,##0.##}", kv.Value);
			}
		}
		return result;
	}

	public int GetSellPrice()
	{
		// Rarity and level below 1 count as 1. For example, rarity 3 at level 5 gives 3*100 + 4*50
		// = 500.
		int r = Math.Max(1, rarity);
		int l = Math.Max(1, level);
		return r * SELL_PRICE_PER_RARITY + (l - 1) * SELL_PRICE_PER_LEVEL;
	}
}
