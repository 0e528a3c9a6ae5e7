using Svelto.Tasks;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static, shared state and helpers that apply skill effects to ships and queue their animations
/// onto task sequences.
/// </summary>
public class CombatSkill
{
    // session triggers based on number of weapons fired, total critical hits, total glancing hits, etc.
    public static Dictionary<string, float> session = new Dictionary<string, float>();

    // a number that SkillEffect queries to know when to apply a change in base stats. This multiplies with base stats per turn.
    public static Dictionary<string, float> multiplier = new Dictionary<string, float>();

    // a number that SkillEffect queries to know when to apply a change in weapon stats.
    // the difference between multiplier and multiplierWeapon is that multiplierWeapon's variables must be 0 or above only.
    public static Dictionary<string, float> multiplierWeapon = new Dictionary<string, float>();

    // random number used to check whether to perform skilles based on ce.chance.
    private static float randomNumber;

    // cache target to prevent memory allocation over and over again.
    private static List<ShipCombat> targets = new List<ShipCombat>();

    // reset session at the start of the turn.
    public static void resetSession()
    {
        // Each key must exist before the turn starts, because canTrigger treats a missing key as a
        // failed requirement.
        session["WeaponsFired"] = 0;
        session["TotalExplosiveWeaponsFired"] = 0;
        session["TotalPhysicalWeaponsFired"] = 0;
        session["TotalEnergyWeaponsFired"] = 0;

        session["WeaponExplosive"] = 0;
        session["WeaponPhysical"] = 0;
        session["WeaponEnergy"] = 0;
        session["WeaponUlti"] = 0;

        session["HasCritical"] = 0;
        session["HasGlancing"] = 0;
        session["TotalCritical"] = 0;
        session["TotalGlancing"] = 0;

        session["HasShield"] = 0;
        session["ShipUltiCooldown"] = 0;

        session["TotalDamage"] = 0;
        session["AttackerHpPercent"] = 0;
        session["DefenderHpPercent"] = 0;
    }

    // reset stats modifiers to default at the beginning of the turn.
    public static void resetMultiplier()
    {
        // Modifier effects add to these values, so a rate of 1 means no change and 0 means no
        // bonus; CriticalDamage starts at 1.5 and GlancingDamage at 0.5.
        multiplier["DamageAll"] = 1f;
        multiplier["DamagePhysical"] = 1f;
        multiplier["DamageEnergy"] = 1f;
        multiplier["DamageExplosive"] = 1f;
        multiplier["DamageShield"] = 1f;
        multiplier["DamageHp"] = 1f;
        multiplier["Accuracy"] = 0;
        multiplier["CriticalDamage"] = 1.5f;
        multiplier["GlancingDamage"] = 0.5f;
        multiplier["DamageThroughShield"] = 0;
        multiplier["DamageNoShield"] = 1f;
        multiplier["RangePenaltyAll"] = 1f;
        multiplier["RangePenaltyPhysical"] = 1f;
        multiplier["RangePenaltyEnergy"] = 1f;
        multiplier["RangePenaltyExplosive"] = 1f;
        multiplier["ArmorAdd"] = 0;
        multiplier["ArmorMultiply"] = 1f;
        multiplier["ResistAdd"] = 0;
        multiplier["ResistMultiply"] = 1f;
    }

    /// <summary>
    /// Weapon modifiers start at 0 and only collect the bonus that modifier effects add when
    /// isWeapon is set.
    /// </summary>
    public static void resetMultiplierWeapon()
    {
        multiplierWeapon["DamageAll"] = 0;
        multiplierWeapon["DamagePhysical"] = 0;
        multiplierWeapon["DamageEnergy"] = 0;
        multiplierWeapon["DamageExplosive"] = 0;
        multiplierWeapon["DamageShield"] = 0;
        multiplierWeapon["DamageHp"] = 0;
        multiplierWeapon["CriticalDamage"] = 0;
        multiplierWeapon["GlancingDamage"] = 0;
        multiplierWeapon["DamageThroughShield"] = 0;
        multiplierWeapon["DamageNoShield"] = 0;
        multiplierWeapon["ArmorAdd"] = 0;
        multiplierWeapon["ArmorMultiply"] = 0;
        multiplierWeapon["ResistAdd"] = 0;
        multiplierWeapon["ResistMultiply"] = 0;
    }

