/*
 * Builds the queued task sequences for three ship specials: a cannon shot that carries down one
 * column of ships, an abduction that moves action from the target to the attacker, and a fighter
 * strike that hits every valid ship on one roster. Each Process method picks its targets and
 * applies the damage or action change to the ships at once. It then fills the ActionSeqData
 * start-turn, action and post-action collections with coroutines that only replay that result. The
 * Hardcoded coroutines spawn effects and tween objects along fixed offsets, and run in parallel
 * collections beside a camera sequence and the damage-info display.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Svelto.Tasks;
using UnityEngine.UI;
using System.Linq;

public partial class Combat2 : MonoBehaviour {

	/// <summary>
	/// Fires a column-piercing shot whose power starts at 3000 plus 40 per point of the attacker's
	/// power and is spent on each ship it hits. The shot passes to the next row only when the ship
	/// in front is destroyed and power remains. All damage is applied while the sequence is built;
	/// the queued coroutines replay it later.
	/// </summary>
	private void ProcessSuperMassCannonAttack(ActionSeqData seqData) {
		if(seqData == null || seqData.activeShip == null) {
			return;
		}
		ShipCombat activeShip = seqData.activeShip;

		// get a target first
		ShipCombat target = null;
		// When the stored target is no longer valid, a target in the same column is tried first so
		// the shot keeps its lane, then whatever GetSingleTarget returns for the attacker.
		if(!IsValidTarget(activeShip.target)) {
			if(activeShip.target != null) {
				target = GetSingleTarget(activeShip.target.col);		// attempt to attack the same column as the original target
			}
			if(target == null) {
				target = GetSingleTarget(activeShip);		// get any target from the team
			}
		}
		else {
			target = activeShip.target;
		}

		if(target == null) {
			return;
		}
		bool isOwnSide = activeShip.isTeam();
		ShipCombat[,] grid;
		List<ShipCombat> shipsInTheSameColunmn = new List<ShipCombat>();
		ShipCombat c = null;
		// A team ship fires into the right-hand grid and any other ship into the left-hand one;
		// the grid is indexed [row, column] with three rows.
		if(isOwnSide) {
			grid = rightFormationGrid;
		} else {
			grid = leftFormationGrid;
		}

		// Gathers the column in row order 0 to 2, skipping empty and deactivated slots, so the
		// chain begins at the lowest occupied row of target's column, which need not be target
		// itself.
		for(var row = 0; row < 3; row++) {
			c = grid[row, target.col];
			if(c != null && !c.deactivated) {
				shipsInTheSameColunmn.Add(c);
			}
		}
		// The attack indicator goes in the start-turn collection; positioning the attacker is the
		// first step of the action collection, ahead of the projectile and damage tasks appended
		// at the end.
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, target));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));

		// Holds one parallel task per ship hit, played one after another so each impact follows
		// the previous one.
		SerialTaskCollection shipSeqDamageList = new SerialTaskCollection();

		ParallelTaskCollection projectileCam = new ParallelTaskCollection();

		CameraSequence targetCameraSequence = new CameraSequence();
		targetCameraSequence.cameraStartPosition = new Vector3(0.5f, 0.0f, 3.6f);
		targetCameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.1f, -0.1f);
		targetCameraSequence.alwaysLookAt = true;
		targetCameraSequence.isUsingPath = false;
		targetCameraSequence.cameraEndPosition = new Vector3(1.2f, 0.0f, 11.6f);
		targetCameraSequence.duration = 3.0f;
		targetCameraSequence.minDuration = 2.0f;
		projectileCam.Add(PlayCameraSequence(activeShip, targetCameraSequence));

		projectileCam.Add (HardcodedSuperMassCannonFire(activeShip, seqData));
		projectileCam.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

		// Example: power 10 gives 3000 + 400 = 3400 points to spend along the column.
		float weaponDamage = 3000 + activeShip.power * 40;
		float dmg = 0;
		// Passed unchanged to every damage and colour helper; it stays 1 for every ship in the
		// chain.
		int shipInCol = 1;
		int shieldBeforeDamage = 0;		// for shield text
		int hpBeforeDamage = 0;			// for hull text
		int shieldTextDmgToShow = 0;
		bool hasPowerLeftOver = false;
		// Index 0 is always processed; every later ship needs hasPowerLeftOver from the previous
		// pass, so the loop stops at the first survivor or once the power is used up.
		for(int i = 0; i < shipsInTheSameColunmn.Count; ++i) {
			if(i != 0 && !hasPowerLeftOver) {
				break;
			}
			c = shipsInTheSameColunmn[i];
			// Every ship the chain reaches is moved into cinematic position, queued before the
			// projectile tasks.
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c, false));
			if(c == null) {
				continue;
			}
			shieldTextDmgToShow = 0;
			shieldBeforeDamage = (int)c.shieldHp;
			hpBeforeDamage = (int)c.hp;
			// The shield difference is read after CalculateDmgAfterShield, so it picks up whatever
			// shield that call takes off c, and the returned dmg is what is left for the hull;
			// with no shield the full remaining power goes to the hull.
			if(c.shieldHp > 0) {
				dmg = CombatUtil.CalculateDmgAfterShield(weaponDamage, shipInCol, c);
				shieldTextDmgToShow = shieldBeforeDamage - (int)c.shieldHp;
			}
			else {
				dmg = weaponDamage;
			}

			// Zero means nothing got past the shield and the hull is untouched; otherwise the hull
			// hit is rounded up and floored at 1, so a ship that takes any hull damage loses at
			// least 1 hp.
			if(dmg != 0) {
				dmg = CombatUtil.CalculateDmg(dmg, shipInCol, activeShip, c);
				dmg = Mathf.Max(1, Mathf.CeilToInt(dmg));
				c.receiveDamage((int)dmg);
			}
			// this uses the hp before receiving dmg to calc whatever theoretical damage it could take in regards to its armor
			float actualDmgAfterArmor = hpBeforeDamage * (1.0f / CombatUtil.CalculateDmgAfterArmorMultiplier(c.armor));
			weaponDamage -= (shieldTextDmgToShow + actualDmgAfterArmor);

			// t runs the camera reaction beside this ship's serial animation: damage number,
			// impact effect, shield bar, hull bar, then the explosion or a short pause.
			ParallelTaskCollection t = new ParallelTaskCollection();
			SerialTaskCollection shipDamageAnimation = new SerialTaskCollection();


			Color32 c2 = GetDamageEffectivenessColor(shipInCol, c);
			// The number shown is the shield taken plus the final hull damage, coloured by
			// GetDamageEffectivenessColor for this ship.
			shipDamageAnimation.Add(UpdateDisplayDamageCoroutine(0, shieldTextDmgToShow + (int)dmg, string.Empty, c2, c2));

			shipDamageAnimation.Add(HardcodedSuperMassCannonHitTarget(c, seqData));
			shipDamageAnimation.Add(UpdateShieldBar(c, shieldTextDmgToShow));
			shipDamageAnimation.Add(UpdateHPBar(c, (int)dmg));
			// A ship that survives always ends the chain. A destroyed ship passes it on only
			// with power left over.
			if(c.hp <= 0) {
				// The flag is set at build time; the ExplodeShip task queued with it plays the
				// explosion when the chain reaches this ship.
				c.IsScheduledToExplode = true;
				shipDamageAnimation.Add(ExplodeShip(c));

				hasPowerLeftOver = weaponDamage > 0;
			}
			else {
				shipDamageAnimation.Add(DelayCoroutine(0.5f));
				hasPowerLeftOver = false;
			}
			t.Add(CameraOnReceiveDamage(c, !isOwnSide));
			t.Add(shipDamageAnimation);
			shipSeqDamageList.Add(t);
			// Shield and hull popup numbers go into the post-action collection, so they appear
			// after the whole action sequence.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), c, shieldTextDmgToShow, (int)dmg, 0.4f);
		}
		// Projectile and camera run first, then the per-ship chain, then a one-second pause; on
		// completion ships and camera are reset.
		seqData.GetSeqAction().Add(projectileCam);
		seqData.GetSeqAction().Add(shipSeqDamageList);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}

	/// <summary>
	/// Waits half a second, then spawns the muzzle effect and a projectile one unit ahead of the
	/// attacker and slides the projectile WEAPON_TRAVEL_DISTANCE along the attacker's forward axis
	/// in 0.4 seconds. The coroutine ends right after starting the tween and the sound, without
	/// waiting for the projectile to arrive.
	/// </summary>
	private IEnumerator HardcodedSuperMassCannonFire(ShipCombat c, ActionSeqData seqData) {
		if(c == null) {
			yield break;
		}
		if(seqData == null) {
			yield break;
		}
		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 1.0f;
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		float elapsedTime = 0.0f;
		// Time.deltaTime accumulates once per frame, so the wait lasts at least 0.5 seconds and
		// ends on the first frame past it.
		while(elapsedTime < 0.5) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		GameObject weaponOnShoot = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_shoot", spawnPosition, c.go.transform.rotation, 3f);
		weaponOnShoot.SetActive(true);
		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_Projectile", spawnPosition, c.go.transform.rotation, 3f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			// Both flags are set only when the projectile prefab has a ProjectilePrefabScript on
			// itself or a child.
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.4f);
		
		iTween.MoveTo(weaponPrefab, tweenArgs);
		
		AudioManager.current.play_sfx("sfx_railgun", false);
	}

	/// <summary>
	/// Replays the shot reaching one ship: a projectile starts half the travel distance in front of
	/// c and flies through it to a point a full travel distance behind it in 0.6 seconds. The
	/// explosion effect and sound go off at c's position 0.2 seconds after launch.
	/// </summary>
	private IEnumerator HardcodedSuperMassCannonHitTarget(ShipCombat c, ActionSeqData seqData) {
		if(c == null) {
			yield break;
		}
		if(seqData == null) {
			yield break;
		}
		
		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE * 0.5f;

		// A helper object placed at the spawn point and turned toward c supplies the rotation that
		// aims the projectile at the ship.
		GameObject spawnObject = new GameObject();
		spawnObject.transform.position = spawnPosition;
		spawnObject.transform.LookAt(c.go.transform);

		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_Projectile", spawnPosition, spawnObject.transform.rotation, 3f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", c.go.transform.position - c.go.transform.forward * WEAPON_TRAVEL_DISTANCE );
		tweenArgs.Add("time", 0.6f);
		
		iTween.MoveTo(weaponPrefab, tweenArgs);

		float elapsedTime = 0.0f;
		while(elapsedTime < 0.2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject explosion = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_explosion", c.go.transform.position, weaponPrefab.transform.rotation, 3f);
		explosion.SetActive(true);
		AudioManager.current.play_sfx("explosion", false);
	}

	/// <summary>
	/// Takes action from the target and gives it to the attacker at once; the queued tasks only
	/// show the UFO flight and beam, then refresh both action bars.
	/// </summary>
	private void ProcessAbduct(ActionSeqData seqData) {
		if(seqData == null || seqData.activeShip == null) {
			return;
		}
		ShipCombat activeShip = seqData.activeShip;
		
		// get a target first
		ShipCombat target = IsValidTarget(activeShip.target) ? activeShip.target :
			GetSingleTarget(activeShip);
		if(target == null) {
			return;
		}
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, target));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));	// attacker
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));	// target

		ParallelTaskCollection seq = new ParallelTaskCollection();

		// Example: if GetShipActionPercent returns 0.4 and currentMaxAction is 250, 100 is taken
		// from the target and 100 added to the attacker.
		float shipActionPercentage = target.GetShipActionPercent();
		float lostShipActionLength = target.currentMaxAction * shipActionPercentage;
		target.AddShipAction(-lostShipActionLength);
		activeShip.AddShipAction(lostShipActionLength);

		CameraSequence targetCameraSequence = new CameraSequence();
		targetCameraSequence.cameraStartPosition = new Vector3(-1.6f, -0.7f, 1.9f);
		targetCameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.3f, 0.0f);
		targetCameraSequence.alwaysLookAt = true;
		targetCameraSequence.isUsingPath = false;
		targetCameraSequence.cameraEndPosition = new Vector3(-0.6f, -0.1f, 2f);
		targetCameraSequence.duration = 5f;
		targetCameraSequence.minDuration = 4f;
		// The camera sequence is framed on the target, since the UFO flies to it.
		seq.Add(PlayCameraSequence(target, targetCameraSequence));

		seq.Add(HardcodedUFOFire(activeShip, target, seqData));
		seq.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

		seqData.GetSeqAction().Add(seq);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		// Delegates run in the order they were added, so ShowHpPanel(true) runs after ship and
		// camera positions are reset.
		seqData.GetSeqAction ().onComplete += () => ShowHpPanel (true);
		
		// The post-action collection redraws both action bars after the change made above; when it
		// completes the turn ends and the damage info panel is cleared.
		seqData.GetSeqPostAction().Add(UpdateActionBar(activeShip));
		seqData.GetSeqPostAction().Add(UpdateActionBar(target));
		seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
		seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
		seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
	}

	/// <summary>
	/// Flies the attacker c from a far point to just beside t along three offsets converted
	/// relative to t, over 2.6 seconds with sine easing. After 2.8 seconds, 0.2 past the flight, it
	/// spawns the beam effect 0.23 units below the attacker.
	/// </summary>
	private IEnumerator HardcodedUFOFire(ShipCombat c, ShipCombat t, ActionSeqData seqData) {
		if(c == null || t == null) {
			yield break;
		}
		if(seqData == null) {
			yield break;
		}

		float duration = 2.6f;
		Vector3[] path = new Vector3[3];
		path[0] = ConvertCameraSequenceVector(t, new Vector3(-7.574796f, 2.656111f, -4.542941f));
		path[1] = ConvertCameraSequenceVector(t, new Vector3(-2.403818f, 0.6190351f, -1.430122f));
		path[2] = ConvertCameraSequenceVector(t, new Vector3(0.07766515f, 0.6898007f, 0.06241226f));
		
		// The attacker is snapped to the first path point before the tween, so the flight starts
		// from the same place wherever the ship was.
		c.go.transform.position = path[0];
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", duration);
		tweenArgs.Add("path", path);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(c.go, tweenArgs);

		AudioManager.current.play_sfx("combat/ship_specials/sfx_ufo_drone", false);

		float elapsedTime = 0.0f;
		while(elapsedTime < 2.8f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject beam = CombatUIUtil.current.GetFxObject("fx_UfoSpecial", c.go.transform.position + c.go.transform.up * -0.23f, c.go.transform.rotation, 3f);
		beam.SetActive(true);
	}

	/// <summary>
	/// Hits every ship on the chosen roster that passes IsValidTarget, each with up to 15% of the
	/// attacker's own maximum hp. Damage is applied while building, and bar updates and explosions
	/// are queued in the post-action collection. If no ship qualifies, nothing is queued, not even
	/// the attacker's positioning.
	/// </summary>
	private void ProcessTimeOnTarget(ActionSeqData seqData) {
		if(seqData == null || seqData.activeShip == null) {
			return;
		}
		ShipCombat activeShip = seqData.activeShip;

		// get a target first
		ShipCombat target = null;
		List<ShipCombat> lockedShipsCache = new List<ShipCombat>();

		// A team ship takes rightChars and any other ship leftChars, the same side split as the
		// cannon's grid choice.
		ShipCombat[] lockedShipTargets = !activeShip.isTeam() ? leftChars : rightChars;
		if(lockedShipTargets == null) {
			return;
		}
		for(int i = 0; i < lockedShipTargets.Length; ++i) {
			if(!IsValidTarget(lockedShipTargets[i])) {
				continue;
			}
			lockedShipsCache.Add(lockedShipTargets[i]);
		}
		if(lockedShipsCache.Count == 0) {
			return;
		}

		ParallelTaskCollection projectileCam = new ParallelTaskCollection();

		int shipInColumn = 1;
		// Example: an attacker with 20000 max hp sends 3000 into ProcessShipDamage for each
		// target, and each call's result is added to the total shown.
		float maxSpecialDamage = activeShip.hpMax * 0.15f;
		int accumulatedDamage = 0;

		CameraSequence targetCameraSequence = new CameraSequence();
		targetCameraSequence.cameraStartPosition = new Vector3(0.7f, -0.2f, 1.073f);
		targetCameraSequence.cameraLookAtPosition = new Vector3(0.0f, -0.15f, 0.14f);
		targetCameraSequence.alwaysLookAt = false;
		targetCameraSequence.isUsingPath = false;
		targetCameraSequence.cameraEndPosition = new Vector3(0.744f, 0.0f, 2.128f);
		targetCameraSequence.duration = 3.2f;
		targetCameraSequence.minDuration = 3.2f;
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		projectileCam.Add(PlayCameraSequence(activeShip, targetCameraSequence));

		projectileCam.Add(HardcodedFighterLaunch(activeShip, seqData));
		ParallelTaskCollection hardcoded = new ParallelTaskCollection();
		float shieldBeforeDamage;
		float hpBeforeDamage;
		for(int i = 0; i < lockedShipsCache.Count; ++i) {
			target = lockedShipsCache[i];
			shieldBeforeDamage = target.shieldHp;
			hpBeforeDamage = target.hp;
			// ProcessShipDamage changes the target's shield and hp here, so the readings taken
			// just above give the shield and hull amounts to display.
			var damage = ProcessShipDamage(maxSpecialDamage, shipInColumn, activeShip, target);
			accumulatedDamage += (int)damage;
			// Only the first target is positioned for the cinematic and gets the close-up camera
			// and the fighter attack effect; the others get only their bars, popups and explosion.
			if(i == 0) {
				targetCameraSequence = new CameraSequence();
				targetCameraSequence.cameraStartPosition = new Vector3(0.5f, -0.3f, 1.8f);
				targetCameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.2f, 0.3f);
				targetCameraSequence.alwaysLookAt = true;
				targetCameraSequence.isUsingPath = false;
				targetCameraSequence.cameraEndPosition = new Vector3(1.8f, 1.0f, -1.7f);
				targetCameraSequence.duration = 6.2f;
				targetCameraSequence.minDuration = 3.2f;
				seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));
				hardcoded.Add(PlayCameraSequence(target, targetCameraSequence));
				hardcoded.Add(HardcodedFighterAttack(target, seqData));
			}
			

			SerialTaskCollection shipSeqDamageList = new SerialTaskCollection();
			
			int shieldTextDmgToShow = (int)(shieldBeforeDamage - target.shieldHp);
			int hullTextDmgToShow = (int)(hpBeforeDamage - target.hp);
			// The hull popup uses the returned damage minus the shield part, while the hull bar
			// below uses the measured hp drop.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldTextDmgToShow, (int)damage - shieldTextDmgToShow, 0.4f);

			shipSeqDamageList.Add(UpdateShieldBar(target, shieldTextDmgToShow));
			shipSeqDamageList.Add(UpdateHPBar(target, hullTextDmgToShow));
			if(target.hp <= 0) {
				target.IsScheduledToExplode = true;
				shipSeqDamageList.Add(ExplodeShip(target));
			}
			// Each target's bar updates form one serial list in the post-action collection, so the
			// lists play in roster order after the action sequence.
			seqData.GetSeqPostAction().Add(shipSeqDamageList);
		}
		projectileCam.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, Utils.TextureType.Skill, 0.0f));
		Color32 c = PopupTextColorRedTop;
		// Shows the combined damage of all targets as one figure in the red top colour, rather
		// than one figure per ship.
		UpdateDisplayDamage(0, accumulatedDamage, string.Empty, c, c);

		seqData.GetSeqAction().Add(projectileCam);
		// The launch and its camera run first, then the first target's close-up and attack, then a
		// one-second pause.
		seqData.GetSeqAction().Add(hardcoded);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		seqData.GetSeqAction ().onComplete += () => ShowHpPanel (true);
		seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
		seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
	}

	/// <summary>
	/// Launches twelve fighter effects from the attacker in three waves of four, delayed 0, 0.5 and
	/// 1 second, each wave reusing the same four paths converted relative to c. Nothing here yields
	/// a frame, so the coroutine finishes on its first step and the flights go on under iTween.
	/// </summary>
	private IEnumerator HardcodedFighterLaunch(ShipCombat c, ActionSeqData seqData) {
		if(c == null) {
			yield break;
		}
		if(seqData == null) {
			yield break;
		}

		Vector3[] path1 = new Vector3[4];
		path1[0] = ConvertCameraSequenceVector(c, new Vector3(0.0003046989f, 0.1194651f, -0.3827878f));
		path1[1] = ConvertCameraSequenceVector(c, new Vector3(-0.06588356f, 0.1299017f, 0.6587427f));
		path1[2] = ConvertCameraSequenceVector(c, new Vector3(-0.2608809f, 0.3175993f, 2.504645f));
		path1[3] = ConvertCameraSequenceVector(c, new Vector3(-1.097008f, -1.455982f, 5.563959f));
		Vector3[] path2 = new Vector3[4];
		path2[0] = ConvertCameraSequenceVector(c, new Vector3(0.02145682f, 0.04847345f, -0.01509956f));
		path2[1] = ConvertCameraSequenceVector(c, new Vector3(-0.02206443f, 0.06194565f, 1.015117f));
		path2[2] = ConvertCameraSequenceVector(c, new Vector3(0.3461211f, -0.0691458f, 2.756126f));
		path2[3] = ConvertCameraSequenceVector(c, new Vector3(-0.2360523f, -0.7351384f, 6.738425f));
		Vector3[] path3 = new Vector3[4];
		path3[0] = ConvertCameraSequenceVector(c, new Vector3(0.2971206f, -0.1020345f, -0.245636f));
		path3[1] = ConvertCameraSequenceVector(c, new Vector3(0.2406559f, -0.1198393f, 0.7780906f));
		path3[2] = ConvertCameraSequenceVector(c, new Vector3(0.01004803f, -0.2752435f, 3.11846f));
		path3[3] = ConvertCameraSequenceVector(c, new Vector3(0.5626476f, 0.9889214f, 5.666695f));
		Vector3[] path4 = new Vector3[4];
		path4[0] = ConvertCameraSequenceVector(c, new Vector3(-0.3125722f, -0.102363f, -0.2579047f));
		path4[1] = ConvertCameraSequenceVector(c, new Vector3(-0.14265f, -0.104046f, 0.7601355f));
		path4[2] = ConvertCameraSequenceVector(c, new Vector3(0.7243535f, -0.009878874f, 2.591536f));
		path4[3] = ConvertCameraSequenceVector(c, new Vector3(-0.735862f, 1.684914f, 5.377687f));

		// Each fighter's last GetFxObject argument equals the tween time of its path: 4.5, 5.0,
		// 4.5 and 4.6 for paths one to four.
		GameObject fighter1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 4.5f);
		fighter1.SetActive(true);
		GameObject fighter2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 5.0f);
		fighter2.SetActive(true);
		GameObject fighter3 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.5f);
		fighter3.SetActive(true);
		GameObject fighter4 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path4[0], c.go.transform.rotation, 4.6f);
		fighter4.SetActive(true);

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path1);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter1, tweenArgs);

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 5.0f);
		tweenArgs.Add("path", path2);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter2, tweenArgs);

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path3);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter3, tweenArgs);

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.6f);
		tweenArgs.Add("path", path4);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter4, tweenArgs);



		// The second wave spawns at the same start points, but its tweens carry a 0.5 second
		// delay, so these fighters wait there before following the first wave.
		GameObject fighter5 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 4.5f);
		fighter5.SetActive(true);
		GameObject fighter6 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 5.0f);
		fighter6.SetActive(true);
		GameObject fighter7 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.5f);
		fighter7.SetActive(true);
		GameObject fighter8 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path4[0], c.go.transform.rotation, 4.6f);
		fighter8.SetActive(true);

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path1);
		tweenArgs.Add("delay", 0.5f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter5, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 5.0f);
		tweenArgs.Add("path", path2);
		tweenArgs.Add("delay", 0.5f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter6, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path3);
		tweenArgs.Add("delay", 0.5f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter7, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.6f);
		tweenArgs.Add("path", path4);
		tweenArgs.Add("delay", 0.5f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter8, tweenArgs);


		
		// The third wave repeats the pattern with a one-second delay.
		GameObject fighter9 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 4.5f);
		fighter9.SetActive(true);
		GameObject fighter10 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 5.0f);
		fighter10.SetActive(true);
		GameObject fighter11 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.5f);
		fighter11.SetActive(true);
		GameObject fighter12 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path4[0], c.go.transform.rotation, 4.6f);
		fighter12.SetActive(true);

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path1);
		tweenArgs.Add("delay", 1.0f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter9, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 5.0f);
		tweenArgs.Add("path", path2);
		tweenArgs.Add("delay", 1.0f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter10, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.5f);
		tweenArgs.Add("path", path3);
		tweenArgs.Add("delay", 1.0f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter11, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", 4.6f);
		tweenArgs.Add("path", path4);
		tweenArgs.Add("delay", 1.0f);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(fighter12, tweenArgs);
	}

}
