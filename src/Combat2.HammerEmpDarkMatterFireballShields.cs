/*
 * Builds the combat sequences for six ship special abilities: a heavy single-target strike, a
 * shield and action drain on every valid enemy, two single-target cannons, a split shield recharge
 * for the own side and a full self shield refill. Each Process method changes the ShipCombat state
 * at once, through ProcessShipDamage, direct field writes or HealShield. It keeps the shield and
 * hull differences and queues coroutines into the start-turn, action and post-action collections
 * of ActionSeqData, so bars, popups and explosions replay numbers that are already settled. The
 * Hardcoded coroutines spawn effects through CombatUIUtil, move them with iTween and wait fixed
 * times, which sets the pace of the serial collections they sit in.
 */
using SimpleJSON;
using Svelto.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Combat2 : MonoBehaviour
{
	/// <summary>
	/// Cached handler that plays the electric-burst sound, built on the first EMP use. Because it
	/// is static, every Combat2 instance subscribes this same delegate instance.
	/// </summary>
	private static Action bls;
	/// <summary>
	/// Heavy single-target special. If the current target is not valid, it falls back to
	/// GetSingleTargetLeastHp for the opposing side, and it returns without queuing anything if
	/// that is not valid either. It applies damage at once, then queues the wind-up, the impact and
	/// the cleanup.
	/// </summary>
	private void ProcessHammerTime(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ShipCombat shipCombat = activeShip.target;
		bool flag = activeShip.isTeam();
		if (!IsValidTarget(shipCombat))
		{
			shipCombat = GetSingleTargetLeastHp(activeShip.isTeam());
		}
		if (!IsValidTarget(shipCombat))
		{
			return;
		}
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, shipCombat));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(shipCombat, false));
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		SerialTaskCollection item = new SerialTaskCollection();
		SerialTaskCollection serialTaskCollection = new SerialTaskCollection();
		ShipPrefabScript componentInChildren = activeShip.go.GetComponentInChildren<ShipPrefabScript>();
		// Team ships aim along the prefab's right diagonal and the other side along its left,
		// matching the side each fleet stands on.
		Vector3 attackAngle = (!flag) ? componentInChildren.TurretDirectionDiagonalLeft : componentInChildren.TurretDirectionDiagonalRight;
		serialTaskCollection.Add(AnimateShipTurrets(activeShip, attackAngle, true, true));
		serialTaskCollection.Add(HardcodedThorsHammerFire(activeShip));
		parallelTaskCollection.Add(CameraOnShipTurrets(activeShip, flag));
		parallelTaskCollection.Add(serialTaskCollection);
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill));
		int num = 1;
		// num is the damage type code passed to ProcessShipDamage and GetDamageEffectivenessColor.
		// Example: if GetTotalWeaponDamage returns 400, base damage is 1500 + 600 = 2100 before
		// ProcessShipDamage applies its own rules.
		float baseDamage = 1500f + CombatUtil.GetTotalWeaponDamage(activeShip, num) * 1.5f;
		// Shield and hull are recorded before ProcessShipDamage changes them, so the amounts lost
		// can be found afterwards. Example: shield 300 to 0 and hull 1000 to 600 give num3 = 300
		// and num4 = 400.
		float shieldHp = shipCombat.shieldHp;
		float hp = shipCombat.hp;
		float num2 = ProcessShipDamage(baseDamage, num, activeShip, shipCombat);
		int num3 = (int)(shieldHp - shipCombat.shieldHp);
		int num4 = (int)(hp - shipCombat.hp);
		ParallelTaskCollection parallelTaskCollection2 = new ParallelTaskCollection();
		SerialTaskCollection serialTaskCollection2 = new SerialTaskCollection();
		Color32 damageEffectivenessColor = GetDamageEffectivenessColor(num, shipCombat);
		serialTaskCollection2.Add(UpdateDisplayDamageCoroutine(0, num2, string.Empty, damageEffectivenessColor, damageEffectivenessColor));
		serialTaskCollection2.Add(HardcodedThorsHammerFireHit(shipCombat));
		serialTaskCollection2.Add(UpdateShieldBar(shipCombat, num3, string.Empty));
		serialTaskCollection2.Add(UpdateHPBar(shipCombat, num4));
		// hp is read after damage has been applied. IsScheduledToExplode is set now, while the
		// ship is built, though ExplodeShip only plays at the end of the impact chain.
		if (shipCombat.hp <= 0f)
		{
			shipCombat.IsScheduledToExplode = true;
			serialTaskCollection2.Add(ExplodeShip(shipCombat));
		}
		parallelTaskCollection2.Add(HardcodedHammerTimeCamera(shipCombat, !flag));
		parallelTaskCollection2.Add(serialTaskCollection2);
		// The first parallel block (camera, turret turn and fire, skill banner) must finish before
		// the impact block starts, and the 0.5 s delay comes after both.
		item.Add(parallelTaskCollection2);
		seqData.GetSeqAction().Add(parallelTaskCollection);
		seqData.GetSeqAction().Add(item);
		seqData.GetSeqAction().Add(DelayCoroutine(0.5f));
		seqData.GetSeqAction().onComplete += new Action(ResetAllShipPositions);
		seqData.GetSeqAction().onComplete += new Action(ResetCameraPosition);
		// Hull popup is total damage minus the shield part, truncated to int. Example: num2 =
		// 700.9 and num3 = 300 give 700 - 300 = 400.
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipCombat, num3, (int)num2 - num3, 0.4f);
	}

	/// <summary>
	/// Puts the camera behind and to one side of ship c, then moves it 0.5 units further back over
	/// 4.5 s while it keeps looking just ahead of the ship. directionModifier mirrors the side
	/// offset for the non-team case.
	/// </summary>
	private IEnumerator HardcodedHammerTimeCamera(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
		{
			yield break;
		}
		float elapsedTime = 0f;
		float duration = 4.5f;
		int directionModifier = 1;
		if (!isTeam)
		{
			directionModifier = -1;
		}
		Vector3 initialPosition = c.go.transform.position;
		initialPosition += c.go.transform.forward * -1f;
		initialPosition += c.go.transform.right * 1f * (float)directionModifier;
		initialPosition += c.go.transform.up * 0.3f;
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * -1.5f;
		targetPosition += c.go.transform.right * 1f * (float)directionModifier;
		targetPosition += c.go.transform.up * 0.3f;
		Vector3 lookAtPosition = c.go.transform.position;
		lookAtPosition += c.go.transform.forward * 0.1f;
		lookAtPosition += c.go.transform.right * 0.5f * (float)directionModifier;
		// The camera snaps to the start pose first, so the tween always starts from the same
		// place, whatever the camera was doing before.
		Camera.main.transform.position = initialPosition;
		Camera.main.transform.LookAt(lookAtPosition);
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", targetPosition);
		tweenArgs.Add("time", duration);
		tweenArgs.Add("looktarget", lookAtPosition);
		tweenArgs.Add("looktime", 0.5f);
		// Stops any tween already running on the camera, so two MoveTo calls do not pull it in
		// different directions.
		iTween.Stop(Camera.main.gameObject);
		iTween.MoveTo(Camera.main.gameObject, tweenArgs);
		// The coroutine yields for only 2 s, while the tween runs for 4.5 s. The camera keeps
		// drifting after this task reports it is done.
		while (elapsedTime < 2f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Charge-up and launch visuals on the attacker. It puts a charging effect at every physical
	/// weapon spawn point for the chosen diagonal and waits 0.5 s. It then fires a firebolt from
	/// each point 10 units straight ahead over 5 s, with one cannon sound per bolt, and waits 1 s
	/// more. With no spawn points it ends at once and shows nothing.
	/// </summary>
	private IEnumerator HardcodedThorsHammerFire(ShipCombat c)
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
		float elapsedTime = 0f;
		Vector3 attackAngle = (!c.isTeam()) ? script.TurretDirectionDiagonalLeft : script.TurretDirectionDiagonalRight;
		List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(Weapon.DamageType.Physical, attackAngle);
		if (spawnList == null || spawnList.Count == 0)
		{
			yield break;
		}
		GameObject weaponCharging = null;
		for (int i = 0; i < spawnList.Count; i++)
		{
			// Only the last charging object stays referenced. Each one is activated inside the
			// loop and is not touched again.
			weaponCharging = CombatUIUtil.current.GetFxObject("fx_OrangeParticlesCharging", spawnList[i].transform.position, spawnList[i].transform.rotation);
			weaponCharging.SetActive(true);
		}
		while ((double)elapsedTime < 0.5)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject weaponPrefab = null;
		ProjectilePrefabScript projectileScript = null;
		for (int j = 0; j < spawnList.Count; j++)
		{
			weaponPrefab = CombatUIUtil.current.GetFxObject("fx_Firebolt", spawnList[j].transform.position, spawnList[j].transform.rotation);
			weaponPrefab.SetActive(true);
			projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
			if (projectileScript != null)
			{
				projectileScript.ResetProjectile();
				projectileScript.IsTargetingSpecificShip = true;
			}
			// A new Hashtable for each bolt, so every MoveTo gets its own arguments.
			Hashtable tweenArgs = new Hashtable();
			tweenArgs.Add("easeType", "linear");
			tweenArgs.Add("position", spawnList[j].transform.position + spawnList[j].transform.forward * 10f);
			tweenArgs.Add("time", 5f);
			iTween.MoveTo(weaponPrefab, tweenArgs);
			AudioManager.current.play_sfx("sfx_cannonfire3");
		}
		elapsedTime = 0f;
		while ((double)elapsedTime < 1.0)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Impact visual on the target. A single firebolt appears 3.5 units to the side of c, on the
	/// side set by c.isTeam(), and flies to c's position in 1.8 s. The coroutine waits the same 1.8
	/// s, so the shield and HP bars queued after it update on arrival.
	/// </summary>
	private IEnumerator HardcodedThorsHammerFireHit(ShipCombat c)
	{
		Hashtable tweenArgs = new Hashtable();
		GameObject ship = c.go;
		ProjectilePrefabScript projectileScript = null;
		if (ship == null)
		{
			yield break;
		}
		int directionModifier = (!c.isTeam()) ? -1 : 1;
		GameObject weapon = CombatUIUtil.current.GetFxObject("fx_Firebolt", ship.transform.position + ship.transform.right * 3.5f * (float)directionModifier, ship.transform.rotation, 2.5f);
		weapon.SetActive(true);
		projectileScript = weapon.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null)
		{
			projectileScript.ResetProjectile();
			// Marks the bolt to pass through the shield, aimed at c, with the explosion effect and
			// sound used when it lands.
			projectileScript.fxExplosionName = "fx_Explosion1";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = weapon;
			projectileScript.targetShip = c;
			projectileScript.IsTargetingSpecificShip = true;
		}
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", ship.transform.position);
		tweenArgs.Add("time", 1.8f);
		tweenArgs.Add("looktarget", ship.transform.position);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktime", 0.1f);
		iTween.MoveTo(weapon, tweenArgs);
		float elapsedTime = 0f;
		while (elapsedTime < 1.8f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Area special against every valid ship of the opposing side. Each one loses 75% of its
	/// maximum shield, rounded by toNearestInt, and 35% of currentMaxAction, with both clamped at
	/// zero. The values change now, and the bar updates go into the post-action phase.
	/// </summary>
	private void ProcessEMPShockwave(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ShipCombat shipCombat = null;
		bool num = activeShip.isTeam();
		List<ShipCombat> list = new List<ShipCombat>();
		// Team ships target rightChars and the other side leftChars. ProcessShieldOvercharge uses
		// the reverse choice for allies.
		ShipCombat[] array = ((!num) ? leftChars : rightChars);
		if (array == null)
		{
			return;
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (IsValidTarget(array[i]))
			{
				list.Add(array[i]);
			}
		}
		SerialTaskCollection seqStartTurn = seqData.GetSeqStartTurn();
		if (bls == null)
		{
			bls = delegate
			{
				AudioManager.current.play_sfx("combat/ship_specials/sfx_shipspecial_electricburst");
			};
		}
		// The sound plays when the start-turn phase completes, not when the action phase begins.
		seqStartTurn.onComplete += bls;
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		float num2 = 0f;
		float num3 = 0f;
		for (int j = 0; j < list.Count; j++)
		{
			shipCombat = list[j];
			float shieldHp = shipCombat.shieldHp;
			if (shipCombat.shieldHpMax > 0f)
			{
				// Example: shieldHpMax 1000 gives a drain of 750. A ship with 500 shield drops to
				// 0, and a ship with 900 drops to 150.
				num3 = CombatUtil.toNearestInt(shipCombat.shieldHpMax * 0.75f);
			}
			if (num3 > 0f)
			{
				if (shipCombat.shieldHp - num3 > 0f)
				{
					shipCombat.shieldHp -= num3;
				}
				else
				{
					shipCombat.shieldHp = 0f;
				}
			}
			// Example: currentMaxAction 100 gives a drain of 35. Action 20 becomes 0, and action
			// 60 becomes 25.
			num2 = shipCombat.currentMaxAction * 0.35f;
			if (shipCombat.action - num2 > 0f)
			{
				shipCombat.action -= num2;
			}
			else
			{
				shipCombat.action = 0f;
			}
			// The shield bar animates only when some shield was actually removed. The action bar
			// is queued for every affected ship.
			if (shieldHp > shipCombat.shieldHp)
			{
				seqData.GetSeqPostAction().Add(UpdateShieldBar(shipCombat, shieldHp - shipCombat.shieldHp, string.Empty));
			}
			seqData.GetSeqPostAction().Add(UpdateActionBar(shipCombat));
		}
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0f));
		parallelTaskCollection.Add(HardcodedEMPShockwave(activeShip));
		seqData.GetSeqAction().Add(parallelTaskCollection);
	}

	/// <summary>
	/// Plays the shockwave effect at slot 4 of the opposing formation (rightFormation for team
	/// casters), then waits 1 s. It needs each formation to have at least five entries.
	/// </summary>
	private IEnumerator HardcodedEMPShockwave(ShipCombat c)
	{
		if (c == null)
		{
			yield break;
		}
		GameObject spawn = null;
		if (c.isTeam())
		{
			spawn = rightFormation[4];
		}
		else
		{
			spawn = leftFormation[4];
		}
		GameObject explosionTest = CombatUIUtil.current.GetFxObject("fx_EmpExplosion2", spawn.transform.position, spawn.transform.rotation);
		explosionTest.SetActive(true);
		float elapsedTime = 0f;
		while ((double)elapsedTime < 1.0)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Single-target special that deals double damage to a target with no shield left. It keeps the
	/// current target when valid, otherwise asks GetSingleTarget, and returns if that gives null.
	/// </summary>
	private void ProcessDarkMatterCannon(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ShipCombat shipCombat = ((!IsValidTarget(activeShip.target)) ? GetSingleTarget(activeShip) : activeShip.target);
		if (shipCombat == null)
		{
			return;
		}
		bool flag = activeShip.isTeam();
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, shipCombat));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(shipCombat, false));
		// The aim diagonal here is read from the target's prefab, while the turret animation and
		// fire coroutine run on the attacker.
		ShipPrefabScript componentInChildren = shipCombat.go.GetComponentInChildren<ShipPrefabScript>();
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		SerialTaskCollection item = new SerialTaskCollection();
		SerialTaskCollection serialTaskCollection = new SerialTaskCollection();
		Vector3 attackAngle = (!flag) ? componentInChildren.TurretDirectionDiagonalLeft : componentInChildren.TurretDirectionDiagonalRight;
		serialTaskCollection.Add(AnimateShipTurrets(activeShip, attackAngle, true, true));
		serialTaskCollection.Add(HardcodedDarkMatterCannonFire(activeShip));
		// Fixed camera path for PlayCameraSequence on the attacker. It moves from start to end
		// along z over 4 s and always looks at the given point.
		CameraSequence args = new CameraSequence
		{
			cameraStartPosition = new Vector3(-0.8f, 0.9f, 0.7f),
			cameraLookAtPosition = new Vector3(0f, 0.1f, -0.1f),
			alwaysLookAt = true,
			isUsingPath = false,
			cameraEndPosition = new Vector3(-0.8f, 0.9f, -1.8f),
			duration = 4f,
			minDuration = 3.5f
		};
		parallelTaskCollection.Add(PlayCameraSequence(activeShip, args));
		parallelTaskCollection.Add(serialTaskCollection);
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill));
		int num = 3;
		// Example: power 20 gives 1000 + 700 = 1700, or 3400 when the target's shield is already
		// at or below zero. The check reads the shield before this hit is applied.
		float baseDamage = 1000f + activeShip.power * 35f;
		if (shipCombat.shieldHp <= 0f)
		{
			baseDamage *= 2f;
		}
		float shieldHp = shipCombat.shieldHp;
		float hp = shipCombat.hp;
		float num2 = ProcessShipDamage(baseDamage, num, activeShip, shipCombat);
		int num3 = (int)(shieldHp - shipCombat.shieldHp);
		int num4 = (int)(hp - shipCombat.hp);
		ParallelTaskCollection parallelTaskCollection2 = new ParallelTaskCollection();
		SerialTaskCollection serialTaskCollection2 = new SerialTaskCollection();
		// Inline weapon definition (damage type, shot count, travel time, projectile and explosion
		// prefabs). Weapon.init reads it, and GenerateWeaponFireDef uses it to replay the hit on
		// the target.
		string s = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":1,\"DelayTime\":0,\"TravelTime\":0.9,\"PrefabWeapon\":\"fx_RedFireball\",\"PrefabExplosion\":\"fx_RedFireballExplosion\",\"SfxExplosion\":\"explosion\"}";
		JSONNode jSONNode = JSON.Parse(s);
		Weapon weaponOnTime = new Weapon();
		weaponOnTime.init(jSONNode);
		Color32 damageEffectivenessColor = GetDamageEffectivenessColor(num, shipCombat);
		serialTaskCollection2.Add(UpdateDisplayDamageCoroutine(0, num2, string.Empty, damageEffectivenessColor, damageEffectivenessColor));
		serialTaskCollection2.Add(CameraOnReceiveDamage(shipCombat, !flag));
		// The last argument is true only when the hit removed no shield, measured from the saved
		// snapshot.
		serialTaskCollection2.Add(GenerateWeaponFireDef(activeShip, shipCombat, weaponOnTime, attackAngle, flag, num3 == 0));
		serialTaskCollection2.Add(UpdateShieldBar(shipCombat, num3, string.Empty));
		serialTaskCollection2.Add(UpdateHPBar(shipCombat, num4));
		if (shipCombat.hp <= 0f)
		{
			shipCombat.IsScheduledToExplode = true;
			serialTaskCollection2.Add(ExplodeShip(shipCombat));
		}
		parallelTaskCollection2.Add(serialTaskCollection2);
		item.Add(parallelTaskCollection2);
		seqData.GetSeqAction().Add(parallelTaskCollection);
		seqData.GetSeqAction().Add(item);
		// A 1 s pause after the impact chain, before onComplete resets ship positions and the
		// camera.
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += new Action(ResetAllShipPositions);
		seqData.GetSeqAction().onComplete += new Action(ResetCameraPosition);
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipCombat, num3, (int)num2 - num3, 0.4f);
	}

	/// <summary>
	/// Attacker-side visuals: a charge-up at every physical spawn point for the diagonal, a 0.9 s
	/// wait, then shield-ignoring red fireballs thrown 10 units forward in 0.9 s, and a final 1 s
	/// wait. It ends at once if the prefab or the spawn points are missing.
	/// </summary>
	private IEnumerator HardcodedDarkMatterCannonFire(ShipCombat c)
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
		float elapsedTime = 0f;
		Vector3 attackAngle = (!c.isTeam()) ? script.TurretDirectionDiagonalLeft : script.TurretDirectionDiagonalRight;
		List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(Weapon.DamageType.Physical, attackAngle);
		if (spawnList == null || spawnList.Count == 0)
		{
			yield break;
		}
		GameObject weaponCharging = null;
		for (int i = 0; i < spawnList.Count; i++)
		{
			weaponCharging = CombatUIUtil.current.GetFxObject("fx_Chargeup", spawnList[i].transform.position, spawnList[i].transform.rotation);
			weaponCharging.SetActive(true);
		}
		while ((double)elapsedTime < 0.9)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject weaponPrefab = null;
		Hashtable tweenArgs = null;
		for (int j = 0; j < spawnList.Count; j++)
		{
			weaponPrefab = CombatUIUtil.current.GetFxObject("fx_RedFireball", spawnList[j].transform.position, spawnList[j].transform.rotation);
			weaponPrefab.SetActive(true);
			ProjectilePrefabScript componentInChildren = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
			if (componentInChildren != null)
			{
				componentInChildren.ResetProjectile();
				componentInChildren.ignoreShield = true;
				componentInChildren.IsTargetingSpecificShip = true;
			}
			tweenArgs = new Hashtable();
			tweenArgs.Add("easeType", "linear");
			tweenArgs.Add("position", spawnList[j].transform.position + spawnList[j].transform.forward * 10f);
			tweenArgs.Add("time", 0.9f);
			iTween.MoveTo(weaponPrefab, tweenArgs);
			AudioManager.current.play_sfx("sfx_cannonfire3");
		}
		elapsedTime = 0f;
		while ((double)elapsedTime < 1.0)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Single-target special with fixed damage type 2. The flow matches the dark matter cannon, but
	/// there is no turret animation and no bonus against an unshielded target.
	/// </summary>
	private void ProcessFireballCannon(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ShipCombat shipCombat = ((!IsValidTarget(activeShip.target)) ? GetSingleTarget(activeShip) : activeShip.target);
		if (shipCombat == null)
		{
			return;
		}
		bool flag = activeShip.isTeam();
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, shipCombat));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(shipCombat, false));
		ShipPrefabScript componentInChildren = shipCombat.go.GetComponentInChildren<ShipPrefabScript>();
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		SerialTaskCollection item = new SerialTaskCollection();
		Vector3 attackAngle = (!flag) ? componentInChildren.TurretDirectionDiagonalLeft : componentInChildren.TurretDirectionDiagonalRight;
		CameraSequence args = new CameraSequence
		{
			cameraStartPosition = new Vector3(1.4f, -0.9f, 2.1f),
			cameraLookAtPosition = new Vector3(0.1f, 0f, 1.1f),
			alwaysLookAt = true,
			isUsingPath = false,
			cameraEndPosition = new Vector3(0f, 0f, 2.2f),
			duration = 3f,
			minDuration = 2.5f
		};
		parallelTaskCollection.Add(PlayCameraSequence(activeShip, args));
		parallelTaskCollection.Add(HardcodedFireballCannonFire(activeShip, seqData));
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill));
		int num = 2;
		// Example: power 20 gives 2000 + 400 = 2400 base damage.
		float baseDamage = 2000f + activeShip.power * 20f;
		float shieldHp = shipCombat.shieldHp;
		float hp = shipCombat.hp;
		float num2 = ProcessShipDamage(baseDamage, num, activeShip, shipCombat);
		int num3 = (int)(shieldHp - shipCombat.shieldHp);
		int num4 = (int)(hp - shipCombat.hp);
		ParallelTaskCollection parallelTaskCollection2 = new ParallelTaskCollection();
		SerialTaskCollection serialTaskCollection = new SerialTaskCollection();
		// Inline weapon definition with a 2.0 s travel time, used by GenerateWeaponFireDef for the
		// visible hit on the target.
		string s = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":1,\"DelayTime\":0,\"TravelTime\":2.0,\"PrefabWeapon\":\"fx_FireLance\",\"PrefabExplosion\":\"fx_Firelance_Explosion\",\"SfxExplosion\":\"explosion\"}";
		JSONNode jSONNode = JSON.Parse(s);
		Weapon weaponOnTime = new Weapon();
		weaponOnTime.init(jSONNode);
		Color32 damageEffectivenessColor = GetDamageEffectivenessColor(num, shipCombat);
		serialTaskCollection.Add(UpdateDisplayDamageCoroutine(0, num2, string.Empty, damageEffectivenessColor, damageEffectivenessColor));
		serialTaskCollection.Add(CameraOnReceiveDamage(shipCombat, !flag));
		serialTaskCollection.Add(GenerateWeaponFireDef(activeShip, shipCombat, weaponOnTime, attackAngle, flag, num3 == 0));
		serialTaskCollection.Add(UpdateShieldBar(shipCombat, num3, string.Empty));
		serialTaskCollection.Add(UpdateHPBar(shipCombat, num4));
		if (shipCombat.hp <= 0f)
		{
			shipCombat.IsScheduledToExplode = true;
			serialTaskCollection.Add(ExplodeShip(shipCombat));
		}
		parallelTaskCollection2.Add(serialTaskCollection);
		item.Add(parallelTaskCollection2);
		seqData.GetSeqAction().Add(parallelTaskCollection);
		seqData.GetSeqAction().Add(item);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += new Action(ResetAllShipPositions);
		seqData.GetSeqAction().onComplete += new Action(ResetCameraPosition);
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipCombat, num3, (int)num2 - num3, 0.4f);
	}

	/// <summary>
	/// Launch visual on the attacker. The start effect and the inferno sound appear 0.5 units ahead
	/// and slightly below the ship. After 1.3 s a fire lance is tweened 10 units forward in 0.1 s.
	/// The coroutine does not wait for that tween, so it finishes as soon as the lance is fired.
	/// </summary>
	private IEnumerator HardcodedFireballCannonFire(ShipCombat c, ActionSeqData seqData)
	{
		if (c == null)
		{
			yield break;
		}
		if (seqData == null)
		{
			yield break;
		}
		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 0.5f;
		spawnPosition += c.go.transform.up * -0.068f;
		GameObject onShoot = CombatUIUtil.current.GetFxObject("fx_FireLance_start", spawnPosition, c.go.transform.rotation);
		onShoot.SetActive(true);
		AudioManager.current.play_sfx("sfx_ship_skill_inferno");
		float elapsedTime = 0f;
		while ((double)elapsedTime < 1.3)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_FireLance", spawnPosition, c.go.transform.rotation);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript componentInChildren = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if (componentInChildren != null)
		{
			componentInChildren.ResetProjectile();
			componentInChildren.IsTargetingSpecificShip = true;
		}
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * 10f);
		tweenArgs.Add("time", 0.1f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
	}

	/// <summary>
	/// Shield heal shared among every valid ship on the caster's own side, caster included if
	/// valid. HealShield runs now, and the shield bar animations and effects are queued together in
	/// one parallel block.
	/// </summary>
	private void ProcessShieldOvercharge(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ShipCombat shipCombat = null;
		bool num = activeShip.isTeam();
		List<ShipCombat> list = new List<ShipCombat>();
		ShipCombat[] array = ((!num) ? rightChars : leftChars);
		if (array == null)
		{
			return;
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (IsValidTarget(array[i]))
			{
				list.Add(array[i]);
			}
		}
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		float num2 = 500f + activeShip.power * 20f;
		float num3 = num2;
		// The total is split evenly and floored only when more than one ship qualifies. Example:
		// power 10 gives 700 in all, so three ships get 233 each and a single ship gets all 700.
		// With no valid ships nothing is healed, though the skill banner still shows.
		if (list.Count > 1)
		{
			num3 = num2 / (float)list.Count;
			num3 = Mathf.Floor(num3);
		}
		for (int j = 0; j < list.Count; j++)
		{
			shipCombat = list[j];
			float shieldHp = shipCombat.shieldHp;
			shipCombat.HealShield(num3, false);
			// The amount passed is old minus new shield, so a heal gives zero or a negative value.
			// Example: 100 healed to 333 passes -233.
			parallelTaskCollection.Add(UpdateShieldBar(shipCombat, shieldHp - shipCombat.shieldHp, "combat/ship_specials/sfx_shield_charge"));
			parallelTaskCollection.Add(HardcodedShieldEffect(shipCombat, "ShieldOverCharge"));
		}
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0f));
		seqData.GetSeqAction().Add(parallelTaskCollection);
		// The HP panel is shown once the start-turn phase completes, so the shield bars can be
		// seen when they animate.
		seqData.GetSeqStartTurn().onComplete += delegate
		{
			ShowHpPanel(true);
		};
	}

	/// <summary>
	/// Spawns the prefab Shield/ plus the given name on ship c and scales it to c.shieldScale. It
	/// parents the prefab to shipGo so it follows the ship, then waits duration seconds. An empty
	/// name or a null ship shows nothing.
	/// </summary>
	private IEnumerator HardcodedShieldEffect(ShipCombat c, string shieldPrefabName = "", float duration = 1f)
	{
		if (c == null || shieldPrefabName == string.Empty)
		{
			yield break;
		}
		GameObject shield = CombatUIUtil.current.GetFxObject("Shield/" + shieldPrefabName, c.go.transform.position, c.go.transform.rotation, duration);
		shield.transform.localScale = c.shieldScale;
		shield.transform.parent = c.shipGo.transform;
		float elapsedTime = 0f;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Self-only special: the caster's shield is healed by its full shieldHpMax. HealShield decides
	/// how that is applied to the current value. The bar animates from the saved value, and the HP
	/// panel is shown after the start-turn phase, as in ProcessShieldOvercharge.
	/// </summary>
	private void ProcessDefensiveMatrix(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
		{
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		ParallelTaskCollection parallelTaskCollection = new ParallelTaskCollection();
		float healAmount = activeShip.shieldHpMax * 1f;
		float shieldHp = activeShip.shieldHp;
		activeShip.HealShield(healAmount, false);
		parallelTaskCollection.Add(UpdateShieldBar(activeShip, shieldHp - activeShip.shieldHp, "combat/ship_specials/sfx_shield_charge"));
		parallelTaskCollection.Add(HardcodedShieldEffect(activeShip, "Defensive Matrix"));
		parallelTaskCollection.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0f));
		seqData.GetSeqAction().Add(parallelTaskCollection);
		seqData.GetSeqStartTurn().onComplete += delegate
		{
			ShowHpPanel(true);
		};
	}
}