    // public func to perform the special skill
    public static void PerformSkill(SerialTaskCollection seq, List<CombatEffect> effects, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, List<ShipCombat> allTargets = null, bool useAttackInfo = true, bool isWeapon = false)
    {
        // canTrigger runs in list order and can change the session or draw a random number, so the
        // order of effects can change which ones fire.
        int effectCount = effects.Count;
        for (int i = 0; i < effectCount; i++)
        {
            var ce = effects[i];

            // check trigger requirements
            if (!canTrigger(ce))
                continue;

            PerformSkill(seq, ce, self, target, allies, enemies, allTargets, useAttackInfo, isWeapon);
        }
    }

    /// <summary>
    /// This overload skips canTrigger; callers that use it directly must check the trigger
    /// themselves.
    /// </summary>
    public static void PerformSkill(SerialTaskCollection seq, CombatEffect ce, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, List<ShipCombat> allTargets = null, bool useAttackInfo = true, bool isWeapon = false)
    {
        // set cooldown
        if (!ce.effect.alwaysOn)
        {
            // Cooldown is set before the action runs, so the effect counts as used even when no
            // target is valid.
            if (ce.effect.cooldown == 0)
            {
                // if cooldown is 0, it means it can only be used once, however, the turn end cooldown will decrease the cooldown by 1,
                // so we're setting it to 1 here so that the cooldown is replenished 1 turn later.
                ce.effectCooldownInSeconds = 1;
            }
            else
            {
                // Effects that are always on never get a cooldown here, so canTrigger does not
                // block them.
                ce.effectCooldownInSeconds = ce.effect.cooldown;
            }
        }

        // handle all action types
        switch (ce.effect.action)
        {
            case (int)SkillEffect.Action.Heal:
                performHeal(seq, ce, self, target, allies, enemies, allTargets, useAttackInfo, isWeapon);
                break;
            case (int)SkillEffect.Action.Damage:
                performDamage(seq, ce, self, target, allies, enemies, allTargets, useAttackInfo, isWeapon);
                break;
            case (int)SkillEffect.Action.Modifier:
                performModifier(seq, ce, self, useAttackInfo, isWeapon);
                break;
            case (int)SkillEffect.Action.Apply:
                performApply(seq, ce, self, target, allies, enemies, allTargets, useAttackInfo, isWeapon);
                break;
        }
    }

