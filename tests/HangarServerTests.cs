using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>The hangar endpoints' refusals, posted as the game posts them to the in-process server.</summary>
public class HangarServerTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public HangarServerTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void UnlockRefusesAShipThePlayerCantPayForHasntOpenedOrOwns()
	{
		string token = (string)fixture.Login("hangar-unlock")["Token"];
		// Lancer costs 12000 credits (the player has 5000); Warden opens at 500 purchased
		// unobtainium (none bought); Pathfinder is already owned.
		foreach (var (ship, msg) in new[] { ("2", "Not enough credits."), ("7", "This ship is locked."), ("6", "You already own this ship.") }) {
			JsonNode reply = fixture.Post("player/ship/unlock3", new Dictionary<string, string> { ["token"] = token, ["shipId"] = ship });
			Assert.Equal("1", (string)reply["error"]);
			Assert.Equal(msg, (string)reply["msg"]);
		}
		JsonNode player = fixture.Login("hangar-unlock")["Player"];
		Assert.Equal(2, player["Ships"].AsArray().Count);
		Assert.Equal(5000, (int)player["Credits"]);
	}

	[Fact]
	public void EquipRefusesAnItemThePlayerDoesntOwnOrThatIsOnAnotherShip()
	{
		string token = (string)fixture.Login("hangar-equip")["Token"];
		// Item 7 is the weapon on ship 2; item 99 isn't the player's.
		foreach (var (item, msg) in new[] { ("7", "Item 7 can't be equipped."), ("99", "You don't own item 99.") }) {
			JsonNode reply = fixture.Post("player/ship/equip_str", new Dictionary<string, string> {
				["token"] = token, ["shipId"] = "1", ["shipInfo"] = "[{\"InventoryId\":\"" + item + "\",\"ItemOrder\":3,\"shipId\":1}]" });
			Assert.Equal(msg, (string)reply["msg"]);
		}
		JsonArray inventory = fixture.Login("hangar-equip")["Player"]["Inventory"].AsArray();
		Assert.Equal(6, inventory.Count(i => (long)i["ShipId"] == 1 && (int)i["Status"] == 2));
		Assert.Equal(2, (long)inventory.First(i => (long)i["Id"] == 7)["ShipId"]);
	}

	[Fact]
	public void AStyleIsBoughtAndWornOnlyOnItsOwnShip()
	{
		string token = (string)fixture.Login("hangar-skin")["Token"];
		// Crimson is a Vanguard style; player ship 1 is a Pathfinder.
		JsonNode reply = fixture.Post("player/ship/unlockskin", new Dictionary<string, string> { ["token"] = token, ["userShipId"] = "1", ["shipSkinId"] = "1" });
		Assert.Equal("Unknown style.", (string)reply["msg"]);
		reply = fixture.Post("player/ship/equipskin", new Dictionary<string, string> { ["token"] = token, ["userShipId"] = "1", ["userShipSkinId"] = "1" });
		Assert.Equal("You don't own this style.", (string)reply["msg"]);
		JsonNode player = fixture.Login("hangar-skin")["Player"];
		Assert.Empty(player["ShipSkins"].AsArray());
		Assert.Equal(5000, (int)player["Credits"]);
	}
}
