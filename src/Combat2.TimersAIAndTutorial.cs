/*
 * Runs the presentation and flow of a combat round: fast weapon-fire and popup sequences, picking
 * which ship acts next, setting up its action bar and info panel, choosing AI actions, listing
 * active skill effects, and stepping a button-gated tutorial. Quick playback sorts a round's
 * weapon results into three damage buckets, then appends parallel fire tasks and any explosion to
 * the sequence from seqData. The AI sets currentQueuedActionType and then calls
 * QueueNextShipAction, which turns that type into a bar maximum, a colour and an icon. The
 * tutorial shares combatTutorialProgress and UIDictonary: initCombatTutorial fills the dictionary
 * and runs the current step, and the first click on a button registered by addBtnClickHandler
 * advances progress by one and runs the next step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Svelto.Tasks;
using LocalizationPackage;
using PixelCrushers.DialogueSystem;
using UniRx;
using UniRx.Triggers;

public partial class Combat2 : MonoBehaviour
{
    #region Skip Coroutine Sequence
    /// <summary>
    /// Builds the shortened weapon-fire presentation for one round. Each bucket (light, heavy,
    /// explosive) fires one representative weapon carrying the bucket's summed damage, and the
    /// popups of every weapon in that bucket are collected to play with it. Returns silently when
    /// the round, its weapon list or seqData is null.
    /// </summary>
    private void playCombatSingleRoundQuick(CombatSingleRound combatSingle, ActionSeqData seqData)
    {
        if (combatSingle == null) return;
        if (combatSingle.weapList == null) return;
        if (seqData == null) return;

        ShipCombat attacker = combatSingle.c;
        ShipCombat target = combatSingle.t;

        // The per-bucket fire tasks go into weapFireTasks, which is then added to
        // weapFireParallelTasks, so all buckets run side by side as one sequence step.
        ParallelTaskCollection    weapFireParallelTasks   = new ParallelTaskCollection();
        ParallelTaskCollection    weapFireTasks           = new ParallelTaskCollection();

        CombatResultWeapon    currWeapon              = null;
        Weapon                currWeap                = null;

        bool                  isGlanceLight           = false;
        bool                  isGlanceHeavy           = false;
        bool                  isGlanceExplo           = false;

        int                   glanceLightDmg          = 0;
        int                   glanceHeavyDmg          = 0;
        int                   glanceExploDmg          = 0;

        int                   lightShipDmg            = 0;
        int                   heavyShipDmg            = 0;
        int                   exploShipDmg            = 0;

        Weapon                lightWeapon             = null;
        Weapon                heavyWeapon             = null;
        Weapon                exploWeapon             = null;

        string                displayText             = string.Empty;
        Color32               textColorTop            = PopupTextColorWhite;
        Color32               textColorBottom         = PopupTextColorWhite;

        // There is one popup queue per bucket. popUpTasks points at the queue of whichever bucket
        // the current weapon's damage went into.
        SerialTaskCollection  popUpLightTasks         = new SerialTaskCollection();
        SerialTaskCollection  popUpHeavyTasks         = new SerialTaskCollection();
        SerialTaskCollection  popUpExploTasks         = new SerialTaskCollection();

        SerialTaskCollection  popUpTasks              = null;

        for (int i = 0; i < combatSingle.weapList.Count; i++)
        {
            currWeapon = combatSingle.weapList[i];

            if (currWeapon == null) continue;

            currWeap = currWeapon.weap;

            if (currWeap == null) continue;

            switch ((Weapon.DamageType)currWeap.damageType)
            {
            case Weapon.DamageType.Physical:
            case Weapon.DamageType.Energy:

                // Density 2 feeds the light bucket and density 1 the heavy bucket. A Physical or
                // Energy weapon of any other density adds to no bucket.
                if ((int)currWeap.density == 2)
                {
                    // Only the first weapon seen in a bucket becomes its representative, and only
                    // that weapon's shieldDmg sets the bucket's glance flag. Later weapons only
                    // add to the totals. Example: shieldDmg 0 and then 15 leaves isGlanceLight
                    // false while glanceLightDmg reaches 15.
                    if (lightWeapon == null)
                    {
                        lightWeapon  = currWeap;

                        if (currWeapon.shieldDmg > 0)
                        {
                            isGlanceLight = true;
                        }
                    }

                    glanceLightDmg += currWeapon.shieldDmg;

                    lightShipDmg   += currWeapon.actualShipDmg;

                    popUpTasks = popUpLightTasks;
                }
                else if ((int)currWeap.density == 1)
                {
                    if (heavyWeapon == null)
                    {
                        heavyWeapon  = currWeap;

                        if (currWeapon.shieldDmg > 0)
                        {
                            isGlanceHeavy = true;
                        }
                    }                    

                    glanceHeavyDmg += currWeapon.shieldDmg;

                    heavyShipDmg   += currWeapon.actualShipDmg;

                    popUpTasks = popUpHeavyTasks;
                }
                break;
            // Explosive results share one bucket whatever their density.
            case Weapon.DamageType.Explosive:

                if (exploWeapon == null)
                {
                    exploWeapon  = currWeap;

                    if (currWeapon.shieldDmg > 0)
                    {
                        isGlanceExplo = true;
                    }
                }                

                glanceExploDmg += currWeapon.shieldDmg;

                exploShipDmg   += currWeapon.actualShipDmg;

                popUpTasks = popUpExploTasks;

                break;
            }

            // A positive shield-plus-ship total is labelled GLANCING, CRITICAL or HIT, checked in
            // that order, so a glancing critical shows GLANCING. A total of zero shows a grey
            // MISS. The popup number uses shipDmg, whereas the bucket totals use actualShipDmg.
            if ((int)(currWeapon.shieldDmg + currWeapon.shipDmg) > 0)
            {
                if (currWeapon.isGlancingBlow)
                {
                    displayText = Language.Get("GLANCING", "General");
                    textColorTop = PopupTextColorGreyTop;
                    textColorBottom = PopupTextColorGreyBottom;
                }
                else if (currWeapon.isCriticalHit)
                {
                    displayText = Language.Get("CRITICAL", "General");
                    textColorTop = PopupTextColorOrangeTop;
                    textColorBottom = PopupTextColorOrangeBottom;
                }
                else
                {
                    displayText = Language.Get("HIT", "General");
                    textColorTop = PopupTextColorWhite;
                    textColorBottom = PopupTextColorWhite;
                }
            }
            else
            {
                displayText = Language.Get("MISS", "General");
                textColorTop = PopupTextColorGreyTop;
                textColorBottom = PopupTextColorGreyBottom;
            }

            // No popup is queued while no bucket has been chosen yet in this round.
            if (popUpTasks != null)
            {
                // The popup number is formatted with group separators, so 1500 becomes "1,500" in
                // an English culture.
                popUpTasks.Add(CreatePopupTextCouroutine(target, (currWeapon.shieldDmg + currWeapon.shipDmg).ToString("N0"), 0.4f, textColorTop, textColorBottom, displayText));    
            }
        }

        // Fire tasks are queued only when the attacker's object has a ShipPrefabScript child. The
        // explosion check further down runs either way.
        ShipPrefabScript attackerShipPrefab = attacker.go.GetComponentInChildren<ShipPrefabScript>();

        if (attackerShipPrefab != null)
        {
            if (lightWeapon != null || heavyWeapon != null || exploWeapon != null)
            {
                if (lightWeapon != null)
                {
                    // The glance flag is passed negated, so a bucket whose first weapon dealt no
                    // shield damage passes true.
                    weapFireTasks.Add(GenerateWeaponFireQuick(attacker, target, lightWeapon, !isGlanceLight, glanceLightDmg, lightShipDmg, popUpLightTasks));
                }

                if (heavyWeapon != null)
                {
                    weapFireTasks.Add(GenerateWeaponFireQuick(attacker, target, heavyWeapon, !isGlanceHeavy, glanceHeavyDmg, heavyShipDmg, popUpHeavyTasks));
                }

                if (exploWeapon != null)
                {
                    weapFireTasks.Add(GenerateWeaponFireQuick(attacker, target, exploWeapon, !isGlanceExplo, glanceExploDmg, exploShipDmg, popUpExploTasks));
                }

                // These count checks keep empty collections out of the sequence.
                if (weapFireTasks.registeredTasks > 0)
                {
                    weapFireParallelTasks.Add(weapFireTasks);
                }
            }

            if (weapFireParallelTasks.registeredTasks > 0)
            {
                seqData.GetSeqAction().Add(weapFireParallelTasks);
            }

        }

        // A target at or below 0 hp is marked as scheduled to explode. Its explosion is appended
        // after the fire step in the same sequence.
        if (target.hp <= 0)
        {
            target.IsScheduledToExplode = true;
            seqData.GetSeqAction().Add(ExplodeShip(target));
        }
    }

    /// <summary>
    /// Drops a finished auto-attack sequence from queuedAutoAtkList. WaitForAtkSeqToEndCoroutine
    /// waits for that list to become empty.
    /// </summary>
    private void removeAtkSeq(ActionSeqData seqData)
    { 
        if (queuedAutoAtkList == null) return;
        if (seqData == null) return;

        if (queuedAutoAtkList.Contains(seqData))
        {
            queuedAutoAtkList.Remove(seqData);
        }
    }

    private void removeSpecialAtkSeq(ActionSeqData seqData)
    { 
        // The cutscene wait flag is cleared before the null checks, so it is reset even when the
        // list or seqData is null.
        isAwaitingSpecialAtkCutscene = false;

        if (queuedSpecialAtkList == null) return;
        if (seqData == null) return;

        if (queuedSpecialAtkList.Contains(seqData))
        {
            queuedSpecialAtkList.Remove(seqData);
        }
    }

    /// <summary>
    /// Yields once per frame until queuedAutoAtkList is empty, and stops early once accumulated
    /// frame time exceeds WEAPON_TRAVEL_DISTANCE. Both exits end the coroutine the same way.
    /// </summary>
    private IEnumerator WaitForAtkSeqToEndCoroutine()
    { 
        float elapsedTime = 0.0f;
        while (queuedAutoAtkList.Count != 0)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime > WEAPON_TRAVEL_DISTANCE) 
            {
                yield break;
            }

            yield return null;
        }
    }
    #endregion

    #region Combat Timers
    /// <summary>
    /// Returns the live, active ship with the highest action percentage. The comparison is strict
    /// and starts from 0, so ties go to the lowest index and a ship at 0% is never picked. Example:
    /// percentages 0.4, 0.7 and 0.7 pick index 1. If every ship is dead, deactivated or at 0%, the
    /// result is null.
    /// </summary>
    private ShipCombat GetHighestActionShip()
    {
        ShipCombat c = null;
        ShipCombat c_h = null;
        float currAction = 0.0f;
        float maxAction = 0.0f;

        // Only the first totalCount entries of chars are scanned.
        for (int i = 0; i < totalCount; i++)
        {
            c = chars[i];

            if (c == null) continue;
            if (c.hp <= 0.0f) continue;
            if (c.deactivated) continue;

            currAction = c.GetShipActionPercent();

            if (maxAction < currAction)
            {
                maxAction = currAction;
                c_h = c;
            }
        }

        return c_h;
    }

    /// <summary>
    /// Turns an already chosen currentQueuedActionType into the ship's bar maximum, bar colour and
    /// action icon. For Defend it also applies the defend effect at once. ComputeAIAction calls it
    /// right after setting the type.
    /// </summary>
    private void QueueNextShipAction(ShipCombat c = null)
    {
        if (c == null) return;

        switch ((CombatUtil.QueuedActionType)c.currentQueuedActionType)
        {
        case CombatUtil.QueuedActionType.BasicAtk:
            // A basic attack waits a fixed BASIC_ATK_MAX_ACTION on an orange bar.
            c.SetCurrentMaxAction(CombatUtil.BASIC_ATK_MAX_ACTION, ActionBarOrange);
            c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.BasicAtk);
            break;
        case CombatUtil.QueuedActionType.ShipSpecial:

            // A special that is not in HARDCODED_SHIP_SPECIAL_IMPLEMENTED sets no bar and no icon.
            // The bar maximum is the cast time converted to action units: baseCastTime 1.0 with
            // multiplierUltiDelay 1.5 gives 1.5 × SECOND_TO_ACTION.
            if (c.ship.special != null && HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id))
            {
                c.SetCurrentMaxAction(c.ulti1.baseCastTime * c.multiplierUltiDelay * CombatUtil.SECOND_TO_ACTION, ActionBarOrange); // display bar in orange
                if (c.shipStatusScript != null)
                {
                    c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.ShipSpecial);
                    StartCoroutine(Utils.SetTextureAssetBundle(c.ShipSpecialIconName, c.shipStatusScript.ActionIcon, Utils.TextureType.Skill, true, false));
                }

                // The charging effect and the crew dialogue appear now. HideCrewDialogue hides the
                // dialogue after 2 seconds.
                c.ShowChargingEffect(true);
                c.ShowCrewDialogue(true);
                StartCoroutine(HideCrewDialogue(c, 2.0f));
            }

            break;
        case CombatUtil.QueuedActionType.Defend:
            c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.Defend;
            c.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
            c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.Defend);

            // The shield is sampled before PerformDefendAction, so UpdateShieldBar receives before
            // minus after. This is negative when defending raises the shield: 40 before and 70
            // after passes -30.
            float shieldHpBeforeDefend = c.shieldHp;
            c.PerformDefendAction();
            StartCoroutine(UpdateShieldBar(c, (shieldHpBeforeDefend - c.shieldHp), string.Empty));

            break;
        default:
            c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.None);
            break;
        }
    }

    /// <summary>
    /// Fills and shows actionInfoPanel for the given action type. The panel is hidden first, so it
    /// stays hidden for a null ship, type 0, a ShipSpecial with no special, or any unlisted type.
    /// </summary>
    private void ShowActionInfo(ShipCombat c = null, int actionType = 0)
    {
        Utils.HideCanvasGroup(actionInfoPanel);

        if (c == null) return;
        if (actionType == 0) return;

        switch ((CombatUtil.QueuedActionType)actionType)
        {
        case CombatUtil.QueuedActionType.BasicAtk:
            UpdateBasicAttackInfo(c);
            Utils.ShowCanvasGroup(actionInfoPanel);
            break;
        case CombatUtil.QueuedActionType.ShipSpecial:

            if (c.ship.special != null)
            {                
                // Delay and cooldown are both computed from the ship's speed and the scaled cast
                // or cooldown action amount, then shown with two decimals and an "s".
                float delay = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCastTime * c.multiplierUltiDelay * CombatUtil.SECOND_TO_ACTION);

                actionNameLabel.text = c.ship.special.translatedName();

                float skillValue = ShipSpecialUtil.CalculateSpecialValueForCombat(c.ship.special.id, c);

                // The special's translated description is a format string whose {0} receives the
                // computed skill value, shown without decimals.
                actionDescriptionLabel.text = string.Format(c.ship.special.translatedDescription(), skillValue.ToString("N0"));

                actionDelayText.text = delay.ToString("F2") + "s";

                float cooldown = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCooldownTime * c.multiplierUltiCooldown * CombatUtil.SECOND_TO_ACTION);

                actionCooldownText.text = cooldown.ToString("F2") + "s";

                Utils.ShowCanvasGroup(actionInfoPanel);
            }

            break;
        case CombatUtil.QueuedActionType.Defend:
            // Defend has no cast delay, so its delay shows 0.00s and only its cooldown is
            // computed, from ACTION_COOLDOWN_MAX_ACTION.
            float cooldown_defend = CombatUtil.CalculateActionDelay(c.speed, CombatUtil.ACTION_COOLDOWN_MAX_ACTION);

            actionNameLabel.text = Language.Get("COMBAT_DEFEND", "General", "Defend");
            actionDescriptionLabel.text = Language.Get("COMBAT_DEFEND_DESCRIPTION", "General", "Regens shield and raise evasion by 20% for 1 turn.");
            actionDelayText.text = "0.00s";
            actionCooldownText.text = cooldown_defend.ToString("F2") + "s";

            Utils.ShowCanvasGroup(actionInfoPanel);
            break;
        }
    }

    /// <summary>
    /// Fills the panel for a basic attack. The cooldown depends on how many weapons the ship fires,
    /// the description shows the selected weapons' damage, and arrows appear on enemies for the
    /// dominant damage. It does not show the panel; ShowActionInfo does that after calling it.
    /// </summary>
    private void UpdateBasicAttackInfo(ShipCombat c = null)
    {
        if (c == null) return;

        float cooldown_basic_atk = CombatUtil.CalculateActionDelay(c.speed, CombatUtil.CalculateBasicAtkCooldown(NumOfWeaponsFired(c)));

        int selectedWeaponDmg = CombatUtil.CalculateSelectedWeaponDamage(c);

        actionNameLabel.text = Language.Get("COMBAT_ATTACK", "General", "Attack");

        string dmgDescription = Language.Get("COMBAT_ATTACK_DESCRIPTION", "General", "Fire weapons dealing ~{0} damage");
        actionDescriptionLabel.text = string.Format(dmgDescription, selectedWeaponDmg.ToString("N0"));
        actionDelayText.text = "0.00s";
        actionCooldownText.text = cooldown_basic_atk.ToString("F2") + "s";

        ShowEnemyShipArrows(CombatUtil.CalculateDominantWeaponDamage(c));
    }
    #endregion

    #region AI
    /// <summary>
    /// Chooses the AI action: the ship special when it is implemented and its current cooldown is
    /// at or below zero, otherwise a basic attack. The previous target is cleared first. After
    /// queuing, any pending player-command UI is closed.
    /// </summary>
    private void ComputeAIAction(ShipCombat c)
    {
        if (c == null) return;

        // clear target
        c.target = null;

        if (HARDCODED_SHIP_SPECIAL_IMPLEMENTED != null && c.ship.special != null && HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id) && c.ulti1.currentCooldownTime <= 0.0f)
        {
            // A healing special is used only while the checked side has a damaged ship, so a
            // healer does not waste its special on a full-health side.
            if (HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id))
            {
                // A ship whose isTeam() is false checks rightChars; otherwise it checks leftChars.
                ShipCombat[] targetShipCombat = (!c.isTeam()) ? rightChars : leftChars;

                // IsTeamFullHp returns false for a null array, so in that case the special is
                // queued.
                if (IsTeamFullHp(targetShipCombat))
                {
                    c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.BasicAtk;
                }
                else
                {
                    c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ShipSpecial;
                }
            }
            else
            {
                c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ShipSpecial;
            }
        }
        else
        {
            c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.BasicAtk;
        }

        QueueNextShipAction(c);

        // If the game was waiting on a player command, that wait ends here and its buttons,
        // indicators and target highlights are hidden.
        if (isAwaitingPlayerCommand)
        {
            isAwaitingPlayerCommand = false;
            ShowActionUI(false);
            targetIndicator.SetActive(false);
            ShowAttackIndicator(false, true);
            ResetShipBeingTargeted();
        }
    }

    /// <summary>
    /// Clears the being-targeted highlight on every valid ship in chars.
    /// </summary>
    private void ResetShipBeingTargeted()
    {
        for (int i = 0; i < chars.Length; i ++)
        {
            ShipCombat c = chars[i];

            if (!IsValidTarget(c)) continue;

            c.ShowBeingTargetedUI(false);
        }
    }

    /// <summary>
    /// Returns true when no valid ship in the array has hp below hpMax, and stops at the first
    /// damaged one. Invalid entries are skipped, so an empty array or one holding only invalid
    /// ships gives true. A null array gives false.
    /// </summary>
    private bool IsTeamFullHp(ShipCombat[] targetSide)
    {
        if (targetSide == null) return false;

        bool isTeamFullHp = true;

        for (int i = 0; i < targetSide.Length; i ++)
        {
            ShipCombat c = targetSide[i];

            if (!IsValidTarget(c)) continue;

            if (c.hp < c.hpMax)
            {
                isTeamFullHp = false;
                break;
            }
        }

        return isTeamFullHp;
    }
    #endregion

    #region Skill Effects Related
    /// <summary>
    /// Debug helper. Each call to ListSkillEffectsAffectingShip resets the text, so only the last
    /// ship's effects stay displayed.
    /// </summary>
    private void testListAllSkillEffects()
    {
        Utils.DebugLog("testListAllSkillEffects");
        for (int i = 0; i < chars.Length; i ++)
        {
            ListSkillEffectsAffectingShip(chars[i]);
        }
    }

    /// <summary>
    /// Rebuilds SkillEffectText from every effect list and equipment effect of the ship, and shows
    /// each skill's description once. skillList is shared across the calls below, so a skill found
    /// in several lists appears at its first position. An invalid ship leaves the text empty and
    /// the panel untouched.
    /// </summary>
    private void ListSkillEffectsAffectingShip(ShipCombat c)
    {
        if (SkillEffectText == null) return;

        SkillEffectText.text = string.Empty;

        if (!IsValidTarget(c)) return;

        List<Skill> skillList = new List<Skill>();
        // The call order here sets the order of the descriptions in the text.
        ListSkillEffects(c.effectStats, skillList);
        ListSkillEffects(c.effectStartTurn, skillList);
        ListSkillEffects(c.effectStartAttack, skillList);
        ListSkillEffects(c.effectStartDefend, skillList);
        ListSkillEffects(c.effectOnAttackHit, skillList);

        // Gets skill effects and shows it as an effect attached to the unit
        if (c.shipEquips != null)
        {
            for (int i = 0; i < c.shipEquips.Count; i++)
            {
                if (c.shipEquips[i] != null && c.shipEquips[i].effects != null)
                {
                    ListSkillEffects(c.shipEquips[i].effects, skillList);
                }
            }
        }

        ListSkillEffects(c.effectOnDefendHit, skillList);
        ListSkillEffects(c.effectEndAttack, skillList);
        ListSkillEffects(c.effectEndDefend, skillList);

        // When no description was appended, a translated placeholder is shown instead of an empty
        // panel.
        if (SkillEffectText.text == string.Empty)
        {
            SkillEffectText.text = Language.Get("NO_SKILL_EFFECTS", "Game Terms", "No Skill Effects.");
        }

        if (SkillEffectPanel != null)
        {
            SkillEffectPanel.SetActive(true);
        }

        // The list is only a per-call duplicate filter and is emptied before returning.
        skillList.Clear();
    }

    /// <summary>
    /// Appends the description of each new skill in the list. It skips null effects, effects
    /// without a skill, and skills already in skillList.
    /// </summary>
    private void ListSkillEffects(List<CombatEffect> list, List<Skill> skillList)
    {
        if (SkillEffectText == null || list == null || list.Count == 0 || skillList == null) return;

        CombatEffect effect;

        for (int i = 0; i < list.Count; i++)
        {
            effect = list[i];

            if (effect == null || effect.skill == null) continue;
            if (skillList.Contains(effect.skill)) continue;

            skillList.Add(effect.skill);

            // The blank-line separator is added only when text already exists, so the first entry
            // has no leading blank lines.
            if (SkillEffectText.text != string.Empty)
            {
                SkillEffectText.text += "\n\n";
            }

            SkillEffectText.text += effect.skill.translatedDescription();
        }
    }

    public void CloseSkillEffectUI()
    {
        if (SkillEffectPanel != null)
        {
            SkillEffectPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Waits delay seconds of accumulated frame time, then hides the ship's crew dialogue. A ship
    /// that has stopped being a valid target in the meantime is left alone.
    /// </summary>
    private IEnumerator HideCrewDialogue(ShipCombat c, float delay = 2.0f)
    {
        float elapsedTime = 0.0f;

        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;

            yield return null;
        }

        if (!IsValidTarget(c)) yield break;

        if (c.shipStatusScript != null && c.shipStatusScript.CrewDialogue != null)
        {
            c.shipStatusScript.CrewDialogue.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps damage-type effectiveness against the target to a popup colour: Ineffective is grey,
    /// Effective is red, and Neutral or any other value is white.
    /// </summary>
    private Color32 GetDamageEffectivenessColor(int dmgType, ShipCombat t)
    {  
        Color32 returnColor = PopupTextColorWhite;

        int effectiveness = CombatUtil.CalculateDamageTypeEffectiveness(dmgType, t);

        switch ((CombatUtil.DamageEffectiveness)effectiveness)
        {
        case CombatUtil.DamageEffectiveness.Ineffective:
            returnColor = PopupTextColorGreyTop;
            break;
        case CombatUtil.DamageEffectiveness.Effective:            
            returnColor = PopupTextColorRedTop;
            break;
        case CombatUtil.DamageEffectiveness.Neutral:
        default:            
            returnColor = PopupTextColorWhite;
            break;
        }

        return returnColor; 
    }
    #endregion

    #region Loading
    private void ShowLoadingAnimation(bool flg = true)
    {
        if (LoadingAnimationPanel != null)
        {
            LoadingAnimationPanel.SetActive(flg);
        }
    }
    #endregion

    private void initUITranslations()
    {
        // cutscene_settings defaults to 0, meaning full cutscenes, and any nonzero value means
        // reduced. action_timer_settings defaults to 1, and only exactly 1 shows the timer. Each
        // label names the current state of its setting.
        isSkipCutsceneFlg   = ((PlayerPrefs.GetInt("cutscene_settings", 0) == 0) ? false : true);

        toggleCutsceneBtnLabel.text = (!isSkipCutsceneFlg  ) ? Language.Get("OPTION_CUTSCENE_FULL", "General") : Language.Get("OPTION_CUTSCENE_REDUCED", "General");

        isShowingActionTimer    = ((PlayerPrefs.GetInt("action_timer_settings", 1) == 1) ? true : false);      

        toggleActionTimerDisplayBtnLabel.text = (!isShowingActionTimer ) ? Language.Get("OPTION_ACTION_TIMER_HIDE", "General") : Language.Get("OPTION_ACTION_TIMER_SHOW", "General");

        quitCombatBtnLabel.text = Language.Get("OPTION_QUIT_BATTLE", "General");

        LoadingAnimationText.text = Language.Get("LOADING", "General");

        // action info related setings
        actionDelayLabel.text = Language.Get("DELAY", "Game Terms", "Delay");
        actionCooldownLabel.text = Language.Get("COOLDOWN", "Game Terms", "Cooldown");
        SkillEffectLabel.text = Language.Get("SKILL_EFFECTS", "Game Terms", "SKILL EFFECTS");

        cep.initUITranslations();
    }

    #region Combat Tutorial
    /// <summary>
    /// Starts the first combat tutorial. It registers six buttons under the fixed keys the steps
    /// use, calls ToggleAutoPlay and ToggleCutsceneSettings only when their flags are set, and
    /// enters button mode. It then shortens the first right-side ship's special and runs the step
    /// for the current combatTutorialProgress.
    /// </summary>
    void initCombatTutorial()
    {
        Utils.DebugLog("initCombatTutorial");

        // A new dictionary is created on each call, so Add cannot meet a key left from an earlier
        // run. A panel without a Button component is not registered, and later lookups of its key
        // log warnings.
        UIDictonary = new Dictionary<string, Button>();
        Button btn = basicAtkPanel.GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("basicAtkBtn", btn);
        }
        btn = ultiPanel.GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("ultiPanel", btn);
        }
        btn = defendPanel.GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("defendBtn", btn);
        }
        btn = weaponPanels[0].GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("weapon1Btn", btn);
        }
        btn = weaponPanels[1].GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("weapon2Btn", btn);
        }
        btn = weaponPanels[2].GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("weapon3Btn", btn);
        }

        if (isAutoPlayFlg) {
            ToggleAutoPlay();
        }

        if (isSkipCutsceneFlg) {
            ToggleCutsceneSettings();
        }

        isCombatTutorial      = true;
        isCombatTutorialBtnMode = true;

        Utils.HideCanvasGroup(optionsPanel);

        ShipCombat c;
        // The special gets a cast time of 1.0, a base cooldown of 2.0 and a remaining cooldown of
        // 1.0 for the tutorial.
        if (rightChars[0] != null) {
            c = rightChars[0];
            c.ulti1.baseCastTime      = 1.0f;
            c.ulti1.baseCooldownTime  = 2.0f;
            c.ulti1.currentCooldownTime = 1.0f;
        }

        LanguageCode langCode = Language.CurrentLanguage();
        Utils.DebugLog(" >> CurrentLanguage : " + Language.CurrentLanguage().ToString());

        processTutorial();
    }

    /// <summary>
    /// Starts the second tutorial. Only basicAtkBtn is registered, so lookups of the other keys log
    /// warnings. It does not call processTutorial; it queues CombatTutorial8 to start on the attack
    /// button's next FixedUpdate.
    /// </summary>
    void initCombatTutorial2()
    {
        Utils.DebugLog("initCombatTutorial2");

        UIDictonary = new Dictionary<string, Button>();
        Button btn = basicAtkPanel.GetComponent<Button>();
        if (btn != null)
        {
            UIDictonary.Add("basicAtkBtn", btn);
        }

        if (isAutoPlayFlg) {
            ToggleAutoPlay();
        }

        if (isSkipCutsceneFlg) {
            ToggleCutsceneSettings();
        }

        isCombatTutorial2      = true;

        displayDialogueWhenVisible("basicAtkBtn", "CombatTutorial8");

        Utils.HideCanvasGroup(optionsPanel);
    }

    /// <summary>
    /// Sets interactable on a registered button. An unknown key or a null entry logs a warning and
    /// changes nothing.
    /// </summary>
    void enableUIElement(string key, bool flag)
    {
        Button elementBtn = null;
        if (!UIDictonary.ContainsKey(key) || !UIDictonary.TryGetValue(key, out elementBtn))
        {
            Utils.DebugLogWarning("Cannot find UI element: " + key);
            return;
        }            

        if (elementBtn == null)
        {
            Utils.DebugLogWarning("UI element is null: " + key);
            return;
        }

        elementBtn.interactable = flag;
    }

    /// <summary>
    /// Covers the six keys registered by initCombatTutorial.
    /// </summary>
    void enableAllUIElement(bool flag)
    {
        enableUIElement("basicAtkBtn", flag);
        enableUIElement("ultiPanel", flag);
        enableUIElement("defendBtn", flag);
        enableUIElement("weapon1Btn", flag);
        enableUIElement("weapon2Btn", flag);
        enableUIElement("weapon3Btn", flag);
    }

    /// <summary>
    /// Public step advance. Each call moves progress by exactly one and runs that step, so calls
    /// must follow the step order in processTutorial.
    /// </summary>
    public void updateTutorialProgress()
    {
        combatTutorialProgress++;
        processTutorial();
    }

    /// <summary>
    /// Adds a one-shot click listener. The delegate is kept in tutorialClickAction so it can remove
    /// itself, so only the first click advances a step.
    /// </summary>
    void addBtnClickHandler(string key)
    {
        Button elementBtn = null;
        if (!UIDictonary.ContainsKey(key) || !UIDictonary.TryGetValue(key, out elementBtn)) 
        {
            Utils.DebugLogWarning("Cannot find UI element: " + key);
            return;
        }

        if (elementBtn == null)
        {
            Utils.DebugLogWarning("UI element is null: " + key);
            return;
        }               

        if (elementBtn != null)
        {
            tutorialClickAction = delegate()
            {
                Utils.DebugLog("addBtnClickHandler CLICK!");
                elementBtn.onClick.RemoveListener(tutorialClickAction);
                updateTutorialProgress();
            };

            elementBtn.onClick.AddListener(tutorialClickAction);
        }            
    }

    /// <summary>
    /// Moves the arrow onto the button and keeps it hidden until the button's next FixedUpdate,
    /// when it is shown. FixedUpdateAsObservable adds an ObservableFixedUpdateTrigger to the same
    /// object, and both trigger components are destroyed in the callback so it runs only once.
    /// </summary>
    void addTutorialArrow(string key, bool isFlipped = false)
    {
        Button elementBtn = null;
        if (!UIDictonary.ContainsKey(key) || !UIDictonary.TryGetValue(key, out elementBtn))
        {
            Utils.DebugLogWarning("Cannot find UI element: " + key);
            return;
        }            

        if (elementBtn == null)
        {
            Utils.DebugLogWarning("UI element is null: " + key);
            return;
        }

        tutorialArrowPanel.transform.position = elementBtn.gameObject.transform.position;
        tutorialArrowPanel.SetActive(false);

        elementBtn.gameObject.AddComponent<ObservableVisibleTrigger>()
        .FixedUpdateAsObservable()
        .Subscribe(_ =>
        {            
            Utils.DebugLog("it became visible2");

            tutorialArrowPanel.SetActive(true);

            ObservableVisibleTrigger visibleTrigger = elementBtn.gameObject.GetComponent<ObservableVisibleTrigger>();            
            if (visibleTrigger != null) Destroy(visibleTrigger);

            ObservableFixedUpdateTrigger fixedUpdateTrigger = elementBtn.gameObject.GetComponent<ObservableFixedUpdateTrigger>();            
            if (fixedUpdateTrigger != null) Destroy(fixedUpdateTrigger);
        });
    }

    /// <summary>
    /// Uses the same one-shot trigger pattern. It stops any running conversation before starting
    /// dialogueID, so a new line is never layered over an old one.
    /// </summary>
    void displayDialogueWhenVisible(string key, string dialogueID)
    {
        Button elementBtn = null;
        if (!UIDictonary.ContainsKey(key) || !UIDictonary.TryGetValue(key, out elementBtn))
        {
            Utils.DebugLogWarning("Cannot find UI element: " + key);
            return;
        }            

        if (elementBtn == null)
        {
            Utils.DebugLogWarning("UI element is null: " + key);
            return;
        }            

        elementBtn.gameObject.AddComponent<ObservableVisibleTrigger>()
        .FixedUpdateAsObservable()
        .Subscribe(_ =>
        {            
            Utils.DebugLog("it became visible");

            ObservableVisibleTrigger visibleTrigger = elementBtn.gameObject.GetComponent<ObservableVisibleTrigger>();            
            if (visibleTrigger != null) Destroy(visibleTrigger);

            ObservableFixedUpdateTrigger fixedUpdateTrigger = elementBtn.gameObject.GetComponent<ObservableFixedUpdateTrigger>();            
            if (fixedUpdateTrigger != null) Destroy(fixedUpdateTrigger);

            DialogueManager.StopConversation();    
            DialogueManager.StartConversation(dialogueID);
        });
    }

    void hideTutorialArrow()
    {        
        if (tutorialArrowPanel == null) return;

        tutorialArrowPanel.SetActive(false);
    }

    /// <summary>
    /// Test helper that puts the active ship into defend cooldown halfway through. Action is reset
    /// to 0, the maximum is set to ACTION_COOLDOWN_MAX_ACTION, and then half of it is added, so a
    /// maximum of 100 leaves 50. It then queues Defend and hides the targeting and action UI.
    /// </summary>
    public void TutorialTest1()
    {
        ShipCombat c = chars[char_active];

        if (c == null) return;

        c.action = 0.0f;
        c.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
        c.AddShipAction(c.currentMaxAction*0.5f, true);
        c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.Defend;
        targetIndicator.SetActive(false);
        HideEnemyShipArrows();
        ShowAttackIndicator(false, true);
        ShowActionUI(false);
    }

    /// <summary>
    /// Runs the step for combatTutorialProgress. Steps 0–1 show intro dialogue with every button
    /// locked. Step 2 unlocks attack with an arrow and a one-shot click, steps 3–5 do the same for
    /// defend, and steps 6–8 for the special. Step 9 plays the last dialogue and waits for a player
    /// command. Step 10 and any later value unlock everything.
    /// </summary>
    private void processTutorial()
    {
        Utils.DebugLog("processTutorial: " + combatTutorialProgress);

        switch (combatTutorialProgress)
        {
        case 0:

            enableAllUIElement(false);
            displayDialogueWhenVisible("basicAtkBtn", "CombatTutorial1");

            break;
        // Step 1 clears isAwaitingPlayerCommand before the second intro dialogue.
        case 1:
            
            isAwaitingPlayerCommand = false;
            displayDialogueWhenVisible("basicAtkBtn", "CombatTutorial2");

            break;
        case 2:

            enableUIElement("basicAtkBtn", true);

            addTutorialArrow("basicAtkBtn");
            addBtnClickHandler("basicAtkBtn");

            break;
        // Step 3 starts CombatTutorial4 at once and queues CombatTutorial3 for the defend button's
        // next FixedUpdate, which stops CombatTutorial4 when it starts.
        case 3:
            
            enableAllUIElement(false);
            hideTutorialArrow();
            DialogueManager.StopConversation();
            DialogueManager.StartConversation("CombatTutorial4");

            displayDialogueWhenVisible("defendBtn", "CombatTutorial3");

            break;
        case 4:

            addTutorialArrow("defendBtn");
            enableUIElement("defendBtn", true);
            addBtnClickHandler("defendBtn");

            break;
        // Steps 5 and 8 add another click handler without an arrow, so a second press of the same
        // button is needed to move on.
        case 5:

            enableUIElement("defendBtn", true);
            addBtnClickHandler("defendBtn");

            break;
        case 6:

            enableAllUIElement(false);
            hideTutorialArrow();

            displayDialogueWhenVisible("ultiPanel", "CombatTutorial5");

            break;
        case 7:
            
            addTutorialArrow("ultiPanel");
            enableUIElement("ultiPanel", true);
            addBtnClickHandler("ultiPanel");

            break;
        case 8:
            
            addBtnClickHandler("ultiPanel");

            break;
        case 9:

            enableAllUIElement(false);
            hideTutorialArrow();
            DialogueManager.StopConversation();
            DialogueManager.StartConversation("CombatTutorial6");

            isAwaitingPlayerCommand = true;

            break;
        case 10:

            enableAllUIElement(false);

            isAwaitingPlayerCommand = false;

            enableAllUIElement(true);
            hideTutorialArrow();            

            // Ending button mode here marks the end of the guided part of the tutorial.
            isCombatTutorialBtnMode = false;

            // The stored tutorial stage is only ever raised to 2, never lowered.
            if (GameState.me.tutorial < 2)
            {
                TutorialController.UpdateTutorialProgress(2);
            }

            break;
        default:

            enableAllUIElement(true);
            hideTutorialArrow();

            break;
        }

    }
    #endregion

}