    // performs the heal action type
    private static void performHeal(SerialTaskCollection seq, CombatEffect ce, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, List<ShipCombat> allTargets = null, bool useAttackInfo = true, bool isWeapon = false)
    {
        ParallelTaskCollection statsTask = new ParallelTaskCollection();
        ParallelTaskCollection hpTask = new ParallelTaskCollection();

        // use checkTarget to ignore false destroyed state for target if we need to use it for 1st time only
        int checkTarget;
        // A heal whose requirement is DefenderHpPercent equal to 0 still finds targets that count
        // as destroyed; every other heal skips invalid targets.
        if (ce.effect.requireOf == "DefenderHpPercent" && ce.effect.requireOp == (int)SkillEffect.Operation.Equals && ce.effect.requireValue == 0)
            checkTarget = 0;
        else
            checkTarget = 1;

        bool valid = (checkTarget == 1) ? true : false;

        // The returned list is the shared static cache, so it must be read before any other
        // getTarget call.
        List<ShipCombat> targets = getTarget(ce, self, target, allies, enemies, valid);

        // check count, add to all target if not zero
        int targetCount = targets.Count;
        // allTargets gets the ships as found; a ship already in it from an earlier effect is added
        // again.
        if (targetCount > 0 && allTargets != null)
            allTargets.AddRange(targets);

        for (int i = 0; i < targetCount; i++)
        {
            var ship = targets[i];

            // calculate action target first with cap
            float originalTarget = System.Convert.ToSingle(ship[ce.effect.actionTarget]);
            // calculateActionTarget writes the healed value back into the ship before returning,
            // so the popup and bar show a change that has already happened.
            float finalTarget = calculateActionTarget(ce, ship, originalTarget, true);

            // get effect value
            float effectValue = finalTarget - originalTarget;

            // heal to hp does not round to the 2nd decimal place.
            if (ce.effect.actionTarget == "hp")
            {
                // add damage here
                ship.damage = -effectValue;

                // update healthbar
                if (Combat2.current != null)
                    hpTask.Add(Combat2.current.UpdateHPBar(ship, -effectValue));

                // round even after calculating the hpbar.
                effectValue = Mathf.Round(effectValue);
            }

            // shield round
            if (ce.effect.actionTarget == "shieldHp")
            {
                if (Combat2.current != null)
                    hpTask.Add(Combat2.current.UpdateShieldBar(ship, -effectValue, string.Empty));

                // round even if shield, takes way too long to calculate why 1.18534765 etc...
                effectValue = Mathf.Round(effectValue);
            }

            Utils.DebugLog("heal effectValue final " + effectValue.ToString() + " " + finalTarget.ToString() + " " + originalTarget.ToString());

            // With showDisplay set, the popup shows the configured valueDisplay text, not the
            // computed amount.
            string effectValueStr = (!ce.effect.showDisplay) ? effectValue.ToString() : ce.effect.valueDisplay;

            // update sequences
            if (ce.effect.showDisplay && effectValueStr != string.Empty && effectValueStr != "0" && ce.effect.triggerAt != (int)SkillEffect.Trigger.EndAttack)
                updateSequence(statsTask, ce, ship, effectValueStr, useAttackInfo);
        }

        // combine with seq
        if (statsTask.registeredTasks > 0)
        {
            // Stat popups are added to the sequence before bar updates, so popups play first and
            // the bars update after them.
            seq.Add(statsTask);
        }
        if (hpTask.registeredTasks > 0)
        {
            seq.Add(hpTask);
        }
    }

    // performs the damage action type
    private static void performDamage(SerialTaskCollection seq, CombatEffect ce, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, List<ShipCombat> allTargets = null, bool useAttackInfo = true, bool isWeapon = false)
    {
        ParallelTaskCollection statsTask = new ParallelTaskCollection();
        ParallelTaskCollection hpTask = new ParallelTaskCollection();

        List<ShipCombat> targets = getTarget(ce, self, target, allies, enemies);

        // check count, add to all target if not zero
        int targetCount = targets.Count;
        if (targetCount > 0 && allTargets != null)
            allTargets.AddRange(targets);

        for (int i = 0; i < targetCount; i++)
        {
            var ship = targets[i];

            // calculate damage with cap
            float originalTarget = System.Convert.ToSingle(ship[ce.effect.actionTarget]);
            float finalTarget = calculateActionTarget(ce, ship, originalTarget, false);

            // get effect value
            float effectValue = (originalTarget - finalTarget);

            // damage
            if (ce.effect.actionTarget == "hp")
            {
                ship.damage = effectValue;

                if (Combat2.current != null)
                {
                    // update health and append damage text simultaneously
                    hpTask.Add(Combat2.current.UpdateHPBar(ship, effectValue));
                    // Shown with thousands separators and no decimals, whatever the fraction of
                    // the damage.
                    hpTask.Add(Combat2.current.CreatePopupTextCouroutine(ship, effectValue.ToString("N0"), 0.5f, Combat2.PopupTextColorRedTop, Combat2.PopupTextColorRedBottom));
                }
            }

            if (ce.effect.actionTarget == "shieldHp")
            {
                // update shield
                if (Combat2.current != null)
                    hpTask.Add(Combat2.current.UpdateShieldBar(ship, effectValue, string.Empty));
            }

            Utils.DebugLog("damage effectValue final " + effectValue.ToString() + " " + finalTarget.ToString() + " " + originalTarget.ToString());

            string effectValueStr = (!ce.effect.showDisplay) ? effectValue.ToString() : ce.effect.valueDisplay; 

            // update sequences
            if (ce.effect.showDisplay && ce.effect.triggerAt != (int)SkillEffect.Trigger.EndAttack)
                updateSequence(statsTask, ce, ship, effectValueStr, useAttackInfo);
        }
        // combine with seq
        if (statsTask.registeredTasks > 0)
        {
            seq.Add(statsTask);
        }
        if (hpTask.registeredTasks > 0)
        {
            seq.Add(hpTask);
        }
    }

