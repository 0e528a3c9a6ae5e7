#region References
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
#endregion 

/// <summary>
/// 
/// ***This script controls all the logic for the combat scene. Key methods include:
/// CombatLoop() - creates the combat loop where ships take turns performing actions (basic attack, ultimate, item, defend).
/// ShipInActionTaken() - handles a ship action and sometimes it's reactions
/// 
/// ** Other noteworthy details
/// Ships attack based on its position on the formation grid. Ships in front attacks asap. Also ships take turns attacking, based on the col. So col 0 for left and right will attack before col 1 ships
/// 
/// The current version controls multiple ships at the same time
/// 
/// Revised ver. 2/27/2017- Goal is to implement most if the game logic that is shared in PvE and PvP inside Combat2 basic player inputs (skills & items). It will branch off depending
//  on what kind of battle we are running ie. PvP or PvE from the PhotonManager
/// </summary>
public partial class Combat2 : MonoBehaviour
{
	#region Skills UI Helper Code
	private void UpdateSkillIcons(ShipCombat c = null)
	{
		if (c == null)
			return;
		
		// The ult button is only shown for specials in the implemented list and only when its
		// button has an icon to show.
		if (HARDCODED_SHIP_SPECIAL_IMPLEMENTED != null && c.ship.special != null && HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id))
		{
			var ultiSkillBtn_SkillBtnScript = ultiPanel.GetComponent<SkillBtnUnityUI>();
			if (ultiSkillBtn_SkillBtnScript != null && ultiSkillBtn_SkillBtnScript.iconSprite != null)
			{
				
				ultiSkillBtn_SkillBtnScript.activeOverlay.gameObject.SetActive(false);
				ultiSkillBtn_SkillBtnScript.cooldownOverlay.gameObject.SetActive(false);
				ultiSkillBtn_SkillBtnScript.cooldownLabel.gameObject.SetActive(false);
				ultiSkillBtn_SkillBtnScript.readyOverlay.gameObject.SetActive(false);

				StartCoroutine(Utils.SetTextureAssetBundle(c.ShipSpecialIconName, ultiSkillBtn_SkillBtnScript.iconSprite, Utils.TextureType.Skill));

				//make btn bring up ultimate skill
				ultiPanel.gameObject.SetActive(true);
			}
			else
			{
				ultiPanel.gameObject.SetActive(false);
			}
		}
		else
		{
			ultiPanel.gameObject.SetActive(false);
		}

		//for setting skill ituem specific icons
		for (int i = 0; i < weaponPanels.Length; i++)
		{
			var weaponBtn_SkillBtnScript = weaponPanels[i].GetComponent<SkillBtnUnityUI>();
			if (weaponBtn_SkillBtnScript != null && weaponBtn_SkillBtnScript.iconSprite != null)
			{
				//test if equipment/w exists in array
				if (c.shipEquips != null && i < c.shipEquips.Count && c.shipEquips[i].weapon != null)
				{
					StartCoroutine(Utils.SetTextureAssetBundle(c.shipEquips[i].weapon.iconName, weaponBtn_SkillBtnScript.iconSprite, Utils.TextureType.Equipment));
					weaponBtn_SkillBtnScript.activeOverlay.gameObject.SetActive(c.shipEquips[i].isSelectedForActivation);
					weaponBtn_SkillBtnScript.iconSprite.gameObject.SetActive(true);
					weaponBtn_SkillBtnScript.accuracyLabel.gameObject.SetActive(true);

					//make accessible
					if(!this.isCombatTutorialBtnMode)
						weaponBtn_SkillBtnScript.btn.interactable = true;
				}
				else
				{
					weaponBtn_SkillBtnScript.activeOverlay.gameObject.SetActive(false);
					weaponBtn_SkillBtnScript.iconSprite.gameObject.SetActive(false);
					weaponBtn_SkillBtnScript.accuracyLabel.gameObject.SetActive(false);

					//make inaccessible
					if (!this.isCombatTutorialBtnMode)
						weaponBtn_SkillBtnScript.btn.interactable = false;
				}

				//make sure default arrow flags are turned off
				if (weaponBtn_SkillBtnScript.upArrow != null)
				{
					weaponBtn_SkillBtnScript.upArrow.SetActive(false);
				}

				if (weaponBtn_SkillBtnScript.downArrow != null)
				{
					weaponBtn_SkillBtnScript.downArrow.SetActive(false);
				}
			}
		}

