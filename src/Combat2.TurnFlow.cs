/*
 * Runs one combat turn for the ship that GetHighestActionShip returns. TriggerNextShipAction
 * resets the camera and CombatSkill's static multipliers and session, then branches on the ship's
 * queued action type: a basic attack, a ship special, or a hand-off to the player or the AI. For a
 * basic attack, ComputeCombatResult rolls each selected weapon's outcome and works out shield and
 * hull damage. It applies the hull damage to the defender at once, runs the attacker and defender
 * effects, and then playCombatSingleRound (or the quick variant) builds the cutscene. The visuals
 * are queued as Svelto task collections inside an ActionSeqData and run later through TaskRunner,
 * so game state changes before the animations show it. The isAwaitingBasicAtkCutscene flag is set
 * while a round is built and cleared when its post-action ends. It decides whether this turn's
 * sequence also carries the end-of-turn callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.UI;

using LocalizationPackage;

public partial class Combat2 : MonoBehaviour
{
	void TriggerNextShipAction()
	{
		// When no ship is returned the method does nothing: no sequence is built, the camera is
		// not reset and no command is requested.
		ShipCombat c = GetHighestActionShip();
		if (c == null) {
			return;
		}
		char_active = c.charId;

		ActionSeqData seqData = new ActionSeqData();
		seqData.activeShip = c;

		// Only a ship coming out of cooldown regains shield. If HealShield raises shield from 40
		// to 55, healedShield is 15, and the bar update gets -15, the opposite sign of the damage
		// totals passed to UpdateShieldBar at the end of a round.
		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.ActionCooldown) {
			// Apply regen for the ship for action cooldown
			float currentShield = c.shieldHp;
			c.HealShield(c.shieldRegen, true);
			float healedShield = c.shieldHp - currentShield;
			// The bar task is skipped when the shield was already at its cap or the regen added
			// nothing.
			if (currentShield != c.shieldHp) {
				seqData.GetSeqStartTurn().Add(UpdateShieldBar(c, -healedShield, string.Empty));
			}
			c.ResetTempEffects();
		}

		c.UpdateCooldown();
		c.ResetAction(true);
		c.ShowChargingEffect(false);

		// Any running camera tween is stopped before the snap back; otherwise it would keep moving
		// the camera away from the default pose.
		iTween.Stop(Camera.main.gameObject);
		Camera.main.transform.position = defaultCamPos;
		Camera.main.transform.rotation = defaultCamRotation;

		// The static skill state is cleared before any effect of this turn runs, so counters that
		// ComputeCombatResult increments, such as WeaponsFired, start from the reset state instead
		// of last turn's totals.
		CombatSkill.resetMultiplier();
		CombatSkill.resetMultiplierWeapon();
		CombatSkill.resetSession();

		// The warp-in flag is cleared the first time the ship acts. Only team ships get the move
		// tween, the effect and the sound.
		if (c.isWarpingIn) {
			c.isWarpingIn = false;

			if (c.isTeam()) {
				// Move into battle
				Hashtable args = new Hashtable();
				// The ship eases into originPosition over 0.2 seconds after a 0.5 second delay.
				args.Add("easeType", "easeOutQuart");
				args.Add("position", c.originPosition);
				args.Add("time", 0.2f);
				args.Add("delay", 0.5f);

				iTween.Stop(c.go);
				iTween.MoveTo(c.go, args);

				try
				{
					// If creating the effect or playing the sound throws, the error is logged and
					// the turn carries on.
					GameObject warpEffect = CombatUIUtil.current.GetFxObject("fx_WarpJumpOut_blue_linear", c.originPosition, c.originRotation, 3f);
					warpEffect.SetActive(true);
					AudioManager.current.play_sfx("sfx_warp", false);
				}
				catch(Exception ex)
				{
					Debug.LogWarning("Unable to Instantiate warpEffect");
					if (ex != null)
						Debug.LogError(ex.ToString());
				}
			}
		}

		switch ((CombatUtil.QueuedActionType)c.currentQueuedActionType) {
			case CombatUtil.QueuedActionType.BasicAtk:
			{
				// Damage is applied inside this call, and the visuals are queued into seqData.
				ComputeCombatResult(seqData);

				// The non-quick path of playCombatSingleRound sets this flag before
				// ComputeCombatResult returns. So after a played round the end-of-turn callbacks
				// go on this sequence, and the flag is only false here when no round set it.
				if (isAwaitingBasicAtkCutscene) {
					// We're still in a cutscene - now add ending things to the Sequencer
					seqData.GetSeqStartTurn().Add(DelayCoroutine(0.01f));
					seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
					seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
					seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
				} else {
					// The cutscene is already finished. Start the turn now.
					firingDelay = 1.0f;
					// firingDelay starts at 1 second and is counted down by the coroutine once the
					// start-turn sequence completes.
					seqData.GetSeqStartTurn().Add(DelayCoroutine(0.1f));
					seqData.GetSeqStartTurn().onComplete += () => { StartCoroutine(UpdateFiringDelayCoroutine()); };
				}
				// Once every part of the sequence has played, the entry added to queuedAutoAtkList
				// just below is removed again.
				seqData.GetSeqAll().onComplete += () => { removeAtkSeq(seqData); };

				queuedAutoAtkList.Add(seqData);

				// This must run while currentQueuedActionType is still BasicAtk, because that
				// value picks the weapon-based cooldown before it is overwritten with
				// ActionCooldown.
				TriggerShipActionCooldown(c);

				// The target is only remembered if it is still valid after the attack, for example
				// if it has not died.
				if (IsValidTarget(c.target)) {
					c.lastBasicAttackTarget = c.target;
				} else {
					c.lastBasicAttackTarget = null;
				}
			}
			break;

			case CombatUtil.QueuedActionType.ShipSpecial:
			{
				seqData.GetSeqStartTurn().Add(WaitForAtkSeqToEndCoroutine());	// may have basic atk seqlist from last turn; wait for it end
				// When the start-turn sequence completes, the HP panel is hidden and the special
				// cutscene is flagged as in progress.
				seqData.GetSeqStartTurn().onComplete += () => {
					ShowHpPanel(false);
					isAwaitingSpecialAtkCutscene = true;
				};

				ProcessShipSpecial(seqData);
				seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
				seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
				seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
				seqData.GetSeqAll().onComplete += () => { removeSpecialAtkSeq(seqData); };

				// The ultimate's cooldown is its base time scaled by the ship's multiplier and
				// converted to action units, then passed through CalculateActionDelay with the
				// ship's speed.
				c.ulti1.currentCooldownTime = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCooldownTime * c.multiplierUltiCooldown * CombatUtil.SECOND_TO_ACTION);
				queuedSpecialAtkList.Add(seqData);
				TriggerShipActionCooldown(c);

				if (IsValidTarget(c.target)) {
					c.lastSpecialTarget = c.target;
				} else {
					c.lastSpecialTarget = null;
				}

				if (c.isTeam()) {
					// This flag is set back to false near the end of this method unless combat has
					// ended. It therefore stays true only through the sequence start and the death
					// checks, or after combat ends on this turn.
					CombatState.isEndSpecial = true;
				}
			}
			break;

			// A ship whose cooldown has run out or that has nothing queued gets its start-of-turn
			// effects. Setting the type to None lets the check at the end hand control to the
			// player or the AI.
			case CombatUtil.QueuedActionType.None:
			case CombatUtil.QueuedActionType.ActionCooldown:
			{
				int count = c.effectStartTurn.Count;
				if (count > 0) {
					CombatSkill.PerformSkill(seqData.GetSeqStartTurn(), c.effectStartTurn, c, null, c.isTeam() ? leftChars : rightChars, c.isTeam() ? rightChars : leftChars, null,
						true, false);	// AoE target always determined by attacker because there is no defender
				}

				DisplayPlayerActionUI();

				c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.None;
			}
			break;
		}

		// An invalid target is dropped so the next command does not aim at it.
		if (c.target != null && !IsValidTarget(c.target)) {
			c.target = null;
		}

		// The combined sequence is run only when some task was registered. A turn with no visuals
		// starts nothing.
		if (seqData.GetSeqAll() != null && seqData.GetSeqAll().registeredTasks > 0) {		// it might be nothing to add
			TaskRunner.Instance.RunManaged(seqData.GetSeqAll());
		}

		// When combat has ended, the action UI is hidden and no command phase starts.
		CheckForDeadShips();
		if (IsCombatEnded()) {
			ShowActionUI(false);
			return;
		}


		CombatState.isEndSpecial = false;

		// Only rely on this queued action type state. If it's None, it is in the middle of the action, instead of the actual processing (cooldown).
		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.None) {
			// Only None reaches this point. After a basic attack or a special,
			// TriggerShipActionCooldown has already set ActionCooldown, so no new command is
			// requested. Team ships wait for the player unless autoplay is on; every other case
			// goes to the AI.
			if (c.isTeam() && !isAutoPlayFlg) {
				isAwaitingPlayerCommand = true;
				UpdateSkillIcons(c);
				targetIndicator.transform.position = c.originPosition;
				targetIndicator.SetActive(true);
				ToggleShipAction((int)PlayerActionType.PrimaryAttack);
			} else {
				ComputeAIAction(c);
			}
		}
	}

	/// <summary>
	/// Counts firingDelay down by frame time, yielding once per frame. It clamps the result to zero
	/// because the last subtraction can go below it: 1.0 at about 60 frames per second takes
	/// roughly 60 frames.
	/// </summary>
	IEnumerator UpdateFiringDelayCoroutine()
	{
		while(firingDelay > 0.0f)
		{
			firingDelay -= Time.deltaTime;
			yield return null;
		}

		firingDelay = 0.0f;
	}

	/// <summary>
	/// A basic attack's cooldown length comes from how many weapons fired; any other action uses
	/// the fixed ACTION_COOLDOWN_MAX_ACTION. Either way the ship is moved to ActionCooldown and the
	/// action bar fill is recoloured red.
	/// </summary>
	void TriggerShipActionCooldown(ShipCombat c)
	{
		if (c == null) {
			return;
		}

		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.BasicAtk) {
			int k = NumOfWeaponsFired(c);
			float maxActionPerc = CombatUtil.CalculateBasicAtkCooldown(k);
			c.SetCurrentMaxAction(maxActionPerc, ActionBarRed);
		} else {
			c.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
		}
		c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ActionCooldown;

		// Change to the cooldown colour
		if (c.actionBar != null) {
			Image cdtImg = c.actionBar.fillRect.GetComponent<Image>();
			if (cdtImg != null) {
				cdtImg.color = ActionBarRed;
			}
		}
	}

	// Hierarchy of decision making for multiple calculations.
	void ComputeCombatResult(ActionSeqData seqData)
	{
		// Resolves one basic attack. It returns without queuing anything when the sequence,
		// attacker, defender or weapon list is missing or empty.
		if (seqData == null) {
			return;
		}

		ShipCombat attacker = seqData.activeShip;
		if (attacker == null) {
			return;
		}

		// Determine target and verify it.
		ShipCombat defender = null;
		// The explicit target is used only while it is still valid; otherwise GetSingleTarget
		// chooses one.
		if (attacker.target != null && IsValidTarget(attacker.target)) {
			defender = attacker.target;
		} else {
			defender = GetSingleTarget(attacker);
		}
		if (defender == null) {
			return;
		}

		// Determine which weapons on the attacker to use.
		if (attacker.shipEquips == null) {
			return;
		}
		List<ShipEquip> attackerNormalWeapons = attacker.shipEquips;
		int size = attackerNormalWeapons.Count;
		if (attackerNormalWeapons.Count == 0) {
			return;
		}

		// Setup skill information for the session (need to do before calculating any skills)
		if (defender.shieldHp > 0.0f) {
			// HasShield uses shieldHp > 0, while the critical roll below needs shieldHp exactly 0,
			// so the two agree only for non-negative shield values.
			CombatSkill.session["HasShield"] = 1;
		} else {
			CombatSkill.session["HasShield"] = 0;
		}
		CombatSkill.session["AttackerHpPercent"] = attacker.GetShipHpPercent();
		CombatSkill.session["DefenderHpPercent"] = defender.GetShipHpPercent();
		// The damage-dealt counters are reset here and again at the end, so during this attack
		// they hold only this attack's totals.
		attacker.ResetWeaponDamageDealtCounter();
		defender.ResetWeaponDamageDealtCounter();

		ShipEquip equip;
		Weapon currentWeapon;

		int totalDmgDone = 0;
		int shipDmgActual = 0;
		int infoIndex = 0;

		float randomChance;
		bool glancingBlow = false;
		bool isCriticalHit = false;

		float shieldDmgCalc;
		CombatSingleRound combatSingle = new CombatSingleRound();
		combatSingle.c = attacker;
		combatSingle.t = defender;
		combatSingle.weapList = new List<CombatResultWeapon>();

		// Get the per effect value for all weapons.
		for (int i = 0; i < size; i++) {
			equip = attackerNormalWeapons[i];
			// Null or unselected weapons are skipped. Each remaining weapon counts once in
			// WeaponsFired and at most once in one damage-type counter; any other damage type
			// counts only in WeaponsFired.
			if (equip == null || equip.weapon == null || !equip.isSelectedForActivation) {
				continue;
			}
			currentWeapon = equip.weapon;

			CombatSkill.session["WeaponsFired"]++;

			if (currentWeapon.damageType == (int)Weapon.DamageType.Physical) {
				CombatSkill.session["TotalPhysicalWeaponsFired"]++;
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Energy) {
				CombatSkill.session["TotalEnergyWeaponsFired"]++;
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Explosive) {
				CombatSkill.session["TotalExplosiveWeaponsFired"]++;
			}

			CombatResultWeapon crWeap = new CombatResultWeapon();
			crWeap.equip = equip;
			crWeap.weap = currentWeapon;
			combatSingle.weapList.Add(crWeap);
		}

		// Setting up the cutscene
		seqData.GetSeqStartAttack().Add(AnimateAttackIndicatorCoroutine(attacker, defender, 0.8f));

		// This one is general to the entire damage, instead of the per weapon damage.
		// OnAttackHit is calculated at once with all damage. OnDefend is calculated at the moment the attack is being resolved.
		{
			// Trigger the CombatEffect "OnAttacking"
			int count = attacker.effectStartAttack.Count;
			if (count > 0) {
				// The last two arguments are true,false for the attacker and false,false for the
				// defender. The per-weapon calls below pass true as the last one.
				CombatSkill.PerformSkill(seqData.GetSeqStartAttack(), attacker.effectStartAttack, attacker, defender, attacker.isTeam() ? leftChars : rightChars, attacker.isTeam() ? rightChars : leftChars, null,
					true, false);
			}

			// Get all the defender effect data
			count = defender.effectStartDefend.Count;
			if (count > 0) {
				CombatSkill.PerformSkill(seqData.GetSeqStartDefend(), defender.effectStartDefend, defender, attacker, defender.isTeam() ? leftChars : rightChars, defender.isTeam() ? rightChars : leftChars, null,
					false, false);
			}
		}

		// Calculate all chance event.
		for (int i = 0; i < combatSingle.weapList.Count; i++) {
			// Every weapon's outcome is rolled before any damage is worked out, so the flags are
			// fixed before the per-weapon effects run.
			CombatResultWeapon combatResultWeapon = combatSingle.weapList[i];
			if (combatResultWeapon == null) {
				continue;
			}
			currentWeapon = combatResultWeapon.weap;
			if (currentWeapon == null) {
				continue;
			}

			glancingBlow = false;
			isCriticalHit = false;

			// Compute accuracy (dependent on weapon, ship class)
			float accuracy = CombatUtil.CalculateAccuracy(currentWeapon.accuracy, attacker, defender, currentWeapon);
			// Accuracy of 0.75 plus an Accuracy bonus of 0.1 gives 0.85, and a roll of 0.9 then
			// marks a glancing blow. A roll above accuracy gives glancing here; there is no
			// separate miss result.
			accuracy = accuracy + CombatSkill.multiplier["Accuracy"];

			// Normal, glancing or miss?  If glancing or miss, that's it
			randomChance = UnityEngine.Random.Range(0.0f, 1.0f);

			if (randomChance > accuracy) {
				glancingBlow = true;
				CombatSkill.session["TotalGlancing"]++;
			} else if (defender.shieldHp == 0.0f) {
				// Critical hit only when the defender has no shield.
				randomChance = UnityEngine.Random.Range(0.0f, 1.0f);
				// Crits are rolled only on non-glancing shots: with critical 0.2, a roll of 0.15
				// crits.
				if (randomChance <= attacker.critical) {
					isCriticalHit = true;
					CombatSkill.session["TotalCritical"]++;
				}
			}

			combatResultWeapon.isGlancingBlow = glancingBlow;
			combatResultWeapon.isCriticalHit = isCriticalHit;
		}

		for (int i = 0; i < combatSingle.weapList.Count; i++) {
			CombatResultWeapon combatResultWeapon = combatSingle.weapList[i];
			if (combatResultWeapon == null) {
				continue;
			}
			equip = combatResultWeapon.equip;
			if (equip == null || equip.weapon == null) {
				continue;
			}
			currentWeapon = combatResultWeapon.weap;
			if (currentWeapon == null) {
				continue;
			}

			// Per-weapon multipliers are cleared before each weapon's effects run, so one weapon's
			// bonuses do not carry over to the next. The global multiplier is not reset here.
			CombatSkill.resetMultiplierWeapon();

			// Store these values.
			glancingBlow = combatResultWeapon.isGlancingBlow;
			isCriticalHit = combatResultWeapon.isCriticalHit;

			// Setup skill information for the session IN THE LOOP
			if (glancingBlow) {
				CombatSkill.session["HasGlancing"] = 1;
			} else {
				CombatSkill.session["HasGlancing"] = 0;
			}
			if (isCriticalHit) {
				CombatSkill.session["HasCritical"] = 1;
			} else {
				CombatSkill.session["HasCritical"] = 0;
			}
			if (defender.shieldHp > 0.0f) {
				CombatSkill.session["HasShield"] = 1;
			} else {
				CombatSkill.session["HasShield"] = 0;
			}
			// HpPercent will be updated (shouldn't change, unless weapon Effect damages itself for some reason, by resolving the weapon effect)
			CombatSkill.session["WeaponPhysical"] = 0;
			CombatSkill.session["WeaponEnergy"] = 0;
			CombatSkill.session["WeaponExplosive"] = 0;

			CombatSkill.session["AttackerHpPercent"] = attacker.GetShipHpPercent();
			CombatSkill.session["DefenderHpPercent"] = defender.GetShipHpPercent();
			if (currentWeapon.damageType == (int)Weapon.DamageType.Physical) {
				CombatSkill.session["WeaponPhysical"] = 1;
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Energy) {
				CombatSkill.session["WeaponEnergy"] = 1;
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Explosive) {
				CombatSkill.session["WeaponExplosive"] = 1;
			}

			// Determine Effects and Determine Damage
			// Calculate onAttackHit Effect and per weapon on ship
			int count = equip.effects.Count;
			count += attacker.effectOnAttackHit.Count;
			if (count > 0) {
				List<CombatEffect> attackerEffect = new List<CombatEffect>();
				attackerEffect.AddRange(attacker.effectOnAttackHit);
				attackerEffect.AddRange(equip.effects);
				CombatSkill.PerformSkill(seqData.GetSeqStartAttack(), attackerEffect, attacker, defender, attacker.isTeam() ? leftChars : rightChars, attacker.isTeam() ? rightChars : leftChars, null, 
					true, true);
			}

			// Trigger the CombatEffect "OnDefend" for the defender
			count = defender.effectOnDefendHit.Count;
			if (count > 0) {
				CombatSkill.PerformSkill(seqData.GetSeqStartDefend(), defender.effectOnDefendHit, defender, attacker, defender.isTeam() ? leftChars : rightChars, defender.isTeam() ? rightChars : leftChars, null, 
					false, true);
			}

			// Compute dmgCalc, for single weapon.
			shieldDmgCalc = 0.0f;
			float shipDmgCalc = 0.0f;
			// Damage runs through several steps: damageFinal, the type multiplier, the glancing
			// and critical factors (global plus per-weapon), the shield or no-shield path, armour
			// through CalculateDmg, then rounding. For example, 100 with glancing factors summing
			// to 0.5 becomes 50.
			float dmgCalc = equip.damageFinal;

			dmgCalc = CombatUtil.ApplyDmgMultiplier(dmgCalc, currentWeapon.damageType);

			if (dmgCalc > 0) {
				if (glancingBlow) {
					dmgCalc = dmgCalc * (CombatSkill.multiplier["GlancingDamage"] + CombatSkill.multiplierWeapon["GlancingDamage"]);
				}
				if (isCriticalHit) {
					dmgCalc = dmgCalc * (CombatSkill.multiplier["CriticalDamage"] + CombatSkill.multiplierWeapon["CriticalDamage"]);
				}
				// CalculateDmgAfterShield lowers defender.shieldHp itself, so shield damage is
				// measured as the drop: 30 before and 0 after gives 30. It returns the hull damage
				// that gets past the shield.
				if (defender.shieldHp > 0.0f) {
					float preShield = defender.shieldHp;

					shipDmgCalc = CombatUtil.CalculateDmgAfterShield(dmgCalc, currentWeapon.damageType, defender);	// amend base hull damage
					shieldDmgCalc = preShield - defender.shieldHp;
				} else {
					shipDmgCalc = dmgCalc;
					shipDmgCalc = shipDmgCalc * (CombatSkill.multiplier["DamageNoShield"] + CombatSkill.multiplierWeapon["DamageNoShield"]);
				}

				// Apply armour bonuses and protections, then round (must do after shield damage therefore can't do in the above 1 if-loop)
				if (shipDmgCalc > 0) {
					shipDmgCalc = CombatUtil.CalculateDmg(shipDmgCalc, currentWeapon.damageType, attacker, defender);
					shipDmgCalc = Mathf.Round(shipDmgCalc);
				}
			} else {		// no dmg done directly, possibly cause damage through other effect later.
				// A zero or negative base records no damage for this weapon, but its effects above
				// have still run.
				shipDmgCalc = 0;
				shieldDmgCalc = 0;
			}

			combatResultWeapon.shipDmg = (int) shipDmgCalc;
			// Hull damage is capped at the hp left after the earlier weapons' hull damage, because
			// hp is not reduced until after the loop. With hp 100, 80 already dealt and 50 now,
			// actualShipDmg is 20; once earlier damage exceeds hp it is 0.
			combatResultWeapon.actualShipDmg = combatResultWeapon.shipDmg + totalDmgDone <= defender.hp ? combatResultWeapon.shipDmg : Mathf.Max((int)defender.hp - totalDmgDone, 0);
			combatResultWeapon.shieldDmg = (int) shieldDmgCalc;
			combatResultWeapon.infoIndex = infoIndex;
		
			// These counters add the uncapped hull damage plus shield damage to both the attacker
			// and the defender.
			if (currentWeapon.damageType == (int)Weapon.DamageType.Physical) {
				attacker.totalWeaponDamageDealtPhysical += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
				defender.totalWeaponDamageDealtPhysical += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Energy) {
				attacker.totalWeaponDamageDealtEnergy += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
				defender.totalWeaponDamageDealtEnergy += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
			} else if (currentWeapon.damageType == (int)Weapon.DamageType.Explosive) {
				attacker.totalWeaponDamageDealtExplosive += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
				defender.totalWeaponDamageDealtExplosive += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
			}

			attacker.totalWeaponDamageAll += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);
			defender.totalWeaponDamageAll += (combatResultWeapon.shipDmg + combatResultWeapon.shieldDmg);

			// totalDmgDone holds hull damage only and is applied once below. shipDmgActual adds
			// shield damage too and feeds TotalDamage, which covers both.
			totalDmgDone += (int)shipDmgCalc;	// Actually done to the ship. Later the shield is damaged by shieldDmgCalc
			shipDmgActual += (int)shipDmgCalc;
			shipDmgActual += (int)shieldDmgCalc;

			infoIndex++;
		}

		// *********** This is assuming that we deal the same amount of shield and hull damage throughout the skill.
		CombatSkill.session["TotalDamage"] = shipDmgActual;
		combatSingle.totalDmg = (int) CombatSkill.session["TotalDamage"];

		// All hull damage lands as one total, after every weapon has been resolved against the
		// pre-attack hp.
		defender.receiveDamage(totalDmgDone);

		// The session is refreshed after the damage, so end-of-attack and end-of-defend effects
		// see the new hp and shield.
		CombatSkill.session["AttackerHpPercent"] = attacker.GetShipHpPercent();
		CombatSkill.session["DefenderHpPercent"] = defender.GetShipHpPercent();
		if (defender.shieldHp > 0.0f) {
			CombatSkill.session["HasShield"] = 1;
		} else {
			CombatSkill.session["HasShield"] = 0;
		}
		// Process end turn related effects
		{
			// Trigger the attacker's end-of-attack effects
			int count = attacker.effectEndAttack.Count;
			if (count > 0) {
				CombatSkill.PerformSkill(seqData.GetSeqEndAttack(), attacker.effectEndAttack, attacker, defender, attacker.isTeam() ? leftChars : rightChars, attacker.isTeam() ? rightChars : leftChars, null,
					true, false);
			}

			// Trigger the defender's end-of-defend effects
			count = defender.effectEndDefend.Count;
			if (count > 0) {
				CombatSkill.PerformSkill(seqData.GetSeqEndDefend(), defender.effectEndDefend, defender, attacker, defender.isTeam() ? leftChars : rightChars, defender.isTeam() ? rightChars : leftChars, null,
					false, false);
			}
		}

		// Dead ships are checked before the playback is chosen, so a killing blow ends combat and
		// forces the full cutscene even when skipping is on.
		CheckForDeadShips();

		if (isSkipCutsceneFlg == false || IsCombatEnded()) {
			playCombatSingleRound(combatSingle, seqData);
		} else {
			playCombatSingleRoundQuick(combatSingle, seqData);
		}

		// Update all the ship's status on any explosion.
		for (int i = 0; i < totalCount; i++)
		{
			if (chars[i] == null) {
				continue;
			}

			if (chars[i].hp == 0 && chars[i].IsScheduledToExplode == false) {
				chars[i].IsScheduledToExplode = true;
				seqData.GetSeqPostAction().Add(ExplodeShip(chars[i]));	// Add the explosion sequencer, which has its own order of playing among other various.
			}
		}

		// Reset so the next attack's counters start from zero.
		attacker.ResetWeaponDamageDealtCounter();
		defender.ResetWeaponDamageDealtCounter();
	}

	// Combat engine for one round - performed on each left and right guy
	// Need temp hull, shield values because we apply all damage at the end of the round (otherwise both ships hit at the same time could hit on
	// the same shield they will remove when they drop it to zero)
	void playCombatSingleRound(CombatSingleRound combatSingle, ActionSeqData seqData)
	{
		// Guard clauses
		if (combatSingle == null) {
			// Builds only the visuals; the damage was already applied by ComputeCombatResult.
			return;
		}
		if (combatSingle.weapList == null) {
			return;
		}
		if (seqData == null) {
			return;
		}

		// Left and right attacker and respective defenders:
		ShipCombat c = combatSingle.c;
		ShipCombat t = combatSingle.t;

		// isPlayerTurn selects the camera side and the turret direction used below.
		bool isPlayerTurn = c.charType == "player";

		// Set at once and cleared only when this round's post-action completes.
		isAwaitingBasicAtkCutscene = true;

		// Combat engine begins
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));

		// animation runs the damage info, the cameras, turret motion and firing in parallel. fire
		// runs the defender impacts, bar updates and explosion in order, and fire2 pairs it with
		// the target camera.
		ParallelTaskCollection animation = new ParallelTaskCollection();
		ParallelTaskCollection move = new ParallelTaskCollection();
		ParallelTaskCollection move2 = new ParallelTaskCollection();
		SerialTaskCollection fire = new SerialTaskCollection();
		ParallelTaskCollection fire2 = new ParallelTaskCollection();
		SerialTaskCollection dmgInfo = new SerialTaskCollection();

		CombatResultWeapon currentCombatResultWeapon = null;
		Weapon currentWeapon = null;

		bool bl = false;
		bool bl2 = false;
		bool br = false;
		bool shield = false;
		bool ballistic = false;
		bool rail = false;
		bool break_weapon = false;

		Weapon cannonWeapon = null;
		Weapon railWeapon = null;
		Weapon breakWeapon = null;

		int totalShieldDamage = 0;
		int totalHullDamage = 0;

		int totalCannonDamage = 0;
		int totalRailDamage = 0;
		int totalBreakerDamage = 0;

		string textDamageInfo = string.Empty;

		Color32 POPUP_TOP_COLOR = PopupTextColorRedTop;
		Color32 POPUP_TOP_COLOR_2 = PopupTextColorRedBottom;

		Color32 POPUP_BOTTOM_COLOR = PopupTextColorOrangeTop;
		Color32 POPUP_BOTTOM_COLOR_2 = PopupTextColorOrangeBottom;

		// Animate attacker ship
		for (int i = 0; i < combatSingle.weapList.Count; i++) {
			currentCombatResultWeapon = combatSingle.weapList[i];
			if (currentCombatResultWeapon == null) {
				continue;
			}
			currentWeapon = currentCombatResultWeapon.weap;
			if (currentWeapon == null) {
				continue;
			}

			totalShieldDamage += currentCombatResultWeapon.shieldDmg;
			// The bar totals use the capped actualShipDmg, while the labels and popups below use
			// the uncapped shipDmg.
			totalHullDamage += currentCombatResultWeapon.actualShipDmg;

			//===========				if miss show miss and continue	===========//
			if (currentCombatResultWeapon.shieldDmg + currentCombatResultWeapon.shipDmg == 0) {
				textDamageInfo = Language.Get("MISS", "General");
				POPUP_BOTTOM_COLOR = PopupTextColorGreyTop;
				POPUP_BOTTOM_COLOR_2 = PopupTextColorGreyBottom;
			} else if (currentCombatResultWeapon.isGlancingBlow) {
				textDamageInfo = Language.Get("GLANCING", "General");
				POPUP_BOTTOM_COLOR = PopupTextColorGreyTop;
				POPUP_BOTTOM_COLOR_2 = PopupTextColorGreyBottom;
			} else if (currentCombatResultWeapon.isCriticalHit) {
				textDamageInfo = Language.Get("CRITICAL", "General");
				POPUP_BOTTOM_COLOR = PopupTextColorOrangeTop;
				POPUP_BOTTOM_COLOR_2 = PopupTextColorOrangeBottom;
			} else {
				textDamageInfo = Language.Get("HIT", "General");
				POPUP_BOTTOM_COLOR = PopupTextColorWhite;
				POPUP_BOTTOM_COLOR_2 = PopupTextColorWhite;
			}
			switch (currentWeapon.damageType) {
				case (int)Weapon.DamageType.Physical:
				case (int)Weapon.DamageType.Energy:
				{
					if (currentWeapon.damageType == (int)Weapon.DamageType.Physical) {
						ballistic = true;
					}
					if (currentWeapon.damageType == (int)Weapon.DamageType.Energy) {
						rail = true;
					}

					// Turret weapons fill railWeapon, bl, br and totalCannonDamage, and Missile
					// weapons fill cannonWeapon, bl2, shield and totalRailDamage. Only the first
					// weapon of each kind is kept for animation, but the totals add up every
					// weapon.
					if (currentWeapon.density == (int)Weapon.DensityType.Turret) {
						if (railWeapon == null) {
							bl = true;
							railWeapon = currentWeapon;
							if (currentCombatResultWeapon.shieldDmg > 0) {
								br = true;
							}
						}

						totalCannonDamage += currentCombatResultWeapon.shieldDmg + currentCombatResultWeapon.shipDmg;
					} else if (currentWeapon.density == (int)Weapon.DensityType.Missile) {
						if (cannonWeapon == null) {
							bl2 = true;
							cannonWeapon = currentWeapon;
							if (currentCombatResultWeapon.shieldDmg > 0) {
								shield = true;
							}
						}

						totalRailDamage += currentCombatResultWeapon.shieldDmg + currentCombatResultWeapon.shipDmg;
					}
				}
				break;

				case (int)Weapon.DamageType.Explosive:
				{
					// Only the first Explosive weapon is animated. break_weapon reflects whether
					// that first one dealt shield damage.
					if (breakWeapon == null) {
						breakWeapon = currentWeapon;

						if (currentCombatResultWeapon.shieldDmg > 0) {
							break_weapon = true;
						}
					}

					totalBreakerDamage += currentCombatResultWeapon.shieldDmg + currentCombatResultWeapon.shipDmg;
				}
				break;
			}

			dmgInfo.Add(DisplayDamageInfoCoroutine(currentWeapon.translatedName(), currentWeapon.iconName, Utils.TextureType.Equipment, 0.5f));
			// The top popup colour shows effectiveness against the target: grey for ineffective,
			// red for effective, and white for neutral or any other value.
			int effectiveInfo = CombatUtil.CalculateDamageTypeEffectiveness(currentWeapon.damageType, t);
			switch(effectiveInfo) {
				case (int)CombatUtil.DamageEffectiveness.Ineffective:
				{
					POPUP_TOP_COLOR = PopupTextColorGreyTop;
					POPUP_TOP_COLOR_2 = PopupTextColorGreyTop;
				}
				break;
				case (int)CombatUtil.DamageEffectiveness.Effective:
				{
					POPUP_TOP_COLOR = PopupTextColorRedTop;
					POPUP_TOP_COLOR_2 = PopupTextColorRedTop;
				}
				break;
				case (int)CombatUtil.DamageEffectiveness.Neutral:
				default:
				{
					POPUP_TOP_COLOR = PopupTextColorWhite;
					POPUP_TOP_COLOR_2 = PopupTextColorWhite;
				}
				break;
			}
			// Runs right away for each weapon, using the slot given by infoIndex.
			UpdateDisplayDamage(currentCombatResultWeapon.infoIndex, currentCombatResultWeapon.shieldDmg + currentCombatResultWeapon.shipDmg, textDamageInfo,
				POPUP_TOP_COLOR, POPUP_TOP_COLOR_2, POPUP_BOTTOM_COLOR, POPUP_BOTTOM_COLOR_2);
		}

		if (dmgInfo.registeredTasks > 0) {
			animation.Add(dmgInfo);
		}

		// Without a ShipPrefabScript no camera or firing tasks are built and fire stays empty, so
		// the target camera, bar updates and popups below are skipped as well.
		ShipPrefabScript sps = c.go.GetComponentInChildren<ShipPrefabScript>();
		if (sps != null) {
			Vector3 vector = Vector3.zero;
			SerialTaskCollection wTurret = new SerialTaskCollection();

			// Class 5 ships use a mecha or fighter camera and leave vector at zero. The mecha
			// rotation applied for the cutscene is undone when the action sequence completes.
			if (c.shipclass.id == 5) {
				if (sps.isMecha) {
					animation.Add(CameraOnMecha(c, isPlayerTurn));

					CameraSequence cs = new CameraSequence();
					cs.cameraStartPosition = new Vector3(2.5f, 0.0f, 0.8f);
					cs.cameraLookAtPosition = new Vector3(-2f, 0.0f, -2.5f);
					cs.alwaysLookAt = true;
					cs.isUsingPath = false;
					cs.cameraEndPosition = new Vector3(0.2f, 0.1f, 0.7f);
					cs.duration = 1.3f;
					cs.minDuration = 1.3f;
					animation.Add(PlayCameraSequence(c, cs));

					seqData.GetSeqAction().onComplete += () => {
						MechaPrefabScript msps = c.go.GetComponentInChildren<MechaPrefabScript>();
						if (msps != null) {
							c.shipGo.transform.Rotate	(-msps.CutsceneRotationOffset.x, 0.0f, 0.0f);
						}
					};
				} else {
					animation.Add(CameraOnFighter(c, isPlayerTurn));
				}
			} else {
				if (bl2 || bl) {
					// The turret camera and AnimateShipTurrets are used only when the prefab has
					// turrets matching a kept weapon; class 3 still uses the front camera in that
					// case.
					if (bl2 && sps.HasPhysicalTurrets || bl && sps.HasEnergyTurrets) {
						if (isPlayerTurn) {
							vector = sps.TurretDirectionDiagonalRight;
						} else {
							vector = sps.TurretDirectionDiagonalLeft;
						}

						if (c.shipclass.id == 3) {
							animation.Add(CameraOnShipFront(c, isPlayerTurn));
						} else {
							animation.Add(CameraOnShipTurrets(c, isPlayerTurn));
						}
						wTurret.Add(AnimateShipTurrets(c, vector, bl2, bl));
						animation.Add(wTurret);
					} else {
						animation.Add(CameraOnShipFront(c, isPlayerTurn));
					}
				} else {
					animation.Add(CameraOnShipFront(c, isPlayerTurn));
				}
			}

			if (cannonWeapon != null || railWeapon != null || breakWeapon != null) {
				// A mecha uses its fixed mecha weapons, and physical takes priority over energy.
				// Otherwise each kept weapon fires, and the defender side gets a 1 second delay
				// instead of an impact when that group's damage total is zero.
				if (sps.isMecha) {
					if (ballistic) {
						move.Add(GenerateWeaponFire(c, MechaPhysicalWeapon, vector, 0.3f));
						move2.Add(GenerateWeaponFireDef(c, t, MechaPhysicalWeapon, vector, isPlayerTurn, !(shield || br)));
					} else if (rail) {
						move.Add(GenerateWeaponFire(c, MechaEnergyWeapon, vector, 0.4f));
						move2.Add(GenerateWeaponFireDef(c, t, MechaEnergyWeapon, vector, isPlayerTurn, !(shield || br)));
					}
				} else {
					if (cannonWeapon != null) {
						move.Add(GenerateWeaponFire(c, cannonWeapon, vector, 0.4f));
						if (totalRailDamage == 0) {
							move2.Add(DelayCoroutine(1f));
						} else {
							move2.Add(GenerateWeaponFireDef(c, t, cannonWeapon, vector, isPlayerTurn, !shield));
						}
					}

					if (railWeapon != null) {
						move.Add(GenerateWeaponFire(c, railWeapon, vector, 0.4f));
						if (totalCannonDamage == 0) {
							move2.Add(DelayCoroutine(1f));
						} else {
							move2.Add(GenerateWeaponFireDef(c, t, railWeapon, vector, isPlayerTurn, !br));
						}
					}
				}

				if (breakWeapon != null) {
					move.Add(GenerateWeaponFire(c, breakWeapon, vector, 0.4f));
					if (totalBreakerDamage == 0) {
						move2.Add(DelayCoroutine(1f));
					} else {
						move2.Add(GenerateWeaponFireDef(c, t, breakWeapon, vector, isPlayerTurn, !break_weapon));
					}
				}

				// When the turrets animate, firing is appended after them in the serial wTurret;
				// otherwise it runs in parallel with the camera.
				if (move.registeredTasks > 0) {
					if (wTurret.registeredTasks > 0)
						wTurret.Add(move);
					else
						animation.Add(move);
				}

				if (move2.registeredTasks > 0) {
					fire.Add(move2);
				}
			}
			seqData.GetSeqAction().Add(animation);
		}

		if (fire.registeredTasks > 0) {
			// The camera on the target depends on its class: 2, 5, or the general sequence.
			if (t.shipclass.id == 2) {
				fire2.Add(PlayCameraSequence(t, receiveDmgCamSeqBattleship));
			} else if (t.shipclass.id == 5) {
				fire2.Add(PlayCameraSequence(t, receiveDmgCamSeqCorvette));
			} else {
				// General Ship Classes
				fire2.Add(PlayCameraSequence(t, receiveDmgCamSeqGeneral));
			}

			fire.Add(UpdateShieldBar(t, totalShieldDamage, string.Empty));
			fire.Add(UpdateHPBar(t, totalHullDamage));

			// The defender is flagged here, before the explosion loop in ComputeCombatResult runs,
			// so that loop does not queue it a second time.
			if (t.hp <= 0.0f) {
				t.IsScheduledToExplode = true;
				fire.Add(ExplodeShip(t));
			}

			fire2.Add(fire);

			seqData.GetSeqAction().Add(fire2);
			seqData.GetSeqAction().Add(DelayCoroutine(0.5f));
			// After the impacts and a 0.5 second pause, ship positions and the camera are
			// restored.
			seqData.GetSeqAction().onComplete += ResetAllShipPositions;
			seqData.GetSeqAction().onComplete += ResetCameraPosition;

			// totalDmg is uncapped hull plus shield, so the hull popup can exceed the capped bar
			// update. With shield 30, uncapped hull 70 and capped hull 20, the bar shows 20 and
			// the popup 70.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, totalShieldDamage, combatSingle.totalDmg - totalShieldDamage, 0.4f);
		}
		// Clearing this flag lets TriggerNextShipAction start the next basic attack's turn
		// immediately instead of chaining it onto this cutscene.
		seqData.GetSeqPostAction().onComplete += () => { isAwaitingBasicAtkCutscene = false; };
	}
}
