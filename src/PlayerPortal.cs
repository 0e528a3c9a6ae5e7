/// <summary>
/// A sign-in account (device, Facebook, Calbevia) linked to the player, the type of GameState's
/// portals.
/// </summary>
public class PlayerPortal
{
}
