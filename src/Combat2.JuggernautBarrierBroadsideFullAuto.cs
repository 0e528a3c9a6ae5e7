/*
 * Builds the combat sequences for four ship special skills, plus one extra ram-hit coroutine.
 * Barrier Rush fully charges the attacker's shield and then rams, damaging both ships. Broadside
 * Barrage and Energy Barrage each hit the first valid ship in every enemy column. Full Auto hits
 * every valid ship in the chosen target's enemy row. Each Process method changes ship shields and
 * hp at once, then queues Svelto task collections (parallel ones run their members together,
 * serial ones in order) into the ActionSeqData's start-turn, action and post-action sequences so
 * the visuals play later. Each Process method also hooks ResetAllShipPositions and
 * ResetCameraPosition to the action sequence's completion, because its cinematic moves ships and
 * the camera. The Hardcoded coroutines stop iTween motion on both ships before moving them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Svelto.Tasks;
using Svelto.Tasks.Enumerators;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class Combat2 : MonoBehaviour
{
	#region SPECIAL SKILL JUGGERNAUT COROUTINES
	/// <summary>
	/// Has no yield except the guard's yield break, so its whole body runs on the first step the
	/// task runner takes. It spawns a ram helper on the rammer and starts a 2 second ram toward the
	/// target's current position.
	/// </summary>
	private IEnumerator HardcodedJuggernautRamFireHit(ShipCombat c, ShipCombat t)
	{
		// As this is an iterator, the null check runs when the coroutine is first advanced, not
		// when the method is called.
		if (c == null || t == null)
			yield break;

		GameObject rammer = c.go;
		// Stops any running tween on each ship so it cannot fight the position changes made by the
		// ram.
		iTween.Stop(rammer);

		GameObject ramTarget = t.go;
		iTween.Stop(ramTarget);

		// The helper starts with the rammer's pose, so its forward axis matches the rammer's.
		GameObject shipRammingHelper = (GameObject) Instantiate(Resources.Load("Ships/ShipRammingHelper"),
			                               rammer.transform.position, rammer.transform.rotation);
		// Parenting makes the helper follow the rammer. The next line then pushes it one unit
		// ahead along that shared forward axis.
		shipRammingHelper.transform.parent = rammer.transform;
		shipRammingHelper.transform.position += shipRammingHelper.transform.forward * 1f;
		// The lookup searches the rammer's own hierarchy, so it is expected to find the
		// ShipRammingScript on the helper just parented. Another child carrying the same script
		// could be found instead.
		ShipRammingScript script = rammer.GetComponentInChildren<ShipRammingScript>();
		script.fxExplosionName = "fx_Explosion1";
		script.sfxExplosionName = "explosion";
		script.parentShip = rammer;
		script.targetShip = ramTarget;
		// The target position is copied once here, so later movement of the target does not change
		// where the ram heads.
		script.targetPosition = ramTarget.transform.position;
		script.duration = 2f;
		script.StartRam();
		// The helper lives 3 seconds, one second longer than the 2 second ram duration set above.
		Destroy(shipRammingHelper, 3f);
	}

	/// <summary>
	/// Barrier Rush: This skill will shield the ship to full and ram the enemy ship, dealing damage 
	/// to both the attacker and the target.
	/// </summary>
	private void ProcessBarrierRush(ActionSeqData seqData)
	{
		// Without an active ship there is nothing to queue, and the sequences are left untouched.
		if (seqData == null || seqData.activeShip == null)
			return;

		ShipCombat attackerShip = seqData.activeShip;
		// Keeps the attacker's current target if it is still valid, and otherwise asks
		// GetSingleTarget for one. A null result ends the skill before any shield or damage
		// change.
		ShipCombat targetShip = IsValidTarget(attackerShip.target) ? attackerShip.target : GetSingleTarget(attackerShip);
		if (targetShip == null)
			return;

		// seqAction runs the shield bar, the camera, the fire coroutine and the skill banner
		// together. seqWhole holds the hit phase and is added to the action sequence after
		// seqAction.
		ParallelTaskCollection seqAction = new ParallelTaskCollection();
		SerialTaskCollection seqWhole = new SerialTaskCollection();

		//Shield the ship to max
		float originalShieldValue;
		// A ship with zero maximum shield skips the charge and the charge sound entirely.
		if (attackerShip.shieldHpMax != 0)
		{
			originalShieldValue = attackerShip.shieldHp;
			attackerShip.HealShield(attackerShip.shieldHpMax * 1f);
			// The amount is old shield minus new shield, so a gain gives a negative number. If
			// healing raises a shield of 20 to 100, the bar receives -80.
			seqAction.Add(UpdateShieldBar(attackerShip, originalShieldValue - attackerShip.shieldHp,
				"combat/ship_specials/sfx_shield_charge"));
		}

		//Animation: Attacker turn towards target
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(attackerShip, targetShip, 0.8f));
		//Move ships together thru script after turning
		int directionModifier = attackerShip.isTeam() ? 1 : -1;
		// Runs only after the turn animation finishes. It lifts the attacker 50 units so the
		// cinematic is clear of the formation, then sets the target 6 units ahead and 3 units to
		// the side. directionModifier puts the target on the attacker's right for team ships and
		// on the left otherwise.
		seqData.GetSeqStartTurn().onComplete += () =>
		{
			attackerShip.go.transform.position += new Vector3(0, 50, 0);
			targetShip.go.transform.position = attackerShip.go.transform.position + (attackerShip.go.transform.forward * 6) +
			                                   (attackerShip.go.transform.right * 3f * directionModifier);
		};

		//Display damage info
		CameraSequence camSequence = new CameraSequence();
		camSequence.cameraStartPosition = new Vector3(1.7f, 0.3f, 2f);
		camSequence.cameraLookAtPosition = new Vector3(0f, 0f, 0.5f);
		camSequence.alwaysLookAt = true;
		camSequence.isUsingPath = false;
		camSequence.cameraEndPosition = new Vector3(0.8f, 0.3f, -4.3f);
		// Duration and minimum duration are equal, so this shot always lasts 1.8 seconds.
		camSequence.duration = 1.8f;
		camSequence.minDuration = 1.8f;
		seqAction.Add(PlayCameraSequence(attackerShip, camSequence)); ;

		seqAction.Add(HardcodedBarrierRushFire(attackerShip, targetShip, seqData));
		seqAction.Add(DisplayDamageInfoCoroutine(attackerShip.ShipSpecialName, attackerShip.ShipSpecialIconName,
			Utils.TextureType.Skill));

		//Calculate Shield Damage
		float damage = attackerShip.shieldHpMax * 1f;
		// The blast strength is the attacker's full shield maximum as Energy damage. It hits the
		// attacker itself first, then the same value hits the target. With a zero shield maximum
		// it is 0.
		float dmgAfterShield = 0f;
		int damageType = (int) Weapon.DamageType.Energy;
		int damageShieldPopup = 0;
		int damageHullPopup = 0;
		// The shield value is captured before CalculateDmgAfterShield, because the popup amount is
		// read as before minus after. That call reduces the ship's shieldHp, so moving this line
		// after it would yield a popup of 0.
		int shieldBeforeDmg = (int) attackerShip.shieldHp;
		if (attackerShip.shieldHp > 0)
		{
			dmgAfterShield = CombatUtil.CalculateDmgAfterShield(damage, damageType, attackerShip);
			damageShieldPopup = shieldBeforeDmg - (int) attackerShip.shieldHp;
		}
		else
		{
			// With no shield left, the whole amount goes to the hull calculation.
			dmgAfterShield = damage;
		}

		//Calculate Hull Damage
		if (dmgAfterShield != 0)
		{
			// The attacker is passed as both source and victim of the self-damage. The rounded
			// integer is used both for the hp loss and for the popup, so the two always agree.
			dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, attackerShip, attackerShip);
			damageHullPopup = CombatUtil.toNearestInt(dmgAfterShield);
			attackerShip.receiveDamage(damageHullPopup);
		}
		//Action
		SerialTaskCollection attackerPostAction = new SerialTaskCollection();
		// The 0.8 second delay holds the popups and bar updates back until the hit visuals have
		// started.
		attackerPostAction.Add(DelayCoroutine(0.8f));
		CreatePopupTextShieldAndHull(attackerPostAction, attackerShip, damageShieldPopup, damageHullPopup, 0.4f);
		attackerPostAction.Add(UpdateShieldBar(attackerShip, damageShieldPopup, string.Empty));
		attackerPostAction.Add(UpdateHPBar(attackerShip, damageHullPopup));
		// hp is checked right after receiveDamage. The ship is flagged as scheduled to explode
		// now, while the explosion itself only plays when this post-action reaches it.
		if (attackerShip.hp <= 0)
		{
			attackerShip.IsScheduledToExplode = true;
			attackerPostAction.Add(ExplodeShip(attackerShip));
		}

		seqData.GetSeqPostAction().Add(attackerPostAction);

		//Calculate Shield Damage
		dmgAfterShield = 0f;
		// These counters are reset so the target's popups never show the attacker's self-damage
		// values.
		damageShieldPopup = 0;
		damageHullPopup = 0;
		shieldBeforeDmg = (int)targetShip.shieldHp;
		if (targetShip.shieldHp > 0)
		{
			// The target takes the same amount that the attacker took, before its own shield and
			// resistances apply.
			dmgAfterShield = CombatUtil.CalculateDmgAfterShield(damage, damageType, targetShip);
			damageShieldPopup = shieldBeforeDmg - (int)targetShip.shieldHp;
		}
		else
		{
			dmgAfterShield = damage;
		}

		//Calculate Hull Damage
		if (dmgAfterShield != 0)
		{
			// Here the attacker is the source, so the target's own modifiers apply against the
			// attacker's stats.
			dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, attackerShip, targetShip);
			damageHullPopup = CombatUtil.toNearestInt(dmgAfterShield);
			targetShip.receiveDamage(damageHullPopup);
		}

		SerialTaskCollection targetPostAction = new SerialTaskCollection();
		targetPostAction.Add(DelayCoroutine(0.8f));
		CreatePopupTextShieldAndHull(targetPostAction, targetShip, damageShieldPopup, damageHullPopup, 0.4f);
		targetPostAction.Add(UpdateShieldBar(targetShip, damageShieldPopup, string.Empty));
		targetPostAction.Add(UpdateHPBar(targetShip, damageHullPopup));
		if (targetShip.hp <= 0)
		{
			targetShip.IsScheduledToExplode = true;
			targetPostAction.Add(ExplodeShip(targetShip));
		}

		seqData.GetSeqPostAction().Add(targetPostAction);

		//Animation
		ParallelTaskCollection camRamEffectHitPara = new ParallelTaskCollection();
		// The ram impact, a white fade and the damage number followed by the target camera all run
		// together. Inside camRamEffectHitSerial the number appears before the camera shot starts.
		SerialTaskCollection camRamEffectHitSerial = new SerialTaskCollection();
		camSequence = new CameraSequence();
		camSequence.cameraStartPosition = new Vector3(-1.4f, 0.6f, 0.9f);
		camSequence.cameraLookAtPosition = new Vector3(3.7f, -1.8f, 0f);
		camSequence.alwaysLookAt = true;
		camSequence.isUsingPath = false;
		camSequence.cameraEndPosition = new Vector3(-1.1f, 0.6f, -0.4f);
		camSequence.duration = 3f;
		camSequence.minDuration = 1f;
		Color32 colorToUse = GetDamageEffectivenessColor(damageType, targetShip);
		// The big number shows only the target's shield plus hull loss. The attacker's self-damage
		// appears in its popups alone.
		camRamEffectHitSerial.Add(UpdateDisplayDamageCoroutine(0, damageShieldPopup + damageHullPopup, string.Empty, colorToUse, colorToUse, null, null));
		camRamEffectHitSerial.Add(PlayCameraSequence(targetShip, camSequence)); ;

		camRamEffectHitPara.Add(HardcodedBarrierRushFireHit(attackerShip, targetShip));
		camRamEffectHitPara.Add(FadeToWhite(1.2f));
		camRamEffectHitPara.Add(camRamEffectHitSerial);

		seqWhole.Add(camRamEffectHitPara);

		// The action sequence receives the charge/approach phase, then the hit phase, then a 1
		// second pause.
		seqData.GetSeqAction().Add(seqAction);
		seqData.GetSeqAction().Add(seqWhole);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		// The ships were lifted and moved for the cinematic, so their positions are restored once
		// the action finishes.
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}

	/// <summary>
	/// Plays the approach. The target is turned sideways and drifts 3 units over 6 seconds, while
	/// the attacker gets a fire shield effect and eases 1 unit forward over 3 seconds. The body
	/// runs in one step, and the tweens continue on their own until HardcodedBarrierRushFireHit
	/// stops them.
	/// </summary>
	private IEnumerator HardcodedBarrierRushFire(ShipCombat c, ShipCombat t, ActionSeqData seqData)
	{
		if (c == null || t == null)
			yield break;

		AudioManager.current.play_sfx("sfx_thrusters2", false);

		GameObject rammer = c.go;
		iTween.Stop(rammer);

		GameObject ramTarget = t.go;
		iTween.Stop(ramTarget);

		// Rotation sign depends on the attacker's side: a team attacker turns the target +90
		// degrees, an enemy attacker -90 degrees.
		if (!c.isTeam())
		{
			ramTarget.transform.Rotate(0, -90, 0);
		}
		else
		{
			ramTarget.transform.Rotate(0, 90, 0);
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		// The drift destination is computed after the rotation, so it follows the target's new
		// forward axis.
		tweenArgs.Add("position", ramTarget.transform.position + (ramTarget.transform.forward * 3f));
		tweenArgs.Add("time", 6f);
		iTween.MoveTo(ramTarget, tweenArgs);

		//Add the shield to the attacker
		GameObject fireRamShield = CombatUIUtil.current.GetFxObject("fx_FireRamShield", 
			c.go.transform.position + c.go.transform.forward * 0.6f,
			c.go.transform.rotation, 4f);
		fireRamShield.SetActive(true);
		// Parenting makes the fire shield ride along with the rammer's tween below.
		fireRamShield.transform.parent = c.go.transform;

		tweenArgs = new Hashtable();
		// easeInCubic starts slowly and speeds up, building toward the impact.
		tweenArgs.Add("easeType", "easeInCubic");
		tweenArgs.Add("position", rammer.transform.position + (rammer.transform.forward * 1f));
		tweenArgs.Add("time", 3f);
		iTween.MoveTo(rammer, tweenArgs);
	}

	/// <summary>
	/// Same ram setup as HardcodedJuggernautRamFireHit, with two differences. The rammer first
	/// faces the target, and the ram lasts 1.5 seconds.
	/// </summary>
	private IEnumerator HardcodedBarrierRushFireHit(ShipCombat c, ShipCombat t)
	{
		if (c == null || t == null)
			yield break;

		GameObject rammer = c.go;
		// These stops cut off the drift and approach tweens that HardcodedBarrierRushFire started.
		iTween.Stop(rammer);

		GameObject ramTarget = t.go;
		iTween.Stop(ramTarget);

		//Rotate the rammer towards its target
		c.go.transform.LookAt(t.go.transform);
		// The helper copies the rammer's rotation after the LookAt, so its one-unit forward offset
		// points at the target.
		GameObject shipRammingHelper = (GameObject) Instantiate(Resources.Load("Ships/ShipRammingHelper"),
			                               rammer.transform.position, rammer.transform.rotation);
		shipRammingHelper.transform.parent = rammer.transform;
		shipRammingHelper.transform.position += shipRammingHelper.transform.forward * 1f;
		ShipRammingScript script = rammer.GetComponentInChildren<ShipRammingScript>();
		script.fxExplosionName = "fx_Explosion1";
		script.sfxExplosionName = "explosion";
		script.parentShip = rammer;
		script.targetShip = ramTarget;
		script.targetPosition = ramTarget.transform.position;
		// The ram lasts 1.5 seconds, while the helper is destroyed after 3 seconds.
		script.duration = 1.5f;
		script.StartRam();
		Destroy(shipRammingHelper, 3f);
	}
	#endregion SPECIAL SKILL BARRIER RUSH COROUTINES

	#region SPECIAL SKILL BROADSIDE BARRAGE
	/// <summary>
	/// Picks up to three targets, the first valid ship in each enemy column, and applies 1.5 times
	/// the attacker's Physical weapon damage to each. The turret volley is queued once, and a
	/// per-target damage and explosion sequence is queued for each target.
	/// </summary>
	private void ProcessBroadsideBarrage(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
			return;

		ShipCombat attackerShip = seqData.activeShip;
		ShipCombat target = null;
		bool isTeam = attackerShip.isTeam();
		// Team ships aim at rightFormationGrid and enemy ships at leftFormationGrid.
		ShipCombat[,] targetGrid;
		List<ShipCombat> targets = new List<ShipCombat>();

		//GET THE FIRST VALID TARGET IN EACH COLUMN
		if (isTeam)
			targetGrid = rightFormationGrid;
		else
			targetGrid = leftFormationGrid;

		// Grids are indexed [row, col]. For each of the 3 columns, rows are scanned from 0 and the
		// break leaves only the row loop. If column 0 has row 0 empty and row 1 valid, row 1 is
		// taken, and the scan moves on to column 1.
		for (int col = 0; col < 3; col++)
		{
			for (int row = 0; row < 3; row++)
			{
				target = targetGrid[row, col];
				if (IsValidTarget(target))
				{
					targets.Add(target);
					break;
				}
			}
		}

		// With no valid ship in any column, the skill queues nothing.
		if (targets.Count == 0)
			return;
			
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(attackerShip, true));

		ParallelTaskCollection seqAction = new ParallelTaskCollection();
		SerialTaskCollection singleTargetAction = new SerialTaskCollection();

		// The prefab script supplies the diagonal turret directions, and the skill stops here
		// without it.
		ShipPrefabScript attackerShipPrefab = attackerShip.go.GetComponentInChildren<ShipPrefabScript>();
		if (attackerShipPrefab == null)
			return;

		Vector3 diagTurretDirection = Vector3.zero;
		SerialTaskCollection seqFireAnimation = new SerialTaskCollection();
		ParallelTaskCollection seqFireEffect = new ParallelTaskCollection();

		//Selects which diagonal direction cannons should fire depending on Team or Not
		if (isTeam)
			diagTurretDirection = attackerShipPrefab.TurretDirectionDiagonalRight;
		else
			diagTurretDirection = attackerShipPrefab.TurretDirectionDiagonalLeft;

		// Both volleys sit in one parallel collection, so the physical and energy cannon fire play
		// at the same time.
		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Physical, diagTurretDirection,
			2, 2f, 0.3f, 0.1f,
			"fx_CannonFire1", "fx_CannonProjectile", "sfx_cannonfire3"));
		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Energy, diagTurretDirection,
			1, 2f, 0.3f, 0.15f,
			"fx_CannonFire2", "fx_CannonProjectile2", "sfx_cannonfire2"));

		// The turrets animate first. seqFireEffect only starts once they have turned.
		seqFireAnimation.Add(AnimateShipTurrets(attackerShip, diagTurretDirection, true, true));
		seqFireAnimation.Add(seqFireEffect);

		seqAction.Add(seqFireAnimation);

		CameraSequence camSequence = new CameraSequence();
		camSequence.cameraStartPosition = new Vector3(1f, 0.4f, 2f);
		camSequence.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
		camSequence.alwaysLookAt = false;
		camSequence.isUsingPath = false;
		camSequence.cameraEndPosition = new Vector3(1f, 0.4f, 1f);
		camSequence.duration = 5f;
		camSequence.minDuration = 3f;
		seqAction.Add(PlayCameraSequence(attackerShip, camSequence)); ;
		seqAction.Add(DisplayDamageInfoCoroutine(attackerShip.ShipSpecialName, attackerShip.ShipSpecialIconName,
			Utils.TextureType.Skill));

		// These definitions drive only the projectile visuals passed to GenerateWeaponFireDef. The
		// damage dealt is computed separately below from the attacker's own weapons.
		string jsWeapon1 =
			"{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire1\"," +
			"\"PrefabWeapon\":\"fx_CannonProjectile\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
			
		string jsWeapon2 =
			"{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire2\"," +
			"\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";

		SimpleJSON.JSONNode jn1 = SimpleJSON.JSON.Parse(jsWeapon1);
		SimpleJSON.JSONNode jn2 = SimpleJSON.JSON.Parse(jsWeapon2);
		Weapon weaponPhysical = new Weapon();
		weaponPhysical.init(jn1);
		Weapon weaponEnergy = new Weapon();
		weaponEnergy.init(jn2);

		//GET DAMAGE - Splash Physical Damage
		int damageType = (int)Weapon.DamageType.Physical;
		//Get attacker Attack Base
		float damage = CombatUtil.GetTotalWeaponDamage(attackerShip, damageType);
		// With an attacker base of 40, each target receives 60 before shields and resistances.
		damage *= 1.5f;	//ADD BONUS FOR SPLASH DAMAGE

		float dmgAfterShield = 0f;
		int damageShieldPopup = 0;
		int shieldBeforeDmg = 0;

		//FIRE TO ALL 3 ENEMY SHIPS
		for (int i = 0; i < targets.Count; i++)
		{
			// target is reused from the selection loop and now walks the chosen list.
			target = targets[i];
			if (target == null)
				continue;
			
			// Each target's positioning coroutine is queued in the action sequence during this
			// loop. seqAction and singleTargetAction are added only after the loop.
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

			// Reset per target so a target without a shield does not show the previous target's
			// shield popup.
			damageShieldPopup = 0;
			// The value is captured before CalculateDmgAfterShield lowers the shield, so the popup
			// is before minus after.
			shieldBeforeDmg = (int)target.shieldHp;
			if (target.shieldHp > 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmgAfterShield(damage, damageType, target);
				damageShieldPopup = shieldBeforeDmg - (int)target.shieldHp;
			}
			else
			{
				dmgAfterShield = damage;
			}

			//Calculate Hull Damage
			if (dmgAfterShield != 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, attackerShip, target);
				// Hull damage is rounded up with a floor of 1: 12.2 becomes 13 and 0.3 becomes 1.
				// This branch is skipped when nothing gets past the shield, so the hull stays
				// untouched then.
				dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
				target.receiveDamage((int)dmgAfterShield);
			}

			ParallelTaskCollection seqTargetAction = new ParallelTaskCollection();
			SerialTaskCollection singleActionEffect = new SerialTaskCollection();

			//Action
			Color32 colorToUse = GetDamageEffectivenessColor(damageType, target);
			// The big number is the combined shield and hull loss for this one target.
			singleActionEffect.Add(UpdateDisplayDamageCoroutine(0, damageShieldPopup + (int)dmgAfterShield, 
				string.Empty, colorToUse, colorToUse));
			// The two weapon definitions fire at this target one after another, before the bars
			// update.
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponPhysical, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponEnergy, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(UpdateShieldBar(target, damageShieldPopup, string.Empty));
			singleActionEffect.Add(UpdateHPBar(target, (int) dmgAfterShield));
			// hp is read right after receiveDamage, so a ship reduced to 0 or less is flagged now
			// and its explosion is queued. A surviving ship gets a 0.5 second pause instead.
			if (target.hp <= 0)
			{
				target.IsScheduledToExplode = true;
				singleActionEffect.Add(ExplodeShip(target));
			}
			else
			{
				singleActionEffect.Add(DelayCoroutine(0.5f));
			}

			// The damage camera runs alongside the effect chain, while singleTargetAction plays
			// the targets one after another.
			seqTargetAction.Add(CameraOnReceiveDamage(target, !isTeam));
			seqTargetAction.Add(singleActionEffect);
			singleTargetAction.Add(seqTargetAction);

			// Popups go to the post-action sequence, using the same integer hull value that was
			// subtracted from hp.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, 
				damageShieldPopup, (int) dmgAfterShield, 0.4f);
		}

		seqData.GetSeqAction().Add(seqAction);
		// The volley/camera block is added before the per-target chain, followed by a 1 second
		// pause.
		seqData.GetSeqAction().Add(singleTargetAction);

		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}
	#endregion SPECIAL SKILL BROADSIDE BARRAGE

	#region SPECIAL SKILL ENERGY BARRAGE
	/// <summary>
	/// Same column-based target selection and flow as Broadside Barrage. It differs in three ways:
	/// it uses red laser projectiles with no muzzle effect, the explosion sound is empty, and the
	/// damage is computed as Energy.
	/// </summary>
	private void ProcessEnergyBarrage(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null)
			return;

		ShipCombat attackerShip = seqData.activeShip;
		ShipCombat target = null;
		bool isTeam = attackerShip.isTeam();
		ShipCombat[,] targetGrid;
		List<ShipCombat> targets = new List<ShipCombat>();

		//GET THE FIRST VALID TARGET IN EACH COLUMN
		if (isTeam)
			targetGrid = rightFormationGrid;
		else
			targetGrid = leftFormationGrid;

		// Takes the first valid ship in each of the 3 columns of the enemy grid, so there are at
		// most three targets.
		for (int col = 0; col < 3; col++)
		{
			for (int row = 0; row < 3; row++)
			{
				target = targetGrid[row, col];
				if (IsValidTarget(target))
				{
					targets.Add(target);
					break;
				}
			}
		}

		if (targets.Count == 0)
			return;
			
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(attackerShip, true));

		ParallelTaskCollection seqAction = new ParallelTaskCollection();
		SerialTaskCollection singleTargetAction = new SerialTaskCollection();

		ShipPrefabScript attackerShipPrefab = attackerShip.go.GetComponentInChildren<ShipPrefabScript>();
		if (attackerShipPrefab == null)
			return;

		Vector3 diagTurretDirection = Vector3.zero;
		SerialTaskCollection seqFireAnimation = new SerialTaskCollection();
		ParallelTaskCollection seqFireEffect = new ParallelTaskCollection();

		//Selects which diagonal direction cannons should fire depending on Team or Not
		if (isTeam)
			diagTurretDirection = attackerShipPrefab.TurretDirectionDiagonalRight;
		else
			diagTurretDirection = attackerShipPrefab.TurretDirectionDiagonalLeft;

		// The on-shoot prefab is passed as an empty string, so only the laser projectile and its
		// sound are given.
		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Physical, diagTurretDirection,
			2, 2f, 0.3f, 0.1f,
			string.Empty, "fx_SingleRedLaser", "sfx_laser"));
		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Energy, diagTurretDirection,
			1, 2f, 0.3f, 0.15f,
			string.Empty, "fx_SingleRedLaser", "sfx_laser"));

		seqFireAnimation.Add(AnimateShipTurrets(attackerShip, diagTurretDirection, true, true));
		seqFireAnimation.Add(seqFireEffect);

		seqAction.Add(seqFireAnimation);

		CameraSequence camSequence = new CameraSequence();
		camSequence.cameraStartPosition = new Vector3(1f, 0.4f, 2f);
		camSequence.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
		camSequence.alwaysLookAt = false;
		camSequence.isUsingPath = false;
		camSequence.cameraEndPosition = new Vector3(1f, 0.4f, 1f);
		camSequence.duration = 5f;
		camSequence.minDuration = 3f;
		seqAction.Add(PlayCameraSequence(attackerShip, camSequence)); ;
		seqAction.Add(DisplayDamageInfoCoroutine(attackerShip.ShipSpecialName, attackerShip.ShipSpecialIconName,
			Utils.TextureType.Skill));

		// As in Broadside Barrage, these definitions feed only the visual fire in
		// GenerateWeaponFireDef.
		string jsWeapon1 =
			"{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"\"," +
			"\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxExplosion\":\"\"}";

		string jsWeapon2 =
			"{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"\"," +
			"\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxExplosion\":\"\"}";

		SimpleJSON.JSONNode jn1 = SimpleJSON.JSON.Parse(jsWeapon1);
		SimpleJSON.JSONNode jn2 = SimpleJSON.JSON.Parse(jsWeapon2);
		Weapon weaponPhysical = new Weapon();
		weaponPhysical.init(jn1);
		Weapon weaponEnergy = new Weapon();
		weaponEnergy.init(jn2);

		//GET DAMAGE - Splash Energy Damage
		int damageType = (int)Weapon.DamageType.Energy;
		//Get attacker Attack Base
		float damage = CombatUtil.GetTotalWeaponDamage(attackerShip, damageType);
		// An Energy base of 40 becomes 60 for each target.
		damage *= 1.5f;	//ADD BONUS FOR SPLASH DAMAGE

		float dmgAfterShield = 0f;
		int damageShieldPopup = 0;
		int shieldBeforeDmg = 0;

		//FIRE TO ALL 3 ENEMY SHIPS
		for (int i = 0; i < targets.Count; i++)
		{
			target = targets[i];
			if (target == null)
				continue;
			
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

			damageShieldPopup = 0;
			// Captured before CalculateDmgAfterShield reduces the shield, so the popup equals the
			// shield actually lost.
			shieldBeforeDmg = (int)target.shieldHp;
			if (target.shieldHp > 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmgAfterShield(damage, damageType, target);
				damageShieldPopup = shieldBeforeDmg - (int)target.shieldHp;
			}
			else
			{
				dmgAfterShield = damage;
			}

			//Calculate Hull Damage
			if (dmgAfterShield != 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, attackerShip, target);
				// Rounded up with a minimum of 1: 7.01 becomes 8.
				dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
				target.receiveDamage((int)dmgAfterShield);
			}

			ParallelTaskCollection seqTargetAction = new ParallelTaskCollection();
			SerialTaskCollection singleActionEffect = new SerialTaskCollection();

			//Action
			Color32 colorToUse = GetDamageEffectivenessColor(damageType, target);
			singleActionEffect.Add(UpdateDisplayDamageCoroutine(0, damageShieldPopup + (int)dmgAfterShield, 
				string.Empty, colorToUse, colorToUse));
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponPhysical, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponEnergy, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(UpdateShieldBar(target, damageShieldPopup, string.Empty));
			singleActionEffect.Add(UpdateHPBar(target, (int) dmgAfterShield));
			// A target at 0 hp or less is flagged and its explosion queued. Otherwise the chain
			// waits 0.5 seconds.
			if (target.hp <= 0)
			{
				target.IsScheduledToExplode = true;
				singleActionEffect.Add(ExplodeShip(target));
			}
			else
			{
				singleActionEffect.Add(DelayCoroutine(0.5f));
			}

			seqTargetAction.Add(CameraOnReceiveDamage(target, !isTeam));
			seqTargetAction.Add(singleActionEffect);
			singleTargetAction.Add(seqTargetAction);

			// The post-action popups reuse the integer values shown in the big number and applied
			// to the bars.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, 
				damageShieldPopup, (int) dmgAfterShield, 0.4f);
		}

		seqData.GetSeqAction().Add(seqAction);
		seqData.GetSeqAction().Add(singleTargetAction);
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }
    #endregion SPECIAL SKILL ENERGY BARRAGE

    #region FULL AUTO CANNONS
    /// <summary>
    /// Hits every valid ship in the enemy row of a single chosen target. Damage is Physical at 1.5
    /// times the attacker's weapon damage, with a heavier volley than the barrages.
    /// </summary>
    private void ProcessFullAuto(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null)
            return;

        ShipCombat attackerShip = seqData.activeShip;
        // The chosen ship only fixes the row. target is then reused for each cell of that row.
        ShipCombat target = GetSingleTarget(attackerShip);
        if (target == null)
            return;
        
		bool isTeam = attackerShip.isTeam();
		List<ShipCombat> targets = new List<ShipCombat>();
		// Same side rule as the barrages: team ships aim at rightFormationGrid, others at
		// leftFormationGrid.
		ShipCombat[,] targetGrid = (isTeam == false) ? leftFormationGrid : rightFormationGrid;
		int targetRow = target.row;
		// Unlike the barrages there is no break, so all valid ships across the 3 columns of that
		// row are collected. Row 1 with ships in columns 0 and 2 gives two targets.
		for (int col = 0; col < 3; col++)
        {
			target = targetGrid[targetRow, col];
			if (IsValidTarget(target))
			{
				targets.Add(target);
			}

		}
		
		// Empty when no ship in that row passes IsValidTarget.
		if (targets.Count == 0)
			return;

		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(attackerShip, true));

		ParallelTaskCollection seqAction = new ParallelTaskCollection();
		SerialTaskCollection singleTargetAction = new SerialTaskCollection();

		ShipPrefabScript attackerShipPrefab = attackerShip.go.GetComponentInChildren<ShipPrefabScript>();
		if (attackerShipPrefab == null)
			return;

		// The turret diagonal follows the same side rule as the grid choice.
		Vector3 diagTurretDirection = (isTeam == false) ? 
			attackerShipPrefab.TurretDirectionDiagonalLeft : attackerShipPrefab.TurretDirectionDiagonalRight;

		SerialTaskCollection seqFireAnimation = new SerialTaskCollection();
		ParallelTaskCollection seqFireEffect = new ParallelTaskCollection();

		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Physical, diagTurretDirection,
			8, 2f, 0.1f, 0.1f,
			"fx_CannonFire1", "fx_CannonProjectile", "sfx_cannonfire3"));
		seqFireEffect.Add(GenerateSpecialCannonFire(attackerShip, Weapon.DamageType.Energy, diagTurretDirection,
			4, 2f, 0.1f, 0.1f,
			"fx_CannonFire2", "fx_CannonProjectile2", "sfx_cannonfire2"));

		seqFireAnimation.Add(AnimateShipTurrets(attackerShip, diagTurretDirection, true, true));
		seqFireAnimation.Add(seqFireEffect);

		seqAction.Add(seqFireAnimation);

		CameraSequence camSequence = new CameraSequence();
		camSequence.cameraStartPosition = new Vector3(1f, 0.4f, 2f);
		camSequence.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
		camSequence.alwaysLookAt = false;
		camSequence.isUsingPath = false;
		camSequence.cameraEndPosition = new Vector3(1f, 0.4f, 1f);
		camSequence.duration = 5f;
		// The minimum duration of 4 seconds is longer than in the barrages, leaving room for the
		// longer volley.
		camSequence.minDuration = 4f;
		seqAction.Add(PlayCameraSequence(attackerShip, camSequence)); ;
		seqAction.Add(DisplayDamageInfoCoroutine(attackerShip.ShipSpecialName, attackerShip.ShipSpecialIconName,
			Utils.TextureType.Skill));

		string jsWeapon1 =
			"{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire1\"," +
			"\"PrefabWeapon\":\"fx_CannonProjectile\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
			
		string jsWeapon2 =
			"{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire2\"," +
			"\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";

		SimpleJSON.JSONNode jn1 = SimpleJSON.JSON.Parse(jsWeapon1);
		SimpleJSON.JSONNode jn2 = SimpleJSON.JSON.Parse(jsWeapon2);
		Weapon weaponPhysical = new Weapon();
		weaponPhysical.init(jn1);
		Weapon weaponEnergy = new Weapon();
		weaponEnergy.init(jn2);

		//GET DAMAGE - Splash Physical Damage
		int damageType = (int) Weapon.DamageType.Physical;
		//Get attacker Attack Base
		float damage = CombatUtil.GetTotalWeaponDamage(attackerShip, damageType);
		// A base of 40 becomes 60 for each ship in the row.
		damage *= 1.5f;	//ADD BONUS FOR SPLASH DAMAGE

		float dmgAfterShield = 0f;
		int damageShieldPopup = 0;
		int shieldBeforeDmg = 0;

		//FIRE TO ALL 3 ENEMY SHIPS
		for (int i = 0; i < targets.Count; i++)
		{
			target = targets[i];
			if (target == null)
				continue;
			
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

			damageShieldPopup = 0;
			// Taken before the shield call so the difference gives the shield popup.
			shieldBeforeDmg = (int) target.shieldHp;
			if (target.shieldHp > 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmgAfterShield(damage, damageType, target);
				damageShieldPopup = shieldBeforeDmg - (int) target.shieldHp;
			}
			else
			{
				dmgAfterShield = damage;
			}

			//Calculate Hull Damage
			if (dmgAfterShield != 0)
			{
				dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, attackerShip, target);
				// Rounded up with a floor of 1, so any hull hit costs at least 1 hp.
				dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
				target.receiveDamage((int) dmgAfterShield);
			}

			ParallelTaskCollection seqTargetAction = new ParallelTaskCollection();
			SerialTaskCollection singleActionEffect = new SerialTaskCollection();
			//Action
			Color32 colorToUse = GetDamageEffectivenessColor(damageType, target);
			singleActionEffect.Add(UpdateDisplayDamageCoroutine(0, damageShieldPopup + (int)dmgAfterShield, 
				string.Empty, colorToUse, colorToUse));
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponPhysical, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(GenerateWeaponFireDef(attackerShip, target, weaponEnergy, diagTurretDirection, isTeam, true));
			singleActionEffect.Add(UpdateShieldBar(target, damageShieldPopup, string.Empty));
			singleActionEffect.Add(UpdateHPBar(target, (int) dmgAfterShield));
			// The hp check follows receiveDamage directly, so the explosion is queued in this
			// target's chain.
			if (target.hp <= 0)
			{
				target.IsScheduledToExplode = true;
				singleActionEffect.Add(ExplodeShip(target));
			}
			else
			{
				singleActionEffect.Add(DelayCoroutine(0.5f));
			}

			seqTargetAction.Add(CameraOnReceiveDamage(target, !isTeam));
			seqTargetAction.Add(singleActionEffect);
			singleTargetAction.Add(seqTargetAction);

			// The popups in the post-action sequence use the same rounded integer hull value.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, 
				damageShieldPopup, (int) dmgAfterShield, 0.4f);
		}

		seqData.GetSeqAction().Add(seqAction);
		seqData.GetSeqAction().Add(singleTargetAction);
		// The 1 second pause follows the last target's chain before the reset handlers run.
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }
    #endregion FULL AUTO CANNONS
}
