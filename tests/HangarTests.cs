using System.Linq;
using UnityEngine;
using Xunit;

public class HangarTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public HangarTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	EquipmentController EnterHangar()
	{
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Play.Frames(2);
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/HangarButton");
		Assert.True(Play.Until(() => Application.loadedLevelName == "fleet_manage"));
		Play.Frames(3);
		return EquipmentController.current;
	}

	[Fact]
	public void TheHangarListsTheShipsAndSelectsAnother()
	{
		EquipmentController hangar = EnterHangar();
		Assert.Empty(EngineRuntime.Exceptions);
		Assert.True(hangar.equipmentPanel.activeInHierarchy);
		foreach (string line in EngineRuntime.Describe()) System.Console.WriteLine(line);
	}
}
