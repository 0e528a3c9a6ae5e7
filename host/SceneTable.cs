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
		Scene("main_menu", 2, MainMenu, typeof(MainMenuController), typeof(ResourcesPanel), typeof(DailyLoginRewardController), typeof(AchievementSystemController), typeof(SocialAchievementController), typeof(ObjectivesSystemController), typeof(AnnouncementController), typeof(GachaController), typeof(GoogleAchievementController));
		Scene("explore_area", 3, null);
		Scene("explore_combined", 4, null);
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
		MainMenuServices();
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
	/// The main menu's services, wired as its scene file wires them: the buttons that open the
	/// daily login reward, achievements (with the social follow and like buttons), objectives,
	/// announcements, Google Play achievements, the Black Market (gacha) and the unobtainium store,
	/// and their panels, hidden until opened.
	/// </summary>
	static void MainMenuServices()
	{
		EngineRuntime.ArrayLengths["GachaController.gachaRaritySprites"] = 9;
		EngineRuntime.ArrayLengths["IAPManagerInstance.buttons"] = 6;
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		GameObject canvas = new GameObject("MainMenuServicesCanvas");
		canvas.AddComponent<Canvas>();
		GameObject buttons = Child(canvas, "ServiceButtons");

		DailyLoginRewardController daily = UnityEngine.Object.FindObjectOfType<DailyLoginRewardController>();
		daily.mainPanel = HiddenPanel(canvas, "DailyLoginRewardPanel");
		daily.dailyLoginRewardContainer = ScrollList(daily.mainPanel, "Rewards");
		Listen(buttons, "DailyRewardButton", daily.ShowButtonClick);
		Listen(daily.mainPanel, "CloseButton", daily.HideButtonClick);

		AchievementSystemController achievements = UnityEngine.Object.FindObjectOfType<AchievementSystemController>();
		SocialAchievementController social = UnityEngine.Object.FindObjectOfType<SocialAchievementController>();
		achievements.mainPanel = HiddenPanel(canvas, "AchievementsPanel");
		achievements.dailyTab = Child(achievements.mainPanel, "DailyTab");
		achievements.longtermTab = Child(achievements.mainPanel, "LongTermTab");
		achievements.socialTab = Child(achievements.mainPanel, "SocialTab");
		achievements.longtermTab.SetActive(false);
		achievements.socialTab.SetActive(false);
		achievements.dailyContainer = ScrollList(achievements.dailyTab, "List");
		achievements.longtermContainer = ScrollList(achievements.longtermTab, "List");
		achievements.socialContainer = ScrollList(achievements.socialTab, "List");
		achievements.TwitterClaimBtn = Listen(achievements.socialTab, "TwitterButton", social.OpenCalbeviaTwitterFollow);
		achievements.TwitterClaimBtnText = Child(achievements.TwitterClaimBtn.gameObject, "Text").AddComponent<Text>();
		achievements.CalbeviaFBClaimBtn = Listen(achievements.socialTab, "StudioPageButton", social.OpenCalbeviaFBPage);
		achievements.CalbeviaFBClaimBtnText = Child(achievements.CalbeviaFBClaimBtn.gameObject, "Text").AddComponent<Text>();
		achievements.GameFBClaimBtn = Listen(achievements.socialTab, "GamePageButton", social.OpenGameFBPage);
		achievements.GameFBClaimBtnText = Child(achievements.GameFBClaimBtn.gameObject, "Text").AddComponent<Text>();
		Listen(buttons, "AchievementsButton", achievements.ShowButtonClick);
		Listen(achievements.mainPanel, "CloseButton", achievements.HideButtonClick);

		ObjectivesSystemController objectives = UnityEngine.Object.FindObjectOfType<ObjectivesSystemController>();
		objectives.mainPanel = HiddenPanel(canvas, "ObjectivesPanel");
		objectives.claimBtn = Listen(objectives.mainPanel, "ClaimButton", objectives.ClaimAchievementRewardButtonClick);
		Listen(buttons, "ObjectivesButton", objectives.ShowButtonClick);
		Listen(objectives.mainPanel, "CloseButton", objectives.HideButtonClick);

		AnnouncementController announcements = UnityEngine.Object.FindObjectOfType<AnnouncementController>();
		announcements.mainPanel = HiddenPanel(canvas, "AnnouncementPanel");
		announcements.announcementImage = Child(announcements.mainPanel, "Image").AddComponent<RawImage>();
		announcements.announcementImage.gameObject.AddComponent<Button>().onClick.AddListener(announcements.AnnouncementImageClick);
		announcements.announcementButton = Listen(buttons, "AnnouncementsButton", announcements.ShowButtonClick);
		Listen(announcements.mainPanel, "CloseButton", announcements.HideButtonClick);

		GoogleAchievementController google = UnityEngine.Object.FindObjectOfType<GoogleAchievementController>();
		google.GooglePlayButton = Listen(buttons, "GooglePlayButton", google.ShowGoogleAchievementsButtonClick).gameObject;

		Listen(buttons, "StoreButton", IAPManager.Show);

		GachaController gacha = UnityEngine.Object.FindObjectOfType<GachaController>();
		GameObject shop = HiddenPanel(canvas, "BlackMarketPanel");
		menu.subMenus = new System.Collections.Generic.List<GameObject>(menu.subMenus) { shop }.ToArray();
		gacha.buyPanel = Child(shop, "BuyPanel");
		Button<OpenPanelButton>(buttons, "BlackMarketButton", b => b.OnClick).panel = shop;
		Listen(shop, "BackButton", gacha.HideMainPanel);
		gacha.gachaResultPanel = Child(shop, "ResultPanel");
		Listen(gacha.gachaResultPanel, "ContinueButton", gacha.GachaResultsContinue);
	}

	static GameObject HiddenPanel(GameObject parent, string name)
	{
		GameObject panel = Child(parent, name);
		panel.SetActive(false);
		return panel;
	}

	/// <summary>A scroll list, with the content object its rows go under.</summary>
	static ScrollRect ScrollList(GameObject parent, string name)
	{
		ScrollRect list = Child(parent, name).AddComponent<ScrollRect>();
		list.content = (RectTransform)Child(list.gameObject, "Content").transform;
		return list;
	}

	/// <summary>A plain button whose click calls handler.</summary>
	static Button Listen(GameObject parent, string name, UnityEngine.Events.UnityAction handler)
	{
		Button button = Child(parent, name).AddComponent<Button>();
		button.onClick.AddListener(handler);
		return button;
	}
}
