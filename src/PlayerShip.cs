using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One owned ship, as the server sends it: {"Id", "ShipId", "Level", "Xp", "Status", "SkinId"}.
/// ship is the Ship config for ShipId, shipclass its class, and skin the style in use (skinId 0
/// means the default style). row and col are only set for ships placed in a fleet formation.
/// </summary>
public class PlayerShip
{
	public long id;
	public Ship ship;
	public ShipClass shipclass;
	public int level = 1;
	public int xp;
	public int status;
	public int skinId;
	public ShipSkin skin;
	public int row;
	public int col;

	public const float STAT_GROWTH_PER_LEVEL = 0.05f;

	public PlayerShip()
	{
	}

	public string Icon
	{
		get { return IconOf(ship, skin); }
	}

	public static string IconOf(Ship ship, ShipSkin skin)
	{
		if (skin != null && !string.IsNullOrEmpty(skin.icon))
		{
			return skin.icon;
		}
		if (ship != null && ship.shipPrefab != null)
		{
			return ship.shipPrefab;
		}
		return string.Empty;
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			id = json["Id"].AsLong;
		}
		if (json["Level"] != null)
		{
			level = json["Level"].AsInt;
		}
		if (json["Xp"] != null)
		{
			xp = json["Xp"].AsInt;
		}
		if (json["Status"] != null)
		{
			status = json["Status"].AsInt;
		}
		if (json["SkinId"] != null)
		{
			skinId = json["SkinId"].AsInt;
		}

		Hashtable table = GameState.configs["Ship"] as Hashtable;
		if (json["ShipId"] != null && table != null)
		{
			ship = table[json["ShipId"].AsInt] as Ship;
		}
		if (ship != null)
		{
			shipclass = ship.shipClass;
			if (skinId > 0 && ship.skinList != null && ship.skinList.ContainsKey(skinId))
			{
				skin = ship.skinList[skinId];
			}
		}
	}

	public Dictionary<string, float> GetStatsVal(int nlevel)
	{
		Dictionary<string, float> stats = new Dictionary<string, float>();
		if (ship == null)
		{
			stats["HP"] = 0;
			return stats;
		}
		int lv = nlevel != 0 ? nlevel : level;
		if (lv < 1)
		{
			lv = 1;
		}
		float growth = 1f + STAT_GROWTH_PER_LEVEL * (lv - 1);

		stats["HP"] = (int)(ship.baseHp * growth);
		stats["Armor"] = ship.baseArmor * growth;
		stats["Resist"] = ship.baseResist * growth;
		stats["Power"] = (int)(ship.baseCharge * growth);
		stats["Speed"] = ship.baseSpeed;
		stats["Evasion"] = ship.baseEvasion;
		stats["Critical"] = ship.baseCritical;
		return stats;
	}
}
