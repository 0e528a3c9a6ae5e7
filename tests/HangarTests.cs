using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HangarTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public HangarTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	const string PANEL = "HangarCanvas/EquipmentPanel/";

	static void ClickInventoryIcon(long inventoryId)
	{
		Object.FindObjectsOfType<EquipmentNewGUIIcon>().First(i => i.inventoryId == inventoryId && i.gameObject.activeInHierarchy).OnPointerClick(null);
	}

	[Fact]
	public void AnItemPutInASlotIsSavedWhenLeavingTheHangar()
	{
		// The server holds the first ship's armor at order 0 (the rest goes to storage): the hangar
		// reads it as slot 1.
		string token = (string)fixture.Login("equipper")["Token"];
		fixture.Post("player/ship/equip_str", new Dictionary<string, string> { ["token"] = token, ["shipId"] = "1", ["shipInfo"] = "[{\"InventoryId\":3,\"ItemOrder\":0,\"shipId\":1}]" });
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "equipper");
		Assert.Equal("Pathfinder", hangar.shipNameText.text);
		EngineRuntime.Click(PANEL + "Slot4");
		Assert.True(hangar.inventoryPanel.gameObject.activeInHierarchy);
		// The stored rarity 2 armor takes the place of the equipped one.
		ClickInventoryIcon(9);
		Assert.True(hangar.equimentsChanged);
		hangar.CloseInventoryPanelButtonClick();
		// A save refused (the session ended elsewhere) is made again by the next Back.
		token = (string)fixture.Login("equipper")["Token"];
		EngineRuntime.Click(PANEL + "BackButton");
		Assert.True(Play.Until(() => MessageControllerNew.thisInstance.label.text.StartsWith("Error")));
		MessageControllerNew.Hide();
		GameState.token = token;
		EngineRuntime.Click(PANEL + "BackButton");
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Assert.Equal(2, GameState.me.inventory[9].status);
		Assert.Equal(1, GameState.me.inventory[3].status);

		hangar = Play.EnterHangar(fixture.Server.Url, "equipper");
		Assert.Equal(2, GameState.me.inventory[9].status);
		Assert.Equal(1, GameState.me.inventory[9].shipId);
		Assert.Equal(1, GameState.me.inventory[3].status);

		// The back key saves as the Back button does: the first armor goes back in.
		EngineRuntime.Click(PANEL + "Slot4");
		ClickInventoryIcon(3);
		hangar.CloseInventoryPanelButtonClick();
		EngineRuntime.PressKey(KeyCode.Escape);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Assert.Equal(2, GameState.me.inventory[3].status);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheInventoryIsSortedByRarityOrLevel()
	{
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "sorter");
		EngineRuntime.Click(PANEL + "Slot4");
		EngineRuntime.Click("HangarCanvas/InventoryPanel/SortRarityButton");
		// The stored rarity 2 armor comes before the equipped rarity 1 one.
		long[] shown = hangar.iconsScrollPanel.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
			.Select(t => t.GetComponent<EquipmentNewGUIIcon>().equipmentItem.inventory.id).ToArray();
		Assert.Equal(new long[] { 9, 3 }, shown);
		Assert.NotEqual(Color.white, hangar.sortRarityButton.GetComponentInChildren<Text>().color);
		Assert.Equal(Color.white, hangar.sortLevelButton.GetComponentInChildren<Text>().color);
	}

	[Fact]
	public void AShipIsUnlockedForItsPriceAndJoinsTheFleet()
	{
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "builder");
		// Owned ships come first, then the cheapest: Vanguard is fifth, for 5,000 credits, the
		// new player's whole purse.
		Assert.True(EngineRuntime.Click(PANEL + "Ships/icon4"));
		Assert.Equal("Vanguard", hangar.shipNameText.text);
		// A refused unlock (the session ended elsewhere) leaves the button usable for another try.
		string token = (string)fixture.Login("builder")["Token"];
		EngineRuntime.Click(PANEL + "UnlockShipPanel/UnlockShipButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => MessageControllerNew.thisInstance.label.text.StartsWith("Error")));
		Assert.True(hangar.unlockShipButton.interactable);
		MessageControllerNew.Hide();
		GameState.token = token;
		EngineRuntime.Click(PANEL + "UnlockShipPanel/UnlockShipButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => GameState.me.ships.Values.Any(s => s.ship.id == 1)));
		Assert.Equal(0, GameState.me.credits);

		// The hangar opens on the first owned ship.
		hangar = Play.EnterHangar(fixture.Server.Url, "builder");
		Assert.Equal("Pathfinder", hangar.shipNameText.text);
		Assert.Contains(GameState.me.ships.Values, s => s.ship.id == 1);
		Assert.Equal(0, GameState.me.credits);
	}

	[Fact]
	public void TheLeaderFlagshipAndShipStyleAreSetAndKept()
	{
		// The second ship's crew member (crew 19) takes the first ship's crew slot.
		string token = (string)fixture.Login("captain")["Token"];
		fixture.Post("player/ship/equip_str", new Dictionary<string, string> { ["token"] = token, ["shipId"] = "1", ["shipInfo"] = "[{\"InventoryId\":8,\"ItemOrder\":1,\"shipId\":1}]" });
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "captain");
		EngineRuntime.Click(PANEL + "Slot7");
		// A refused request (the session ended elsewhere) keeps the old leader and the button.
		token = (string)fixture.Login("captain")["Token"];
		EngineRuntime.Click("HangarCanvas/InventoryPanel/SetLeaderButton");
		Assert.True(Play.Until(() => MessageControllerNew.isActive));
		Assert.Equal(16, GameState.me.profile);
		Assert.True(hangar.inventoryPanelSetAsLeaderButton.gameObject.activeSelf);
		MessageControllerNew.Hide();
		GameState.token = token;
		EngineRuntime.Click("HangarCanvas/InventoryPanel/SetLeaderButton");
		Assert.True(Play.Until(() => GameState.me.profile == 19));
		hangar.CloseInventoryPanelButtonClick();
		EngineRuntime.Click(PANEL + "SetFlagshipButton");

		// The Desert style of the Pathfinder costs 1,000 mineral.
		EngineRuntime.Click(PANEL + "CustomizeButton");
		EngineRuntime.Click("HangarCanvas/ShipSkinPanel/NextButton");
		EngineRuntime.Click("HangarCanvas/ShipSkinPanel/BuyButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => GameState.me.shipSkins.Count == 1));
		MessageControllerNew.Hide();
		EngineRuntime.Click("HangarCanvas/ShipSkinPanel/UseButton");
		Assert.True(Play.Until(() => GameState.me.ships[1].skinId == 4));

		Play.ReachMainMenu(fixture.Server.Url, "captain");
		Assert.Equal(19, GameState.me.profile);
		Assert.Equal(6, GameState.me.flagship);
		Assert.Equal(4, GameState.me.ships[1].skinId);
		Assert.Equal(0, GameState.me.mineral);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AtStepTwoTheHangarGuideRunsAndItsEndMovesTheTutorialOn()
	{
		Play.ReachMainMenu(fixture.Server.Url, "cadet");
		Play.SaveTutorialStep(fixture.Server, "cadet", 2);
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "cadet");
		HangarTutorialController guide = Play.Live<HangarTutorialController>();
		Assert.True(guide.tutorialPanel.activeSelf);
		guide.EndHangarTutorial();
		Assert.True(Play.Until(() => GameState.me.tutorial == 3));
		Play.ReachMainMenu(fixture.Server.Url, "cadet");
		Assert.Equal(3, GameState.me.tutorial);
	}
}
