// The scene table: what Unity's build settings and scene files hold for the game. Each scene
// has a build index and the scripts it carries, each on a root object named after it, with the
// objects, settings and button listeners its scene file gives them; the engine stand-in fills
// the serialized fields left unset with blank placeholders. A scene whose scripts are not in the
// build yet loads empty and says so.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class SceneTable
{
	public static void Register()
	{
		Scene("preload_assets", 0, null, typeof(AudioManager), typeof(PreloadAssetBundlesController));
		Scene("login", 1, null, typeof(LoginController));
		Scene("main_menu", 2, MainMenu, typeof(MainMenuController), typeof(ResourcesPanel));
		Scene("explore_area", 3, null, typeof(ExploreBackButton));
		Scene("explore_combined", 4, ExploreCombined, typeof(CombinedExploreController), typeof(ResourcesPanel),
			typeof(ResourceNodeController), typeof(GetMoreController), typeof(ShopPopupController));
		Scene("fleet_manage", 5, null);
		Scene("combat2", 6, null);
	}

	/// <summary>Registers a scene carrying these scripts, then what its own builder adds.</summary>
	static void Scene(string name, int buildIndex, Action build, params Type[] scripts)
	{
		EngineRuntime.RegisterScene(name, buildIndex, () => {
			GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.AddComponent<Camera>();
			foreach (Type script in scripts) new GameObject(script.Name).AddComponent(script);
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
		menu.mainMenuPanel = Child(canvas, "MainMenuPanel");
		menu.camera_parent = new GameObject("ShipsCamera");

		GameObject settings = Child(canvas, "SettingsPanel");
		GameObject exitPrompt = Child(canvas, "ExitPromptPanel");
		menu.subMenus = new[] { settings };
		menu.exitPromptPanel = exitPrompt;

		OpenSceneButton hangar = Button<OpenSceneButton>(menu.mainMenuPanel, "HangarButton", b => b.OnClick);
		hangar.scene = "fleet_manage";
		OpenPanelButton openSettings = Button<OpenPanelButton>(menu.mainMenuPanel, "SettingsButton", b => b.OnClick);
		openSettings.panel = settings;
		ClosePanelButton closeSettings = Button<ClosePanelButton>(settings, "CloseButton", b => b.OnClick);
		closeSettings.closePanel = settings;
		Button<OpenURLClick>(settings, "WebsiteButton", b => b.OnClick).url = Constants.AppURL;
		Button<MainMenuExitCancelClick>(exitPrompt, "CancelButton", b => b.OnClick);
		Child(exitPrompt, "ExitButton").AddComponent<Button>().onClick.AddListener(menu.ExitGame);

		Child(menu.mainMenuPanel, "ShipsView").AddComponent<MainMenuShipsCameraRotate>().camera_parent = menu.camera_parent;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>A button whose click calls the script's handler, as the scene's listener does.</summary>
	static T Button<T>(GameObject parent, string name, Func<T, UnityEngine.Events.UnityAction> handler) where T : Component
	{
		GameObject go = Child(parent, name);
		T script = go.AddComponent<T>();
		go.AddComponent<Button>().onClick.AddListener(handler(script));
		return script;
	}

	/// <summary>
	/// The sortie map: its canvas with the NPC and bounty markers, the target and campaign panels,
	/// the fleet panel with its formation places, and the get-more, shop and resource-collecting
	/// popups, wired as the scene file wires them.
	/// </summary>
	static void ExploreCombined()
	{
		EngineRuntime.ArrayLengths["CombinedExploreController.markerShipsIcons"] = 5;
		EngineRuntime.ArrayLengths["CombinedExploreController.markerShipsClassIconsLibrary"] = 5;
		EngineRuntime.ArrayLengths["CombinedExploreController.ratingsIconsLibrary"] = 4;
		EngineRuntime.ArrayLengths["CombinedExploreMarker.difficultyImages"] = 5;

		CombinedExploreController map = UnityEngine.Object.FindObjectOfType<CombinedExploreController>();
		GameObject canvas = new GameObject("SortieMapCanvas");
		canvas.AddComponent<Canvas>();
		map.mainCanvases = new[] { canvas };
		Child(canvas, "BackButton").AddComponent<Button>().onClick.AddListener(map.GoToMainMenu);

		GameObject mapPanel = Child(canvas, "Map");
		mapPanel.AddComponent<MapPanHideTargetPanel>();
		map.npcMarkers = new CombinedExploreMarker[5];
		for (int i = 0; i < map.npcMarkers.Length; i++) {
			map.npcMarkers[i] = Button<CombinedExploreMarker>(mapPanel, "NPC" + (i + 1), m => m.OnClick);
			map.npcMarkers[i].markerType = CombinedExploreMarker.MarkerType.NPC;
		}
		map.bountyMarkers = new CombinedExploreMarker[3];
		for (int i = 0; i < map.bountyMarkers.Length; i++) {
			map.bountyMarkers[i] = Button<CombinedExploreMarker>(mapPanel, "Bounty" + (i + 1), m => m.OnClick);
			map.bountyMarkers[i].markerType = CombinedExploreMarker.MarkerType.Bounty;
		}
		map.clanMarkers = new CombinedExploreMarker[0];
		map.stageNodesHolder = Child(mapPanel, "StageNodes");

		GameObject target = Child(canvas, "TargetPanel");
		map.targetPanelCanvasGroup = target.AddComponent<CanvasGroup>();
		Child(target, "AttackButton").AddComponent<Button>().onClick.AddListener(map.ShowFleetManage);
		map.resetBountyTargetsPanel = Child(target, "ResetBountyTargets");
		Child(map.resetBountyTargetsPanel, "ResetButton").AddComponent<Button>().onClick.AddListener(map.ResetBountyTargetsSubmitButtonClick);

		map.campaignPanel = Child(canvas, "CampaignPanel");
		map.campaignYesButton = Child(map.campaignPanel, "YesButton");
		map.campaignYesButton.AddComponent<Button>().onClick.AddListener(map.ShowFleetManage);
		map.campaignLockedButton = Child(map.campaignPanel, "LockedButton");
		Child(map.campaignPanel, "CloseButton").AddComponent<Button>().onClick.AddListener(map.HideCampaignPanelButtonClick);

		map.fleetPanel = Child(canvas, "FleetPanel");
		CombinedExploreFleetManagement fleet = map.fleetPanel.AddComponent<CombinedExploreFleetManagement>();
		fleet.mainPanel = Child(map.fleetPanel, "Panel");
		fleet.shipListHolder = Child(fleet.mainPanel, "Ships");
		fleet.btnAttack = Child(fleet.mainPanel, "AttackButton").AddComponent<Button>();
		fleet.btnAttack.onClick.AddListener(map.ConfirmAttack);
		Child(fleet.mainPanel, "CancelButton").AddComponent<Button>().onClick.AddListener(fleet.Hide);
		GameObject formation = Child(fleet.mainPanel, "Formation");
		GameObject enemyFormation = Child(fleet.mainPanel, "EnemyFormation");
		fleet.playerSlots = new FleetManageShipIcon[CombatState.MAX_ROW * CombatState.MAX_COL];
		fleet.enemySlots = new FleetManageShipIcon[fleet.playerSlots.Length];
		for (int i = 0; i < fleet.playerSlots.Length; i++) {
			fleet.playerSlots[i] = FormationSlot(formation, "Slot" + i);
			FleetManageShipIcon slot = fleet.playerSlots[i];
			slot.gameObject.AddComponent<Button>().onClick.AddListener(() => fleet.FormationSlotClick(slot));
			fleet.enemySlots[i] = FormationSlot(enemyFormation, "Slot" + i);
		}

		GameObject popups = new GameObject("PopupCanvas");
		popups.AddComponent<Canvas>();
		GetMoreController getMore = UnityEngine.Object.FindObjectOfType<GetMoreController>();
		getMore.mainPanel = Child(popups, "GetMorePanel");
		getMore.watchVideoButton = Child(getMore.mainPanel, "WatchVideoButton").AddComponent<Button>();
		getMore.watchVideoButton.onClick.AddListener(getMore.WatchVideoButtonClick);
		Child(getMore.mainPanel, "BuyMoreButton").AddComponent<Button>().onClick.AddListener(getMore.BuyMoreButtonClick);
		Child(getMore.mainPanel, "CloseButton").AddComponent<Button>().onClick.AddListener(getMore.Hide);

		ShopPopupController shop = UnityEngine.Object.FindObjectOfType<ShopPopupController>();
		shop.shopPanel = Child(popups, "ShopPanel");
		shop.creditsPage = Child(shop.shopPanel, "CreditsPage");
		shop.exploreFuelPage = Child(shop.shopPanel, "ExploreFuelPage");
		shop.bountyFuelPage = Child(shop.shopPanel, "BountyFuelPage");
		foreach (ShopPopupController.PACKAGE_IDS id in Enum.GetValues(typeof(ShopPopupController.PACKAGE_IDS))) {
			GameObject page = id.ToString().StartsWith("CREDITS") ? shop.creditsPage : id.ToString().StartsWith("EXPLORE") ? shop.exploreFuelPage : shop.bountyFuelPage;
			Child(page, id.ToString()).AddComponent<ShopItemPanel>().packageId = id;
		}
		Child(shop.shopPanel, "CloseButton").AddComponent<Button>().onClick.AddListener(shop.CloseButtonClick);

		ResourceNodeController nodes = UnityEngine.Object.FindObjectOfType<ResourceNodeController>();
		nodes.resourceNodesHolder = Child(mapPanel, "ResourceNodes");
		nodes.collectResourcePanel = Child(popups, "CollectResourcePanel");
		nodes.closeButton = Child(nodes.collectResourcePanel, "CloseButton").AddComponent<Button>();
		nodes.closeButton.onClick.AddListener(nodes.CloseButtonClick);
	}

	/// <summary>A place in a fleet formation, with the panel image and canvas group it shows through.</summary>
	static FleetManageShipIcon FormationSlot(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<Image>();
		go.AddComponent<CanvasGroup>();
		return go.AddComponent<FleetManageShipIcon>();
	}
}
