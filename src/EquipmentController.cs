/*
 * Drives the hangar screen, where the player browses ships, fits items and crew to an owned ship,
 * unlocks ships and ship skins, and picks a leader and a flagship. Startup builds the ship list
 * (PopulateShips), wraps cached player inventory in EquipmentItem objects (InitInventory) and
 * renders the selected ship (SetShipDetails), which recomputes combined item stats into invstats
 * through CombineInventoryStats. Equipping changes only local EquipmentItem state and sets
 * equimentsChanged. SaveEquipment later posts the loadout, and on success, or when nothing
 * changed, ProcessChangeShip runs the action queued in saveEquipmentCallBack, such as switching
 * ship or leaving the scene. Server calls are BgServer posts whose result handlers parse JSON and
 * update GameState.me and the UI. Shared selection fields (selectedShipId, selectedPlayerShipId,
 * selectedItemHolderId, displayedShipSkin) link the methods, so most handlers read these fields
 * instead of taking arguments.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;
using UniRx;
using PixelCrushers.DialogueSystem;


public partial class EquipmentController : MonoBehaviour {    
    public const int MAX_INVENTORY_ITEMS_PER_PAGE = 16;
	public const int TEXTURE_POOL_SIZE = 20;

    /// <summary>
    /// Item types that InitInventory keeps. Only membership is tested, so the order of entries has
    /// no effect. Type 5 is handled as crew elsewhere in this class, and type 1 feeds the averaged
    /// accuracy in CombineInventoryStats.
    /// </summary>
    private int[] ITEM_TYPES = new int[]{2, 4, 3, 1, 5};
	
	/// <summary>
	/// Set in Awake to the latest instance. SaveProfileResult and the SetLeader error path test it
	/// for null before touching UI after a server reply.
	/// </summary>
	public static EquipmentController current;
	
	public GameObject spaceSceneHolder;
	public GameObject shipModelHolder;
	public GameObject[] mainCanvases;	
	
	/// <summary>
	/// Action deferred until the equipment save finishes. ProcessChangeShip reads it after
	/// SaveResult succeeds, or straight away when nothing changed. OpenInventoryUpgrade has no case
	/// there, so it falls to the default branch and does nothing. Exit is pinned to 10, and the
	/// other members take 0 through 6.
	/// </summary>
	public enum SaveEquipmentCallBack{
		Null,
		SelectDifferentShip,
		OpenShipUpgrade,
		OpenItemUpgrade,
		OpenCrewUpgrade,
		OpenInventoryUpgrade,
		OpenCrewEvolve,        
		Exit = 10
	}
	
	public Color redColor;
	public Color greenColor;
	
	/// <summary>
	/// Id of the player's own ship instance, which is the key into GameState.me.ships. It is 0 when
	/// no owned instance is selected, for example while a catalogue ship the player lacks is shown.
	/// </summary>
	public long selectedPlayerShipId;	
	/// <summary>
	/// Catalogue Ship id, which is the key into shipyardShips. It differs from
	/// selectedPlayerShipId, which names the player's copy of that ship.
	/// </summary>
	public long selectedShipId;	
	public GameObject currentLoadedShipModel;
	/// <summary>
	/// Ship last rendered by SetShipDetails. The skin methods read its base texture names and its
	/// skin list.
	/// </summary>
	Ship selectedShip;
	/// <summary>
	/// Index of the selected ship in shipyardShipsOrdered. It is also the suffix of the icon name
	/// that GetShipIcon looks up.
	/// </summary>
	public int selectedShipCounter;
	/// <summary>
	/// Target list index stored by SelectNextShip and applied by ProcessChangeShip once any pending
	/// save completes.
	/// </summary>
	public int selectedNextShipIndex;
	/// <summary>
	/// Set by EquipItem and cleared by SaveResult. While it is false, SaveEquipment skips the
	/// server call and runs the queued callback directly.
	/// </summary>
	public bool equimentsChanged;		
	public SaveEquipmentCallBack saveEquipmentCallBack;
	
	/// <summary>
	/// Slot position within its item type, 1-based as passed to ShowInventoryPanel, matched against
	/// EquipmentItem.itemOrder.
	/// </summary>
	public int selectedItemOrder;
	/// <summary>
	/// Index into equipContainers for the slot being edited, derived from type and order in
	/// ShowInventoryPanel.
	/// </summary>
	public int selectedItemHolderId;
	public int selectedItemType;
	/// <summary>
	/// Inventory id of the item aimed at for power-up. SetSlot redraws rarity stars for it, and
	/// ProcessChangeShip passes it to the enhance panel.
	/// </summary>
	public long selectedPowerupId;
	
	public GameObject equipmentPanel;
	
	
	public Sprite[] shipsClassIconsLibrary;
	public Button backButton;
	public Button upgradeShipButton;	
	public Button customizeShipButton;
	public Button setFlagshipButton;
	public GameObject currentFlagshipButton;
	public Text txtSetFlagshipButton;
	public Text txtFlagshipButton;
	public GameObject shipCostCreditsPanel;
	public GameObject shipCostMineralPanel;
	public GameObject shipCostUnobtainiumPanel;
	public GameObject shipLockedReasonPanel;
	public Text shipCostCreditsText;
	public Text shipCostMineralText;
	public Text shipCostUnobtainiumText;
	public Text shipLockedReasonText;
	public Button unlockShipButton;
	public Button useShipSkinButton;
	public Button unlockShipSkinButton;

	public GameObject shipSkinPanel;
	/// <summary>
	/// Key in GameState.me.shipSkins of the owned skin record being previewed. A value of 0 stands
	/// for the default look, and UseShipSkin sends it as is to clear a skin.
	/// </summary>
	private long displayedPlayerShipSkinId;
	/// <summary>
	/// Carousel position. 0 is the default look, and 1 to skinList.Count are the ship's skins in
	/// dictionary enumeration order.
	/// </summary>
	private int selectedPlayerShipSkinIndex;
	/// <summary>
	/// Skin currently applied to the model. An empty ShipSkin marks the base textures, and the
	/// texture swap code reads its body and weapon names as the names to replace.
	/// </summary>
	public ShipSkin displayedShipSkin;
	public GameObject shipSkinCostCreditsPanel;
	public GameObject shipSkinCostMineralPanel;
	public GameObject shipSkinCostUnobtainiumPanel;
	public Text shipSkinCostText;
	public Text shipSkinCostCreditsText;
	public Text shipSkinCostMineralText;
	public Text shipSkinCostUnobtainiumText;
	public Text shipSkinNumberText;
	
	/// <summary>
	/// Base textures captured from the model's materials in UpdateShip3DModel. ResetShipSkin puts
	/// them back when returning to the default look.
	/// </summary>
	private Texture selectedShipBaseTextureBody;
	private Texture selectedShipBaseTextureWeapon;
	
	public Text hpLabel;
	public Text hpText;	
	public Text physicalDamageLabel;
	public Text physicalDamageText;
	public Text energyDamageLabel;
	public Text energyDamageText;
	public Text explosiveDamageLabel;
	public Text explosiveDamageText;
	public Text accuracyAndCritLabel;
	public Text accuracyAndCritText;
	public Text armorLabel;
	public Text armorText;
	public Text armorDamageReductionText;
	public Text resistLabel;
	public Text resistText;
	public Text resistDamageReductionText;
	public Text shieldLabel;
	public Text shieldText;
	public Text speedLabel;
	public Text speedText;
	public Text speedDelayText;
	public Text evadeLabel;
	public Text evadeText;
	public Text powerLabel;
	public Text powerText;
	public Slider powerSliderBar;
	public Image powerSliderFillImage;
	public Text specialNameLabel;
	public Text specialNameText;
	public Text specialDescriptionText;
	public RawImage specialRawImage;	
	
	//Inventory
	public Image inventoryPanel;
	public CanvasGroup inventoryPanelCanvasGroup;
	public Text inventoryHeaderText;
	
	
	public GameObject iconsScrollPanel;
	public GameObject equipmentNewGUIIconPrefab;
	
	
	
	public Text shipTypeText;
	public Text shipNameText;
	
	public GameObject[] equipContainers;
	
	
	public Button inventoryPanelSetAsLeaderButton;
	public Button inventoryPanelPowerUpButton;	
	public Button inventoryPanelArmamentButton;	
	
	//rarity star
	public Sprite rarityStarBronze;
	public Sprite rarityStarSilver;
	public Sprite rarityStarGold;
	
	//Crew items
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
	
	//Inventory Items
	public GameObject itemDetailsPanel;
	public Text itemDetailsHeaderText;
	public Text itemDetailsLevelText;
	public Text itemDetailsExpLabel;
	public Text itemDetailsEXPText;
	public Slider itemDetailsEXPSlider;
	public Text itemDetailsStatsText;
	public Text itemDetailsDescriptionText;
	public Text itemDetailsSpecialLabel;
	public RawImage itemDetailsIconImage;
	public GameObject itemDetailsRarityPanel;	
	
	//Ship Icon
	public GameObject shipsIconContainerPanel;	
	/// <summary>
	/// Each for-sale catalogue ship keyed by Ship id, with its ownership flag and its icon
	/// references.
	/// </summary>
	private Dictionary<long, HangarShip> shipyardShips;
	/// <summary>
	/// The same HangarShip objects in display order. Icon GameObjects are named by their index in
	/// this list.
	/// </summary>
	private List<HangarShip> shipyardShipsOrdered;	
	public GameObject shipIconPrefab;
	private HangarShip currentSelectedShipyardShip;
	
	/// <summary>
	/// One icon per inventory id, kept across repopulation so that SetSlot reuses an icon instead
	/// of instantiating a new one.
	/// </summary>
	private Dictionary<long, EquipmentNewGUIIcon> inventoryIconsList;	
	
	public GameObject unlockShipPanel;
	public GameObject pnlEquipIcons;
	public Text WeaponsLabel;
	public Text PartsLabel;
	public Text CaptainLabel;
	
	public Text txtUnlockShipSkinButton;
	public Text txtUnlockShipSkinBackButton;
	public Text txtInventorySort;
	public Text txtUseShipSkinButton;
	
	public Button sortLevelButton;
	public Button sortRarityButton;
	public Text txtSortLevelButton;
	public Text txtSortRarityButton;	
	/// <summary>
	/// Sort mode remembered across calls. SortInventory overwrites it only when passed something
	/// other than None.
	/// </summary>
	private ItemSort.Type sortType = ItemSort.Type.Level;

	// Tutorial
	public HangarTutorialController tutorialController;
    public DialogueDatabase tutorialEn;
    public DialogueDatabase tutorialZhtw;

	/// <summary>
	/// Equippable inventory wrapped per inventory id. It holds the unsaved equip state (isEquipped,
	/// shipId, itemOrder, holderId) until SaveResult copies it back into each PlayerInventory.
	/// </summary>
	private Dictionary<long, EquipmentItem> equipmentItems;
	
	/// <summary>
	/// Filtered and sorted view rebuilt by PopulateInventory. Its order is the on-screen icon
	/// order.
	/// </summary>
	private List<EquipmentItem> equipmentItemsOrdered;
	/// <summary>
	/// Item stat totals for the selected ship, rebuilt by CombineInventoryStats.
	/// GetSelectedShipUsedPower and SaveEquipment read it, so it must have been computed for the
	/// ship now selected.
	/// </summary>
	private Dictionary<string, float> invstats = new Dictionary<string, float>();
	/// <summary>
	/// Scratch list of passive skill effects gathered while CombineInventoryStats runs, cleared at
	/// the start of each run.
	/// </summary>
	private List<SkillEffect> effectStats = new List<SkillEffect>();
	
	private int currentInventoryPage;

    private Dictionary<string, Texture2D> iconTexturePool;

    /// <summary>
    /// Allocates the ship and icon collections here rather than in Start, so they exist before
    /// other code reaches the controller through current. It also resets the scene loader progress,
    /// hides the skin panel and reports the hangar view to analytics.
    /// </summary>
    void Awake(){
		current = this;
		shipyardShips = new Dictionary<long, HangarShip>();
		shipyardShipsOrdered = new List<HangarShip>();
		inventoryIconsList = new Dictionary<long, EquipmentNewGUIIcon>();
		SceneLoaderController.Init();
		SceneLoaderController.ShowLoaderProgress(0.0f, false);
		if(shipSkinPanel != null)
		{
			shipSkinPanel.SetActive(false);
		}

        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Hangar");

	}
    /// <summary>
    /// Starts icon preloading as a coroutine and fills the static labels with translated text.
    /// </summary>
    void Start()
    {
        StartCoroutine(PreloadIcons());
        UpdateUITranslations();
    }

    /// <summary>
    /// Order matters here. PopulateShips sets selectedShipId and selectedPlayerShipId,
    /// InitInventory fills equipmentItems, and only then can SetCurrentShipDetails combine stats
    /// and PopulateInventory(true) filter items. The inventory CanvasGroup is deactivated first, so
    /// PopulateInventory builds the filtered list without generating icons.
    /// </summary>
    void PostPreloadInit()
    {
        equipmentPanel.SetActive(true);
        StartCoroutine(Utils.GetSpaceSceneAssetBundle("SpaceScene_MainMenu", spaceSceneHolder, new Vector3(0f, 66f, 0f)));
        DeactivateInventoryPanel();

        // A fresh hangar visit starts with nothing queued and nothing to save.
        saveEquipmentCallBack = SaveEquipmentCallBack.Null;
        equimentsChanged = false;
        AudioManager.current.play_bgm("zero_gravity3", true);

        PopulateShips();
        InitInventory();
        SetCurrentShipDetails();
        PopulateInventory(true);
      
		

		// Tutorial step 2 starts the hangar walkthrough. Steps 4 and 5 below handle the prompt to
		// unlock the tutorial ship.
		if(tutorialController != null && GameState.me.tutorial == 2)
		{
			tutorialController.StartHangarTutorial();
		}
		
        // Display TutorialController unlock prompts if applicable
        switch (GameState.me.tutorial)
		{
			// Step 4 advances to 5 only once the player has enough credits for the tutorial ship.
			// Otherwise nothing happens on this visit.
			case 4:
				if (GameState.me.credits >= TutorialController.UNLOCK_SHIP1_CREDIT)
				{
		            TutorialController.StartConversation("AwaitingPlayerToUnlockShip1");
					TutorialController.UpdateTutorialProgress(5);
				}
				break;
			// At step 5 the tutorial arrow follows the tutorial ship's icon. GetShipIcon returns
			// null if that ship is not in the list, and then nothing is tracked.
			case 5:
			    GameObject ship1Icon = GetShipIcon(TutorialController.UNLOCK_SHIP1_ID);
				if (ship1Icon != null) {
                    tutorialController.TrackGameObject(ship1Icon);
                }
				break;
            default:
                break;
        }
    }

	/// <summary>
	/// Plays the dialogue fade only while the panel is visible. ShowSelectedItemDetails hides that
	/// panel for crew with no dialogue text.
	/// </summary>
	public void ShowCrewDialogue(){
		if(crewDetailsDialoguePanel.activeInHierarchy){
			crewDetailsDialogueAnimator.SetTrigger("FadeIn");
		}
	}

	
    /// <summary>
    /// Maps the slot to an equipContainers index. Type 1 starts at 0, types 2 to 5 start at 3, 4, 5
    /// and 6, and itemOrder minus 1 is added, so type 1 order 2 gives 1 and type 3 order 1 gives 4.
    /// Any other type leaves holder 0. The method then opens the inventory filtered to that type
    /// and scrolls to the item now in the slot, or clears the details panel if the slot is empty.
    /// </summary>
    public void ShowInventoryPanel(int equipType = 0, int itemOrder = 0)
    {
		selectedItemHolderId = 0;
		switch(equipType){
		case 1:
			selectedItemHolderId = (itemOrder-1);
			break;
		case 2:
			selectedItemHolderId = 3 + (itemOrder-1);
			break;
		case 3:
			selectedItemHolderId = 4 + (itemOrder-1);
			break;
		case 4:
			selectedItemHolderId = 5 + (itemOrder-1);
			break;
		case 5:
			selectedItemHolderId = 6 + (itemOrder-1);
			break;
		
		}
		
		selectedItemOrder = itemOrder;
		selectedItemType = equipType;
		
		crewDetailsPanel.SetActive(false);
		itemDetailsPanel.SetActive(false);
		
		
		equipmentPanel.SetActive(false);
		inventoryPanel.gameObject.SetActive(true);
        // The CanvasGroup must be interactable before PopulateInventory runs, because
        // PopulateInventory builds icons only in that state.
        ActivateInventoryPanel();

        PopulateInventory(false);

        // i counts listed items of this type that have an icon. scrollTo records the count reached
        // at the item in the slot, so it is a 1-based position.
        float i = 0;
        float scrollTo = 0;
        EquipmentItem selectedItem = null;

        for (int j = 0; j < equipmentItemsOrdered.Count; j++)
        {
            EquipmentItem ei = equipmentItemsOrdered[j];            

            // Items without an icon were never laid out, so they are left out of both counts.
            if (ei.iconNew == null)
            {
                continue;
            }

            if (ei.iconNew.inventory.itemType == equipType)
            {
                i++;
            }

            if (ei.holderId == selectedItemHolderId && ei.shipId == selectedPlayerShipId)
            {
                scrollTo = i;
                selectedItem = ei;
            }
        }

        if (selectedItem == null)
        {
            ClearSelectedItemDetails();
            return;
        }

        ScrollRect scroll = this.iconsScrollPanel.transform.parent.GetComponent<ScrollRect>();

        // Converts the position to a normalized scroll value where 1 is the top. With 10 items and
        // the slotted one third, 3/10 is 0.3 and the view goes to 0.7. The canvases are updated
        // first so the content size includes the icons just activated.
        float pos = scrollTo/i;
        pos = 1 - pos;
        Canvas.ForceUpdateCanvases();
        scroll.verticalNormalizedPosition = pos;
    }

    /// <summary>
    /// Shows the panel through its CanvasGroup instead of toggling the GameObject, so pooled icons
    /// stay alive. PopulateInventory reads interactable and Update reads alpha as the panel's
    /// visible state.
    /// </summary>
    public void ActivateInventoryPanel()
    {
        inventoryPanelCanvasGroup.alpha = 1;
        inventoryPanelCanvasGroup.blocksRaycasts = true;
        inventoryPanelCanvasGroup.interactable = true;
    }

    public void CloseInventoryPanelButtonClick()
    {
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		
		HideInventoryPanel();
	}

    /// <summary>
    /// Hides the inventory through its CanvasGroup and brings back the equipment view underneath.
    /// </summary>
    public void HideInventoryPanel()
    {
        DeactivateInventoryPanel();

        equipmentPanel.SetActive(true);
    }

    private void DeactivateInventoryPanel()
    {
        inventoryPanelCanvasGroup.alpha = 0;
        inventoryPanelCanvasGroup.blocksRaycasts = false;
        inventoryPanelCanvasGroup.interactable = false;
    }


	/// <summary>
	/// Escape closes the topmost hangar layer. An open power-up result or power-up panel closes
	/// first, then the inventory panel, and nothing happens while a message, details, shop or
	/// purchase popup is open. With none of those open, it goes back to the main menu, which saves
	/// first. Keys are ignored outside the fleet_manage scene.
	/// </summary>
	void Update(){
		if(Application.loadedLevelName != "fleet_manage")
		{
			return;
		}
		if(Input.GetKeyUp(KeyCode.Escape))
		{
            if (PowerupController.current && PowerupController.current.powerupPanel.activeInHierarchy)
            {
                if (PowerupController.current.resultsPanel.activeInHierarchy)
                {
                    PowerupController.current.ClosePowerupResultButtonClick();
                }
                else if (PowerupController.current.powerupMainPanel.activeInHierarchy)
                {
                    PowerupController.current.ClosePowerupPanelButtonClick();
                }
                return;
            }
			// An alpha of 0 means the panel was hidden through its CanvasGroup, even though its
			// GameObject is still active.
			if(inventoryPanel.gameObject.activeInHierarchy && inventoryPanelCanvasGroup.alpha != 0)
			{
				CloseInventoryPanelButtonClick();
				return;
			}
			if(MessageControllerNew.isActive || DetailsController.isActive || ShopPopupController.isActive || PurchaseController.isActive)
			{
				return;
			}
			BackToMainMenuButtonClick();
		}
	}

	/// <summary>
	/// Fills the panels for a catalogue ship the player does not own. It shows either the ship's
	/// resource costs, in red where the player is short, or its lock reason with an unlock button
	/// that CanUnlockShip may still enable. The stats show the ship's base values, with damage and
	/// shield as dashes because no items apply.
	/// </summary>
	void SetLockedShipDetails(){
		Ship ship = shipyardShips[selectedShipId].ship;

		pnlEquipIcons.SetActive(false);
		unlockShipPanel.SetActive(true);
		
		
		// For a ship unlocked with resources, the resource bar is shown so the player can compare
		// balances with each cost row.
		if(ship.isLocked == false){
			ResourcesPanel.current.Show();
			shipLockedReasonPanel.SetActive(false);
			
			
			if(ship.credits >0){
				shipCostCreditsPanel.SetActive(true);
				shipCostCreditsText.text = string.Format("{0:n0}", ship.credits);
				
				
				if(GameState.me.credits >= ship.credits){
					shipCostCreditsText.color = Color.white;
				}else{
					shipCostCreditsText.color = redColor;
				}
			}else{
				shipCostCreditsPanel.SetActive(false);
			}
			
			if(ship.mineral >0){
				shipCostMineralPanel.SetActive(true);
				shipCostMineralText.text = string.Format("{0:n0}", ship.mineral);
				
				if(GameState.me.mineral >= ship.mineral){
					shipCostMineralText.color = Color.white;
				}else{
					shipCostMineralText.color = redColor;
				}
			}else{
				shipCostMineralPanel.SetActive(false);
			}
			
			if(ship.unobtainium >0){
				shipCostUnobtainiumPanel.SetActive(true);
				shipCostUnobtainiumText.text = string.Format("{0:n0}", ship.unobtainium);
				
				if(GameState.me.unobtanium >= ship.unobtainium){
					shipCostUnobtainiumText.color = Color.white;
				}else{
					shipCostUnobtainiumText.color = redColor;
				}
			}else{
				shipCostUnobtainiumPanel.SetActive(false);
			}

			unlockShipButton.interactable = true;
			unlockShipButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("UNLOCK", "General", "UNLOCK");

			ColorBlock colorblock = unlockShipButton.colors;
			colorblock.normalColor = Color.white;
			unlockShipButton.colors = colorblock;
			
			
		}else{
			ResourcesPanel.current.Hide();
			
			shipCostCreditsPanel.SetActive(false);
			shipCostMineralPanel.SetActive(false);
			shipCostUnobtainiumPanel.SetActive(false);
			
			
			shipLockedReasonPanel.SetActive(true);
			unlockShipButton.interactable = false;
			shipLockedReasonText.text = ship.lockReason;
			unlockShipButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("LOCKED", "General", "LOCKED");
			
			ColorBlock colorblock = unlockShipButton.colors;
			colorblock.normalColor = Color.grey;
			unlockShipButton.colors = colorblock;
			
			// A locked ship can still pass CanUnlockShip's locked-ship rules. In that case the
			// button is re-enabled and the reason text replaced.
			if(CanUnlockShip())
			{
				unlockShipButton.interactable = true;
				colorblock.normalColor = Color.white;
				unlockShipButton.colors = colorblock;
				
				unlockShipButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("UNLOCK", "General", "UNLOCK");
				
				shipLockedReasonText.text = string.Format(LocalizationPackage.Language.Get("PURCHASE_X_TO_UNLOCK", "General", "PURCHASE_X_TO_UNLOCK"), ship.unlockUnobtainium, LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + " (" + LocalizationPackage.Language.Get("UNLOCKED", "General") + ")";
				// For ship id 8 on a device whose model matches the pattern given to IsDeviceType,
				// a different localized message replaces the purchase text.
				if(ship.id == 8 && IsDeviceType("samsung"))
				{
					shipLockedReasonText.text = LocalizationPackage.Language.Get("FREE_FOR_SAMSUNG", "General") + "!";
				}
			}
			else if (ship.unlockUnobtainium > 0 && GameState.me.currencyPremiumPurchased < ship.unlockUnobtainium)
			{
				// Remaining premium currency to purchase. With unlockUnobtainium 500 and 200
				// already purchased, the text shows 300 to go.
				int amountNeeded = ship.unlockUnobtainium - GameState.me.currencyPremiumPurchased;
		
				shipLockedReasonText.text = string.Format(LocalizationPackage.Language.Get("PURCHASE_X_TO_UNLOCK", "General", "PURCHASE_X_TO_UNLOCK"), ship.unlockUnobtainium, LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + " (" + string.Format(LocalizationPackage.Language.Get("X_TO_GO", "General"), amountNeeded) + ")";
			}
		}
		
		
		ShipClass shipClass = ship.shipClass;
		if(shipClass == null)
		{
			shipTypeText.text = "Unknown";
		}else{
			shipTypeText.text = shipClass.translatedName();
		}
		
		shipNameText.text = ship.translatedName();
		
		hpText.text = string.Format("{0:n0}", ship.baseHp);
		physicalDamageText.text = "-";
		energyDamageText.text = "-";
		explosiveDamageText.text = "-";
		accuracyAndCritText.text = "- / " + string.Format("{0:#0.##}", ship.baseCritical*100) + "%";
		armorText.text = string.Format("{0:#0.##}", ship.baseArmor);
		
		//% change in damage taken
		string dmg = LocalizationPackage.Language.Get("DMG", "Game Terms", "dmg");
		// Converts the damage multiplier into a signed change. A multiplier of 0.8 gives -0.2,
		// printed as -20% by the positive;negative;zero format. A multiplier of exactly 1 gives 0,
		// and the text is cleared.
		float change = -1 * (1-CombatUtil.CalculateDmgAfterArmorMultiplier(ship.baseArmor));
		if( change == 0  ){
			armorDamageReductionText.text = string.Empty;
		}else{
			armorDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", change) + " " + dmg + ")";
		}
		
		resistText.text = string.Format("{0:#0.##}", ship.baseResist);
		change = -1 * (1-CombatUtil.CalculateDmgAfterResistMultiplier(ship.baseResist));
		if( change == 0  ){
			resistDamageReductionText.text = string.Empty;
		}else{
			resistDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", change) + " " + dmg + ")";
		}
		
		shieldText.text = "-";
		speedText.text = string.Format("{0:n0}", ship.baseSpeed);		
		
		// The sign of the delay percent sets the colour: positive is red, negative is green, zero
		// is white.
		float speedDelay = CombatUtil.GetAttackSpeedDelayPercent(ship.baseSpeed);
		speedDelayText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", speedDelay) + ", " + string.Format("{0:#0.##}", CombatUtil.GetAttackSpeedDelay(ship.baseSpeed)) + "s)";
		if( speedDelay > 0){
			speedDelayText.color = redColor;
		}else if(speedDelay < 0 ){
			speedDelayText.color = greenColor;		
		}else{
			speedDelayText.color = Color.white;
		}

		evadeText.text = string.Format("{0:#0.##}", ( ship.baseEvasion * 100)) + "%";
		powerText.text = string.Format("{0:n0}", ship.baseCharge);
		
		// No items are fitted to a ship the player does not own, so the power bar starts empty.
		powerSliderBar.value = 0;

		// Only HP and Power feed the special's value here, with an empty item-stat dictionary.
		Dictionary<String, float> shipStats = new Dictionary<String, float>();
        shipStats.Add("HP", ship.baseHp);
        shipStats.Add("Power", ship.baseCharge);


		if(ship.special == null)
		{
			specialNameText.text = "-";
			specialDescriptionText.text = string.Empty;
			specialRawImage.enabled = false;
		}
		else
		{
			specialNameText.text = ship.special.translatedName();
            float specVal = ShipSpecialUtil.CalculateSpecialValueForHangar(ship.special.id, shipStats, new Dictionary<string, float>());
            specialDescriptionText.text = string.Format(ship.special.translatedDescription(), specVal.ToString("N0"));

			StartCoroutine(Utils.SetTextureAssetBundle(ship.special.iconName, specialRawImage, Utils.TextureType.Skill));
		}
				
		UpdateShip3DModel(ship, null);
	}

	/// <summary>
	/// Refreshes everything for selectedShipId. It highlights that ship's icon, then either hands
	/// off to SetLockedShipDetails or shows the buttons and combined stats for the owned instance
	/// selectedPlayerShipId. CombineInventoryStats runs here, so invstats matches the current
	/// equipment only after this call, and EquipItem calls it for that reason. It ends by loading
	/// the 3D model with the ship's skin and redrawing the equipped slot icons.
	/// </summary>
	public void SetShipDetails(){
		// The skin carousel is closed whenever the shown ship changes.
		shipSkinPanel.SetActive(false);
		//update icon bg
		foreach(KeyValuePair<long, HangarShip> entry in shipyardShips) {
			HangarShip playerShipIcon = entry.Value;
			if(!playerShipIcon.shipIcon)
			{
				continue;
			}

			if(playerShipIcon.ship.id == selectedShipId){
				playerShipIcon.shipIcon.highlightImage.gameObject.SetActive(true);				
			}else{
				playerShipIcon.shipIcon.highlightImage.gameObject.SetActive(false);
			}
			
		}
		
		HangarShip shipyardShip = shipyardShips[selectedShipId];
		if(shipyardShip.owned == false)
		{
			upgradeShipButton.gameObject.SetActive(false);
			customizeShipButton.gameObject.SetActive(false);
			setFlagshipButton.gameObject.SetActive(false);
			
			SetLockedShipDetails();
			return;
		}
		upgradeShipButton.gameObject.SetActive(true);
		
		// GameState.me.flagship holds a catalogue Ship id, so it is compared with selectedShipId
		// and not with the player ship id.
		if(selectedShipId == GameState.me.flagship){
			currentFlagshipButton.SetActive(true);
			setFlagshipButton.gameObject.SetActive(false);
		}else{
			currentFlagshipButton.SetActive(false);
			setFlagshipButton.gameObject.SetActive(true);
		}
		
		if(shipyardShip.ship.skinList.Count > 0){
			customizeShipButton.gameObject.SetActive(true);
		}
		else{
			customizeShipButton.gameObject.SetActive(false);
		}
		
		// The upgrade button is pointed at this player ship instance, for the power-up panel it
		// opens.
		OpenPowerupPanelClick openPowerupPanelClick = upgradeShipButton.GetComponent<OpenPowerupPanelClick>();
		openPowerupPanelClick.inventoryId = selectedPlayerShipId;		
		
		pnlEquipIcons.SetActive(true);
		unlockShipPanel.SetActive(false);		
		PlayerShip playerShip = GameState.me.ships[selectedPlayerShipId];
		
		ShipClass shipClass = playerShip.ship.shipClass;
		if(shipClass == null || shipClass.name == null || shipClass.name == String.Empty)
		{
			shipTypeText.text = "Unknown";
		}else{
			shipTypeText.text = shipClass.translatedName();
		}
		// Appends the level and the cap. Level 12 renders as " Lv. 12 / " followed by
		// Level.MAX_SHIP_LEVEL.
		shipTypeText.text = shipTypeText.text + " Lv. " + playerShip.level + " / " + Level.MAX_SHIP_LEVEL;
		
		
		
		if(playerShip.level >= Level.MAX_SHIP_LEVEL)
		{
			shipyardShip.shipIcon.levelText.text = LocalizationPackage.Language.Get("MAX", "General", "max");
			upgradeShipButton.interactable = false;
		}else{
			shipyardShip.shipIcon.levelText.text = playerShip.level.ToString();
			upgradeShipButton.interactable = true;
		}	
		
		// Ship stats come from GetStatsVal(0) and item totals from invstats. Each displayed value
		// adds the two, and a key missing on either side counts as 0.
		Dictionary<String, float> shipStats = playerShip.GetStatsVal(0);
		CombineInventoryStats(shipStats);
		float totalStat = 0;
		
		shipNameText.text = playerShip.ship.translatedName();
        // HP shows the total with the item part in brackets. Ship 1000 with items 250 prints
        // "1,250 (+250)" in a culture that groups digits with commas.
        float bonus = (invstats.ContainsKey("HP") ? invstats["HP"] : 0);
		totalStat = shipStats["HP"] + bonus;
		hpText.text = string.Format("{0:n0}", totalStat) + " (+" + string.Format("{0:n0}", bonus) + ")";
		
		float miscDamage = (invstats.ContainsKey("Physical Damage") ? invstats["Physical Damage"] : 0);
		physicalDamageText.text = string.Format("{0:n0}", miscDamage);
		
		miscDamage = (invstats.ContainsKey("Energy Damage") ? invstats["Energy Damage"] : 0); 
		energyDamageText.text = string.Format("{0:n0}", miscDamage);
		
		miscDamage = (invstats.ContainsKey("Explosive Damage") ? invstats["Explosive Damage"] : 0);
        explosiveDamageText.text = string.Format("{0:n0}", miscDamage);
		
		// Critical and accuracy are stored as fractions and shown as percentages, and a positive
		// item value is scaled by 100 before it is added. Ship crit 0.05 with items 0.03 shows "8%
		// (+3%)".
		totalStat = (shipStats.ContainsKey("Critical") ? shipStats["Critical"] : 0) * 100f;
		float crit = (invstats.ContainsKey("Critical") ? invstats["Critical"] : 0);
		if(crit > 0)
		{
			crit *= 100;
		}
		totalStat += crit;
		string critFormatted = string.Format("{0:#0.#}", totalStat) + "%" ;
		if(crit != 0)
		{
			critFormatted += " (+" + string.Format("{0:#0.#}", (crit)) + "%)" ;
		}
		totalStat = (shipStats.ContainsKey("Accuracy") ? shipStats["Accuracy"] : 0) * 100f;
		float accuracy = (invstats.ContainsKey("Accuracy") ? invstats["Accuracy"] : 0);
		if(accuracy > 0)
		{
			accuracy *= 100;
		}
		totalStat += accuracy;
		// A combined accuracy of 0 prints a dash instead of "0%".
		if(totalStat == 0)
		{
			accuracyAndCritText.text = "-";
		}else{
			accuracyAndCritText.text = string.Format("{0:#0.##}", totalStat) + "%";
		}
	
		accuracyAndCritText.text += " / " + critFormatted;
		
		
		totalStat = (shipStats.ContainsKey("Armor") ? shipStats["Armor"] : 0) +
			(invstats.ContainsKey("Armor") ? invstats["Armor"] : 0);
		armorText.text = string.Format("{0:#0.##}", totalStat);
		
		string dmg = LocalizationPackage.Language.Get("DMG", "Game Terms", "dmg");
        string turn = LocalizationPackage.Language.Get("TURN", "Game Terms", "turn");
		// Uses the combined armor total, with the same sign convention as SetLockedShipDetails.
		float change = -1 * (1-CombatUtil.CalculateDmgAfterArmorMultiplier(totalStat));
		if( change == 0  ){
			armorDamageReductionText.text = string.Empty;
		}else{
			armorDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", change) + " " + dmg + ")";
		}
		
		totalStat = (shipStats.ContainsKey("Resist") ? shipStats["Resist"] : 0) +
			(invstats.ContainsKey("Resist") ? invstats["Resist"] : 0);
		resistText.text = string.Format("{0:#0.##}", totalStat);
		
		change = -1 * (1-CombatUtil.CalculateDmgAfterResistMultiplier(totalStat));
        if (change == 0)
        {
			resistDamageReductionText.text = string.Empty;
        }
        else
        {
            resistDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", change) + " " + dmg + ")";
		}
		
		totalStat = (shipStats.ContainsKey("Shield") ? shipStats["Shield"] : 0) +
			(invstats.ContainsKey("Shield") ? invstats["Shield"] : 0);
		shieldText.text = string.Format("{0:n0}", totalStat);
		// Recovery is appended to the shield text as an amount per turn, and only when it is
		// nonzero.
		totalStat = (shipStats.ContainsKey("Recovery") ? shipStats["Recovery"] : 0) +
			(invstats.ContainsKey("Recovery") ? invstats["Recovery"] : 0);
        if (totalStat != 0)
        {
            shieldText.text = shieldText.text + " (+" + string.Format("{0:n0}", totalStat) + " / " + turn + ")";
        }
		
		totalStat = (shipStats.ContainsKey("Speed") ? shipStats["Speed"] : 0) +
			(invstats.ContainsKey("Speed") ? invstats["Speed"] : 0);
		speedText.text = string.Format("{0:n0}", totalStat);
		
		float speedDelay = CombatUtil.GetAttackSpeedDelayPercent(totalStat);
		speedDelayText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", speedDelay) + ", " + string.Format("{0:#0.##}", CombatUtil.GetAttackSpeedDelay(totalStat)) + "s)";
		if( speedDelay > 0){
			speedDelayText.color = redColor;
		}else if(speedDelay < 0 ){
			speedDelayText.color = greenColor;		
		}else{
			speedDelayText.color = Color.white;
		}

		totalStat = (shipStats.ContainsKey("Evasion") ? shipStats["Evasion"] : 0) * 100f;
		float eva = (invstats.ContainsKey("Evasion") ? invstats["Evasion"] : 0);
		if(eva > 0){
			eva *= 100;
		}
		totalStat += eva;
		evadeText.text = string.Format("{0:#0.##}", totalStat) + "%";
		
		if(eva != 0)
		{
			evadeText.text = evadeText.text + " (+" + string.Format("{0:#0.##}", eva) + "%)";
		}
		
		
		// Power Cost is summed over fitted items, and capacity is ship power plus item Power
		// bonuses. Cost 30 against 25 + 5 shows "30 / 30 (+5)" with a full bar. The fill turns red
		// only when cost exceeds capacity, the same test SaveEquipment uses to refuse a save.
		float invPowerCost = (invstats.ContainsKey("Power Cost") ? invstats["Power Cost"] : 0);
		float shipPower = (shipStats.ContainsKey("Power") ? shipStats["Power"] : 0) +
			(invstats.ContainsKey("Power") ? invstats["Power"] : 0);
		powerText.text = string.Format("{0:n0}", invPowerCost) + " / " + string.Format("{0:n0}", shipPower) + " (+" + string.Format("{0:n0}", ((invstats.ContainsKey("Power") ? invstats["Power"] : 0))) + ")";
		powerSliderBar.value = invPowerCost / shipPower;

		if(invPowerCost > shipPower){
			powerSliderFillImage.color = Color.red;
		}else{
			powerSliderFillImage.color = new Color(0.992f,0.992f,0.435f,1);
		}
		
		if(playerShip.ship.special == null)
		{

			specialNameText.text = "-";
			specialDescriptionText.text = string.Empty;
			specialRawImage.enabled = false;
		}
		else
		{
			specialNameText.text = playerShip.ship.special.translatedName();

            // The special's value here uses both ship stats and item stats, unlike the view for
            // ships the player lacks.
            miscDamage = ShipSpecialUtil.CalculateSpecialValueForHangar(playerShip.ship.special.id, shipStats, invstats);
            specialDescriptionText.text = string.Format(playerShip.ship.special.translatedDescription(),miscDamage.ToString("N0") );

			StartCoroutine(Utils.SetTextureAssetBundle(playerShip.ship.special.iconName, specialRawImage, Utils.TextureType.Skill));
		}
		
		// Stored for the skin methods, which read its texture names and its skin list.
		selectedShip = playerShip.ship;
		
		UpdateShip3DModel(playerShip.ship, playerShip.skin);
		UpdateEquippedSlots();		
	}
	
	/// <summary>
	/// Rebuilds the model only when the loaded one's name differs from ship.shipPrefabSimple. The
	/// name is set after loading so that this check works on the next call. If the holder had no
	/// children, the model gets a fixed 220 degree turn, otherwise it takes the holder's rotation.
	/// When the same model is already loaded, the method does nothing, and the skin argument is not
	/// applied either.
	/// </summary>
	void UpdateShip3DModel(Ship ship, ShipSkin playerShipSkin = null)
	{
		if(currentLoadedShipModel == null || currentLoadedShipModel.name != ship.shipPrefabSimple)
		{
			bool isReset = true;
			Transform[] children = shipModelHolder.GetComponentsInChildren<Transform>();
			foreach (Transform child in children){
				// Destroy takes effect at the end of the frame, so the old model is gone only
				// after the new one is parented.
				if( child.gameObject != shipModelHolder  ){
					isReset = false;
					Destroy(child.gameObject);
				}
			}
			
			shipModelHolder.transform.localScale = new Vector3(1f,1f,1f);
			
			currentLoadedShipModel = Utils.GetGameObject(ship.shipPrefabSimple, Utils.GameObjectType.Ship);			
			
			currentLoadedShipModel.name = ship.shipPrefabSimple;
			
			if(currentLoadedShipModel != null){
				currentLoadedShipModel.transform.position = new Vector3(-0.9f,0,0);
				
				if( isReset ){
					currentLoadedShipModel.transform.Rotate( new Vector3(0,220,0) );
				}else{
					currentLoadedShipModel.transform.rotation = shipModelHolder.transform.rotation;
				}
				
				
				currentLoadedShipModel.transform.localScale = new Vector3(1f,1f,1f);
				Transform currentTransform = shipModelHolder.transform;
				currentLoadedShipModel.transform.position = currentTransform.position;
				currentLoadedShipModel.transform.parent = currentTransform ;
			}						
			
			
			// Captures the base textures whose names match the ship's body and weapon names, so
			// ResetShipSkin can restore them after a skin preview.
			Component[] componentRenderers = currentLoadedShipModel.GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in componentRenderers){
				Material[] mats = renderer.materials;
				int matLen = mats.Length;
				for(int i=0;i<matLen;i++){
					Material busyMat = mats[i];
					Texture _texture = busyMat.GetTexture("_MainTex");
					if(_texture.name == ship.textureBody){
						selectedShipBaseTextureBody = _texture;
					}else if(_texture.name == ship.textureWeapon){
						selectedShipBaseTextureWeapon = _texture;
					}
				}
			}
			
			// A blank skin marks the model as showing base textures, which the texture swap code
			// treats as the current names to replace.
			displayedShipSkin = new ShipSkin();
			if(playerShipSkin != null) {
				ShowInUseShipSkin(ship, playerShipSkin, currentLoadedShipModel);
			}			
		}
	}

	/// <summary>
	/// Hides each active inventory icon. SetSlot reactivates those still in the filtered list, so
	/// icons are pooled in inventoryIconsList rather than destroyed.
	/// </summary>
	public void ResetSlots()
	{		
		EquipmentNewGUIIcon[] _invItems = iconsScrollPanel.GetComponentsInChildren<EquipmentNewGUIIcon>();
		foreach (EquipmentNewGUIIcon equipmentGUIIcon in _invItems)
		{
			equipmentGUIIcon.gameObject.SetActive(false);
		}
	}





	

	/// <summary>
	/// Wraps each cached PlayerInventory whose itemType is in ITEM_TYPES in an EquipmentItem, keyed
	/// by inventory id. Each call creates a new dictionary, so EquipmentItem objects from an
	/// earlier call are no longer reachable from this controller. UnlockShipResult calls it again
	/// after adding items the server grants.
	/// </summary>
	private void InitInventory()
	{
        PlayerInventory pinv = null;
        equipmentItems = new Dictionary<long, EquipmentItem>();
		foreach(KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory) {
			pinv = entry.Value;			
			if( !Extensions.Contains(ITEM_TYPES, pinv.itemType) ){
				continue;
			}
			
			equipmentItems[pinv.id] = new EquipmentItem().Init(pinv);
		}
	}

	/// <summary>
	/// Capacity from the ship alone. Item Power bonuses are added separately by SaveEquipment.
	/// </summary>
	public float GetSelectedShipPowerCapacity()
	{
		PlayerShip playerShip = GameState.me.ships[selectedPlayerShipId];
		Dictionary<String, float> shipStats = playerShip.GetStatsVal(0);
		
		return (shipStats.ContainsKey("Power") ? shipStats["Power"] : 0f);
	}

    /// <summary>
    /// Reads the cached invstats total, so it reflects the last CombineInventoryStats run, which
    /// SetShipDetails performs for the selected ship.
    /// </summary>
    public float GetSelectedShipUsedPower()
    {
        return (invstats.ContainsKey("Power Cost") ? invstats["Power Cost"] : 0);
    }

    /// <summary>
    /// Checks and posts the selected ship's loadout. With no pending change it just runs the queued
    /// callback. Otherwise it refuses to save, with a message, if two fitted crew share an item id
    /// or if Power Cost exceeds ship power plus item Power, and the queued callback then does not
    /// run. On success, SaveResult updates the cache and runs the callback.
    /// </summary>
    public void SaveEquipment()
    {
        if (!equimentsChanged)
        {
            ProcessChangeShip();
            return;
        }

        float invPowerCost = GetSelectedShipUsedPower();
        float shipPower = GetSelectedShipPowerCapacity();

        List<long> crewIds = new List<long>(); //crew ids
        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
            EquipmentItem ei = entry.Value;
            if (!ei.isEquipped)
            {
                continue;
            }

            if (ei.isEquipped && selectedPlayerShipId != ei.shipId)
            {
                continue;
            }

            // Crew uniqueness is checked by item id, not inventory id, so two separate inventory
            // entries of the same crew fail the check.
            if (ei.inventory.itemType == 5)
            {
                if (crewIds.Contains(ei.inventory.item.id))
                {
                    MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CANNOT_HAVE_MORE_UNIQUE_CREW", "General") + ".\n" + LocalizationPackage.Language.Get("CREW", "Game Terms") + ": " + ei.inventory.item.translatedName(), MessageControllerNew.Type.Close, null, null);
                    return;
                }
                crewIds.Add(ei.inventory.item.id);
            }
        }

        float invPower = (invstats.ContainsKey("Power") ? invstats["Power"] : 0);

		shipPower = shipPower + invPower;
		if (invPowerCost > shipPower)
        {
            // The equipment view and the model are reactivated so the message appears over the
            // ship screen.
            equipmentPanel.SetActive(true);
            shipModelHolder.SetActive(true);

            string errorMsg = LocalizationPackage.Language.Get("INSUFFICIENT_POWER", "General") + ". ";
            errorMsg += string.Format(LocalizationPackage.Language.Get("REQUIRES_X_POWER", "General"), invPowerCost, shipPower) + ". ";
            errorMsg += LocalizationPackage.Language.Get("REMOVE_SOME_ITEMS", "General") + ".";
            MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Close, null, null);
            return;
        }

        // This NoClose message stays up until SaveResult hides it.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose, null, null);

        WWWForm wForm = new WWWForm();

        wForm.AddField("token", GameState.token);
        wForm.AddField("shipId", selectedPlayerShipId.ToString());
        wForm.AddField("shipInfo", EquipDataToJSONString());

        BgServer.CreatePost("player/ship/equip_str", wForm, null, true, null).Subscribe((result) =>
        {            
            SaveResult(result);
        }, (e) =>
        {
            BgServer.ErrorResponse(e, "Error save equip", true);
        });
    }

    /// <summary>
    /// Success requires Status to be exactly "1". Anything else shows the raw response and leaves
    /// equimentsChanged set. On success, the cached PlayerInventory entries are made to match local
    /// state, so a later InitInventory sees the saved loadout.
    /// </summary>
    void SaveResult(string result)
    {
        MessageControllerNew.Hide();

        JSONNode ship = JSON.Parse(result);

        if (ship["Status"] == null || ship["Status"].Value != "1")
        {
            MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close, null, null);
            return;
        }
        // Cleared before the cache update, so a following SaveEquipment goes straight to the
        // callback.
        equimentsChanged = false;

        //update inventory cache here
        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
            EquipmentItem ei = entry.Value;
            // Each unequipped item, on any ship, is written back with status 1 and ship 0.
            if (!ei.isEquipped)
            {
                ei.inventory.status = 1;
                ei.inventory.shipId = 0;
                continue;
            }

            // Items fitted to another ship are left as they are. Items marked equipped with shipId
            // 0 fall through and are assigned to the selected ship.
            if (ei.isEquipped && ei.shipId != 0 && selectedPlayerShipId != ei.shipId)
            {
                continue;
            }

            // Status 2 with this ship id and slot order records the item as fitted here.
            ei.inventory.status = 2;
            ei.inventory.shipId = selectedPlayerShipId;
            ei.inventory.itemOrder = ei.itemOrder;
        }

        ProcessChangeShip();
    }

    /// <summary>
    /// Serializes the selected ship's fitted items as an array of objects holding InventoryId as a
    /// string, ItemOrder and shipId. Items on other ships and unequipped items are left out, so an
    /// empty loadout sends an empty array.
    /// </summary>
    string EquipDataToJSONString()
    {
        string result = string.Empty;
        JSONObject jArray = new JSONObject(JSONObject.Type.ARRAY);

        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
            EquipmentItem ei = entry.Value;
            if (!ei.isEquipped)
            {
                continue;
            }
            if (ei.isEquipped && selectedPlayerShipId != ei.shipId)
            {
                continue;
            }

            JSONObject jObject = new JSONObject(JSONObject.Type.OBJECT);
            jObject.AddField("InventoryId", ei.inventory.id.ToString());
            jObject.AddField("ItemOrder", ei.itemOrder);
            jObject.AddField("shipId", selectedPlayerShipId);
            jArray.Add(jObject);
        }
        result = jArray.ToString();
        return result;
    }
	
	/// <summary>
	/// Refreshes every listed icon with refresh set, so level labels and thumbnails are rebuilt,
	/// then redraws the slot icons. Unlike PopulateInventory, it keeps the current filtered list.
	/// </summary>
	public void UpdateInventoryPanel()
    {
		ResetSlots();
		SortInventory();
		GenerateInventoryIcons(true);
		UpdateEquippedSlots();
	}

    /// <summary>
    /// Rebuilds equipmentItemsOrdered, and the icons too if the panel is interactable. With showAll
    /// false, the list is limited to selectedItemType. In both modes an equipped item is listed
    /// only when it sits in slot selectedItemOrder of the selected ship, so items fitted elsewhere
    /// are hidden from the picker. Items with no item data are logged and skipped, and items with
    /// canEquip false are skipped silently.
    /// </summary>
    public void PopulateInventory(bool showAll = false)
    {        

		if(showAll)
		{
			inventoryHeaderText.text = string.Empty;
		}
		else
		{
			// The enum name is a fallback header that is replaced right away by a translated
			// string, or by an empty one for an unknown type.
			Item.Type typeEnum = (Item.Type)selectedItemType;
			inventoryHeaderText.text = typeEnum.ToString();
			switch(typeEnum)
			{
			case Item.Type.Weapon:
				inventoryHeaderText.text = LocalizationPackage.Language.Get("WEAPON", "Game Terms", "Weapon");
				break;
			case Item.Type.Armor:
				inventoryHeaderText.text = LocalizationPackage.Language.Get("ARMOR", "Game Terms", "Armor");
				break;
			case Item.Type.Shield:
				inventoryHeaderText.text = LocalizationPackage.Language.Get("SHIELD", "Game Terms", "Shield");
				break;
			case Item.Type.Engine:
				inventoryHeaderText.text = LocalizationPackage.Language.Get("ENGINE", "Game Terms", "Engine");
				break;
			case Item.Type.Crew:
				inventoryHeaderText.text = LocalizationPackage.Language.Get("CREW", "Game Terms", "Crew");
				break;
			default:
				inventoryHeaderText.text = string.Empty;
				break;
			}
		}

        equipmentItemsOrdered = new List<EquipmentItem>();

        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
            EquipmentItem equipmentItem = entry.Value;

            if (!showAll && equipmentItem.inventory.itemType != selectedItemType)
            {
                continue;
            }

            if (equipmentItem.isEquipped && equipmentItem.itemOrder != selectedItemOrder)
            {
                continue;
            }

            if (equipmentItem.isEquipped && selectedPlayerShipId != equipmentItem.shipId)
            {
                continue;
            }

            if (equipmentItem.inventory.item == null)
            {
				Debug.LogWarning("ERROR null ITEM: inventory ID - " + equipmentItem.inventory.id);
                continue;
            }
			
			if(!equipmentItem.inventory.item.canEquip)
			{
				continue;
			}

            equipmentItemsOrdered.Add(equipmentItem);
        }
        			
		// While the panel is hidden, only the list is rebuilt. ShowInventoryPanel activates the
		// CanvasGroup before calling here so that icons appear.
		if(inventoryPanelCanvasGroup.interactable)
		{			
			ResetSlots();
			SortInventory();
			GenerateInventoryIcons();
        }
    }

    /// <summary>
    /// Lays out icons in list order. SetSlot moves each icon to the last sibling, so after the loop
    /// the hierarchy follows the sorted order.
    /// </summary>
    public void GenerateInventoryIcons(bool refresh = false)
    {
        for (int i = 0; i < equipmentItemsOrdered.Count; i++)
        {
            SetSlot(equipmentItemsOrdered[i], i, refresh);            
        }
    }
    
	/// <summary>
	/// Each OrderBy call in the chain sorts the whole list again, and because the sort is stable
	/// the last call becomes the primary key while earlier ones only break ties. Level mode
	/// therefore orders by level, then rarity, then xp (all descending), then name, then inventory
	/// id. Rarity mode puts rarity first and level second. The active mode's label is tinted light
	/// green and the other is reset to white.
	/// </summary>
	public void SortInventory(ItemSort.Type sortType = ItemSort.Type.None)
    {
        // None keeps the remembered mode. PopulateInventory and UpdateInventoryPanel rely on this
        // when they call without an argument.
        if (sortType != ItemSort.Type.None)
        {
			this.sortType = sortType;	
		}
		
			
		
		sortLevelButton.enabled = true;
		sortRarityButton.enabled = true;
		
		if(sortLevelButton.GetComponentInChildren<Text>())
		{
			sortLevelButton.GetComponentInChildren<Text>().color = Color.white;
			sortRarityButton.GetComponentInChildren<Text>().color = Color.white;
		}
		
		switch(this.sortType){
			case ItemSort.Type.Level:
				equipmentItemsOrdered = equipmentItemsOrdered.OrderBy(o => o.inventory.id).OrderBy(o => o.inventory.item.name).OrderByDescending(o => o.inventory.xp).OrderByDescending(o => o.inventory.rarity).OrderByDescending(o => o.inventory.level).ToList();
			
			
				if(sortLevelButton.GetComponentInChildren<Text>())
				{
					sortLevelButton.GetComponentInChildren<Text>().color = new Color(0.7f,1.0f,0.7f,1.0f);
				}
				break;
			case ItemSort.Type.Rarity:				equipmentItemsOrdered = equipmentItemsOrdered.OrderBy(o => o.inventory.id).OrderBy(o => o.inventory.item.name).OrderByDescending(o => o.inventory.xp).OrderByDescending(o => o.inventory.level).OrderByDescending(o => o.inventory.rarity).ToList();
			
				if(sortRarityButton.GetComponentInChildren<Text>())
				{
					sortRarityButton.GetComponentInChildren<Text>().color = new Color(0.7f,1.0f,0.7f,1.0f);
				}
				break;
			// Reached only if sortType holds a value other than Level or Rarity. None is never
			// stored, so this.sortType cannot become None.
			default:
				equipmentItemsOrdered = equipmentItemsOrdered.OrderByDescending(o => o.inventory.level).ToList();
				break;
		}



    }

    /// <summary>
    /// Shows the icon for one listed item. It reuses the pooled icon for that inventory id, or
    /// creates one from the prefab, which forces a refresh. A refresh rewrites the level label
    /// ("max" at the rarity's cap) and reloads the thumbnail. The tick marks fitted items, and the
    /// item fitted in the slot being edited also gets the highlight and fills the details panel.
    /// Visual order comes from SetAsLastSibling.
    /// </summary>
    void SetSlot(EquipmentItem ei, int order, bool refresh = false)
    {
        GameObject newIcon;
        EquipmentNewGUIIcon newGuiIcon;

        if (inventoryIconsList.ContainsKey(ei.inventory.id))
        {
            newGuiIcon = inventoryIconsList[ei.inventory.id];
            newIcon = newGuiIcon.thisObject;
            newIcon.SetActive(true);
        }
        else
        {
            newIcon = (GameObject)Instantiate(equipmentNewGUIIconPrefab);            
            newGuiIcon = newIcon.GetComponent<EquipmentNewGUIIcon>();
            newGuiIcon.equipmentItem = ei;
            newGuiIcon.SetRarityStars();
            refresh = true;
        }

        if (refresh)
        {
            if (selectedPowerupId == ei.inventory.id)
            {
                newGuiIcon.SetRarityStars();
            }

            newIcon.SetActive(true);

            if (ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
            {
                newGuiIcon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            }
            else
            {
                newGuiIcon.levelLabel.text = ei.inventory.level.ToString();
            }

            StartCoroutine(Utils.SetTextureAssetBundle(ei.inventory.item.iconNameThumb, newGuiIcon.sprt, ei.inventory.item.textureType));
        }
        

        if (ei.isEquipped)
        {
            newGuiIcon.tickImage.SetActive(true);
            if (ei.holderId == selectedItemHolderId)
            {
                newGuiIcon.hightlightImage.SetActive(true);
                ShowSelectedItemDetails(ei);
            }
            else
            {
                newGuiIcon.hightlightImage.SetActive(false);
            }


        }
        else
        {
            newGuiIcon.tickImage.SetActive(false);
            newGuiIcon.hightlightImage.SetActive(false);
        }

        // The back-links are set on every call, so the icon points at the current EquipmentItem
        // even after InitInventory has replaced the objects.
        EquipmentNewGUIIcon x = newIcon.GetComponent<EquipmentNewGUIIcon>(); 
        ei.iconNew = x;
        x.equipmentItem = ei;
        x.inventory = ei.inventory;
        x.inventoryId = ei.inventory.id;
        x.isEquipped = ei.isEquipped;


        // Only new icons are parented and registered, and the pool key is the inventory id.
        if (!inventoryIconsList.ContainsKey(ei.inventory.id))
        {
            newIcon.transform.SetParent(iconsScrollPanel.transform, false);
            inventoryIconsList.Add(ei.inventory.id, x);
        }


        x.crewLimited = false;

        // A crew icon gets a lock when another fitted slot, other than the one being edited, holds
        // the same crew (same itemId) under a different inventory id. This matches the uniqueness
        // check SaveEquipment makes before saving.
        if (ei.inventory.itemType == 5)
        {                    
            for (int i = 0; i < equipContainers.Count(); i++)
            {
                EquipmentIconEquippedHolder eieh = equipContainers[i].GetComponent<EquipmentIconEquippedHolder>();

                if (eieh.itemHolderIcon.equipmentItem == null ) continue;
                if (eieh.itemHolderIcon.equipmentItem.inventory == null ) continue;
                if (eieh.itemHolderIcon.equipmentItem.inventory.itemType != 5) continue;
                if (i == selectedItemHolderId) continue;

                if (eieh.itemHolderIcon.equipmentItem.inventory.itemId == ei.inventory.itemId && eieh.itemHolderIcon.equipmentItem.inventory.id != ei.inventory.id && !x.crewLimited)
                {
                    x.crewLimited = true;
                    break;
                }
            }

            // SetActive is called only when the lock state actually changes.
            if (x.crewLimited != x.lockImage.activeSelf)
            {
                x.lockImage.SetActive(x.crewLimited);
            }
        }

        newIcon.transform.SetAsLastSibling();

    }
	
	/// <summary>
	/// Empties the details side of the inventory panel when the slot being edited holds nothing,
	/// and disables power-up since there is no target.
	/// </summary>
	void ClearSelectedItemDetails(){
		itemDetailsPanel.SetActive(false);
		crewDetailsPanel.SetActive(false);
		inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);
		inventoryPanelArmamentButton.gameObject.SetActive(false);
		inventoryPanelPowerUpButton.interactable = false;
	}
	
	//show selected item details
	void ShowSelectedItemDetails(EquipmentItem ei){
		if(ei.inventory.itemType == 5){//if crew
			itemDetailsPanel.SetActive(false);
			crewDetailsPanel.SetActive(true);
			
			PlayerInventory playerInventory;
			playerInventory = ei.inventory;
			
			
			Crew crew = playerInventory.item as Crew;
			
			crewDetailsDialogueLabel.text = crew.dialog;
			inventoryPanelSetAsLeaderButton.gameObject.SetActive(true);
			
			inventoryPanelSetAsLeaderButton.GetComponent<SetAsLeaderButton>().crewId = crew.id;
			
			// A profile of 0 means no leader is set. When it matches this crew id, the button
			// shows the crew as current leader and is disabled.
			if(GameState.me.profile != 0 && GameState.me.profile == crew.id)
			{
				inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("LEADER", "General", "LEADER");
				inventoryPanelSetAsLeaderButton.enabled = false;
			}else{
				inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("SET_LEADER", "General", "SET LEADER");
				inventoryPanelSetAsLeaderButton.enabled = true;
			}			
			inventoryPanelArmamentButton.gameObject.SetActive(false);
			
			if(crewDetailsDialogueLabel.text != string.Empty){
				crewDetailsDialoguePanel.SetActive(true);
			}else{
				crewDetailsDialoguePanel.SetActive(false);
			}
			
			StartCoroutine(Utils.SetTextureAssetBundle(crew.iconNameFull, crewDetailsAvatarImage, Utils.TextureType.Crew));
			
			crewDetailsHeaderText.text = crew.translatedName();
			crewDetailsDescriptionText.text = crew.translatedDescription();
			
			crewDetailsLevelText.text = playerInventory.level + "/" + Rarity.GetMaxLevel(playerInventory.rarity);

			// XP within the current level. If GetXpByLevel2 gives 1000 for this level and 1500 for
			// the next, and xp is 1200, the slider range is 500, its value 200, and the text reads
			// 40% in P format.
			crewDetailsEXPSlider.maxValue = Level.GetXpByLevel2(playerInventory.level + 1) - Level.GetXpByLevel2(playerInventory.level);
			crewDetailsEXPSlider.value = ei.inventory.xp - Level.GetXpByLevel2(playerInventory.level);

			crewDetailsEXPText.text = (crewDetailsEXPSlider.value/crewDetailsEXPSlider.maxValue).ToString("P");
			
			
			Dictionary<String, String> itemStatsFormat = playerInventory.GetStats(0, 0, true);
			string stats = string.Empty;
			foreach(KeyValuePair<String, String> entry in itemStatsFormat) {
				string field = Utils.translatedItemStatName( entry.Key );
				stats += field + ": " + entry.Value + "\n";
			}
			crewDetailsStatsText.text = stats;
			
			
			// All skill icons are hidden first, then the first skills.Count icons are filled in
			// order.
			for(int i=0;i<crewDetailsSkillIcons.Length;i++){
				crewDetailsSkillIcons[i].Hide();
			}
			
			for(int i=0;i<playerInventory.skills.Count;i++){
				if(crewDetailsSkillIcons[i] == null){
					continue;
				}
				
				PlayerInventorySkill pis = playerInventory.skills[i];
				CrewSkillIcon skillIcon = crewDetailsSkillIcons[i];
				skillIcon.skill = pis.skill;
				skillIcon.lvText.gameObject.SetActive(false);
				skillIcon.nameText.text = pis.skill.translatedName();
				
				// Skill levels 2 to 5 pick the matching untranslated description field. Any other
				// level uses the translated base description.
				if(pis.level == 2){
					skillIcon.descText.text = pis.skill.description2;
				}else if(pis.level == 3){
					skillIcon.descText.text = pis.skill.description3;
				}else if(pis.level == 4){
					skillIcon.descText.text = pis.skill.description4;
				}else if(pis.level == 5){
					skillIcon.descText.text = pis.skill.description5;
				}else{
					skillIcon.descText.text = pis.skill.translatedDescription();
				}
				
				
				skillIcon.Show();
			}
			
			
			// Star i is lit when rarity is at least i + 1, so rarity 3 lights the first three.
			// Each lit star gets the same sprite, chosen by the rarity's sprite name, and an
			// unknown name keeps the existing sprite.
			Image[] starIcons = crewDetailsRarityPanel.GetComponentsInChildren<Image>();
			
			for(int i=0;i<starIcons.Length;i++){
				if(playerInventory.rarity >= i+1)
        		{
					starIcons[i].enabled = true;

                    string raritySprite = Rarity.GetRaritySprite(playerInventory.rarity);
                    if (raritySprite != null)
                    {
                        switch (raritySprite)
                        {
                            case "bronze_star":
                                starIcons[i].sprite = rarityStarBronze;
                                break;
                            case "silver_star":
                                starIcons[i].sprite = rarityStarSilver;
                                break;
                            case "gold_star":
                                starIcons[i].sprite = rarityStarGold;
                                break;
                            default:
                                break;
                        }
                    }
				}else{
					starIcons[i].enabled = false;
				}
			}
			
			
			inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().enhanceType = PowerupController.EnhanceType.Crew;
			// At the rarity's level cap, crew whose rarity is from MIN_CREW_EVOLVE_RARITY up to
			// but not including MAX_CREW_EVOLVE_RARITY can evolve, and other crew are locked.
			// Below the cap the button powers up.
			if(playerInventory.level >= Rarity.GetMaxLevel(playerInventory.rarity))
			{
				
				if(playerInventory.rarity < Rarity.MIN_CREW_EVOLVE_RARITY || 
				   playerInventory.rarity >= Rarity.MAX_CREW_EVOLVE_RARITY)
				{			
					if(inventoryPanelPowerUpButton.GetComponentInChildren<Text>())
					{
						inventoryPanelPowerUpButton.GetComponentInChildren<Text>().text = "LOCKED";
					}
					inventoryPanelPowerUpButton.interactable = false;
				}
				else
				{				
					inventoryPanelPowerUpButton.interactable = true;
					 
					if(inventoryPanelPowerUpButton.GetComponentInChildren<Text>())
					{
						inventoryPanelPowerUpButton.GetComponentInChildren<Text>().text = "EVOLVE";
					}
					
					inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().enhanceMode = PowerupController.EnhanceMode.Evolve;
				}
			}else{
				inventoryPanelPowerUpButton.interactable = true;
				 
				if(inventoryPanelPowerUpButton.GetComponentInChildren<Text>())
				{
					inventoryPanelPowerUpButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("POWER_UP", "General", "POWER UP");
				}
				inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().enhanceMode = PowerupController.EnhanceMode.Upgrade;
			}
		}else{
			itemDetailsPanel.SetActive(true);
			crewDetailsPanel.SetActive(false);

			inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);
			inventoryPanelArmamentButton.gameObject.SetActive(false);

			StartCoroutine(Utils.SetTextureAssetBundle(ei.inventory.item.iconName, itemDetailsIconImage, Utils.TextureType.Equipment));

			itemDetailsHeaderText.text = ei.inventory.item.translatedName();			
			if(ei.inventory.item.description == null || ei.inventory.item.description == "Description")
			{
				itemDetailsDescriptionText.text = string.Empty;
			}else{
				itemDetailsDescriptionText.text = ei.inventory.item.translatedDescription();
			}
			itemDetailsLevelText.text = ei.inventory.level + "/" +  Rarity.GetMaxLevel(ei.inventory.rarity);

			itemDetailsEXPSlider.maxValue = Level.GetXpByLevel2(ei.inventory.level + 1) - Level.GetXpByLevel2(ei.inventory.level);
			itemDetailsEXPSlider.value = ei.inventory.xp - Level.GetXpByLevel2(ei.inventory.level);
			
			itemDetailsEXPText.text = (itemDetailsEXPSlider.value/itemDetailsEXPSlider.maxValue).ToString("P");

			Dictionary<String, String> itemStatsFormat = ei.inventory.GetStats(0, 0, true);
			string stats = string.Empty;
			foreach(KeyValuePair<String, String> entry in itemStatsFormat) {
                // Some stat keys are hidden per item type: Shield and Recovery for types 2 and 4,
                // Armor and Resist for type 3.
                if (ei.inventory.itemType == 2 && (entry.Key == "Shield" || entry.Key == "Recovery"))
                {
                    continue;
                }
                if (ei.inventory.itemType == 3 && (entry.Key == "Armor" || entry.Key == "Resist"))
                {
                    continue;
                }
                if (ei.inventory.itemType == 4 && (entry.Key == "Shield" || entry.Key == "Recovery"))
                {
                    continue;
                }

	            string field = Utils.translatedItemStatName(entry.Key);
	            stats += field + ": " + entry.Value + "\n";
	        }
			itemDetailsStatsText.text = stats;
			
			Image[] starIcons = itemDetailsRarityPanel.GetComponentsInChildren<Image>();
			
			for(int i=0;i<starIcons.Length;i++){
				if(ei.inventory.rarity >= i+1)
        		{
					starIcons[i].enabled = true;

                    string raritySprite = Rarity.GetRaritySprite(ei.inventory.rarity);
                    if (raritySprite != null)
                    {
                        switch (raritySprite)
                        {
                            case "bronze_star":
                                starIcons[i].sprite = rarityStarBronze;
                                break;
                            case "silver_star":
                                starIcons[i].sprite = rarityStarSilver;
                                break;
                            case "gold_star":
                                starIcons[i].sprite = rarityStarGold;
                                break;
                            default:
                                break;
                        }
                    }
				}else{
					starIcons[i].enabled = false;
				}
			}
			
			
			inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().enhanceType = PowerupController.EnhanceType.Item;
			 
			if(inventoryPanelPowerUpButton.GetComponentInChildren<Text>())
			{
				inventoryPanelPowerUpButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("POWER_UP", "General", "POWER UP");
			}
			// At the cap the button is disabled, and enhanceMode keeps whatever value it had
			// before.
			if(ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
			{
				inventoryPanelPowerUpButton.interactable = false;
			}else{
				inventoryPanelPowerUpButton.interactable = true;
				inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().enhanceMode = PowerupController.EnhanceMode.Upgrade;
			}
		}
		
		// Set after either branch, for crew and items alike.
		inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>().inventoryId = ei.inventory.id;
	}

    /// <summary>
    /// Clears the item's fitting through EquipmentItem.UnequipItem, then rebuilds the filtered list
    /// with the remembered type and order.
    /// </summary>
    public void UnequipItem(EquipmentItem equipmentItem)
    {

		
        equipmentItem.UnequipItem();
        PopulateInventory();
    }

    /// <summary>
    /// Fits the item into the slot being edited. Any item of the same type already in slot
    /// selectedItemOrder on this ship is unequipped first, so a slot holds one item. The new item
    /// then takes the selected holder, ship and order. SetShipDetails recomputes stats and slot
    /// icons, and equimentsChanged marks the loadout for SaveEquipment.
    /// </summary>
    public void EquipItem(EquipmentItem equipmentItem)
    {
        //equip
        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
			EquipmentItem ei = entry.Value;
			if(ei.shipId == selectedPlayerShipId && ei.inventory.itemType == equipmentItem.inventory.itemType && ei.itemOrder == selectedItemOrder)
			{
				ei.UnequipItem();
			}
		}

        equipmentItem.isEquipped = true;
        equipmentItem.holderId = selectedItemHolderId;
		equipmentItem.shipId = selectedPlayerShipId;
		equipmentItem.itemOrder = selectedItemOrder;
        equipmentItem.UpdateEquippedSlotIcon();
		
		AudioManager.current.play_sfx("UI/sfx_ui_toggle");
		
		PopulateInventory();
		SetShipDetails();
		equimentsChanged = true;
    }


    
    /// <summary>
    /// SetShipDetails runs first, so stats, slot icons and model match the ship before the
    /// inventory list is rebuilt.
    /// </summary>
    public void SetCurrentShipDetails()
    {
        SetShipDetails();
		PopulateInventory();
    }

    
    /// <summary>
    /// Runs the action queued in saveEquipmentCallBack and resets it to Null, so each queued action
    /// fires once. Exit loads the main menu scene without resetting. Null and unhandled values do
    /// nothing.
    /// </summary>
    void ProcessChangeShip()
    {
        switch (saveEquipmentCallBack)
        {
            case SaveEquipmentCallBack.SelectDifferentShip:
                SelectShip(selectedNextShipIndex);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenShipUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Ship, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;

            case SaveEquipmentCallBack.OpenItemUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Item, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenCrewUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Crew, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenCrewEvolve:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Crew, PowerupController.EnhanceMode.Evolve, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.Exit:
                SceneLoaderController.CallSceneLoader("main_menu", "Back Button", false);
                break;
            default:
                break;
        }
    }
    
    
   


    /// <summary>
    /// Builds a HangarShip for each for-sale catalogue ship, marked owned when the player has a
    /// ship with that id. The list is then ordered owned first, then by owned level descending (1
    /// for ships the player lacks), then by credit cost ascending, with the last OrderBy call as
    /// the primary key. An icon is cloned for each entry and named "icon" plus its list index for
    /// GetShipIcon, and the first owned ship in that order becomes the initial selection.
    /// </summary>
    void PopulateShips()
    {
        int i = 0;
        selectedShipCounter = 0;
		
		Hashtable _shipsConfig = GameState.configs["Ship"] as Hashtable;
        foreach (DictionaryEntry kvp in _shipsConfig)
        {
            Ship ship = kvp.Value as Ship;
			if(!ship.forSale)
			{
				continue;
			}
			 
            HangarShip shipyardShip = new HangarShip();
            shipyardShip.shipId = ship.id;
			shipyardShip.ship = ship;
            shipyardShip.owned = false;
			shipyardShip.playerShipSortLevel = 1;
			
			shipyardShips.Add(ship.id, shipyardShip);
			// Ownership is taken from the first player ship found with this id. Its level and skin
			// feed the sort and the icon.
			foreach(KeyValuePair<long, PlayerShip> playerShip in GameState.me.ships) {
				PlayerShip pship = playerShip.Value;
				if(pship.ship.id == ship.id)
				{
					shipyardShip.owned = true;
					shipyardShip.playerShipSortLevel = pship.level;

                     if (pship.skin != null)
                    {
                        shipyardShip.skin = pship.skin;
                    }

					break;
				}
			}
            
            shipyardShipsOrdered.Add(shipyardShip);
            i++;
        }

        shipyardShipsOrdered = shipyardShipsOrdered.OrderBy(o => o.ship.credits).OrderByDescending(o => o.playerShipSortLevel).OrderByDescending(o => o.owned).ToList();

        for (i = 0; i < shipyardShipsOrdered.Count; i++)
        {

            GameObject shipIconObject = (GameObject)Instantiate(shipIconPrefab);
            shipIconObject.gameObject.name = "icon" + i;
            shipIconObject.SetActive(true);
            shipIconObject.transform.SetAsLastSibling();
            
            HangarShipIcon shipIcon = shipIconObject.GetComponent<HangarShipIcon>();
			
			HangarShip shipyardShip = shipyardShipsOrdered[i];
			shipyardShip.shipIconObject = shipIconObject;
			shipyardShip.shipIcon = shipIcon;
            shipyardShip.shipListIndex = i;
			
			ShipClass shipClass = shipyardShip.ship.shipClass;
			if(shipClass == null)
			{
				shipyardShip.shipIcon.shipClassIcon.enabled = false;
			}else{
				// Class id n maps to shipsClassIconsLibrary[n - 1], so class 2 takes element 1. A
				// class id outside the library leaves the class icon as it was.
				for(int j=0;j<shipsClassIconsLibrary.Length;j++){
					if(shipClass.id == (j+1))
					{
						shipyardShip.shipIcon.shipClassIcon.enabled = true;
						shipyardShip.shipIcon.shipClassIcon.sprite = shipsClassIconsLibrary[j];
						break;
					}
				}
			}			
			
			if( shipyardShip.Icon != string.Empty ){
				StartCoroutine(Utils.SetTextureAssetBundle(shipyardShip.Icon, shipIcon.shipRawImage, Utils.TextureType.Ship));
            }
			
			if(shipyardShip.owned)
			{
				shipyardShip.shipIcon.levelText.gameObject.SetActive(true);
			}else{
				shipyardShip.shipIcon.levelText.gameObject.SetActive(false);
				// Ships the player lacks are darkened to 20% brightness, and UnlockShipResult
				// restores white.
				shipyardShip.shipIcon.shipRawImage.color = new Color(0.2f,0.2f,0.2f,1);
			}
			
			shipIcon.shipIndex = shipyardShip.shipListIndex;			
            shipyardShip.shipIconObject.transform.SetParent(shipsIconContainerPanel.transform, false);
			
			foreach(KeyValuePair<long, PlayerShip> playerShip in GameState.me.ships) {
				PlayerShip ps = playerShip.Value;
				if(ps.ship.id != shipyardShip.ship.id){
					continue;
				}
				
				if(ps.level >= Level.MAX_SHIP_LEVEL)
				{
					shipIcon.levelText.text = LocalizationPackage.Language.Get("MAX", "General", "max");
				}else{
					shipIcon.levelText.text = ps.level.ToString();
				}
				
				// Remembers the first owned ship in list order as the initial selection.
				if(selectedPlayerShipId == 0)
				{
					selectedShipCounter = i;
					selectedPlayerShipId = ps.id;
				}
				
				break;
			}
        }

        // If no ship is owned, selectedShipCounter stays 0, so the first listed ship is shown
        // while selectedPlayerShipId stays 0.
        selectedShipId = shipyardShipsOrdered[selectedShipCounter].ship.id; 
        // The prefab is itself a scene object, and it is hidden once it has been cloned.
        shipIconPrefab.SetActive(false);
    }
	
	
	/// <summary>
	/// Switches to the ship at list index id and finds the player's instance of it, leaving
	/// selectedPlayerShipId at 0 for a ship the player lacks. The resource bar is shown only for
	/// such ships, so costs can be compared. During tutorial step 5 the arrow points at the unlock
	/// button when the tutorial ship is chosen, and back at that ship's icon otherwise. It ends by
	/// hiding the inventory panel and refreshing the details.
	/// </summary>
	public void SelectShip(int id){
		selectedShipCounter = id;
		selectedShipId = shipyardShipsOrdered[selectedShipCounter].ship.id;
		selectedPlayerShipId = 0;
		displayedPlayerShipSkinId = 0;
		foreach(KeyValuePair<long, PlayerShip> entry in GameState.me.ships) {
			PlayerShip playerShip = entry.Value;
			if(playerShip.ship.id == selectedShipId){
				if(selectedPlayerShipId == 0){
					selectedPlayerShipId = playerShip.id;
				}
				break;
			}
		}
		HangarShip shipyardShip = shipyardShips[selectedShipId];
		
		if(shipyardShip.owned)
		{
			ResourcesPanel.current.Hide();
		}else{
			ResourcesPanel.current.Show();
		}

		// Check Ship1 Tutorial
		if( GameState.me.tutorial == 5 )
		{
			if( selectedShipId == TutorialController.UNLOCK_SHIP1_ID )
			{
	            tutorialController.TrackGameObject(null);
	            tutorialController.positionTutorialArrow(unlockShipButton.transform.position);
			}
			else
			{
				GameObject ship1Icon = GetShipIcon(TutorialController.UNLOCK_SHIP1_ID);
				if (ship1Icon != null) {
					tutorialController.TrackGameObject(ship1Icon);
				}
			}
		}

		DeactivateInventoryPanel();
		SetCurrentShipDetails();
	}
	
	
	/// <summary>
	/// Queues the switch so it happens after any pending save. If that save is refused or fails,
	/// the switch does not happen.
	/// </summary>
	public void SelectNextShip(int id){	
		selectedNextShipIndex = id;
		saveEquipmentCallBack = SaveEquipmentCallBack.SelectDifferentShip;
		if(equimentsChanged){			
			SaveEquipment();			
		}else{
			ProcessChangeShip();
		}
	}
	
	/// <summary>
	/// Redraws each slot holder. A holder is cleared, then filled with the first equipped item on
	/// the selected ship whose type and itemOrder match its own, and a holder with no match stays
	/// hidden.
	/// </summary>
	public void UpdateEquippedSlots()
	{
        {
			EquipmentNewGUIIcon equipmentItemIcon;
			EquipmentIconEquippedHolder eIconHolder;
	        for (int i = 0; i < equipContainers.Count(); i++)
	        {
				eIconHolder = equipContainers[i].GetComponent<EquipmentIconEquippedHolder>();
	            equipmentItemIcon = eIconHolder.itemHolderIcon;
	            equipmentItemIcon.equipmentItem = null;
	            equipmentItemIcon.gameObject.SetActive(false);
	            equipmentItemIcon.tickImage.SetActive(false);

	            foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
	            {
	                EquipmentItem equipmentItem = entry.Value;
	                if (!equipmentItem.isEquipped)
	                {
	                    continue;
	                }

                    if (equipmentItem.shipId != selectedPlayerShipId)
                    {
                        continue;
                    }

                    if (equipmentItem.inventory.itemType == (int)eIconHolder.itemType && equipmentItem.itemOrder == eIconHolder.itemOrder)
	                {
	                    if (equipmentItem.inventory.level >= Rarity.GetMaxLevel(equipmentItem.inventory.rarity))
	                    {
	                        equipmentItemIcon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
	                    }
	                    else
	                    {
	                        equipmentItemIcon.levelLabel.text = equipmentItem.inventory.level.ToString();
	                    }
						
						StartCoroutine(Utils.SetTextureAssetBundle(equipmentItem.inventory.item.iconNameThumb, equipmentItemIcon.sprt, equipmentItem.inventory.item.textureType));
	                    equipmentItemIcon.equipmentItem = equipmentItem;
	                    equipmentItemIcon.SetRarityStars();
	                    equipmentItemIcon.gameObject.SetActive(true);

	                    break;
	                }
	            }

	        }
        }
	}

	/// <summary>
	/// Rebuilds invstats for the selected ship's fitted items. Plain stats are summed per key,
	/// except Accuracy on type 1 items, which is averaged across them. Passive skill effects are
	/// then added into their actionTarget key. shipStats is only read, to scale effects.
	/// </summary>
	public void CombineInventoryStats(Dictionary<string, float> shipStats){
		invstats.Clear();
		effectStats.Clear();
		int countWeapon = 0;
		float accuracyWeapon = 0f;
		bool isWeapon = false;

        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
			EquipmentItem ei = entry.Value;
			if(ei.shipId != selectedPlayerShipId || !ei.isEquipped){
				continue;
			}

			if(ei.inventory.itemType == 1){
				countWeapon++;
				isWeapon = true;
			}else{
				isWeapon = false;
			}
            Dictionary<string, float> itemStats = ei.inventory.GetStatsVal(0, 0);
            for (int i = 0, c = ei.inventory.skills.Count; i < c; i++)
            {
                PlayerInventorySkill sp = ei.inventory.skills[i];
                if (sp.effects != null)
                {
                    SkillEffect se;
                    for (int j = 0; j < sp.effects.Count; j++)
                    {
                        se = sp.effects[j];
                        // Only effects with triggerAt 0 and target 0, 1 or 7 are gathered. Other
                        // effects do not enter the hangar totals.
                        if (se.triggerAt == 0 && (se.target == 0 || se.target == 1 || se.target == 7))
                        {
                            effectStats.Add(se);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, float> invEntry in itemStats)
            {
                string key = invEntry.Key;
                float value = invEntry.Value;

                // Accuracy from type 1 items is summed apart from other stats and averaged after
                // the loop.
                if (key == "Accuracy" && isWeapon != false)
                {
                    accuracyWeapon += value;
                    continue;
                }

                if (invstats.ContainsKey(key))
                {
                    invstats[key] = invstats[key] + value;
                }
                else
                {
                    invstats[key] = value;
                }
            }
        }

		int len = effectStats.Count;
		SkillEffect effect;
		float valueOnBase;

		// Each effect adds effectValueBase plus effectValue, scaled by the ship-plus-item total of
		// valueOf when that is set. With valueOf HP, effectValue 0.1, base 0, ship HP 1000 and
		// item HP 200, 120 is added to actionTarget. Effects apply in list order, so a later
		// effect sees totals raised by earlier ones.
		for(int i=0; i < len; i++){
			effect = effectStats[i];
			if(effect.valueOf != null && effect.valueOf != string.Empty){
				float invTotal = invstats.ContainsKey(effect.valueOf) ? invstats[effect.valueOf] : 0; 
				float shipTotal = (shipStats.ContainsKey(effect.valueOf)? shipStats[effect.valueOf] : 0);
				valueOnBase = effect.effectValueBase + effect.effectValue * (shipTotal+invTotal);
			}else{
				valueOnBase = effect.effectValueBase + effect.effectValue;
			}
			
			if(invstats.ContainsKey(effect.actionTarget)){
				invstats[effect.actionTarget] = invstats[effect.actionTarget] + valueOnBase;
			}else{
				invstats[effect.actionTarget] = valueOnBase;
			}
		}

		// With no type 1 items, accuracy is set to 0, which discards accuracy from other items and
		// effects. Otherwise two type 1 items with 0.8 and 0.6 average to 0.7, and adding 0.05
		// from other sources gives 0.75.
		if( countWeapon <= 0 ){
			invstats["Accuracy"]=0;
		}else{
			float baseAccuracy = 0f;
			if( invstats.ContainsKey("Accuracy") ){
				baseAccuracy = invstats["Accuracy"];
 			}
			invstats["Accuracy"]= (accuracyWeapon/countWeapon) + baseAccuracy;
		}
	}

	/// <summary>
	/// Sums one stat across the selected ship's fitted items by parsing each item's formatted value
	/// from GetStats(0, 0, false) as a float. Items without the key add nothing, and the total is
	/// returned as a string.
	/// </summary>
	public string GetItemStats(string field)
	{
		float val = 0f;
        foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
        {
			EquipmentItem ei = entry.Value;
			if(ei.shipId != selectedPlayerShipId || !ei.isEquipped){
				continue;
			}
			
			Dictionary<String, String> itemStatsFormat = ei.inventory.GetStats(0, 0, false);

            if (itemStatsFormat.ContainsKey(field))
            {
                val += float.Parse( itemStatsFormat[field] );
            }
		}

		return val.ToString();
	}

    /// <summary>
    /// Unequips the item, drops it from the equippable set and refreshes the list. An unknown id is
    /// ignored.
    /// </summary>
    public void RemoveItem(long inventoryId)
    {
        if (equipmentItems.ContainsKey(inventoryId))
        {
            equipmentItems[inventoryId].UnequipItem();
            equipmentItems.Remove(inventoryId);
            
            PopulateInventory();
        }
    }

	/// <summary>
	/// Tests pattern as a case-insensitive regular expression against SystemInfo.deviceModel, so
	/// regex metacharacters in pattern take effect.
	/// </summary>
	private bool IsDeviceType(string pattern)
	{
	    string deviceModel = SystemInfo.deviceModel;
	    if (Regex.IsMatch(deviceModel, pattern, RegexOptions.IgnoreCase))
	    {
	        return true;
	    }
	    return false;
	}

	/// <summary>
	/// Decides whether the selected catalogue ship can be unlocked, optionally showing the reason,
	/// and stores the ship in currentSelectedShipyardShip for UnlockShip and UnlockShipResult. A
	/// locked ship passes only through the device rule for ship id 8, or once purchased premium
	/// currency reaches unlockUnobtainium. An unlocked ship with an unlockUnobtainium requirement
	/// fails. Other ships pass if credits, mineral and unobtainium each cover the cost, checked in
	/// that order so only the first shortfall is reported.
	/// </summary>
	private bool CanUnlockShip(bool showErrorMessage = false){
		currentSelectedShipyardShip = shipyardShips[selectedShipId];

		if(currentSelectedShipyardShip.ship.isLocked)
		{
			if(currentSelectedShipyardShip.ship.id == 8 && IsDeviceType("samsung"))
			{
				return true;
			}
			if(currentSelectedShipyardShip.ship.unlockUnobtainium > 0 && GameState.me.currencyPremiumPurchased >= currentSelectedShipyardShip.ship.unlockUnobtainium){
	            return true;
			}

			if(showErrorMessage)
			{
				MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(10). Please contact support.", MessageControllerNew.Type.Close);
			}
			return false;
		}

		if(currentSelectedShipyardShip.ship.unlockUnobtainium > 0)
		{
			if(showErrorMessage)
            {
                MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(11). Please contact support.", MessageControllerNew.Type.Close);
            }
            return false;
        }

        // A credits shortfall offers the buy-more-credits shop on confirm. Mineral and unobtainium
        // shortfalls only inform.
        if (GameState.me.credits < currentSelectedShipyardShip.ship.credits)
        {
            if (showErrorMessage)
            {
                string errorMsg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("CREDITS", "General")) + ".\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".\n" + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";
                MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Confirm, ShopPopupController.ShowBuyMoreCredits);
            }
			return false;
		}

		if(GameState.me.mineral < currentSelectedShipyardShip.ship.mineral){
			if(showErrorMessage)
			{
				string errorMsg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("MINERAL", "General")) + ".\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
				MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(GameState.me.unobtanium < currentSelectedShipyardShip.ship.unobtainium){
			if(showErrorMessage)
			{
				string errorMsg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ".";
				MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks with messages before asking for confirmation, and confirming calls UnlockShip.
	/// </summary>
	public void UnlockShipButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");

        if (!CanUnlockShip(true))
        {
            return;
        }

		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CONFIRM_PURCHASE", "General"), MessageControllerNew.Type.Confirm, UnlockShip);
	}
	
	/// <summary>
	/// Disables the button while the request runs and repeats the check silently, since balances
	/// may have changed while the confirmation was open. The button is re-enabled on each failure
	/// path, network errors included.
	/// </summary>
	public void UnlockShip(){
		unlockShipButton.interactable = false;
		currentSelectedShipyardShip = shipyardShips[selectedShipId];
		if(CanUnlockShip() == false){
			unlockShipButton.interactable = true;
			return;
		}
		
		AudioManager.current.play_sfx("UI/sfx_ui_click");

		WWWForm wForm = new WWWForm ();
        wForm.AddField("token", GameState.token);
        wForm.AddField("shipId", currentSelectedShipyardShip.ship.id.ToString());

		// An unlock through the device rule is flagged to the server with an extra form field.
		if(currentSelectedShipyardShip.ship.id == 8 && IsDeviceType("samsung"))
		{
			wForm.AddField("isSamsung", "1");
		}
			
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
        BgServer.CreatePost("player/ship/unlock3", wForm, null, true, null).Subscribe((result) =>
        {
            UnlockShipResult(result);
        }, (e) =>
        {
            BgServer.ErrorResponse(e,"Error Unlock Ship", true);
            unlockShipButton.interactable = true;
        });
	}
	
	/// <summary>
	/// Success requires both status and id in the reply, and the new PlayerShip starts at level 1
	/// with 0 xp. Resources are deducted locally only when the ship had no unlockUnobtainium
	/// requirement, which matches the cost rows shown for such ships. Items granted with the ship
	/// go into the inventory cache, and InitInventory rebuilds equipmentItems before SelectShip
	/// refreshes the view.
	/// </summary>
	void UnlockShipResult(string result){
        JSONNode jsonObject = JSON.Parse(result);
        if (jsonObject["error"].Value != null && jsonObject["msg"] != null)
        {
            MessageControllerNew.ShowMessage("Error unlocking ship. Error Code: " + jsonObject["msg"].Value, MessageControllerNew.Type.Close);
            unlockShipButton.interactable = true;
            return;
        }
        else if (jsonObject["status"] != null && jsonObject["id"] != null)
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("UNLOCKED", "General") + "!", MessageControllerNew.Type.Close);
            //add ship to player list
            PlayerShip playerShip = new PlayerShip();
            playerShip.id = jsonObject["id"].AsLong;
            playerShip.xp = 0;
            playerShip.level = 1;
            playerShip.status = 1;
            playerShip.ship = currentSelectedShipyardShip.ship;
            playerShip.shipclass = playerShip.ship.shipClass;

            GameState.me.ships[playerShip.id] = playerShip;

            if (playerShip.ship.unlockUnobtainium == 0)
            {
                GameState.me.credits -= playerShip.ship.credits;
                ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);

                GameState.me.mineral -= playerShip.ship.mineral;
                ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);

                GameState.me.unobtanium -= playerShip.ship.unobtainium;
                ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
            }

            if (jsonObject["items"] != null)
            {
                for (int i = 0; i < jsonObject["items"].Count; i++)
                {
                    PlayerInventory pinv = new PlayerInventory();
                    pinv.initInventory(jsonObject["items"][i]);
                    GameState.me.inventory.Add(pinv.id, pinv);
                }
                InitInventory();
            }
            //unlock and change
            currentSelectedShipyardShip.shipIcon.shipRawImage.color = Color.white;

            currentSelectedShipyardShip.shipIcon.levelText.gameObject.SetActive(true);
            currentSelectedShipyardShip.owned = true;

            SelectShip(selectedShipCounter);
			
			//if unlocked ship 1
			if( playerShip.ship.id == TutorialController.UNLOCK_SHIP1_ID && GameState.me.tutorial == 5 )
			{
				TutorialController.StartConversation("UnlockShip1");
				TutorialController.UpdateTutorialProgress(6);
				
				tutorialController.TrackGameObject(null);
			}

            System.Collections.Generic.IDictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("c", GameState.me.ships.Count);
        }
        else//error
        {
            MessageControllerNew.ShowMessage("Error unlocking ship. Error Code: " + result, MessageControllerNew.Type.Close);
            unlockShipButton.interactable = true;
        }

    }

    /// <summary>
    /// Hides the leader button while the request runs, so it cannot be pressed twice. The error
    /// path shows it again if current is still set.
    /// </summary>
    public void SetLeader(int crewId)
    {
        inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);

        WWWForm wForm = new WWWForm();
        wForm.AddField("token", GameState.token);
        wForm.AddField("profile", crewId.ToString());

        BgServer.CreatePost("player/profile", wForm, null, false, null).Subscribe((result) =>
        {
            SaveProfileResult(result, crewId);
        }, (e) =>
        {
            BgServer.ErrorResponse(e, "Error save profile", true);
            if (current != null) inventoryPanelSetAsLeaderButton.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Returns without touching UI when current is null. Any other reply brings the button back,
    /// but only Status "1" records the crew as leader and shows it as the current leader.
    /// </summary>
    void SaveProfileResult(string result, int crewId)
    {
        if (current == null)
        {
            return;
        }

        JSONNode ship = JSON.Parse(result);
        inventoryPanelSetAsLeaderButton.gameObject.SetActive(true);

        if (ship["Status"] == null || ship["Status"].Value != "1")
        {
            MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }

        GameState.me.profile = crewId;

		inventoryPanelSetAsLeaderButton.enabled = false;
		inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("LEADER", "General", "LEADER");
    }



    /// <summary>
    /// Queues Exit and saves. The scene changes only after a successful save, or at once when
    /// nothing changed, so a refused save keeps the player in the hangar.
    /// </summary>
    public void BackToMainMenuButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        saveEquipmentCallBack = SaveEquipmentCallBack.Exit;
        SaveEquipment();
    }

    /// <summary>
    /// Waits for the end of the frame so rendering has finished before ReadPixels copies the screen
    /// into an RGB texture. The PNG bytes are posted to the Facebook Graph me/photos endpoint, and
    /// ScreenshotResult logs the reply.
    /// </summary>
    public IEnumerator TakeScreenshot()
    {
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        byte[] screenshot = tex.EncodeToPNG();

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "InteractiveConsole.png");       // PNG
        FB.API("me/photos", Facebook.HttpMethod.POST, ScreenshotResult, wwwForm);
    }

    public void ScreenshotResult(FBResult result)
    {
        Debug.Log("Screenshot done" + result.Text);
    }

	/// <summary>
	/// Opens the skin carousel on the default style (index 0), hides the upgrade button and slot
	/// icons, and shows resources for cost comparison.
	/// </summary>
	private void ShowShipSkinPanel()
	{
		upgradeShipButton.gameObject.SetActive(false);
		shipSkinPanel.SetActive(true);
		pnlEquipIcons.SetActive(false);
		ResourcesPanel.current.Show();

		displayedPlayerShipSkinId = 0;
		SelectShipSkin(0);
	}
	
	public void ShowShipSkinPanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShowShipSkinPanel();
	}
	
	/// <summary>
	/// Closing puts back the skin the player ship actually uses, undoing any preview.
	/// </summary>
	private void CloseShipSkinPanel()
	{
		upgradeShipButton.gameObject.SetActive(true);
		shipSkinPanel.SetActive(false);
		pnlEquipIcons.SetActive(true);
		ResourcesPanel.current.Hide();

		ShowInUseShipSkin(selectedShip,GameState.me.ships[selectedPlayerShipId].skin, currentLoadedShipModel);
	}
	
	public void CloseShowShipSkinPanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		CloseShipSkinPanel();
	}
	
	/// <summary>
	/// Returns the model to its base textures. Each material whose texture name matches the
	/// displayed skin's names, or the base names when no skin is displayed, gets the textures
	/// captured in UpdateShip3DModel. Use is disabled when the ship already has no skin (skinId 0).
	/// Finally the displayed skin and displayedPlayerShipSkinId go back to the default markers,
	/// which UseShipSkin sends as 0.
	/// </summary>
	private void ResetShipSkin()
	{
		string body = string.Empty;
		string weapon = string.Empty;
		if(displayedShipSkin == null || displayedShipSkin.body == string.Empty)
		{
			body = selectedShip.textureBody;
			weapon = selectedShip.textureWeapon;
		}
		else
		{
			body = displayedShipSkin.body;
			weapon = displayedShipSkin.weapon;
		}
		
		Component[] componentRenderers = currentLoadedShipModel.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in componentRenderers){
			Material[] mats = renderer.materials;
			int matLen = mats.Length;
			for(int i=0;i<matLen;i++){
				Material busyMat = mats[i];
				Texture _texture = busyMat.GetTexture("_MainTex");
				if(_texture.name == body){
					busyMat.SetTexture("_MainTex", selectedShipBaseTextureBody);
				}
				if(_texture.name == weapon){
					busyMat.SetTexture("_MainTex", selectedShipBaseTextureWeapon);
				}
			}
		}
		
		//Added the other 1 for the default style
		shipSkinNumberText.text = LocalizationPackage.Language.Get("STYLE", "General", "Style") + ": 1/" + (selectedShip.skinList.Count+1) + " : "+LocalizationPackage.Language.Get("DEFAULT", "General", "Default");
		useShipSkinButton.gameObject.SetActive(true);
		if(GameState.me.ships[selectedPlayerShipId].skinId == 0)
		{
			useShipSkinButton.interactable = false;
			shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");
		}else{
			useShipSkinButton.interactable = true;
			shipSkinCostText.text = LocalizationPackage.Language.Get("DEFAULT", "General");
		}
		
		shipSkinCostCreditsPanel.SetActive(false);
		shipSkinCostMineralPanel.SetActive(false);
		shipSkinCostUnobtainiumPanel.SetActive(false);
		
		displayedShipSkin = new ShipSkin();
		
		unlockShipSkinButton.gameObject.SetActive(false);
		displayedPlayerShipSkinId = 0;
	}
	
	/// <summary>
	/// Previews style newIndex. Index 0 resets to the default. Otherwise the newIndex-th entry of
	/// the ship's skinList, in dictionary enumeration order, becomes displayedShipSkin. Ownership
	/// is looked up by skin id in GameState.me.shipSkins and decides between the Use and Unlock
	/// buttons. Textures are swapped from the names captured at the start to the new skin's names.
	/// </summary>
	private void SelectShipSkin(int newIndex)
	{
		//switch back to current on ship model
		//switch to newIndex appearance
		
		string oldBody = string.Empty;
		string oldWeapon = string.Empty;
		if(displayedShipSkin == null || displayedShipSkin.body == null || displayedShipSkin.body == string.Empty)
		{
			oldBody = GameState.me.ships[selectedPlayerShipId].ship.textureBody;
			oldWeapon = GameState.me.ships[selectedPlayerShipId].ship.textureWeapon;
		}
		else
		{
			oldBody = displayedShipSkin.body;
			oldWeapon = displayedShipSkin.weapon;
		}
		
		//index 0 goes to default
		if(newIndex == 0)
		{
			selectedPlayerShipSkinIndex = newIndex;
			ResetShipSkin();
			return;
		}
		
		
		
		// i counts skins from 1 so that it lines up with newIndex, where 0 is the default. For the
		// second skin i is 2, and the style counter shows 3 of skinList.Count + 1.
		int i = 1;
		displayedShipSkin = new ShipSkin();
        foreach (KeyValuePair<int, ShipSkin> entry in GameState.me.ships[selectedPlayerShipId].ship.skinList)
        {
            if (i == newIndex)
			{
				displayedShipSkin = entry.Value;
				selectedPlayerShipSkinIndex = i;
				break;
			}
			i++;
		}
		
		// A skin without a body texture name is not previewed, and the panel is left as it was.
		if(displayedShipSkin.body == string.Empty)
		{
			return;
		}
		
		bool isAlreadyUnlocked = false;
		bool unlockable = false;
        foreach (KeyValuePair<long, PlayerShipSkin> kvp in GameState.me.shipSkins)
        {
            if (kvp.Value.skin.id == displayedShipSkin.id)
            {
				displayedPlayerShipSkinId = kvp.Key;
				isAlreadyUnlocked = true;
				break;
			}
		}
		
		if(isAlreadyUnlocked)
		{
			unlockShipSkinButton.gameObject.SetActive(false);
			useShipSkinButton.gameObject.SetActive(true);
			
			if(GameState.me.ships[selectedPlayerShipId].skinId == displayedShipSkin.id)
			{
				useShipSkinButton.interactable = false;
				shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");
			}else{
				useShipSkinButton.interactable = true;
				shipSkinCostText.text = LocalizationPackage.Language.Get("UNLOCKED", "General", "Unlocked");
			}
		}
		else
		{
			unlockShipSkinButton.gameObject.SetActive(true);
			useShipSkinButton.gameObject.SetActive(false);
			shipSkinCostText.text = LocalizationPackage.Language.Get("COST", "General", "Cost") + ":";
			
			// A skin with no cost at all, or with an unobtainium price of 100000 or more, is shown
			// as not available with Unlock disabled. Setting unlockable to true here suppresses
			// the cost rows below.
			if( (displayedShipSkin.credits <= 0 && displayedShipSkin.mineral <= 0 && displayedShipSkin.unobtainium <= 0) || 
				(displayedShipSkin.unobtainium >= 100000)
			   )
			{
				unlockShipSkinButton.interactable = false;
				shipSkinCostText.text = LocalizationPackage.Language.Get("NOT_AVAILABLE", "General", "NOT AVAILABLE");
				
				unlockable = true;
			}
			else
			{
				unlockShipSkinButton.interactable = true;
			}
			
		}
		
		//Added the 1 for the default style
		shipSkinNumberText.text = LocalizationPackage.Language.Get("STYLE", "General", "Style") + ": " + (i+1) + "/" + (selectedShip.skinList.Count+1) + " : "+displayedShipSkin.name;

		
		// Cost rows are hidden first. Each nonzero cost is then shown for unowned, available
		// skins, in red when the balance falls short.
		HideShipSkinCostPanels();
		if(displayedShipSkin.credits > 0 && 
		   !isAlreadyUnlocked &&
			unlockable == false)
		{
			shipSkinCostCreditsPanel.SetActive(true);
			shipSkinCostCreditsText.text = string.Format("{0:n0}", displayedShipSkin.credits);
			
			
			if(GameState.me.credits >= displayedShipSkin.credits){
				shipSkinCostCreditsText.color = Color.white;
			}else{
				shipSkinCostCreditsText.color = redColor;
			}
		}
		
		if(displayedShipSkin.mineral > 0 && 
		   !isAlreadyUnlocked &&
		   unlockable == false)
		{
			shipSkinCostMineralPanel.SetActive(true);
			shipSkinCostMineralText.text = string.Format("{0:n0}", displayedShipSkin.mineral);
			
			if(GameState.me.mineral >= displayedShipSkin.mineral){
				shipSkinCostMineralText.color = Color.white;
			}else{
				shipSkinCostMineralText.color = redColor;
			}
		}
		
		if(displayedShipSkin.unobtainium > 0 && 
		   !isAlreadyUnlocked &&
		   unlockable == false)
		{
			shipSkinCostUnobtainiumPanel.SetActive(true);
			shipSkinCostUnobtainiumText.text = string.Format("{0:n0}", displayedShipSkin.unobtainium);
			
			if(GameState.me.unobtanium >= displayedShipSkin.unobtainium){
				shipSkinCostUnobtainiumText.color = Color.white;
			}else{
				shipSkinCostUnobtainiumText.color = redColor;
			}
		}
		
		
		// Both swaps run as coroutines and replace the textures named oldBody and oldWeapon on the
		// current model.
		StartCoroutine(Utils.SetSimpleShipTexture(displayedShipSkin.body, oldBody, currentLoadedShipModel));
		StartCoroutine(Utils.SetSimpleShipTexture(displayedShipSkin.weapon, oldWeapon, currentLoadedShipModel));
	}
	
	void HideShipSkinCostPanels()
	{
		shipSkinCostCreditsPanel.SetActive(false);
		shipSkinCostMineralPanel.SetActive(false);
		shipSkinCostUnobtainiumPanel.SetActive(false);
	}
	
	/// <summary>
	/// Steps back through 0 to skinList.Count with wrap-around. With 3 skins, stepping back from
	/// the default (0) lands on 3.
	/// </summary>
	private void SelectPreviousShipSkin()
	{
		selectedPlayerShipSkinIndex--;

		if(selectedPlayerShipSkinIndex < 0)
		{
			selectedPlayerShipSkinIndex = GameState.me.ships[selectedPlayerShipId].ship.skinList.Count;
		}
		SelectShipSkin(selectedPlayerShipSkinIndex);
	}
	
	/// <summary>
	/// Steps forward with wrap-around. With 3 skins, stepping forward from 3 returns to the default
	/// (0).
	/// </summary>
	private void SelectNextShipSkin()
	{
		selectedPlayerShipSkinIndex++;

        if (selectedPlayerShipSkinIndex > GameState.me.ships[selectedPlayerShipId].ship.skinList.Count)
        {
			selectedPlayerShipSkinIndex = 0;
		}
		SelectShipSkin(selectedPlayerShipSkinIndex);
	}
	
	public void SelectPreviousShipSkinButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		SelectPreviousShipSkin();
	}
	
	public void SelectNextShipSkinButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		SelectNextShipSkin();
	}
	
	public void UseShipSkinButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		
		UseShipSkin();
	}
	
	/// <summary>
	/// Posts the previewed skin for the selected player ship, where displayedPlayerShipSkinId 0
	/// asks for the default look.
	/// </summary>
	private void UseShipSkin()
	{
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose);
		
		WWWForm wForm = new WWWForm ();
        wForm.AddField("token", GameState.token);
        wForm.AddField("userShipId", selectedPlayerShipId.ToString());
        wForm.AddField("userShipSkinId", displayedPlayerShipSkinId.ToString());
        
        BgServer.CreatePost ("player/ship/equipskin", wForm, null, true, null).Subscribe((result) =>
        {
			UseShipSkinResult(result);
        }, (e) =>
        {
			BgServer.ErrorResponse(e, "Error using ship style", true);
        });
	}
	
	/// <summary>
	/// On Status "1" the Use button shows In Use, and the player ship's skin and hangar icon follow
	/// the choice. An id of 0 clears the skin and restores the ship's own icon.
	/// </summary>
	void UseShipSkinResult(string result){
		MessageControllerNew.Hide();

        JSONNode ship = JSON.Parse(result);

        if (ship["Status"] == null || ship["Status"].Value != "1")
        {
            MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }

        useShipSkinButton.interactable = false;
		shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");
		
		if(displayedPlayerShipSkinId == 0)
		{
			GameState.me.ships[selectedPlayerShipId].skinId = 0;
			GameState.me.ships[selectedPlayerShipId].skin = null;
			
			StartCoroutine(Utils.SetTextureAssetBundle(GameState.me.ships[selectedPlayerShipId].Icon, shipyardShips[selectedShipId].shipIcon.shipRawImage, Utils.TextureType.Ship));
		}
		else
		{
			GameState.me.ships[selectedPlayerShipId].skinId = displayedShipSkin.id;
			GameState.me.ships[selectedPlayerShipId].skin = displayedShipSkin;
			
			StartCoroutine(Utils.SetTextureAssetBundle(displayedShipSkin.icon, shipyardShips[selectedShipId].shipIcon.shipRawImage, Utils.TextureType.Ship));
		}
	}
	
	/// <summary>
	/// Checks balances with messages first, and confirmation then runs UnlockShipSkin.
	/// </summary>
	public void UnlockShipSkinButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");

        if (!CanUnlockShipSkin(true))
        {
            return;
        }

		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CONFIRM_PURCHASE", "General"), MessageControllerNew.Type.Confirm, UnlockShipSkin);
	}
	
	/// <summary>
	/// Applies the same balance checks as CanUnlockShip to the previewed skin's costs, and reports
	/// only the first shortfall.
	/// </summary>
	private bool CanUnlockShipSkin(bool showErrorMessage = false)
	{
		if(GameState.me.credits < displayedShipSkin.credits){
			if(showErrorMessage)
			{
                string errorMsg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("CREDITS", "General")) + ".\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".\n" + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";
                MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Confirm, ShopPopupController.ShowBuyMoreCredits);
			}
			return false;
		}

		if(GameState.me.mineral < displayedShipSkin.mineral){
			if(showErrorMessage)
			{
				string errorMsg  = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("MINERAL", "General")) + ".\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
				MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(GameState.me.unobtanium < displayedShipSkin.unobtainium){
			if(showErrorMessage)
			{
				string errorMsg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ".";
				MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Posts the skin purchase for the selected player ship, and UnlockShipSkinResult handles the
	/// reply.
	/// </summary>
	private void UnlockShipSkin()
	{
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
		
		WWWForm wForm = new WWWForm ();
        wForm.AddField("token", GameState.token);
        wForm.AddField("userShipId", selectedPlayerShipId.ToString());
        wForm.AddField("shipSkinId", displayedShipSkin.id.ToString());
        
        BgServer.CreatePost ("player/ship/unlockskin", wForm, null, true, null).Subscribe((result) =>
        {
			UnlockShipSkinResult(result);
        }, (e) =>
        {
			BgServer.ErrorResponse(e,"Error unlock ship style", true);
        });
	}
	
	/// <summary>
	/// Fails when status is missing or error is present, showing msg when the reply has one. On
	/// success the panel switches to Use. When the reply includes an id, the new skin record is
	/// cached and that id becomes displayedPlayerShipSkinId, so Use can send it. Costs are then
	/// deducted locally and the resource bar updated.
	/// </summary>
	void UnlockShipSkinResult(string result){
		JSONNode jsonObject = JSON.Parse(result);
        if (jsonObject["status"] == null || jsonObject["error"] != null)
        {
            if (jsonObject["msg"] != null)
            {
                MessageControllerNew.ShowMessage("Error unlocking style. Error Code: " + jsonObject["msg"].Value, MessageControllerNew.Type.Close);
            }
            else
            {
                MessageControllerNew.ShowMessage("Error unlocking style. Error Code: " + result, MessageControllerNew.Type.Close);
            }
            return;
        }

        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("UNLOCKED", "General") + "!", MessageControllerNew.Type.Close);

        unlockShipSkinButton.gameObject.SetActive(false);
        useShipSkinButton.gameObject.SetActive(true);
        useShipSkinButton.interactable = true;
        shipSkinCostText.text = LocalizationPackage.Language.Get("UNLOCKED", "General");

        HideShipSkinCostPanels();

        if (jsonObject["id"] != null)
        {
            PlayerShipSkin playerShipSkin = new PlayerShipSkin();
            playerShipSkin.id = jsonObject["id"].AsLong;
            playerShipSkin.shipId = selectedPlayerShipId;
            playerShipSkin.skinId = displayedShipSkin.id;
            playerShipSkin.userId = GameState.me.id;
            playerShipSkin.skin = displayedShipSkin;
            GameState.me.shipSkins.Add(playerShipSkin.id, playerShipSkin);
            displayedPlayerShipSkinId = playerShipSkin.id;
        }

        GameState.me.credits -= displayedShipSkin.credits;
        GameState.me.mineral -= displayedShipSkin.mineral;
        GameState.me.unobtanium -= displayedShipSkin.unobtainium;

        ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);

        ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);

        ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
    }
	
	/// <summary>
	/// Applies the player's skin to the model, swapping from whatever is displayed now. A null skin
	/// falls back to ResetShipSkin and the base textures.
	/// </summary>
	public void ShowInUseShipSkin(Ship ship, ShipSkin playerShipSkin, GameObject shipModel)
	{
		string oldBody = string.Empty;
		string oldWeapon = string.Empty;
		if(displayedShipSkin == null || displayedShipSkin.body == null || displayedShipSkin.body == string.Empty)
		{
			oldBody = GameState.me.ships[selectedPlayerShipId].ship.textureBody;
			oldWeapon = GameState.me.ships[selectedPlayerShipId].ship.textureWeapon;
		}
		else
		{
			oldBody = displayedShipSkin.body;
			oldWeapon = displayedShipSkin.weapon;
		}

		if(playerShipSkin == null)
		{
			ResetShipSkin();
		}
		else
		{
			displayedShipSkin = playerShipSkin;
			
			StartCoroutine(Utils.SetSimpleShipTexture(playerShipSkin.body, oldBody, shipModel));
			StartCoroutine(Utils.SetSimpleShipTexture(playerShipSkin.weapon, oldWeapon, shipModel));
		}
	}
	
	/// <summary>
	/// Finds the ship's index in shipyardShipsOrdered and looks up the icon by the "icon" plus
	/// index name that PopulateShips gave it. Returns null when the ship is not listed or no active
	/// object with that name exists.
	/// </summary>
	public GameObject GetShipIcon(int shipId)
	{
		int iconIndex = -1;
		GameObject shipIcon = null;
		for(int i=0;i<shipyardShipsOrdered.Count;i++){
			if(shipyardShipsOrdered[i].ship.id == shipId)
			{
				iconIndex = i;
				break;
			}
		}
		
		if(iconIndex != -1){
			shipIcon = GameObject.Find("icon" + iconIndex);
		}
		
		return shipIcon;
	}
	
    /// <summary>
    /// Wrapped in try/catch so a missing reference is logged instead of stopping Start. Assignments
    /// after the failing line are skipped.
    /// </summary>
    private void UpdateUITranslations() {
	 try
	 {
	 	txtSetFlagshipButton.text = LocalizationPackage.Language.Get("SET_FLAGSHIP", "General");
        txtFlagshipButton.text = LocalizationPackage.Language.Get("FLAGSHIP_TO_UPPER", "Game Terms");
		  hpLabel.text = LocalizationPackage.Language.Get("HULL_POINTS", "Game Terms", "HULL POINTS");
        physicalDamageLabel.text = LocalizationPackage.Language.Get("PHYSICAL_DAMAGE_TOUPPER", "Game Terms", "PHYSICAL DAMAGE");
        energyDamageLabel.text = LocalizationPackage.Language.Get("ENERGY_DAMAGE_TOUPPER", "Game Terms", "ENERGY DAMAGE");
        explosiveDamageLabel.text = LocalizationPackage.Language.Get("EXPLOSIVE_DAMAGE_TOUPPER", "Game Terms", "EXPLOSIVE DAMAGE");
        accuracyAndCritLabel.text = LocalizationPackage.Language.Get("ACCURACY_TOUPPER", "Game Terms", "ACCURACY") + " / " + LocalizationPackage.Language.Get("CRITICAL_TOUPPER", "Game Terms", "CRITICAL");
        armorLabel.text = LocalizationPackage.Language.Get("ARMOR_TOUPPER", "Game Terms", "ARMOR");
        resistLabel.text = LocalizationPackage.Language.Get("RESIST_TOUPPER", "Game Terms", "RESIST");
        shieldLabel.text = LocalizationPackage.Language.Get("SHIELD_TOUPPER", "Game Terms", "SHIELD");
        speedLabel.text = LocalizationPackage.Language.Get("ATTACK_SPEED_TOUPPER", "Game Terms", "ATTACK SPEED");
        evadeLabel.text = LocalizationPackage.Language.Get("EVADE_TO_UPPER", "Game Terms", "EVADE") + " %";
        powerLabel.text = LocalizationPackage.Language.Get("POWER_TOUPPER", "Game Terms", "POWER");
        specialNameLabel.text = LocalizationPackage.Language.Get("SHIP_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
	
        WeaponsLabel.text = LocalizationPackage.Language.Get("WEAPONS_TO_UPPER", "Game Terms", "WEAPONS");
        PartsLabel.text = LocalizationPackage.Language.Get("PARTS_TO_UPPER", "Game Terms", "PARTS");
        CaptainLabel.text = LocalizationPackage.Language.Get("CAPTAIN_TO_UPPER", "Game Terms", "CAPTAIN");
        crewDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");
        itemDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");

        crewDetailsSpecialLabel.text = LocalizationPackage.Language.Get("CREW_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
        itemDetailsSpecialLabel.text = LocalizationPackage.Language.Get("SPECIAL", "General", "SPECIAL");
        txtUnlockShipSkinButton.text = LocalizationPackage.Language.Get("UNLOCK", "General");
        txtUnlockShipSkinBackButton.text = LocalizationPackage.Language.Get("BACK", "General");
        txtInventorySort.text = LocalizationPackage.Language.Get("SORT", "General");
        
        txtSortLevelButton.text = LocalizationPackage.Language.Get("LEVEL", "General");
        txtSortRarityButton.text = LocalizationPackage.Language.Get("RARITY", "General");
        txtUseShipSkinButton.text = LocalizationPackage.Language.Get("USE", "General");

        Utils.UpdateButtonTranslationText(backButton, "BACK", "General", "BACK");
        Utils.UpdateButtonTranslationText(upgradeShipButton, "UPGRADE", "General", "UPGRADE");
        Utils.UpdateButtonTranslationText(customizeShipButton, "CUSTOMIZE", "General", "CUSTOMIZE");
		

		Utils.UpdateButtonTranslationText(inventoryPanelSetAsLeaderButton, "SET_LEADER", "General", "SET LEADER");
        Utils.UpdateButtonTranslationText(inventoryPanelPowerUpButton, "POWER_UP", "General", "POWER UP");

        }
        catch (Exception e)
        {
			Debug.LogWarning(e);
        }
	}

    /// <summary>
    /// Saves the selected catalogue ship id as flagship. The local flagship and the buttons change
    /// only in UpdateFlagshipResult, after Status "1".
    /// </summary>
    public void UpdateFlagship()
	{
		if(shipyardShips[selectedShipId] == null || shipyardShips[selectedShipId].ship == null)
		{
			return;
		}
		int flagshipId = shipyardShips[selectedShipId].ship.id;
		
		//save to server
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose);
		WWWForm wForm = new WWWForm();

		wForm.AddField("token", GameState.token);
		wForm.AddField("flagship", flagshipId.ToString());
		Utils.DebugLog("Updating flagship id to: " + flagshipId);
		BgServer.CreatePost("player/profile_flagship", wForm, null, false, null).Subscribe((result) =>
		{
			UpdateFlagshipResult(result);
		}, (e) =>
		{
			BgServer.ErrorResponse(e, "Error Updating Flagship", true);
		});
	}

	void UpdateFlagshipResult(string result)
	{
		MessageControllerNew.Hide();

		JSONNode ship = JSON.Parse(result);

		if (ship["Status"] == null || ship["Status"].Value != "1")
		{
			MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
			return;
		}

		if(shipyardShips[selectedShipId] == null || shipyardShips[selectedShipId].ship == null)
		{
			return;
		}

		GameState.me.flagship = shipyardShips[selectedShipId].ship.id;
		setFlagshipButton.gameObject.SetActive(false);
		currentFlagshipButton.SetActive(true);
	}

    /// <summary>
    /// Ownership is tested by catalogue ship id across all player ships, and tutorial progress is
    /// set to 6 when it is found.
    /// </summary>
    public void CheckIfShip1IsAlreadyUnlocked()
	{
		// If Ship1 is already unlocked... trigger conversation.  Else track
		bool ship1IsUnlocked = false;
		int ship1Id = TutorialController.UNLOCK_SHIP1_ID;
		foreach (KeyValuePair<long, PlayerShip> entry in GameState.me.ships) {
			if (entry.Value.ship.id == ship1Id) {
                ship1IsUnlocked = true;
                break;
            }
        }
		if( ship1IsUnlocked )
		{
			// Ship1 unlocked
			TutorialController.StartConversation("UnlockShip1");
			TutorialController.UpdateTutorialProgress(6);
		}
		else
		{
			// Ship1 not yet unlocked
			GameObject ship1Icon = GetShipIcon(ship1Id);
			if (ship1Icon != null) {
				tutorialController.TrackGameObject(ship1Icon);
			}
		}
	}
	
	public void CheckIfShip2IsAlreadyUnlocked(){

	}
}
