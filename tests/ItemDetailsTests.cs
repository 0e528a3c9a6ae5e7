/*
 * Opens the hangar's inventory for slot 4 and long-presses each of its two icons, from the last to
 * the first. Each press must swap the hangar canvas for the item details panel, show that item's
 * translated name and level with no sell button, and equip nothing. The panel must then close, by
 * its button or by Escape, and bring the hangar back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemDetailsTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public ItemDetailsTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void ALongPressOnAnInventoryIconShowsThatItemsDetails()
	{
		EquipmentController hangar = Play.EnterHangar(fixture.Server.Url, "details");
		EngineRuntime.Click("HangarCanvas/EquipmentPanel/Slot4");
		// GetComponentsInChildren below skips inactive objects by default, so the inactive
		// template is not counted with the shown icons.
		Assert.False(hangar.equipmentNewGUIIconPrefab.activeSelf);
		EquipmentNewGUIIcon[] icons = hangar.iconsScrollPanel.GetComponentsInChildren<EquipmentNewGUIIcon>();
		Assert.Equal(2, icons.Length);

		for (int i = 1; i >= 0; i--) {
			PlayerInventory item = GameState.me.inventory[icons[i].inventoryId];
			// The index in the path picks the i-th clone by its place among its siblings, and the
			// title and level checks compare the panel against the item read from icons[i].
			Assert.True(EngineRuntime.LongPress("HangarCanvas/InventoryPanel/Scroll/Items/ItemIcon(Clone)[" + i + "]"));
			DetailsControllerInstance panel = Play.Live<DetailsControllerInstance>();
			Assert.True(DetailsController.isActive);
			Assert.True(GameObject.Find("HangarCanvas") == null);
			Assert.Equal(item.item.translatedName(), panel.titleText.text);
			Assert.Contains("Lv " + item.level + " / ", panel.detailsText.text);
			Assert.False(panel.sellButton.gameObject.activeSelf);
			// Nothing was equipped by the press.
			Assert.False(hangar.equimentsChanged);

			// The second icon closes by the close button and the first by Escape, so each way of
			// closing is tried once.
			if (i == 1) Assert.True(EngineRuntime.Click("ItemDetailsCanvas/closeButton"));
			else EngineRuntime.PressKey(KeyCode.Escape);
			// One frame lets the close take effect before the hangar canvas is looked up again.
			Play.Frames(1);
			Assert.False(DetailsController.isActive);
			Assert.True(GameObject.Find("HangarCanvas") != null);
		}
		Assert.Empty(EngineRuntime.Exceptions);
	}
}
