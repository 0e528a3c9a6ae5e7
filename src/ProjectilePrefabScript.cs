using UnityEngine;

/// <summary>
/// Sits on a projectile effect (shell, laser, missile, beam): what it is aimed at and the burst it
/// ends in. ResetProjectile readies a pooled projectile for its next shot.
/// </summary>
public class ProjectilePrefabScript : MonoBehaviour
{
	public bool ignoreShield;
	public bool IsTargetingSpecificShip;
	public GameObject movingGameObject;
	public ShipCombat targetShip;
	public string fxExplosionName;
	public string sfxExplosionName;

	public void ResetProjectile()
	{
		ignoreShield = false;
		IsTargetingSpecificShip = false;
		movingGameObject = null;
		targetShip = null;
		fxExplosionName = string.Empty;
		sfxExplosionName = string.Empty;
	}
}