    // performs the modifier action type
    private static void performModifier(SerialTaskCollection seq, CombatEffect ce, ShipCombat self, bool useAttackInfo = true, bool isWeapon = false)
    {
        // get actionTarget
        float effectValue = ce.effect.effectValue;

        // get multiplier
        Dictionary<string, float> skillMultiplier = (!isWeapon) ? CombatSkill.multiplier : CombatSkill.multiplierWeapon;

        // add to standard dictionary
        if (ce.effect.actionTarget == null || ce.effect.actionTarget == string.Empty || !skillMultiplier.ContainsKey(ce.effect.actionTarget))
        {
            Utils.DebugLogWarning("performModifier actionTarget null error");
            return;
        }

        float orig = skillMultiplier[ce.effect.actionTarget];
        // Bonuses add to each other; two +0.2 modifiers on DamageAll starting at 1 give 1.4, not
        // 1.44.
        float final = orig + effectValue;
        skillMultiplier[ce.effect.actionTarget] = final;

        // display text
        if (ce.effect.showDisplay)
        {
            // Modifier popups go straight into seq on self, not in a parallel batch.
            updateSequence(seq, ce, self, ce.effect.valueDisplay, useAttackInfo);
        }

        Utils.DebugLog("SkillEffect.Action.Modifier : " + ce.effect.actionTarget + ",  " + orig + " + " + effectValue + " = " + final);
        Utils.DebugLog("isWeapon is : " + isWeapon);
    }

