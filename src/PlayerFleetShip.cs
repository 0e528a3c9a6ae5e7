/// <summary>
/// A ship's place in a fleet's formation: the ship with its row and column.
/// </summary>
public class PlayerFleetShip
{
	public PlayerShip ship;
	public int row;
	public int col;
}
