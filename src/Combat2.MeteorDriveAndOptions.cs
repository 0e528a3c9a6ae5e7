/*
 * Stages the Meteor Drive special attack, a four-bomber flyover and the white screen fade, and
 * holds the combat option toggles, screen-sleep handling, a shared damage helper and the per-frame
 * turn loop. processMeteorDrive resolves and applies the damage as soon as it is called. It then
 * queues coroutines into the sequence data's start-turn, action and post-action collections, and
 * onComplete delegates set up and later undo ship placement, thruster visibility and a tilt. Each
 * option toggle flips a flag, saves it to PlayerPrefs, updates its icon or label and calls
 * ResetScreenSleepTimeoutCoroutine. ProcessCombatLoop fills every living ship's action gauge each
 * frame and triggers a turn once any gauge passes its maximum.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalizationPackage;
using Svelto.Tasks;
// using Mothership;
// using Utils = Mothership.Utils;
using UnityEngine.UI;

public partial class Combat2 : MonoBehaviour
{
	/// <summary>
	/// Starts everything in one pass and never waits, so the enumerator finishes as soon as the
	/// tweens and firing coroutines are started. Each fighter's GetFxObject fourth argument equals
	/// its tween time (4.5, 5.0, 4.5, 4.6).
	/// </summary>
	IEnumerator HardcodedFighterAttack(ShipCombat c, ActionSeqData seqData)
	{
		if (c == null) { yield break; }
		if (seqData == null) { yield break; }
		
		// Each waypoint is passed through ConvertCameraSequenceVector with c. Element 0 is also
		// the fighter's spawn point, so every bomber begins exactly on its own path.
		Vector3[] path1 = new Vector3[4] {
			ConvertCameraSequenceVector(c, new Vector3(-12.33035F,2.945958F,2.170111F)),
			ConvertCameraSequenceVector(c, new Vector3(-8.355417F,1.956392F,1.300573F)),
			ConvertCameraSequenceVector(c, new Vector3(-2.069971F,0.364624F,-0.1532414F)),
			ConvertCameraSequenceVector(c, new Vector3(5.145324F,1.093191F,-1.341085F))
		};
		
		Vector3[] path2 = new Vector3[4] {
			ConvertCameraSequenceVector(c, new Vector3(-11.33685F,1.499302F,3.472313F)),
			ConvertCameraSequenceVector(c, new Vector3(-5.812241F,0.7156287F,1.882968F)),
			ConvertCameraSequenceVector(c, new Vector3(0.83F,0.2194422F,0.3101931F)),
			ConvertCameraSequenceVector(c, new Vector3(5.804935F,0.7242842F,-0.615953F))
		};
		
		Vector3[] path3 = new Vector3[4] {
			ConvertCameraSequenceVector(c, new Vector3(-9.80016F,2.72822F,4.617005F)),
			ConvertCameraSequenceVector(c, new Vector3(-4.009226F,0.971483F,0.9560757F)),
			ConvertCameraSequenceVector(c, new Vector3(2.003159F,0.09580994F,-0.1241722F)),
			ConvertCameraSequenceVector(c, new Vector3(5.137748F,1.066742F,0.3130038F))
		};
		
		Vector3[] path4 = new Vector3[4] {
			ConvertCameraSequenceVector(c, new Vector3(-11.68617F,3.536206F,-1.482708F)),
			ConvertCameraSequenceVector(c, new Vector3(-6.268167F,1.419842F,-0.8267051F)),
			ConvertCameraSequenceVector(c, new Vector3(0.210914F,0.4200478F,0.04620419F)),
			ConvertCameraSequenceVector(c, new Vector3(6.162397F,1.579122F,0.3671026F))
		};
		
		GameObject fighter1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 4.5F);
		fighter1.SetActive(true);
		
		GameObject fighter2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 5.0F);
		fighter2.SetActive(true);
		
		GameObject fighter3 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.5F);
		fighter3.SetActive(true);
		
		GameObject fighter4 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path4[0], c.go.transform.rotation, 4.6F);
		fighter4.SetActive(true);

		Hashtable tweenArgs;
		
		tweenArgs = new Hashtable();	
		// orientToPath turns each bomber to face its direction of travel along the four-point
		// curve.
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
		
		// Each firing coroutine runs on its own beside the tweens. The four calls differ only in
		// the seventh argument (1.2, 1.2, 1.5, 1.8).
		StartCoroutine(GenerateFighterFireSpecial3(fighter1, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.2f, 0.1f));
		StartCoroutine(GenerateFighterFireSpecial3(fighter2, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.2f, 0.1f));
		StartCoroutine(GenerateFighterFireSpecial3(fighter3, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.5f, 0.1f));
		StartCoroutine(GenerateFighterFireSpecial3(fighter4, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.8f, 0.1f));

	}
	
	/// <summary>
	/// Damage is computed and applied to the target here, at queue time. The queued coroutines only
	/// animate and display numbers that are already final. It returns without queuing anything if
	/// there is no sequence, no active ship, or no valid lowest-HP target.
	/// </summary>
	void processMeteorDrive(ActionSeqData seqData)
	{
		if (seqData == null || seqData.activeShip == null) { return; }
		
		ShipCombat c = seqData.activeShip;
		ShipCombat t = GetSingleTargetLeastHp(c.isTeam());
		if (!IsValidTarget(t)) { return; }
		
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f)); // Show Attack Indicator
		
		// +1 for c's team and -1 otherwise. It picks the side, one unit along c's right, where the
		// target is placed in the start-turn handler.
		int directionModifier = (!c.isTeam()) ? -1 : 1;
		
		// The helper is parented to c.go so it moves with the mecha. EndMechaSpecial later finds a
		// MechaSpecialScript under c.go, stops it and destroys the GameObject carrying it.
		GameObject helper = GameObject.Instantiate(Resources.Load("Ships/MechaSpecialHelper"), c.go.transform.position, c.go.transform.rotation) as GameObject;
		helper.transform.parent = c.go.transform;
		MechaSpecialScript script = helper.GetComponentInChildren<MechaSpecialScript>();
		MechaPrefabScript mps = c.go.GetComponentInChildren<MechaPrefabScript>();
		
		if (script != null) {
    		script.parentShip = c.go;
    		script.targetShip = t.go;
    		script.fxExplosionName = "fx_Explosion1";
    		script.sfxExplosionName = "explosion";
		}
		
		// Runs when the start-turn sequence completes. It poses c for the cinematic and parks the
		// target WEAPON_TRAVEL_DISTANCE in front of c, one unit to the side chosen by
		// directionModifier.
		seqData.GetSeqStartTurn().onComplete += delegate() {
			
			PositionShipForCinematic(c, true);
			
			//Move the enemy ship ahead
			t.go.transform.position = c.go.transform.position + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE + c.go.transform.right * (1f) * directionModifier;
			
			if (mps != null) {
				if (mps.AllThrustersHolder != null)
					mps.AllThrustersHolder.SetActive(false);
				// This tilt is undone by the opposite Rotate in the action-phase onComplete; both
				// are gated by mps being non-null alone.
				c.shipGo.transform.Rotate(mps.CutsceneRotationOffset.x, 0, 0);
			}
			
			// Melee weapons appear with trails hidden for the first phase; the cinematic's
			// onComplete hides the trails again.
			script.ShowMeleeWeapons(true);
			script.ShowWeaponTrails(false);
		};
	
		// parallelTask runs the opening camera, the dash and the skill name banner together.
		// serialTask wraps the later ending, damage display and explosion group.
		ParallelTaskCollection parallelTask = new ParallelTaskCollection();
		SerialTaskCollection serialTask = new SerialTaskCollection();
		
		
		// ATTACK PHASE
				
		// Start Camera Sequence
		CameraSequence camSeq = new CameraSequence();
		
		// The look-at z equals WEAPON_TRAVEL_DISTANCE, the same distance the target was parked
		// ahead of c. The start and end points differ only in height (0.30 to 0.2), giving a
		// slight drop over the sequence.
		camSeq.cameraStartPosition = new Vector3(0.65f, 0.30f, -1.2f);
		camSeq.cameraLookAtPosition = new Vector3(0.0f, 0.0f, WEAPON_TRAVEL_DISTANCE);
		camSeq.alwaysLookAt = true;
		camSeq.isUsingPath = false;
		camSeq.cameraEndPosition = new Vector3(0.65f, 0.2f, -1.2f);
		camSeq.duration = 3f;
		camSeq.minDuration = 1.7f;
		
		parallelTask.Add(PlayCameraSequence(c, camSeq));
		
		parallelTask.Add(HardcodedMeteorDriveFire(c, t));
		
		// Boss Text
		parallelTask.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
		
		// Calculate Damage
		float rawDmg = 1000 + (c.power * 30);
		
		// Raw damage is 1000 + 30 × power; for example, power 10 gives 1300.
		float dmg = 0;
		int dmgType = 1; // Damage Type: Realistic
		int shieldDmgProcessed = 0;
		int calcDmg = 0;
		int shieldHpBefore = (int)t.shieldHp;
		
		// A shielded target routes the damage through CalculateDmgAfterShield, and the shield
		// share is read as the drop in t.shieldHp across that call. An unshielded target takes
		// double: 1300 raw becomes 2600 before CalculateDmg. ProcessShipDamage does not apply this
		// doubling.
		if (t.shieldHp > 0) {
			dmg = CombatUtil.CalculateDmgAfterShield(rawDmg, dmgType, t);
			shieldDmgProcessed = shieldHpBefore - (int)(t.shieldHp); 
		} else {
			dmg = rawDmg * 2f;
		}
		
		// When the shield absorbs everything, dmg is 0, CalculateDmg and receiveDamage are
		// skipped, and calcDmg stays 0, so only the shield part is shown.
		if (dmg != 0) {
			dmg = CombatUtil.CalculateDmg(dmg, dmgType, c, t);
			calcDmg = CombatUtil.toNearestInt(dmg);
			
			t.receiveDamage(calcDmg);
		}
		
		// The post-action sequence replays the already-applied numbers as popups and bar updates
		// after the cinematic.
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, shieldDmgProcessed, calcDmg, 0.4f);
		seqData.GetSeqPostAction().Add(UpdateShieldBar(t, shieldDmgProcessed, string.Empty));
		seqData.GetSeqPostAction().Add(UpdateHPBar(t, calcDmg));
		
		// Display Damage Info
		ParallelTaskCollection paraTask = new ParallelTaskCollection();
		SerialTaskCollection serialTask2 = new SerialTaskCollection();
		
		// Add the display damage message
		Color32 dmgTypeColor = GetDamageEffectivenessColor(dmgType, t);
		// The banner shows shield and hull damage added together.
		serialTask2.Add(UpdateDisplayDamageCoroutine(0, shieldDmgProcessed + calcDmg, string.Empty, dmgTypeColor, dmgTypeColor));
		
		serialTask2.Add(HardcodedMeteorDriveCameraSequence(c, t));
		
		// Show explosions on both attacker and victim ships
		if (t.hp <= 0) {
			serialTask2.Add(ExplodeShip(t));
			t.IsScheduledToExplode = true;
		} else {
			serialTask2.Add(script.AddExplosions());
		}
		
		// Show attack going off before finalyzing damage
		paraTask.Add(HardcodedMeteorDriveEndingScene(c));
		// The mecha's forward glide runs alongside the chain of damage banner, target-side camera
		// and explosion.
		paraTask.Add((IEnumerable) serialTask2);
		
		serialTask.Add((IEnumerable) paraTask);


		// Action-phase parts are added in this order: opening parallelTask, cinematicTask,
		// serialTask, then a one-second delay.
		seqData.GetSeqAction().Add((IEnumerable) parallelTask);
		
		// After the opening phase, c is re-posed and the dash tween that HardcodedMeteorDriveFire
		// started on c.go is stopped.
		parallelTask.onComplete += delegate() {
			PositionShipForCinematic(c, true);
			iTween.Stop(c.go);
		};
		
		ParallelTaskCollection cinematicTask = new ParallelTaskCollection();
		// This camera starts 5.9 units ahead and closes to 0.9 while looking back at the origin
		// over one second.
		CameraSequence lastCam = new CameraSequence();
		lastCam.cameraStartPosition = new Vector3(0, 0.30f, 5.9f);
		lastCam.cameraLookAtPosition = new Vector3(0, 0, 0);
		lastCam.alwaysLookAt = true;
		lastCam.isUsingPath = false;
		lastCam.cameraEndPosition = new Vector3(0f, 0f, 0.9f);
		lastCam.duration = 1f;
		lastCam.minDuration = 1f;
		
		cinematicTask.Add(script.PlayAttackAnimation());
		// The two whoosh sounds play 0.5 s and 0.65 s after the cinematic group starts.
		cinematicTask.Add(PlayMeteorDriveSoundFx(0.5f));
		cinematicTask.Add(PlayMeteorDriveSoundFx(0.65f));
		cinematicTask.Add(PlayCameraSequence(c, lastCam));
		
		seqData.GetSeqAction().Add((IEnumerable) cinematicTask);

		// Hides the trails and the whole thruster set again once the attack animation group ends.
		cinematicTask.onComplete += delegate() {
			script.ShowWeaponTrails(false);
			if (mps != null && mps.AllThrustersHolder != null) {
				mps.AllThrustersHolder.SetActive(false);
			}
		};
		
		seqData.GetSeqAction().Add((IEnumerable) serialTask);
		
		seqData.GetSeqAction().Add(DelayCoroutine(1f));
		

		// Destroys the special's script object, then restores thrusters: upper off, lower and all
		// on. It also undoes the start-turn tilt, guarded by the same mps check.
		seqData.GetSeqAction().onComplete += delegate() {
			EndMechaSpecial(c);
			if (mps != null) {
				if (mps.UpperThrustersHolder != null)
					mps.UpperThrustersHolder.SetActive(false);
				if (mps.LowerThrustersHolder != null)
					mps.LowerThrustersHolder.SetActive(true);
				if (mps.AllThrustersHolder != null)
					mps.AllThrustersHolder.SetActive(true);
				c.shipGo.transform.Rotate(-mps.CutsceneRotationOffset.x, 0, 0);
			}
		};		
		
		// Subscribed after the cleanup delegate, so ship positions and camera reset after the
		// helper is gone and the tilt is undone.
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}
	
	// cutscene for Meteor Drive (Moloch end casting)
	IEnumerator HardcodedMeteorDriveEndingScene(ShipCombat c)
	{
		// Cancels any tween on the mecha and eases it 0.5 units forward over one second. The
		// enumerator ends at once without waiting for that move.
		if (c == null) { yield break; }
		
		GameObject mecha = c.go;

		iTween.Stop(mecha);

		Hashtable tweenArgs = new Hashtable();		
		tweenArgs.Add("easeType", "easeOutCubic");
		tweenArgs.Add("position", mecha.transform.position + mecha.transform.forward * 0.5f);
		tweenArgs.Add("time", 1f);
		iTween.MoveTo(mecha, tweenArgs);
		
		yield break;
	}
	
	/// <summary>
	/// Waits delay seconds of scaled time, so a paused combat (timeScale 0) holds the sound back.
	/// </summary>
	IEnumerator PlayMeteorDriveSoundFx(float delay)
	{
		float elapsedTime = 0;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		AudioManager.current.play_sfx("combat/ship_specials/sfx_electric_whoosh");
	}
	
	/// <summary>
	/// The target turns 90 degrees, with the sign set by c's team, and slides one unit along its
	/// new forward over two seconds. After a 0.5 s wind-up all thrusters turn on and the mecha
	/// dashes nine units forward.
	/// </summary>
	IEnumerator HardcodedMeteorDriveFire(ShipCombat c, ShipCombat t)
	{
		if (c == null || t == null) { yield break; }
		
		GameObject rammer = c.go;
		GameObject ramTarget = t.go;

		iTween.Stop(rammer);
		iTween.Stop(ramTarget);

		if (c.isTeam() == false) {
			ramTarget.transform.Rotate(0, -90, 0);
		} else {
			ramTarget.transform.Rotate(0, 90, 0);
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		// Computed after the Rotate, so the slide follows the target's new heading.
		tweenArgs.Add("position", ramTarget.transform.position + ramTarget.transform.forward * 1);
		tweenArgs.Add("time", 2f);
		iTween.MoveTo(ramTarget, tweenArgs);
				
		// Cast
		float elapsedTime = 0;
		while (elapsedTime < 0.5f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
				
		MechaPrefabScript script = rammer.GetComponentInChildren<MechaPrefabScript>();
		if (script != null) {
			if (script.UpperThrustersHolder != null)
				script.UpperThrustersHolder.SetActive(true);
			if (script.LowerThrustersHolder != null)
				script.LowerThrustersHolder.SetActive(true);
			if (script.AllThrustersHolder != null)
				script.AllThrustersHolder.SetActive(true);
		}

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "easeOutCubic");
		tweenArgs.Add("position", rammer.transform.position + rammer.transform.forward * 9);
		tweenArgs.Add("time", 0.5f);
		// The one-second tween delay matches the one-second wait below, so the booster sound lands
		// as the dash begins.
		tweenArgs.Add("delay", 1f);
		iTween.MoveTo(rammer, tweenArgs);

		elapsedTime = 0;
		while (elapsedTime < 1f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		AudioManager.current.play_sfx("combat/ship_specials/sfx_mecha_booster_whoosh");		
	}
	
	/// <summary>
	/// Switches to a target-centred shot: stops both ships' tweens, poses t, and drops c two units
	/// along x in t's sequence space. c then eases 1.5 units forward over one second while the
	/// camera, relative to t, runs for the same second.
	/// </summary>
	IEnumerator HardcodedMeteorDriveCameraSequence(ShipCombat c, ShipCombat t)
	{
		if (c == null || t == null) { yield break; }
		
		iTween.Stop(c.go);
		iTween.Stop(t.go);
		
		PositionShipForCinematic(t, true);
		
		c.go.transform.position = ConvertCameraSequenceVector(t, new Vector3(-2f,0,0));
		
		CameraSequence seq = new CameraSequence();
		
		seq.cameraStartPosition = new Vector3(-5.0f, 0.1f, -0.3f);
		seq.cameraLookAtPosition = new Vector3(0f, 0f, 0f);
		seq.alwaysLookAt = true;
		seq.isUsingPath = false;
		seq.cameraEndPosition = new Vector3(-5f, 0.1f, -0.3f);
		seq.duration = 1f;
		seq.minDuration = 1f;

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "easeOutQuart");
		tweenArgs.Add("position", c.go.transform.position + c.go.transform.forward * 1.5f);
		tweenArgs.Add("time", 1f);
		iTween.MoveTo(c.go, tweenArgs);
		
		// Hands back PlayCameraSequence's enumerator, so this step lasts as long as the camera
		// sequence.
		yield return PlayCameraSequence(t, seq);
	}
	
	/// <summary>
	/// Does nothing if c is null or no MechaSpecialScript is found under c.go.
	/// </summary>
	private void EndMechaSpecial(ShipCombat c)
	{
		if (c == null) { return; }
		
		GameObject ship = c.go;

		MechaSpecialScript script = ship.GetComponentInChildren<MechaSpecialScript>();
		if (script == null) { return; }
		
		script.StopAttackAnimation();
		
		if (script.gameObject != null) {
			GameObject.Destroy(script.gameObject);
		}
        
	}
	
	/// <summary>
	/// Only the delay is waited on; the fade runs as a separate coroutine, so this one ends at the
	/// moment the fade starts.
	/// </summary>
	IEnumerator FadeToWhite(float delay)
	{
		float elapsedTime = 0;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		StartCoroutine(FadeToWhiteCouroutine());
	}
	
	/// <summary>
	/// Fades the image from alpha 0 up to 1 over one second, waits that second in scaled time, then
	/// fades back to 0. The image object remains active afterwards.
	/// </summary>
	IEnumerator FadeToWhiteCouroutine()
	{
		if (fadeWhiteImage != null) {
            CanvasRenderer cr = fadeWhiteImage.GetComponent<CanvasRenderer>();
            if (cr != null) {
                float fadeDuration = 1f;
	            float elapsedTime = 0f;
                
                cr.SetAlpha(0f);
                fadeWhiteImage.gameObject.SetActive(true);
                
                fadeWhiteImage.CrossFadeAlpha(1f, fadeDuration, false);
                
                while (elapsedTime < fadeDuration) {
	                elapsedTime += Time.deltaTime;
	                yield return null;
	            }
                
                fadeWhiteImage.CrossFadeAlpha(0f, fadeDuration, false);                
            }
		}
	}
    
    #region Features stuff    
    /// <summary>
    /// obsolete, should be done in player.cs ; note: need null check for player.cs, as some stages like tutorial,
    /// will run combatcontroller2.cs without player.cs generated yet
    /// </summary>
    private void initCombatSpeed() {
        // A missing key reads as 0, and any floored value outside 1–3 falls back to 1 for the
        // label.
        float combat_speed = Mathf.Floor(PlayerPrefs.GetFloat("combat_speed"));
        
        if (combat_speed > 3 || combat_speed < 1) {
            combat_speed = 1;
        }
        Time.timeScale = CombatState.combatSpeed;
        if (combatSpeedLabel != null) combatSpeedLabel.text = "x" + Mathf.FloorToInt(combat_speed);
    }
    
    public void ToggleCombatSpeed() 
    {
        ResetScreenSleepTimeoutCoroutine();
        
        // Cycles 1 → 2 → 3 → 1. An unset preference (0) is raised to 1 first and becomes 2, and a
        // stored 3 becomes 4, then wraps to 1.
        float cs = Mathf.Max(1f, Mathf.Floor(PlayerPrefs.GetFloat("combat_speed")));
        cs++;
        if (cs > 3 || cs < 1) {
            cs = 1;
        }      
        PlayerPrefs.SetFloat("combat_speed", cs);
        
        // CombatState.combatSpeed is the value ResumeCombat restores, so a pause does not lose the
        // chosen speed.
        CombatState.combatSpeed = cs;
        Time.timeScale = CombatState.combatSpeed;
        if (combatSpeedLabel != null) combatSpeedLabel.text = "x" + Mathf.FloorToInt(cs);
        
        AudioManager.current.play_sfx("UI/sfx_ui_click");
    }
    
    public void ToggleMoreOptions() {
        ResetScreenSleepTimeoutCoroutine();
        
        isShowingMoreOptions = !isShowingMoreOptions;
        if (isShowingMoreOptions) {
            // Both clips are played on layer 0 from normalized time 0, so a repeated tap restarts
            // the slide from its beginning.
            MoreOptionsAnimator.Play("MoreOptionsSlideIn", 0, 0.0f);            
            AudioManager.current.play_sfx("UI/sfx_ui_menu_select");          
        } else {
            MoreOptionsAnimator.Play("MoreOptionsSlideOut", 0, 0.0f);
            AudioManager.current.play_sfx("UI/sfx_ui_menu_back");   
        }
    }
    
    /// <summary>
    /// obsolete, should be done in player.cs ; note: need null check for player.cs, as some stages like tutorial,
    /// will run combatcontroller2.cs without player.cs generated yet
    /// </summary>
    private void initAutoPlaySettings() {
        // This icon mapping matches ToggleAutoPlay: with autoplay on, the On icon is hidden and
        // the Off icon shown.
        isAutoPlayFlg = (PlayerPrefs.GetInt("autoplay", 0) == 0) ? false : true;
        if (isAutoPlayFlg) {
            toggleAutoPlayIcoOn.gameObject.SetActive(false);
            toggleAutoPlayIcoOff.gameObject.SetActive(true);
        } else {
            toggleAutoPlayIcoOn.gameObject.SetActive(true);
            toggleAutoPlayIcoOff.gameObject.SetActive(false);
        }
    }
    
    public void ToggleAutoPlay() {
        ResetScreenSleepTimeoutCoroutine();
        
		isAutoPlayFlg = !isAutoPlayFlg;        
        if (isAutoPlayFlg) {            
            // Enabling autoplay while a command is awaited sends the active ship's pending turn
            // straight to ComputeAIAction.
            if (isAwaitingPlayerCommand && chars[char_active] != null) {
                ComputeAIAction(chars[char_active]);
            }
            toggleAutoPlayIcoOn.gameObject.SetActive(false);
            toggleAutoPlayIcoOff.gameObject.SetActive(true);
            PlayerPrefs.SetInt("autoplay", 1);
        } else {
            toggleAutoPlayIcoOn.gameObject.SetActive(true);
            toggleAutoPlayIcoOff.gameObject.SetActive(false);
            PlayerPrefs.SetInt("autoplay", 0);
        }
        
        AudioManager.current.play_sfx("UI/sfx_ui_click");
    }
    
    public void ToggleCutsceneSettings() {
        ResetScreenSleepTimeoutCoroutine();
        
        // Preference value 1 means reduced cutscenes and 0 means full.
        isSkipCutsceneFlg = !isSkipCutsceneFlg;
        if (isSkipCutsceneFlg) {
            toggleCutsceneBtnLabel.text = Language.Get("OPTION_CUTSCENE_REDUCED", "General");
            PlayerPrefs.SetInt("cutscene_settings", 1);
        } else {
            toggleCutsceneBtnLabel.text = Language.Get("OPTION_CUTSCENE_FULL", "General");
            PlayerPrefs.SetInt("cutscene_settings", 0);
        }
        
        AudioManager.current.play_sfx("UI/sfx_ui_click");
    }
    
    public void ToggleActionTimerSettings() {
        ResetScreenSleepTimeoutCoroutine();
        
        // Preference value 1 means the timer is shown and 0 means hidden.
        isShowingActionTimer = !isShowingActionTimer;
        ShowActionTimerDisplay(isShowingActionTimer);
        
        if (isShowingActionTimer) {
            toggleActionTimerDisplayBtnLabel.text = Language.Get("OPTION_ACTION_TIMER_SHOW", "General");
            PlayerPrefs.SetInt("action_timer_settings", 1);
        } else {
            toggleActionTimerDisplayBtnLabel.text = Language.Get("OPTION_ACTION_TIMER_HIDE", "General");
            PlayerPrefs.SetInt("action_timer_settings", 0);
        }
        
        AudioManager.current.play_sfx("UI/sfx_ui_click");
    }

    /// <summary>
    /// pause and resume combat actions.
    /// </summary>
    public void PauseCombat() {
        // With timeScale 0, every Time.deltaTime wait in this class stalls.
        // ScreenSleepTimeoutCoroutine uses real time and keeps counting.
        Time.timeScale = 0f;        
    }

    public void ResumeCombat() {
        Time.timeScale = CombatState.combatSpeed;
    }
    #endregion

    /// <summary>
    /// Does nothing once combat has ended. Otherwise it pauses and shows a confirm dialog with
    /// BackToMainMenu and ResumeCombat as its callbacks.
    /// </summary>
    public void ConfirmExitCombat() {
        ResetScreenSleepTimeoutCoroutine();
        
        if (IsCombatEnded()) { return; }
        
        PauseCombat();
        
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");

        MessageControllerNew.ShowMessage(Language.Get("ESCAPE_COMBAT", "General"), MessageControllerNew.Type.Confirm,
                                         BackToMainMenu, ResumeCombat);
    }
        
    /// <summary>
    /// Counts 120 seconds of real time so pausing cannot stall it, then gives sleep control back to
    /// the system setting.
    /// </summary>
    IEnumerator ScreenSleepTimeoutCoroutine () {
        float elapsedTime = 0;
        float previousTime = Time.realtimeSinceStartup;
    	float requiredTime = 120; // seconds
    	while (elapsedTime < requiredTime) {
    	    elapsedTime += (Time.realtimeSinceStartup - previousTime);
            previousTime = Time.realtimeSinceStartup;
    		yield return null;
    	}
    
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
    
    public void ResetScreenSleepTimeoutCoroutine () {
        // StopCoroutine with a string only stops coroutines started with that same string, which
        // is why the start uses the string form. Every UI action restarts the 120-second window.
        StopCoroutine("ScreenSleepTimeoutCoroutine");
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        StartCoroutine("ScreenSleepTimeoutCoroutine");
    }
    
    /// <summary>
    /// Returns shield damage plus hull damage. Shield damage is the integer drop in t.shieldHp, and
    /// hull damage is the rounded CalculateDmg result already applied to t. For example, an
    /// unshielded target hit for 500 raw returns CalculateDmg(500) rounded.
    /// </summary>
    float ProcessShipDamage(float rawDmg, int dmgType, ShipCombat c, ShipCombat t) {
        float dmg = 0;
		int totalDmg = 0;
		int shieldDmgProcessed = 0;
		
		int shieldHpBefore = (int)t.shieldHp; 
		if (t.shieldHp > 0) {
			dmg = CombatUtil.CalculateDmgAfterShield(rawDmg, dmgType, t);
			shieldDmgProcessed = shieldHpBefore - (int)(t.shieldHp); 
			totalDmg += shieldDmgProcessed;
		} else {
			dmg = rawDmg;
		}
		
		if (dmg != 0) {		
			dmg = CombatUtil.CalculateDmg(dmg, dmgType, c, t);
			dmg = CombatUtil.toNearestInt(dmg);
			
			// Resolve damage
			t.receiveDamage((int)dmg);
			totalDmg += (int)dmg;
		}
		
		return totalDmg;
    }
    
    private void ProcessCombatLoop() {
        // The early exits are checked in order: start-delay countdown, end already triggered,
        // combat over, then cutscene, player command, queued special or firing delay.
        if (combatStartDelay > 0) {
            combatStartDelay -= Time.deltaTime;
            return;
        }
        
        if (hasEndCombatTriggered) { return; }
        
        if (IsCombatEnded()) {
            // Waits for both attack queues to empty before calling EndCombat. It returns either
            // way, so no gauges advance after combat is over.
            if (queuedAutoAtkList.Count == 0 && queuedSpecialAtkList.Count == 0) {
                EndCombat();
            }
            return;
        }
        
        // paused if active cutscene is running
        if (isAwaitingBasicAtkCutscene) { return; }
		if (isAwaitingPlayerCommand) { return; }
		
		if (queuedSpecialAtkList.Count > 0) { return; }
		
        ShipCombat actingCharacter = null;
        // Gauges grow by speed × deltaTime / 2 per frame; for example, speed 40 at a 0.02 s frame
        // adds 0.4.
        float updatePeriod = Time.deltaTime * 0.5f;
        bool isShipActingNow = false;
        if (firingDelay > 0f) {
            return;
        }
        
        // the main loop
        for (int i = 0; i < totalCount; i++) {
            actingCharacter = chars[i];
            // Null, dead and deactivated ships neither gain action nor tick skill cooldowns.
            if (actingCharacter == null || actingCharacter.hp <= 0 || actingCharacter.deactivated) { continue; }
            
            actingCharacter.AddShipAction(actingCharacter.speed * updatePeriod, true);
			
            // The loop still visits every ship after one crosses its maximum, so all living ships
            // advance this frame.
            if (actingCharacter.action > actingCharacter.currentMaxAction) {
                isShipActingNow = true;
            }
            
            actingCharacter.UpdateSkillCooldownTime(updatePeriod);
        } // End For Loop
        
        if (chars != null) {		
    		try {
    			
    			// While this operation is OrderBy operation is generally straightforward, chars[i].timeUntilNextAction does 
    			// undergo a temporary change for a single frame to compensate for another object, then brought back to its original
    			// value that involves IncOpponent..
    			// will be affected by CombatState.combatSpeed if adjusted to 2x or 3x
    			
    			List<ShipCombat> q = chars.OrderBy(o => o.timeUntilNextAction).ToList();
    			
    			// If a ship is acting now, the first valid ship in order has its indicator hidden
    			// and the next is shown. Otherwise the first valid ship is shown. Every ship after
    			// the shown one is hidden.
    			bool isNextTurnDisplayed = false;    			
    			bool isSkipNextTurnShipCheck = false;
    			for (int i = 0; i < q.Count; i++) {
    				actingCharacter = q[i];
    				
    				if (!IsValidTarget(actingCharacter)) { continue; }
    				if (actingCharacter.shipStatusScript == null || actingCharacter.shipStatusScript.NextTurnIndicator == null) { continue; }
    				if (isSkipNextTurnShipCheck) {
    					actingCharacter.shipStatusScript.NextTurnIndicator.gameObject.SetActive(false);
    				} else if (isShipActingNow && !isNextTurnDisplayed) {
    					isNextTurnDisplayed = true;
    					actingCharacter.shipStatusScript.NextTurnIndicator.gameObject.SetActive(false);
    				} else {
    					actingCharacter.shipStatusScript.NextTurnIndicator.gameObject.SetActive(true);
    					isSkipNextTurnShipCheck = true;
    				}
    			}  
    		} catch (Exception) {
    			// Ignore
    		}
        }
        
        // Runs after the indicators are refreshed, so the display reflects this frame's gauges.
        if (isShipActingNow) {
            TriggerNextShipAction();
        }
    }
}
