using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class PowerupTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public PowerupTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void FeedingAStoredPartPowersUpAnItem()
	{
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "test-device");
		PowerupController panel = PowerupController.current;
		// The armor slot's item (armor 3, rarity 1) goes to the power-up panel.
		Assert.True(EngineRuntime.Click("HangarCanvas/EquipmentPanel/Slot4"));
		Assert.True(EngineRuntime.Click("HangarCanvas/InventoryPanel/PowerUpButton"));
		Assert.True(panel.powerupMainPanel.activeInHierarchy);
		Assert.False(hangar.equipmentPanel.activeSelf);

		// It is fed the stored rarity 2 armor: 2 × 125 XP, level 3.
		Assert.Equal(new[] { "PowerupIcon9" }, panel.inventoryScrollContainer.transform.Cast<Transform>().Select(t => t.name));
		Assert.True(EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/Items/PowerupIcon9"));
		Assert.StartsWith("+ 2\n+ 250\n", panel.itemBuffedStatsLabel.text);
		Assert.Equal("100", panel.itemCreditsFeeLabel.text);
		EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/EnhanceButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => panel.resultsPanel.activeSelf));
		Assert.Equal("Level 3", panel.resultsLevelText.text);
		Assert.Equal(250, GameState.me.inventory[3].xp);
		Assert.Equal(3, GameState.me.inventory[3].level);
		Assert.False(GameState.me.inventory.ContainsKey(9));
		Assert.Equal(4900, GameState.me.credits);

		panel.ClosePowerupResultButtonClick();
		Assert.True(panel.powerupMainPanel.activeInHierarchy);
		EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/CloseButton");
		Assert.True(hangar.equipmentPanel.activeSelf && !panel.powerupPanel.activeSelf);
		Assert.Empty(EngineRuntime.Exceptions);

		JsonNode player = fixture.Login("test-device")["Player"];
		JsonNode armor = player["Inventory"].AsArray().First(i => (long)i["Id"] == 3);
		Assert.Equal(250, (int)armor["Xp"]);
		Assert.Equal(3, (int)armor["Level"]);
		Assert.DoesNotContain(player["Inventory"].AsArray(), i => (long)i["Id"] == 9);
		Assert.Equal(4900, (int)player["Credits"]);
	}
}
