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
		Scene("explore_area", 3, null);
		Scene("explore_combined", 4, null);
		Scene("fleet_manage", 5, null);
		Scene("combat2", 6, Combat, typeof(Combat2), typeof(CombatUIUtil), typeof(CombatInputHandler), typeof(CombatEndPanelUnityUI), typeof(CombatEndClick));
		Scene("prologue", 7, null, typeof(PrologueController));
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
	/// The battle scene: the two formations of nine slots, the action bar with its buttons, the
	/// option buttons, the damage info lines, the skill effect panel and the result panel with its
	/// loot and summary pages, wired to Combat2 as the scene file wires them. The scene's prefabs
	/// (ships, effects, status panels, popups) are placeholders.
	/// </summary>
	static void Combat()
	{
		EngineRuntime.ArrayLengths["Combat2.allDamageInfoArray"] = 5;
		EngineRuntime.ArrayLengths["Combat2.damageInfoTweenPosArray"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.ratings"] = 5;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.pnlPlayerShipList"] = 9;
		EngineRuntime.ArrayLengths["CombatEndPanelUnityUI.pnlEnemyShipList"] = 9;
		EngineRuntime.ArrayLengths["CombatEndPlayerShipUnityUI.sprtCrew"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsPanels"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsName"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.statsValue"] = 8;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialPanels"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialName"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.specialValue"] = 3;
		EngineRuntime.ArrayLengths["LootPanelUnityUI.rarities"] = 9;

		Combat2 combat = UnityEngine.Object.FindObjectOfType<Combat2>();
		GameObject canvas = new GameObject("CombatCanvas");
		canvas.AddComponent<Canvas>();

		combat.leftFormation = Formation("LeftFormation", true);
		combat.rightFormation = Formation("RightFormation", false);
		combat.spaceSceneHolder = new GameObject("SpaceSceneHolder");

		combat.actionPanel = Child(canvas, "ActionPanel").AddComponent<CanvasGroup>();
		combat.basicAtkPanel = ActionButton(combat.actionPanel.gameObject, "BasicAtkButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.BasicAtk));
		combat.ultiPanel = ActionButton(combat.actionPanel.gameObject, "SpecialButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.ShipSpecial));
		combat.defendPanel = ActionButton(combat.actionPanel.gameObject, "DefendButton", () => combat.ToggleShipAction((int)CombatUtil.QueuedActionType.Defend));
		combat.weaponPanels = new GameObject[3];
		for (int i = 0; i < combat.weaponPanels.Length; i++) {
			int index = i;
			combat.weaponPanels[i] = ActionButton(combat.actionPanel.gameObject, "WeaponButton" + (i + 1), () => combat.ToggleWeaponActivation(index));
		}

		combat.actionInfoPanel = Child(canvas, "ActionInfoPanel").AddComponent<CanvasGroup>();
		combat.actionNameLabel = Label(combat.actionInfoPanel.gameObject, "Name");
		combat.actionDescriptionLabel = Label(combat.actionInfoPanel.gameObject, "Description");
		combat.actionDelayLabel = Label(combat.actionInfoPanel.gameObject, "DelayLabel");
		combat.actionDelayText = Label(combat.actionInfoPanel.gameObject, "Delay");
		combat.actionCooldownLabel = Label(combat.actionInfoPanel.gameObject, "CooldownLabel");
		combat.actionCooldownText = Label(combat.actionInfoPanel.gameObject, "Cooldown");

		combat.optionsPanel = Child(canvas, "OptionsPanel").AddComponent<CanvasGroup>();
		GameObject options = combat.optionsPanel.gameObject;
		combat.combatSpeedLabel = Label(Listener(options, "SpeedButton", combat.ToggleCombatSpeed), "Label");
		GameObject autoPlay = Listener(options, "AutoPlayButton", combat.ToggleAutoPlay);
		combat.toggleAutoPlayIcoOn = Child(autoPlay, "On").AddComponent<Image>();
		combat.toggleAutoPlayIcoOff = Child(autoPlay, "Off").AddComponent<Image>();
		Listener(options, "MoreOptionsButton", combat.ToggleMoreOptions);
		combat.toggleCutsceneBtnLabel = Label(Listener(options, "CutsceneButton", combat.ToggleCutsceneSettings), "Label");
		combat.toggleActionTimerDisplayBtnLabel = Label(Listener(options, "ActionTimerButton", combat.ToggleActionTimerSettings), "Label");
		combat.quitCombatBtnLabel = Label(Listener(options, "QuitButton", combat.ConfirmExitCombat), "Label");

		combat.shipStatusPanel = Child(canvas, "ShipStatusPanel");
		combat.popupTextPanel = Child(canvas, "PopupTextPanel");
		combat.damageInfoPanel = Child(canvas, "DamageInfoPanel").AddComponent<CanvasGroup>();
		combat.SkillEffectPanel = Child(canvas, "SkillEffectPanel");
		combat.SkillEffectLabel = Label(combat.SkillEffectPanel, "Title");
		combat.SkillEffectText = Label(combat.SkillEffectPanel, "Text");
		Listener(combat.SkillEffectPanel, "CloseButton", combat.CloseSkillEffectUI);
		combat.LoadingAnimationPanel = Child(canvas, "LoadingAnimationPanel");
		combat.LoadingAnimationText = Label(combat.LoadingAnimationPanel, "Text");
		combat.tutorialArrowPanel = Child(canvas, "TutorialArrowPanel");
		// Shown only when asked for: the skill effect list, the wait after the battle, the tutorial arrow.
		combat.SkillEffectPanel.SetActive(false);
		combat.LoadingAnimationPanel.SetActive(false);
		combat.tutorialArrowPanel.SetActive(false);

		CombatInputHandler input = UnityEngine.Object.FindObjectOfType<CombatInputHandler>();
		input.transform.SetParent(canvas.transform, false);

		// The result panel: its pages, the next button that steps through them, and sharing.
		CombatEndPanelUnityUI end = UnityEngine.Object.FindObjectOfType<CombatEndPanelUnityUI>();
		end.name = "EndPanel";
		end.transform.SetParent(canvas.transform, false);
		end.endPanel = end.gameObject.AddComponent<CanvasGroup>();
		combat.endPanel = end.endPanel;
		combat.cep = end;
		end.panelPlayer = Child(end.gameObject, "PlayerPanel").AddComponent<CanvasGroup>();
		end.panelSummary = Child(end.gameObject, "SummaryPanel").AddComponent<CanvasGroup>();
		end.panelLoot = Child(end.gameObject, "LootPanel").AddComponent<CanvasGroup>();
		end.lootPanel = end.panelLoot.gameObject.AddComponent<LootPanelUnityUI>();
		CombatEndClick endClick = UnityEngine.Object.FindObjectOfType<CombatEndClick>();
		endClick.transform.SetParent(end.transform, false);
		end.nextButton = Child(end.gameObject, "NextButton").AddComponent<Button>();
		end.nextButton.onClick.AddListener(endClick.ProcessEndFlow);
		end.nextButtonText = Label(end.nextButton.gameObject, "Label");
		end.shareResultsButton = Child(end.gameObject, "ShareButton").AddComponent<Button>();
		end.shareResultsButton.onClick.AddListener(end.ShareResultButtonClick);
		end.shareResultsButtonText = Label(end.shareResultsButton.gameObject, "Label");
	}

	/// <summary>Nine slots, row by row; each knows its side, row and column, and faces the other side.</summary>
	static GameObject[] Formation(string name, bool isTeam)
	{
		GameObject holder = new GameObject(name);
		GameObject[] slots = new GameObject[9];
		for (int row = 0; row < 3; row++) {
			for (int col = 0; col < 3; col++) {
				GameObject slot = Child(holder, "Slot" + row + col);
				float x = (isTeam ? -1 : 1) * (6 + row * 4);
				slot.transform.position = new Vector3(x, 0, (col - 1) * 4);
				slot.transform.rotation = Quaternion.Euler(new Vector3(0, isTeam ? 90 : -90, 0));
				GridInfo grid = slot.AddComponent<GridInfo>();
				grid.isTeam = isTeam;
				grid.row = row;
				grid.col = col;
				slots[row * 3 + col] = slot;
			}
		}
		return slots;
	}

	/// <summary>An action button: its SkillBtnUnityUI works the same Button the click goes to.</summary>
	static GameObject ActionButton(GameObject parent, string name, UnityEngine.Events.UnityAction click)
	{
		GameObject go = Listener(parent, name, click);
		SkillBtnUnityUI skill = go.AddComponent<SkillBtnUnityUI>();
		skill.btn = go.GetComponent<Button>();
		return go;
	}

	static GameObject Listener(GameObject parent, string name, UnityEngine.Events.UnityAction click)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<Button>().onClick.AddListener(click);
		return go;
	}

	static Text Label(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<Text>();
	}
}
