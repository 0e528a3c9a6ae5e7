/*
 * Drives the main menu scene through clicks, key presses and frames against a game server shared
 * by the class. Most tests reach the menu through ReachMainMenu, which points the game at the
 * server, waits for the main_menu scene and runs two more frames. The tests check the resources
 * panel, navigation between panels and scenes, and how the back key closes one thing at a time.
 * They also check the URL button's printed call, how blocked chat users persist through saved
 * preferences, and how each message box type runs its callbacks and closes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MainMenuTests : IClassFixture<ServerFixture>
{
	/// <summary>
	/// One server per test class, handed in by xUnit through IClassFixture, so every test here
	/// plays against the same server data.
	/// </summary>
	readonly ServerFixture fixture;

	public MainMenuTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	void ReachMainMenu()
	{
		// With no device id given, this plays as the default test device, so state that one test
		// saves on the server is seen by the others that use this helper.
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Play.Frames(2);
	}

	[Fact]
	public void TheResourcesPanelShowsThePlayersResources()
	{
		ReachMainMenu();
		ResourcesPanel panel = Play.Live<ResourcesPanel>();
		// Each figure is formatted with N0 in Constants.CULTURE: whole numbers with that culture's
		// group separators, as the panel is expected to show them.
		Assert.Equal(GameState.me.credits.ToString("N0", Constants.CULTURE), panel.creditsText.text);
		Assert.Equal(GameState.me.mineral.ToString("N0", Constants.CULTURE), panel.mineralText.text);
		Assert.Equal(GameState.me.gas.ToString("N0", Constants.CULTURE), panel.gasText.text);
		Assert.Equal(GameState.me.unobtanium.ToString("N0", Constants.CULTURE), panel.premiumCurrencyText.text);
	}

	[Fact]
	public void NavigationButtonsOpenPanelsAndScenes()
	{
		ReachMainMenu();
		Assert.True(EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/SettingsButton"));
		// GameObject.Find returns only active objects, so a null here means the panel is closed or
		// hidden.
		Assert.True(GameObject.Find("MainMenuCanvas/SettingsPanel") != null);
		EngineRuntime.Click("MainMenuCanvas/SettingsPanel/CloseButton");
		Assert.True(GameObject.Find("MainMenuCanvas/SettingsPanel") == null);

		// With no panel open, Escape brings up the exit prompt; the key is only handled on the
		// next frame.
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") != null);
		EngineRuntime.Click("MainMenuCanvas/ExitPromptPanel/CancelButton");
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") == null);

		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/HangarButton");
		Play.Frames(1);
		Assert.Equal("fleet_manage", Application.loadedLevelName);
	}

	[Fact]
	public void TheBackButtonClosesOnlyTheTopmostThing()
	{
		// A separate device id gives this test its own new player.
		Play.ReachMainMenu(fixture.Server.Url, "back-button");
		// The panel is held by reference because GameObject.Find could not reach it once it is
		// inactive.
		GameObject storage = StorageController.current.storageMainPanel;
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/StorageButton");
		// A long press on a stored item's icon opens the details view above the storage panel.
		Assert.True(EngineRuntime.LongPress("MainMenuCanvas/StoragePanel/PartsPanel/Slots/InventoryIcon(Clone)"));
		Assert.True(DetailsController.isActive);
		// The first Escape closes only the details view and the storage stays open; the second
		// closes the storage.
		Escape();
		Assert.False(DetailsController.isActive);
		Assert.True(storage.activeSelf);
		Escape();
		Assert.False(storage.activeSelf);
		// An announcement closes as its close button closes it: the next one shows, then the panel closes.
		GameObject announcements = AnnouncementController.current.mainPanel;
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/AnnouncementsButton");
		// The announcements panel may take several frames to appear, so the test waits for it.
		Assert.True(Play.Until(() => announcements.activeSelf));
		Escape();
		Assert.True(announcements.activeSelf);
		Escape();
		Assert.False(announcements.activeSelf);
		// No exit prompt means each Escape above was taken by an open panel and none fell through
		// to the menu.
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") == null);

		// Back from the hangar, the store (kept across scenes) takes the key before the main menu does.
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/HangarButton");
		Assert.True(Play.Until(() => EquipmentController.current != null));
		Play.Frames(2);
		Escape();
		// Escape in the hangar goes back to the main menu scene, which loads over several frames.
		Assert.True(Play.Until(() => MainMenuController.current != null && Application.loadedLevelName == "main_menu"));
		Play.Frames(2);
		// The store opens over the black market, so the two are stacked for the Escape sequence
		// that follows.
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/BlackMarketButton");
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/StoreButton");
		Play.Frames(1);
		Escape();
		// The store on top closes first, and the black market under it stays open.
		Assert.False(IAPManager.isActive);
		Assert.True(GameObject.Find("MainMenuServicesCanvas/BlackMarketPanel") != null);
		Escape();
		Assert.True(GameObject.Find("MainMenuServicesCanvas/BlackMarketPanel") == null);
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") == null);
		// Only once nothing is left open does Escape reach the menu and show the exit prompt, and
		// a further Escape closes that prompt.
		Escape();
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") != null);
		Escape();
		Assert.True(GameObject.Find("MainMenuCanvas/ExitPromptPanel") == null);
	}

	/// <summary>
	/// Two frames follow each key press so the key is handled and the panels' changes are applied
	/// before any assertion.
	/// </summary>
	static void Escape()
	{
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(2);
	}

	[Fact]
	public void AUrlButtonPrintsItsUrl()
	{
		ReachMainMenu();
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/SettingsButton");
		// The console output written during the click is captured, and the engine records the
		// requested URL there as an Application.OpenURL line.
		string printed = Play.Output(() => EngineRuntime.Click("MainMenuCanvas/SettingsPanel/WebsiteButton"));
		Assert.Contains("Application.OpenURL: " + Constants.AppURL, printed);
	}

	[Fact]
	public void BlockedChatUsersAreRememberedAfterARestart()
	{
		// No server is needed; only the preferences file and the static block list are exercised.
		Play.Start();
		// A fresh temporary name is taken and its file deleted, so the preferences start with no
		// file on disk.
		string prefs = Path.GetTempFileName();
		File.Delete(prefs);
		PlayerPrefs.FilePath = prefs;
		ChatBlockController.BlockUser("alice");
		ChatBlockController.BlockUser("bob");
		ChatBlockController.UnBlockUser("alice");
		PlayerPrefs.Save();

		// A new process: the list is read again from the saved preferences.
		typeof(ChatBlockController).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		ChatBlockController.BlockedList.Clear();
		PlayerPrefs.FilePath = prefs;
		// Alice was unblocked after being blocked, so only bob remains in the saved list.
		Assert.False(ChatBlockController.IsBlocked("alice"));
		Assert.True(ChatBlockController.IsBlocked("bob"));
		File.Delete(prefs);
	}

	[Fact]
	public void TheMessageBoxRunsItsCallbacksAndClosesAsItsTypeAllows()
	{
		ReachMainMenu();
		bool confirmed = false, cancelled = false;
		MessageControllerNew.ShowMessage("Buy?", MessageControllerNew.Type.Confirm, () => confirmed = true, () => cancelled = true);
		// The menu canvas counts as hidden while the message box is up, because Find sees only
		// active objects.
		Assert.True(GameObject.Find("MainMenuCanvas") == null);
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(confirmed);
		Assert.False(MessageControllerNew.isActive);
		Assert.True(GameObject.Find("MainMenuCanvas") != null);

		// The confirm callback here would set confirmed back to false. Since confirmed stays true
		// and cancelled becomes true, Escape ran only the cancel callback.
		MessageControllerNew.ShowMessage("Leave?", MessageControllerNew.Type.Confirm, () => confirmed = false, () => cancelled = true);
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.True(cancelled && confirmed);
		Assert.False(MessageControllerNew.isActive);

		// A message that a cancel opens, or that follows an auto-closing one, stays up.
		MessageControllerNew.ShowMessage("Leave?", MessageControllerNew.Type.Confirm, null, () => MessageControllerNew.ShowMessage("Stayed", MessageControllerNew.Type.Close));
		// Cancelling opens a Close message from the cancel callback, and that new message is still
		// showing after the first one closes.
		MessageControllerNew.thisInstance.CancelButtonClick();
		Assert.True(MessageControllerNew.isActive);
		// The confirm message queued after the auto-closing one is still showing 40 frames later,
		// with its own text.
		MessageControllerNew.ShowMessage("Saved", MessageControllerNew.Type.AutoClose);
		MessageControllerNew.ShowMessage("Buy?", MessageControllerNew.Type.Confirm, () => confirmed = true);
		Play.Frames(40);
		Assert.Equal("Buy?", MessageControllerNew.thisInstance.label.text);
		Assert.True(MessageControllerNew.isActive);
		MessageControllerNew.thisInstance.ConfirmButtonClick();

		// A NoClose message ignores Escape and goes away only through Hide.
		MessageControllerNew.ShowMessage("Please wait", MessageControllerNew.Type.NoClose);
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.True(MessageControllerNew.isActive);
		MessageControllerNew.Hide();

		// The two-second notice is still up after 55 frames and gone after 65, so it closes on its
		// own in that window.
		MessageControllerNew.ShowSystemNotice("Achievement Completed!", 2f);
		Play.Frames(55);
		Assert.True(MessageControllerNew.isActive);
		Play.Frames(10);
		Assert.False(MessageControllerNew.isActive);
	}
}
