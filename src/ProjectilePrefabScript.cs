using UnityEngine;

/// <summary>
/// Sits on a projectile effect (shell, laser, missile, beam). A projectile aimed at a ship
/// (IsTargetingSpecificShip with targetShip set) bursts on the first collider of that ship it
/// enters: its hull collider, or its shield collider unless the shot ignores the shield. The
/// burst spawns fxExplosionName, plays sfxExplosionName, stops movingGameObject and hides it.
/// ResetProjectile readies a pooled projectile for its next shot.
/// </summary>
public class ProjectilePrefabScript : MonoBehaviour
{
	public bool ignoreShield;
	public bool IsTargetingSpecificShip;
	public GameObject movingGameObject;
	public ShipCombat targetShip;
	public string fxExplosionName;
	public string sfxExplosionName;

	private bool hasHit;

	public void ResetProjectile()
	{
		hasHit = false;
		ignoreShield = false;
		IsTargetingSpecificShip = false;
		movingGameObject = null;
		targetShip = null;
		fxExplosionName = string.Empty;
		sfxExplosionName = string.Empty;
	}

	void OnTriggerEnter(Collider other)
	{
		if (hasHit || !IsTargetingSpecificShip || targetShip == null || other == null)
		{
			return;
		}

		ShipShieldColliderScript shield = other.GetComponentInChildren<ShipShieldColliderScript>();
		ShipColliderScript hull = other.GetComponentInChildren<ShipColliderScript>();
		bool hitsTarget = (hull != null && hull.parentShip == targetShip)
			|| (!ignoreShield && shield != null && shield.parentShip == targetShip);
		if (!hitsTarget)
		{
			return;
		}

		hasHit = true;
		if (!string.IsNullOrEmpty(fxExplosionName) && CombatUIUtil.current != null)
		{
			GameObject explosion = CombatUIUtil.current.GetFxObject(fxExplosionName, transform.position, transform.rotation, 3f);
			explosion.SetActive(true);
		}
		if (!string.IsNullOrEmpty(sfxExplosionName) && AudioManager.current != null)
		{
			AudioManager.current.play_sfx(sfxExplosionName, false);
		}

		GameObject moving = movingGameObject != null ? movingGameObject : gameObject;
		iTween.Stop(moving);
		moving.SetActive(false);
	}
}
