/*
 * Builds the turn sequences for three ship specials (Megaton, Bullet Time and Stinger) and the
 * coroutines that animate their projectiles and camera moves. Each Process method picks a target
 * and applies the damage at once, when it is called. It then queues coroutines into the
 * start-turn, action and post-action collections of the ActionSeqData, so the visuals replay a
 * result that is already settled. Shield and hull losses are found by saving shieldHp and hp
 * before the damage call and subtracting afterwards; these differences feed the popups and bar
 * updates. The firing coroutines share one wait pattern that adds up Time.deltaTime and yields one
 * frame at a time, spawn effects through CombatUIUtil.current.GetFxObject and move them with
 * iTween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Svelto.Tasks;
using UnityEngine;

public partial class Combat2 : MonoBehaviour {
    	// public const float WEAPON_TRAVEL_DISTANCE = 10.0f;
    
    	// public static Combat2 current;
    	// private SmoothFollowCSharp cameraFollowScript;
   
    	private IEnumerator GenerateSpecialCannonFire(ShipCombat c, Weapon.DamageType type, Vector3 rotateTarget, int totalShot, float travelTime, float delayBetweenShots, float delayBetweenTurrets, string prefabOnShootName, string prefabWeaponName, string prefabSoundName)
        {
            // Fires totalShot volleys from every spawn point on c, waiting delayBetweenTurrets
            // before each turret and delayBetweenShots between volleys. It returns without firing
            // when the ship, its ShipPrefabScript or the spawn list is missing.
            if(c == null)
            {
                yield break;
            }
    
            ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
            if(script == null)
            {
                yield break;
            }
    
            float elapsedTime = 0;
            float delay = 0;
            // Spawn points come from the ship prefab script, chosen by damage type and
            // rotateTarget; an empty list ends the coroutine before any shot.
            List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(type, rotateTarget);
            if(spawnList == null || spawnList.Count == 0)
            {
                yield break;    
            }
    
            ProjectilePrefabScript projectileScript = null;
            // Timing example: with totalShot 3, four spawn points, delayBetweenTurrets 0.1 and
            // delayBetweenShots 0.5, each volley spends about 0.4s on turret waits and the first
            // two volleys are each followed by 0.5s, so the run takes about 0.4*3 + 0.5*2 = 2.2s.
            for(int r = 0; r < totalShot; r++)
            {
                // elapsedTime is reset for each volley because it is reused as the timer for the
                // pause at the bottom of this loop.
                elapsedTime = 0;
                GameObject prefabOnShoot = null;
                GameObject prefabWeapon = null;
                Hashtable tweenArgs = null;
                for(int i = 0; i < spawnList.Count; i++)
                {
                    // The turret wait comes before the null check, so even a null spawn point
                    // still costs delayBetweenTurrets, and the first turret is delayed as well.
                    // With a delay of 0 or less the loop does not run and no frame is yielded.
                    float elapsedTimeTurret = 0;
                    while(elapsedTimeTurret < delayBetweenTurrets)
                    {
                        elapsedTimeTurret += Time.deltaTime;
                        yield return null;
                    }
    
                    GameObject spawn = spawnList[i];
                    if(spawn == null)
                    {
                        continue;
                    }
    
                    // An empty name skips that effect, and the muzzle effect and projectile are
                    // handled separately, so either can be left out.
                    if(prefabOnShootName != string.Empty)
                    {
                        prefabOnShoot = CombatUIUtil.current.GetFxObject(prefabOnShootName, spawn.transform.position, spawn.transform.rotation, 3.0f);
                        prefabOnShoot.SetActive(true);
                    }
    
                    if(prefabWeaponName != string.Empty)
                    {
                        prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3.0f);
                        prefabWeapon.SetActive(true);
                        // The projectile is set up only when its prefab has a
                        // ProjectilePrefabScript; no targetShip is given here, unlike the fighter
                        // fire coroutines below.
                        projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                        if(projectileScript != null)
                        {
                            projectileScript.ResetProjectile();
                            projectileScript.IsTargetingSpecificShip = true;
                        }
    
                        tweenArgs = new Hashtable();
                        tweenArgs.Add("easeType","linear");
                        tweenArgs.Add("time", travelTime);
                        // The destination is a straight line WEAPON_TRAVEL_DISTANCE along the
                        // spawn point's forward axis, reached linearly in travelTime seconds.
                        tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * WEAPON_TRAVEL_DISTANCE);
                        tweenArgs.Add("orientToPath", true);
                        iTween.MoveTo(prefabWeapon, tweenArgs);
                        // Destroy is timed to travelTime, so the projectile is removed as its
                        // tween reaches the end point.
                        Destroy(prefabWeapon, travelTime);
                        // The sound plays once for each turret that spawns a projectile, so a
                        // volley from four turrets plays it four times.
                        AudioManager.current.play_sfx(prefabSoundName, false);
                    }
    
                }
    
                if(totalShot > 1)
                {
                    delay = delayBetweenShots;
                    // There is no pause after the last volley (r equals totalShot-1), and none at
                    // all when delayBetweenShots is zero or negative.
                    if(delay > 0 && r < totalShot-1)
                    {
                        while(elapsedTime < delay)
                        {
                            elapsedTime += Time.deltaTime;
                            yield return null;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Builds the Megaton special. Action order: both ships are positioned, then parallelA
        /// (camera, missile launch, skill banner), then serialA (impact, bars, a possible
        /// explosion, with the camera on the target), then a 1s delay. Ship positions and the
        /// camera are reset when the action collection completes.
        /// </summary>
        private void ProcessMegaton(ActionSeqData seqData)
        {
            // Without sequence data or an active ship nothing is queued.
            if(seqData == null || seqData.activeShip == null)
            {
                return;
            }
    
            ShipCombat shipA = seqData.activeShip;
            ShipCombat shipB = shipA.target;
            bool isShipAMine = shipA.isTeam();
            // An invalid current target is replaced by the result of GetSingleTargetLeastHp,
            // called with the attacker's team flag.
            if(!IsValidTarget(shipB))
            {
                shipB = GetSingleTargetLeastHp(shipA.isTeam());
            }
    
            // If no valid target remains, the method returns before queuing anything, not even the
            // attack indicator.
            if(!IsValidTarget(shipB))
            {
                return;
            }
    
            //-- Flash Action bar
            seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(shipA, shipB));
    
            // Both positioning coroutines are added to the action collection ahead of the camera
            // and firing tasks.
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(shipA, true));
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(shipB, false));
    
            ParallelTaskCollection parallelA = new ParallelTaskCollection();
            SerialTaskCollection serialA = new SerialTaskCollection();
    
            // The camera goes from (1,1,2) to (1,1,0.5) without a path and with alwaysLookAt off;
            // duration is 4 and minDuration is 3.
            CameraSequence seqA = new CameraSequence();
            seqA.cameraStartPosition = new Vector3(1f, 1f, 2f);
            seqA.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
            seqA.alwaysLookAt = false;
            seqA.isUsingPath = false;
            seqA.cameraEndPosition = new Vector3(1f, 1f, 0.5f);
            seqA.duration = 4f;
            seqA.minDuration = 3f;
    
            parallelA.Add(PlayCameraSequence(shipA, seqA));
            // The launch waits 1s and then sends the missile upward, running beside the camera
            // sequence and the skill banner.
            parallelA.Add(HardcodedMegatonFire(shipA));
            parallelA.Add(DisplayDamageInfoCoroutine(shipA.ShipSpecialName, shipA.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
    
            // The same type value goes to the weapon-damage lookup, the shield and damage
            // calculations and the color choice.
            int type = 3;
            // Example: a total weapon damage of 200 gives 1000 + 200*3 = 1600 raw damage.
            float totalDamage = 1000f + CombatUtil.GetTotalWeaponDamage(shipA, type) * 3f;
            float totalDamageProcessed = 0;
            int shieldDmg = 0;
            // These values are saved before any damage so the bar updates later receive the amount
            // removed.
            float previousHp = shipB.hp;
            int previousShield = (int)shipB.shieldHp;
            // The shield step runs only while shieldHp is above zero. Shield loss is the drop in
            // shieldHp across that call, and the call's return value is what goes on to the hull
            // step.
            if(shipB.shieldHp > 0)
            {
                totalDamageProcessed = CombatUtil.CalculateDmgAfterShield(totalDamage, type, shipB);
                // Both sides are cut to int: a shield of 120.7 falling to 40.2 records 120 - 40 =
                // 80.
                shieldDmg = previousShield - (int)shipB.shieldHp;
            }
            else
            {
                totalDamageProcessed = totalDamage;
            }
    
            // When nothing is left after the shield, CalculateDmg and receiveDamage are skipped
            // and the hull is untouched.
            if(totalDamageProcessed != 0)
            {
                totalDamageProcessed = CombatUtil.CalculateDmg(totalDamageProcessed, type, shipA, shipB);
                // The damage is rounded before receiveDamage, so the hull loss and the popup use
                // the same whole number.
                totalDamageProcessed = CombatUtil.toNearestInt(totalDamageProcessed);
                shipB.receiveDamage((int)totalDamageProcessed);
            }
    
            Color32 displayDamageColor = GetDamageEffectivenessColor(type, shipB);
            // The displayed total adds both parts; 80 shield plus 900 hull shows 980.
            UpdateDisplayDamage(0, shieldDmg + (int)totalDamageProcessed, string.Empty, displayDamageColor, displayDamageColor);
    
            ParallelTaskCollection parallelB = new ParallelTaskCollection();
            SerialTaskCollection serialB = new SerialTaskCollection();
            // serialB plays the 1.5s impact, then the shield bar, then the hull bar, then the
            // explosion if the target died. parallelB runs it beside the camera move onto the
            // damaged ship.
            serialB.Add(HardcodedMegatonHit(shipB));
            serialB.Add(UpdateShieldBar(shipB, shieldDmg));
            // The hull bar receives the hp actually lost, measured after receiveDamage above.
            serialB.Add(UpdateHPBar(shipB, previousHp - shipB.hp));
            // hp has already been reduced here, so destruction is known while the sequence is
            // built, and IsScheduledToExplode is set before any animation plays.
            if(shipB.hp <= 0)
            {
                shipB.IsScheduledToExplode = true;
                serialB.Add(ExplodeShip(shipB));
            }
    
            parallelB.Add(CameraOnReceiveDamage(shipB, !isShipAMine));
            parallelB.Add(serialB);
    
            // serialA holds only parallelB, so the whole impact block is one action step that
            // comes after parallelA.
            serialA.Add(parallelB);
    
            seqData.GetSeqAction().Add(parallelA);
            seqData.GetSeqAction().Add(serialA);
            seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
    
            // Both reset handlers run once the action collection completes, after the trailing 1s
            // delay.
            seqData.GetSeqAction().onComplete += ResetAllShipPositions;
            seqData.GetSeqAction().onComplete += ResetCameraPosition;
    
            // Popups go in post-action, showing the shield loss and the rounded hull damage, with
            // 0.4f as the last argument.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipB, shieldDmg, (int)totalDamageProcessed, 0.4f);
        }
    
        /// <summary>
        /// Waits 1s, spawns the Megaton missile just behind the attacker and sends it 5 units along
        /// the ship's up axis over 3s. The coroutine ends as soon as the tween starts, so the
        /// flight goes on after it returns.
        /// </summary>
        private IEnumerator HardcodedMegatonFire(ShipCombat c)
        {
            Hashtable tweenArgs = new Hashtable();
    
            GameObject ship = c.go;
            if(ship == null)
            {
                yield break;
            }
    
            float elapsedTime = 0;
            while(elapsedTime < 1f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;            
            }
    
            GameObject missile;
            // A negative forward offset of 0.3 places the launch point slightly behind the ship.
            missile = CombatUIUtil.current.GetFxObject( "fx_MissileMegaton", ship.transform.position + ship.transform.forward * -0.3f, ship.transform.rotation, 3.0f); 
            missile.SetActive(true);
    
            ProjectilePrefabScript projectileScript = missile.GetComponentInChildren<ProjectilePrefabScript>();
            if(projectileScript != null)
            {
                projectileScript.ResetProjectile();
                projectileScript.IsTargetingSpecificShip = true;
            }
    
            tweenArgs = new Hashtable();
            tweenArgs.Add("easeType","easeInCubic");
            // MoveBy treats amount as a relative offset, so the rise follows the ship's own up
            // axis whatever its rotation.
            tweenArgs.Add("amount", ship.transform.up * 5.0f);
            tweenArgs.Add("time", 3.0f);
            tweenArgs.Add("orientToPath", true);
            tweenArgs.Add("looktime", 0.1f);
            iTween.MoveBy(missile, tweenArgs);
            AudioManager.current.play_sfx(@"sfx_missile", false);
    
        }
    
        /// <summary>
        /// Drops a Megaton missile from 2.5 units above the target onto its position in 1s, and
        /// lasts 1.5s so the next step in serialB starts after the impact.
        /// </summary>
        private IEnumerator HardcodedMegatonHit(ShipCombat c)
        {
            Hashtable tweenArgs = new Hashtable();
            // Only c.go is checked for null; c itself must not be null, because go is read from it
            // first.
            GameObject ship = c.go;
            ProjectilePrefabScript projectileScript = null;
    
            if(ship == null)
            {
                yield break;
            }
            GameObject missile;
            missile = CombatUIUtil.current.GetFxObject( "fx_MissileMegaton", ship.transform.position + ship.transform.up * 2.5f, ship.transform.rotation, 1.5f); 
            missile.SetActive(true);
            projectileScript = missile.GetComponentInChildren<ProjectilePrefabScript>();
            // The missile gets the target ship, its explosion effect and sound names and
            // ignoreShield, and is marked as aimed at that ship.
            if(projectileScript != null)
            {
                projectileScript.ResetProjectile();
                projectileScript.fxExplosionName = "fx_MissileMegatonExplosion";
                projectileScript.sfxExplosionName = "explosion";
                projectileScript.ignoreShield = true;
                projectileScript.movingGameObject = missile;
                projectileScript.targetShip = c;
                projectileScript.IsTargetingSpecificShip = true;
            }
    
            tweenArgs = new Hashtable();
            tweenArgs.Add("easeType","linear");
            tweenArgs.Add("position", ship.transform.position);
            tweenArgs.Add("time", 1.0f);
            // Position and look target are both the ship's position, so the missile descends
            // straight at the hull while turning toward it over 0.1s.
            tweenArgs.Add("looktarget", ship.transform.position);
            tweenArgs.Add("orientToPath", true);
            tweenArgs.Add("looktime", 0.1f);
            iTween.MoveTo(missile, tweenArgs);
    
    
            float elapsedTime = 0f;
            // The wait of 1.5s is 0.5s longer than the 1s tween, so the bar updates in serialB
            // begin half a second after arrival.
            while(elapsedTime < 1.5f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;            
            }
        }
    
        /// <summary>
        /// Builds the Bullet Time special. There is no positioning in the action phase; when the
        /// start-turn collection completes, the target is placed, the attacker is moved to a point
        /// relative to it and faced toward it, and a boost sound plays. Damage goes through
        /// ProcessShipDamage, and the bars and popups wait in post-action until the visuals finish.
        /// </summary>
        private void ProcessBulletTime(ActionSeqData seqData)
        {
            if(seqData == null || seqData.activeShip == null)
            {
                return;
            }
    
            ShipCombat shipA = seqData.activeShip;
            ShipCombat shipB = shipA.target;
            if(!IsValidTarget(shipB))
            {
                shipB = GetSingleTargetLeastHp(shipA.isTeam());
            }
    
            if(!IsValidTarget(shipB))
            {
                return;
            }
    
            //-- Flash Action bar
            seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(shipA, shipB));
    
            // This delegate keeps shipA and shipB and runs when the start-turn collection
            // completes, so the ships move after the attack indicator animation.
            seqData.GetSeqStartTurn().onComplete += delegate() {
                PositionShipForCinematic(shipB, false);
                // The offset (7.6, 2.7, -4.5) is converted relative to shipB, so the attacker's
                // start point follows the target's placement.
                shipA.go.transform.position = ConvertCameraSequenceVector(shipB, new Vector3(7.6f, 2.7f,-4.5f));
                shipA.go.transform.LookAt(shipB.go.transform);
                AudioManager.current.play_sfx(@"combat/ship_specials/sfx_boost_explode_and_sustained", false);
                return;
            };
    
            ParallelTaskCollection parallelA = new ParallelTaskCollection();
    
            //--Get Damage Info
            parallelA.Add(DisplayDamageInfoCoroutine(shipA.ShipSpecialName, shipA.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
    
            int type = 1;
            // Example: a total weapon damage of 200 gives 500 + 200*2 = 900 raw damage.
            float totalDamage = 500f + CombatUtil.GetTotalWeaponDamage(shipA, type) * 2f;
    
            float previousSh = shipB.shieldHp;
            float previousHp = shipB.hp;
    
            // ProcessShipDamage applies the damage to shipB; the real shield and hull losses are
            // read from the values saved just above.
            float totalDamageProcessed = ProcessShipDamage(totalDamage, type, shipA, shipB);
            // Example: shield 100 falling to 30 gives shieldDmg 70; hull 1000 falling to 170 gives
            // hullDmg 830.
            int shieldDmg = (int)(previousSh - shipB.shieldHp);
            int hullDmg = (int)(previousHp - shipB.hp);
    
            Color32 displayDamageColor = GetDamageEffectivenessColor(type, shipB);
            // Unlike Megaton, the display shows the return of ProcessShipDamage directly, not a
            // sum of shield and hull parts.
            UpdateDisplayDamage(0, totalDamageProcessed, string.Empty, displayDamageColor, displayDamageColor);
    
    
            //-- Update ship damage state
            if(shipB.hp <= 0)
            {
                // A destroyed target explodes 1.5s into the action, in parallel with the camera
                // flight and the fire.
                SerialTaskCollection serialDelay = new SerialTaskCollection();
                serialDelay.Add(DelayCoroutine(1.5f));
                serialDelay.Add(ExplodeShip(shipB));
                parallelA.Add(serialDelay);
                shipB.IsScheduledToExplode = true;
            }
    
            // The camera flight and the attacker's fire both run inside parallelA, so the volley
            // starts 1s into the flight.
            parallelA.Add(CameraOnFighterSpecial(shipA, shipB));
            parallelA.Add(GenerateFighterFireSpecial(shipA, shipB, 1.0f));
    
            //-- Add parallel to seq
            seqData.GetSeqAction().Add(parallelA);
            seqData.GetSeqAction().onComplete += ResetAllShipPositions;
            seqData.GetSeqAction().onComplete += ResetCameraPosition;
    
            // The hull popup is the returned total minus the shield loss: a return of 900 with 70
            // shield damage shows 830 hull.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipB, shieldDmg, (int)totalDamageProcessed-shieldDmg, 0.4f);
            // The bars are added after the popups, so they update in post-action once the action
            // phase ends.
            seqData.GetSeqPostAction().Add(UpdateShieldBar(shipB, shieldDmg));
            seqData.GetSeqPostAction().Add(UpdateHPBar(shipB, hullDmg));
    
        }
    
        /// <summary>
        /// Builds the Stinger special in the same way as Bullet Time, with three changes: the
        /// target loses half of its maximum action, damage uses type 2 at 1.5 times weapon damage
        /// plus 500, and red laser volleys replace cannon fire. The action bar is updated last.
        /// </summary>
        private void ProcessStinger(ActionSeqData seqData)
        {
            if(seqData == null || seqData.activeShip == null)
            {
                return;
            }
    
            ShipCombat shipA = seqData.activeShip;
            ShipCombat shipB = shipA.target;
            if(!IsValidTarget(shipB))
            {
                shipB = GetSingleTargetLeastHp(shipA.isTeam());
            }
    
            if(!IsValidTarget(shipB))
            {
                return;
            }
    
            //-- Flash Action bar
            seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(shipA, shipB));
    
            seqData.GetSeqStartTurn().onComplete += delegate() {
                PositionShipForCinematic(shipB, false);
                shipA.go.transform.position = ConvertCameraSequenceVector(shipB, new Vector3(7.6f, 2.7f,-4.5f));
                shipA.go.transform.LookAt(shipB.go.transform);
                AudioManager.current.play_sfx(@"combat/ship_specials/sfx_boost_explode_and_sustained", false);
                return;
            };
    
            ParallelTaskCollection parallelA = new ParallelTaskCollection();
    
            //--Get Damage Info
            parallelA.Add(DisplayDamageInfoCoroutine(shipA.ShipSpecialName, shipA.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
    
            // Example: currentMaxAction 100 and action 30 gives 30 - 50 = -20, which is then
            // clamped to 0.
            shipB.action -= shipB.currentMaxAction * 0.5f;
            shipB.action = Mathf.Max(shipB.action, 0);
    
            int type = 2;
            // A total weapon damage of 200 gives 200*1.5 + 500 = 800 raw damage.
            float totalDamage = CombatUtil.GetTotalWeaponDamage(shipA, type) * 1.5f + 500;
    
            float previousSh = shipB.shieldHp;
            float previousHp = shipB.hp;
    
            // As in Bullet Time, the shield and hull losses come from the before-and-after values
            // of shieldHp and hp.
            float totalDamageProcessed = ProcessShipDamage(totalDamage, type, shipA, shipB);
            int shieldDmg = (int)(previousSh - shipB.shieldHp);
            int hullDmg = (int)(previousHp - shipB.hp);
    
            Color32 displayDamageColor = GetDamageEffectivenessColor(type, shipB);
            UpdateDisplayDamage(0, totalDamageProcessed, string.Empty, displayDamageColor, displayDamageColor);
    
    
            //-- Update ship damage state
            if(shipB.hp <= 0)
            {
                SerialTaskCollection serialDelay = new SerialTaskCollection();
                serialDelay.Add(DelayCoroutine(1.5f));
                serialDelay.Add(ExplodeShip(shipB));
                parallelA.Add(serialDelay);
                shipB.IsScheduledToExplode = true;
            }
    
            parallelA.Add(CameraOnFighterSpecial(shipA, shipB));
            parallelA.Add(GenerateFighterFireSpecial2(shipA, shipB, 1.0f));
    
            //-- Add parallel to seq
            seqData.GetSeqAction().Add(parallelA);
            seqData.GetSeqAction().onComplete += ResetAllShipPositions;
            seqData.GetSeqAction().onComplete += ResetCameraPosition;
    
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), shipB, shieldDmg, (int)totalDamageProcessed-shieldDmg, 0.4f);
            seqData.GetSeqPostAction().Add(UpdateShieldBar(shipB, shieldDmg));
            seqData.GetSeqPostAction().Add(UpdateHPBar(shipB, hullDmg));
            // The action bar update follows the shield and hull bars, showing the action drain
            // applied above.
            seqData.GetSeqPostAction().Add(UpdateActionBar(shipB));
        }
    
        /// <summary>
        /// Moves the attacking ship c, not the camera, along a three-point path near t over 5s, and
        /// points the follow camera at c if one exists. The coroutine waits only 3.5s, so the last
        /// 1.5s of the flight continues after it has completed.
        /// </summary>
        private IEnumerator CameraOnFighterSpecial(ShipCombat c, ShipCombat t)
        {
            if(c == null || t == null)
            {
                yield break;
            }
            float duration = 5f;
            // Each path point is converted relative to the target, so the flight stays near t
            // wherever it was placed.
            Vector3[] path = new Vector3[]{
                ConvertCameraSequenceVector(t, new Vector3(2.403818f, 0.9f, -1.430122f)),
                ConvertCameraSequenceVector(t, new Vector3(-0.83f, 0.6898007f, 0.4899f)),
                ConvertCameraSequenceVector(t, new Vector3(-2.902371f, 1.610144f, 1.7299f))};
    
            Hashtable args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", duration);
            args.Add("path", path);
            args.Add("orientToPath", true);
            iTween.MoveTo(c.go, args);
    
            // With no follow script the ship still flies the path, but the camera is not
            // retargeted.
            if(cameraFollowScript != null)
            {
                cameraFollowScript.target = c.go.transform;
            }
            float elapsedTime = 0f;
            while(elapsedTime < 3.5f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;            
            }
        }
    
        /// <summary>
        /// Waits shootDelay, then fires six volleys from at most the first six
        /// EnergyWeaponSpawnLocation entries, 0.15s apart, each projectile aimed at t with cannon
        /// explosion effects.
        /// </summary>
        private IEnumerator GenerateFighterFireSpecial(ShipCombat c, ShipCombat t, float shootDelay = 1f)
        {
            if(c == null || t == null)
            {
                yield break;
            }
    
            float elapsedTime = 0f;
            while(elapsedTime < shootDelay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
    
            ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
            if(script == null)
            {
                yield break;
            }
    
            GameObject[] spawnList = script.EnergyWeaponSpawnLocation;
    
            int maxFiringPosition = 6;
            int loopLimit = maxFiringPosition;
            int totalShot = 6; 
            float distance = 15.0f;
            // Travel time is 15 * 0.1 * 1.0 = 1.5s for the 15-unit flight.
            float travelTime = distance*0.1f*1.0f;
            float delayBetweenShots = 0.15f;
            string prefabWeaponName = @"fx_CannonProjectile";
            string prefabSoundName = @"sfx_cannonfire2";
    
            float delay = 0;
            for(int r = 0; r < totalShot; r++)
            {
                elapsedTime = 0;
                GameObject prefabWeapon = null;
                Hashtable tweenArgs = null;
                // The limit is recomputed for each volley: four spawn points fire four shots,
                // while eight fire only the first six.
                loopLimit =  Mathf.Min(spawnList.Length, maxFiringPosition);
                for(int i = 0; i < loopLimit; i++)
                {
                    GameObject spawn = spawnList[i];
                    if(spawn == null)
                    {
                        continue;
                    }
    
                    if(prefabWeaponName != string.Empty)
                    {
                        // If GetFxObject throws, the exception is logged and a fx_CannonProjectile
                        // loaded from Resources is created at the same position and rotation
                        // instead.
                        try {
                            prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3.0f);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("Unable to Instantiate "+prefabWeaponName);
                            if(e != null)
                            {
                                Debug.LogError(e.ToString());
                            }
                            prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
                        }
                        prefabWeapon.SetActive(true);
    
                        tweenArgs = new Hashtable();
                        tweenArgs.Add("easeType","linear");
                        tweenArgs.Add("time", travelTime);
                        tweenArgs.Add("orientToPath", true);
                        tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * distance);
                        iTween.MoveTo(prefabWeapon, tweenArgs);
    
                        // Each projectile receives the target, ignoreShield, its explosion effect
                        // and sound and its own object as the mover, after ResetProjectile.
                        ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                        if(projectileScript != null)
                        {
                            projectileScript.ResetProjectile();
                            projectileScript.ignoreShield = true;
                            projectileScript.fxExplosionName = "fx_Explosion3";
                            projectileScript.sfxExplosionName = "explosion";
                            projectileScript.movingGameObject = prefabWeapon;
                            projectileScript.targetShip = t;
                            projectileScript.IsTargetingSpecificShip = true;
                        }
                    }
    
                }
    
                // The sound plays once for each volley, not once for each turret as in
                // GenerateSpecialCannonFire.
                if(prefabSoundName != string.Empty)
                {
                    AudioManager.current.play_sfx(prefabSoundName, false);
                }
    
                // Pauses follow every volley except the last: five pauses of 0.15s, so about 0.75s
                // of pauses after shootDelay.
                if(totalShot > 1)
                {
                    delay = delayBetweenShots;
                    if(delay > 0 && r < totalShot-1)
                    {
                        while(elapsedTime < delay)
                        {
                            elapsedTime += Time.deltaTime;
                            yield return null;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same flow as GenerateFighterFireSpecial, but with three volleys of fx_SingleRedLaser,
        /// the laser sound and a red sparks explosion with no explosion sound; the fallback still
        /// loads the cannon projectile.
        /// </summary>
        private IEnumerator GenerateFighterFireSpecial2(ShipCombat c, ShipCombat t, float shootDelay = 1f)
        {
            if(c == null || t == null)
            {
                yield break;
            }
    
            float elapsedTime = 0f;
            while(elapsedTime < shootDelay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
    
            ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
            if(script == null)
            {
                yield break;
            }
    
            GameObject[] spawnList = script.EnergyWeaponSpawnLocation;
            int maxFiringPosition = 6;
            int loopLimit = maxFiringPosition;
            int totalShot = 3; 
            float distance = 15.0f;
            // Travel time is 15 * 0.1 * 1.0 = 1.5s, as in the cannon version.
            float travelTime = distance*0.1f*1.0f;
            float delayBetweenShots = 0.15f;
            string prefabWeaponName = @"fx_SingleRedLaser";
            string prefabSoundName = @"sfx_laser";
    
            float delay = 0;
            for(int r = 0; r < totalShot; r++)
            {
                elapsedTime = 0;
                GameObject prefabWeapon = null;
                Hashtable tweenArgs = null;
                loopLimit =  Mathf.Min(spawnList.Length, maxFiringPosition);
                for(int i = 0; i < loopLimit; i++)
                {
                    GameObject spawn = spawnList[i];
                    if(spawn == null)
                    {
                        continue;
                    }
    
                    if(prefabWeaponName != string.Empty)
                    {
                        try {
                            prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3.0f);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("Unable to Instantiate "+prefabWeaponName);
                            if(e != null)
                            {
                                Debug.LogError(e.ToString());
                            }
                            prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
                        }
                        prefabWeapon.SetActive(true);
    
                        tweenArgs = new Hashtable();
                        tweenArgs.Add("easeType","linear");
                        tweenArgs.Add("time", travelTime);
                        tweenArgs.Add("orientToPath", true);
                        tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * distance);
                        iTween.MoveTo(prefabWeapon, tweenArgs);
    
                        ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                        if(projectileScript != null)
                        {
                            projectileScript.ResetProjectile();
                            projectileScript.ignoreShield = true;
                            projectileScript.fxExplosionName = "fx_RedSparksExplosionShort";
                            // An empty explosion sound name means the laser impacts make no
                            // explosion sound.
                            projectileScript.sfxExplosionName = string.Empty;
                            projectileScript.movingGameObject = prefabWeapon;
                            projectileScript.targetShip = t;
                            projectileScript.IsTargetingSpecificShip = true;
                        }
                    }
    
                }
    
                if(prefabSoundName != string.Empty)
                {
                    AudioManager.current.play_sfx(prefabSoundName, false);
                }
    
                if(totalShot > 1)
                {
                    delay = delayBetweenShots;
                    if(delay > 0 && r < totalShot-1)
                    {
                        while(elapsedTime < delay)
                        {
                            elapsedTime += Time.deltaTime;
                            yield return null;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Fires from any GameObject with a ShipPrefabScript, with the projectile, sound, speed,
        /// volley count and delays supplied by the caller, and otherwise the same cannon impact
        /// setup as GenerateFighterFireSpecial.
        /// </summary>
        private IEnumerator GenerateFighterFireSpecial3(GameObject go, ShipCombat t, string prefabWeaponName, string prefabSoundName, float weaponSpeed = 10f, int totalShot = 3, float shootDelay = 1f, float delayBetweenShots = 0.15f)
        {
            if(go == null || t == null)
            {
                yield break;
            }
    
            float elapsedTime = 0f;
            while(elapsedTime < shootDelay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
    
            ShipPrefabScript script = go.GetComponentInChildren<ShipPrefabScript>();
            if(script == null)
            {
                yield break;
            }
    
            GameObject[] spawnList = script.EnergyWeaponSpawnLocation;
            int maxFiringPosition = 6;
            int loopLimit = maxFiringPosition;
    
            float distance = WEAPON_TRAVEL_DISTANCE;
            // Travel time is distance over speed: for the default weaponSpeed of 10, a distance of
            // 20 takes 2s. weaponSpeed must be positive for the tween time to be finite.
            float travelTime = distance/weaponSpeed;
    
            float delay = 0;
            for(int r = 0; r < totalShot; r++)
            {
                elapsedTime = 0;
                GameObject prefabWeapon = null;
                Hashtable tweenArgs = null;
                // At most six spawn points fire per volley, the first six in
                // EnergyWeaponSpawnLocation order.
                loopLimit =  Mathf.Min(spawnList.Length, maxFiringPosition);
                for(int i = 0; i < loopLimit; i++)
                {
                    GameObject spawn = spawnList[i];
                    if(spawn == null)
                    {
                        continue;
                    }
    
                    // An empty weapon name spawns nothing, but the volley still plays its sound
                    // and keeps its pause.
                    if(prefabWeaponName != string.Empty)
                    {
                        try 
                        {
                            prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3.0f);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
                            if(e != null)
                            {
                                Debug.LogError(e.ToString());
                            }
                            // As in the other fire coroutines, a failed GetFxObject falls back to
                            // the fx_CannonProjectile resource, whatever prefabWeaponName asked
                            // for.
                            prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
                        }
                        prefabWeapon.SetActive(true);
    
                        tweenArgs = new Hashtable();
                        tweenArgs.Add("easeType", "linear");
                        tweenArgs.Add("time", travelTime);
                        tweenArgs.Add("orientToPath", true);
                        tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * distance);
                        iTween.MoveTo(prefabWeapon, tweenArgs);
    
                        ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                        if(projectileScript != null)
                        {
                            projectileScript.ResetProjectile();
                            projectileScript.ignoreShield = true;
                            projectileScript.fxExplosionName = "fx_Explosion3";
                            projectileScript.sfxExplosionName = "explosion";
                            projectileScript.movingGameObject = prefabWeapon;
                            projectileScript.targetShip = t;
                            projectileScript.IsTargetingSpecificShip = true;
                        }
                    }
    
                }
    
                if(prefabSoundName != string.Empty)
                {
                    AudioManager.current.play_sfx(prefabSoundName, false);
                }
    
                // With totalShot 3 and the default 0.15s, two pauses follow the first two volleys;
                // a totalShot of 0 or less fires nothing after the initial wait.
                if(totalShot > 1)
                {
                    delay = delayBetweenShots;
                    if(delay > 0 && r < totalShot-1)
                    {
                        while(elapsedTime < delay)
                        {
                            elapsedTime += Time.deltaTime;
                            yield return null;
                        }
                    }
                }
            }
        }
}