    // performs the apply action type
    private static void performApply(SerialTaskCollection seq, CombatEffect ce, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, List<ShipCombat> allTargets = null, bool useAttackInfo = true, bool isWeapon = false)
    {
        List<ShipCombat> targets = getTarget(ce, self, target, allies, enemies);

        // check count, add to all target if not zero
        int targetCount = targets.Count;
        if (targetCount > 0 && allTargets != null)
            allTargets.AddRange(targets);

        for (int i = 0; i < targetCount; i++)
        {
            var ship = targets[i];

            // set new CombatEffect
            CombatEffect newCombatEffect = new CombatEffect();
            newCombatEffect.effectDuration = ce.effect.duration;
            // The copy starts with no cooldown so it can fire on the first turn it is checked.
            newCombatEffect.effectCooldown = 0;
            newCombatEffect.effectDurationInSeconds = ce.effect.duration;
            newCombatEffect.effectCooldownInSeconds = 0;
            newCombatEffect.effectIsPermanent = ce.effect.isPermanent;

            SkillEffect newSkillEffect = new SkillEffect();
            newSkillEffect.triggerAt = (int)SkillEffect.Trigger.StartTurn;
            newSkillEffect.action = (int)SkillEffect.Action.Damage;
            newSkillEffect.target = (int)SkillEffect.Target.Self;
            newSkillEffect.level = ce.effect.level;
            newSkillEffect.effectOrder = 0;
            newSkillEffect.actionTarget = ce.effect.actionTarget;
            newSkillEffect.effectValueBase = ce.effect.effectValueBase;
            newSkillEffect.effectValue = ce.effect.effectValue;
            newSkillEffect.valueDisplay = ce.effect.valueDisplay;
            newSkillEffect.valueOf = ce.effect.valueOf;
            newSkillEffect.valueMax = ce.effect.valueMax;
            newSkillEffect.valueMaxOf = ce.effect.valueMaxOf;
            newSkillEffect.valueMaxIsFinal = ce.effect.valueMaxIsFinal;
            newSkillEffect.cooldown = ce.effect.cooldown;
            newSkillEffect.duration = ce.effect.duration;
            newSkillEffect.chance = 1f;
            newSkillEffect.isPermanent = ce.effect.isPermanent;
            newSkillEffect.showDisplay = ce.effect.showDisplay;

            // assign to new assigned effect
            newCombatEffect.skill = ce.skill;
            newCombatEffect.item = ce.item;
            newCombatEffect.effect = newSkillEffect;

            // assign to ship
            ship.effectStartTurn.Add(newCombatEffect);

            // The effect also hits once now, besides the copy queued for later turns.
            float originalTarget = System.Convert.ToSingle(ship[ce.effect.actionTarget]);
            float finalTarget = calculateActionTarget(ce, ship, originalTarget, false);

            // get effect value
            float effectValue = (originalTarget - finalTarget);

            Utils.DebugLog("SkillEffect.Action.Apply : " + ce.effect.actionTarget + ",  " + originalTarget + " + " + effectValue + " = " + finalTarget);
            Utils.DebugLog("isWeapon is : " + isWeapon);

            // display text
            if (ce.effect.showDisplay)
            {
                updateSequence(seq, ce, ship, ce.effect.valueDisplay, useAttackInfo);
            }
        }
    }

    // update sequences with animation and text output
    private static void updateSequence(TaskCollection seq, CombatEffect ce, ShipCombat ship, string effectValue, bool useAttackInfo)
    {
        // Heals show green popups; modifiers, damage and apply show red; other actions show
        // nothing.
        if (ce.effect.action == (int)SkillEffect.Action.Heal)
        {
            if (Combat2.current != null)
                seq.Add(Combat2.current.CreatePopupTextCouroutine(ship, effectValue, 0.5f, Combat2.PopupTextColorGreenTop, Combat2.PopupTextColorGreenBottom));
        }
        else if (ce.effect.action == (int)SkillEffect.Action.Modifier || ce.effect.action == (int)SkillEffect.Action.Damage || ce.effect.action == (int)SkillEffect.Action.Apply)
        {
            if (Combat2.current != null)
                seq.Add(Combat2.current.CreatePopupTextCouroutine(ship, effectValue, 0.5f, Combat2.PopupTextColorRedTop, Combat2.PopupTextColorRedBottom));
        }
    }

    // reusable function to check if CombatEffects can be triggered
    private static bool canTrigger(CombatEffect ce)
    {
        // return false now if cooldown is not zero yet
        if (ce.effectCooldownInSeconds > 0)
            return false;

        bool result = false;

        // check requires
        if (ce.effect.requireOf != null && ce.effect.requireOf != string.Empty)
        {
            // The comparison uses the raw float in the session, so Equals needs an exact match.
            SkillEffect.Operation requireOp = (SkillEffect.Operation)ce.effect.requireOp;

            if (session.ContainsKey(ce.effect.requireOf))
            {
                float sessionValue = session[ce.effect.requireOf];

                if (requireOp == SkillEffect.Operation.Equals && sessionValue == ce.effect.requireValue)
                {
                    result = true;
                }
                else if (requireOp == SkillEffect.Operation.More && sessionValue > ce.effect.requireValue)
                {
                    // hack: add 1 turn delay for ship ulti skill.
                    if (ce.effect.requireOf == "ShipUltiCooldown")
                        session[ce.effect.requireOf] -= 1;

                    result = true;
                }
                else if (requireOp == SkillEffect.Operation.Less && sessionValue < ce.effect.requireValue)
                {
                    result = true;
                }
                else if (requireOp == SkillEffect.Operation.Not && sessionValue != ce.effect.requireValue)
                {
                    result = true;
                }
            }
        }
        else
        {
            // no require op, return true.
            result = true;
        }

        // check for chance
        if (result && ce.effect.chance < 1)
        {
            randomNumber = Random.Range(0f, 1f);
            return (randomNumber < ce.effect.chance);
        }

        Utils.DebugLog(">> Can trigger: " + result);

        return result;
    }

