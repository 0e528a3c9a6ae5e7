/*
 * Builds the visual playback for combat actions: damage labels, weapon fire, camera moves relative
 * to a ship, ships lifted into cinematic positions, and the emergency repair and Ruby Ray
 * specials. The Process methods change game state right away (hull, shield, explosion flags) and
 * only queue coroutines, in the start-turn, action and post-action collections of the
 * ActionSeqData, to show those results later. Bar updates get deltas measured from the ship state
 * before and after each change. Both Process methods hook ResetAllShipPositions and
 * ResetCameraPosition to the action collection's onComplete, which undoes the cinematic offsets
 * and camera moves their queued steps make.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Svelto.Tasks;

using static Utils;

public partial class Combat2 : MonoBehaviour
{
    /// <summary>
    /// Wraps UpdateDisplayDamage as an IEnumerator so it can sit in a task collection; the label
    /// changes on the first step and the coroutine then ends.
    /// </summary>
    public IEnumerator UpdateDisplayDamageCoroutine(int index, float damage, string extraInfo = "",
        Color32? topColor = null, Color32? bottomColor = null,
        Color32? topColorExtra = null, Color32? bottomColorExtra = null) {
        UpdateDisplayDamage(index, damage, extraInfo, topColor, bottomColor, topColorExtra, bottomColorExtra);
        yield break;
    }

    /// <summary>
    /// Returns silently if the panel, the array, the indexed entry or its DamageInfoUnityUIScript
    /// is missing, so an out-of-range index is ignored rather than thrown.
    /// </summary>
    public void UpdateDisplayDamage(int index, float damage, string extraInfo = "",
		Color32? topColor = null, Color32? bottomColor = null,
		Color32? topColorExtra = null, Color32? bottomColorExtra = null) {
		if (damageInfoPanel == null) {
			return;
		}
		if (allDamageInfoArray == null) {
			return;
		}
		if (index < 0 || index >= allDamageInfoArray.Length || allDamageInfoArray[index] == null) {
			return;
		}
		DamageInfoUnityUIScript damageInfo = allDamageInfoArray[index].GetComponent<DamageInfoUnityUIScript>();
		if (damageInfo == null) {
			return;
		}
		if (damageInfo.damageLabel != null) {
			// A null colour falls back to PopupTextColorWhite; the same rule applies to both
			// gradient vertices below.
			damageInfo.damageLabel.color = (topColor == null) ? PopupTextColorWhite : (Color32)topColor;
			// "N0" rounds to a whole number with group separators for the current culture, e.g.
			// 1234.6 becomes "1,235" in en-US.
			damageInfo.damageLabel.text = damage.ToString("N0");
			// The extra label sits inside the main-label check, so it is only updated when
			// damageLabel exists.
			if (damageInfo.extraInfoLabel != null) {
				Gradient g = damageInfo.extraInfoLabel.gameObject.GetComponent<Gradient>();
				if (g != null) {
					g.vertex1 = (topColorExtra == null) ? PopupTextColorWhite : (Color32)topColorExtra;
					g.vertex2 = (bottomColorExtra == null) ? PopupTextColorWhite : (Color32)bottomColorExtra;
				}
				damageInfo.extraInfoLabel.text = extraInfo;
			}
		}
	}

    #region Combat Animations

    #region General Methods

    /// <summary>
    /// Waits 0.2s, fires totalShot volleys from up to eight spawn points, waits for the projectiles
    /// to land, then runs seq and starts the bar updates. t is used without a null check and must
    /// be non-null.
    /// </summary>
    IEnumerator GenerateWeaponFireQuick(ShipCombat c, ShipCombat t, Weapon weapon,
										bool ignoreShield, int shieldDmg = 0, int shipDmg = 0,
										SerialTaskCollection seq = null) {
        if (c == null) {
            yield break;
        }
		ShipPrefabScript activeShipPrefabScript = c.go.GetComponentInChildren<ShipPrefabScript>();
		if (activeShipPrefabScript == null) {
			yield break;
		}

        // implementing delay

		float elapsedTime = 0f;
		float delay = 0.2f;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
        
        GameObject[] weaponSpawnLocationList = null;
		// Damage type 3 wins over density; a density other than Heavy or Light leaves the list
		// null, and the coroutine then ends without firing.
		if (weapon.damageType == 3) {
			weaponSpawnLocationList = activeShipPrefabScript.ExplosiveWeaponSpawnLocation;
		} else if (weapon.density == (int)Weapon.Density.Heavy) {
			weaponSpawnLocationList = activeShipPrefabScript.PhysicalWeaponSpawnLocation;
		} else if (weapon.density == (int)Weapon.Density.Light) {
			weaponSpawnLocationList = activeShipPrefabScript.EnergyWeaponSpawnLocation;
		}
		if (weaponSpawnLocationList == null || weaponSpawnLocationList.Length == 0) {
			yield break;
		}

		int maxFiringPosition = 8;
		int i = 0, j = 0;
		int loopLimit = maxFiringPosition;
		int totalShot = weapon.totalShot;
		float distance = Vector3.Distance(c.go.transform.position, t.go.transform.position);
		// Flight time scales linearly with distance, e.g. weapon.travelTime 1 over a distance of 2
		// × WEAPON_TRAVEL_DISTANCE gives 2 seconds.
		float travelTime = (weapon.travelTime / WEAPON_TRAVEL_DISTANCE) * distance;
        float delayBetweenShots = weapon.delayTime;
		string prefabOnShootName = string.Empty;
		string prefabWeaponName = string.Empty;
		string prefabSoundName = string.Empty;
		
		// The "FX/"-prefixed names only act as non-empty flags; GetFxObject below receives the
		// bare weapon names.
		if (weapon.prefabOnshoot != null && weapon.prefabOnshoot != string.Empty) {
			prefabOnShootName = "FX/" + weapon.prefabOnshoot;
		}

		if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty) {
			prefabWeaponName = "FX/" + weapon.prefabWeapon;
		}

		if (weapon.sfxWeapon != null && weapon.sfxWeapon != string.Empty) {
			prefabSoundName = weapon.sfxWeapon;
		}
		
		for (i = 0; i < totalShot; i++) {
			elapsedTime = 0f;
			GameObject prefabOnShoot = null;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			// Caps the spawn points per volley at maxFiringPosition (8), even if the prefab lists
			// more.
			loopLimit = Mathf.Min(weaponSpawnLocationList.Length, maxFiringPosition);
			for (j = 0; j < loopLimit; j++) {    
                GameObject go = weaponSpawnLocationList[j];
				if (go == null) {
					continue;
                }
                if (prefabOnShootName != string.Empty) {
					try {
                        prefabOnShoot = CombatUIUtil.current.GetFxObject(weapon.prefabOnshoot, go.transform.position, go.transform.rotation, 3f);
                        prefabOnShoot.SetActive(true);
					}
					catch (Exception e) {
						Debug.LogWarning("Unable to Instantiate " + prefabOnShoot);
						if (e != null) {
							Debug.LogError(e.ToString());
						}
					}
				}

				if (prefabWeaponName != string.Empty) {
					try {
                        // The pooled projectile lives one second longer than its flight. If the
                        // lookup throws, a cannon projectile is loaded from Resources instead.
                        prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, go.transform.position, go.transform.rotation, travelTime+1f);
					}
					catch (Exception e) {
						Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
						if (e != null) {
							Debug.LogError(e.ToString());
						}
                        prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), go.transform.position, go.transform.rotation) as GameObject;
					}
					
					prefabWeapon.SetActive(true);
					tweenArgs = new Hashtable();
					tweenArgs.Add ("easeType", "linear");
					tweenArgs.Add ("time", travelTime);
					tweenArgs.Add ("orientToPath", true);

					// Explosive shots pass a midpoint 1.5 units ahead of the muzzle and a quarter
					// of the distance toward the target. Others fly straight, with smaller random
					// scatter (0.1 against 0.2).
					if (weapon.damageType == 3) {
                        Vector3 midPosition = go.transform.position;
                        midPosition += go.transform.forward * 1.5f;
                        midPosition += (t.go.transform.position - c.go.transform.position).normalized * (distance * 0.25f);
						Vector3[] path = new Vector3[2] {
							midPosition,
							t.go.transform.position + UnityEngine.Random.insideUnitSphere * 0.2f };
						tweenArgs.Add ("path", path);
					} else {
						tweenArgs.Add ("position", t.go.transform.position + UnityEngine.Random.insideUnitSphere * 0.1f);
					}

					iTween.MoveTo(prefabWeapon, tweenArgs);
					// The projectile script gets the target, shield handling and impact FX.
					// Against shields it plays the damage type's shield-impact sound, and
					// explosives switch to the shockwave explosion.
					ProjectilePrefabScript tempPrefabScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
					if (tempPrefabScript != null) {
						tempPrefabScript.ResetProjectile();
						tempPrefabScript.fxExplosionName = weapon.prefabExplosion;
						tempPrefabScript.ignoreShield = ignoreShield;
						tempPrefabScript.movingGameObject = prefabWeapon;
						tempPrefabScript.targetShip = t;
						tempPrefabScript.IsTargetingSpecificShip = true;

						if (ignoreShield) {
							tempPrefabScript.sfxExplosionName = weapon.sfxExplosion;
						} else {
							tempPrefabScript.sfxExplosionName = CombatUtil.GetShieldImpactSFX(weapon.damageType);
							if (weapon.damageType == 3) {
                                tempPrefabScript.fxExplosionName = "fx_MissileShockwaveExplosion";
							}
						}
					}
				}
			}
				
				
			// The weapon sound plays once per volley, not once per spawn point.
			if (prefabSoundName != string.Empty) {
				AudioManager.current.play_sfx(prefabSoundName);
			}

            // Pauses between volleys but not after the last one, e.g. totalShot 3 with delayTime
            // 0.1 waits 0.1s twice. elapsedTime was reset at the top of the volley.
            if (totalShot > 1) {
				delay = delayBetweenShots;
				
				if (delay > 0f && i < totalShot-1) {
					while (elapsedTime < delay) {
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}

		// Waits one flight time after the last volley so the bars change near impact, stopping
		// early if combat has ended.
		elapsedTime = 0f;
		delay = travelTime;
		while (elapsedTime < delay) {
			if (IsCombatEnded()) {
				break;
			}
			elapsedTime += Time.deltaTime;
			yield return null;
		}
        
        // seq runs only after the flight wait. The bar coroutines are started, not awaited, so
        // this coroutine ends while they animate.
        if (seq != null && seq.registeredTasks > 0) {
            TaskRunner.Instance.Run(seq);
        }

		if (shieldDmg > 0) {
			StartCoroutine(UpdateShieldBar(t, shieldDmg));
		}
				
		if (shipDmg > 0) {
			StartCoroutine(UpdateHPBar(t, shipDmg));
		}
	}

	/// <summary>
	/// Three presets in ship-local offsets, turned into world positions by
	/// ConvertCameraSequenceVector. With minDuration 0, PlayCameraSequence ends at once while the
	/// tween runs its full duration.
	/// </summary>
	void InitCameraSequences() {
		receiveDmgCamSeqGeneral = new CameraSequence();
		receiveDmgCamSeqGeneral.cameraStartPosition = new Vector3(3, 0.7f, 0.2f);
		receiveDmgCamSeqGeneral.cameraLookAtPosition = new Vector3(0, 0, 0);
		receiveDmgCamSeqGeneral.alwaysLookAt = true;
		receiveDmgCamSeqGeneral.isUsingPath = false;
		receiveDmgCamSeqGeneral.cameraEndPosition = new Vector3(3, 0.7f, -0.2f);
		receiveDmgCamSeqGeneral.duration = 4f;
		receiveDmgCamSeqGeneral.minDuration = 0f;

		receiveDmgCamSeqBattleship = new CameraSequence();
		receiveDmgCamSeqBattleship.cameraStartPosition = new Vector3(4f, 0.7f, 0f);
		receiveDmgCamSeqBattleship.cameraLookAtPosition = new Vector3(-1.9f, 0.2f, 1.6f);
		receiveDmgCamSeqBattleship.alwaysLookAt = true;
		receiveDmgCamSeqBattleship.isUsingPath = false;
		receiveDmgCamSeqBattleship.cameraEndPosition = new Vector3(3.2f, 0.5f, -1.5f);
        receiveDmgCamSeqBattleship.duration = 7f;
        receiveDmgCamSeqBattleship.minDuration = 0f;
		
		receiveDmgCamSeqCorvette = new CameraSequence();
		receiveDmgCamSeqCorvette.cameraStartPosition = new Vector3(2f, 0.2f, 3f);
		receiveDmgCamSeqCorvette.cameraLookAtPosition = new Vector3(0f, 0f, 0.1f);
		receiveDmgCamSeqCorvette.alwaysLookAt = true;
		receiveDmgCamSeqCorvette.isUsingPath = false;
		receiveDmgCamSeqCorvette.cameraEndPosition = new Vector3(3f, 0.2f, -3f);
		receiveDmgCamSeqCorvette.duration = 4f;
		receiveDmgCamSeqCorvette.minDuration = 0f;
	}
	
	/// <summary>
	/// Stops any camera tween, snaps the camera to the start point facing the look-at point, then
	/// tweens to the end point. The coroutine lasts only minDuration; the tween keeps running for
	/// duration on its own.
	/// </summary>
	IEnumerator PlayCameraSequence(ShipCombat c, CameraSequence seq) {
		if (c == null || seq == null) {
			yield break;
		}
		iTween.Stop(Camera.main.gameObject);
		float elapsedTime = 0f;
		Camera.main.transform.position = ConvertCameraSequenceVector(c, seq.cameraStartPosition);
		Camera.main.transform.LookAt(ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		if (seq.isUsingPath && seq.listOfWayPoints != null && seq.listOfWayPoints.Length > 0) {
            int i = 0;
            // One slot more than the waypoints, so the end position is always the last point of
            // the path.
            Vector3[] path = new Vector3[seq.listOfWayPoints.Length + 1];
            for(i = 0; i < seq.listOfWayPoints.Length; ++i)
                path[i] = ConvertCameraSequenceVector(c, seq.listOfWayPoints[i]);
            path[i] = ConvertCameraSequenceVector(c, seq.cameraEndPosition);

			tweenArgs.Add ("path", path);
		} else {
			tweenArgs.Add ("position", ConvertCameraSequenceVector(c, seq.cameraEndPosition));
		}
		if (seq.alwaysLookAt) {
			// The look target is a world point computed once here, so the camera keeps facing
			// where that offset was when the sequence started.
			tweenArgs.Add("looktarget", ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));
			tweenArgs.Add("looktime", 0.1f);
		}
		tweenArgs.Add("time", seq.duration);
		iTween.MoveTo(Camera.main.gameObject, tweenArgs);
		while (elapsedTime < seq.minDuration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Yields nothing and ends on its first step; the conversion is done by the synchronous
	/// overload below.
	/// </summary>
	IEnumerator ConvertCameraSequenceVectorCoroutine(ShipCombat c, Vector3 seqVector) {
		yield break;
	}
	/// <summary>
	/// Offsets are along the ship's own right, up and forward axes, with x mirrored for non-team
	/// ships. e.g. (3, 0.7, 0.2) puts an enemy's camera 3 units along its -right axis. c must be
	/// non-null.
	/// </summary>
	Vector3 ConvertCameraSequenceVector(ShipCombat c, Vector3 seqVector) {
		Vector3 targetPosition = c.go.transform.position;
		int directionModifier = c.isTeam() ? 1 : -1;
		targetPosition += c.go.transform.right * seqVector.x * directionModifier;
		targetPosition += c.go.transform.up * seqVector.y;
		targetPosition += c.go.transform.forward * seqVector.z;
		return targetPosition;
	}
	
	/// <summary>
	/// Hides the ship's HP panel and moves it vertically by charId × WEAPON_TRAVEL_DISTANCE + 40:
	/// up for the active ship, down otherwise (charId 0 gives +40 or -40). The offset adds to the
	/// current position, so each call moves the ship again.
	/// </summary>
	void PositionShipForCinematic(ShipCombat c, bool isActiveShip = true) {
		if (c == null) {
			return;
		}
		ShowSingleHpPanel(c, false);
		float middleRowPosition = 40;
		float formationRowOffset = WEAPON_TRAVEL_DISTANCE;
		float amtMove = c.charId * formationRowOffset + middleRowPosition;
		if (!isActiveShip) {
			amtMove = -amtMove;
		}
		c.go.transform.position += new Vector3 (0, amtMove, 0);
	}
	
	/// <summary>
	/// Coroutine form, so the move happens when the queued step runs instead of when the sequence
	/// is built.
	/// </summary>
	IEnumerator PositionShipForCinematicCoroutine(ShipCombat c, bool isActiveShip = true) {
		PositionShipForCinematic(c, isActiveShip);
		yield break;
	}
	
	#endregion General Methods
	
	#region RepairAttacks
	/// <summary>
	/// Queues the beam and camera move in the given collection but moves the ships immediately.
	/// Targeting itself only hides the attack indicator.
	/// </summary>
	void EmergencyRepairStart(ParallelTaskCollection allAttackerSeq, ShipCombat c, ShipCombat t, bool isSelf) {
		if (!isSelf) {
			allAttackerSeq.Add(HardcodedHealingBeam(c));
			CameraSequence seq = new CameraSequence();
			seq.cameraStartPosition = new Vector3(1, 0.5f, 3);
			seq.cameraLookAtPosition = new Vector3(0, 0, 0);
			seq.alwaysLookAt = true;
			seq.isUsingPath = false;
			seq.cameraEndPosition = new Vector3(1, 0.5f, 2);
			seq.duration = 2.5f;
			seq.minDuration = 2f;
			allAttackerSeq.Add(PlayCameraSequence(c, seq));
			AnimateAttackIndicator(c, t);
			PositionShipForCinematic(t, false);
		} else {
			ShowAttackIndicator(false, c.isTeam());
		}
		PositionShipForCinematic(c);
	}

    /// <summary>
    /// The beam hit and a 0.5s pause run in order, alongside the camera move onto the target.
    /// </summary>
    void EmergencyRepairDef(ParallelTaskCollection seq, ShipCombat c, ShipCombat t, bool isSelf, bool isTeam) {
        ParallelTaskCollection pTask = new ParallelTaskCollection();
        SerialTaskCollection sTask = new SerialTaskCollection();
        sTask.Add(HardcodedHealingBeamHitTarget(t, isSelf));
        sTask.Add(DelayCoroutine(0.5f));
        pTask.Add(CameraOnReceiveDamage(t, isTeam));
        pTask.Add(sTask);
        seq.Add(pTask);
    }

	/// <summary>
	/// Falls back to GetSingleTargetLeastHp(!c.isTeam()) when the current target is invalid, and
	/// does nothing if that fails too. Heal amounts depend on the special's id; any other id heals
	/// 0.
	/// </summary>
	void ProcessEmergencyRepair(ActionSeqData seqData) {
		if (seqData == null || seqData.activeShip == null) {
			return;
		}

		ShipCombat c = seqData.activeShip;
		ShipCombat t = c.target;
		if(!IsValidTarget(t))
		{
			t = GetSingleTargetLeastHp(!c.isTeam());
		}
		if (!IsValidTarget(t)) {
			return;
		}
		
		bool isSelf = (c == t);
		ParallelTaskCollection seqAllAttack = new ParallelTaskCollection();
		SerialTaskCollection seqDefend = new SerialTaskCollection();
		if (!isSelf) {
			seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f));
		}
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c));
		
		float healHullAmount = 0f;
		float healShieldAmount = 0f;
		bool isGreen = true;
		if (c.ship.special != null) {
			switch (c.ship.special.id) {
			case 147:
				// e.g. power 10 gives 200 + 150 = 350 hull before the target's multiplier.
				healHullAmount = 200 + c.power * 15;
				break;
			case 150:
	            healHullAmount = 500 + c.power * WEAPON_TRAVEL_DISTANCE;
	            healShieldAmount = 500 + c.power * WEAPON_TRAVEL_DISTANCE;
				// Only this special heals shields, and it switches the beam and particle FX to
				// blue.
				isGreen = false;
				break;
			case 90:
				healHullAmount = 500 + c.power * 25;
				break;
			default:
				break;
			}
		}

        if (!isSelf) {
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t));
            seqAllAttack.Add(HardcodedHealingBeam(c, isGreen));

            CameraSequence seq = new CameraSequence();
            seq.cameraStartPosition = new Vector3(1, 0.5f, 3);
            seq.cameraLookAtPosition = new Vector3(0, 0, 0);
            seq.alwaysLookAt = true;
            seq.isUsingPath = false;
            seq.cameraEndPosition = new Vector3(1, 0.5f, 2);
            seq.duration = 2.5f;
            seq.minDuration = 2f;
            seqAllAttack.Add(PlayCameraSequence(c, seq));
        }
		seqAllAttack.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, TextureType.Skill, 0f));

		// The target's heal multiplier applies to hull only; the result is truncated to an int.
		healHullAmount *= t.multiplierHealHp;
		int healHullAmountInt = (int)healHullAmount;
		float tempHpBeforeHeal = t.hp;
		// Healing is applied now as negative damage. The HP bar is driven by the measured hp
		// change, while the popup and label show the requested amount.
		t.receiveDamage(-healHullAmountInt);
		float tempActualHealHull = t.hp - tempHpBeforeHeal;
		
		ParallelTaskCollection seqTarget = new ParallelTaskCollection();
		SerialTaskCollection serialT = new SerialTaskCollection();
        serialT.Add(HardcodedHealingBeamHitTarget(t, isSelf, isGreen));
		serialT.Add(UpdateHPBar(t, -tempActualHealHull));
		// The shield bar is queued only when the special heals shields, the target has shield
		// capacity and the value actually changed; the delta is negative, so it fills the bar.
		if (healShieldAmount != 0 && t.shieldHpMax > 0) {
			float tempPreviousShieldHp = t.shieldHp;
			t.HealShield(healShieldAmount, true);
			if (tempPreviousShieldHp != t.shieldHp) {
				serialT.Add(UpdateShieldBar(t, tempPreviousShieldHp - t.shieldHp));
			}
		}
        serialT.Add(DelayCoroutine(0.5f));
		seqTarget.Add(CameraOnReceiveDamage(t, t.isTeam()));
        seqTarget.Add(serialT);

		seqDefend.Add(seqTarget);
        seqData.GetSeqPostAction().Add(CreatePopupTextCouroutine(t, healHullAmountInt.ToString("N0"), 1f, PopupTextColorGreenTop, PopupTextColorGreenBottom));
		// Sets the damage label now, while the sequence is being built, not when playback reaches
		// the heal.
		UpdateDisplayDamage(0, healHullAmountInt, string.Empty, PopupTextColorGreenTop, PopupTextColorGreenTop);
        // The action collection runs the position moves, then the beam and camera group (if any),
        // then the heal on the target, then a 1s pause.
        if(seqAllAttack.registeredTasks > 0)
            seqData.GetSeqAction().Add(seqAllAttack);
		seqData.GetSeqAction().Add(seqDefend);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}

    /// <summary>
    /// After 0.5s, shows a muzzle flash and a beam 0.5 units ahead of the ship, then tweens the
    /// beam WEAPON_TRAVEL_DISTANCE forward in 0.5s. isGreen picks the green or blue FX. The
    /// coroutine ends once the tween starts.
    /// </summary>
    IEnumerator HardcodedHealingBeam(ShipCombat c, bool isGreen = true) {
		if (c == null) {
			yield break;
		}
		
		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 0.5f;
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		
		float elapsedTime = 0f;
		while (elapsedTime < 0.5) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
        GameObject healFx = (!isGreen) ? CombatUIUtil.current.GetFxObject("fx_BlueLaserFire", spawnPosition, c.go.transform.rotation, 3f)
                                       : CombatUIUtil.current.GetFxObject("fx_LaserOnShootGreen", spawnPosition, c.go.transform.rotation, 3f);
		healFx.SetActive(true);
		AudioManager.current.play_sfx("sfx_repair_laser");
        GameObject beam = (!isGreen) ? CombatUIUtil.current.GetFxObject("fx_BlueHealBeam", spawnPosition, c.go.transform.rotation, 3f)
                                     : CombatUIUtil.current.GetFxObject("fx_GreenHealBeam", spawnPosition, c.go.transform.rotation, 3f);
		beam.SetActive(true);

		ProjectilePrefabScript tempPrefabScript = beam.GetComponentInChildren<ProjectilePrefabScript>();
		if (tempPrefabScript != null) {
			tempPrefabScript.ResetProjectile();
			tempPrefabScript.ignoreShield = true;
			tempPrefabScript.IsTargetingSpecificShip = true;
		}
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", (spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE));
		tweenArgs.Add("time", 0.5f);
        iTween.MoveTo(beam, tweenArgs);
	}
	
	/// <summary>
	/// For another ship, a beam spawns 7 units behind it and offset sideways, mirrored by team, and
	/// tweens into it over 0.5s before the heal particles and sound. For a self-heal only the
	/// particles and sound play.
	/// </summary>
	IEnumerator HardcodedHealingBeamHitTarget(ShipCombat c, bool isSelf = false, bool isGreen = true) {
		if (c == null) {
			yield break;
		}
		
		int directionModifier = c.isTeam() ? 1 : -1;
		if (!isSelf) {
			Vector3 spawnPosition = c.go.transform.position;
			spawnPosition += c.go.transform.forward * -7;
			spawnPosition += c.go.transform.right * WEAPON_TRAVEL_DISTANCE * directionModifier;
			
            GameObject beam = (!isGreen) ? CombatUIUtil.current.GetFxObject("fx_BlueHealBeam", spawnPosition, c.go.transform.rotation, 3f)
                                         : CombatUIUtil.current.GetFxObject("fx_GreenHealBeam", spawnPosition, c.go.transform.rotation, 3f);
			beam.SetActive(true);

			ProjectilePrefabScript tempPrefabScript = beam.GetComponentInChildren<ProjectilePrefabScript>();
			if (tempPrefabScript != null) {
				tempPrefabScript.ResetProjectile();
				tempPrefabScript.ignoreShield = true;
				tempPrefabScript.IsTargetingSpecificShip = true;
			}

            Hashtable tweenArgs = new Hashtable();
            tweenArgs.Add("easeType", "linear");
            tweenArgs.Add("position", c.go.transform.position);
            tweenArgs.Add("time", 0.5f);
            iTween.MoveTo(beam, tweenArgs);

            float elapsedTime = 0f;
            while (elapsedTime < 0.5) {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }
		
        GameObject healFx = (!isGreen) ? CombatUIUtil.current.GetFxObject("fx_HealParticlesBlue", c.go.transform.position, c.go.transform.rotation, 3)
                                       : CombatUIUtil.current.GetFxObject("fx_HealParticles", c.go.transform.position, c.go.transform.rotation, 3f);
		healFx.SetActive(true);
		AudioManager.current.play_sfx("sfx_repairs");
	}
	#endregion RepairAttacks

	#region Ruby Ray
	/// <summary>
	/// Picks a column from the target. If the target is invalid it uses GetSingleTarget on its
	/// column, then GetSingleTarget(c), and gives up if both return null. Every active ship in that
	/// column of the opposing grid is hit.
	/// </summary>
	void ProcessRubyRayAttack(ActionSeqData seqData) {
		if (seqData == null || seqData.activeShip == null) {
			return;
		}

		ShipCombat c = seqData.activeShip;
		ShipCombat om = null;
        ShipCombat t;
		if (!IsValidTarget(c.target)) {
            if(c.target != null)
			    om = GetSingleTarget(c.target.col);
            if (om == null) {
				om = GetSingleTarget(c);
			}
		}
		else {
			om = c.target;
		}
		if (om == null) {
			return;
		}
		
		bool isTeam = c.isTeam();
		ShipCombat[,] targetFormationGrid;
		List<ShipCombat> allHitTargets = new List<ShipCombat>();
		ShipCombat foundTarget = null;
		if (isTeam) {
			targetFormationGrid = rightFormationGrid;
		} else {
			targetFormationGrid = leftFormationGrid;
		}
		int index = 0;
		// Reads rows 0 to 2 of the column, so the opposing grid needs at least three rows; empty
		// or deactivated cells are skipped.
		for (index = 0; index < 3; index++) {
			foundTarget = targetFormationGrid[index, om.col];
			if (foundTarget != null && !foundTarget.deactivated) {
				allHitTargets.Add(foundTarget);
			}
		}
		
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, om, 0.8f));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c));
		ParallelTaskCollection seqAllAttack = new ParallelTaskCollection();
		SerialTaskCollection seqTarget = new SerialTaskCollection();
		seqAllAttack.Add(HardcodedRubyRayFire(c, seqData));
		seqAllAttack.Add(HardcodedRubyRayCamera(c, isTeam));
		seqAllAttack.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, TextureType.Skill, 0.5f));
		// Base damage of type 2 is 1000 + 35 × power, e.g. power 20 gives 1700, before shield and
		// modifiers.
		float dmg = 1000 + c.power * 35;
		float finalDmg = 0;
		int dmgType = 2;
		int shieldDmg = 0;
		int totalShip = (int)allHitTargets.Count;
		int previousShieldHp = 0;
		for (int i = 0; i < totalShip; i++) {
			t = allHitTargets[i];
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
			if (t == null) {
				continue;
			}

			shieldDmg = 0;
			// CalculateDmgAfterShield is expected to change t.shieldHp; shieldDmg is the int drop
			// measured around the call, and finalDmg is what passes through to the hull.
			previousShieldHp = (int)t.shieldHp;
			if (t.shieldHp > 0) {
				finalDmg = CombatUtil.CalculateDmgAfterShield(dmg, dmgType, t);
				shieldDmg = previousShieldHp - (int)t.shieldHp;
			} else {
				finalDmg = dmg;
			}
			// If the shield absorbed everything, no hull damage is dealt; otherwise damage is
			// rounded up with a floor of 1, e.g. 12.2 becomes 13.
			if (finalDmg != 0) {
				finalDmg = CombatUtil.CalculateDmg(finalDmg, dmgType, c, t);
				finalDmg = Mathf.Max (1, Mathf.CeilToInt(finalDmg));
				t.receiveDamage((int)finalDmg);
			}

			ParallelTaskCollection allParallelT = new ParallelTaskCollection();
			SerialTaskCollection allSerialT = new SerialTaskCollection();
			Color32 damageColor = GetDamageEffectivenessColor(dmgType, t);
            // The label shows shield and hull damage together.
            allSerialT.Add(UpdateDisplayDamageCoroutine(0, shieldDmg + finalDmg, string.Empty, damageColor, damageColor));
			allSerialT.Add(HardcodedRubyRayHitTarget(t, seqData));
			allSerialT.Add(UpdateShieldBar(t, shieldDmg));
			allSerialT.Add(UpdateHPBar(t, finalDmg));

            // Damage was already applied, so death is decided here: the ship is flagged and its
            // explosion replaces the 0.5s pause.
            if (t.hp <= 0) {
                t.IsScheduledToExplode = true;
                allSerialT.Add(ExplodeShip(t));
			} else {
				allSerialT.Add(DelayCoroutine(0.5f));
			}

			// Each target's camera move runs alongside its own steps; seqTarget plays the targets
			// one after another.
			allParallelT.Add(CameraOnReceiveDamage(t, !isTeam));
			allParallelT.Add(allSerialT);
			seqTarget.Add(allParallelT);
            // Popups go into the post-action collection, so they show after the action sequence.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, shieldDmg, (int)finalDmg, 0.4f);
		}
		
		// Fire and camera first, then each target's hits, then a 1s pause before the onComplete
		// resets.
		seqData.GetSeqAction().Add(seqAllAttack);
		seqData.GetSeqAction().Add(seqTarget);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}
    #endregion Ruby Ray
    #endregion Combat Animations
}
