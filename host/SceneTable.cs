// The scene table: what Unity's build settings and scene files hold for the game. Each scene
// has a build index and the scripts it carries, each on a root object named after it, with the
// objects, settings and button listeners its scene file gives them; the engine stand-in fills
// the serialized fields left unset with blank placeholders. A scene whose scripts are not in the
// build yet loads empty and says so.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every registered scene's objects in code, since no scene files are loaded. Program.Main
/// calls Register before EngineRuntime.LoadScene(0), so the table has to be complete before the
/// first scene loads. Each builder wires its objects by assigning to the scripts' public fields and
/// adding click listeners. The object names given to Child become the paths that the click, press
/// and call commands look up.
/// </summary>
public static class SceneTable
{
	/// <summary>
	/// Registers the eight scenes under build indexes 0 to 7, then the prefab hooks. A script type
	/// listed for several scenes (ResourcesPanel, ShopPopupController) gets its own instance in
	/// each scene when that scene loads. Scenes given a null builder get only the camera and one
	/// root object per script.
	/// </summary>
	public static void Register()
	{
		// Index 0 is the scene Program.Main loads first. Preload finds the controller with
		// FindObjectOfType, which works only because Scene's loader adds the script objects before
		// it runs the builder.
		Scene("preload_assets", 0, Preload, typeof(AudioManager), typeof(PreloadAssetBundlesController));
		// No builder here, so the login scene holds just the camera and the LoginController root.
		Scene("login", 1, null, typeof(LoginController));
		// MainMenu and the helpers it calls find most of these twelve scripts by type. A script
		// missing from this list would make that lookup return null and the next field assignment
		// throw.
		Scene("main_menu", 2, MainMenu, typeof(MainMenuController), typeof(ResourcesPanel), typeof(MainMenuTutorialController),
			typeof(StorageController), typeof(ShopPopupController), typeof(DailyLoginRewardController), typeof(AchievementSystemController),
			typeof(SocialAchievementController), typeof(ObjectivesSystemController), typeof(AnnouncementController), typeof(GachaController),
			typeof(GoogleAchievementController));
		// The explore area has no builder, so ExploreBackButton sits alone on its root with no UI
		// around it.
		Scene("explore_area", 3, null, typeof(ExploreBackButton));
		// ShopPopupController is listed here too, because ExploreCombined calls the same Shop
		// builder on its popup canvas.
		Scene("explore_combined", 4, ExploreCombined, typeof(CombinedExploreController), typeof(ResourcesPanel),
			typeof(ResourceNodeController), typeof(GetMoreController), typeof(ShopPopupController));
		// The main menu's hangar button opens this scene by the name "fleet_manage", so that
		// string and this registration have to match.
		Scene("fleet_manage", 5, Hangar, typeof(EquipmentController), typeof(HangarTutorialController), typeof(PowerupController),
			typeof(ResourcesPanel));
		// Combat reparents the CombatInputHandler, CombatEndPanelUnityUI and CombatEndClick roots
		// made by the loader under its canvas, so these three must be listed here.
		Scene("combat2", 6, Combat, typeof(Combat2), typeof(CombatUIUtil), typeof(CombatInputHandler), typeof(CombatEndPanelUnityUI), typeof(CombatEndClick));
		Scene("prologue", 7, null, typeof(PrologueController));
		// This only fills the Prefabs table; it creates no objects.
		Prefabs();
	}

	/// <summary>The prefabs loaded from Resources whose buttons call their own scripts, as their files wire them.</summary>
	static void Prefabs()
	{
		// Each Prefabs entry is keyed by a Resources path and takes the prefab's root object. It
		// wires listeners onto buttons that the prefab's scripts already reference, or adds new
		// child buttons.
		EngineRuntime.Prefabs["GUI/Panels/MessageCanvas"] = prefab => {
			MessageControllerInstance box = prefab.GetComponent<MessageControllerInstance>();
			// Yes confirms and No cancels. The close button and the overlay both only hide the
			// box.
			box.yesButton.onClick.AddListener(box.ConfirmButtonClick);
			box.noButton.onClick.AddListener(box.CancelButtonClick);
			box.closeButton.onClick.AddListener(box.HideButtonClick);
			box.overlayCloseButton.onClick.AddListener(box.HideButtonClick);
			// Listen adds a new CloseButton child under the error panel. The Button object itself
			// has no Text, so element [0] is the label Listen made. Passing true to
			// GetComponentsInChildren includes inactive objects, so the label is found even while
			// the error panel is hidden.
			box.txtErrorCloseButton = Listen(box.errorPanel, "CloseButton", box.HideButtonClick).GetComponentsInChildren<Text>(true)[0];
		};
		EngineRuntime.Prefabs["GUI/ExploreCombined/Stage Node Marker Button"] = prefab => {
			// The Button and the StageNodeMarker are on the same root, so a tap calls that
			// marker's own OnClick.
			prefab.GetComponent<Button>().onClick.AddListener(prefab.GetComponent<StageNodeMarker>().OnClick);
		};
		EngineRuntime.Prefabs["GUI/ExploreCombined/Resource Node Marker Button"] = prefab => {
			ResourceNodeMarker marker = prefab.GetComponent<ResourceNodeMarker>();
			// ResourceNodeController.current is read when the tap happens, not when wiring. The
			// marker passes itself to whichever controller is current at that moment.
			marker.nodeButton.onClick.AddListener(() => ResourceNodeController.current.StartCollect(marker));
		};
		// The store's pack buttons, close button and promotion panel are all wired inside the
		// prefab, one root object.
		EngineRuntime.Prefabs["GUI/Panels/IAPManagerInstance"] = prefab => {
			IAPManagerInstance store = prefab.GetComponent<IAPManagerInstance>();
			// Each pack panel carries its own Button. MainMenuServices sets this array's entry in
			// ArrayLengths to 6.
			foreach (PurchasePackPanel pack in store.buttons) {
				pack.GetComponent<Button>().onClick.AddListener(pack.PurchaseClick);
			}
			// Adds a new CloseButton child on the prefab's root rather than reusing an existing
			// one.
			Listen(prefab, "CloseButton", store.HideButtonClick);
			// The side panel opens the promotions, whose packs each have a buy button.
			Listen(store.sidePromotionPanel, "PromotionsButton", store.ShowPromotionPanel);
			// Closing hides the promotion panel but leaves the store itself open.
			Listen(store.promotionPanel, "CloseButton", store.HidePromotionPanel);
			// The three promotion packs are processed in a fixed order: starter, veteran, admiral.
			foreach (PromotionPack pack in new[] { store.starterPackPanel, store.veteranPackPanel, store.admiralPackPanel }) {
				// Passing false keeps each pack's local placement. Once under promotionPanel, a
				// pack goes inactive whenever that panel is hidden.
				pack.transform.SetParent(store.promotionPanel.transform, false);
				// Each pack gets a BuyButton child that calls that pack's own PurchaseClick.
				Listen(pack.gameObject, "BuyButton", pack.PurchaseClick);
			}
		};
		EngineRuntime.Prefabs["GUI/Panels/AchievementItemPanel"] = prefab => {
			// Rows are prefab copies, so each row's claim button calls back into its own row
			// script.
			AchievementItemPanel row = prefab.GetComponent<AchievementItemPanel>();
			row.claimBtn.onClick.AddListener(row.ClaimButtonClick);
		};
		EngineRuntime.Prefabs["GUI/Panels/ItemDetailsCanvas"] = prefab => {
			DetailsControllerInstance details = prefab.GetComponent<DetailsControllerInstance>();
			// Sell and close both go to the details script that owns the buttons.
			details.sellButton.onClick.AddListener(details.SellButtonClick);
			details.closeButton.onClick.AddListener(details.CloseButtonClick);
		};
	}

