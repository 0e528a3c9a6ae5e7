/*
 * Runs the visual effects and the end of a battle for Combat2. Coroutines wait out scaled frame
 * time and then drive turret, projectile, explosion and camera effects through iTween and FX
 * objects from CombatUIUtil. CheckForDeadShips marks zero-hp ships as deactivated and sets
 * game_state to "awaiting_end" once either side has no ship left with hp above zero. EndCombat
 * then posts the remaining player hp to the server, or builds a fixed win result in the tutorials,
 * and ResCombatEnd moves the battle to "end_display" and shows the results. Update and FixedUpdate
 * act only while the loaded level is "combat2", and FixedUpdate drives ProcessCombatLoop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PixelCrushers.DialogueSystem;
using UniRx;

public partial class Combat2 : MonoBehaviour
	{
		#region Animations and Effects

		/// <summary>
		/// Calls ResetTurrets before aiming, so only the turret types whose flag is set end up
		/// facing rotateTarget. A type is skipped when the prefab has none of it. For example,
		/// physicalFlg true and energyFlg false on a ship with both kinds aims only the physical
		/// turrets. Without a ShipPrefabScript the coroutine ends at once, with no wait.
		/// </summary>
		private IEnumerator AnimateShipTurrets(ShipCombat c, Vector3 rotateTarget, bool physicalFlg, bool energyFlg)
		{
			if (c == null)
			{
				yield break;
			}

			ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
			if (script == null)
			{
				yield break;
			}
			else
			{
				script.ResetTurrets();

				if (physicalFlg && script.HasPhysicalTurrets)
				{
					script.AnimateTurrets(ShipPrefabScript.TurretType.PhysicalTurret, rotateTarget);
				}
				if (energyFlg && script.HasEnergyTurrets)
				{
					script.AnimateTurrets(ShipPrefabScript.TurretType.EnergyTurret, rotateTarget);
				}

				//wait for explosions to finish
				float elapsedTime = 0.0f;
				// Adds up Time.deltaTime, which follows Time.timeScale, so the caller is held for
				// two seconds of game time. The last frame can overshoot by up to one frame.
				while (elapsedTime < 2.0f)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
				}
			}
		}
		
		/// <summary>
		/// Waits 0.5 s, then triggers the explosion, camera shake, FX, sound and the hiding of the
		/// panel and charging effect, and then waits another 1.0 s. A caller that yields on it
		/// resumes about 1.5 s of scaled time later.
		/// </summary>
		private IEnumerator ExplodeShip(ShipCombat c)
		{
			if (c == null)
			{
				yield break;
			}

			ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
			if (script == null)
			{
				yield break;
			}
			else
			{
				float elapsedTime = 0.0f;
				float duration = 0.5f;

				while (elapsedTime < duration)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
				}

				script.Explode();

				// Shakes the local rotation of the main camera for 0.5 s, using the
				// cameraShakeAmount field.
				iTween.ShakeRotation(Camera.main.gameObject, iTween.Hash("amount", cameraShakeAmount, "islocal", true, "time", 0.5f));

				// The engines are looked up under c.shipGo, while the explosion FX is placed at
				// c.go. Transform.Find with a plain name searches only the direct children.
				Transform engineHolder = c.shipGo.transform.Find("EngineHolder");
				if (engineHolder != null)
				{
					engineHolder.gameObject.SetActive(false);
				}

				// The last argument, 5.0, is passed as the FX lifetime, as the later calls pass
				// 3.0 and travelTime + 1.0.
				GameObject explosion = CombatUIUtil.current.GetFxObject("Explosions/Death_Explosion", c.go.transform.position, c.go.transform.rotation, 5.0f);
				explosion.SetActive(true);

				AudioManager.current.play_sfx("combat/explosions/sfx_enemy_death_explosion", false);

				//hide hp panel
				if (c.statusPanel != null)
				{
					c.displayHp = 0;
					c.displayHpTarget = -99999;
					c.hpBar.value = 0; //ensure that display for hp bar is not left hanging at higher value
					c.statusPanel.SetActive(false);
				}

				//hide ultimate charging effect
				c.ShowChargingEffect(false);
				
				//wait for explosions to finish
				elapsedTime = 0.0f;
				duration = 1.0f;
				while (elapsedTime < duration)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
				}
			}
		}

		/// <summary>
		/// Waits `delay` so the turret animation can play. It then fires totalShot volleys, and
		/// each volley spawns muzzle FX and a projectile at every valid spawn point. Each
		/// projectile flies WEAPON_TRAVEL_DISTANCE along its spawn point's forward axis in
		/// travelTime, with linear easing, so speed stays constant. The weapon sound plays once per
		/// volley.
		/// </summary>
		private IEnumerator GenerateWeaponFire(ShipCombat c, Weapon weapon, Vector3 rotateTarget, float delay = 0.4f)
		{
			if (c == null)
			{
				yield break;
			}

			ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
			if (script == null)
			{
				yield break;
			}
			else
			{
				//initial delay will be complete prior to actual turret fire (allow time for animation)
				float elapsedTime = 0.0f;
				while (elapsedTime < delay)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
				}

				//determine weapon type
				Weapon.DamageType type = Weapon.DamageType.None;
				// damageType 3 means Explosive whatever the density. Otherwise a Heavy density
				// gives Physical and a Light one gives Energy, and any other density leaves None,
				// which is passed on to the spawn-point lookup unchanged.
				if (weapon.damageType == 3)
				{
					type = Weapon.DamageType.Explosive;
				}
				else
				{
					switch ((Weapon.Density)weapon.density)
					{
					case Weapon.Density.Heavy: type = Weapon.DamageType.Physical; break;
					case Weapon.Density.Light: type = Weapon.DamageType.Energy; break;
					}
				}

				List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(type, rotateTarget);
				// With no spawn point, nothing fires, no sound plays and there is no wait between
				// volleys.
				if (spawnList == null || spawnList.Count ==0)
				{
					yield break;
				}

				int totalShot = weapon.totalShot;
				float travelTime = weapon.travelTime;
				float delayBetweenShots = weapon.delayTime;

				// A name stays empty when its weapon field is null or empty, and an empty name
				// skips that effect. The "FX/"-prefixed names are used only in those checks and in
				// the warnings; GetFxObject receives the raw field values.
				string prefabOnShootName = string.Empty;
				string prefabWeaponName = string.Empty;
				string prefabSoundName = string.Empty;

				if (weapon.prefabOnshoot != null && weapon.prefabOnshoot != string.Empty)
				{
					prefabOnShootName = "FX/" + weapon.prefabOnshoot;
				}

				if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty)
				{
					prefabWeaponName = "FX/" + weapon.prefabWeapon;
				}

				if (weapon.sfxWeapon != null && weapon.sfxWeapon != string.Empty)
				{
					prefabSoundName = weapon.sfxWeapon;
				}

				for (int w = 0; w < totalShot; w++)
				{
					elapsedTime = 0.0f;
					GameObject prefabOnShoot = null;
					GameObject prefabWeapon = null;
					Hashtable tweenArgs = null;

					for (int s = 0; s < spawnList.Count; s++)
					{
						GameObject spawn = spawnList[s];
						if (spawn == null)
						{
							continue;
						}

						if (prefabOnShootName != string.Empty)
						{
							try
							{
								prefabOnShoot = CombatUIUtil.current.GetFxObject(weapon.prefabOnshoot, spawn.transform.position, spawn.transform.rotation, 3.0f);
								prefabOnShoot.SetActive(true);
							}
							catch (System.Exception ex)
							{
								Debug.LogWarning("Unable to Instantiate " + prefabOnShootName);
								if (ex != null)
								{
									Debug.LogError(ex.ToString());
								}
							}
						}

						if (prefabWeaponName != string.Empty)
						{
							try
							{
								prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, spawn.transform.position, spawn.transform.rotation, 3.0f);
							}
							catch (System.Exception ex)
							{
								Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
								if (ex != null)
								{
									Debug.LogError(ex.ToString());
								}
								// If the FX lookup throws, a cannon projectile is loaded from
								// Resources and instantiated, so the volley still shows a shot.
								// This fallback is not given the 3.0 lifetime.
								prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
							}

							prefabWeapon.SetActive(true);
							tweenArgs = new Hashtable();
							tweenArgs.Add("easeType", "linear");
							tweenArgs.Add("time", travelTime);
							// The end point is fixed straight ahead of the spawn point and does
							// not depend on rotateTarget, so where the projectile flies depends
							// only on how the spawn point is facing.
							tweenArgs.Add("position", spawn.transform.position + (spawn.transform.forward * WEAPON_TRAVEL_DISTANCE));
							tweenArgs.Add("orientToPath", true);

							ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
							if (projectileScript != null)
							{
								// The projectile's state is cleared through ResetProjectile before
								// the targeting flag is set on it.
								projectileScript.ResetProjectile();
								projectileScript.IsTargetingSpecificShip = true;
							}

							iTween.MoveTo(prefabWeapon, tweenArgs);
						}
					}
					if (prefabSoundName != string.Empty)
					{
						AudioManager.current.play_sfx(prefabSoundName, false);
					}

					// elapsedTime was reset at the top of the volley, so each gap is a full
					// delayTime, and there is no wait after the last volley. For example,
					// totalShot 3 with delayTime 0.2 fires at 0, 0.2 and 0.4 s after the initial
					// delay. The `delay` parameter has already been used at this point and is
					// reused here.
					if (totalShot > 1)
					{
						delay = delayBetweenShots;
						if (delay > 0.0f && w < totalShot-1)
						{
							while (elapsedTime < delay)
							{
								elapsedTime += Time.deltaTime;
								yield return null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes incoming fire for target t. The attacker's spawn points are shifted by
		/// translateVector, so the attacker's turret layout reappears next to the target, and each
		/// projectile is flown onto a random point on the target ship. The projectile script
		/// carries the explosion, shield and target settings. After the last volley the coroutine
		/// waits another travelTime, so the caller resumes when the last shots arrive.
		/// </summary>
		private IEnumerator GenerateWeaponFireDef(ShipCombat c, ShipCombat t, Weapon weapon, Vector3 rotateTarget, bool isTeam, bool ignoreShield)
		{
			if (c == null)
			{
				yield break;
			}

			ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
			if (script == null)
			{
				yield break;
			}

			float elapsedTime = 0.0f;
			float delay = 0.0f;
			// Team attackers get -1, which mirrors the sideways offset along the target's right
			// axis.
			int directionModifier = c.isTeam() ? -1 : 1;

			Vector3 spawnPosition = t.go.transform.position;
			float distance;
			float travelTime;
			// Ships with shipclass id 5 get their spawn point 3.0 in front of the target and 0.35
			// to the side; others get it 0.5 in front and 3.5 to the side. travelTime is scaled to
			// the shorter distance so speed matches normal flight. For example, travelTime 2.0
			// with WEAPON_TRAVEL_DISTANCE 10 and distance 3.5 gives 2.0 / 10 * 3.5 = 0.7 s.
			if (t.shipclass.id == 5)
			{
				distance = 3.0f;
				travelTime = weapon.travelTime / WEAPON_TRAVEL_DISTANCE * distance;
				spawnPosition += t.go.transform.right * 0.35f * directionModifier;
				spawnPosition += t.go.transform.forward * distance;
			}
			else
			{
				distance = 3.5f;
				travelTime = weapon.travelTime / WEAPON_TRAVEL_DISTANCE * distance;
				spawnPosition += t.go.transform.forward * 0.5f;
				spawnPosition += t.go.transform.right * distance * directionModifier;
			}

			// Adding this vector to each attacker spawn point moves the attacker's origin onto
			// spawnPosition and keeps the spawn points' positions relative to one another.
			Vector3 translateVector = spawnPosition - c.go.transform.position;

			//determine if ship has a collider
			BoxCollider shipCollider = t.shipGo.GetComponentInChildren<BoxCollider>();
			Vector3 shipColliderSize = Vector3.zero;
			Vector3 randomHitSpot = Vector3.zero;
			float varianceX = 0.0f;
			float varianceY = 0.0f;
			float varianceZ = 0.0f;
			
			// bounds gives the world-space box. For example, a size of (4, 2, 6) gives hit offsets
			// of up to ±1, ±0.6 and ±1.8. Without a BoxCollider the variances stay at zero, and
			// hit spots instead come from a sphere of radius 0.1.
			if (shipCollider != null)
			{
				shipColliderSize = shipCollider.bounds.size;
				varianceX = shipColliderSize.x * 0.25f; //add or deduct 25%
				varianceY = shipColliderSize.y * 0.3f; //add or deduct 30%
				varianceZ = shipColliderSize.z * 0.3f; //add or deduct 30%
			}

			//determine weapon type
			Weapon.DamageType type = Weapon.DamageType.None;
			if (weapon.damageType == 3)
			{
				type = Weapon.DamageType.Explosive;
			}
			else
			{
				switch ((Weapon.Density)weapon.density)
				{
				case Weapon.Density.Heavy: type = Weapon.DamageType.Physical; break;
				case Weapon.Density.Light: type = Weapon.DamageType.Energy; break;
				}
			}

			List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(type, rotateTarget);
			if (spawnList == null || spawnList.Count == 0)
			{
				yield break;
			}

			int totalShot = weapon.totalShot;
			float delayBetweenShots = weapon.delayTime;

			string prefabWeaponName = string.Empty;

			if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty)
			{
				prefabWeaponName = "FX/" + weapon.prefabWeapon;
			}

			for (int w = 0; w < totalShot; w++)
			{
				elapsedTime = 0.0f;
				Hashtable tweenArgs = null;

				for (int s = 0; s < spawnList.Count; s++)
				{
					GameObject spawn = spawnList[s];
					if (spawn == null)
					{
						continue;
					}

					if (prefabWeaponName != string.Empty)
					{
						GameObject prefabWeapon;
						try
						{
							// The lifetime is travelTime + 1.0, so the FX object lasts one second
							// longer than its flight.
							prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, spawn.transform.position + translateVector, spawn.transform.rotation, travelTime + 1.0f);
						}
						catch (System.Exception ex)
						{
							Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
							if (ex != null)
							{
								Debug.LogError(ex.ToString());
							}
							prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position + translateVector, spawn.transform.rotation) as GameObject;
						}

						prefabWeapon.SetActive(true);
						tweenArgs = new Hashtable();
						tweenArgs.Add("easeType", "linear");
						tweenArgs.Add("time", travelTime);
						tweenArgs.Add("orientToPath", true);
						
						if (shipCollider != null)
						{
							//default to ship position
							randomHitSpot = t.go.transform.position + new Vector3(
								UnityEngine.Random.Range(-varianceX, varianceX),
								UnityEngine.Random.Range(-varianceY, varianceY),
								UnityEngine.Random.Range(-varianceZ, varianceZ));
						}
						else
						{
							randomHitSpot = t.go.transform.position + (Random.insideUnitSphere * 0.1f);
						}
						
						if (type == Weapon.DamageType.Explosive)
						{
							//explosive weapons need special paths
							//after weapon passes initial ship point, it should hit random spot on ship model to make it look better
							float randomVariationForward = Random.Range(0.2f, 0.5f);
							float randomVariationRight = Random.Range(-0.8f, 0.8f);
							float randomVariationUp = Random.Range(-1.2f, 1.2f);
							Vector3 midPosition = spawn.transform.position + translateVector;
							midPosition += spawn.transform.forward * randomVariationForward;

							// midPosition is the requested spawn position plus a forward offset,
							// so its height differs from the projectile's only when the spawn
							// point's forward axis tilts vertically, provided the projectile sits
							// where it was requested. In that case the shot takes a curved
							// two-point path. A level shot flies straight to the hit spot.
							if (midPosition.y != prefabWeapon.transform.position.y)
							{
								midPosition += spawn.transform.right * randomVariationRight;
								midPosition += spawn.transform.up * randomVariationUp;
								Vector3[] path = new Vector3[] { midPosition, randomHitSpot };
								tweenArgs.Add("path", path);
							}
							else
							{
								tweenArgs.Add("position", randomHitSpot);
							}
						}
						else
						{
							tweenArgs.Add("position", randomHitSpot);
						}

						ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
						if (projectileScript != null)
						{
							projectileScript.ResetProjectile();
							projectileScript.fxExplosionName = weapon.prefabExplosion;
							projectileScript.ignoreShield = ignoreShield;
							projectileScript.movingGameObject = prefabWeapon;
							projectileScript.targetShip = t;
							projectileScript.IsTargetingSpecificShip = true;

							// If the shot ignores the shield, it keeps the weapon's own explosion
							// sound. Otherwise it uses the shield impact sound for its damage
							// type, and explosive shots switch their FX to the shockwave
							// explosion.
							if (ignoreShield)
							{
								projectileScript.sfxExplosionName = weapon.sfxExplosion;
							}
							else
							{
								projectileScript.sfxExplosionName = CombatUtil.GetShieldImpactSFX((int)type);
								if (type == Weapon.DamageType.Explosive)
								{
									projectileScript.fxExplosionName = "fx_MissileShockwaveExplosion";
								}
							}
						}
						
						iTween.MoveTo(prefabWeapon, tweenArgs);
					}
				}

				// Volleys are spaced in the same way as in GenerateWeaponFire.
				if (totalShot > 1)
				{
					delay = delayBetweenShots;
					if (delay > 0.0f && w < totalShot-1)
					{
						while (elapsedTime < delay)
						{
							elapsedTime += Time.deltaTime;
							yield return null;
						}
					}
				}
			}

			// This last wait of travelTime lets the final volley's projectiles reach the target
			// before the coroutine ends.
			elapsedTime = 0.0f;
			while (elapsedTime < travelTime)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		}

		#endregion Animations and Effects

		private void ProcessTurnEnd()
		{

		}

		/// <summary>
		/// The first pass marks ships whose hp is exactly zero, and that are still active, as
		/// deactivated, once each. The second pass looks for any ship with hp above zero on each
		/// side. The battle moves to "awaiting_end" when either side has none, and this includes
		/// both sides being wiped out in the same turn.
		/// </summary>
		private void CheckForDeadShips()
		{
			for (int e = 0; e < totalCount; e++)
			{
				if (chars[e] == null)
				{
					continue;
				}

				if (chars[e].hp == 0.0f && !chars[e].deactivated && chars[e].go.activeInHierarchy)
				{	
					chars[e].deactivated = true;
				}
			}

			bool pHasAlive = false;
			bool eHasAlive = false;
			// A null side array leaves its flag false, so that side counts as having no living
			// ship.
			if (leftChars != null)
			{
				for (int i = 0; i < playerCount; i++)
				{
					ShipCombat c = leftChars[i];
					if (c == null)
					{
						continue;
					}

					if (c.hp > 0.0f)
					{
						pHasAlive = true;
						break;
					}
				}
			}
			if (rightChars != null)
			{
				for (int i = 0; i < enemyCount; i++)
				{
					ShipCombat c = rightChars[i];
					if (c == null)
					{
						continue;
					}

					if (c.hp > 0.0f)
					{
						eHasAlive = true;
						break;
					}
				}
			}

			if (!pHasAlive || !eHasAlive)
			{
				game_state = "awaiting_end";
			}
		}
		
		/// <summary>
		/// Stops tweens and returns every ship to its stored origin and rotation. A team ship that
		/// is still warping in is placed 10 units behind its origin. That offset uses the ship's
		/// forward axis before its rotation is restored, so it follows the ship's current facing.
		/// </summary>
		private void ResetAllShipPositions()
		{
			for (int i = 0; i < totalCount; i++)
			{
				if (chars[i] == null)
				{
					continue;
				}
				
				ShipCombat c = chars[i];

				if (c.isTeam() && c.isWarpingIn)
				{
					iTween.Stop(c.go);
					c.go.transform.position = c.originPosition + (c.go.transform.forward * -10.0f);
					c.go.transform.rotation = c.originRotation;
				}
				else
				{
					iTween.Stop(c.go);
					c.go.transform.position = c.originPosition;
					c.go.transform.rotation = c.originRotation;
				}

				ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
				if (script != null)
				{
					script.ResetTurrets();
				}

				// Uses the same zero-hp deactivation rule as CheckForDeadShips.
				if (c.hp == 0.0f && !c.deactivated && c.go.activeInHierarchy)
				{
					c.deactivated = true;
				}
			}
		}

		#region Camera Controls

		/// <summary>
		/// Snaps the camera at once. Setting interuptResetCameraCouroutine makes a running
		/// ResetCameraPositionCouroutine exit on its next frame, so it cannot pull the camera away
		/// from the default afterwards.
		/// </summary>
		public void ResetCameraPosition()
		{
			if (cameraFollowScript != null)
			{
				cameraFollowScript.target = null;
			}

			interuptResetCameraCouroutine = true;
			iTween.Stop(Camera.main.gameObject);
			Camera.main.transform.position = defaultCamPos;
			Camera.main.transform.rotation = defaultCamRotation;
			Camera.main.fieldOfView = defaultFov;
		}

		public bool CanMoveCamera()
		{
			if (isAwaitingBasicAtkCutscene || isAwaitingSpecialAtkCutscene)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Does nothing while a basic or special attack cutscene is awaited. Otherwise it clears
		/// the interrupt flag before starting the coroutine, because a flag left set would make the
		/// coroutine exit at once.
		/// </summary>
		public void StartResetCameraCouroutine()
		{
			if(!CanMoveCamera())
			{
				return;
			}

			interuptResetCameraCouroutine = false;
			StartCoroutine(ResetCameraPositionCouroutine());
		}
		
		/// <summary>
		/// t grows by 2 per second, so the move takes 0.5 s of scaled time, and the rotation is
		/// left as it is. The field of view is rounded each frame with Mathf.Round, which rounds
		/// halves to even: startFov 45 and endFov 60 at t 0.5 give 52.5, which becomes 52.
		/// </summary>
		IEnumerator ResetCameraPositionCouroutine()
		{
			float t = 0.0f;
			Vector3 startPosition = Camera.main.transform.position;
			Vector3 endPosition = defaultCamPos;
			float startFov = Camera.main.fieldOfView;
			float endFov = defaultFov;
		
			while (t < 1.0f)
			{
				if(interuptResetCameraCouroutine)
				{
					yield break;
				}

				t += Time.deltaTime * 2.0f;
				if (t > 1.0f)
				{
					t = 1.0f;
				}
				Camera.main.fieldOfView = Mathf.Round(Mathf.Lerp(startFov, endFov, t));
				Camera.main.transform.position = Vector3.Lerp(startPosition, endPosition, t);
				yield return null;
			}
		}
		
		/// <summary>
		/// Moves the camera only along x, by a random amount up to 0.2. The damper stays at 1 for
		/// the first 75% of the 0.3 s and then falls linearly to 0: at 87.5% it gives 4 * 0.875 - 3
		/// = 0.5, so damper is 0.5. The position recorded at the start is restored at the end,
		/// which overrides any other camera move made during the shake.
		/// </summary>
		IEnumerator Shake()
		{
			float duration = 0.3f;
			float magnitude = 0.2f;
		  
			float elapsed = 0.0f;
		 
			Vector3 originalCamPos = Camera.main.transform.position;

			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				
				float percentComplete = elapsed / duration;         
				float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
				
				// map value to [-1, 1]
				float x = Random.value * 2.0f - 1.0f;
				x *= magnitude * damper;
				
				Camera.main.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y, originalCamPos.z);
				
				yield return null;
			}
			
			Camera.main.transform.position = originalCamPos;
		}
		
		#endregion Camera Controls

		/// <summary>
		/// Creates a status panel under shipStatusPanel and loads the crew icon in a separate
		/// coroutine. The bars and UI references are stored on the ship only when the panel has its
		/// script.
		/// </summary>
		private void CreateStatusPanel(ShipCombat target)
		{
			string uiImage = target.mainCrew == null ? "Thumb/crew_none" : target.mainCrew.iconNameThumb;

			GameObject gui = Instantiate(Resources.Load("GUI/CombatShipStatusUnity")) as GameObject;
			// SetParent keeps the world position by default, so the scale is set back to 1
			// afterwards.
			gui.transform.SetParent(shipStatusPanel.transform);
			gui.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			CombatShipStatusUnityUIScript script = gui.GetComponentInChildren<CombatShipStatusUnityUIScript>();
			if (script != null)
			{
				StartCoroutine(Utils.SetTextureAssetBundle(uiImage, script.CrewImg, Utils.TextureType.Crew, true));
				script.SetupTeam(target.isTeam());
				script.UpArrow.SetActive(false);
				script.DownArrow.SetActive(false);

				// A ship with no shield gets a maximum of 1, which keeps the slider from having a
				// zero range. The hp bar starts full at hpMax, not at the ship's current hp.
				if (target.shieldHpMax <= 0.0f)
				{
					script.ShieldBar.maxValue = 1.0f;
				}
				else
				{
					script.ShieldBar.maxValue = target.shieldHpMax;
				}
				script.ShieldBar.value = target.shieldHp;
				script.HpBar.maxValue = target.hpMax;
				script.HpBar.value = target.hpMax;
				script.ActionBar.maxValue = target.currentMaxAction;
				script.ActionBar.value = 0.0f;

				script.CrewDialogue.SetActive(false);

				target.statusPanel = gui;
				target.shipStatusScript = script;
				target.hpBar = script.HpBar;
				target.shieldBar = script.ShieldBar;
				target.actionBar = script.ActionBar;

				script.ship = target.go;
			}
		}

		/// <summary>
		/// hasEndCombatTriggered is set before the guard, so repeated calls still set it, but only
		/// the first call runs the end sequence. The steps run in this order: hide the UI, restore
		/// Time.timeScale, set the state to "end", work out the hp left, then either finish a
		/// tutorial or post to the server.
		/// </summary>
		private void EndCombat()
		{
			hasEndCombatTriggered = true;

			if (game_state == "end" || game_state == "end_display")
			{
				return;
			}

			ShowHpPanel(false);
			ShowLoadingAnimation(true);
			Time.timeScale = 1f;

			ShowAttackIndicator(false, true);
			ShowAttackIndicator(false, false);

			game_state = "end";

			CombatUIUtil.current.CalculateHpLeft();

			// Tutorials skip the server and pass a fixed winning result straight to ResCombatEnd.
			// The first tutorial then restarts the dialogue.
			if(isCombatTutorial)
			{
				string callBackString = "{\"Rating\":\"3\",\"IsWin\":\"true\",\"XpGain\":\"0\",\"CreditsGain\":\"0\",\"Loot\":{},\"LootSkills\":[],\"NewStage\":[],\"NewArea\":[],\"VisibleStages\":[],\"IsSpecial\":\"true\",\"IsNoDeath\":\"true\",\"IsUnscathed\":\"true\"}";
				ResCombatEnd(callBackString);
				DialogueManager.StopConversation();
				DialogueManager.StartConversation("CombatTutorial7");
				cep.enemyName.text = LocalizationPackage.Language.Get("ENEMY_FLEET", "General");
				return;
			}
			else if (isCombatTutorial2)
			{
				TutorialController.UpdateTutorialProgress(7);
				string callBackString = "{\"Rating\":\"3\",\"IsWin\":\"true\",\"XpGain\":\"0\",\"CreditsGain\":\"0\",\"Loot\":{},\"LootSkills\":[],\"NewStage\":[],\"NewArea\":[],\"VisibleStages\":[],\"IsSpecial\":\"true\",\"IsNoDeath\":\"true\",\"IsUnscathed\":\"true\"}";
				// The state is set before ResCombatEnd, so that BackToMainMenu later loads
				// "explore_combined".
				CombatState.state = "combatTutorial2";
				ResCombatEnd(callBackString);
				cep.enemyName.text = LocalizationPackage.Language.Get("ENEMY_FLEET", "General");
				return;
			}

			WWWForm param = new WWWForm();
			param.AddField("combatDetails", GetShipHpLeft());
			param.AddField("key", CombatState.key);
			param.AddField("isSpecial", CombatState.isEndSpecial ? "1" : "0");

			// The delegate is declared first so the lambda can capture its own variable. It is
			// then passed to CreatePost as the retry action, which lets the server helper run the
			// same post again.
			System.Action callServerWithRetryFunc = null;

			string apiCall = string.Empty;
			string errorType = string.Empty;

			if (CombatState.state == "explore")
			{
				apiCall = "explore/end2";
				errorType = "Error End Exploration";
			}
			else if (CombatState.state == "pvp")
			{
				apiCall = "pvp/end3";
				errorType = "Error End PvP";
			}

			callServerWithRetryFunc = delegate() {
				BgServer.CreatePost(apiCall, param, null, true, callServerWithRetryFunc).Subscribe(x => {
					ResCombatEnd(x);
				}, ex => {
					BgServer.ErrorResponse(ex, errorType, true);
					ShowLoadingAnimation(false);
					BackToMainMenu();
				});
			};
			callServerWithRetryFunc();
		}

		/// <summary>
		/// Builds a JSON object that maps each player ship's id, as a string, to its hpLeft. For
		/// example, ids 12 and 15 with 350 and 0 give the fields "12": 350 and "15": 0.
		/// </summary>
		private string GetShipHpLeft()
		{
			JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);

			for (int i = 0; i < playerCount; i++)
			{
				ShipCombat c = leftChars[i];
				obj.AddField(c.id.ToString(), c.hpLeft);
			}

			return obj.ToString();
		}

		/// <summary>
		/// The state becomes "end_display" and the backup is cleared before the response is
		/// checked, so both happen on success and on failure.
		/// </summary>
		private void ResCombatEnd(string res)
		{
			game_state = "end_display";
			
			CombatBackup.Clear();

			//hide/show loading sequence only after play has confirmed that they have ended combat.
			SimpleJSON.JSONNode json = BgServer.HasError(res);
			// A failed response hides the loading and leaves the battle the way BackToMainMenu goes,
			// as the error callback in EndCombat does.
			if(json == null)
			{
				ShowLoadingAnimation(false);
				BackToMainMenu();
				return;
			}

			ShowLoadingAnimation(false);
			cep.DisplayEndCombat(json);
		}

		public void DisplayLoot()
		{
			Utils.ShowCanvasGroup(cep.panelLoot);
		}
		
		public void DisplayEndSummary()
		{
			Utils.HideCanvasGroup(cep.panelLoot);
			Utils.HideCanvasGroup(cep.panelPlayer);
			Utils.ShowCanvasGroup(cep.panelSummary);
			cep.shareResultsButton.gameObject.SetActive(true);

			combatEndState = "summary";
		}

		/// <summary>
		/// A scene override is used once: it is cleared before its scene is loaded. Otherwise
		/// explore and the second tutorial return to "explore_combined", and every other state goes
		/// to "main_menu".
		/// </summary>
		public void BackToMainMenu()
		{
			CombatBackup.Clear();

			if(game_state == "end" || game_state == "end_display")
			{
				Utils.HideCanvasGroup(endPanel);
				endPanel.gameObject.SetActive(false);
			}

			Time.timeScale = 1f;

			if (CombatState.returnSceneOverride != null && CombatState.returnSceneOverride != string.Empty)
			{
				string tmpScene = CombatState.returnSceneOverride;
				CombatState.returnSceneOverride = string.Empty;
				SceneLoaderController.CallSceneLoader(tmpScene, string.Empty, true);
			}
			else if (CombatState.state == "explore" || CombatState.state == "combatTutorial2")
			{
				SceneLoaderController.CallSceneLoader("explore_combined", string.Empty, true);
			}
			else
			{
				SceneLoaderController.CallSceneLoader("main_menu", string.Empty, true);
			}
		}

		/// <summary>
		/// Time.deltaTime here returns the fixed timestep. The player's indicator is shown again
		/// when a command is awaited and the active ship's queued action type is 1. Both indicators
		/// scroll their texture by 0.5 per second and share attackIndicatorAnimationOffset as a
		/// temporary value.
		/// </summary>
		private void FixedUpdate()
		{
			if (Application.loadedLevelName != "combat2")
			{
				return;
			}
			
			if (attackIndicator != null)
			{
				if (!attackIndicator.activeInHierarchy && isAwaitingPlayerCommand && chars[char_active] != null &&
					chars[char_active].currentQueuedActionType == 1)
				{
					attackIndicator.SetActive(true);
				}

				if (attackIndicator.activeInHierarchy && lr != null)
				{
					attackIndicatorAnimationOffset = lr.material.mainTextureOffset.x;
					attackIndicatorAnimationOffset -= 0.5f * Time.deltaTime;
					lr.material.mainTextureOffset = new Vector2(attackIndicatorAnimationOffset, lr.material.mainTextureOffset.y);
				}
			}

			if (attackIndicatorEnemy != null)
			{
				if (attackIndicatorEnemy.activeInHierarchy && lrEnemy != null)
				{
					attackIndicatorAnimationOffset = lrEnemy.material.mainTextureOffset.x;
					attackIndicatorAnimationOffset -= 0.5f * Time.deltaTime;
					lrEnemy.material.mainTextureOffset = new Vector2(attackIndicatorAnimationOffset, lrEnemy.material.mainTextureOffset.y);
				}
			}

			ProcessCombatLoop();
		}

		void Update()
		{
			// Check if we are in the correct scene. If not, don't process.
			if (Application.loadedLevelName != "combat2")
			{
				return;
			}

			// Escape first closes an open skill effect panel, and only when none is open does it
			// ask to leave the battle. The return skips the loading check for that frame.
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				if (SkillEffectPanel != null && SkillEffectPanel.activeInHierarchy)
				{
					SkillEffectPanel.SetActive(false);
				}
				else
				{
					ConfirmExitCombat();
				}
				return;
			}

			// Stage 2 runs InitCombat and then InitPools a single time, because the stage is set
			// back to 0 first.
			if (sceneLoadingStage == 2)
			{
				sceneLoadingStage = 0;
				SceneLoaderController.HideLoaderProgress();
				InitCombat();
				InitPools();
			}
		}

		/// <summary>
		/// For each enemy that is a valid target, both arrows are hidden and then at most one is
		/// shown: the down arrow for Ineffective, the up arrow for Effective, and neither for any
		/// other result.
		/// </summary>
		void ShowEnemyShipArrows(int dmgType)
		{
			CombatShipStatusUnityUIScript script;
			ShipCombat s;
			for (int c = 0; c < rightChars.Length; c++)
			{
				s = rightChars[c];

				if (!IsValidTarget(s)) // No work if enemy is dead
				{
					continue;
				}

				script = s.shipStatusScript;

				if (script != null && script.UpArrow != null && script.DownArrow != null)
				{
					int result = CombatUtil.CalculateDamageTypeEffectiveness(dmgType, s);

					script.UpArrow.SetActive(false);
					script.DownArrow.SetActive(false);
					switch ((CombatUtil.DamageEffectiveness)result)
					{
					case CombatUtil.DamageEffectiveness.Ineffective: script.DownArrow.SetActive(true); break;
					case CombatUtil.DamageEffectiveness.Effective: script.UpArrow.SetActive(true); break;
					}
				}
			}
		}

		void HideEnemyShipArrows()
		{
			ShipCombat s;

			// No need to hide player ship arrows.
			for (int c = 0; c < rightChars.Length; c++)
			{
				s = rightChars[c];

				if (!IsValidTarget(s))
				{
					continue;
				}

				if (s.shipStatusScript != null)
				{
					if (s.shipStatusScript.UpArrow != null)
					{
						s.shipStatusScript.UpArrow.SetActive(false);
					}
					if (s.shipStatusScript.DownArrow != null)
					{
						s.shipStatusScript.DownArrow.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// The GridInfo on the selected object chooses the left or right formation grid by isTeam,
		/// and the ship at its row and column is listed only if it is a valid target.
		/// </summary>
		public void DisplaySkillEffects(GameObject go)
		{
			GridInfo grid = go.GetComponentInChildren<GridInfo>();
			if (grid != null)
			{
				ShipCombat[,] formationGrid = grid.isTeam ? leftFormationGrid : rightFormationGrid;

				if (IsValidTarget(formationGrid[grid.row, grid.col]))
				{
					ListSkillEffectsAffectingShip(formationGrid[grid.row, grid.col]);
				}
			}
		}
	}