    /// <summary>
    /// Works out the effect, writes it into the ship, runs capStats and returns the value the ship
    /// really holds afterwards.
    /// </summary>
    private static float calculateActionTarget(CombatEffect ce, ShipCombat sc, float actionTarget, bool isHeal)
    {
        float effectValue = 0;
        float effectTarget = 0;

        float effectCap = 0;

        // calculate effect value base + effect value * target valueOf
        if (ce.effect.valueOf != null && ce.effect.valueOf != string.Empty)
        {
            float valueOfValue = System.Convert.ToSingle(sc[ce.effect.valueOf]);
            // With valueOf set, the scaled part uses the ship's stat: base 10 plus 0.5 times hpMax
            // 200 gives 110.
            effectValue = ce.effect.effectValueBase + ce.effect.effectValue * valueOfValue;
        }
        else
        {
            effectValue = ce.effect.effectValueBase + ce.effect.effectValue;
        }

        // multiply by multiplier if healing
        if (isHeal)
        {
            // multiply hp heals by multiplier
            if (ce.effect.actionTarget == "hp")
            {
                // Heal multipliers come from the ship receiving the heal, not the one casting it.
                effectValue *= sc.multiplierHealHp;
            }
            // multiply shield heals by multiplier
            if (ce.effect.actionTarget == "shieldHp")
            {
                effectValue *= sc.multiplierHealHpShield;
            }
        }

        // precalculate effect cap because it requires target's current hp/ valueMaxOf values
        if (ce.effect.valueMaxOf != null && ce.effect.valueMaxOf != string.Empty && ce.effect.valueMax > 0 && sc[ce.effect.valueMaxOf] != null)
        {
            // A stat-based cap is a fraction of that stat: valueMax 0.5 of hpMax 200 caps at 100.
            // Without a valueMaxOf stat, valueMax is the cap itself.
            effectCap = System.Convert.ToSingle(sc[ce.effect.valueMaxOf]) * ce.effect.valueMax;
        }
        else
        {
            effectCap = ce.effect.valueMax;
        }

        effectTarget = (isHeal) ? actionTarget + effectValue : actionTarget - effectValue;

        // if cap and mitigate then return cap
        if (ce.effect.valueMaxIsFinal && effectCap > 0 && effectTarget > effectCap)
        {
            effectTarget = effectCap;
        }

        // floor if actionTarget needs floor.
        if (ShipCombat.needsFloor.ContainsKey(ce.effect.actionTarget) && ShipCombat.needsFloor[ce.effect.actionTarget])
        {
            // Floor runs after the cap and before writing back; 12.7 becomes 12.
            effectTarget = Mathf.Floor(effectTarget);
        }

        // set target back to ship combat.
        sc[ce.effect.actionTarget] = effectTarget;

        // cap ship stats like hp, and damage to prevent overkill and gaining more hp than max
        sc.capStats();

        // get hp and return it to caller
        effectTarget = System.Convert.ToSingle(sc[ce.effect.actionTarget]);

        return effectTarget;
    }

