/// <summary>
/// An item the player has unlocked; the achievement reward handlers fill itemId from each
/// updated record's Id.
/// </summary>
public class PlayerItemUnlock
{
	public int itemId;

	public PlayerItemUnlock()
	{
	}
}
