/*
 * Scripts four special-attack cinematics for Combat2: the ruby ray, the inferno bomb, the rocket
 * typhoon and the juggernaut ram. The Process methods settle the damage at once, while the
 * sequence is being built. They then queue Svelto.Tasks serial and parallel collections into the
 * start-turn, action and post-action lists of an ActionSeqData, and those tasks only replay the
 * result. The Hardcoded coroutines spawn fx through CombatUIUtil.GetFxObject and move them and the
 * ships with iTween. They hold their task open by counting Time.deltaTime frame by frame. Handlers
 * on the action's onComplete put ships and camera back afterwards.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour
{
    #region ---------------------ruby ray----------------
    /// <summary>
    /// Plays the firing half of the ruby ray from ship c: a charge effect, a pause, then a beam
    /// tweened forward. The coroutine returns as soon as the final tween starts, so a task waiting
    /// on it finishes before the beam reaches the end of its travel.
    /// </summary>
    private IEnumerator HardcodedRubyRayFire(ShipCombat c, ActionSeqData seqData)
    {
        // Both null checks end the coroutine before any effect is spawned, so a null argument
        // plays nothing.
        if (c == null) yield break;
        if (seqData == null) yield break;

        //------------the ruby ray----------------
        Vector3 spawnPosition = c.go.transform.position; //spawn
        // The muzzle point sits 0.9 units ahead of the ship's pivot and 0.07 units below it, in
        // the ship's own axes, so it follows the ship's rotation.
        spawnPosition += (c.go.transform.forward * 0.9f);
        spawnPosition += (c.go.transform.up * -0.07f);

        // This point lies WEAPON_TRAVEL_DISTANCE ahead of the pivot, not ahead of the muzzle.
        Vector3 targetPosition = c.go.transform.position; //spawn (target)
        targetPosition += (c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);

        // The charge effect is requested with the same trailing argument of 3 as every other
        // GetFxObject call in this class.
        GameObject rubyrayCharging = CombatUIUtil.current.GetFxObject("fx_LaserChargingRed", spawnPosition, c.go.transform.rotation, 3f);
        rubyrayCharging.SetActive(true);

        AudioManager.current.play_sfx("sfx_big_laser", false);
        float elapsedTime = 0.0f; //wait for the laser to charge up first
        // The wait is timed by summed frame deltas, so at 60 fps it lasts about 78 frames. It can
        // run past 1.3 seconds by up to one frame.
        while (elapsedTime < 1.3)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        GameObject rubyrayFireOrb = CombatUIUtil.current.GetFxObject("fx_RedLaserFire2", spawnPosition, c.go.transform.rotation, 3f);
        rubyrayFireOrb.SetActive(true);

        // The beam is spawned at the muzzle and stays there until the tween at the end of the
        // method moves it.
        GameObject rubyray = CombatUIUtil.current.GetFxObject("fx_RubyRay", spawnPosition, c.go.transform.rotation, 3f);
        rubyray.SetActive(true);
        // Shifts the beam 0.01 units along the world x axis, not along the ship's right axis.
        rubyray.transform.position = new Vector3(rubyray.transform.position.x + 0.01f, rubyray.transform.position.y, rubyray.transform.position.z);
       

        elapsedTime = 0.0f;
           
        // A short 0.1 second gap separates the muzzle flash and beam from the light effect that
        // follows.
        while (elapsedTime < 0.1)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Team ships get +1 and others get -1, which mirrors the light's sideways offset between
        // the two sides.
        int directionModifier = c.isTeam() == true ? 1 : -1;
        GameObject rubyraylight = CombatUIUtil.current.GetFxObject("fx_RubyRayLight", spawnPosition, c.go.transform.rotation, 3f);
        rubyraylight.transform.position += c.go.transform.right * 0.1f * directionModifier;
        rubyraylight.SetActive(true);
   
        // Waits one frame after activating the light before the beam starts to move.
        yield return null;

        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        // The end point is measured from the muzzle, so the beam travels exactly
        // WEAPON_TRAVEL_DISTANCE in 0.1 seconds with linear easing.
        tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
        tweenArgs.Add("time", 0.1f);
        iTween.MoveTo(rubyray, tweenArgs);
    }

    /// <summary>
    /// Places the main camera beside ship c and slides it back along the ship's forward axis. The
    /// coroutine stays alive for the whole move, so a serial task collection waits the full two
    /// seconds.
    /// </summary>
    private IEnumerator HardcodedRubyRayCamera(ShipCombat c, bool isTeam = true)
    {
        if (c == null) yield break;


        float elapsedTime = 0.0f;
        float duration = 2.0f; //from the point where it starts firing the ray, to the point where it finishes firing the ray, how long do i want it to take?
        // isTeam comes in as a parameter here rather than from c.isTeam(), so the caller decides
        // which side the camera sits on.
        int directionModifier = 1;
        if (isTeam == false)
        {
            directionModifier = -1;
        }

        Vector3 initialPosition = c.go.transform.position;
        // Example: the camera starts 2 units ahead, 0.25 below and 0.75 to the mirrored side, and
        // ends at 1.75 ahead. It therefore drifts 0.25 units back along the ship's forward axis.
        initialPosition += (c.go.transform.forward * 2.0f);
        initialPosition += (c.go.transform.up * -0.25f);
        initialPosition += (c.go.transform.right * 0.75f * directionModifier);

        Vector3 lookAtPosition = c.go.transform.position;
        lookAtPosition += (c.go.transform.forward * 1.0f);

        Camera.main.transform.position = initialPosition;
        // LookAt runs only once, so the camera keeps this orientation while it moves. Its aim
        // point is 1 unit ahead of the ship.
        Camera.main.transform.LookAt(lookAtPosition);

        Vector3 targetPosition = c.go.transform.position;
        targetPosition += (c.go.transform.forward * 1.75f);
        targetPosition += (c.go.transform.up * -0.25f);
        targetPosition += (c.go.transform.right * 0.75f * directionModifier);

        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", targetPosition);
        tweenArgs.Add("time", duration);
        // Stopping the camera's running tweens first keeps an earlier MoveTo from fighting with
        // this one.
        iTween.Stop(Camera.main.gameObject);
        iTween.MoveTo(Camera.main.gameObject, tweenArgs);

        // Holds the coroutine open for the same two seconds as the tween.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Plays the impact half of the ruby ray on the ship that was hit, c. It has no yield return,
    /// so the whole body runs on the first step and the task completes at once.
    /// </summary>
    private IEnumerator HardcodedRubyRayHitTarget(ShipCombat c, ActionSeqData seqData)
    {
        if (c == null) yield break;
        if (seqData == null) yield break;

        Vector3 spawnPosition = c.go.transform.position; //spawn
        // The beam starts WEAPON_TRAVEL_DISTANCE in front of the hit ship, mirroring where the
        // firing beam ended.
        spawnPosition += (c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);

        GameObject rubyray = CombatUIUtil.current.GetFxObject("fx_RubyRay", spawnPosition, c.go.transform.rotation, 3f);
        rubyray.transform.position = new Vector3(rubyray.transform.position.x + 0.01f, rubyray.transform.position.y, rubyray.transform.position.z);
        rubyray.SetActive(true);

        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        // The beam passes back through the ship to a point 10 units behind its pivot, taking 0.1
        // seconds.
        tweenArgs.Add("position", c.go.transform.position + c.go.transform.forward * -10.0f);
        tweenArgs.Add("time", 0.1f);
        iTween.MoveTo(rubyray, tweenArgs);

        int directionModifier = c.isTeam() == true ? 1 : -1;
        GameObject rubyraylight = CombatUIUtil.current.GetFxObject("fx_RubyRayLight", c.go.transform.position, c.go.transform.rotation, 3f);
        // The light is offset 1.0 unit sideways here, ten times the 0.1 used on the firing side,
        // and the offset is mirrored by team.
        rubyraylight.transform.position += c.go.transform.right * 1.0f * directionModifier;
        rubyraylight.SetActive(true);

        GameObject explosion = CombatUIUtil.current.GetFxObject("fx_RedSparksExplosion", c.go.transform.position, c.go.transform.rotation, 3f);
        explosion.SetActive(true);

        AudioManager.current.play_sfx("explosion", false);
    }
    #endregion


    #region --------------------inferno bomb--------------------
    //also known as SWARM SUICIDE BOMBERS
    private void ProcessInfernoBombAttack(ActionSeqData seqData)
    {

        // Without a sequence or an active ship there is nothing to schedule, so nothing is queued.
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat c = seqData.activeShip;
        // Falls back to GetSingleTargetLeastHp for the attacker's side when the current target
        // fails IsValidTarget.
        ShipCombat t = c.target;

        //setup the attack
        if (IsValidTarget(t) == false)
        {
            //target is not valid, get a valid target
            t = GetSingleTargetLeastHp(c.isTeam());

        }
        // If even the fallback is invalid, the method returns before queuing any task or touching
        // any damage.
        if (IsValidTarget(t) == false) return;


        // The attack indicator runs in the start-turn phase and takes 0.8 seconds.
        seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f));

        // The ships are moved into cinematic positions only once the start-turn tasks have
        // completed, and the skill sound plays at that same moment.
        seqData.GetSeqStartTurn().onComplete += delegate ()
        {
            PositionShipForCinematic(c, true);
            PositionShipForCinematic(t, false);

            AudioManager.current.play_sfx("sfx_ship_skill_inferno", false);
        };

        //INFERNO BOMB!
        ParallelTaskCollection cameraSeq = new ParallelTaskCollection();
        // cameraSeq runs the first shot's pieces side by side. cameraSeqLogic is the serial list
        // that later receives the result shot.
        SerialTaskCollection cameraSeqLogic = new SerialTaskCollection();

        CameraSequence cameraPathSeq = new CameraSequence();
        // These positions go to PlayCameraSequence together with c. The path runs from z 5 through
        // two waypoints to z -5 over 4 seconds, with a 2.1 second floor.
        cameraPathSeq.cameraStartPosition = new Vector3(0, 0.3f, 5.0f);
        cameraPathSeq.cameraLookAtPosition = new Vector3(0, 0.0f, 0.5f);
        cameraPathSeq.alwaysLookAt = true;
        cameraPathSeq.isUsingPath = true;
        cameraPathSeq.listOfWayPoints = new Vector3[] {
            new Vector3(1f, 0.5f, 2.0f),
            new Vector3(1f, 0.5f, -3.0f)
        };
        cameraPathSeq.cameraEndPosition = new Vector3(0, 0.5f, -5.0f);
        cameraPathSeq.duration = 4f;
        cameraPathSeq.minDuration = 2.1f;
        // Inside the parallel collection, the camera move, the fireball launch and the skill name
        // banner all start together.
        cameraSeq.Add(PlayCameraSequence(c, cameraPathSeq));

        //add the particle effect
        cameraSeq.Add(HardcodedInfernoBombFire(c));

        //display the special name?
        cameraSeq.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        //calculate dmg and shield dmg line by line because the weapons 
        //can't stack dmg inside 1 combat effectiveness segment
        int totalDmg = 0;
        // dmg first holds the raw hit, then the hull damage. dmg2 holds the shield lost.
        float dmg = 0;
        int dmg2 = 0;
        int weaponBonusEffectiveness = 3; //huge boost

        // Example: a power of 10 gives 500 + 300 = 800 raw damage.
        dmg = 500 + (c.power * 30);
        float shieldDmg = 0.0f;

        // The shield value is truncated to an int before the call. dmg2 is then this value minus
        // the truncated shield that remains.
        int originalShieldHP = (int)t.shieldHp;

        if (t.shieldHp > 0)
        {
            // shieldDmg is the part left to reach the hull. For example, if the call drops
            // shieldHp from 300 to 0, dmg2 becomes 300.
            shieldDmg = CombatUtil.CalculateDmgAfterShield(dmg, weaponBonusEffectiveness, t);

            dmg2 = originalShieldHP - (int)t.shieldHp; //record how much shield was lost
            totalDmg += dmg2; //records total dmg done so far...which is only shield dmg
        }
        else
        {
            // With no shield up, the whole raw hit goes straight to the hull.
            shieldDmg = dmg;
        }

        // If the shield absorbed everything, the hull takes 0 and CalculateDmg is skipped.
        if (shieldDmg != 0)
        {
            dmg = CombatUtil.CalculateDmg(shieldDmg, weaponBonusEffectiveness, c, t);

            // Rounding before the int cast keeps, for example, 412.6 from being cut down to 412.
            dmg = CombatUtil.toNearestInt(dmg);
            // The hull damage lands now, while the sequence is being built, well before any
            // animation plays. The hp check further down reads this already-reduced value.
            t.receiveDamage((int)dmg);

            totalDmg += (int)dmg;
        }
        else
        {
            dmg = 0;
        }

        Color32 color = GetDamageEffectivenessColor(weaponBonusEffectiveness, t);
        // The running total is shown right away, without waiting for any queued task. It combines
        // shield and hull damage.
        UpdateDisplayDamage(0, totalDmg, string.Empty, color, color);


        //second part of the camera sequence!!
        //camera focuses on the target that was hit
        //shake, seagull icon, give it a color and damage notification OVER THE TARGET
        ParallelTaskCollection printResultSeq = new ParallelTaskCollection();
        SerialTaskCollection printResultSeqLogic = new SerialTaskCollection();

        // The second shot follows the target with a straight move instead of a path, for 5 seconds
        // with a 3 second floor.
        cameraPathSeq = new CameraSequence();
        cameraPathSeq.cameraStartPosition = new Vector3(1f, 0.5f, 2.0f);
        cameraPathSeq.cameraLookAtPosition = new Vector3(0, 0.0f, 0.5f);
        cameraPathSeq.alwaysLookAt = true;
        cameraPathSeq.isUsingPath = false;
        cameraPathSeq.cameraEndPosition = new Vector3(2f, 1f, 1.5f);
        cameraPathSeq.duration = 5f;
        cameraPathSeq.minDuration = 3f;
        printResultSeqLogic.Add(PlayCameraSequence(t, cameraPathSeq));

        printResultSeqLogic.Add(UpdateShieldBar(t, dmg2, string.Empty));
        printResultSeqLogic.Add(UpdateHPBar(t, (int)dmg));
        // The explosion is only queued behind the bar updates, but IsScheduledToExplode is set now
        // so other code can see the pending death.
        if (t.hp <= 0)
        {
            t.IsScheduledToExplode = true;
            printResultSeqLogic.Add(ExplodeShip(t));
        }
        
        // The incoming fireballs play alongside the camera move and the bar updates.
        printResultSeq.Add(HardcodedInfernoBombFireHit(t));
        printResultSeq.Add(printResultSeqLogic);

        // Nesting the result shot inside cameraSeqLogic makes it start only when the action phase
        // reaches that collection.
        cameraSeqLogic.Add(printResultSeq);

        //wrap up
        seqData.GetSeqAction().Add(cameraSeq);
        seqData.GetSeqAction().Add(cameraSeqLogic);
        // When the action phase ends, every ship and the camera go back to their normal places.
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;

        // The floating shield and hull numbers appear in the post-action phase, after the
        // cinematic.
        CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, dmg2, (int)dmg, 0.4f);
    }
    /// <summary>
    /// Fires two fireballs from the attacker while it rolls. No yield return is reached, so the
    /// task completes at once and the timing comes from the other members of the parallel
    /// collection.
    /// </summary>
    private IEnumerator HardcodedInfernoBombFire(ShipCombat c)
    {
        Hashtable tweenArgs = new Hashtable();

        GameObject ship = c.go;
        if (ship == null) yield break;

        Vector3 spawnPosition = ship.transform.position;
        spawnPosition += (ship.transform.forward * -0.15f);
        // The two thrusters sit 0.15 units behind the pivot and 0.07 units to either side.
        spawnPosition += (ship.transform.right * 0.07f);
        GameObject thruster1 = CombatUIUtil.current.GetFxObject("Engine/fx_BlueThruster", spawnPosition, ship.transform.rotation, 3f);
        // Parenting keeps the thrusters attached while the ship rolls.
        thruster1.transform.parent = ship.transform;

        spawnPosition = ship.transform.position;
        spawnPosition += (ship.transform.forward * -0.15f);
        spawnPosition += (ship.transform.right * -0.07f);
        GameObject thruster2 = CombatUIUtil.current.GetFxObject("Engine/fx_BlueThruster", spawnPosition, ship.transform.rotation, 3f);
        thruster2.transform.parent = ship.transform;
        // Running tweens are stopped so the roll below does not stack with an earlier tween on the
        // ship.
        iTween.Stop(ship);

        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "easeInOutSine");
        // In iTween's RotateBy the amounts are whole turns, so z 2 means two full rolls over 2
        // seconds, starting after 0.5 seconds.
        tweenArgs.Add("z", 2f);
        tweenArgs.Add("time", 2f);
        tweenArgs.Add("delay", 0.5f);
        iTween.RotateBy(ship, tweenArgs);

        spawnPosition = ship.transform.position;
        spawnPosition += (ship.transform.forward * 0.3f);
        spawnPosition += (ship.transform.right * 0.25f);
        GameObject fireball1 = CombatUIUtil.current.GetFxObject("fx_Fireball2", spawnPosition, ship.transform.rotation, 3f);

        spawnPosition = ship.transform.position;
        spawnPosition += (ship.transform.forward * 0.3f);
        spawnPosition += (ship.transform.right * -0.25f);
        GameObject fireball2 = CombatUIUtil.current.GetFxObject("fx_Fireball2", spawnPosition, ship.transform.rotation, 3f);


        //set the target
        ProjectilePrefabScript projectileScript = null;
        // The fireball's projectile script is reset and marked as ship-targeted, but no targetShip
        // is set. It only flies straight.
        projectileScript = fireball1.GetComponentInChildren<ProjectilePrefabScript>();
        if (projectileScript != null)
        {
            projectileScript.ResetProjectile();
            projectileScript.IsTargetingSpecificShip = true;
        }

        projectileScript = fireball2.GetComponentInChildren<ProjectilePrefabScript>();
        if (projectileScript != null)
        {
            projectileScript.ResetProjectile();
            projectileScript.IsTargetingSpecificShip = true;
        }

        // Parenting makes the fireballs roll and move with the ship until their own tween starts.
        fireball1.transform.parent = ship.transform;
        fireball1.SetActive(true);

        fireball2.transform.parent = ship.transform;
        fireball2.SetActive(true);

        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        // The offset is read from the fireball's forward axis at this moment: 5 units, travelled
        // linearly over 3 seconds after a 1 second delay.
        tweenArgs.Add("amount", fireball1.transform.forward * 5.0f);
        tweenArgs.Add("Space", "world");
        tweenArgs.Add("time", 3f);
        tweenArgs.Add("delay", 1f);
        iTween.MoveBy(fireball1, tweenArgs);

        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("amount", fireball2.transform.forward * 5.0f);
        tweenArgs.Add("Space", "world");
        tweenArgs.Add("time", 3f);
        tweenArgs.Add("delay", 1f);
        iTween.MoveBy(fireball2, tweenArgs);

    }
    /// <summary>
    /// Brings two fireballs in on target c from the sides and holds the coroutine for 3.2 seconds.
    /// </summary>
    private IEnumerator HardcodedInfernoBombFireHit(ShipCombat c)
    {
        Hashtable tweenArgs = new Hashtable();

        GameObject ship = c.go;
        ProjectilePrefabScript projectileScript = null;
        if (ship == null) yield break;

        // Each fireball spawns 2 units ahead of the target and 1 unit to one side.
        GameObject fireball1 = CombatUIUtil.current.GetFxObject("fx_Fireball2",
            ship.transform.position + ship.transform.right * 1f + ship.transform.forward * 2.0f,
            ship.transform.rotation, 3f);
        //set the target
        
        projectileScript = fireball1.GetComponentInChildren<ProjectilePrefabScript>();
        if (projectileScript != null)
        {
            projectileScript.ResetProjectile();
            // On arrival the projectile is set up to play a chain explosion and to hit target c,
            // ignoring its shield.
            projectileScript.fxExplosionName = "fx_ChainExplosion";
            projectileScript.sfxExplosionName = "explosion";
            projectileScript.ignoreShield = true;
            projectileScript.movingGameObject = fireball1;
            projectileScript.targetShip = c;
            projectileScript.IsTargetingSpecificShip = true;
        }

        GameObject fireball2 = CombatUIUtil.current.GetFxObject("fx_Fireball2",
            ship.transform.position + ship.transform.right * -1f + ship.transform.forward * 2.0f,
            ship.transform.rotation, 3f);

        //set the target
        projectileScript = fireball2.GetComponentInChildren<ProjectilePrefabScript>();
        if (projectileScript != null)
        {
            projectileScript.ResetProjectile();
            projectileScript.fxExplosionName = "fx_ChainExplosion";
            projectileScript.sfxExplosionName = "explosion";
            projectileScript.ignoreShield = true;
            projectileScript.movingGameObject = fireball2;
            projectileScript.targetShip = c;
            projectileScript.IsTargetingSpecificShip = true;
        }

        // Each path bends out to 1.5 units to the side and 1 unit ahead, then ends at the target's
        // pivot. These points are captured now, so the fireballs still fly to this spot if the
        // ship moves later.
        Vector3[] path1 = new Vector3[]
        {
            ship.transform.position + ship.transform.right * 1.5f + ship.transform.forward * 1.0f ,
            ship.transform.position
        };
        Vector3[] path2 = new Vector3[]
        {
            ship.transform.position + ship.transform.right * -1.5f +  ship.transform.forward * 1.0f ,
            ship.transform.position
        };

        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("path", path1);
        tweenArgs.Add("time", 2.0f);
        // orientToPath points each fireball along its curve, and looktarget names the ship's
        // position.
        tweenArgs.Add("orientToPath", true);
        tweenArgs.Add("looktarget", ship.transform.position);
        iTween.MoveTo(fireball1, tweenArgs);

        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("path", path2);
        tweenArgs.Add("time", 2.0f);
        tweenArgs.Add("orientToPath", true);
        tweenArgs.Add("looktarget", ship.transform.position);
        iTween.MoveTo(fireball2, tweenArgs);

        float elapsedTime = 0.0f;

        // Waits 3.2 seconds, 1.2 seconds longer than the 2 second flight, which leaves time for
        // the impact.
        while (elapsedTime < 3.2f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    #endregion


    #region ----------------------rocket typhoon-------------

    //also known as massive missile strike
    private void ProcessRocketTyphoon(ActionSeqData seqData)
    {

        // The method returns without queuing anything when there is no sequence or no active ship.
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat a = seqData.activeShip;

        //setup the attack


        bool isTeam = a.isTeam();

        //we will attack all thats alive from the enemy team
        List<ShipCombat> affectedTargets = new List<ShipCombat>();
        ShipCombat t = null;
        // Team attackers hit rightChars and the rest hit leftChars. Every ship on that side that
        // passes IsValidTarget is struck.
        ShipCombat[] listOfShips = isTeam == false ? leftChars : rightChars;
        if (listOfShips == null) return;

        for (int i = 0; i < listOfShips.Length; i++)
        {
            //target is not valid, go to the next target
            if (IsValidTarget(listOfShips[i]) == false) continue;

            affectedTargets.Add(listOfShips[i]);

        }

        //SIMULATANEOUSLY process the dmg logic and the animation logic
        ParallelTaskCollection maintask = new ParallelTaskCollection();

        int totalDmg = 0;
        float dmg = 0;
        int weaponBonusEffectiveness = 3; //huge boost



        //calculate dmg and shield dmg line by line because the weapons 
        //can't stack dmg inside 1 combat effectiveness segment
        //approximated with the total ship power before the dmg is calculated
        float tempDmg = 1500 + (CombatUtil.GetTotalWeaponDamage(a, weaponBonusEffectiveness) * 1.25f);
        for (int i = 0; i < affectedTargets.Count; i++)
        {
            t = affectedTargets[i];
            float orignalShieldHp = t.shieldHp;
            float originalMainHp = t.hp;
            // Each target takes its damage now. The shield and hull losses are then read back as
            // differences in the ship's fields.
            dmg = ProcessShipDamage(tempDmg, weaponBonusEffectiveness, a, t);

            // The differences are truncated to ints. For example, a shield going from 120.7 to 0
            // counts as 120.
            int shieldDmgDone = (int)(orignalShieldHp - t.shieldHp);
            int mainDmgDone = (int)(originalMainHp - t.hp);
            SerialTaskCollection shipResultSeq = new SerialTaskCollection();
            // The popup's hull number is the returned damage minus the shield part, while the hull
            // bar uses the measured hp drop.
            CreatePopupTextShieldAndHull(shipResultSeq, t, shieldDmgDone, (int)dmg - shieldDmgDone, 0.4f);
            shipResultSeq.Add(UpdateShieldBar(t, shieldDmgDone, string.Empty));
            shipResultSeq.Add(UpdateHPBar(t, mainDmgDone));

            if (t.hp <= 0)
            {
                t.IsScheduledToExplode = true;
                shipResultSeq.Add(ExplodeShip(t));
            }


            // Each target gets its own serial chain in the post-action phase, so each ship's
            // numbers, bars and explosion appear in order.
            seqData.GetSeqPostAction().Add(shipResultSeq);

            totalDmg += (int)dmg;
        }

        // The skill banner and the missile volley start together. The banner has no added delay.
        maintask.Add(DisplayDamageInfoCoroutine(a.ShipSpecialName, a.ShipSpecialIconName, Utils.TextureType.Skill, 0.0f));
        maintask.Add(HardcodedRocketTyphoonFire(a, affectedTargets));

        // t here is the last target the loop processed.
        Color32 color = GetDamageEffectivenessColor(weaponBonusEffectiveness, t);
        UpdateDisplayDamage(0, totalDmg, string.Empty, color, color);

        seqData.GetSeqAction().Add(maintask);
    }

    /// <summary>
    /// Launches two missiles at each target along a path over the attacker. The coroutine lasts
    /// until the last missile is due to land.
    /// </summary>
    private IEnumerator HardcodedRocketTyphoonFire(ShipCombat c, List<ShipCombat> affectedTargets)
    {
        // With no attacker or no targets, no missile is launched and the task ends immediately.
        if (c == null || affectedTargets == null || affectedTargets.Count == 0)
            yield break;

        ShipCombat t = null;
        float distance = 1.0f;
        float travelTime = 0.0f;
        float delay = 0f;
        // duration starts at 0 and only ever grows to the latest launch delay plus travel time.
        float duration = travelTime; //total duration

        

        Vector3 midPosition = c.go.transform.position;
        midPosition += (c.go.transform.up * 0.5f);

        for (int i = 0; i < affectedTargets.Count; i++)
        {
            t = affectedTargets[i];
            if (t == null)
                continue;
            distance = Vector3.Distance(c.go.transform.position, t.go.transform.position);
            // Missiles fly at 10 units per second, so a target 30 units away takes 3 seconds.
            travelTime = distance * 0.1f * 1.0f; //the "missiles" travel at 10 units per second
            delay = i * 0.2f; //each missile has a 0.2 delay for the second one, 0.4 for the 3rd one and so on

            GameObject missle1 = CombatUIUtil.current.GetFxObject("fx_Missile2", c.go.transform.position, c.go.transform.rotation, 3f);
            GameObject missle2 = CombatUIUtil.current.GetFxObject("fx_Missile2", c.go.transform.position, c.go.transform.rotation, 3f);
            missle1.SetActive(true);
            missle2.SetActive(true);

            ProjectilePrefabScript projectileScript = missle1.GetComponentInChildren<ProjectilePrefabScript>();
            if (projectileScript != null)
            {
                projectileScript.ignoreShield = true;
                projectileScript.targetShip = t;
                projectileScript.IsTargetingSpecificShip = true;
            }
            projectileScript = missle2.GetComponentInChildren<ProjectilePrefabScript>();
            if (projectileScript != null)
            {
                projectileScript.ignoreShield = true;
                projectileScript.targetShip = t;
                projectileScript.IsTargetingSpecificShip = true;
            }

            // Each path rises to 0.5 units above the attacker and ends at the target's position as
            // it is now.
            Vector3[] path = new Vector3[] { midPosition, t.go.transform.position };

            Hashtable tweenArgs = new Hashtable();
            tweenArgs.Add("easeType", "linear");
            tweenArgs.Add("time", travelTime);
            tweenArgs.Add("delay", delay);

            tweenArgs.Add("path", path);
            tweenArgs.Add("orientToPath", true);

            // iTween reaches playSfx and HardcodedRocketTyphoonHitTarget by name on this
            // GameObject, so those methods must keep these exact names and their one-argument
            // signatures.
            tweenArgs.Add("onstart", "playSfx");
            tweenArgs.Add("onstarttarget", this.gameObject);
            tweenArgs.Add("onstartparams", "sfx_missile");  
            tweenArgs.Add("oncomplete", "HardcodedRocketTyphoonHitTarget");
            tweenArgs.Add("oncompletetarget", this.gameObject);
            // The missile itself is passed along, so the explosion spawns wherever that missile
            // ends up.
            tweenArgs.Add("oncompleteparams", missle1);     
            iTween.MoveTo(missle1, tweenArgs);

            //this missle goes last - adjust accordingly - delay, and the time
            delay = (i + affectedTargets.Count) * 0.2f;
            // The same table is reused for the second missile with only the delay and completion
            // argument swapped.
            tweenArgs["delay"] = delay;    
            tweenArgs["oncompleteparams"] = missle2;    
            iTween.MoveTo(missle2, tweenArgs);

            //decide how long this current firing should take
            if (duration < travelTime + delay)
            {
                duration = travelTime + delay;
            }
        }


        float elapsedTime = 0.0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Called by iTween when a missile's tween starts, and plays the sound named in onstartparams.
    /// </summary>
    private void playSfx(String name)
    {
        AudioManager.current.play_sfx(name, false);
    }
    /// <summary>
    /// Called by iTween when a missile arrives. It places an explosion at the missile's position
    /// and rotation.
    /// </summary>
    private void HardcodedRocketTyphoonHitTarget(GameObject go)
    {
        GameObject explosion = CombatUIUtil.current.GetFxObject("fx_Explosion1", go.transform.position, go.transform.rotation, 3f);
        explosion.SetActive(true);

        AudioManager.current.play_sfx("explosion", false);
    }

    #endregion

    #region ---------------------juggernaut ram-------------
    //Banzai incoming
    private void ProcessJuggernautRam(ActionSeqData seqData)
    {
        // The method returns without queuing anything when there is no sequence or no active ship.
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat attacker = seqData.activeShip;

        ShipCombat t = null;

        //setup the attack
        if (IsValidTarget(attacker.target) == false)
        {
            //target is not valid, get a valid target
            t = GetSingleTarget(attacker);
            if (t == null) return;

        }
        else if (IsValidTarget(attacker.target) == true)
        {
            t = attacker.target; //target is valid, use that target!
        }

        int directionModifier = attacker.isTeam() == true ? 1 : -1;

        seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(attacker, t, 0.8f));
        // After the indicator, the attacker is lifted 50 units and the target is placed 6 units
        // ahead and 3 units to the side of it. The ram is staged away from the formation, and
        // ResetAllShipPositions later puts both ships back.
        seqData.GetSeqStartTurn().onComplete += delegate ()
        {
            //move the attacker up by 50 points
            attacker.go.transform.position += new Vector3(0, 50, 0);
            
            //put the target directly in front of the attacker             
            t.go.transform.position = attacker.go.transform.position + attacker.go.transform.forward * 6.0f + attacker.go.transform.right * 3.0f * directionModifier;

        };

        //play the attack animation.
        ParallelTaskCollection maintask = new ParallelTaskCollection();
        SerialTaskCollection followupTask = new SerialTaskCollection();

        CameraSequence cameraPathSeq = new CameraSequence();
        cameraPathSeq.cameraStartPosition = new Vector3(0, 0.3f, -1.5f);
        cameraPathSeq.cameraLookAtPosition = new Vector3(0, 0, 0);
        cameraPathSeq.alwaysLookAt = true;
        cameraPathSeq.isUsingPath = false;
        cameraPathSeq.cameraEndPosition = new Vector3(0, 0.4f, -1.5f);
        cameraPathSeq.duration = 3f;
        cameraPathSeq.minDuration = 3f;
        // The opening shot is framed on the attacker and lasts a fixed 3 seconds.
        maintask.Add(PlayCameraSequence(attacker, cameraPathSeq));

        maintask.Add(HardcodedJuggernautRamFire(attacker, t));

        //display the special name?
        maintask.Add(DisplayDamageInfoCoroutine(attacker.ShipSpecialName, 
            attacker.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        //JUGGERNAUT RAM!!
        t.action -= (t.currentMaxAction * 0.50f);
        t.action = Mathf.Max(t.action, 0);

        // The base is 35 percent of the attacker's own maximum hull, so 1000 hp gives 350.
        float baseDmg = attacker.hpMax * 0.35f;
        float dmg = 0;
        int weaponBonusEffectiveness = 1; //not tuned

        //calculate dmg and shield dmg line by line because the weapons
        //can't stack dmg inside 1 combat effectiveness segment

        float shieldDmg = 0.0f;
        int mainShipDmg = 0;

        int originalShieldHP = (int)attacker.shieldHp;

        if (attacker.shieldHp > 0)
        {
            // The same base is first applied to the attacker itself, through its own shield, with
            // the attacker passed as both source and target of CalculateDmg.
            shieldDmg = CombatUtil.CalculateDmgAfterShield(baseDmg, weaponBonusEffectiveness, attacker);

            // Despite its name, mainShipDmg holds shield lost, and it is passed to the shield bar
            // and popup.
            mainShipDmg = originalShieldHP - (int)attacker.shieldHp; //record how much shield was lost
        }
        else
        {
            shieldDmg = baseDmg;
        }

        if (shieldDmg != 0)
        {
            dmg = CombatUtil.CalculateDmg(shieldDmg, weaponBonusEffectiveness, attacker, attacker);

            dmg = CombatUtil.toNearestInt(dmg);

            attacker.receiveDamage((int)dmg); 
        }


        SerialTaskCollection resultQueue1 = new SerialTaskCollection();
        
        ParallelTaskCollection resultQueue2 = new ParallelTaskCollection();

        // The attacker's popups and bars appear 0.8 seconds into the post-action chain.
        resultQueue1.Add(DelayCoroutine(0.8f));

        //shake, seagull icon, give it a color and damage notification OVER THE TARGET
        CreatePopupTextShieldAndHull(resultQueue2, attacker, mainShipDmg, (int)dmg, 0.4f);
        resultQueue2.Add(UpdateShieldBar(attacker, mainShipDmg, string.Empty));
        resultQueue2.Add(UpdateHPBar(attacker, (int)dmg));
        resultQueue1.Add(resultQueue2);

        // The attacker can be destroyed by its own ram, and its explosion is queued behind its
        // bars.
        if (attacker.hp <= 0)
        {
            attacker.IsScheduledToExplode = true;
            resultQueue1.Add(ExplodeShip(attacker));
        }
        seqData.GetSeqPostAction().Add(resultQueue1);

        // The totals are cleared so the target's figures do not carry over from the attacker's.
        dmg = 0;
        shieldDmg = 0.0f;
        mainShipDmg = 0;
        originalShieldHP = (int)t.shieldHp;

        if (t.shieldHp > 0)
        {
            // The target takes the same base amount, worked out independently against its own
            // shield.
            shieldDmg = CombatUtil.CalculateDmgAfterShield(baseDmg, weaponBonusEffectiveness, t);

            mainShipDmg = originalShieldHP - (int)t.shieldHp; //record how much shield was lost
        }
        else
        {
            shieldDmg = baseDmg;
        }

        if (shieldDmg != 0)
        {
            dmg = CombatUtil.CalculateDmg(shieldDmg, weaponBonusEffectiveness, attacker, t);

            dmg = CombatUtil.toNearestInt(dmg);

            t.receiveDamage((int)dmg);
        }


        SerialTaskCollection resultQueue = new SerialTaskCollection();
        
        ParallelTaskCollection resultQueue3 = new ParallelTaskCollection();

        resultQueue.Add(DelayCoroutine(0.8f));

        //shake, seagull icon, give it a color and damage notification OVER THE TARGET
        CreatePopupTextShieldAndHull(resultQueue3, t, mainShipDmg, (int)dmg, 0.4f);
        resultQueue3.Add(UpdateShieldBar(t, mainShipDmg, string.Empty));
        resultQueue3.Add(UpdateHPBar(t, (int)dmg));
        resultQueue.Add(resultQueue3);

        if (t.hp <= 0)
        {
            t.IsScheduledToExplode = true;
            resultQueue.Add(ExplodeShip(t));
        }
        // The target's result chain is added after the attacker's in the post-action list.
        seqData.GetSeqPostAction().Add(resultQueue);
        
        //ultimate sesh
        ParallelTaskCollection ultimateSeq = new ParallelTaskCollection();
        SerialTaskCollection ultimateSeqLogic = new SerialTaskCollection();

        //camera focuses on the target that was hit
        //shake, seagull icon, give it a color and damage notification OVER THE TARGET
        cameraPathSeq = new CameraSequence();
        cameraPathSeq.cameraStartPosition = new Vector3(1f, 0.5f, 3.0f);
        cameraPathSeq.cameraLookAtPosition = new Vector3(0, 0, 0);
        cameraPathSeq.alwaysLookAt = true;
        cameraPathSeq.isUsingPath = false;
        cameraPathSeq.cameraEndPosition = new Vector3(1.5f, 0.5f, 2.0f);
        cameraPathSeq.duration = 3f;
        cameraPathSeq.minDuration = 2f;

        //display the result
        Color32 color = GetDamageEffectivenessColor(weaponBonusEffectiveness, t);
        // The displayed total covers only the target: its shield lost plus its hull damage.
        ultimateSeqLogic.Add(UpdateDisplayDamageCoroutine(0, mainShipDmg + (int)dmg, string.Empty, color, color));

        ultimateSeqLogic.Add(PlayCameraSequence(t, cameraPathSeq));

        ultimateSeq.Add(HardcodedJuggernautRamFireHit(attacker, t));
        // The impact effect, a 2.2 second fade to white and the result shot all run in parallel.
        ultimateSeq.Add(FadeToWhite(2.2f));
        ultimateSeq.Add(ultimateSeqLogic);

        followupTask.Add(ultimateSeq);
        // The action phase holds the opening shot, then the impact, then a 1 second pause.
        seqData.GetSeqAction().Add(maintask);
        seqData.GetSeqAction().Add(followupTask);
        seqData.GetSeqAction().Add(DelayCoroutine(1.0f));


        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Turns the target across the attacker's path, waits one second, lights the attacker's engines
    /// and drives it forward. The task ends as soon as that last tween starts.
    /// </summary>
    private IEnumerator HardcodedJuggernautRamFire(ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null) yield break;

        AudioManager.current.play_sfx("sfx_thrusters2", false);

        GameObject rammer = c.go;
        GameObject ramTarget = t.go;

        // Existing tweens on both ships are stopped so these moves start from the staged
        // positions.
        iTween.Stop(rammer);
        iTween.Stop(ramTarget);

        // The target is turned a quarter turn one way or the other, depending on the attacker's
        // side, so it moves across the attacker's line.
        if (c.isTeam() == false)
        {
            ramTarget.transform.Rotate(0, -90.0f, 0);
        }
        else
        {
            ramTarget.transform.Rotate(0, 90.0f, 0);
        }
       
        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        // The target drifts 3 units along its new forward axis over 6 seconds, which outlasts the
        // 3 second camera shot.
        tweenArgs.Add("position", ramTarget.transform.position + ramTarget.transform.forward * 3f);
        tweenArgs.Add("time", 6.0f);
        iTween.MoveTo(ramTarget, tweenArgs);

        float elapsedTime = 0.0f;
        while (elapsedTime < 1.0f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }


        // Looping over a Transform visits only its direct children, so only engine points directly
        // under shipGo get thrusters.
        foreach (Transform child in c.shipGo.transform)
        {
            if (child.name == "EnginePosition")
            {
                //fire some thrusters!
                GameObject thruster =
                    CombatUIUtil.current.GetFxObject("Engine/fx_BlueThruster",
                    child.transform.position,
                    child.transform.rotation, 5.0f);

                // Parenting to the engine point makes each thruster follow the rammer during its
                // forward lunge.
                thruster.transform.parent = child.transform;
            }
        }

        tweenArgs = new Hashtable();
        // easeInCubic starts the rammer slowly and ends fast over its 1 unit, 3 second move.
        tweenArgs.Add("easeType", "easeInCubic");
        tweenArgs.Add("position", rammer.transform.position + rammer.transform.forward * 1f);
        tweenArgs.Add("time", 3.0f);
        iTween.MoveTo(rammer, tweenArgs);
    }
    #endregion
}
