/*
 * Checks the main menu's cover-flow buttons, storage, research and the fuel shop against the
 * shared server. Each test uses its own device id, so each plays a separate new player. Several
 * tests call ReachMainMenu again at the end to start over and check that the server kept what was
 * changed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StorageTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public StorageTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	/// <summary>
	/// The path prefix for the main menu's buttons.
	/// </summary>
	const string MENU = "MainMenuCanvas/MainMenuPanel/";

	[Fact]
	public void TheCoverFlowButtonsOpenStorageResearchTheShopAndTheExploreScenes()
	{
		Play.ReachMainMenu(fixture.Server.Url, "cover-flow");
		StorageController storage = Play.Live<StorageController>();

		EngineRuntime.Click(MENU + "StorageButton");
		Assert.True(storage.partsInventoryPanel.activeInHierarchy);
		// The slot texts read used over capacity: seven parts in 60 slots, then two crew in 30.
		Assert.Equal("7 / 60", storage.storageSlotsText.text);
		EngineRuntime.Click(MENU + "CrewReservesButton");
		Assert.True(storage.crewInventoryPanel.activeInHierarchy && !storage.partsInventoryPanel.activeInHierarchy);
		Assert.Equal("2 / 30", storage.storageSlotsText.text);

		EngineRuntime.Click(MENU + "BaseButton");
		Assert.True(storage.researchPanel.activeInHierarchy);
		Assert.True(Play.Until(() => storage.upgradeCreditsButton.interactable));
		// The research panel shows the current credits capacity, the increase, and their sum.
		Assert.Equal("50,000 + 10,000 = 60,000", storage.upgradeCreditsCapacityText.text);
		storage.CloseStoragePanelButtonClick();

		EngineRuntime.Click(MENU + "FuelShopButton");
		ShopPopupController shop = Play.Live<ShopPopupController>();
		Assert.True(ShopPopupController.isActive && shop.exploreFuelPage.activeSelf && !shop.creditsPage.activeSelf);
		shop.CloseButtonClick();

		EngineRuntime.Click(MENU + "SortieButton");
		Play.Frames(1);
		Assert.Equal("explore_combined", Application.loadedLevelName);
		// Sortie leaves the menu for another scene, so the game starts again as the same player
		// before testing the campaign button.
		Play.ReachMainMenu(fixture.Server.Url, "cover-flow");
		EngineRuntime.Click(MENU + "CampaignButton");
		Play.Frames(1);
		Assert.Equal("explore_area", Application.loadedLevelName);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AtTheFirstTutorialStepTheSortieButtonStartsTheCombatTutorial()
	{
		Play.ReachMainMenu(fixture.Server.Url, "tutorial");
		// The tutorial step is saved on the server, so the restart below reads it back.
		Play.SaveTutorialStep(fixture.Server, "tutorial", 1);
		// Back at the first step, the next start shows the prologue; leaving it, the menu waits.
		Play.StartAgainst(fixture.Server.Url, "tutorial");
		Assert.True(Play.Until(() => Application.loadedLevelName == "prologue"));
		SceneLoaderController.CallSceneLoader("main_menu");
		Play.Frames(2);
		MainMenuTutorialController tutorial = Play.Live<MainMenuTutorialController>();
		Play.Frames(1);
		Assert.True(tutorial.tutorialArrowPanel.activeSelf);
		// The tutorial arrow sits exactly on the sortie button.
		Assert.Equal(tutorial.SortieButton.transform.position, tutorial.tutorialArrowPanel.transform.position);

		EngineRuntime.Click(MENU + "SortieButton");
		Play.Frames(1);
		Assert.Equal("combat2", Application.loadedLevelName);
		// The combat tutorial sets up two player ships against one enemy.
		Assert.Equal(2, CombatState.playerCount);
		Assert.Equal(1, CombatState.enemyCount);
		// The battle takes the tutorial up.
		Assert.True(Play.Until(() => !CombatState.isCombatTutorial));
	}

	[Fact]
	public void SellingStoredPartsPaysTheirPriceAndRemovesThem()
	{
		Play.ReachMainMenu(fixture.Server.Url, "seller");
		StorageController storage = Play.Live<StorageController>();
		int credits = GameState.me.credits;
		EngineRuntime.Click(MENU + "StorageButton");
		// The item's click handler is called directly to select it for sale.
		EquipmentNewGUIIcon armor = Object.FindObjectsOfType<EquipmentNewGUIIcon>().First(i => i.inventoryId == 9);
		armor.OnPointerClick(null);
		Assert.Equal("1 / 10", storage.sellQuantityText.text);
		// Storage reopened starts a fresh selection: the first tap selects the armor again.
		storage.CloseStoragePanelButtonClick();
		EngineRuntime.Click(MENU + "StorageButton");
		Assert.Equal("0 / 10", storage.sellQuantityText.text);
		armor.OnPointerClick(null);
		Assert.Equal("1 / 10", storage.sellQuantityText.text);
		EngineRuntime.Click("MainMenuCanvas/StoragePanel/SellPanel/SellButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => !GameState.me.inventory.ContainsKey(9)));
		// A rarity 2, level 1 part sells for 200.
		Assert.Equal(credits + 200, GameState.me.credits);
		Assert.Equal("6 / 60", storage.storageSlotsText.text);

		// Starting again loads the player from the server, so the sale must have been saved there.
		Play.ReachMainMenu(fixture.Server.Url, "seller");
		Assert.False(GameState.me.inventory.ContainsKey(9));
		Assert.Equal(credits + 200, GameState.me.credits);
	}

	[Fact]
	public void ResearchRaisesACapacityForItsCostAndStopsWhenItIsShort()
	{
		Play.ReachMainMenu(fixture.Server.Url, "researcher");
		StorageController storage = Play.Live<StorageController>();
		EngineRuntime.Click(MENU + "BaseButton");
		Assert.True(Play.Until(() => storage.upgradeMineralButton.interactable));
		storage.UpgradeMineralCapacityButtonClick();
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		// The first research level raises mineral capacity to 25,000 and uses all the player's
		// mineral.
		Assert.True(Play.Until(() => GameState.me.mineralCapacity == 25000));
		Assert.Equal(0, GameState.me.mineral);
		Assert.Equal("/ " + 25000.ToString("N0", Constants.CULTURE), ResourcesPanel.current.mineralCapacityText.text);

		// Level 2 costs 2,000 mineral: the player has none left, so nothing is asked of the server.
		MessageControllerNew.Hide();
		storage.UpgradeMineralCapacityButtonClick();
		Assert.StartsWith("INSUFFICIENT MINERAL", MessageControllerNew.thisInstance.label.text);
		// With too little mineral, the warning offers no yes button, and capacity stays at 25,000.
		Assert.False(MessageControllerNew.thisInstance.yesButton.gameObject.activeSelf);
		Assert.Equal(25000, GameState.me.mineralCapacity);

		// A request that doesn't reach the server gives the button back.
		MessageControllerNew.Hide();
		// A newly freed port with nothing listening on it makes the next request fail to connect.
		System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + ServerFixture.FreePort() + "/");
		storage.UpgradeCreditsCapacityButtonClick();
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		// The button is disabled while the request is pending and becomes usable again once it
		// fails.
		Assert.False(storage.upgradeCreditsButton.interactable);
		Assert.True(Play.Until(() => storage.upgradeCreditsButton.interactable));
	}

	[Fact]
	public void AFuelPackIsBoughtWithUnobtainium()
	{
		Play.ReachMainMenu(fixture.Server.Url, "shopper");
		int energy = GameState.me.energy, unobtainium = GameState.me.unobtanium;
		EngineRuntime.Click(MENU + "FuelShopButton");
		Assert.True(EngineRuntime.Click("MainMenuCanvas/ShopPanel/FuelPage/EXPLORE_FUEL_LARGE"));
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		// 120 fuel and a 25% bonus, for 60 unobtainium.
		Assert.True(Play.Until(() => GameState.me.energy == energy + 150));
		Assert.Equal(unobtainium - 60, GameState.me.unobtanium);
		Assert.Equal((unobtainium - 60).ToString("N0", Constants.CULTURE), Play.Live<ResourcesPanel>().premiumCurrencyText.text);
	}
}
