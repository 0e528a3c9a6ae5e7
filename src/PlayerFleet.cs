using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A fleet of ships, such as the enemy fleet a Stage is fought against (Stage.fleet, named by
/// Stage.fleetId). ships holds the ships and list their places in the formation; the explore map
/// skips stages whose fleet is null or has an empty list. The game data's fleets (configs
/// "Fleet") are {"Id", "Ships": [{"ShipId", "Level", "Row", "Col", "SkinId", "Parts"}]}; the
/// parts are what the server fights with.
/// </summary>
public class PlayerFleet
{
	public long id;
	public List<PlayerShip> ships = new List<PlayerShip>();
	public List<PlayerFleetShip> list = new List<PlayerFleetShip>();

	public PlayerFleet()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			id = json["Id"].AsLong;
		}
		ships = new List<PlayerShip>();
		list = new List<PlayerFleetShip>();
		if (json["Ships"] == null)
		{
			return;
		}
		foreach (JSONNode n in json["Ships"].Childs)
		{
			PlayerShip ps = new PlayerShip();
			ps.init(n);
			ps.row = n["Row"].AsInt;
			ps.col = n["Col"].AsInt;
			ships.Add(ps);

			PlayerFleetShip pfs = new PlayerFleetShip();
			pfs.ship = ps;
			pfs.row = ps.row;
			pfs.col = ps.col;
			list.Add(pfs);
		}
	}
}
