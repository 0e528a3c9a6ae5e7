using UnityEngine;

/// <summary>
/// Sits on a ship's shield collider and names the ship it protects, so a projectile entering it
/// can tell whose shield it hit.
/// </summary>
public class ShipShieldColliderScript : MonoBehaviour
{
	public ShipCombat parentShip;
}