	/// <summary>The download prompt, its texts inside it, with the Proceed and Exit buttons; the sound notice and the progress bar.</summary>
	static void Preload()
	{
		PreloadAssetBundlesController preload = UnityEngine.Object.FindObjectOfType<PreloadAssetBundlesController>();
		// One root canvas holds the prompt, the sound notice and the progress panel, giving paths
		// such as PreloadCanvas/ProceedPromptPanel/ProceedButton.
		GameObject canvas = new GameObject("PreloadCanvas");
		canvas.AddComponent<Canvas>();
		// The chained assignment stores the same object in the controller field and in the local
		// used for the next children.
		GameObject prompt = preload.proceedPromptPanel = Child(canvas, "ProceedPromptPanel");
		preload.txtGameDataTitle = Text(prompt, "Title");
		preload.txtGameDataDescription = Text(prompt, "Description");
		// GetComponentInChildren finds the "Text" label Listen put under the button. The
		// controller keeps that label, not the Button.
		preload.txtProceedButton = Listen(prompt, "ProceedButton", preload.ProceedDownloadButtonClick).GetComponentInChildren<Text>();
		// The exit button is built the same way but calls CancelDownloadButtonClick.
		preload.txtExitButton = Listen(prompt, "ExitButton", preload.CancelDownloadButtonClick).GetComponentInChildren<Text>();
		preload.soundPanel = Child(canvas, "SoundPanel");
		preload.txtSound = Text(preload.soundPanel, "Title");
		preload.txtSoundInfo = Text(preload.soundPanel, "Info");
		preload.filesProgressPanel = Child(canvas, "FilesProgressPanel");
		// The bar is a Slider on its own child, so its value is set through the controller's
		// filesProgressBar field.
		preload.filesProgressBar = Child(preload.filesProgressPanel, "ProgressBar").AddComponent<Slider>();
		// The label sits beside the bar under FilesProgressPanel, not inside ProgressBar.
		preload.filesProgressLabel = Text(preload.filesProgressPanel, "Label");
	}

	/// <summary>Registers a scene carrying these scripts, then what its own builder adds.</summary>
	static void Scene(string name, int buildIndex, Action build, params Type[] scripts)
	{
		// The lambda captures name, scripts and build, so each registration keeps its own list.
		// The steps always run in the same order: camera, script roots, builder, then the
		// empty-scene check.
		EngineRuntime.RegisterScene(name, buildIndex, () => {
			// The MainCamera tag is what Unity's Camera.main looks up.
			GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.AddComponent<Camera>();
			// Each script gets a root object named after its type's short Name, e.g. a root called
			// "Combat2". The builders then find these by type.
			foreach (Type script in scripts) new GameObject(script.Name).AddComponent(script);
			// The builder runs last, so FindObjectOfType inside it sees every script of this
			// scene.
			build?.Invoke();
			if (scripts.Length == 0) Debug.Log("Scene " + name + " loaded empty: its scripts are not in the build yet");
		});
	}

	/// <summary>The main menu's panels and buttons, wired as its scene file wires them.</summary>
	static void MainMenu()
	{
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		GameObject canvas = new GameObject("MainMenuCanvas");
		canvas.AddComponent<Canvas>();
		// Everything the main menu shows lives under this panel, so its buttons' paths start
		// MainMenuCanvas/MainMenuPanel.
		menu.mainMenuPanel = Child(canvas, "MainMenuPanel");
		menu.camera_parent = new GameObject("ShipsCamera");

		GameObject settings = Child(canvas, "SettingsPanel");
		GameObject exitPrompt = Child(canvas, "ExitPromptPanel");
		// For now this holds only the settings panel. MainMenuServices later replaces the array
		// with a copy that adds five more panels, so it has to run after this assignment.
		menu.subMenus = new[] { settings };
		// The exit prompt is kept apart from subMenus in its own field.
		menu.exitPromptPanel = exitPrompt;

		// Message delivers the click as the message OnClick, which reaches OpenSceneButton.OnClick
		// on the same object.
		OpenSceneButton hangar = Message<OpenSceneButton>(menu.mainMenuPanel, "HangarButton");
		// Must equal the name registered for index 5 in Register.
		hangar.scene = "fleet_manage";
		OpenPanelButton openSettings = Message<OpenPanelButton>(menu.mainMenuPanel, "SettingsButton");
		// The settings button opens the panel through its panel field, not through a listener.
		openSettings.panel = settings;
		// Unlike the Message buttons, this listener is bound straight to the script's OnClick.
		ClosePanelButton closeSettings = Button<ClosePanelButton>(settings, "CloseButton", b => b.OnClick);
		closeSettings.closePanel = settings;
		// Button<T> returns the script, so its url is set in the same statement.
		Button<OpenURLClick>(settings, "WebsiteButton", b => b.OnClick).url = Constants.AppURL;
		// Cancel needs no field: OnClick on MainMenuExitCancelClick is reached by the message
		// alone.
		Message<MainMenuExitCancelClick>(exitPrompt, "CancelButton");
		// Exit calls the menu controller directly.
		Listen(exitPrompt, "ExitButton", menu.ExitGame);

		// The rotate script and the menu share one camera_parent object, so both act on the same
		// camera rig.
		Child(menu.mainMenuPanel, "ShipsView").AddComponent<MainMenuShipsCameraRotate>().camera_parent = menu.camera_parent;

		// The cover-flow buttons; the tutorial's arrow follows the one of the player's next step.
		MainMenuTutorialController tutorial = UnityEngine.Object.FindObjectOfType<MainMenuTutorialController>();
		// Of the six cover-flow buttons, the tutorial keeps only Sortie and Storage. The others
		// are built but never handed to it.
		tutorial.SortieButton = CoverFlow(menu.mainMenuPanel, "SortieButton", MainMenuCoverFlowButton.ButtonType.ExploreSortie);
		CoverFlow(menu.mainMenuPanel, "CampaignButton", MainMenuCoverFlowButton.ButtonType.ExploreCampaign);
		tutorial.StorageButton = CoverFlow(menu.mainMenuPanel, "StorageButton", MainMenuCoverFlowButton.ButtonType.StorageParts);
		CoverFlow(menu.mainMenuPanel, "CrewReservesButton", MainMenuCoverFlowButton.ButtonType.StorageCrew);
		CoverFlow(menu.mainMenuPanel, "BaseButton", MainMenuCoverFlowButton.ButtonType.ResearchBase);
		CoverFlow(menu.mainMenuPanel, "FuelShopButton", MainMenuCoverFlowButton.ButtonType.ShopMisc);
		// The hangar and settings buttons were made through Message. GetComponent reaches the
		// Button that Button<T> added beside the script.
		tutorial.HangarButton = hangar.GetComponent<Button>();
		tutorial.SettingsButton = openSettings.GetComponent<Button>();

		// Storage must run before MainMenuServices, which reads storage.storageMainPanel when
		// rebuilding subMenus.
		Storage(canvas);
		// This Shop call puts the shop on the main menu canvas; ExploreCombined calls it with its
		// popup canvas.
		Shop(canvas);
		// Runs last because it extends the subMenus array set above and reads the storage panel.
		MainMenuServices();
	}

	/// <summary>
	/// Wraps Button&lt;T&gt; for a cover-flow entry. It sets the entry's type and returns the
	/// Button rather than the script, since the tutorial wants Buttons.
	/// </summary>
	static Button CoverFlow(GameObject parent, string name, MainMenuCoverFlowButton.ButtonType type)
	{
		// The listener is the script's own OnClick. buttonType is assigned after the listener
		// exists, so OnClick sees it at click time.
		MainMenuCoverFlowButton button = Button<MainMenuCoverFlowButton>(parent, name, b => b.OnClick);
		button.buttonType = type;
		return button.GetComponent<Button>();
	}

	/// <summary>The storage and base research panel: its slots, sell bar and research buttons.</summary>
	static void Storage(GameObject canvas)
	{
		// Found by type, so this relies on main_menu listing StorageController.
		StorageController storage = UnityEngine.Object.FindObjectOfType<StorageController>();
		// The panel is stored both here and in the local, and MainMenuServices later reads it
		// again.
		GameObject panel = storage.storageMainPanel = Child(canvas, "StoragePanel");
		storage.headerText = Text(panel, "Header");
		storage.partsInventoryPanel = Child(panel, "PartsPanel");
		// The parts and crew inventories are built the same way. Each gets a Slots list holding an
		// expand button.
		storage.partsInventoryScrollContainer = Slots(storage.partsInventoryPanel);
		storage.crewInventoryPanel = Child(panel, "CrewPanel");
		storage.crewInventoryScrollContainer = Slots(storage.crewInventoryPanel);
		// The icon template sits inside the storage panel itself and is built by the same
		// InventoryIcon helper the hangar uses.
		storage.inventoryIconPrefab = InventoryIcon(Child(panel, "InventoryIcon"));
		storage.storageSlotsTextPanel = Child(panel, "SlotsPanel");
		storage.storageSlotsText = Text(storage.storageSlotsTextPanel, "Slots");
		GameObject sell = Child(panel, "SellPanel");
		// The sell bar is driven through its CanvasGroup.
		storage.sellCanvasGroup = sell.AddComponent<CanvasGroup>();
		storage.sellQuantityText = Text(sell, "Selected");
		// The controller keeps the Sell Button itself.
		storage.sellButton = Listen(sell, "SellButton", storage.SellButtonClick);
		// Closing also brings back the top bar that the research panel hid.
		Listen(panel, "CloseButton", storage.CloseStoragePanelButtonClick).onClick.AddListener(UnityEngine.Object.FindObjectOfType<ResourcesPanel>().Show);

		// The research panel is nested in the storage panel, so hiding storage also hides
		// research.
		GameObject research = storage.researchPanel = Child(panel, "ResearchPanel");
		storage.upgradeCreditsTitleLevelText = Text(research, "CreditsLevel");
		storage.upgradeCreditsCostText = Text(research, "CreditsCostTitle");
		storage.upgradeCreditsCostValueText = Text(research, "CreditsCost");
		storage.upgradeCreditsCapacityText = Text(research, "CreditsCapacity");
		// Each upgrade button calls the capacity upgrade for its own resource. The four texts
		// before it are its level, cost title, cost and capacity.
		storage.upgradeCreditsButton = Listen(research, "UpgradeCreditsButton", storage.UpgradeCreditsCapacityButtonClick);
		storage.upgradeMineralTitleLevelText = Text(research, "MineralLevel");
		storage.upgradeMineralCostText = Text(research, "MineralCostTitle");
		storage.upgradeMineralCostValueText = Text(research, "MineralCost");
		storage.upgradeMineralCapacityText = Text(research, "MineralCapacity");
		// Mirrors the credits block for minerals: same four texts, one button.
		storage.upgradeMineralButton = Listen(research, "UpgradeMineralButton", storage.UpgradeMineralCapacityButtonClick);
	}

