/*
 * Shows the after-battle screen and applies the battle's rewards to the player's state while
 * rendering them. DisplayEndCombat reads the JSON result into fields, hides the combat view and
 * shows the end panel. It then calls the display steps in a fixed order: player progress, rating,
 * crew, loot and summary, followed by the PvP or explore step. Those steps write to GameState.me
 * (xp, level, energy, credits, minerals, inventory, stages, areas) as well as to the UI, so each
 * result must be shown only once. Some steps depend on this order: displayRating overwrites the
 * credit bonus text that displayPlayerProgress sets, and processPvp clears the matchup only after
 * displaySummary has read its name. The XP bar fills over time through a UniRx fixed-update
 * subscription that drains toAddXp.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class CombatEndPanelUnityUI : MonoBehaviour
{
	public Image[] ratings;
	public Image sprtVictory, sprtDefeat;
	public RawImage sprtCrew;
	public CanvasGroup endPanel, panelPlayer, panelSummary, panelLoot;
	
	public GameObject combatGrid;
	
	public LootPanelUnityUI lootPanel;
	/// <summary>
	/// Set from GameState.me in Awake only when a player exists; displayCrew reads it and
	/// displayLoot writes to it, so both expect it to be non-null.
	/// </summary>
	private Dictionary<long, PlayerInventory> inventory;
	
	public Button shareResultsButton;
	public Text shareResultsButtonText;
	
	public Button nextButton;
	public Text nextButtonText;
	public Text labelBattleReport;
	
	public Text lblUnscathed;
	public Text lblNoLosses;
	public Text lblSpecialFinish;
	
	public Image unscathedImage;
	public Image noLossesImage;
	public Image specialFinishImage;
	
	/// <summary>
	/// The share button is hidden at the end of every DisplayEndCombat call, so this handler only
	/// runs if something else shows the button again.
	/// </summary>
	public void ShareResultButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShareController.current.ShareImage("Combat Result", "Combat Result");
	}
	
	#region player level
	public Text lblHp, lblHp2, lbllevelTxt, lblXpTxt, lblRewardTxt, lblToNextLevelTxt;
	public Slider playerXpBar;
	public Text labelPlayerLvl, labelPlayerNxtLvl, labelPlayerXpGain;
	public Text labelCreditsGain, labelMineralGain, labelUnobtaniumGain, labelCreditsGainXtra, labelInfamyGain;
	public Image icoCredits, icoMineral, icoUnobtanium, icoInfamy;
	public Image spriteLvlUp;
	
	/// <summary>
	/// toAddXp holds the XP that the fixed-update animation still has to count into the bar; the
	/// animation stops once it is zero or less.
	/// </summary>
	private int maxXpBar, currentXpVal, toAddXp;
	#endregion
	
	#region player crew
	public GameObject panelCrews, prefabCrew;
	#endregion
	
	#region player ship
	public Text playerName;
	public Slider playerHpBar;
	public GameObject[] pnlPlayerShipList;
	#endregion
	
	#region enemy ship
	public Text enemyName;
	public Slider enemyHpBar;
	public GameObject[] pnlEnemyShipList;
	#endregion
	
	private bool isWin;
	/// <summary>
	/// Filled from the JSON by DisplayEndCombat before any display step runs; mineralGain and
	/// pvpGain are set only in PvP mode, just before processPvp.
	/// </summary>
	private int rating, xpGain, playerXpGain, crewXpGain, creditsGain, mineralGain, pvpGain, unobtaniumGain;
	
	private bool isSpecial, isNoDeath, isUnscathed;
	
	private int newLevel, levelCap;
	private bool reachedLvlCap;
	private int newLevelPlayer;
	
	private SimpleJSON.JSONNode theLoot;
	private SimpleJSON.JSONNode resourceLoot;

	private JSONArray newStages;
	private JSONArray newAreas;
	private JSONArray visibleStages;

	/// <summary>
	/// Hides the three sub-panels at start so that nothing appears until DisplayEndCombat shows the
	/// end panel and panelPlayer.
	/// </summary>
	void Awake()
	{
		if (GameState.me != null) {
			inventory = GameState.me.inventory;
		}

		Utils.HideCanvasGroup(panelPlayer);
		Utils.HideCanvasGroup(panelSummary);
		Utils.HideCanvasGroup(panelLoot);
	}
	
	public void DisplayEndCombat(JSONNode endCombatData) {
		if (combatGrid != null) {
			combatGrid.SetActive(false);
		}

		// Stops any iTween animation still running on the main camera so the combat camera motion
		// does not continue behind the result screen.
		iTween.Stop(Camera.main.gameObject);
	
		isWin = endCombatData["IsWin"].AsBool;
		xpGain = 0;
		// Separate player and crew XP are used only when both keys are present; otherwise the
		// single XpGain value (0 if absent) goes to both. For example, {"XpGain":40} gives the
		// player and each crew 40.
		if (endCombatData["PlayerXpGain"] != null && endCombatData["CrewXpGain"] != null) {
			playerXpGain = endCombatData["PlayerXpGain"].AsInt;
			crewXpGain = endCombatData["CrewXpGain"].AsInt;
		} else {
			if (endCombatData["XpGain"] != null) {
				xpGain = endCombatData["XpGain"].AsInt;
			}
			playerXpGain = xpGain;
			crewXpGain = xpGain;
		}
		creditsGain = endCombatData["CreditsGain"].AsInt;
		theLoot = endCombatData["Loot"];
		resourceLoot = endCombatData["ResourceLoot"];
		rating = endCombatData["Rating"].AsInt;
		isSpecial = endCombatData["IsSpecial"].AsBool;
		isNoDeath = endCombatData["IsNoDeath"].AsBool;
		isUnscathed = endCombatData["IsUnscathed"].AsBool;
		
		// The matchup list is rebuilt only when the server sends one.
		if (endCombatData["Matchups"] != null) {
			CombatState.InitPvpList2(endCombatData["Matchups"] as SimpleJSON.JSONArray);
		}

		// Hides the in-combat options panel so it cannot be used while the end screen is shown.
		CanvasGroup cgCombat = Combat2.current.optionsPanel;
		if (cgCombat != null) {
			Utils.HideCanvasGroup(cgCombat);
		}

		endPanel.gameObject.SetActive(true);
		Utils.ShowCanvasGroup(endPanel);
		Utils.ShowCanvasGroup(panelPlayer);
		
		// Order matters: displayPlayerProgress sets the credit bonus text to " ", displayRating
		// then replaces it, and displaySummary must read CombatState.selectedMatchup before
		// processPvp sets it to null.
		displayPlayerProgress();
		displayRating();
		displayCrew();
		displayLoot();
		displaySummary();

		// Only the PvP and explore modes apply mode-specific rewards; any other state value skips
		// both branches.
		if (CombatState.state == "pvp") {
			if (endCombatData["CombatPoint"] != null) {
				GameState.me.combatPoint = endCombatData["CombatPoint"].AsInt;	
			}
			mineralGain = endCombatData["MineralGain"] != null ? endCombatData["MineralGain"].AsInt : 0;
			pvpGain = endCombatData["PvpPointGain"] != null ? endCombatData["PvpPointGain"].AsInt : 0;
			processPvp();
		}
		else if (CombatState.state == "explore") {
			newStages = endCombatData["NewStage"] as JSONArray;
			newAreas = endCombatData["NewArea"] as JSONArray;
			visibleStages = endCombatData["VisibleStages"] as JSONArray;

			isSpecial = endCombatData["IsSpecial"].AsBool;
			isNoDeath = endCombatData["IsNoDeath"].AsBool;
			isUnscathed = endCombatData["IsUnscathed"].AsBool;

			// Keeps the best rating on the stage: a win with rating 3 on a stage scored 2 raises
			// the score to 3, while a lower rating leaves it unchanged.
			if (isWin && rating > CombatState.selectedStage.score) {
				CombatState.selectedStage.score = rating;
			}

			processExplore();
		}

		shareResultsButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Dark grey tint multiplied onto the ship and crew images of units with no HP left.
	/// </summary>
	private Color32 deadUnitOverlay = new Color32(80, 80, 80, 255);
	
	/// <summary>
	/// Fills the two five-slot side panels with one card per ship, showing its HP, name, icon and
	/// crew thumbnails.
	/// </summary>
	private void displaySummary() {
		playerName.text = GameState.me.name;
		playerHpBar.value = CombatState.avgPlayerHpLeft;
		
		// Every slot is hidden first, so only slots with a ship behind them are shown again below.
		for (int i = 0; i < 5; i++) {
			GameObject target = pnlPlayerShipList[i];
			target.SetActive(false);
			
			GameObject target2 = pnlEnemyShipList[i];
			target2.SetActive(false);
		}
		
		ShipCombat[] leftChars = CombatState.leftChars;
		for (int i = 0; i < leftChars.Length; i++) {
			ShipCombat sc = leftChars[i];
			GameObject target = pnlPlayerShipList[i];
			target.SetActive(true);
			CombatEndPlayerShipUnityUI unity = target.GetComponent<CombatEndPlayerShipUnityUI>();
			
			unity.hpBar.value = sc.hpLeft;
			unity.shipName.text = sc.ship.translatedName();
			
			if (sc.Icon != string.Empty) {
				StartCoroutine(Utils.SetTextureAssetBundle(sc.Icon, unity.sprtShip, Utils.TextureType.Ship, true, false));
			}
			
			// For each crew slot j, the crew whose itemOrder equals j + 1 supplies the thumbnail;
			// if several match, the last one wins, and empty slots use the crew_none image.
			for (int j = 0; j < unity.sprtCrew.Length; j++) {
				string crewImage = "Thumb/crew_none";
				for (int k = 0; k < sc.shipCrews.Count; k++) {
					if (sc.shipCrews[k].itemOrder == j + 1) {
						crewImage = sc.shipCrews[k].item.iconNameThumb;
					}
				}
				
				StartCoroutine(Utils.SetTextureAssetBundle(crewImage, unity.sprtCrew[j], Utils.TextureType.Crew, true, false));
				
				if (sc.hpLeft <= 0) {
					unity.sprtCrew[j].color = deadUnitOverlay;
				}
			}
			
			if (sc.hpLeft <= 0) {
				unity.sprtShip.color = deadUnitOverlay;
			}
		}
		
		// The enemy title comes from the PvP matchup name or the explore stage name; in any other
		// state the label keeps its previous text.
		if (CombatState.state == "pvp") {
			enemyName.text = CombatState.selectedMatchup.name;
		}
		else if (CombatState.state == "explore") {
			enemyName.text = CombatState.selectedStage.stage.translatedName();
		}
		enemyHpBar.value = CombatState.avgEnemyHpLeft;
		
		ShipCombat[] rightChars = CombatState.rightChars;
		for (int i = 0; i < rightChars.Length; i++) {
			ShipCombat sc = rightChars[i];
			GameObject target = pnlEnemyShipList[i];
			target.SetActive(true);
			CombatEndPlayerShipUnityUI unity = target.GetComponent<CombatEndPlayerShipUnityUI>();
			
			unity.hpBar.value = sc.hpLeft;
			unity.hpBar.value = sc.hpLeft;
			unity.shipName.text = sc.ship.translatedName();
			
			if (sc.Icon != string.Empty) {
				StartCoroutine(Utils.SetTextureAssetBundle(sc.Icon, unity.sprtShip, Utils.TextureType.Ship, true, false));
			}
			
			for (int j = 0; j < unity.sprtCrew.Length; j++) {
				string crewImage = "Thumb/crew_none";
				for (int k = 0; k < sc.shipCrews.Count; k++) {
					if (sc.shipCrews[k].itemOrder == j + 1) {
						crewImage = sc.shipCrews[k].item.iconNameThumb;
					}
				}
				
				StartCoroutine(Utils.SetTextureAssetBundle(crewImage, unity.sprtCrew[j], Utils.TextureType.Crew, true, false));
				
				if (sc.hpLeft <= 0) {
					unity.sprtCrew[j].color = deadUnitOverlay;
				}
			}
			
			if (sc.hpLeft <= 0) {
				unity.sprtShip.color = deadUnitOverlay;
			}
		}
	}

	/// <summary>
	/// Bar state shared between displayPlayerProgress and its animation callback: xpCap and
	/// currentXpCap are the XP thresholds of the next and current levels, and the bar shows
	/// progress within that range.
	/// </summary>
	private int xpCap, xpNext, currentXpCap, diffXpCap, diffFromCurrent;
	/// <summary>
	/// Draws the XP bar at the pre-battle XP, adds the XP gain and credits to the player on a win,
	/// and starts the bar animation toward the new total.
	/// </summary>
	private void displayPlayerProgress() {
		labelPlayerXpGain.gameObject.SetActive(false);

		int initialXp = GameState.me.xp;
		int initialLevel = GameState.me.level;
		
		// Example: with 1200 XP at level 5, if level 5 starts at 1000 and level 6 at 1500, the bar
		// range is 0–500, its value is 200, and the label reads "300 EXP".
		xpCap = Level.GetPlayerXpByLevel2(initialLevel + 1);
		xpNext = xpCap - initialXp;
		currentXpCap = Level.GetPlayerXpByLevel2(initialLevel);
		
		diffXpCap = xpCap - currentXpCap;
		diffFromCurrent = initialXp - currentXpCap;
		
		playerXpBar.minValue = 0;
		playerXpBar.maxValue = diffXpCap;
		playerXpBar.value = diffFromCurrent;
		
		labelPlayerLvl.text = initialLevel.ToString("00");
		labelPlayerNxtLvl.text = xpNext.ToString("N0") + " EXP";
		
		if (isWin) {
			// A player already at MAX_PLAYER_LEVEL gains no XP, and the gain label stays hidden.
			reachedLvlCap = GameState.me.level >= Level.MAX_PLAYER_LEVEL;
			if (!reachedLvlCap) {
				GameState.me.xp += playerXpGain;
				labelPlayerXpGain.gameObject.SetActive(true);
				labelPlayerXpGain.text = "+" + playerXpGain;
				
				// A level-up refills explore and PvP energy to their maximums when they are below
				// them, and resets both regeneration timers.
				newLevelPlayer = Level.GetPlayerLevelByXp2(GameState.me.xp);
				if (newLevelPlayer > GameState.me.level) {
					GameState.me.level = newLevelPlayer;
					
					if (GameState.me.energy < GameState.me.maxEnergy) {
						GameState.me.SetExploreEnergy(GameState.me.maxEnergy);
					}
					if (GameState.me.energyPvp < GameState.me.maxEnergyPvp) {
						GameState.me.SetPVPEnergy(GameState.me.maxEnergyPvp);
					}
					GameState.me.regenStarted = 0;
					GameState.me.regenStartedPvp = 0;
				}
			}
		}
		
		//kap user
		if (newLevelPlayer >= Level.MAX_PLAYER_LEVEL) {
			// At the maximum level, XP is clamped to that level's threshold, and the animation
			// adds only the difference from the starting XP instead of the full gain.
			int xpCapForMaxLevel = Level.GetPlayerXpByLevel2(newLevelPlayer);
			GameState.me.xp = xpCapForMaxLevel;
			toAddXp = xpCapForMaxLevel - initialXp;
		} else {
			toAddXp = playerXpGain;
		}
		
		// Runs on every fixed update while toAddXp is positive and stops when this component is
		// destroyed, moving the bar 5 XP per tick.
		Observable
			.EveryFixedUpdate()
			.Where (x => toAddXp > 0)
			.RepeatUntilDestroy(this)
			.Subscribe(x => {
			// Skips ticks once the label is gone, so a torn-down UI is not written to.
			if (labelPlayerNxtLvl == null) return;
			
			// The count moves in steps of 5, so a gain of 12 takes three ticks and advances the
			// displayed XP by 15.
			toAddXp -= 5;
			initialXp += 5;
			
			newLevelPlayer = Level.GetPlayerLevelByXp2(initialXp);
			// When the running XP crosses into the next level, the bar is rescaled to the new
			// level's range and the level label is advanced by one.
			if (newLevelPlayer > initialLevel) {
				initialLevel++;
				currentXpCap = Level.GetPlayerXpByLevel2(initialLevel);
				xpCap = Level.GetPlayerXpByLevel2(initialLevel + 1);
				
				diffXpCap = xpCap - currentXpCap;
				playerXpBar.maxValue = diffXpCap;
				
				labelPlayerLvl.text = initialLevel.ToString("00");
			}
			
			xpNext = xpCap - initialXp;
			diffFromCurrent = initialXp - currentXpCap;
			playerXpBar.value = diffFromCurrent;
			labelPlayerNxtLvl.text = xpNext.ToString("N0") + " EXP";
		});
		
		// Credits are shown and added only on a win with a positive gain; the " " bonus text here
		// is replaced later by displayRating.
		if (creditsGain > 0 && isWin) {
			icoCredits.gameObject.SetActive(true);
			
			labelCreditsGain.gameObject.SetActive(true);
			labelCreditsGainXtra.gameObject.SetActive(true);
			labelCreditsGainXtra.text = " ";
			labelCreditsGain.text = creditsGain.ToString("N0");
			GameState.me.credits += creditsGain;
		} else {
			labelCreditsGain.gameObject.SetActive(false);
			labelCreditsGainXtra.gameObject.SetActive(false);
			icoCredits.gameObject.SetActive(false);
		}
		
		// Mineral, unobtanium and infamy start hidden; processPvp shows mineral and infamy when
		// they were earned.
		icoMineral.gameObject.SetActive(false);
		labelMineralGain.gameObject.SetActive(false);
		
		labelUnobtaniumGain.gameObject.SetActive(false);
		icoUnobtanium.gameObject.SetActive(false);
		
		labelInfamyGain.gameObject.SetActive(false);
		icoInfamy.gameObject.SetActive(false);
	}
	
	public Sprite GRADE_ON, GRADE_OFF;
	public Sprite ICON_MINERAL, ICON_CREDITS;
	public Sprite rarityStarBronze, rarityStarSilver, rarityStarGold;
	
	/// <summary>
	/// Sets the three bonus badges on or off, shows only the star image for the rating on a win,
	/// and plays victory or defeat audio.
	/// </summary>
	private void displayRating()
	{
		specialFinishImage.sprite = isSpecial == false ? GRADE_OFF : GRADE_ON;
		noLossesImage.sprite = isNoDeath == false ? GRADE_OFF : GRADE_ON;
		unscathedImage.sprite = isUnscathed == false ? GRADE_OFF : GRADE_ON;
		
		foreach (Image img in ratings) {
			img.gameObject.SetActive(false);
		}

		if (isWin) {
			// The rating value is used directly as an index into ratings, so ratings needs at
			// least rating + 1 entries.
			Image currRating = ratings[rating];
			currRating.gameObject.SetActive(true);
			sprtVictory.gameObject.SetActive(true);
			sprtDefeat.gameObject.SetActive(false);

			AudioManager.current.stop_bgm();
			AudioManager.current.play_sfx("sfx_nash_fanfare");
			// Outside PvP, a win shows the credit bonus for its rating: 4 or more gives +100%, 3
			// gives +60%, 2 gives +30%, 1 gives +0%, and 0 or less shows nothing.
			if (CombatState.state != "pvp") {
				if (rating > 3) {
					labelCreditsGainXtra.text = "(+100%)";
				}
				else if (rating > 2) {
					labelCreditsGainXtra.text = "(+60%)";
				}
				else if (rating > 1) {
					labelCreditsGainXtra.text = "(+30%)";
				}
				else if (rating > 0) {
					labelCreditsGainXtra.text = "(+0%)";
				}
				else {
					labelCreditsGainXtra.text = string.Empty;
				}
			} else {
				labelCreditsGainXtra.text = string.Empty;
			}
		} else {
			sprtVictory.gameObject.SetActive(false);
			sprtDefeat.gameObject.SetActive(true);

			AudioManager.current.play_bgm("defeat", false);
		}
	}
	
	/// <summary>
	/// Sets every static label on the panel and on the loot panel from the General localization
	/// section.
	/// </summary>
	public void initUITranslations()
	{
		//buttons
		labelBattleReport.text = LocalizationPackage.Language.Get("BATTLE_REPORT", LocalizationSection.General);
		shareResultsButtonText.text = LocalizationPackage.Language.Get("SHARE_RESULTS", LocalizationSection.General);
		nextButtonText.text = LocalizationPackage.Language.Get("NEXT", LocalizationSection.General);
		
		lblHp.text = LocalizationPackage.Language.Get("HP", LocalizationSection.General);
		lblHp2.text = LocalizationPackage.Language.Get("HP", LocalizationSection.General);
		lbllevelTxt.text = LocalizationPackage.Language.Get("LEVEL", LocalizationSection.General);
		lblXpTxt.text = LocalizationPackage.Language.Get("EXP", LocalizationSection.General);
		lblRewardTxt.text = LocalizationPackage.Language.Get("REWARDS", LocalizationSection.General);
		lblToNextLevelTxt.text = LocalizationPackage.Language.Get("TO_NEXT_LEVEL", LocalizationSection.General);
		
		lblUnscathed.text = LocalizationPackage.Language.Get("UNSCATHED", LocalizationSection.General);
		lblNoLosses.text = LocalizationPackage.Language.Get("NO_LOSSES", LocalizationSection.General);
		lblSpecialFinish.text = LocalizationPackage.Language.Get("SPECIAL_FINISH", LocalizationSection.General);

		lootPanel.lootLevelLabel.text = LocalizationPackage.Language.Get("LV", LocalizationSection.General);
		lootPanel.lootUniqueHeader.text = LocalizationPackage.Language.Get("UNIQUE", LocalizationSection.General);
		lootPanel.lootSpecialHeader.text = LocalizationPackage.Language.Get("SPECIAL", LocalizationSection.General);
	}
	
	/// <summary>
	/// Hides every stat and special row so rows from earlier loot do not stay visible; displayLoot
	/// shows again only the rows it fills.
	/// </summary>
	private void ResetLootStatsPanel()
	{
		for (int i = 0; i < lootPanel.statsPanels.Length; i++) {
			GameObject statsPanel = lootPanel.statsPanels[i];
			statsPanel.gameObject.SetActive(false);
		}
		
		for (int i = 0; i < lootPanel.specialPanels.Length; i++) {
			GameObject specialPanel = lootPanel.specialPanels[i];
			specialPanel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows one reward in the loot panel. Resource loot takes priority over item loot; a missing
	/// Id gives 0, which means no item.
	/// </summary>
	private void displayLoot() {
		long lootId = theLoot != null && theLoot["Id"] != null ? theLoot["Id"].AsLong : 0;
		string currencyKey = resourceLoot != null && resourceLoot["Type"] != null ? resourceLoot["Type"].Value : string.Empty;
		int currencyVal = resourceLoot != null && resourceLoot["Qty"] != null ? resourceLoot["Qty"].AsInt : 0;
		
		// A currency reward adds its quantity to credits or minerals and shows a centred icon. An
		// unknown type returns before the panel is set up.
		if (currencyKey != string.Empty) {
			Sprite currSprt = null;
			switch (currencyKey)
			{
				case "Credit":
					currSprt = ICON_CREDITS;
					GameState.me.credits += currencyVal;
					lootPanel.lootDesc.text = "Stash of credits";
					break;
				case "Mineral":
					currSprt = ICON_MINERAL;
					GameState.me.mineral += currencyVal;
					lootPanel.lootDesc.text = "Stash of minerals";
					break;
				default:
					return;
			}
			
			lootPanel.lootImgSpriteRaw.enabled = false;
			lootPanel.lootImgSprite.enabled = true;
			lootPanel.lootImgSprite.sprite = currSprt;
			
			lootPanel.lootName.text = currencyVal + " " + currencyKey;
			
			ResetLootStatsPanel();
			
			lootPanel.lootLevelLabel.gameObject.SetActive(false);
			lootPanel.UniqueHeaderPanel.gameObject.SetActive(false);
			lootPanel.SpecialHeaderPanel.gameObject.SetActive(false);
			lootPanel.lootLevel.gameObject.SetActive(false);
			lootPanel.rarityContainer.gameObject.SetActive(false);
			lootPanel.lootUnique.gameObject.SetActive(false);

			lootPanel.lootImgBorder.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;
			lootPanel.lootImgSprite.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;
			lootPanel.lootImgSpriteRaw.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;

			return;
		}
		
		// An item reward is built from the JSON and stored in the inventory under its id,
		// replacing any entry with the same id.
		if (lootId > 0) {
			PlayerInventory loot = new PlayerInventory();
			loot.initInventory(theLoot);
			inventory[loot.id] = loot;
			
			lootPanel.lootImgSpriteRaw.enabled = true;
			lootPanel.lootImgSprite.enabled = false;
			StartCoroutine(Utils.SetTextureAssetBundle(loot.item.iconNameThumb, lootPanel.lootImgSpriteRaw, loot.item.textureType, true, false));
			
			lootPanel.lootName.text = loot.item.translatedName();
			lootPanel.lootDesc.text = loot.item.translatedDescription();
			
			ResetLootStatsPanel();
			
			//skills
			if (loot.item.type == 6) {
				lootPanel.lootLevelLabel.gameObject.SetActive(false);
				lootPanel.UniqueHeaderPanel.gameObject.SetActive(false);
				lootPanel.SpecialHeaderPanel.gameObject.SetActive(false);
				lootPanel.lootLevel.gameObject.SetActive(false);
				lootPanel.rarityContainer.gameObject.SetActive(false);
				lootPanel.lootUnique.gameObject.SetActive(false);
				
				lootPanel.lootImgBorder.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;
				lootPanel.lootImgSprite.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;
				lootPanel.lootImgSpriteRaw.gameObject.transform.position = lootPanel.lootImgPositionCentered.transform.position;
				
				return;
			}
			
			//equipment
			levelCap = Rarity.GetMaxLevel(loot.rarity);
			
			// Example: a level 3 item whose rarity cap is 20 shows "3/20".
			lootPanel.lootLevel.text = loot.level.ToString() + "/" + levelCap.ToString();
			
			Sprite rarityStar = rarityStarBronze;
			switch (Rarity.GetRaritySprite(loot.rarity))
			{
				case "bronze_star":
					rarityStar = rarityStarBronze;
					break;
				case "silver_star":
					rarityStar = rarityStarSilver;
					break;
				case "gold_star":
					rarityStar = rarityStarGold;
					break;
			}
			
			// One star image per rarity point is shown; rarity 2 shows the first two stars, all
			// using the sprite matched to the rarity.
			for (int i = 0; i < lootPanel.rarities.Length; i++) {
				Image star = lootPanel.rarities[i];
				star.sprite = rarityStar;
				star.gameObject.SetActive(i < loot.rarity);
			}
			
			int currIdx = 0;
			Dictionary<string, string> stats = loot.GetStats();
			// Stats whose value is "0" or empty are skipped, and stats beyond the number of stat
			// rows are not shown.
			foreach (KeyValuePair<string, string> kv in stats) {
				if (kv.Value == "0")
					continue;

				if (kv.Value == string.Empty)
					continue;

				if (currIdx >= lootPanel.statsPanels.Length)
					continue;

				GameObject statsPanel = lootPanel.statsPanels[currIdx];
				
				statsPanel.gameObject.SetActive(true);
				Text statsName = lootPanel.statsName[currIdx];
				Text statsValue = lootPanel.statsValue[currIdx];
				
				statsName.text = kv.Key.ToUpper();
				statsValue.text = kv.Value.ToString();
					
				currIdx++;
			}
			
			List<PlayerInventorySkill> skills = loot.skills;
			PlayerInventorySkill uniqueItem = null;
			List<PlayerInventorySkill> specials = new List<PlayerInventorySkill>();
			
			// A skill with isSpecial 2 is the unique one (the last such skill wins), and a skill
			// with 1 is added to the list of specials.
			for (int i = 0; i < skills.Count; i++) {
				PlayerInventorySkill skill = skills[i];
				if (skill.isSpecial == 2) {
					uniqueItem = skill;
				} else if (skill.isSpecial == 1) {
					specials.Add(skill);
				}
			}
			
			if (uniqueItem != null && uniqueItem.skill != null) {
				lootPanel.lootUnique.text = uniqueItem.skill.translatedDescription();
			} else {
				lootPanel.lootUnique.text = "-";
			}
			
			// Special skill i fills special panel i, so the panels must cover every special on the
			// item.
			for (int i = 0; i < specials.Count; i++) {
				PlayerInventorySkill special = specials[i];
				GameObject target = lootPanel.specialPanels[i];
				target.gameObject.SetActive(true);
				
				Text targetName = lootPanel.specialName[i];
				Text targetVal = lootPanel.specialValue[i];
				targetName.text = special.skill.translatedName() + "(" + special.level.ToString() + ")";
				targetVal.text = special.skill.translatedDescription();
			}

		} else {
			// When there is no currency and no item, the combat end state is set to LOOT.
			if (Combat2.current != null) {
				Combat2.combatEndState = COMBAT_END_STATE.LOOT;
			}
		}
	}
	
	/// <summary>
	/// Picks the ship whose main crew image fills the portrait and, on a win, gives crew XP, adding
	/// an icon to panelCrews for each crew member that levels up.
	/// </summary>
	private void displayCrew() {
		ShipCombat syncShip = null;
		bool tempLevelUp = false;
		foreach(ShipCombat sc in CombatState.leftChars) {
			if (syncShip == null) {
				syncShip = sc;
			} else if (syncShip.level < sc.level || (syncShip.mainCrew == null && sc.mainCrew != null)) {
				syncShip = sc;
			}
			
			if (isWin) {
				List<PlayerInventory> shipCrews = sc.shipCrews;
				for (int i = 0; i < shipCrews.Count; i++) {
					PlayerInventory invItem = shipCrews[i];
					// XP goes to the player's own inventory entry, not to the combat copy, and
					// crew not in the inventory are skipped.
					if (!inventory.ContainsKey(invItem.id))
						continue;
					
					PlayerInventory playerEq = inventory[invItem.id];
					
					levelCap = Rarity.GetMaxLevel(playerEq.rarity);
					// Crew already at the maximum level for their rarity gain no XP.
					reachedLvlCap = playerEq.level >= levelCap;
					if (!reachedLvlCap) {
						playerEq.xp += crewXpGain;
						newLevel = Utils.CheckLevelUp2(playerEq.level, playerEq.xp);
						if (newLevel > playerEq.level) {
							tempLevelUp = true;
							
							playerEq.level = newLevel;
							
							EquipmentItem item = new EquipmentItem();
							EquipmentItem newItem = item.Init(playerEq);
							
							// The level-up icon is made from a prefab, its tick, highlight and
							// long-press input are turned off, and it shows the new level.
							GameObject temp = Instantiate(prefabCrew) as GameObject;
							EquipmentNewGUIIcon cUnit = temp.GetComponent<EquipmentNewGUIIcon>();
							
							cUnit.equipmentItem = newItem;
							cUnit.SetRarityStars();
							cUnit.tickImage.SetActive(false);
							cUnit.hightlightImage.SetActive(false);
							cUnit.levelLabel.text = newLevel.ToString();
							StartCoroutine(Utils.SetTextureAssetBundle(newItem.inventory.item.iconNameThumb, cUnit.sprt, newItem.inventory.item.textureType, true, false));
							temp.SetActive(true);
							
							temp.transform.SetParent(panelCrews.transform, false);
							
							LongPressEventTrigger trigger = temp.GetComponent<LongPressEventTrigger>();
							if (trigger != null) {
								trigger.enabled = false;
							}
						}
					}
				}
			}
		}
		
		// The level-up marker is shown if any crew leveled up in this battle.
		spriteLvlUp.gameObject.SetActive(tempLevelUp);
		if (syncShip != null && syncShip.mainCrew != null) {
			StartCoroutine(Utils.SetTextureAssetBundle(syncShip.mainCrew.iconNameFull, sprtCrew, Utils.TextureType.Crew, true, false));
		} else {
			StartCoroutine(Utils.SetTextureAssetBundle("full_crew_none", sprtCrew, Utils.TextureType.Crew, true, false));
		}
	}
	
	/// <summary>
	/// On a PvP win, adds positive mineral and infamy gains to the player and shows them. The
	/// selected matchup is then cleared, which is why this runs after displaySummary.
	/// </summary>
	private void processPvp() {
		if (isWin) {
			if (mineralGain > 0) {
				icoMineral.gameObject.SetActive(true);
				labelMineralGain.gameObject.SetActive(true);
				labelMineralGain.text = mineralGain.ToString();
				GameState.me.mineral += mineralGain;
			}
			
			if (pvpGain > 0) {
				icoInfamy.gameObject.SetActive(true);
				labelInfamyGain.gameObject.SetActive(true);
				labelInfamyGain.text = pvpGain.ToString();
				GameState.me.pvpPoint += pvpGain;
			}
		} else {
			icoMineral.gameObject.SetActive(false);
			labelMineralGain.gameObject.SetActive(false);
		}
		CombatState.selectedMatchup = null;
	}
	
	/// <summary>
	/// Applies explore progress: counts the attempt, marks a first win, replaces stage visibility
	/// with the server's list, and adds newly unlocked stages and areas.
	/// </summary>
	private void processExplore() {
		if (CombatState.selectedStage != null) {
			CombatState.selectedStage.attempt++;
		}

		// Status 0 becomes 1 on the first win; other status values are left unchanged.
		if (isWin && CombatState.selectedStage.status == 0) {
			CombatState.selectedStage.status = 1;
		}

		//reset
		foreach(KeyValuePair<long, PlayerStage> kv in GameState.me.stages) {
			kv.Value.visible = false;
		}

		//assign new
		Dictionary<long, PlayerStage> stages = GameState.me.stages;

		// Ids not in the player's stages are logged and skipped; a missing Id becomes 0.
		foreach (JSONNode visibleStage in visibleStages) {
			long stageId = visibleStage != null && visibleStage["Id"] != null ? visibleStage["Id"].AsLong : 0;
			
			if (stages.ContainsKey(stageId)) {
				stages[stageId].visible = true;
			} else {
				Debug.Log("No Player Stage Key found in dictionary: " + stageId);
			}
		}

		//add new
		foreach (JSONNode newStage in newStages) {
			long stageId = newStage != null && newStage["Id"] != null ? newStage["Id"].AsLong : 0;
			if (stageId > 0) {
				PlayerStage currStage = new PlayerStage();
				currStage.id = stageId;
				currStage.userId = newStage["UserId"].AsLong;
				currStage.stageId = newStage["StageId"].AsInt;
				currStage.score = 0;
				currStage.attempt = 0;
				currStage.dailyLimit = newStage["DailyLimit"].AsInt;
				currStage.status = 0;
				currStage.completeTime = 0;
				
				Hashtable t = GameState.configs["Stage"] as Hashtable;
				currStage.stage = t[currStage.stageId] as Stage;
				
				stages.Add(stageId, currStage);
			}
		}

		// New areas are stored with the indexer, so an area that already exists is replaced
		// instead of throwing.
		foreach(JSONNode newArea in newAreas) {
			Dictionary<long, PlayerArea> areas = GameState.me.areas;

			long areaId = newArea != null && newArea["Id"] != null ? newArea["Id"].AsLong : 0;
			if (areaId > 0) {
				PlayerArea currArea = new PlayerArea();
				currArea.id = areaId;
				currArea.userId = newArea["UserId"].AsLong;
				currArea.areaId = newArea["AreaId"].AsInt;
				currArea.unlockLevel = 0;
				currArea.clearCount = 0;
				currArea.totalCount = 0;
				
				Hashtable t = GameState.configs["Area"] as Hashtable;
				currArea.area = t[currArea.areaId] as Area;
				areas[areaId] = currArea;
			}
		}
	}
}