    // helper function to calculate target
    private static List<ShipCombat> getTarget(CombatEffect ce, ShipCombat self, ShipCombat target, ShipCombat[] allies, ShipCombat[] enemies, bool checkValidTarget = true)
    {
        // always clear targets
        targets.Clear();

        // check targets
        switch (ce.effect.target)
        {
            case (int)SkillEffect.Target.Default:
                // With checkValidTarget false, a null target or self is still added.
                if (checkValidTarget && !CombatUtil.IsValidTarget(target))
                    break;
                targets.Add(target);
                break;
            case (int)SkillEffect.Target.Self:
                if (checkValidTarget && !CombatUtil.IsValidTarget(self))
                    break;
                targets.Add(self);
                break;

            // get all allies in same row
            case (int)SkillEffect.Target.AllyRow:
                if (self != null && allies != null)
                {
                    // When self is not valid, no ally in the row is picked, even the valid ones.
                    if (checkValidTarget && !CombatUtil.IsValidTarget(self))
                        break;

                    for (int j = 0; j < allies.Length; j++)
                    {
                        var ca = allies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        // Self is in allies, so it is picked along with the rest of its row.
                        if (ca.row == self.row)
                            targets.Add(ca);
                    }
                }
                break;
            // get all allies in same column
            case (int)SkillEffect.Target.AllyCol:
                if (self != null && allies != null)
                {
                    if (checkValidTarget && !CombatUtil.IsValidTarget(self))
                        break;

                    for (int j = 0; j < allies.Length; j++)
                    {
                        var ca = allies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        if (ca.col == self.col)
                            targets.Add(ca);
                    }
                }
                break;
            case (int)SkillEffect.Target.AllyAll:
                if (allies != null)
                {
                    for (int j = 0; j < allies.Length; j++)
                    {
                        var ca = allies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        targets.Add(ca);
                    }
                }
                break;

            case (int)SkillEffect.Target.AllyHpLowest:
                // check if all allies is not null
                if (allies != null)
                {
                    ShipCombat lowestHPship = null;
                    // store first target if not null
                    for (int j = 0; j < allies.Length; j++)
                    {
                        var sca = allies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(sca))
                            continue;

                        // if lowestHpship is not null
                        if (lowestHPship != null)
                        {
                            // if sc.hp/sc.hpMax is less than newSC.hp/hpMax, add it
                            if ((float)sca.hp / sca.hpMax < (float)lowestHPship.hp / lowestHPship.hpMax)
                            {
                                lowestHPship = sca;
                            }
                        }
                        else
                        {
                            lowestHPship = sca;
                        }
                    }

                    // add end result, if any ship was valid
                    if (lowestHPship != null)
                        targets.Add(lowestHPship);
                }
                break;
            case (int)SkillEffect.Target.AllyHpMost:
                // check if all allies is not null
                if (allies != null)
                {
                    ShipCombat highestHpShip = null;
                    // store first target if not null
                    for (int k = 0; k < allies.Length; k++)
                    {
                        var sca = allies[k];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(sca))
                            continue;

                        // if highestHpShip is not null
                        if (highestHpShip != null)
                        {
                            // if sc.hp/sc.hpMax is more than newSC.hp/hpMax, add it
                            if ((float)sca.hp / sca.hpMax > (float)highestHpShip.hp / highestHpShip.hpMax)
                            {
                                highestHpShip = sca;
                            }
                        }
                        else
                        {
                            highestHpShip = sca;
                        }
                    }

                    // add end result, if any ship was valid
                    if (highestHpShip != null)
                        targets.Add(highestHpShip);
                }
                break;

            // get all enemies in same row
            case (int)SkillEffect.Target.EnemyRow:
                if (target != null && enemies != null)
                {
                    // Row and column picks are measured from the main target, which must be valid
                    // unless the check is off.
                    if (checkValidTarget && !CombatUtil.IsValidTarget(target))
                        break;

                    for (int j = 0; j < enemies.Length; j++)
                    {
                        var ca = enemies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        if (ca.row == target.row)
                            targets.Add(ca);
                    }
                }
                break;
            // get all enemies in same column
            case (int)SkillEffect.Target.EnemyCol:
                if (target != null && enemies != null)
                {
                    if (checkValidTarget && !CombatUtil.IsValidTarget(target))
                        break;

                    for (int j = 0; j < enemies.Length; j++)
                    {
                        var ca = enemies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        if (ca.col == target.col)
                            targets.Add(ca);
                    }
                }
                break;