	/// <summary>An inventory icon template, whose long press shows its item's details.</summary>
	static GameObject InventoryIcon(GameObject go)
	{
		// The icon script and the long-press trigger share one object, so the press calls that
		// icon's own details handler.
		EquipmentNewGUIIcon icon = go.AddComponent<EquipmentNewGUIIcon>();
		// Program's "press PATH" command is what fires onLongPress here.
		go.AddComponent<LongPressEventTrigger>().onLongPress.AddListener(icon.ShowItemDetailsButtonLongPress);
		// Returns the same object it was given, now set up as the template.
		return go;
	}

	/// <summary>A storage panel's slot list, ending with its expand button.</summary>
	static GameObject Slots(GameObject panel)
	{
		// Each storage panel gets its own Slots child.
		GameObject slots = Child(panel, "Slots");
		// At build time the expand button is the only child of Slots.
		Child(slots, "Expand Storage Button").AddComponent<ExpandSlotButton>();
		return slots;
	}

	/// <summary>The resource shop popup, on the given canvas: a page of packs per resource.</summary>
	static void Shop(GameObject canvas)
	{
		// FindObjectOfType returns the ShopPopupController of the scene being built. Both
		// main_menu and explore_combined list one.
		ShopPopupController shop = UnityEngine.Object.FindObjectOfType<ShopPopupController>();
		shop.shopPanel = Child(canvas, "ShopPanel");
		shop.unobtainiumText = Text(shop.shopPanel, "Unobtainium");
		// Each page gets two tiles, small and large, e.g. ShopPanel/CreditsPage/CREDITS_SMALL.
		shop.creditsPage = Packs(shop.shopPanel, "CreditsPage", ShopPopupController.PACKAGE_IDS.CREDITS_SMALL, ShopPopupController.PACKAGE_IDS.CREDITS_LARGE);
		shop.exploreFuelPage = Packs(shop.shopPanel, "FuelPage", ShopPopupController.PACKAGE_IDS.EXPLORE_FUEL_SMALL, ShopPopupController.PACKAGE_IDS.EXPLORE_FUEL_LARGE);
		shop.bountyFuelPage = Packs(shop.shopPanel, "BountyFuelPage", ShopPopupController.PACKAGE_IDS.BOUNTY_FUEL_SMALL, ShopPopupController.PACKAGE_IDS.BOUNTY_FUEL_LARGE);
		// The close button sits on the shop panel, beside the three pages.
		Listen(shop.shopPanel, "CloseButton", shop.CloseButtonClick);
	}

	/// <summary>
	/// Builds one page with a tile per package id, in the order given.
	/// </summary>
	static GameObject Packs(GameObject parent, string name, params ShopPopupController.PACKAGE_IDS[] packages)
	{
		GameObject page = Child(parent, name);
		foreach (ShopPopupController.PACKAGE_IDS package in packages) {
			// Each tile is named by the enum's ToString, so CREDITS_LARGE becomes a child called
			// "CREDITS_LARGE".
			ShopItemPanel tile = Child(page, package.ToString()).AddComponent<ShopItemPanel>();
			// The tile stores its own package id.
			tile.packageId = package;
			// Only the title is built for each tile.
			tile.titleText = Text(tile.gameObject, "Title");
		}
		// Returns the page, which the caller stores as that resource's page field.
		return page;
	}

