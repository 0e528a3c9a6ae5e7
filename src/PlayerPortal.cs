/// <summary>
/// A sign-in account (device, Facebook, Calbevia) linked to the player.
/// </summary>
public class PlayerPortal
{
}
