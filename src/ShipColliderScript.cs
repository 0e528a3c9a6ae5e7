using UnityEngine;

/// <summary>
/// Sits on a ship model's hull collider and names the ship it belongs to, so whatever enters the
/// collider (a projectile, a ramming ship) can tell which ship it touched.
/// </summary>
public class ShipColliderScript : MonoBehaviour
{
	public ShipCombat parentShip;
}