	/// <summary>The hangar: the ship list, the equipment slots and panels, and the power-up panel.</summary>
	static void Hangar()
	{
		// Assumes fleet_manage's script list created the EquipmentController root.
		EquipmentController hangar = UnityEngine.Object.FindObjectOfType<EquipmentController>();
		// Seven equipment slots: three weapons, then armor, shield, engine and the crew.
		EngineRuntime.ArrayLengths["EquipmentController.equipContainers"] = 7;
		// ArrayLengths entries are keyed "ScriptType.field". These three only give lengths; the
		// arrays themselves are never assigned in this builder.
		EngineRuntime.ArrayLengths["EquipmentController.shipsClassIconsLibrary"] = 5;
		EngineRuntime.ArrayLengths["EquipmentController.crewDetailsSkillIcons"] = 4;
		// The tutorial's field of the same name gets its own entry, because the key includes the
		// type.
		EngineRuntime.ArrayLengths["HangarTutorialController.crewDetailsSkillIcons"] = 4;
		GameObject canvas = new GameObject("HangarCanvas");
		canvas.AddComponent<Canvas>();
		// The hangar's single main canvas. HangarTutorial also gets it as basePanel.
		hangar.mainCanvases = new[] { canvas };
		hangar.equipmentPanel = Child(canvas, "EquipmentPanel");
		hangar.shipsIconContainerPanel = Child(hangar.equipmentPanel, "Ships");
		// The ship icon template lives inside the equipment panel, carrying a HangarShipIcon.
		hangar.shipIconPrefab = Child(hangar.equipmentPanel, "ShipIcon");
		hangar.shipIconPrefab.AddComponent<HangarShipIcon>();
		// Allocated with 7 directly, matching both slotTypes and the ArrayLengths entry above.
		hangar.equipContainers = new GameObject[7];
		Item.Type[] slotTypes = { Item.Type.Weapon, Item.Type.Weapon, Item.Type.Weapon, Item.Type.Armor, Item.Type.Shield, Item.Type.Engine, Item.Type.Crew };
		// Slots are named Slot1 to Slot7 in slotTypes order.
		for (int i = 0; i < slotTypes.Length; i++) {
			EquipmentIconEquippedHolder slot = Child(hangar.equipmentPanel, "Slot" + (i + 1)).AddComponent<EquipmentIconEquippedHolder>();
			slot.itemType = slotTypes[i];
			// Weapons are numbered by position and every other slot is 1. For example, i=2 gives
			// weapon order 3, while i=3 (armor) gives 1.
			slot.itemOrder = slotTypes[i] == Item.Type.Weapon ? i + 1 : 1;
			// The slot's icon is a child EquipmentNewGUIIcon, separate from the holder script.
			slot.itemHolderIcon = Child(slot.gameObject, "ItemIcon").AddComponent<EquipmentNewGUIIcon>();
			// The controller's array holds the slot objects, not the holder scripts.
			hangar.equipContainers[i] = slot.gameObject;
		}
		// Back returns to the main menu through the hangar controller.
		hangar.backButton = Listen(hangar.equipmentPanel, "BackButton", hangar.BackToMainMenuButtonClick);
		// This button opens the power-up panel in Ship mode; the inventory's PowerUpButton below
		// gets no enhanceType here.
		OpenPowerupPanelClick upgradeShip = Button<OpenPowerupPanelClick>(hangar.equipmentPanel, "UpgradeShipButton", b => b.ButtonClick);
		upgradeShip.enhanceType = PowerupController.EnhanceType.Ship;
		// The controller keeps the Button, not the OpenPowerupPanelClick script.
		hangar.upgradeShipButton = upgradeShip.GetComponent<Button>();
		hangar.unlockShipPanel = Child(hangar.equipmentPanel, "UnlockShipPanel");
		// The unlock button sits inside its own panel, so hiding that panel hides it.
		hangar.unlockShipButton = Listen(hangar.unlockShipPanel, "UnlockShipButton", hangar.UnlockShipButtonClick);
		// Set Flagship calls UpdateFlagship directly.
		hangar.setFlagshipButton = Listen(hangar.equipmentPanel, "SetFlagshipButton", hangar.UpdateFlagship);
		hangar.customizeShipButton = Listen(hangar.equipmentPanel, "CustomizeButton", hangar.ShowShipSkinPanelButtonClick);
		// The skin panel is on the canvas, a sibling of the equipment panel rather than inside it.
		hangar.shipSkinPanel = Child(canvas, "ShipSkinPanel");
		Listen(hangar.shipSkinPanel, "PreviousButton", hangar.SelectPreviousShipSkinButtonClick);
		Listen(hangar.shipSkinPanel, "NextButton", hangar.SelectNextShipSkinButtonClick);
		// Use and Buy both sit on the skin panel, and the controller keeps both Buttons.
		hangar.useShipSkinButton = Listen(hangar.shipSkinPanel, "UseButton", hangar.UseShipSkinButtonClick);
		hangar.unlockShipSkinButton = Listen(hangar.shipSkinPanel, "BuyButton", hangar.UnlockShipSkinButtonClick);
		Listen(hangar.shipSkinPanel, "CloseButton", hangar.CloseShowShipSkinPanelButtonClick);

		// inventoryPanel is an Image field, so later children hang off its gameObject.
		hangar.inventoryPanel = Child(canvas, "InventoryPanel").AddComponent<Image>();
		// The CanvasGroup shares the Image's object and is reached through the Image.
		hangar.inventoryPanelCanvasGroup = hangar.inventoryPanel.gameObject.AddComponent<CanvasGroup>();
		GameObject scroll = Child(hangar.inventoryPanel.gameObject, "Scroll");
		scroll.AddComponent<ScrollRect>();
		// Inventory rows are meant to go under Scroll/Items.
		hangar.iconsScrollPanel = Child(scroll, "Items");
		// The icon template is made inactive through HiddenPanel, then gets InventoryIcon's
		// long-press wiring.
		hangar.equipmentNewGUIIconPrefab = InventoryIcon(HiddenPanel(hangar.inventoryPanel.gameObject, "ItemIcon"));
		Listen(hangar.inventoryPanel.gameObject, "CloseButton", hangar.CloseInventoryPanelButtonClick);
		// Both sort buttons target the shipyard inventory controller; see SortBy.
		hangar.sortLevelButton = SortBy(hangar.inventoryPanel.gameObject, "SortLevelButton", ItemSort.Type.Level);
		hangar.sortRarityButton = SortBy(hangar.inventoryPanel.gameObject, "SortRarityButton", ItemSort.Type.Rarity);
		// The leader and power-up buttons are kept as Buttons on the controller.
		hangar.inventoryPanelSetAsLeaderButton = Button<SetAsLeaderButton>(hangar.inventoryPanel.gameObject, "SetLeaderButton", b => b.OnClick).GetComponent<Button>();
		hangar.inventoryPanelPowerUpButton = Button<OpenPowerupPanelClick>(hangar.inventoryPanel.gameObject, "PowerUpButton", b => b.ButtonClick).GetComponent<Button>();

		// Found by type, from fleet_manage's script list.
		PowerupController powerup = UnityEngine.Object.FindObjectOfType<PowerupController>();
		powerup.powerupPanel = Child(canvas, "PowerupPanel");
		// The main and results panels are siblings under PowerupPanel.
		powerup.powerupMainPanel = Child(powerup.powerupPanel, "MainPanel");
		powerup.resultsPanel = Child(powerup.powerupPanel, "ResultsPanel");
		powerup.inventoryScrollContainer = Child(powerup.powerupMainPanel, "Items");
		// The fodder icon template sits in the main panel with a PowerupIcon.
		powerup.enhanceItemPrefab = Child(powerup.powerupMainPanel, "ItemIcon");
		powerup.enhanceItemPrefab.AddComponent<PowerupIcon>();
		// The controller keeps the Enhance Button.
		powerup.enhanceButton = Listen(powerup.powerupMainPanel, "EnhanceButton", powerup.EnhanceButtonClick);
		Listen(powerup.powerupMainPanel, "CloseButton", powerup.ClosePowerupPanelButtonClick);
		// Each panel has its own close handler.
		Listen(powerup.resultsPanel, "CloseButton", powerup.ClosePowerupResultButtonClick);
		// Hands over the hangar canvas, which the tutorial keeps as basePanel.
		HangarTutorial(canvas);
	}

	/// <summary>
	/// The hangar tutorial's own screens, hidden until it runs (the hangar's canvas hides
	/// meanwhile): the slots' tap areas, the demo inventory with its items named as the steps know
	/// them, and the power-up panel with its three fodder items and the result.
	/// </summary>
	static void HangarTutorial(GameObject hangarCanvas)
	{
		// Found by type, from fleet_manage's script list.
		HangarTutorialController tutorial = UnityEngine.Object.FindObjectOfType<HangarTutorialController>();
		// basePanel is the hangar's main canvas built above.
		tutorial.basePanel = hangarCanvas;
		// The tutorial has its own root canvas, separate from the hangar's.
		GameObject canvas = new GameObject("HangarTutorialCanvas");
		canvas.AddComponent<Canvas>();
		// Everything below is built under this inactive panel, so none of it shows until the panel
		// is activated.
		tutorial.tutorialPanel = HiddenPanel(canvas, "TutorialPanel");
		GameObject slots = tutorial.equipmentPanel = Child(tutorial.tutorialPanel, "EquipmentPanel");
		// These tap areas are bare Buttons with no listener and no label.
		tutorial.clickAreaWeap1 = Child(slots, "Weapon1").AddComponent<Button>();
		tutorial.clickAreaWeap2 = Child(slots, "Weapon2").AddComponent<Button>();
		tutorial.clickAreaWeap3 = Child(slots, "Weapon3").AddComponent<Button>();
		tutorial.clickAreaArmor = Child(slots, "Armor").AddComponent<Button>();
		tutorial.clickAreaShield = Child(slots, "Shield").AddComponent<Button>();
		tutorial.clickAreaEngine = Child(slots, "Engine").AddComponent<Button>();
		// There is one tap area per equipment slot, seven in all, named by slot kind.
		tutorial.clickAreaCrew = Child(slots, "Crew").AddComponent<Button>();

		GameObject items = tutorial.inventoryPanel = HiddenPanel(tutorial.tutorialPanel, "InventoryPanel");
		// For Weap1, Weap2 and ShieldOld only the icon is stored; the returned tap area is not
		// kept.
		DemoItem(items, "Weap1", out tutorial.spaceCannonIcon);
		DemoItem(items, "Weap2", out tutorial.gaussAutoannonIcon);
		// The out argument fills the icon field, and the return value fills the matching
		// click-area field.
		tutorial.spaceTorpedoIconClickArea = DemoItem(items, "Weap3", out tutorial.spaceTorpedoIcon);
		tutorial.terasteelPlatingIconClickArea = DemoItem(items, "Armor", out tutorial.terasteelPlatingIcon);
		tutorial.kineticShellIconClickArea = DemoItem(items, "Shield", out tutorial.kineticShellIcon);
		DemoItem(items, "ShieldOld", out tutorial.kineticShell2Icon);
		tutorial.fluxEngineIconClickArea = DemoItem(items, "Engine", out tutorial.fluxEngineIcon);
		tutorial.scannerProbeIconClickArea = DemoItem(items, "Crew", out tutorial.scannerProbeIcon);
		// The inventory's close button is a bare Button too.
		tutorial.inventoryPanelCloseBtn = Child(items, "CloseButton").AddComponent<Button>();
		tutorial.powerupPanelOpenBtn = Child(items, "PowerUpButton").AddComponent<Button>();
		// The same object is stored as a Button and as a GameObject.
		tutorial.powerupButton = tutorial.powerupPanelOpenBtn.gameObject;
		// It starts hidden, in addition to sitting under the hidden inventory panel.
		tutorial.powerupButton.SetActive(false);
		// Both detail panels start inactive inside the demo inventory.
		tutorial.itemDetailsPanel = HiddenPanel(items, "ItemDetailsPanel");
		tutorial.crewDetailsPanel = HiddenPanel(items, "CrewDetailsPanel");

		// The tutorial's power-up panel is separate from the PowerupController's panel built in
		// Hangar.
		tutorial.powerupPanel = HiddenPanel(tutorial.tutorialPanel, "PowerupPanel");
		GameObject main = tutorial.powerupMainPanel = Child(tutorial.powerupPanel, "MainPanel");
		// The three fodder slots each store a tap area and an icon, named Fodder1 to Fodder3.
		tutorial.clickAreaPowerupFodder = Fodder(main, "Fodder1", out tutorial.powerupFodderIcon);
		tutorial.clickAreaPowerupFodder2 = Fodder(main, "Fodder2", out tutorial.powerupFodderIcon2);
		tutorial.clickAreaPowerupFodder3 = Fodder(main, "Fodder3", out tutorial.powerupFodderIcon3);
		// The enhance tap area gets no listener here.
		tutorial.clickAreaPowerupButton = Child(main, "EnhanceButton").AddComponent<Button>();
		tutorial.powerupPanelCloseBtn = Child(main, "CloseButton").AddComponent<Button>();
		// Results start hidden under the power-up panel.
		tutorial.resultsPanel = HiddenPanel(tutorial.powerupPanel, "ResultsPanel");
		tutorial.powerupResultPanelCloseBtn = Child(tutorial.resultsPanel, "CloseButton").AddComponent<Button>();
	}