        UpdateSkillAvailability(c);
	}

	private void UpdateSkillAvailability(ShipCombat c = null)
	{
        if (c == null) return;

        //reset skill availability
        var btnScript = basicAtkPanel.GetComponent<SkillBtnUnityUI>();
        if (btnScript != null)
        {
            btnScript.readyOverlay.gameObject.SetActive(false);
            btnScript.cooldownOverlay.gameObject.SetActive(false);
            btnScript.cooldownLabel.gameObject.SetActive(false);
            btnScript.activeOverlay.gameObject.SetActive(false);
        }
        btnScript = defendPanel.GetComponent<SkillBtnUnityUI>();
        if (btnScript != null)
        {
            btnScript.readyOverlay.gameObject.SetActive(false);
            btnScript.cooldownOverlay.gameObject.SetActive(false);
            btnScript.cooldownLabel.gameObject.SetActive(false);
            btnScript.activeOverlay.gameObject.SetActive(false);
        }

        var ultiSkillBtn_SkillBtnScript = ultiPanel.GetComponent<SkillBtnUnityUI>();
		// A missing ult script or icon hides the ult button and skips the ult state.
		if (ultiSkillBtn_SkillBtnScript == null || ultiSkillBtn_SkillBtnScript.iconSprite == null)
		{
			ultiPanel.gameObject.SetActive(false);
			return;
		}
		
		// A cooldown at or below zero means ready.
		if (c.ulti1.currentCooldownTime <= 0f)
		{
			//make btn bring up ultimate skill
			ultiSkillBtn_SkillBtnScript.readyOverlay.gameObject.SetActive(true);

			//make accessible
			if (!this.isCombatTutorialBtnMode)
				ultiSkillBtn_SkillBtnScript.btn.interactable = true;
		}
		else
		{
			ultiSkillBtn_SkillBtnScript.readyOverlay.gameObject.SetActive(false);

			//make inaccessible
			if (!this.isCombatTutorialBtnMode)
				ultiSkillBtn_SkillBtnScript.btn.interactable = false;

			//cal.
			float percent = c.ulti1.currentCooldownTime / CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCooldownTime * c.multiplierUltiCooldown * CombatUtil.SECOND_TO_ACTION);
			ultiSkillBtn_SkillBtnScript.cooldownOverlay.fillAmount = percent;
			ultiSkillBtn_SkillBtnScript.cooldownLabel.text = c.ulti1.currentCooldownTime.ToString("F2") + "s";
			ultiSkillBtn_SkillBtnScript.cooldownLabel.gameObject.SetActive(true);
			ultiSkillBtn_SkillBtnScript.cooldownOverlay.gameObject.SetActive(true);
		}
	}

    //update weapon/item accuracy info, mostly used when player sees action info before committing an action
	private void UpdateWeaponAccuracyInfo(ShipCombat c)
	{
		if (!IsValidTarget(c) || !IsValidTarget(c.target))
			return;

		//we cover weapons first
		if (c.shipEquips != null)
		{
			for (int i = 0; i < c.shipEquips.Count; i++)
			{
				// Indexes weaponPanels by equipment slot, so a ship with more equipment than
				// panels would index past the array.
				if (weaponPanels[i] == null || c.shipEquips[i] == null || c.shipEquips[i].weapon == null)
					continue;

				var weaponBtn_SkillBtnScript = weaponPanels[i].GetComponent<SkillBtnUnityUI>();
				if (weaponBtn_SkillBtnScript == null)
					continue;

				//anything other than basic attack
				if (c.currentQueuedActionType != 1)
				{
					weaponBtn_SkillBtnScript.accuracyLabel.text = string.Empty;
					if (weaponBtn_SkillBtnScript.upArrow != null) weaponBtn_SkillBtnScript.upArrow.SetActive(false);
					if (weaponBtn_SkillBtnScript.downArrow != null) weaponBtn_SkillBtnScript.downArrow.SetActive(false);

					continue;
				}

				float weaponAcc = CombatUtil.CalculateAccuracy(c.shipEquips[i].weapon.accuracy, c, c.target, c.shipEquips[i].weapon);

				// Accuracy is floored to a whole percent and clamped at 0, e.g. 0.876 shows as
				// 87%.
				weaponBtn_SkillBtnScript.accuracyLabel.text = Mathf.Max(Mathf.Floor(weaponAcc * 100f),0f) + "%";
				weaponBtn_SkillBtnScript.activeOverlay.gameObject.SetActive(c.shipEquips[i].isSelectedForActivation);

				//also take note of damage effectiveness
				//show hp bar of current target
				var dmgType = CombatUtil.CalculateDamageTypeEffectiveness(c.shipEquips[i].weapon.damageType, c.target);
				switch ((CombatUtil.DamageEffectiveness)dmgType)
				{
					case CombatUtil.DamageEffectiveness.Ineffective:
						if (weaponBtn_SkillBtnScript.upArrow != null) weaponBtn_SkillBtnScript.upArrow.SetActive(false);
						if (weaponBtn_SkillBtnScript.downArrow != null) weaponBtn_SkillBtnScript.downArrow.SetActive(true);
						break;
					case CombatUtil.DamageEffectiveness.Effective:
						if (weaponBtn_SkillBtnScript.upArrow != null) weaponBtn_SkillBtnScript.upArrow.SetActive(true);
						if (weaponBtn_SkillBtnScript.downArrow != null) weaponBtn_SkillBtnScript.downArrow.SetActive(false);
						break;
					default:
						if (weaponBtn_SkillBtnScript.upArrow != null)
							weaponBtn_SkillBtnScript.upArrow.gameObject.SetActive(false);
						if (weaponBtn_SkillBtnScript.downArrow != null)
							weaponBtn_SkillBtnScript.downArrow.gameObject.SetActive(false);
						break;
				}
			}
		}
	}

	//how many weapons is gonna be fired
	private int NumOfWeaponsFired(ShipCombat c)
	{
		if (!IsValidTarget(c) || c.shipEquips == null)
			return 0;

		// Counts selected equipment only; an entry with no weapon still counts if it is selected.
		int temp_result = 0;
		for (int i = 0; i < c.shipEquips.Count; i++)
		{
			if (c.shipEquips[i] == null || !c.shipEquips[i].isSelectedForActivation)
				continue;

			temp_result++;
		}
		
		return temp_result;
	}

	//player presses equipment panel to control use of weapons. repeat to cancel selection
	public void ToggleWeaponActivation(int index = 0)
	{
        var c = chars[char_active];
        if (c == null || c.shipEquips == null || weaponPanels==null) return;
        // Out-of-range indexes are ignored so a button without a matching equipment slot does
        // nothing.
        if (index >= weaponPanels.Length || index >= c.shipEquips.Count) return;
        if (weaponPanels[index] == null || c.shipEquips[index] == null) return;
        //only while a basic attack is queued
        if (c.currentQueuedActionType != 1) return;

        //toggle btw selected and not selected
        c.shipEquips[index].isSelectedForActivation = !c.shipEquips[index].isSelectedForActivation;

        //set flag in skill icon UI script
        var scriptSkillsBtnUnityUI = weaponPanels[index].GetComponent<SkillBtnUnityUI>();
        if (scriptSkillsBtnUnityUI == null) return;

        scriptSkillsBtnUnityUI.activeOverlay.gameObject.SetActive(c.shipEquips[index].isSelectedForActivation);
        UpdateBasicAttackInfo(c);
	}

	//player presses ships given action types (basic atk, ult, defend)
	public void ToggleShipAction(int actionType = 0)
	{
		var c = chars[char_active];
		if (c == null)
			return;

		//first reset any targeting sprites
		ResetShipBeingTargeted();
		//hide any arrows
		HideEnemyShipArrows();

		// Pressing the button of the action already queued cancels it and hides the action UI
		// instead of re-queuing.
		if (c.currentQueuedActionType == actionType)
		{
            //cancel btn
			QueueNextShipAction(c);
			isAwaitingPlayerCommand = false;
			ShowActionUI(false);
			targetIndicator.SetActive(false);
			ShowAttackIndicator(false, c.isTeam());
			HideEnemyShipArrows();
			return;
		}
		else
		{
            //disable all borders (in case we have some previous actions queue'd)
            SkillBtnUnityUI btnScript = null;
            btnScript = basicAtkPanel.GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
            btnScript = ultiPanel.GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
            btnScript = defendPanel.GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
            // Assumes at least three weapon panels, since indexes 0 to 2 are used directly.
            btnScript = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
            btnScript = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
            btnScript = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
            if (btnScript != null) btnScript.activeOverlay.gameObject.SetActive(false);
        }

		//determine behavior based on action
		GameObject panelToActivate = null;
		ShipCombat target = null;

		switch (actionType)
		{
			case 1:
				//this is where we add panels and determine target for basic atk
				panelToActivate = basicAtkPanel;
				// A target the player picked earlier is kept while it is still valid; otherwise
				// the default front-line target is used.
				if (IsValidTarget(c.lastBasicAttackTarget))
					c.target = c.lastBasicAttackTarget;
				else
					c.target = GetSingleTarget(c);
				
				if (c.target != null)
				{
					AnimateAttackIndicator(c, c.target);
					ShowAttackIndicator(true, c.isTeam());
					c.target.ShowBeingTargetedUI(true);
				}
						
				break;
			case 2:
				//this is where we add panels and determine target for ultimate
				panelToActivate = ultiPanel;
				if (c.ship.special != null && HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id))
				{
					// Negating isTeam makes a player ship search its own left side, so the healing
					// ult targets the weakest ally.
					target = GetSingleTargetLeastHp(!c.isTeam());
					// A null result from GetSingleTargetLeastHp would fail here, since target is
					// dereferenced without a null check.
					if (c != target && !target.isWarpingIn)
					{
						AnimateAttackIndicator(c, target);
						ShowAttackIndicator(true, c.isTeam());
						target.ShowBeingTargetedUI(true);
					}
					else
					{
						ShowAttackIndicator(false, c.isTeam());
					}

					c.target = target;
				}
				//check if ship uses special that requires targeting
				else if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && c.ship.special != null && HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id))
				{
					//if the player manually selected a target before, then we keep that target
                    //ok so it prob should be default target selection and adjustable.. SO. lets say i want emperor to target lowest hp ship, but if the player
                    //selects another FLAG SHIP then it should keep that target so error there. fixed

					if (IsValidTarget(c.lastSpecialTarget))
					{
                        c.target = c.lastSpecialTarget;
					}
					else if (HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY != null && HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Contains(c.ship.special.id))
					{
						c.target = GetSingleTargetLeastHp(c.isTeam());
					}
					else
					{
						c.target = GetSingleTarget(c);
					}
					
					
					if (c.target != null)
					{
						AnimateAttackIndicator(c, c.target);
						ShowAttackIndicator(true, c.isTeam());
						c.target.ShowBeingTargetedUI(true);
					}
				}
				else
				{
					//if defensive ult, no targeting arrow
					ShowAttackIndicator(false, c.isTeam());
				}

				break;
			case 4:
				//this is where we add panels and determine target for defend
				panelToActivate = defendPanel;
				ShowAttackIndicator(false, c.isTeam());
				break;
		}

		//first double check
		if (panelToActivate == null)
			return;
		
		//this is where we set the active panel
		var scriptSkillsBtnUnityUI = panelToActivate.GetComponent<SkillBtnUnityUI>();
		if (scriptSkillsBtnUnityUI == null)
			return;
		
		scriptSkillsBtnUnityUI.activeOverlay.gameObject.SetActive(true);
		// Set only after the panel script is found, so a panel without SkillBtnUnityUI leaves the
		// previous queued action in place.
		c.currentQueuedActionType = actionType;

		//also update some info (accuracy based on weapon/weapon will be separate and updates late, ie. when enemy is activated)
		UpdateWeaponAccuracyInfo(c);

		//show action info whenever player is commititng a queued action
		ShowActionInfo(c, actionType);
	}
    #endregion

    #region cut/paste UI Code
    //This is mostly hp bars
    private void ShowHpPanel(bool flg)
    {
        for(int i=0; i<totalCount;i++)
        {
            var c = chars[i];
            if(c != null && c.statusPanel != null && !c.deactivated)
            {
                c.statusPanel.SetActive(flg);
            }
        }
    }

    private void ShowSingleHpPanel(ShipCombat c, bool flg)
    {
        if(IsValidTarget(c) && c.statusPanel != null)
        {
            c.statusPanel.SetActive(flg);
        }
    }

    private void ShowActionTimerDisplay(bool flg)
    {
        for (int i = 0; i < totalCount; i++)
        {
            var c = chars[i];
            if (c != null && c.statusPanel != null && c.shipStatusScript != null)
            {
                c.shipStatusScript.CountdownLabel.gameObject.SetActive(flg);
            }
        }
    }


    private bool IsCombatEnded()
    {
        // These three states all mean combat is over, so player input UI is not shown.
        if(game_state == "awaiting_end" || game_state =="end" || game_state == "end_display")
        {
            return true;
        }
        return false;
    }

    #endregion

    #region Targeting Behavior
    //a ship can be targeted only if it exists, is alive, active and not warping in
    private bool IsValidTarget(ShipCombat c)
    {
        // Zero or negative hp counts as destroyed.
        if (c == null || c.hp <= 0f || c.deactivated || c.isWarpingIn)
            return false;

        return true;
    }

    //this method gets a single ships target based on given ship's ANY col and -Lowest- row
    //this is to define the "First line of defense" as the primary target
    private ShipCombat GetSingleTarget(ShipCombat c)
    {
		ShipCombat target = null;
		int col = c.col;

		// An ai ship searches the left grid and any other ship the right grid, i.e. the opposing
		// side.
		ShipCombat[,] formationGridChecker;
		if (c.charType == "ai")
		{
			formationGridChecker = leftFormationGrid;
		}
		else
		{
			formationGridChecker = rightFormationGrid;
		}

		// Starts in the attacker's own column and wraps around: from column 2 it checks 2, then 0,
		// then 1, taking the first valid ship in row order 0 to 2 of the first column that has
		// one.
		for (int j = 0; j < 3; j++)
		{
			if (target != null)
				break;

			for (int i = 0; i < 3; i++)
			{
				// The grid is indexed [row, col]; row 0 is checked first and so counts as the
				// front line.
				ShipCombat temp_c = formationGridChecker[i, col];
				if (IsValidTarget(temp_c))
				{
					target = temp_c;
					break;
				}
			}

			col++;
			if (col >= 3)
				col = 0;
		}
		
		return target;
	}

	//works same as above, but with given column
	private ShipCombat GetSingleTarget(int col)
	{
		// Only the front-most valid ship of the column is returned, regardless of which row was
		// clicked.
		if (col < 0 || col >= 3)
			return null;

		ShipCombat c = chars[char_active];
		if (c == null)
			return null;
		
		ShipCombat targetChecker;
		ShipCombat target = null;
		ShipCombat[,] formationGridChecker;
		if (c.isTeam())
		{
			formationGridChecker = rightFormationGrid;
		}
		else
		{
			formationGridChecker = leftFormationGrid;
		}

		for (int i = 0; i < 3; i++)
		{
			targetChecker = formationGridChecker[i, col];

			if (IsValidTarget(targetChecker))
			{
				target = targetChecker;
				break;
			}
		}
		
		return target;
	}

    //returns single target based on given col/row, and selectAllyFlg defines whether it meants enemy targeting or ally targeting
	//will check "isTeam" though, if player clicks on own team, then it means hes trying to switch ally targeting
	private ShipCombat GetSingleTarget(int col, int row, bool selectAllyFlg = false)
	{
		if (col < 0 || col >= 3)
			return null;

		if (row < 0 || row >= 3)
			return null;

		ShipCombat c = chars[char_active];
		if (c == null)
			return null;
		
		ShipCombat[,] formationGridChecker;
		ShipCombat target = null;

		//check what ships to get (ally or enemy) based on the ship and the selectAllyFlg
		if (c.isTeam())
		{
			if (selectAllyFlg)
				formationGridChecker = leftFormationGrid;
			else
				formationGridChecker = rightFormationGrid;
		}
		else
		{
			if (selectAllyFlg)
				formationGridChecker = rightFormationGrid;
			else
				formationGridChecker = leftFormationGrid;
		}
		
		//select grid based on col/row info
		if (IsValidTarget(formationGridChecker[row, col]))
		{
			target = formationGridChecker[row, col];
		}
		
		return target;
	}

	//returns ship with the least amount of hp, from the right side when fromEnemy is set, otherwise from the left side
	//primarily used for healers to automatically target the SHIP
	private ShipCombat GetSingleTargetLeastHp(bool fromEnemy = true)
	{
		// Starts at 1 meaning full health; the percentage only drops below it when some ship is
		// damaged.
		float lowestHpPercentage = 1f;
		float temp_hp = 0f;
		ShipCombat target = null;
		ShipCombat defFirstTarget = null;
		ShipCombat tempTarget = null;
		
		ShipCombat[] shipChecker = fromEnemy ? rightChars : leftChars;
		if (shipChecker == null)
			return null;
		
		for (int i = 0; i < shipChecker.Length; i++)
		{
			if (!IsValidTarget(shipChecker[i]))
				continue;
			
			// The cast avoids integer division when hp and hpMax are integer types; hpMax of 0
			// would give an infinite or NaN fraction.
			temp_hp = (float)shipChecker[i].hp / (float)shipChecker[i].hpMax;
			// The first valid ship is always taken, then any ship with a strictly lower hp
			// fraction replaces it, so on a tie the earlier ship in the array wins.
			if (defFirstTarget == null || lowestHpPercentage > temp_hp)
			{
				defFirstTarget = shipChecker[i];
				lowestHpPercentage = temp_hp;
			}

			// Tracked separately by absolute hp, e.g. ships at 300/300 and 500/500 both read 100%,
			// and this picks the 300 one.
			if (tempTarget == null || tempTarget.hp > shipChecker[i].hp)
			{
				tempTarget = shipChecker[i];
			}
		}

		// When every valid ship is at full health the percentage cannot tell them apart, so the
		// ship with the least raw hp is used; if no ship is valid both candidates are null and
		// null is returned.
		if (lowestHpPercentage == 1f && tempTarget != null)
		{
			target = tempTarget;
		}
		else
		{
			target = defFirstTarget;
		}
		
		return target;
	}

    //change target targeting happens when clicking on the ship
    //NEW WAY: when switching targets, go directly to basic atk panel and activate the weapons to we'll show accuracy info
    //reset everything otherwise
    public void SwitchTarget(int col)
    {
        //KINDA HACKY method
        if (col < 0 || col >= 3 || chars == null)
            return;

        //prevent switch target if player is not awaiting command first
        //PS. this method requires that targeting is already bought up. so it can't be shown unless its time to pick a target
        if (attackIndicator == null || attackIndicator.activeInHierarchy == false)
            return;

        ShipCombat c = chars[char_active];
        if (c == null)
            return;

        //only player side can switch [For now]
        if (!c.isTeam())
            return;

        //dont change targets in auto mode [Also for now]
        if (isAutoPlayFlg)
            return;

        //do not switch target for some specials
        if (c.currentQueuedActionType == 2)
        {
            // Only specials listed as requiring targeting may retarget; if the list or the special
            // is missing this check does not block.
            if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && c.ship.special != null && !HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id))
            return;
        }
        else if (c.currentQueuedActionType != 1)
            return;

        ShipCombat target = GetSingleTarget(col);
        if (target == null)
            return;

        //do not switch when clicking on already targeted enemy ship
        if (c.target == target && c.currentQueuedActionType == 1)
            return;

        c.target = target;

        //cover animations
        AnimateAttackIndicator(c, target);
        ResetShipBeingTargeted();

        //choose accuracy info
        UpdateWeaponAccuracyInfo(c);

        target.ShowBeingTargetedUI(true);

        if(c.currentQueuedActionType != 1)
        {
            SkillBtnUnityUI temp_btnScript = temp_btnScript = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
            if (temp_btnScript != null)
                temp_btnScript.activeOverlay.gameObject.SetActive(false);
            temp_btnScript = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
            if (temp_btnScript != null)
                temp_btnScript.activeOverlay.gameObject.SetActive(false);
            temp_btnScript = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
            if (temp_btnScript != null)
                temp_btnScript.activeOverlay.gameObject.SetActive(false);
        }
    }

    //this method is used to both switch targets and heal allies
    //used for skills ultimate that can choose the target ship
    public bool CanSwitchTarget(int col, int row, bool isTeam = false)
	{
		// row is allowed up to 3 here, but GetSingleTarget(col, row) rejects 3, so such calls end
		// with a null target and return false.
		if (col < 0 || col >= 3 || row < 0 || row > 3 || chars == null)
			return false;

		ShipCombat c = chars[char_active];
		ShipCombat target = null;
		if (c == null)
			return false;

        //only player side can switch [For now]
        if (!c.isTeam())
            return false;

		//dont change targets in auto mode [Also for now]
		if (isAutoPlayFlg)
			return false;

		if (c.currentQueuedActionType == 2)
		{
			//do not switch target if ult doesn't require targeting
			if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && c.ship.special != null && !HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id))
				return false;

			//if ult can select more target, then get the ship based on col/row
			//if not choose single target through random or via action bar
			if (HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP != null && HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Contains(c.ship.special.id))
			{
				//hacky but when selecting healing ult, make sure that it only targets player side (isTeam = true). otherwise it plays animation on enemy
				if (HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id))
				{
					//ignore ally= false targets
					if (isTeam == false)
						return false;
					
					target = GetSingleTarget(col, row, true);
				}
				else
				{
					//default targeting of enemy
					
					//ignore ally == true targets
					if (isTeam == true)
						return false;
					
					target = GetSingleTarget(col, row, false);
				}
			}
			else
			{
				//ignore ally == true targets
				if (isTeam == true)
					return false;

				target = GetSingleTarget(col);
			}

			// Stored before the row and duplicate checks, so the remembered special target is
			// updated even when this click does not switch the current target.
			c.lastSpecialTarget = target;

		}
		else if (c.currentQueuedActionType == 1)
		{

			//ignore ally == true targets
			if (isTeam == true)
				return false;

			//follow queue'd basic attack if player manually targeted an enemy
			//support class ships pick the exact ship by col/row, the others the front ship of the column
            if (c.shipclass.id == 5)
            {
                target = GetSingleTarget(col, row, false);
            }
            else
            {
                target = GetSingleTarget(col);
            }

			// Remembered so ToggleShipAction can restore this target the next time basic attack is
			// chosen, as long as it is still valid.
			c.lastBasicAttackTarget = target;
		}

		//do not switch when clicking on already targeted enemy ship
		if (target == null || target.row != row || c.target == target)
			return false;
		
		c.target = target;

		//cover animations
		AnimateAttackIndicator(c, target);
		ResetShipBeingTargeted();

		//choose accuracy info
		UpdateWeaponAccuracyInfo(c);

		target.ShowBeingTargetedUI(true);

        //threo basic atk panel, but reset active overlay for info panel [PS. this doesn't matter now]
		if (c.currentQueuedActionType != 1)
		{
			SkillBtnUnityUI temp_btnScript = temp_btnScript = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
			if (temp_btnScript != null)
				temp_btnScript.activeOverlay.gameObject.SetActive(false);
			temp_btnScript = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
			if (temp_btnScript != null)
				temp_btnScript.activeOverlay.gameObject.SetActive(false);
			temp_btnScript = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
			if (temp_btnScript != null)
				temp_btnScript.activeOverlay.gameObject.SetActive(false);
		}
		
		return true;
	}

    //this method uses the gridInfo (which is attached to the Enemy/Ship UI object parent) to switch targets,
    //otherwise it displays the skill effects of the selected ship
    public void OnGridSelect(GameObject go)
    {
        //yea this is kinda hacky
        GridInfo gridInfo = go.GetComponentInChildren<GridInfo>();
        if (gridInfo == null) return;

        //Then pass it into Switch Target method below
        if (!CanSwitchTarget(gridInfo.col, gridInfo.row, gridInfo.isTeam))
        {
            DisplaySkillEffects(go);
        }
    }
	#endregion

	#region Action Bar Panel
	//control UI a little
	private IEnumerator DisplayPlayerActionUICoroutine(float delay)
	{
		float elapsedTime = 0f;
		while (elapsedTime < delay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		DisplayPlayerActionUI();
	}

	//action bar handling
	private void DisplayPlayerActionUI()
	{
		ShipCombat c = chars[char_active];
		// Action UI is shown only on a player ship's manual turn while combat is still going; the
		// check happens after the delay, so a state change during the wait still hides it.
		if (isAutoPlayFlg || c == null || !c.isTeam() || IsCombatEnded())
		{
			return;
		}

		ShowActionUI(true);
		ShowHpPanel(true);
	}

	private void ShowActionUI(bool flg)
	{
        actionInfoPanel.gameObject.SetActive(flg);
        actionPanel.gameObject.SetActive(flg);
    }
	#endregion

	#region Animation Methods
	//This method controls the display of various info that is visible to the player (ie. hp, shield bar, action bar etc)
	public IEnumerator UpdateShieldBar(ShipCombat target, float amount, string sfx = "")
    {
        if (target == null)
            yield break;

        // Subtracting makes a positive amount drain the shield and a negative amount refill it;
        // the target is accumulated so several hits in one turn add up, e.g. 100 minus 30 then
        // minus 20 gives a target of 50.
        target.displayShieldTarget -= amount;

        float displayShield = target.displayShield;
        float targetShield = target.displayShieldTarget;
        float speed = 5f;
        float t = 0f;

        ShowHpPanel(true);
        // The sound plays only for negative amounts, meaning a shield refill, and only when a
        // sound name was passed.
        if (amount < 0 && sfx!=string.Empty)
        {
            AudioManager.current.play_sfx(sfx);
        }

        // At speed 5 the lerp finishes in about 0.2 seconds whatever the frame rate, since t grows
        // by deltaTime times 5.
        while (t < 1f)
        {
            //only keep going if the displayShieldTarget matches targetShield
            //if there's a change somewhere in the values (ie. displayShieldTarget is changed by another method
            //since oftentimes a ship can get attacked multiple times, we want to emulate the "stack" behaviour of
            //hp changes (ie. shield is broken though and multiple hp damage was dealt)
            if(targetShield != target.displayShieldTarget)
            {
                yield break;
            }

            t += Time.deltaTime * speed;
            if (t > 1f) t = 1f;

            // Rounding keeps the bar on whole points, so a 0-to-1 lerp from 80 to 50 shows 80, 74,
            // 68 and so on rather than fractions.
            target.displayShield = Mathf.Round(Mathf.Lerp(displayShield, targetShield, t));
            target.shieldBar.value = target.displayShield;

            yield return null;
        }

        yield return null;
    }

    public IEnumerator UpdateHPBar(ShipCombat target, float amount)
    {
        if (target == null)
            yield break;
        
        // Same accumulation rule as the shield: positive amount is damage, negative heals, and
        // repeated calls add to the pending target.
        target.displayHpTarget -= amount;

        float displayHp = target.displayHp;
        float targetHp = target.displayHpTarget;
        float speed = 5f;
        float t = 0f;

        ShowHpPanel(true);

        while (t < 1f)
        {
            //only keep going if the displayHpTarget matches targetHp
            //if there's a change somewhere in the values (ie. displayHpTarget is changed by another method
            //since oftentimes a ship can get attacked multiple times, we want to emulate the "stack" behaviour of
            //hp changes (ie. shield is broken though and multiple hp damage was dealt)
            if (targetHp != target.displayHpTarget)
            {
                yield break;
            }

            t += Time.deltaTime * speed;
            if (t > 1f) t = 1f;

            target.displayHp = Mathf.Round(Mathf.Lerp(displayHp, targetHp, t));
            target.hpBar.value = target.displayHp;

            yield return null;
        }
        yield return null;
    }
    
    //UPDATE THE ACTION BAR HERE
    public IEnumerator UpdateActionBar(ShipCombat c)
    {
        //we take the displayed action value and lerp it to action
        //we do same thing as hpBar, have the function break if theres any change in the actual value
        float displayAction = c.actionBar.value;
        float targetAction = c.action;
        float speed = 5f;
        float t = 0f;

        // The countdown text is refreshed once up front, not per frame, so it shows the final
        // value while the bar is still moving.
        c.UpdateActionCountdown();

        while (t < 1f)
        {
            //stack damage stuff
            if (targetAction != c.action)
            {
                yield break;
            }

            t += Time.deltaTime * speed;
            if (t > 1f) t = 1f;

            c.actionBar.value = Mathf.Round(Mathf.Lerp(displayAction, targetAction, t));

            yield return null;
        }
    }

	/// <summary>
	/// Unlike ResetDamageInfoPanel, this only moves the entries back and restarts the index; their
	/// labels and icons stay until they are next written.
	/// </summary>
	public void HideDamageInfoPanel()
	{
		Utils.HideCanvasGroup(damageInfoPanel);
		currentDamageInfoIndex = 0;

		for (int i = 0; i < allDamageInfoArray.Length; i++)
		{
			GameObject go = allDamageInfoArray[i];
			if (go == null)
				continue;
			
			var script = go.GetComponent<DamageInfoUnityUIScript>();
			if (script == null)
				continue;
			
			go.transform.position = damageInfoResetPos.transform.position;

		}
	}

	public void ResetDamageInfoPanel()
	{
		Utils.HideCanvasGroup(damageInfoPanel);
		currentDamageInfoIndex = 0;

		for (int i = 0; i < allDamageInfoArray.Length; i++)
		{
			GameObject go = allDamageInfoArray[i];
			if (go == null)
				continue;

			var script = go.GetComponent<DamageInfoUnityUIScript>();
			if (script == null)
				continue;
			
			go.transform.position = damageInfoResetPos.transform.position;
			//reset to default values
			if (script.iconTextureSprite != null)
				script.iconTextureSprite.texture = null;

			if (script.nameLabel != null)
				script.nameLabel.text = string.Empty;

			if (script.damageLabel != null)
				script.damageLabel.text = string.Empty;

			if (script.extraInfoLabel != null)
				script.extraInfoLabel.text = string.Empty;
		}
	}

	public IEnumerator DisplayDamageInfoCoroutine(string damageName, string iconName, Utils.TextureType type = Utils.TextureType.Equipment, float delay = 0.5f)
	{
		//gives it a little bit of delay for lersp
		float elapsedTime = 0f;
		while (elapsedTime < delay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		DisplayDamageInfo(damageName, iconName, type);
	}

	private void DisplayDamageInfo(string damageName, string iconName, Utils.TextureType type = Utils.TextureType.Equipment)
	{
		if (damageInfoPanel == null)
			return;

		if (allDamageInfoArray == null)
			return;

		// Once every entry has been used, further damage info is dropped until HideDamageInfoPanel
		// or ResetDamageInfoPanel sets the index back to 0.
		if (currentDamageInfoIndex >= allDamageInfoArray.Length)
			return;

		if (allDamageInfoArray[currentDamageInfoIndex] == null)
			return;

		Utils.ShowCanvasGroup(damageInfoPanel);

		//move back everythign by 1 position
		GameObject go = null;
		GameObject tempGo = null;
		Hashtable ht = null;
		Vector3 pos;
		if (currentDamageInfoIndex != 0)
		{
			for (int i = 0; i < currentDamageInfoIndex; i++)
			{
				go = allDamageInfoArray[i];
				if (go == null)
					continue;
				
				// Older entries are moved by their distance from the newest: with
				// currentDamageInfoIndex 3, entry 0 goes to tween slot 3, entry 1 to slot 2, entry
				// 2 to slot 1, leaving slot 0 for the new entry.
				int offsetIndex = currentDamageInfoIndex - i;
				tempGo = null;

				// Entries older than the last tween slot have nowhere to go and are sent back to
				// the reset position, which takes them off the visible list.
				if (damageInfoTweenPosArray != null && offsetIndex >= 0 && offsetIndex < damageInfoTweenPosArray.Length)
				{
					tempGo = damageInfoTweenPosArray[offsetIndex];
				}

				if (tempGo != null)
				{
					pos = tempGo.transform.position;
				}
				else
				{
					pos = damageInfoResetPos.transform.position;
				}
						
				ht = new Hashtable();
				ht.Add("easeType", "easeOutCubic");
				ht.Add("position", pos);
				ht.Add("time", 0.2f);

				// Stopping first keeps a still-running tween from an earlier call from pulling the
				// object toward an old position.
				iTween.Stop(go.transform.gameObject);
				iTween.MoveTo(go.transform.gameObject, ht);
			}
		}

		//fade in the new damage info
		go = allDamageInfoArray[currentDamageInfoIndex];
		var script = go.GetComponent<DamageInfoUnityUIScript>();
		if (script == null)
			return;

		//also fade in and update the new info
		if (script.nameLabel != null)
			script.nameLabel.text = damageName;

		if (script.iconTextureSprite != null)
			StartCoroutine(Utils.SetTextureAssetBundle(iconName, script.iconTextureSprite, type));

		ht = new Hashtable();
		ht.Add("easeType", "easeOutCubic");
		// The newest entry always lands in slot 0, so damageInfoTweenPosArray must have at least
		// one element.
		ht.Add("position", damageInfoTweenPosArray[0].transform.position);
		ht.Add("time", 0.5f);

		iTween.Stop(go.transform.gameObject);
		iTween.MoveTo(go.transform.gameObject, ht);


		//increment current index
		currentDamageInfoIndex++;
	}
	#endregion
}