            case (int)SkillEffect.Target.EnemyAll:
                if (enemies != null)
                {
                    for (int j = 0; j < enemies.Length; j++)
                    {
                        var ca = enemies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(ca))
                            continue;

                        targets.Add(ca);
                    }
                }
                break;

            case (int)SkillEffect.Target.EnemyHpLowest:
                // check if all enemies is not null
                if (enemies != null)
                {
                    ShipCombat lowestHPship = null;
                    // store first target if not null
                    for (int j = 0; j < enemies.Length; j++)
                    {
                        var sca = enemies[j];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(sca))
                            continue;

                        // if lowestHpship is not null
                        if (lowestHPship != null)
                        {
                            // if sc.hp/sc.hpMax is less than newSC.hp/hpMax, add it
                            if ((float)sca.hp / sca.hpMax < (float)lowestHPship.hp / lowestHPship.hpMax)
                            {
                                lowestHPship = sca;
                            }
                        }
                        else
                        {
                            lowestHPship = sca;
                        }
                    }

                    // add end result, if any ship was valid
                    if (lowestHPship != null)
                        targets.Add(lowestHPship);
                }
                break;
            case (int)SkillEffect.Target.EnemyHpMost:
                // check if all enemies is not null
                if (enemies != null)
                {
                    ShipCombat highestHpShip = null;
                    // store first target if not null
                    for (int k = 0; k < enemies.Length; k++)
                    {
                        var sca = enemies[k];
                        if (checkValidTarget && !CombatUtil.IsValidTarget(sca))
                            continue;

                        // if highestHpShip is not null
                        if (highestHpShip != null)
                        {
                            // if sc.hp/sc.hpMax is more than newSC.hp/hpMax, add it
                            if ((float)sca.hp / sca.hpMax > (float)highestHpShip.hp / highestHpShip.hpMax)
                            {
                                highestHpShip = sca;
                            }
                        }
                        else
                        {
                            highestHpShip = sca;
                        }
                    }

                    // add end result, if any ship was valid
                    if (highestHpShip != null)
                        targets.Add(highestHpShip);
                }
                break;
        }

        return targets;
    }

    #region ADDITIONAL STAT PERFORM

    public static void ProcessAdditionalStatSkillEffects()
    {
        if (CombatState.additionalStatEffectList == null)
            return;

        for (int i = 0; i < CombatState.additionalStatEffectList.Count; i++)
        {
            CombatEffectSource ces = CombatState.additionalStatEffectList[i];

            if (ces == null || ces.shipSource == null || ces.combatEffect == null)
                continue;

            // isTeam picks the side: a team ship uses rightChars as allies, others use leftChars.
            var allies = (!ces.shipSource.isTeam()) ? CombatState.rightChars : CombatState.leftChars;
            var enemies = (!ces.shipSource.isTeam()) ? CombatState.leftChars : CombatState.rightChars;

            if (allies == null || enemies == null)
                continue;

            // clear targets
            targets.Clear();

            // The main target is null and validity checks are off, so only target types that do
            // not read target find ships.
            targets = getTarget(ces.combatEffect, ces.shipSource, null, allies, enemies, false);

            // after that, add a new combat effect and make it as duration one, with cooldown 0.
            for (int j = 0; j < targets.Count; j++)
            {
                // Adds the effect's stats to each target; the queued list is emptied after, so
                // each entry is applied once.
                targets[j].AddEffectStats(ces.combatEffect);
            }
        }

        // clear list
        CombatState.additionalStatEffectList.Clear();
    }

    #endregion
}