	/// <summary>A demo item of the hangar tutorial: its icon, and the tap area over it.</summary>
	static Button DemoItem(GameObject parent, string name, out GameObject icon)
	{
		// The out parameter assigns the caller's field directly, and the icon carries
		// EquipmentNewGUIIcon.
		icon = Child(parent, name);
		icon.AddComponent<EquipmentNewGUIIcon>();
		// The tap area is a ClickArea child over the icon, and that child's Button is returned.
		return Child(icon, "ClickArea").AddComponent<Button>();
	}

	/// <summary>
	/// Same shape as DemoItem, but with a PowerupIcon for the power-up fodder.
	/// </summary>
	static Button Fodder(GameObject parent, string name, out GameObject icon)
	{
		icon = Child(parent, name);
		icon.AddComponent<PowerupIcon>();
		return Child(icon, "ClickArea").AddComponent<Button>();
	}

	/// <summary>
	/// Sort button builder used by both hangar sort buttons.
	/// </summary>
	static Button SortBy(GameObject parent, string name, ItemSort.Type type)
	{
		// The listener is the SortButton's own OnClick.
		SortButton sort = Button<SortButton>(parent, name, b => b.OnClick);
		// sortType and sortController are set after the listener exists and read when the button
		// is clicked.
		sort.sortType = type;
		sort.sortController = ItemSort.Controller.ShipyardInventory;
		return sort.GetComponent<Button>();
	}

	/// <summary>
	/// Adds a Text on a new named child and returns the Text.
	/// </summary>
	static Text Text(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<Text>();
	}

	/// <summary>A plain button, with its label, whose click calls the handler, as the scene's listener does.</summary>
	static Button Listen(GameObject parent, string name, UnityEngine.Events.UnityAction handler)
	{
		// Builds one named child carrying the Button.
		Button button = Child(parent, name).AddComponent<Button>();
		// The handler is attached as a runtime listener.
		button.onClick.AddListener(handler);
		// The label is a child called "Text", which callers reach with GetComponentInChildren.
		Text(button.gameObject, "Text");
		// Returns the Button, so callers can store it or add more listeners.
		return button;
	}

