using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, from a clean engine, and runs frames.</summary>
public static class Play
{
	public static void Start()
	{
		EngineRuntime.Reset();
		// A battle an earlier test left unfinished doesn't send this start's battles back to the map.
		CombatState.returnSceneOverride = null;
		SceneTable.Register();
		EngineRuntime.LoadScene(0);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) EngineRuntime.Frame();
	}

	/// <summary>Runs the action, collecting what the game prints.</summary>
	public static void Logged(System.Action<StringWriter> action)
	{
		TextWriter console = System.Console.Out;
		StringWriter log = new StringWriter();
		System.Console.SetOut(log);
		try {
			action(log);
		} finally {
			System.Console.SetOut(console);
		}
	}

	/// <summary>What the game printed while the action ran.</summary>
	public static string Output(System.Action action)
	{
		string printed = null;
		Logged(log => {
			action();
			printed = log.ToString();
		});
		return printed;
	}

	/// <summary>Runs frames, letting requests to the server finish, until the condition holds.</summary>
	public static bool Until(System.Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames; i++) {
			if (condition()) return true;
			EngineRuntime.Frame();
			System.Threading.Thread.Sleep(2);
		}
		return condition();
	}

	/// <summary>
	/// Does the action with the game server out of reach and runs until the condition holds; then
	/// points the game at its server again and closes the error box.
	/// </summary>
	public static bool WithoutServer(System.Action action, System.Func<bool> condition, int maxFrames = 600)
	{
		string url = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1/");
		action();
		bool held = Until(condition, maxFrames);
		System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		MessageControllerNew.Hide();
		return held;
	}

	/// <summary>
	/// Starts the game with its data already downloaded, against this server, as this device's
	/// player; with a preferences file, the device's preferences are kept in it across starts.
	/// </summary>
	public static void StartAgainst(string serverUrl, string deviceId = "test-device", string prefsFile = null)
	{
		System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
		System.Environment.SetEnvironmentVariable("DEVICE_ID", deviceId);
		Start();
		PlayerPrefs.FilePath = prefsFile;
		AssetBundleManager.InitAssetBundle();
		PlayerPrefs.SetInt("AssetDownloadVer", AssetBundleManager.latestVersion);
		// Today's daily reward was seen: its popup doesn't come up over the screen under test.
		PlayerPrefs.SetString("daily_login_reward_popup", System.DateTime.UtcNow.ToString("yyyy-MM-dd"));
	}

	/// <summary>Starts against this server as a new player and runs until the main menu shows.</summary>
	public static void ReachMainMenu(string serverUrl, string deviceId)
	{
		StartAgainst(serverUrl, deviceId);
		Assert.True(Until(() => Application.loadedLevelName == "main_menu"));
		Frames(2);
	}

	/// <summary>
	/// Reaches the main menu as this device's player and opens the sortie map from there, at the
	/// given tutorial step if one is given.
	/// </summary>
	public static CombinedExploreController OpenMap(string serverUrl, string deviceId, int tutorialStep = 0)
	{
		ReachMainMenu(serverUrl, deviceId);
		if (tutorialStep > 0) TutorialController.UpdateTutorialProgress(tutorialStep);
		SceneLoaderController.CallSceneLoader("explore_combined", "OpenSceneButton", true);
		Assert.True(Until(() => Application.loadedLevelName == "explore_combined"));
		Frames(3);
		return CombinedExploreController.current;
	}

	/// <summary>Reaches the main menu as a new player, then opens the hangar from its button.</summary>
	public static EquipmentController EnterHangar(string serverUrl, string deviceId)
	{
		ReachMainMenu(serverUrl, deviceId);
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/HangarButton");
		Assert.True(Until(() => EquipmentController.current != null && EquipmentController.current.shipsIconContainerPanel.transform.childCount > 0));
		return EquipmentController.current;
	}

	/// <summary>Moves the player to a tutorial step, as the game does, and waits until the server has it.</summary>
	public static void SaveTutorialStep(GameServer.Server server, string deviceId, int step)
	{
		TutorialController.UpdateTutorialProgress(step);
		Assert.True(Until(() => (int)server.PlayerState(deviceId)["Tutorial"] == step));
	}

	public static T Live<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}
}
