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
	public void TheDetailsPanelShowsAnOwnedItemAndHandsItToTheSeller()
	{
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Play.Frames(2);
		PlayerInventory armor = GameState.me.inventory[9];

		long sold = 0;
		DetailsController.ShowInventoryDetails(armor.id, id => sold = id);
		DetailsControllerInstance panel = Play.Live<DetailsControllerInstance>();
		Assert.True(DetailsController.isActive);
		Assert.True(GameObject.Find("MainMenuCanvas") == null);
		Assert.Equal(armor.item.translatedName(), panel.titleText.text);
		Assert.Contains("Lv 1 / 40", panel.detailsText.text);
		Assert.True(panel.sellButton.gameObject.activeSelf);

		panel.SellButtonClick();
		Assert.Equal(armor.id, sold);
		Assert.False(DetailsController.isActive);
		Assert.True(GameObject.Find("MainMenuCanvas") != null);

		DetailsController.ShowInventoryDetails(armor.id);
		Assert.False(panel.sellButton.gameObject.activeSelf);
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.False(DetailsController.isActive);
		Assert.True(GameObject.Find("MainMenuCanvas") != null);
	}
}
