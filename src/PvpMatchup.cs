using System.Collections.Generic;

/// <summary>
/// One PvP match offered to the player, read by CombatState.InitPvpList: the opponent (user,
/// name, profile picture, level), the fleet to fight and its ships. status 0 means the match is
/// still to be fought.
/// </summary>
public class PvpMatchup
{
	public string key;
	public long userId;
	public long fleetId;
	public string name;
	public int profile;
	public int level;
	public int status;
	public List<ShipCombat> fleet = new List<ShipCombat>();

	public PvpMatchup()
	{
	}
}
