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
}