	/// <summary>
	/// Every object the builders make besides root canvases goes through here.
	/// </summary>
	static GameObject Child(GameObject parent, string name)
	{
		// The name is a path segment, e.g. MainMenuCanvas/SettingsPanel/CloseButton for click.
		GameObject go = new GameObject(name);
		// false keeps the new object's local position rather than its world position.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>A button, with its label, whose click calls the script's handler, as the scene's listener does.</summary>
	static T Button<T>(GameObject parent, string name, Func<T, UnityEngine.Events.UnityAction> handler) where T : Component
	{
		// The child object holds both the script and its Button.
		GameObject go = Child(parent, name);
		T script = go.AddComponent<T>();
		// handler maps the new script to its method. For example, b => b.OnClick binds the
		// listener to this instance's OnClick.
		go.AddComponent<Button>().onClick.AddListener(handler(script));
		// Adds the same "Text" label child as Listen does.
		Text(go, "Text");
		// Returns the script, so callers can set its fields.
		return script;
	}

	/// <summary>A button whose click the UI toolkit delivers to its object as the message OnClick.</summary>
	static T Message<T>(GameObject parent, string name) where T : Component
	{
		// The Button's listener sends OnClick to the object. Unity's SendMessage calls OnClick on
		// every component there that defines it.
		return Button<T>(parent, name, script => () => script.gameObject.SendMessage("OnClick"));
	}

	/// <summary>
	/// The main menu's services, wired as its scene file wires them: the buttons that open the
	/// daily login reward, achievements (with the social follow and like buttons), objectives,
	/// announcements, Google Play achievements, the Black Market (gacha) and the unobtainium store,
	/// and their panels, hidden until opened.
	/// </summary>
	static void MainMenuServices()
	{
		// These entries are keyed by script type and field. The store's is for the
		// IAPManagerInstance prefab's buttons array.
		EngineRuntime.ArrayLengths["GachaController.gachaRaritySprites"] = 9;
		EngineRuntime.ArrayLengths["IAPManagerInstance.buttons"] = 6;
		// Needed later to rebuild subMenus.
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		// The services have their own root canvas, beside MainMenuCanvas.
		GameObject canvas = new GameObject("MainMenuServicesCanvas");
		canvas.AddComponent<Canvas>();
		// All opening buttons are under MainMenuServicesCanvas/ServiceButtons.
		GameObject buttons = Child(canvas, "ServiceButtons");

		DailyLoginRewardController daily = UnityEngine.Object.FindObjectOfType<DailyLoginRewardController>();
		// Made hidden from the start; opened only through ShowButtonClick.
		daily.mainPanel = HiddenPanel(canvas, "DailyLoginRewardPanel");
		// Reward rows are meant to go under Rewards/Content.
		daily.dailyLoginRewardContainer = ScrollList(daily.mainPanel, "Rewards");
		Listen(buttons, "DailyRewardButton", daily.ShowButtonClick);
		Listen(daily.mainPanel, "CloseButton", daily.HideButtonClick);

		// The social controller is found here because the social tab's buttons call it.
		AchievementSystemController achievements = UnityEngine.Object.FindObjectOfType<AchievementSystemController>();
		SocialAchievementController social = UnityEngine.Object.FindObjectOfType<SocialAchievementController>();
		achievements.mainPanel = Child(canvas, "AchievementsPanel");
		achievements.dailyTab = Child(achievements.mainPanel, "DailyTab");
		achievements.longtermTab = Child(achievements.mainPanel, "LongTermTab");
		achievements.socialTab = Child(achievements.mainPanel, "SocialTab");
		// Each tab button passes its own TAB_TYPE to ShowTab.
		Listen(achievements.mainPanel, "DailyTabButton", () => achievements.ShowTab(AchievementSystemController.TAB_TYPE.Daily));
		Listen(achievements.mainPanel, "LongTermTabButton", () => achievements.ShowTab(AchievementSystemController.TAB_TYPE.LongTerm));
		Listen(achievements.mainPanel, "SocialTabButton", () => achievements.ShowTab(AchievementSystemController.TAB_TYPE.Social));
		// Each tab gets its own scroll list named List.
		achievements.dailyContainer = ScrollList(achievements.dailyTab, "List");
		achievements.longtermContainer = ScrollList(achievements.longtermTab, "List");
		achievements.socialContainer = ScrollList(achievements.socialTab, "List");
		// The social tab's three buttons call the social controller's open methods. The
		// achievements controller keeps the Buttons and their labels.
		achievements.TwitterClaimBtn = Listen(achievements.socialTab, "TwitterButton", social.OpenCalbeviaTwitterFollow);
		achievements.TwitterClaimBtnText = achievements.TwitterClaimBtn.GetComponentInChildren<Text>();
		achievements.CalbeviaFBClaimBtn = Listen(achievements.socialTab, "StudioPageButton", social.OpenCalbeviaFBPage);
		achievements.CalbeviaFBClaimBtnText = achievements.CalbeviaFBClaimBtn.GetComponentInChildren<Text>();
		achievements.GameFBClaimBtn = Listen(achievements.socialTab, "GamePageButton", social.OpenGameFBPage);
		achievements.GameFBClaimBtnText = achievements.GameFBClaimBtn.GetComponentInChildren<Text>();
		// Daily stays as the only active tab, then the whole panel is hidden.
		achievements.longtermTab.SetActive(false);
		achievements.socialTab.SetActive(false);
		// Hidden only after all label lookups above.
		achievements.mainPanel.SetActive(false);
		// The opening button is on ServiceButtons, which stays visible.
		Listen(buttons, "AchievementsButton", achievements.ShowButtonClick);
		Listen(achievements.mainPanel, "CloseButton", achievements.HideButtonClick);

		ObjectivesSystemController objectives = UnityEngine.Object.FindObjectOfType<ObjectivesSystemController>();
		objectives.mainPanel = Child(canvas, "ObjectivesPanel");
		objectives.txtTitle = Text(objectives.mainPanel, "Title");
		objectives.achievementTitleLabel = Text(objectives.mainPanel, "ObjectiveTitle");
		objectives.achievementDescriptionLabel = Text(objectives.mainPanel, "ObjectiveDescription");
		objectives.noObjectiveText = Text(objectives.mainPanel, "NoObjective");
		// The requirement rows; the first is the template itself, shown when used.
		objectives.objectiveItemPanelsHolder = Child(objectives.mainPanel, "Requirements").transform;
		// The row template is inactive, so it stays out of view until the controller uses it.
		objectives.objectiveItemPanelPrefab = HiddenPanel(objectives.objectiveItemPanelsHolder.gameObject, "Requirement").AddComponent<ObjectiveItemPanel>();
		objectives.rewardPanel = Child(objectives.mainPanel, "RewardPanel");
		objectives.rewardAmt = Text(objectives.rewardPanel, "Amount");
		objectives.claimBtn = Listen(objectives.mainPanel, "ClaimButton", objectives.ClaimAchievementRewardButtonClick);
		objectives.txtClaimButton = objectives.claimBtn.GetComponentInChildren<Text>();
		// Hidden last, after its label lookups.
		objectives.mainPanel.SetActive(false);
		Listen(buttons, "ObjectivesButton", objectives.ShowButtonClick);
		Listen(objectives.mainPanel, "CloseButton", objectives.HideButtonClick);

		AnnouncementController announcements = UnityEngine.Object.FindObjectOfType<AnnouncementController>();
		// Hidden from the start.
		announcements.mainPanel = HiddenPanel(canvas, "AnnouncementPanel");
		// The announcement image is a RawImage, and the Button on the same object makes the image
		// itself tappable.
		announcements.announcementImage = Child(announcements.mainPanel, "Image").AddComponent<RawImage>();
		announcements.announcementImage.gameObject.AddComponent<Button>().onClick.AddListener(announcements.AnnouncementImageClick);
		// The controller keeps this opening Button.
		announcements.announcementButton = Listen(buttons, "AnnouncementsButton", announcements.ShowButtonClick);
		Listen(announcements.mainPanel, "CloseButton", announcements.HideButtonClick);

		GoogleAchievementController google = UnityEngine.Object.FindObjectOfType<GoogleAchievementController>();
		// The field takes the button's GameObject, not its Button.
		google.GooglePlayButton = Listen(buttons, "GooglePlayButton", google.ShowGoogleAchievementsButtonClick).gameObject;

		// A static method is used as the listener, so no store object is needed when wiring.
		Listen(buttons, "StoreButton", IAPManager.Show);

		// Found by type, from main_menu's script list.
		GachaController gacha = UnityEngine.Object.FindObjectOfType<GachaController>();
		// The black market panel starts hidden; BlackMarketButton opens it.
		GameObject shop = HiddenPanel(canvas, "BlackMarketPanel");
		// The panels whose close only hides them close with the main menu's back button too.
		menu.subMenus = new System.Collections.Generic.List<GameObject>(menu.subMenus) { shop, daily.mainPanel, achievements.mainPanel,
			objectives.mainPanel, UnityEngine.Object.FindObjectOfType<StorageController>().storageMainPanel }.ToArray();
		// The buy panel is active inside the hidden shop, so it shows whenever the shop does.
		gacha.buyPanel = Child(shop, "BuyPanel");
		// Opened through the OnClick message, like the settings button.
		OpenPanelButton blackMarket = Message<OpenPanelButton>(buttons, "BlackMarketButton");
		blackMarket.panel = shop;
		// Back hides the shop through the gacha controller rather than through a close script.
		Button back = Listen(shop, "BackButton", gacha.HideMainPanel);
		// The crates and beacons, used with what the player holds or bought with unobtainium; the
		// tutorial's walkthrough of the black market points at them.
		MainMenuTutorialController tutorial = UnityEngine.Object.FindObjectOfType<MainMenuTutorialController>();
		// The tutorial holds the opening and back buttons so it can point at them.
		tutorial.ShopButton = blackMarket.GetComponent<Button>();
		tutorial.ShopBackButton = back;
		// Each crate or beacon button opens the gacha with its own type and id. The Buy ids are
		// separate entries from the Use ids.
		tutorial.StandardItemUseButton = Listen(gacha.buyPanel, "StandardCrateButton", () => gacha.OpenGacha(GachaController.GachaType.Item, GachaController.GachaID.Item_Standard_Crate));
		tutorial.PremiumItemUseButton = Listen(gacha.buyPanel, "RareCrateButton", () => gacha.OpenGacha(GachaController.GachaType.Item, GachaController.GachaID.Item_Rare_Crate));
		tutorial.PremiumItemBuyButton = Listen(gacha.buyPanel, "BuyRareCrateButton", () => gacha.OpenGacha(GachaController.GachaType.Item, GachaController.GachaID.Item_Rare_Crate_Buy));
		// The crew buttons use GachaType.Crew, while the crate buttons use GachaType.Item.
		tutorial.StandardCrewUseButton = Listen(gacha.buyPanel, "RecruitBeaconButton", () => gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Regular));
		tutorial.PremiumCrewUseButton = Listen(gacha.buyPanel, "EliteBeaconButton", () => gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Elite));
		tutorial.PremiumCrewBuyButton = Listen(gacha.buyPanel, "BuyEliteBeaconButton", () => gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Elite_Buy));
		// The result panel is a sibling of the buy panel inside the shop.
		gacha.gachaResultPanel = Child(shop, "ResultPanel");
		// Continue hands back to the gacha controller.
		Listen(gacha.gachaResultPanel, "ContinueButton", gacha.GachaResultsContinue);
	}

	/// <summary>
	/// Builds a named child and hides it immediately.
	/// </summary>
	static GameObject HiddenPanel(GameObject parent, string name)
	{
		GameObject panel = Child(parent, name);
		// Deactivated as soon as it is made, so every child added later is inactive in the
		// hierarchy until the panel is shown.
		panel.SetActive(false);
		return panel;
	}

	/// <summary>A scroll list, with the content object its rows go under.</summary>
	static ScrollRect ScrollList(GameObject parent, string name)
	{
		// The ScrollRect sits on the named child.
		ScrollRect list = Child(parent, name).AddComponent<ScrollRect>();
		// The cast needs Content's transform to be a RectTransform. Rows go under Content.
		list.content = (RectTransform)Child(list.gameObject, "Content").transform;
		return list;
	}

	/// <summary>
	/// The sortie map: its canvas with the NPC and bounty markers, the target and campaign panels,
	/// the fleet panel with its formation places, and the get-more, shop and resource-collecting
	/// popups, wired as the scene file wires them.
	/// </summary>
	static void ExploreCombined()
	{
		// All four entries are lengths read by key. The map's markers are still built explicitly
		// below.
		EngineRuntime.ArrayLengths["CombinedExploreController.markerShipsIcons"] = 5;
		EngineRuntime.ArrayLengths["CombinedExploreController.markerShipsClassIconsLibrary"] = 5;
		// One rating icon for each score the server gives, 0 to 4.
		EngineRuntime.ArrayLengths["CombinedExploreController.ratingsIconsLibrary"] = 5;
		EngineRuntime.ArrayLengths["CombinedExploreMarker.difficultyImages"] = 5;

		// Found by type, from explore_combined's script list.
		CombinedExploreController map = UnityEngine.Object.FindObjectOfType<CombinedExploreController>();
		GameObject canvas = new GameObject("SortieMapCanvas");
		canvas.AddComponent<Canvas>();
		map.mainCanvases = new[] { canvas };
		// The back button goes straight to the main menu through the map controller.
		Listen(canvas, "BackButton", map.GoToMainMenu);
		map.autoCombatToggle = Child(canvas, "AutoCombatToggle").AddComponent<Toggle>();
		// The new value is not passed on; each change calls UpdateAutoCombatSettings.
		map.autoCombatToggle.onValueChanged.AddListener(on => map.UpdateAutoCombatSettings());

		GameObject mapPanel = Child(canvas, "Map");
		// The pan script sits on the map panel that holds every marker.
		mapPanel.AddComponent<MapPanHideTargetPanel>();
		map.npcMarkers = new CombinedExploreMarker[5];
		for (int i = 0; i < map.npcMarkers.Length; i++) {
			// NPC1 to NPC5, each calling its own OnClick.
			map.npcMarkers[i] = Button<CombinedExploreMarker>(mapPanel, "NPC" + (i + 1), m => m.OnClick);
			// markerType is set after the listener is wired and read at click time.
			map.npcMarkers[i].markerType = CombinedExploreMarker.MarkerType.NPC;
		}
		// Bounty1 to Bounty3, built the same way as the NPC markers.
		map.bountyMarkers = new CombinedExploreMarker[3];
		for (int i = 0; i < map.bountyMarkers.Length; i++) {
			map.bountyMarkers[i] = Button<CombinedExploreMarker>(mapPanel, "Bounty" + (i + 1), m => m.OnClick);
			map.bountyMarkers[i].markerType = CombinedExploreMarker.MarkerType.Bounty;
		}
		// Clan markers get an empty array rather than none.
		map.clanMarkers = new CombinedExploreMarker[0];
		map.stageNodesHolder = Child(mapPanel, "StageNodes");
		// Both tutorial arrows start hidden on the map.
		map.tutorialArrow = HiddenPanel(mapPanel, "tutorialArrow");
		map.tutorialArrow2 = HiddenPanel(mapPanel, "tutorialArrow2");

		GameObject target = Child(canvas, "TargetPanel");
		// The target panel is shown and hidden through its CanvasGroup.
		map.targetPanelCanvasGroup = target.AddComponent<CanvasGroup>();
		// Attack opens fleet management.
		Listen(target, "AttackButton", map.ShowFleetManage);
		map.resetBountyTargetsPanel = Child(target, "ResetBountyTargets");
		// The reset control sits inside the target panel.
		Listen(map.resetBountyTargetsPanel, "ResetButton", map.ResetBountyTargetsSubmitButtonClick);

		map.campaignPanel = Child(canvas, "CampaignPanel");
		// Yes shares ShowFleetManage with the target panel's Attack button. The controller keeps
		// Yes as a GameObject.
		map.campaignYesButton = Listen(map.campaignPanel, "YesButton", map.ShowFleetManage).gameObject;
		map.campaignLockedButton = Child(map.campaignPanel, "LockedButton");
		Listen(map.campaignPanel, "CloseButton", map.HideCampaignPanelButtonClick);

		map.fleetPanel = Child(canvas, "FleetPanel");
		// The fleet script sits on the fleet panel itself.
		CombinedExploreFleetManagement fleet = map.fleetPanel.AddComponent<CombinedExploreFleetManagement>();
		fleet.mainPanel = Child(map.fleetPanel, "Panel");
		fleet.shipListHolder = Child(fleet.mainPanel, "Ships");
		// The fleet's Attack button calls the map controller's ConfirmAttack, not the fleet
		// script.
		fleet.btnAttack = Listen(fleet.mainPanel, "AttackButton", map.ConfirmAttack);
		// Cancel only hides the fleet panel.
		Listen(fleet.mainPanel, "CancelButton", fleet.Hide);
		GameObject formation = Child(fleet.mainPanel, "Formation");
		GameObject enemyFormation = Child(fleet.mainPanel, "EnemyFormation");
		// One slot per formation cell, MAX_ROW times MAX_COL. The enemy side gets the same count.
		fleet.playerSlots = new FleetManageShipIcon[CombatState.MAX_ROW * CombatState.MAX_COL];
		fleet.enemySlots = new FleetManageShipIcon[fleet.playerSlots.Length];
		for (int i = 0; i < fleet.playerSlots.Length; i++) {
			fleet.playerSlots[i] = FormationSlot(formation, "Slot" + i);
			// The listener captures this per-iteration local. Capturing i would share one
			// variable, so every slot would pass the value i had after the loop.
			FleetManageShipIcon slot = fleet.playerSlots[i];
			// Only player slots get a tap listener.
			slot.gameObject.AddComponent<Button>().onClick.AddListener(() => fleet.FormationSlotClick(slot));
			fleet.enemySlots[i] = FormationSlot(enemyFormation, "Slot" + i);
		}

		// The popups get a canvas separate from the sortie map's.
		GameObject popups = new GameObject("PopupCanvas");
		popups.AddComponent<Canvas>();
		GetMoreController getMore = UnityEngine.Object.FindObjectOfType<GetMoreController>();
		// The get-more panel is built active, unlike the main menu's hidden panels.
		getMore.mainPanel = Child(popups, "GetMorePanel");
		getMore.titleText = Text(getMore.mainPanel, "Title");
		getMore.watchVideoRow = Child(getMore.mainPanel, "WatchVideoRow");
		getMore.watchVideoButton = Listen(getMore.mainPanel, "WatchVideoButton", getMore.WatchVideoButtonClick);
		// The watch-video label is read from the Button the controller now holds.
		getMore.watchVideoText = getMore.watchVideoButton.GetComponentInChildren<Text>();
		// Only the buy label is kept; the Button itself is not stored.
		getMore.buyText = Listen(getMore.mainPanel, "BuyMoreButton", getMore.BuyMoreButtonClick).GetComponentInChildren<Text>();
		Listen(getMore.mainPanel, "CloseButton", getMore.Hide);

		// The same shop layout as the main menu, on this scene's popup canvas.
		Shop(popups);

		ResourceNodeController nodes = UnityEngine.Object.FindObjectOfType<ResourceNodeController>();
		// Resource nodes sit on the map panel, next to StageNodes.
		nodes.resourceNodesHolder = Child(mapPanel, "ResourceNodes");
		nodes.collectResourcePanel = Child(popups, "CollectResourcePanel");
		nodes.closeButton = Listen(nodes.collectResourcePanel, "CloseButton", nodes.CloseButtonClick);
		// Passing true includes inactive objects when finding the close label.
		nodes.txtClose = nodes.closeButton.GetComponentsInChildren<Text>(true)[0];
		nodes.titleText = Text(nodes.collectResourcePanel, "Title");
		// The node picture is a RawImage; the progress bar and loot icon use Image.
		nodes.nodeImage = Child(nodes.collectResourcePanel, "NodeImage").AddComponent<RawImage>();
		nodes.progressBarPanel = Child(nodes.collectResourcePanel, "ProgressPanel");
		nodes.progressBarImage = Child(nodes.progressBarPanel, "ProgressBar").AddComponent<Image>();
		nodes.progressText = Text(nodes.progressBarPanel, "Progress");
		nodes.txtCollecting = Text(nodes.progressBarPanel, "Collecting");
		// Results sit beside the progress panel inside the collect popup.
		nodes.resultsPanel = Child(nodes.collectResourcePanel, "ResultsPanel");
		nodes.resultsResourceLootImage = Child(nodes.resultsPanel, "Resource").AddComponent<Image>();
		nodes.resultsQuantity = Text(nodes.resultsPanel, "Quantity");
	}

	/// <summary>A place in a fleet formation, with the panel image and canvas group it shows through.</summary>
	static FleetManageShipIcon FormationSlot(GameObject parent, string name)
	{
		// Each slot has its own object, named Slot0 onward.
		GameObject go = Child(parent, name);
		go.AddComponent<Image>();
		go.AddComponent<CanvasGroup>();
		// Returns the icon script that fills the fleet arrays.
		return go.AddComponent<FleetManageShipIcon>();
	}

	/// <summary>
	/// The battle scene: the two formations of nine slots, the action bar with its buttons, the
	/// option buttons, the damage info lines, the skill effect panel and the result panel with its
	/// loot and summary pages, wired to Combat2 as the scene file wires them. The scene's prefabs
	/// (ships, effects, status panels, popups) are placeholders.
	/// </summary>
	static void Combat()
	{
		// These keys cover arrays on Combat2, the end panel and the loot panel.
		EngineRuntime.ArrayLengths["Combat2.allDamageInfoArray"] = 5;
		EngineRuntime.ArrayLengths["Combat2.damageInfoTweenPosArray"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.ratings"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.pnlPlayerShipList"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.pnlEnemyShipList"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPlayerShipUnityUI.sprtCrew"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsPanels"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsName"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsValue"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialPanels"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialName"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialValue"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.rarities"] = 9;

		// Found by type, from combat2's script list.
		Combat2 combat = UnityEngine.Object.FindObjectOfType<Combat2>();
		GameObject canvas = new GameObject("CombatCanvas");
		canvas.AddComponent<Canvas>();

		// Formations are root objects placed in world space, not canvas children.
		combat.leftFormation = Formation("LeftFormation", true);
		combat.rightFormation = Formation("RightFormation", false);
		// An empty root object.
		combat.spaceSceneHolder = new GameObject("SpaceSceneHolder");

		combat.actionPanel = Child(canvas, "ActionPanel").AddComponent<CanvasGroup>();
		// The action is passed as an int cast of the enum.
		combat.basicAtkPanel = ActionButton(combat.actionPanel.gameObject, "BasicAtkButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.BasicAtk));
		combat.ultiPanel = ActionButton(combat.actionPanel.gameObject, "SpecialButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.ShipSpecial));
		combat.defendPanel = ActionButton(combat.actionPanel.gameObject, "DefendButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.Defend));
		combat.weaponPanels = new GameObject[3];
		for (int i = 0; i < combat.weaponPanels.Length; i++) {
			// Copied per iteration so each lambda keeps its own index. WeaponButton1 toggles
			// weapon 0, and WeaponButton3 toggles weapon 2.
			int index = i;
			combat.weaponPanels[i] = ActionButton(combat.actionPanel.gameObject, "WeaponButton" + (i + 1), () => combat.ToggleWeaponActivation(index));
		}

		// The info panel and its labels are driven through a CanvasGroup.
		combat.actionInfoPanel = Child(canvas, "ActionInfoPanel").AddComponent<CanvasGroup>();
		combat.actionNameLabel = Text(combat.actionInfoPanel.gameObject, "Name");
		combat.actionDescriptionLabel = Text(combat.actionInfoPanel.gameObject, "Description");
		combat.actionDelayLabel = Text(combat.actionInfoPanel.gameObject, "DelayLabel");
		combat.actionDelayText = Text(combat.actionInfoPanel.gameObject, "Delay");
		combat.actionCooldownLabel = Text(combat.actionInfoPanel.gameObject, "CooldownLabel");
		combat.actionCooldownText = Text(combat.actionInfoPanel.gameObject, "Cooldown");

		combat.optionsPanel = Child(canvas, "OptionsPanel").AddComponent<CanvasGroup>();
		GameObject options = combat.optionsPanel.gameObject;
		// The speed button's label is kept so the text can show the current speed.
		combat.combatSpeedLabel = Listen(options, "SpeedButton", combat.ToggleCombatSpeed).GetComponentInChildren<Text>();
		GameObject autoPlay = Listen(options, "AutoPlayButton", combat.ToggleAutoPlay).gameObject;
		// The On and Off images are children of the auto-play button.
		combat.toggleAutoPlayIcoOn = Child(autoPlay, "On").AddComponent<Image>();
		combat.toggleAutoPlayIcoOff = Child(autoPlay, "Off").AddComponent<Image>();
		Listen(options, "MoreOptionsButton", combat.ToggleMoreOptions);
		// Cutscene, action timer and quit keep their labels. More-options keeps nothing.
		combat.toggleCutsceneBtnLabel = Listen(options, "CutsceneButton", combat.ToggleCutsceneSettings).GetComponentInChildren<Text>();
		combat.toggleActionTimerDisplayBtnLabel = Listen(options, "ActionTimerButton", combat.ToggleActionTimerSettings).GetComponentInChildren<Text>();
		combat.quitCombatBtnLabel = Listen(options, "QuitButton", combat.ConfirmExitCombat).GetComponentInChildren<Text>();

		// These panels are empty containers under the canvas.
		combat.shipStatusPanel = Child(canvas, "ShipStatusPanel");
		combat.popupTextPanel = Child(canvas, "PopupTextPanel");
		combat.damageInfoPanel = Child(canvas, "DamageInfoPanel").AddComponent<CanvasGroup>();
		combat.SkillEffectPanel = Child(canvas, "SkillEffectPanel");
		combat.SkillEffectLabel = Text(combat.SkillEffectPanel, "Title");
		combat.SkillEffectText = Text(combat.SkillEffectPanel, "Text");
		// Close calls CloseSkillEffectUI.
		Listen(combat.SkillEffectPanel, "CloseButton", combat.CloseSkillEffectUI);
		combat.LoadingAnimationPanel = Child(canvas, "LoadingAnimationPanel");
		combat.LoadingAnimationText = Text(combat.LoadingAnimationPanel, "Text");
		combat.tutorialArrowPanel = Child(canvas, "TutorialArrowPanel");
		// Shown only when asked for: the skill effect list, the wait after the battle, the tutorial arrow.
		combat.SkillEffectPanel.SetActive(false);
		// Hidden once built.
		combat.LoadingAnimationPanel.SetActive(false);
		combat.tutorialArrowPanel.SetActive(false);

		CombatInputHandler input = UnityEngine.Object.FindObjectOfType<CombatInputHandler>();
		// The loader made this as a root object. Moving it under the canvas makes its path
		// CombatCanvas/CombatInputHandler.
		input.transform.SetParent(canvas.transform, false);

		// The result panel: its pages, the next button that steps through them, and sharing.
		CombatEndPanelUnityUI end = UnityEngine.Object.FindObjectOfType<CombatEndPanelUnityUI>();
		// Renaming the loader's root changes its path to CombatCanvas/EndPanel once reparented.
		end.name = "EndPanel";
		end.transform.SetParent(canvas.transform, false);
		// Combat2 and the end panel share one CanvasGroup.
		end.endPanel = end.gameObject.AddComponent<CanvasGroup>();
		combat.endPanel = end.endPanel;
		// Combat2 gets a direct reference to the end panel script.
		combat.cep = end;
		// Three page groups sit under EndPanel, each with its own CanvasGroup.
		end.panelPlayer = Child(end.gameObject, "PlayerPanel").AddComponent<CanvasGroup>();
		end.panelSummary = Child(end.gameObject, "SummaryPanel").AddComponent<CanvasGroup>();
		end.panelLoot = Child(end.gameObject, "LootPanel").AddComponent<CanvasGroup>();
		// The loot script shares the loot page's object.
		end.lootPanel = end.panelLoot.gameObject.AddComponent<LootPanelUnityUI>();
		CombatEndClick endClick = UnityEngine.Object.FindObjectOfType<CombatEndClick>();
		// The end-flow script is moved under the end panel.
		endClick.transform.SetParent(end.transform, false);
		// Next calls ProcessEndFlow on CombatEndClick, not on the end panel.
		end.nextButton = Listen(end.gameObject, "NextButton", endClick.ProcessEndFlow);
		end.nextButtonText = end.nextButton.GetComponentInChildren<Text>();
		// Share calls the end panel's own handler.
		end.shareResultsButton = Listen(end.gameObject, "ShareButton", end.ShareResultButtonClick);
		end.shareResultsButtonText = end.shareResultsButton.GetComponentInChildren<Text>();
	}

	/// <summary>Nine slots, row by row; each knows its side, row and column, and faces the other side.</summary>
	static GameObject[] Formation(string name, bool isTeam)
	{
		// The holder is a root object with nine children.
		GameObject holder = new GameObject(name);
		GameObject[] slots = new GameObject[9];
		// Rows step outward from the centre and columns across.
		for (int row = 0; row < 3; row++) {
			for (int col = 0; col < 3; col++) {
				// String concatenation gives names such as "Slot20" for row 2, column 0.
				GameObject slot = Child(holder, "Slot" + row + col);
				// The left side uses negative x. Row 0 sits at distance 6, row 1 at 10 and row 2
				// at 14.
				float x = (isTeam ? -1 : 1) * (6 + row * 4);
				// Columns sit at z of -4, 0 and 4. Example: a left-side slot at row 2, column 0 is
				// placed at (-14, 0, -4).
				slot.transform.position = new Vector3(x, 0, (col - 1) * 4);
				// A yaw of 90 on the left and -90 on the right turns each side towards the other.
				slot.transform.rotation = Quaternion.Euler(new Vector3(0, isTeam ? 90 : -90, 0));
				// Each slot records its side, row and column in a GridInfo.
				GridInfo grid = slot.AddComponent<GridInfo>();
				grid.isTeam = isTeam;
				grid.row = row;
				grid.col = col;
				// Stored row-major, so row 2, column 0 is index 6.
				slots[row * 3 + col] = slot;
			}
		}
		return slots;
	}

	/// <summary>An action button: its SkillBtnUnityUI works the same Button the click goes to.</summary>
	static GameObject ActionButton(GameObject parent, string name, UnityEngine.Events.UnityAction click)
	{
		// Listen builds the Button, its label and the click listener.
		GameObject go = Listen(parent, name, click).gameObject;
		SkillBtnUnityUI skill = go.AddComponent<SkillBtnUnityUI>();
		// The SkillBtnUnityUI works the same Button that receives the click.
		skill.btn = go.GetComponent<Button>();
		// Returns the GameObject, which Combat2's panel fields take.
		return go;
	}
}
