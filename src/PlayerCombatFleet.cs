using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A bounty target's fleet offered for PvP, one entry of the server's Matchups array:
/// {"Key", "Name", "GuildName", "PvpPoint", "CombatPoint", "Fleet": [...]}, each Fleet entry a
/// ship as in a battle's fleets ({"PlayerShipId", "ShipId", "Level", "Xp", "Row", "Col",
/// "SkinId", "Parts"}). key names the matchup; a PvP combat key is "pvp_" (four characters)
/// followed by it.
/// </summary>
public class PlayerCombatFleet
{
	public string key;
	public string name;
	public string guildName;
	public int pvpPoint;
	public int combatPoint;
	public List<ShipCombat> ships = new List<ShipCombat>();

	public PlayerCombatFleet()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Key"] != null)
		{
			this.key = json["Key"].Value;
		}
		if (json["Name"] != null)
		{
			this.name = json["Name"].Value;
		}
		if (json["GuildName"] != null)
		{
			this.guildName = json["GuildName"].Value;
		}
		if (json["PvpPoint"] != null)
		{
			this.pvpPoint = json["PvpPoint"].AsInt;
		}
		if (json["CombatPoint"] != null)
		{
			this.combatPoint = json["CombatPoint"].AsInt;
		}

		Hashtable configShip = GameState.configs["Ship"] as Hashtable;
		ships = new List<ShipCombat>();
		if (json["Fleet"] != null)
		{
			foreach (JSONNode fleetNode in json["Fleet"].Childs)
			{
				ShipCombat sc = new ShipCombat();
				sc.id = fleetNode["PlayerShipId"].AsLong;
				sc.level = fleetNode["Level"].AsInt;
				sc.xp = fleetNode["Xp"].AsInt;
				sc.row = fleetNode["Row"].AsInt;
				sc.col = fleetNode["Col"].AsInt;
				sc.skinId = fleetNode["SkinId"].AsInt;
				sc.ship = configShip == null ? null : configShip[fleetNode["ShipId"].AsInt] as Ship;
				if (sc.ship != null)
				{
					sc.shipclass = sc.ship.shipClass;
					if (sc.skinId > 0 && sc.ship.skinList.ContainsKey(sc.skinId))
					{
						sc.skin = sc.ship.skinList[sc.skinId];
					}
				}
				if (fleetNode["Parts"] is JSONArray parts)
				{
					CombatState.SetParts(parts, sc);
				}
				ships.Add(sc);
			}
		}
	}
}
