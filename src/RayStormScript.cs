/*
 * Spins parentShip and fires laser effects from each firing position in turn. StartSpin resets the
 * ship's rotation, starts an eased spin of numOfRevolution turns about Y, and launches
 * GenerateRayStormFire. That coroutine waits FireDelay, then fires totalShot volleys, each
 * visiting the firing positions in order.
 */
using System.Collections;
using UnityEngine;

public class RayStormScript : MonoBehaviour
{	
	public GameObject parentShip;
	public GameObject[] firingPositions;

	public float spinDuration;
	public float FireDelay;
	// total attack count
	public float totalShot;
	// The delay before projectile is instantiated
	public float projectileFiringDelay;
	// The delay between each raystorm
	public float delayBetweenShots;
	// The delay between turrest
	public float delayBetweenTurrets;

	// How many revolutions of the ship will make
	public float numOfRevolution = 2f;
	// projectile's travel time when attacking
	public float projectileTravelTime = 2f;

	void Start()
	{
	}

	void Update ()
	{
	}

	public void StartSpin() {
		if (parentShip == null) {
			return;
		}

		// Stops any earlier spin and zeroes the rotation, so a repeated call always turns from the
		// same start.
		iTween.Stop(parentShip);

		parentShip.transform.rotation = Quaternion.identity;

		var amount = new Vector3(0, numOfRevolution, 0);
		Hashtable ht = new Hashtable();
		ht.Add("amount", amount);
		ht.Add("easeType", "easeInCubic");
		ht.Add("time", spinDuration);
		iTween.RotateBy(parentShip, ht);

		StartCoroutine(GenerateRayStormFire());
	}

	IEnumerator GenerateRayStormFire()
	{
		if (parentShip == null) {
			yield break;
		}

		float elapsedTime = 0f;

		float delay = 0f;

		while (elapsedTime < FireDelay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		elapsedTime = 0f;

		if (firingPositions == null || firingPositions.Length == 0) {
			yield break;
		}

		// The float bound rounds up: totalShot 2.5 gives volleys for i = 0, 1 and 2.
		for (int i=0; i<totalShot; i++) {
			elapsedTime = 0f;

			GameObject prefabOnShoot = null;
			GameObject prefabWeapon = null;

			for (int j=0; j<firingPositions.Length; j++) {
				float elapsedTimeTurret = 0f;
				// The wait comes before each position, the first one included, and it still runs
				// for a null slot. For example, 2 turrets at 0.1 s add 0.2 s to each volley.
				while (elapsedTimeTurret < delayBetweenTurrets) {
					elapsedTimeTurret += Time.deltaTime;
					yield return null;
				}

				GameObject spawn = firingPositions[j];

				if (spawn == null) {
					continue;
				}

				prefabOnShoot = CombatUIUtil.current.GetFxObject("fx_RaystormLaserFire", spawn.transform.position, spawn.transform.rotation, 3f);
				// Parenting both effects to the firing position makes them follow the ship while
				// it spins.
				prefabOnShoot.transform.SetParent(spawn.transform);
				prefabOnShoot.SetActive(true);

				prefabWeapon = CombatUIUtil.current.GetFxObject("fx_RaystormLaser", spawn.transform.position, spawn.transform.rotation, 3f);
				prefabWeapon.transform.SetParent(spawn.transform);
				prefabWeapon.SetActive(true);
			}

			if (totalShot > 1) {
				delay = delayBetweenShots;
				// No wait is added after the last volley. For example, 3 shots with
				// delayBetweenShots 0.5 pause twice, for 1 s in total.
				if (delay > 0 && i < totalShot-1) {
					while (elapsedTime < delay) {
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}
	}
}
