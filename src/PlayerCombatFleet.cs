using SimpleJSON;

/// <summary>
/// A bounty target's fleet offered for PvP, one entry of the server's Matchups array. key names
/// the matchup; a PvP combat key is "pvp_" (four characters) followed by it.
/// </summary>
public class PlayerCombatFleet
{
	public string key;

	public PlayerCombatFleet()
	{
	}

	/// <summary>A missing Key leaves key null.</summary>
	public void init(JSONNode json)
	{
		if (json["Key"] != null)
		{
			this.key = json["Key"].Value;
		}
	}
}
