using SimpleJSON;

/// <summary>
/// Shield item definition. A shield has the same stats as armor (the equipment panel lists the
/// same stat set for both and hides Armor and Resist for shields, Shield and Recovery for armor),
/// so it derives from Armor and reads the Armor keys. It also names the shield effect that combat
/// puts around the ship (Resources "FX/Shield/" + shieldPrefab).
/// </summary>
public class Shield : Armor
{
    public string shieldPrefab;

    public Shield()
    {
    }

    public new void init(JSONNode json)
    {
        base.init(json);

        if (json["ShieldPrefab"] != null)
        {
            this.shieldPrefab = json["ShieldPrefab"].Value;
        }
    }
}
