/*
 * Checks the hangar's power-up flow end to end against the shared server. The test first sends new
 * ship loadouts straight to the server, which leaves items 1, 2 and 7 unequipped. It then opens
 * the hangar, feeds those items to the armor item and compares the panel, the game state and the
 * server's saved player.
 */
using System.Collections.Generic;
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
	public void FeedingThreeStoredPartsPowersUpAnItem()
	{
		// Both ships' weapons go to storage: three rarity 1 parts at 0 XP.
		string token = (string)fixture.Login("test-device")["Token"];
		// Ship 1 gets items 3 to 6 and ship 2 gets item 8. The old weapons 1, 2 and 7 go to
		// storage, and the power-up panel later lists them as PowerupIcon1, 2 and 7.
		fixture.Post("player/ship/equip_str", new Dictionary<string, string> { ["token"] = token, ["shipId"] = "1",
			["shipInfo"] = "[" + string.Join(",", new[] { 3, 4, 5, 6 }.Select(id => "{\"InventoryId\":" + id + ",\"ItemOrder\":1,\"shipId\":1}")) + "]" });
		fixture.Post("player/ship/equip_str", new Dictionary<string, string> { ["token"] = token, ["shipId"] = "2", ["shipInfo"] = "[{\"InventoryId\":8,\"ItemOrder\":1,\"shipId\":2}]" });
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "test-device");
		PowerupController panel = PowerupController.current;
		// A ship short of power refuses the save, and the hangar comes back with the ship's model.
		float charge = GameState.me.ships[1].ship.baseCharge;
		GameState.me.ships[1].ship.baseCharge = -100;
		hangar.equimentsChanged = true;
		Assert.True(EngineRuntime.Click("HangarCanvas/EquipmentPanel/Slot4"));
		Assert.True(EngineRuntime.Click("HangarCanvas/InventoryPanel/PowerUpButton"));
		Assert.True(hangar.equipmentPanel.activeSelf && hangar.shipModelHolder.activeSelf);
		MessageControllerNew.Hide();
		// The charge and the changed flag are restored, so the second attempt opens the power-up
		// panel.
		GameState.me.ships[1].ship.baseCharge = charge;
		hangar.equimentsChanged = false;
		// The armor slot's item (armor 3, rarity 1) goes to the power-up panel.
		Assert.True(EngineRuntime.Click("HangarCanvas/EquipmentPanel/Slot4"));
		Assert.True(EngineRuntime.Click("HangarCanvas/InventoryPanel/PowerUpButton"));
		Assert.True(panel.powerupMainPanel.activeInHierarchy);
		Assert.False(hangar.equipmentPanel.activeSelf);

		// It is fed the three weapons: 3 × 125 XP, level 2 (300 XP) with 75 of the 500 to level 3.
		foreach (int id in new[] { 1, 2, 7 }) Assert.True(EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/Items/PowerupIcon" + id));
		// The preview reads "+ 1" level and "+ 375" XP: 125 XP per fed part times three parts.
		Assert.StartsWith("+ 1\n+ 375\n", panel.itemBuffedStatsLabel.text);
		Assert.Equal("300", panel.itemCreditsFeeLabel.text);
		EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/EnhanceButton");
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => panel.resultsPanel.activeSelf));
		Assert.Equal("Level 2", panel.resultsLevelText.text);
		// 375 XP is level 2, which starts at 300, so the bar holds 375 − 300 = 75 of the 500
		// needed for level 3.
		Assert.Equal((75, 500), (panel.resultsXPSlider.value, panel.resultsXPSlider.maxValue));
		Assert.Equal(375, GameState.me.inventory[3].xp);
		Assert.Equal(2, GameState.me.inventory[3].level);
		// A fed part is used up, so item 7 leaves the inventory.
		Assert.False(GameState.me.inventory.ContainsKey(7));
		// Credits end at 4700 after the 300 fee shown on the panel.
		Assert.Equal(4700, GameState.me.credits);

		panel.ClosePowerupResultButtonClick();
		Assert.True(panel.powerupMainPanel.activeInHierarchy);
		EngineRuntime.Click("HangarCanvas/PowerupPanel/MainPanel/CloseButton");
		Assert.True(hangar.equipmentPanel.activeSelf && !panel.powerupPanel.activeSelf);
		// No engine exception was raised anywhere in the flow.
		Assert.Empty(EngineRuntime.Exceptions);

		// A fresh login reads the player back from the server, which shows the power-up result was
		// saved there as well as on the client.
		JsonNode player = fixture.Login("test-device")["Player"];
		JsonNode armor = player["Inventory"].AsArray().First(i => (long)i["Id"] == 3);
		Assert.Equal(375, (int)armor["Xp"]);
		Assert.Equal(2, (int)armor["Level"]);
		Assert.DoesNotContain(player["Inventory"].AsArray(), i => (long)i["Id"] == 7);
		Assert.Equal(4700, (int)player["Credits"]);
	}
}
