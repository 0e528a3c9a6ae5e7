using System.Collections.Generic;

/// <summary>
/// A fleet of ships, such as the enemy fleet a Stage is fought against (Stage.fleet, named by
/// Stage.fleetId). ships holds the ships and list their places in the formation; the explore map
/// skips stages whose fleet is null or has an empty list.
/// </summary>
public class PlayerFleet
{
	public List<PlayerShip> ships = new List<PlayerShip>();
	/// <summary>Each ship with its row and column.</summary>
	public List<PlayerFleetShip> list = new List<PlayerFleetShip>();

	public PlayerFleet()
	{
	}
}
