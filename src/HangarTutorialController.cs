/*
 * Runs a scripted hangar tutorial as a numbered sequence of steps. StartHangarTutorial builds
 * fixed sample inventory items from JSON, resets the panels and runs step 0. Each call to
 * updateTutorialProgress increments hangarTutorialProgress and runs processTutorial for the new
 * step. A step shows icons, points a shared arrow panel at a button and adds click listeners.
 * Those handlers clear their own button's listeners, switch panels, fill detail labels through
 * displayEquipInfo and GetStats, and then either advance the step or start a dialogue
 * conversation. The powerup steps animate a fixed 375 XP upgrade, and step 18 hands
 * FINISH_HANGAR_GUIDE to TutorialController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

public class HangarTutorialController : MonoBehaviour
{
	public GameObject basePanel;
	public GameObject tutorialPanel;
	public GameObject equipmentPanel;
	public GameObject inventoryPanel;
	public GameObject powerupButton;

	public Button clickAreaWeap1;
	public Button clickAreaWeap2;
	public Button clickAreaWeap3;
	public Button clickAreaEngine;
	public Button clickAreaArmor;
	public Button clickAreaShield;
	public Button clickAreaCrew;

	public Button inventoryPanelCloseBtn;
	public Button powerupPanelOpenBtn;
	public Button powerupPanelCloseBtn;
	public Button powerupResultPanelCloseBtn;
	public Button clickAreaPowerupFodder;
	public Button clickAreaPowerupFodder2;
	public Button clickAreaPowerupFodder3;
	public Button clickAreaPowerupButton;

	public GameObject tutorialArrowPanel;
	public GameObject spaceCannonIcon;
	public GameObject gaussAutoannonIcon;
	public GameObject spaceTorpedoIcon;
	public Button spaceTorpedoIconClickArea;
	public GameObject terasteelPlatingIcon;
	public Button terasteelPlatingIconClickArea;
	public GameObject kineticShellIcon;
	public GameObject kineticShell2Icon;
	public Button kineticShellIconClickArea;
	public GameObject fluxEngineIcon;
	public Button fluxEngineIconClickArea;
	public GameObject scannerProbeIcon;
	public Button scannerProbeIconClickArea;

	public GameObject spaceCannonIconEquipped;
	public GameObject gaussAutoannonIconEquipped;
	public GameObject spaceTorpedoIconEquipped;
	public GameObject terasteelPlatingIconEquipped;
	public GameObject kineticShellIconEquipped;
	public GameObject fluxEngineIconEquipped;
	public GameObject scannerProbeIconEquipped;

	public GameObject powerupFodderIcon;
	public GameObject powerupFodderIcon2;
	public GameObject powerupFodderIcon3;

	public GameObject powerupSelectedFodderIcon;
	public GameObject powerupSelectedFodderIcon2;
	public GameObject powerupSelectedFodderIcon3;
	public Text inventoryHeaderText;
	public Text inventoryPanelPowerUpButtonText;
	public Text powerupBackButtonLabel;

	public GameObject crewDetailsPanel;
	public Text crewDetailsHeaderText;
	public Text crewDetailsLevelText;
	public Text crewDetailsExpLabel;
	public Text crewDetailsEXPText;
	public Slider crewDetailsEXPSlider;
	public Text crewDetailsStatsText;
	public Text crewDetailsDescriptionText;
	public Text crewDetailsSpecialLabel;
	public RawImage crewDetailsAvatarImage;
	public Animator crewDetailsDialogueAnimator;
	public GameObject crewDetailsRarityPanel;
	public GameObject crewDetailsDialoguePanel;
	public Text crewDetailsDialogueLabel;
	public CrewSkillIcon[] crewDetailsSkillIcons;

	public GameObject itemDetailsPanel;
	public Text itemDetailsHeaderText;
	public Text itemDetailsLevelText;
	public Text itemDetailsExpLabel;
	public Text itemDetailsEXPText;
	public Slider itemDetailsEXPSlider;
	public Text itemDetailsStatsText;
	public Text itemDetailsDescriptionText;
	public Text itemDetailsSpecialLabel;
	public UnityEngine.UI.RawImage itemDetailsIconImage;
	public GameObject itemDetailsRarityPanel;

	public Text WeaponsLabel;
	public Text PartsLabel;
	public Text CaptainLabel;

	/// <summary>
	/// Sample items shown in the tutorial; they stay null until StartHangarTutorial parses them, so
	/// displayEquipInfo, GetStats and ShowEnhanceEngineStats rely on that call having run first.
	/// </summary>
	PlayerInventory spaceTorpedo;
	PlayerInventory terasteelPlating;
	PlayerInventory kineticShell;
	/// <summary>
	/// Each Old/new pair is built from identical JSON except Level, 1 for the Old copy and 2 for
	/// the other, so the powerup screens can show the engine before the upgrade (fluxEngineOld in
	/// powerupTutorialPart2) and after it (fluxEngine in powerupTutorialPart5).
	/// </summary>
	PlayerInventory kineticShellOld;
	PlayerInventory fluxEngine;
	PlayerInventory fluxEngineOld;
	PlayerInventory scannerProbe;

	public GameObject powerupPanel;
	public GameObject powerupMainPanel;
	public Text itemNameLabel;
	public Text itemStatsLabel;
	public Text itemBuffedStatsLabel;
	public Text itemCostLabel;
	public Text itemCreditsFeeLabel;
	public Text itemMineralFeeLabel;

	public GameObject upgradeItemPanel;
	public GameObject upgradeItemIconPanel;
	public PowerupIcon upgradeItemIcon;
	public GameObject selectedComponentsHolder;
	public Button enhanceButton;
	public Text enhanceButtonText;
	public GameObject enhanceItemPrefab;
	public GameObject sceneObjects;

	public GameObject resultsPanel;
	public GameObject resultsBGPanelCanvas;
	public Text resultsLevelText;
	public Slider resultsXPSlider;
	public GameObject resultsRarityPanel;
	public RawImage resultsItemRawImage;
	public GameObject resultsItemIconHolderPanel;
	public ParticleSystem enhanceAnimBurst;
	public GameObject animBGFX;
	public GameObject shipEnhanceResultHolder;
	public Text inventoryPanelTitleLabel;

	/// <summary>
	/// Index of the current step in processTutorial, reset to 0 by StartHangarTutorial; values 0
	/// through 18 have cases, and any other value runs nothing.
	/// </summary>
	int hangarTutorialProgress = 0;

	/// <summary>
	/// When true and trackedObject is not null, Update moves the arrow over that object every
	/// frame; TrackGameObject sets and clears both fields together.
	/// </summary>
	bool isArrowTrackingObject = false;
	GameObject trackedObject;

	/// <summary>
	/// Horizontal bounds for the tracked arrow: Update clamps its x between these two objects' x
	/// positions, so both must be assigned whenever tracking is on.
	/// </summary>
	public GameObject ScrollStart;
	public GameObject ScrollEnd;
	// Use this for initialization
	void Start ()
	{
		// Keeps the arrow hidden until a step positions it.
		ShowTutorialArrow(false);
	}

	/// <summary>
	/// Moves the arrow panel to a world position and shows it. isFlipped mirrors it vertically
	/// through a Y scale of -1, as step 17 does for the powerup close button, and every other call
	/// resets the scale to 1 so an earlier flip does not carry over. Returns without doing anything
	/// when no arrow panel is assigned.
	/// </summary>
	public void positionTutorialArrow(Vector3 position, bool isFlipped = false)
	{
		if(tutorialArrowPanel == null)
		{	
			return;
		}

		tutorialArrowPanel.transform.position = position;

		if(isFlipped)
		{
			tutorialArrowPanel.transform.localScale = new Vector3(1, -1, 1);
		}
		else
		{
			tutorialArrowPanel.transform.localScale = new Vector3(1, 1, 1);
		}

		ShowTutorialArrow(true);
	}

	/// <summary>
	/// Used right after the inventory panel is switched on: it reads the target's position only
	/// after the current frame has completed, the frame in which the panel was activated, and then
	/// shows the arrow there.
	/// </summary>
	IEnumerator positionTutorialArrowEndFrame(GameObject go)
	{
		yield return new WaitForEndOfFrame();
		tutorialArrowPanel.transform.position = go.transform.position;
		ShowTutorialArrow(true);
	}

	/// <summary>
	/// The one place that toggles arrow visibility; like positionTutorialArrow, it does nothing
	/// when no arrow panel is assigned.
	/// </summary>
	private void ShowTutorialArrow(bool flg)
	{
		if(tutorialArrowPanel == null)
		{	
			return;
		}	
		tutorialArrowPanel.gameObject.SetActive(flg);
	}

	/// <summary>
	/// Follows trackedObject each frame, keeping its y and z but clamping x into the
	/// ScrollStart..ScrollEnd range. For example, with bounds at x -5 and 5, an object at x 8 puts
	/// the arrow at x 5 and one at x -7 puts it at -5. positionTutorialArrow re-shows the arrow
	/// each frame and resets any flip.
	/// </summary>
	void Update()
	{
		if(isArrowTrackingObject && trackedObject != null)
		{
			float xPos = trackedObject.transform.position.x < ScrollStart.transform.position.x ? ScrollStart.transform.position.x : trackedObject.transform.position.x;
			xPos = xPos > ScrollEnd.transform.position.x ? ScrollEnd.transform.position.x : xPos;
			positionTutorialArrow(new Vector3(xPos, trackedObject.transform.position.y, trackedObject.transform.position.z));
		}
	}

	/// <summary>
	/// Starts or stops arrow tracking. Null stops tracking and hides the arrow at once; a non-null
	/// object takes effect from the next Update.
	/// </summary>
	public void TrackGameObject(GameObject go)
	{
		if(go == null)
		{
			isArrowTrackingObject = false;
			trackedObject = null;
			ShowTutorialArrow(false);
			return;
		}
		isArrowTrackingObject = true;
		trackedObject = go;
	}

	/************************Hangar Tutorial*******************************/
	public void StartHangarTutorial()
	{
		// The label block sits in a try, so an unassigned label logs a warning instead of stopping
		// the tutorial. Any assignments after the failing one in the block are skipped.
		try
		{
			WeaponsLabel.text = LocalizationPackage.Language.Get("WEAPONS_TO_UPPER", "Game Terms", "WEAPONS");
			PartsLabel.text = LocalizationPackage.Language.Get("PARTS_TO_UPPER", "Game Terms", "PARTS");
			CaptainLabel.text = LocalizationPackage.Language.Get("CAPTAIN_TO_UPPER", "Game Terms", "CAPTAIN");

			crewDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");
			itemDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");

			crewDetailsSpecialLabel.text = LocalizationPackage.Language.Get("CREW_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
			itemDetailsSpecialLabel.text = LocalizationPackage.Language.Get("SPECIAL", "General", "SPECIAL");

			inventoryPanelPowerUpButtonText.text = LocalizationPackage.Language.Get("POWER_UP", "General", "POWER UP");
			enhanceButtonText.text = LocalizationPackage.Language.Get("POWER_UP", "General", "POWER UP");

			inventoryPanelTitleLabel.text = LocalizationPackage.Language.Get("SELECT_COMPONENTS", "General", "SELECT COMPONENTS");

			powerupBackButtonLabel.text = LocalizationPackage.Language.Get("BACK", "General", "BACK");
		}
		catch (System.Exception e)
		{
			Debug.LogWarning(e);
		}

		// Each sample item is a new PlayerInventory filled from a fixed JSON record. ItemType is 1
		// for spaceTorpedo, 2 for terasteelPlating, 3 for the kineticShell pair, 4 for the
		// fluxEngine pair and 5 for scannerProbe, and GetStats filters stats by that type. Only
		// the scannerProbe record carries a Skills array.
		spaceTorpedo = new PlayerInventory();
		spaceTorpedo.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":3,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));
		terasteelPlating = new PlayerInventory();
		terasteelPlating.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));
		kineticShell = new PlayerInventory();
		kineticShell.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":1}"));
		kineticShellOld = new PlayerInventory();
		kineticShellOld.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));
		fluxEngine = new PlayerInventory();
		fluxEngine.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":1}"));
		fluxEngineOld = new PlayerInventory();
		fluxEngineOld.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));
		scannerProbe = new PlayerInventory();
		scannerProbe.initInventory(SimpleJSON.JSON.Parse("{\"Id\":100,\"UserId\":0,\"ShipId\":0,\"ItemId\":16,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":100,\"SkillId\":105,\"SkillLevel\":1,\"IsSpecial\":false}]}"));

		// Starts from the equipment view with every selectable inventory icon hidden; later steps
		// turn single icons back on as they are reached.
		hideAllEquipIcons();
		basePanel.SetActive(false);
		equipmentPanel.SetActive(true);
		inventoryPanel.SetActive(false);
		powerupPanel.SetActive(false);
		tutorialPanel.SetActive(true);
		// The reset lets a second call to StartHangarTutorial replay the tutorial from the first
		// step.
		hangarTutorialProgress = 0;
		processTutorial();
	}

	/// <summary>
	/// Within this class it is called when the inventory close button is pressed after an item is
	/// picked or the powerup is done, and after each powerup fodder pick.
	/// </summary>
	public void updateTutorialProgress()
	{
		hangarTutorialProgress++;
		processTutorial();
	}

	/// <summary>
	/// Odd steps 1 to 9 show an item icon, wire a slot button to open the inventory and aim the
	/// arrow at it. The even step after each one marks the item equipped, hides the arrow and
	/// starts a conversation. Steps 11 to 17 walk through one engine powerup, and step 18 ends the
	/// tutorial. Because listeners are added on every visit, each handler clears its button's
	/// listeners when it runs, so a second click does nothing until a later step wires that button
	/// again.
	/// </summary>
	void processTutorial()
	{
		Utils.DebugLog("processTutorial: " + hangarTutorialProgress);

		switch(hangarTutorialProgress)
		{
		case 0:
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial1");
			break;
		case 1:
			spaceTorpedoIcon.SetActive(true);
			// The slot click opens the inventory and makes the torpedo icon selectable. The chain
			// then runs through selectEquipIconHandler and clickInventoryPanelCloseBtn, and that
			// last handler advances to step 2.
			clickAreaWeap3.onClick.AddListener(() =>
				{
					openInventoryPanelHandler(clickAreaWeap3, spaceTorpedoIcon);
				}
			);
			// A separate listener on the icon's click area that only starts this conversation.
			showTutorialDialogueOnClick(spaceTorpedoIconClickArea, "HangarTutorial2");
			positionTutorialArrow(clickAreaWeap3.transform.position);
			inventoryHeaderText.text = LocalizationPackage.Language.Get("WEAPON", "Game Terms", "Weapon");
			break;
		case 2:
			spaceTorpedoIcon.SetActive(false);
			spaceTorpedoIconEquipped.SetActive(true);
			ShowTutorialArrow(false);
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial9");
			break;
		case 3:
			terasteelPlatingIcon.SetActive(true);
			clickAreaArmor.onClick.AddListener(() =>
				{
					openInventoryPanelHandler(clickAreaArmor, terasteelPlatingIcon);
				}
			);
			showTutorialDialogueOnClick(terasteelPlatingIconClickArea, "HangarTutorial3");
			positionTutorialArrow(clickAreaArmor.transform.position);
			inventoryHeaderText.text = LocalizationPackage.Language.Get("ARMOR", "Game Terms", "Armor");
			break;
		case 4:
			terasteelPlatingIcon.SetActive(false);
			terasteelPlatingIconEquipped.SetActive(true);
			ShowTutorialArrow(false);
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial4");
			break;
		case 5:
			kineticShell2Icon.SetActive(true);
			kineticShellIcon.SetActive(true);

			// Step 5 shows both shield icons and fills the detail panel from kineticShell2Icon. It
			// then replaces the detail image with the texture of the equipped shield icon, if that
			// icon has a RawImage.
			displayEquipInfo(kineticShell2Icon);
			RawImage ri = kineticShellIconEquipped.GetComponentInChildren<RawImage>();
			if(ri != null)
			{
				itemDetailsIconImage.texture = ri.texture;
			}
			clickAreaShield.onClick.AddListener(() =>
				{	
					openInventoryPanelHandler(clickAreaShield, kineticShellIcon);
				}
			);
			showTutorialDialogueOnClick(kineticShellIconClickArea, "HangarTutorial5");
			positionTutorialArrow(clickAreaShield.transform.position);
			inventoryHeaderText.text = LocalizationPackage.Language.Get("SHIELD", "Game Terms", "Shield");
			break;
		case 6:
			kineticShell2Icon.SetActive(false);
			kineticShellIcon.SetActive(false);
			kineticShellIconEquipped.SetActive(true);
			ShowTutorialArrow(false);
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial6");
			break;
		case 7:
			fluxEngineIcon.SetActive(true);
			clickAreaEngine.onClick.AddListener(() =>
				{	
					openInventoryPanelHandler(clickAreaEngine, fluxEngineIcon);
				}
			);
			showTutorialDialogueOnClick(fluxEngineIconClickArea, "HangarTutorial7");
			positionTutorialArrow(clickAreaEngine.transform.position);
			inventoryHeaderText.text = LocalizationPackage.Language.Get("ENGINE", "Game Terms", "Engine");
			break;
		case 8:
			fluxEngineIcon.SetActive(false);
			fluxEngineIconEquipped.SetActive(true);
			ShowTutorialArrow(false);
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial8");
			break;
		case 9:
			scannerProbeIcon.SetActive(true);
			clickAreaCrew.onClick.AddListener(() =>
				{
					openInventoryPanelHandler(clickAreaCrew, scannerProbeIcon);
				}
			);
			positionTutorialArrow(clickAreaCrew.transform.position);
			inventoryHeaderText.text = LocalizationPackage.Language.Get("CREW", "Game Terms", "Crew");
			break;
		case 10:
			scannerProbeIconEquipped.SetActive(true);
			scannerProbeIcon.SetActive(false);
			ShowTutorialArrow(false);
			DialogueManager.StopConversation();
			DialogueManager.StartConversation("HangarTutorial10");
			break;

		/***********************powerup***********************/
		case 11:
			// clickAreaEngine was wired and cleared in step 7. This step gives it a new handler
			// for the powerup flow plus a conversation listener, and powerupTutorialPart1 clears
			// both for later clicks.
			clickAreaEngine.onClick.AddListener(() =>
				{
					powerupTutorialPart1(clickAreaEngine);
				});
			showTutorialDialogueOnClick(clickAreaEngine, "HangarTutorial11");
			positionTutorialArrow(clickAreaEngine.transform.position);
			break;
		case 12:
			positionTutorialArrow(powerupButton.transform.position);
			showTutorialDialogueOnClick(powerupPanelOpenBtn, "HangarTutorial12");
			powerupPanelOpenBtn.onClick.AddListener(()=>
				{
					powerupTutorialPart2(powerupPanelOpenBtn);
				}
			);
			break;
		case 13:
			// Steps 13 to 15 each wait for one fodder slot. Each passes its count of 1, 2 or 3 to
			// onPowerupFodderClick, which advances to the next step itself.
			positionTutorialArrow(clickAreaPowerupFodder.transform.position);
			clickAreaPowerupFodder.onClick.AddListener(() =>
				{
					powerupTutorialPart3(clickAreaPowerupFodder, powerupFodderIcon, powerupSelectedFodderIcon, 1);
				}
			);
			break;
		case 14:
			positionTutorialArrow(clickAreaPowerupFodder2.transform.position);
			clickAreaPowerupFodder2.onClick.AddListener(() =>
				{
					powerupTutorialPart3(clickAreaPowerupFodder2, powerupFodderIcon2, powerupSelectedFodderIcon2, 2);
				}
			);
			break;
		case 15:
			positionTutorialArrow(clickAreaPowerupFodder3.transform.position);
			clickAreaPowerupFodder3.onClick.AddListener(() =>
				{
					powerupTutorialPart3(clickAreaPowerupFodder3, powerupFodderIcon3, powerupSelectedFodderIcon3, 3);
				}
			);
			break;
		case 16:
			// The powerup button runs powerupTutorialPart4, which plays the result animation and
			// wires the result panel's close button.
			positionTutorialArrow(clickAreaPowerupButton.transform.position);
			clickAreaPowerupButton.onClick.AddListener(() =>
				{
					powerupTutorialPart4(clickAreaPowerupButton);
				}
			);
			break;
		case 17:
			powerupPanelCloseBtn.onClick.AddListener(() =>
				{
					powerupTutorialPart6(powerupPanelCloseBtn);
				}
			);
			// Flipped arrow for the close button. powerupTutorialPart6 then returns to the
			// inventory and wires the inventory close button, whose handler advances to step 18.
			positionTutorialArrow(powerupPanelCloseBtn.transform.position, true);
			break;
		case 18:
			EndHangarTutorial();
			break;
		}
	}

	/***********************hangarPart1***********************/
	void openInventoryPanelHandler(Button button, GameObject tutorialArrowTarget = null)
	{
		// Shared handler for equipment slot clicks in steps 1 to 9. The click sound plays even
		// when the button is null. It removes every runtime listener from the slot so the
		// inventory opens only once per step, swaps the equipment panel for the inventory, makes
		// the target icon selectable and aims the arrow at it once the frame ends.
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();
		inventoryPanel.SetActive(true);
		equipmentPanel.SetActive(false);
		if(tutorialArrowTarget != null)
		{
			addEquipIconHandler(tutorialArrowTarget);
			StartCoroutine(positionTutorialArrowEndFrame(tutorialArrowTarget));
		}
	}

	/// <summary>
	/// Removes only its own method-group listener from the close button and leaves any others, so a
	/// later close click does not advance again unless a step re-adds it. It then returns to the
	/// equipment view, hides both detail panels and advances one step.
	/// </summary>
	void clickInventoryPanelCloseBtn()
	{
		inventoryPanelCloseBtn.onClick.RemoveListener(clickInventoryPanelCloseBtn);

		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);
		inventoryPanel.SetActive(false);
		equipmentPanel.SetActive(true);
		itemDetailsPanel.SetActive(false);
		crewDetailsPanel.SetActive(false);
		updateTutorialProgress();
	}


	/***********************hangarPart11***********************/
	void powerupTutorialPart1(Button button)
	{
		// Step 11 handler: reopens the inventory on the engine and reveals the powerup button that
		// step 12 points at. The tick, highlight and detail fill are skipped when fluxEngineIcon
		// has no EquipmentNewGUIIcon child.
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();

		inventoryPanel.SetActive(true);
		equipmentPanel.SetActive(false);
		inventoryHeaderText.text = LocalizationPackage.Language.Get("ENGINE", "Game Terms", "Engine");
		fluxEngineIcon.SetActive(true);
		EquipmentNewGUIIcon equipmentNewGUIIconScript = fluxEngineIcon.GetComponentInChildren<EquipmentNewGUIIcon>();
		if(equipmentNewGUIIconScript != null)
		{
			equipmentNewGUIIconScript.tickImage.SetActive(true);
			equipmentNewGUIIconScript.hightlightImage.SetActive(true);
			displayEquipInfo(fluxEngineIcon);
		}
		powerupButton.SetActive(true);
		ShowTutorialArrow(false);
	}

	void powerupTutorialPart2(Button button)
	{
		// Opens the powerup panel for the pre-upgrade engine at 0 EXP and hides the equipment
		// panel, the inventory panel and the scene objects.
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();

		ShowEnhanceEngineStats(fluxEngineOld, 0);
		// The leading newline puts the value on the second line, the same line as the EXP row that
		// ShowEnhanceEngineStats writes into itemStatsLabel.
		string itemBuffedStatsLabelString = "\n+ 0";
		itemBuffedStatsLabel.text = itemBuffedStatsLabelString;
		equipmentPanel.SetActive(false);
		inventoryPanel.SetActive(false);
		powerupPanel.SetActive(true);
		sceneObjects.SetActive(false);
		ShowTutorialArrow(false);
	}

	/// <summary>
	/// Handler for one fodder slot; cnt is the number of slots picked so far, 1 to 3 in this
	/// tutorial.
	/// </summary>
	void powerupTutorialPart3(Button button, GameObject powerupFodderIcon, GameObject powerupSelectedFodderIcon, int cnt = 0)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_select_item", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();
		onPowerupFodderClick(powerupFodderIcon, powerupSelectedFodderIcon, cnt);
	}

	void powerupTutorialPart4(Button button)
	{
		// Step 16 handler: hides the arrow, starts the result display and wires the result close
		// button to powerupTutorialPart5.
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();
		ShowTutorialArrow(false);
		DisplayUpgradeResult();
		powerupResultPanelCloseBtn.onClick.AddListener(() =>
			{
				powerupTutorialPart5(powerupResultPanelCloseBtn);
			});
	}

	void powerupTutorialPart5(Button button)
	{
		// Resets the powerup screen to show the upgraded engine: stats from fluxEngine with 375
		// EXP, level text 2/20, and a detail slider fixed at 75 of 500, which matches the 15.00%
		// text (75 / 500 = 0.15). It hides all fodder icons, the result panel and its effects,
		// brings back the main panel and starts the next conversation. It does not change the
		// step.
		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();
		ShowEnhanceEngineStats(fluxEngine, 375);

		string itemBuffedStatsLabelString = "\n+ 0";
		itemBuffedStatsLabel.text = itemBuffedStatsLabelString;
		itemDetailsLevelText.text = "2/20";
		itemDetailsEXPText.text = "15.00%";
		itemDetailsEXPSlider.maxValue = 500;
		itemDetailsEXPSlider.value = 75;

		itemDetailsStatsText.text = GetStats(fluxEngine);

		if(upgradeItemIcon != null)
		{
			upgradeItemIcon.levelLabel.text = "2";
		}

		powerupFodderIcon.SetActive(false);
		powerupFodderIcon2.SetActive(false);
		powerupFodderIcon3.SetActive(false);

		powerupSelectedFodderIcon.SetActive(false);
		powerupSelectedFodderIcon2.SetActive(false);
		powerupSelectedFodderIcon3.SetActive(false);

		powerupMainPanel.SetActive(true);
		resultsPanel.SetActive(false);
		resultsBGPanelCanvas.SetActive(false);
		animBGFX.SetActive(false);
		enhanceAnimBurst.gameObject.SetActive(false);

		DialogueManager.StopConversation();
		DialogueManager.StartConversation("HangarTutorial13");
	}

	void powerupTutorialPart6(Button button)
	{
		// Step 17 handler: leaves the powerup panel for the inventory with the scene objects back
		// on, then wires the inventory close button and points the arrow at it. That close click
		// advances to step 18.
		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);

		if(button == null)
		{
			return;
		}

		button.onClick.RemoveAllListeners();

		powerupPanel.SetActive(false);
		inventoryPanel.SetActive(true);
		sceneObjects.SetActive(true);

		inventoryPanelCloseBtn.onClick.AddListener(clickInventoryPanelCloseBtn);
		positionTutorialArrow(inventoryPanelCloseBtn.transform.position);
	}

	/// <summary>
	/// Marks a fodder slot as picked and previews the gain at 125 XP per picked slot: cnt 1 shows
	/// "+ 125" and cnt 2 shows "+ 250". From cnt 3 on it fills every row: "+ 1" level, "+ 375" EXP,
	/// "+ 2" power, an empty evade row and "+ 2" speed. That is the same 375 XP that UpdateXPBar
	/// animates. Then it advances one step.
	/// </summary>
	void onPowerupFodderClick(GameObject powerupFodderIcon, GameObject powerupSelectedFodderIcon, int cnt = 0)
	{	
		PowerupIcon pif = powerupFodderIcon.GetComponentInChildren<PowerupIcon>();
		if(pif != null)
		{
			pif.hightlightImage.SetActive(true);
		}

		powerupSelectedFodderIcon.SetActive(true);
		int buffXPGain = 125 * cnt;
		string itemBuffedStatsLabelString = string.Empty;

		if(cnt >= 3)
		{
			itemBuffedStatsLabelString = "+ 1";
			itemBuffedStatsLabelString += "\n+ " + buffXPGain;
			itemBuffedStatsLabelString += "\n+ 2";
			itemBuffedStatsLabelString += "\n\n+ 2";
		}
		else
		{
			itemBuffedStatsLabelString = "\n+ " + buffXPGain;
		}

		itemBuffedStatsLabel.text = itemBuffedStatsLabelString;

		updateTutorialProgress();
	}


	/// <summary>
	/// Swaps the powerup main panel for the result screen, hides the resources panel, starts the
	/// burst and background effects and animates the XP bar from level 1 with 0 XP.
	/// </summary>
	void DisplayUpgradeResult()
	{
		powerupMainPanel.SetActive(false);
		ResourcesPanel.current.Hide();
		resultsPanel.SetActive(true);
		resultsBGPanelCanvas.SetActive(true);
		enhanceAnimBurst.gameObject.SetActive(true);
		enhanceAnimBurst.Play();
		animBGFX.SetActive(true);

		resultsLevelText.text = "Level 1";

		resultsRarityPanel.SetActive(false);
		resultsItemIconHolderPanel.SetActive(true);

		AudioManager.current.play_sfx("sfx_charge", false);

		StartCoroutine(UpdateXPBar(1, 0, 1));
	}

	/// <summary>
	/// Fills the result XP bar over about three seconds with a fixed 375 XP. Each frame, addedXP is
	/// 375 times elapsed/3 s, for example 188 at 1.5 s, and the bar shows total XP minus the
	/// current level's threshold from Level.GetXpByLevel2. The Slider clamps its value to maxValue,
	/// so reaching maxValue means a threshold was passed. The level is then recomputed from total
	/// XP, the range is rebuilt and the bar restarts. The loop stops at 375 XP, or at level 20 with
	/// the bar full.
	/// </summary>
	IEnumerator UpdateXPBar(int oldLevel, int oldXP, int itemRarity)
	{
		resultsXPSlider.gameObject.SetActive(true);

		float animTime = 3f;
		float elapsedTime = 0f;
		int addedXP = 0;
		int enhanceXP = 375;

		int displayXP = oldXP;
		int displayLevel = oldLevel;

		int maxLevel = 20;

		int xpNextLevel = Level.GetXpByLevel2(displayLevel + 1);
		int xpCurrentLevel = Level.GetXpByLevel2(displayLevel);

		resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;

		// Clamped at 0 in case oldXP is below the current level's threshold.
		float xpBarValue = oldXP - xpCurrentLevel;
		resultsXPSlider.value = xpBarValue < 0 ? 0 : xpBarValue;

		resultsLevelText.text = "Level " + displayLevel;

		while(addedXP < enhanceXP && displayLevel <= maxLevel)
		{
			elapsedTime += Time.deltaTime;
			addedXP = Mathf.RoundToInt(enhanceXP * (elapsedTime / animTime));

			displayXP = oldXP + addedXP;

			xpBarValue = displayXP - xpCurrentLevel;
			resultsXPSlider.value = xpBarValue < 0 ? 0 : xpBarValue;

			if(resultsXPSlider.value >= resultsXPSlider.maxValue)
			{
				displayLevel = Level.GetLevelByXp2(oldXP + addedXP);
				xpNextLevel = Level.GetXpByLevel2(displayLevel + 1);
				xpCurrentLevel = Level.GetXpByLevel2(displayLevel);

				resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;

				if(displayLevel >= maxLevel)
				{
					resultsXPSlider.value = resultsXPSlider.maxValue;
					displayLevel = maxLevel;
					break;
				}
				else
				{
					// Set to 0 here; the next frame recomputes the value from total XP, so any XP
					// past the threshold shows up then.
					resultsXPSlider.value = 0;
					resultsLevelText.text = "Level " + displayLevel;
				}
			}
			yield return null;
		}
		resultsLevelText.text = "Level " + displayLevel;
		yield return null;
	}

	/// <summary>
	/// Makes an inventory icon selectable by hooking the first Button that GetComponentInChildren
	/// finds under it to selectEquipIconHandler. Does nothing for a null icon or one without a
	/// Button.
	/// </summary>
	void addEquipIconHandler(GameObject equipIcon)
	{
		if(equipIcon == null)
		{
			return;
		}
		Button equipRealIcon = equipIcon.GetComponentInChildren<Button>();

		if(equipRealIcon != null)
		{
			equipRealIcon.onClick.AddListener(() =>
				{	
					selectEquipIconHandler(equipIcon);
				}
			);
		}
	}

	/// <summary>
	/// Picks an icon during steps 1 to 9. It ticks and highlights the icon and shows its details,
	/// then clears its Button's listeners so it can be picked only once. It then wires the
	/// inventory close button and points the arrow at it. Picking the object named "Shield" also
	/// unticks kineticShell2Icon, which step 5 shows next to it.
	/// </summary>
	void selectEquipIconHandler(GameObject equipIcon)
	{
		if(equipIcon == null)
		{
			return;
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		EquipmentNewGUIIcon equipmentNewGUIIconScript = equipIcon.GetComponentInChildren<EquipmentNewGUIIcon>();
		if(equipmentNewGUIIconScript != null)
		{
			equipmentNewGUIIconScript.tickImage.SetActive(true);
			equipmentNewGUIIconScript.hightlightImage.SetActive(true);
			displayEquipInfo(equipIcon);
		}
		if(equipIcon.name == "Shield")
		{
			equipmentNewGUIIconScript = kineticShell2Icon.GetComponentInChildren<EquipmentNewGUIIcon>();
			if(equipmentNewGUIIconScript != null)
			{
				equipmentNewGUIIconScript.tickImage.SetActive(false);
				equipmentNewGUIIconScript.hightlightImage.SetActive(false);
			}
		}

		Button equipRealIcon = equipIcon.GetComponentInChildren<Button>();
		if(equipRealIcon != null)
		{
			equipRealIcon.onClick.RemoveAllListeners();
		}

		inventoryPanelCloseBtn.onClick.AddListener(clickInventoryPanelCloseBtn);
		positionTutorialArrow(inventoryPanelCloseBtn.transform.position);
	}

	/// <summary>
	/// Adds a listener that stops any running conversation and starts the named one; the closure
	/// captures the title, and a null button is ignored.
	/// </summary>
	void showTutorialDialogueOnClick(Button clickArea, string tutorialTitle)
	{
		if(clickArea != null)
		{
			clickArea.onClick.AddListener(delegate
				{
					DialogueManager.StopConversation();
					DialogueManager.StartConversation(tutorialTitle);
				});
		}
	}

	/*************************************************************/
	void displayEquipInfo(GameObject equipIcon)
	{
		// Fills the item or crew detail panel based on the icon's GameObject name. Weap1 and Weap2
		// use fixed text, the other item names use the sample PlayerInventory objects, and
		// "Engine" shows the pre-upgrade engine. A name that matches no case hides both panels and
		// ends the tutorial.
		if(equipIcon == null)
		{
			return;
		}

		// itemDetailsIconImage belongs to the item panel, so the crew case leaves it unchanged.
		if(equipIcon.name != "Crew")
		{
			RawImage ri = equipIcon.GetComponentInChildren<RawImage>();
			if(ri != null)
			{
				itemDetailsIconImage.texture = ri.texture;
			}
		}

		switch(equipIcon.name)
		{
		case "Weap1":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = "Space Cannon";
			itemDetailsLevelText.text = "1/20";
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = "Power Cost: 3\n" + 
				"Physical Damage: 825\n" + 
				"Accuracy: 90%\n" + 
				"Speed: -10";
			itemDetailsDescriptionText.text = "Power Req - 10";
			break;

		case "Weap2":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = "Gauss Autocannon";
			itemDetailsLevelText.text = "1/20";
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = "Power Cost: 12\n" + 
				"Physical Damage: 720\n" + 
				"Accuracy: 85%";
			itemDetailsDescriptionText.text = "Power Req - 5";
			break;

		case "Weap3":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = spaceTorpedo.item.translatedName();
			itemDetailsLevelText.text = spaceTorpedo.level + "/" + Rarity.GetMaxLevel(spaceTorpedo.rarity);
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = GetStats(spaceTorpedo);
			itemDetailsDescriptionText.text = spaceTorpedo.item.translatedDescription();
			break;

		case "Armor":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = terasteelPlating.item.translatedName();
			itemDetailsLevelText.text = terasteelPlating.level + "/" + Rarity.GetMaxLevel(terasteelPlating.rarity);
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = GetStats(terasteelPlating);
			itemDetailsDescriptionText.text = terasteelPlating.item.translatedDescription();
			break;

		case "Shield":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = kineticShell.item.translatedName();
			itemDetailsLevelText.text = kineticShell.level + "/" + Rarity.GetMaxLevel(kineticShell.rarity);
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = GetStats(kineticShell);
			itemDetailsDescriptionText.text = kineticShell.item.translatedDescription();
			break;

		case "ShieldOld":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = kineticShellOld.item.translatedName();
			itemDetailsLevelText.text = kineticShellOld.level + "/" + Rarity.GetMaxLevel(kineticShellOld.rarity);
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = GetStats(kineticShellOld);
			itemDetailsDescriptionText.text = kineticShellOld.item.translatedDescription();
			break;

		case "Engine":
			itemDetailsPanel.SetActive(true);
			itemDetailsHeaderText.text = fluxEngineOld.item.translatedName();
			itemDetailsLevelText.text = fluxEngineOld.level + "/" + Rarity.GetMaxLevel(fluxEngineOld.rarity);
			itemDetailsEXPText.text = string.Empty;
			itemDetailsStatsText.text = GetStats(fluxEngineOld);
			itemDetailsDescriptionText.text = fluxEngineOld.item.translatedDescription();
			break;

		case "Crew":
			crewDetailsPanel.SetActive(true);
			Crew crew = scannerProbe.item as Crew;
			crewDetailsHeaderText.text = crew.translatedName();
			crewDetailsDescriptionText.text = crew.translatedDescription();
			crewDetailsLevelText.text = scannerProbe.level + "/" + Rarity.GetMaxLevel(scannerProbe.rarity);
			crewDetailsEXPText.text = string.Empty;

			// Crew stats are listed unfiltered, unlike GetStats, which drops some stats by item
			// type.
			Dictionary<string, string> c = scannerProbe.GetStats();
			string statsString = string.Empty;
			foreach(KeyValuePair<string, string> kvp in c)
			{
				string statName = Utils.translatedItemStatName(kvp.Key);
				statsString += statName + ": " + kvp.Value + "\n";
			}
			crewDetailsStatsText.text = statsString;
			break;

		default:
			itemDetailsPanel.SetActive(false);
			crewDetailsPanel.SetActive(false);
			EndHangarTutorial();
			break;
		}
	}

	/// <summary>
	/// Hides only the selectable inventory icons; the equipped icons keep whatever state they
	/// already have.
	/// </summary>
	void hideAllEquipIcons()
	{
		spaceCannonIcon.SetActive(false);
		gaussAutoannonIcon.SetActive(false);
		spaceTorpedoIcon.SetActive(false);
		terasteelPlatingIcon.SetActive(false);
		kineticShellIcon.SetActive(false);
		kineticShell2Icon.SetActive(false);
		fluxEngineIcon.SetActive(false);
		scannerProbeIcon.SetActive(false);
	}

	/************************Start Finish Game*******************************/
	public void EndHangarTutorial()
	{
		// Restores the base panel, hides the tutorial and the arrow, and reports
		// FINISH_HANGAR_GUIDE to TutorialController. This also runs when displayEquipInfo gets an
		// icon name it does not recognize.
		basePanel.SetActive(true);
		tutorialPanel.SetActive(false);
		ShowTutorialArrow(false);
		TutorialController.UpdateTutorialProgress((int)TutorialStates.FINISH_HANGAR_GUIDE);
	}

	/// <summary>
	/// Builds one "name: value" line per stat with translated names, each ending in a newline, and
	/// skips stats by ItemType. Types 2 and 4 drop Shield and Recovery, type 3 drops Armor and
	/// Resist, and all other types keep every stat. An empty stats dictionary gives an empty
	/// string.
	/// </summary>
	string GetStats(PlayerInventory p)
	{
		Dictionary<string, string> c = p.GetStats();
		string statsString = string.Empty;
		foreach(KeyValuePair<string, string> kvp in c)
		{
			switch(p.itemType)
			{
			case 2:
				if(kvp.Key == "Shield" || kvp.Key == "Recovery")
				{
					// This continue moves on to the next stat in the foreach rather than only
					// leaving the switch.
					continue;
				}
				break;
			case 3:
				if(kvp.Key == "Armor" || kvp.Key == "Resist")
				{
					continue;
				}
				break;
			case 4:
				if(kvp.Key == "Shield" || kvp.Key == "Recovery")
				{
					continue;
				}
				break;
			}
			string statName = Utils.translatedItemStatName(kvp.Key);
			statsString += statName + ": " + kvp.Value + "\n";
		}
		return statsString;
	}

	/// <summary>
	/// Fills the powerup panel's name and stats labels. It writes level over max level and the
	/// passed EXP value, takes Power from the three-argument GetStats overload, and takes Evasion
	/// and Speed from the default one. A missing key leaves its out value null, which concatenates
	/// as an empty value.
	/// </summary>
	void ShowEnhanceEngineStats(PlayerInventory p, int xp)
	{
		Dictionary<string, string> c = p.GetStats();
		Dictionary<string, string> statsOrigin = p.GetStats(0, 0, false);

		string origPower = string.Empty;
		string evasion = string.Empty;
		string speed = string.Empty;

		statsOrigin.TryGetValue("Power", out origPower);
		c.TryGetValue("Evasion", out evasion);
		c.TryGetValue("Speed", out speed);

		itemNameLabel.text = p.item.translatedName();

		string statsString = string.Empty;
		statsString = LocalizationPackage.Language.Get("LV", "General", "Lv") + " " + p.level + " / " + Rarity.GetMaxLevel(p.rarity) + "\n";
		statsString += LocalizationPackage.Language.Get("EXP", "General", "EXP") + ": " + xp + "\n";
		statsString += LocalizationPackage.Language.Get("POWER", "Game Terms", "Power") + ": " + origPower + "\n";
		statsString += LocalizationPackage.Language.Get("EVADE", "Game Terms", "Evade") + ": " + evasion + "\n";
		statsString += LocalizationPackage.Language.Get("SPEED", "Game Terms", "Speed") + ": " + speed + "\n";

		itemStatsLabel.text = statsString;
	}
}
