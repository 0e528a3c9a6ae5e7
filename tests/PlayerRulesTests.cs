using System;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>The rules of the player's data, on a new player built from the server's data as login builds it.</summary>
public class PlayerRulesTests
{
	static Player NewPlayer()
	{
		string data = Path.Combine(AppContext.BaseDirectory, "data");
		JSONClass configs = new JSONClass();
		foreach (string file in Directory.GetFiles(Path.Combine(data, "configs"), "*.json")) {
			configs[Path.GetFileNameWithoutExtension(file)] = JSON.Parse(File.ReadAllText(file));
		}
		LoginController.LoadConfigs(configs);
		Player player = new Player();
		player.init(JSON.Parse(File.ReadAllText(Path.Combine(data, "new_player.json"))));
		return player;
	}

	[Fact]
	public void InventoryEntriesLinkToTheConfigOfTheirType()
	{
		Player p = NewPlayer();
		Assert.IsType<Weapon>(p.inventory[1].item);
		Assert.IsType<Shield>(p.inventory[4].item);
		Assert.IsType<Crew>(p.inventory[6].item);
		Assert.Equal(296, p.inventory[10].item.id);
		Assert.Equal(2, p.GetInventoryCount(Item.Type.Crew));
	}

	[Fact]
	public void ItemsAreCountedAndRemovedByTheirItemId()
	{
		Player p = NewPlayer();
		Assert.Equal(1, p.GetItemAmount(296));
		p.RemoveItemByItemId(296, 5);
		Assert.Equal(0, p.GetItemAmount(296));
		Assert.Equal(1, p.GetItemAmount(555));
		Assert.Equal(10, p.inventory.Count);
	}

	[Fact]
	public void AnAchievementCountsOnceThePlayerHasItsRecord()
	{
		Player p = NewPlayer();
		Assert.True(p.HasAchievement(2));
		Assert.False(p.HasAchievement(5));
	}

	[Fact]
	public void ServerErrorsAreShownOrHandedBackAsAsked()
	{
		Play.Start();
		string error = "{\"error\":\"1\",\"msg\":\"Not enough credits\"}";
		Assert.Equal("Not enough credits", BgServer.HasError(error, false)["msg"].Value);
		Assert.False(MessageControllerNew.isActive);
		Assert.Null(BgServer.HasError(error));
		Assert.Equal("An error has been encountered.\nPlease try again later or visit the forum for help.\nError: Not enough credits", MessageControllerNew.thisInstance.label.text);
		Assert.Null(BgServer.HasError("<html>", false));
		Assert.Equal(7, BgServer.HasError("{\"Status\":\"1\",\"Price\":7}")["Price"].AsInt);
	}
}
