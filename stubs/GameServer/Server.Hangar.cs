// The game server stand-in's hangar endpoints: building a ship, saving a ship's equipment,
// choosing the leader and the flagship, and buying and applying ship styles. Prices and styles
// are the ships' in data/configs/Ship.json; the rules are the game's (EquipmentController in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int WEAPON_SLOTS = 3;
		const int SKIN_UNOBTAINIUM_NOT_FOR_SALE = 100000;

		/// <summary>
		/// Builds the ship shipId (a Ship config id) for the player. A ship for sale is paid with
		/// its Credits, Mineral and Unobtainium (the hangar asks no gas); a locked one costs nothing
		/// but opens only once the player's purchased premium currency reaches its UnlockUnobtainium. isSamsung isn't
		/// honoured: no device here can show it is one. Replies status, id (the new player ship) and
		/// items (what the ship comes with: nothing).
		/// </summary>
		JsonObject UnlockShip(Dictionary<string, string> form, JsonObject player)
		{
			JsonNode ship = FindShip(FormInt(form, "shipId"));
			JsonArray ships = player["Ships"].AsArray();
			int unlockUnobtainium = (int)ship["UnlockUnobtainium"];
			if ((bool)ship["IsLocked"]) {
				if (unlockUnobtainium <= 0 || (int)player["CurrencyPremiumPurchased"] < unlockUnobtainium) return Error("This ship is locked.");
			} else {
				foreach (var (price, resource) in ShipPrices) {
					if ((int)player[resource] < (int)ship[price]) return Error("Not enough " + price.ToLower() + ".");
				}
				foreach (var (price, resource) in ShipPrices) player[resource] = (int)player[resource] - (int)ship[price];
			}
			long id = ships.Select(s => (long)s["Id"]).DefaultIfEmpty(0).Max() + 1;
			ships.Add(new JsonObject { ["Id"] = id, ["UserId"] = player["Id"].DeepClone(), ["ShipId"] = (int)ship["Id"], ["Level"] = 1, ["Xp"] = 0, ["Status"] = 1, ["SkinId"] = 0 });
			return new JsonObject { ["status"] = "1", ["id"] = id, ["items"] = new JsonArray() };
		}

		/// <summary>The ship config's price fields and the player's resource each is paid from.</summary>
		static readonly (string, string)[] ShipPrices = { ("Credits", "Credits"), ("Mineral", "Mineral"), ("Unobtainium", "Unobtanium") };

		/// <summary>
		/// Saves what the player ship shipId carries: shipInfo lists every part and crew member on
		/// it ([{InventoryId, ItemOrder, shipId}]). What was on the ship and isn't listed goes back
		/// to storage.
		/// </summary>
		JsonObject EquipShip(Dictionary<string, string> form, JsonObject player)
		{
			long shipId = FormLong(form, "shipId");
			JsonArray inventory = player["Inventory"].AsArray();
			int stored = inventory.Count(i => (int)i["Status"] == STATUS_STORED);
			foreach (JsonNode item in inventory.Where(i => (int)i["Status"] == STATUS_EQUIPPED && (long)i["ShipId"] == shipId)) {
				item["Status"] = STATUS_STORED;
				item["ShipId"] = 0;
				item["ItemOrder"] = 0;
			}
			foreach (JsonNode wanted in JsonNode.Parse(form["shipInfo"]).AsArray()) {
				JsonNode item = inventory.First(i => (long)i["Id"] == long.Parse(wanted["InventoryId"].ToString()));
				item["Status"] = STATUS_EQUIPPED;
				item["ShipId"] = shipId;
				item["ItemOrder"] = int.Parse(wanted["ItemOrder"].ToString());
			}
			Advance(player, "EQUIP_ITEMS", Math.Max(0, stored - inventory.Count(i => (int)i["Status"] == STATUS_STORED)));
			return Ok();
		}

		/// <summary>Makes the crew member profile (a Crew config id) the leader.</summary>
		JsonObject SetProfile(Dictionary<string, string> form, JsonObject player)
		{
			player["Profile"] = FormInt(form, "profile");
			return Ok();
		}

		/// <summary>Makes flagship (a Ship config id) the flagship.</summary>
		JsonObject SetFlagship(Dictionary<string, string> form, JsonObject player)
		{
			player["Flagship"] = FormInt(form, "flagship");
			return Ok();
		}

		/// <summary>
		/// Buys the style shipSkinId, one of the styles of the player ship userShipId, for its
		/// Credits, Mineral and Unobtainium. A style with no price, or one of 100000 unobtainium or
		/// more, isn't for sale. Replies status and id (the new PlayerShipSkin).
		/// </summary>
		JsonObject UnlockShipSkin(Dictionary<string, string> form, JsonObject player)
		{
			long userShipId = FormLong(form, "userShipId");
			int skinId = FormInt(form, "shipSkinId");
			JsonNode playerShip = player["Ships"].AsArray().First(s => (long)s["Id"] == userShipId);
			JsonNode skin = ShipSkin(FindShip((int)playerShip["ShipId"]), skinId);
			JsonArray skins = player["ShipSkins"].AsArray();
			if (skins.Any(s => (int)s["SkinId"] == skinId)) return Error("You already own this style.");
			var prices = new[] { ("Credits", "Credits"), ("Mineral", "Mineral"), ("Unobtainium", "Unobtanium") };
			if (prices.All(p => (int)skin[p.Item1] <= 0) || (int)skin["Unobtainium"] >= SKIN_UNOBTAINIUM_NOT_FOR_SALE) return Error("This style is not available.");
			foreach (var (price, resource) in prices) {
				if ((int)player[resource] < (int)skin[price]) return Error("Not enough " + price.ToLower() + ".");
			}
			foreach (var (price, resource) in prices) player[resource] = (int)player[resource] - (int)skin[price];
			long id = skins.Select(s => (long)s["Id"]).DefaultIfEmpty(0).Max() + 1;
			skins.Add(new JsonObject { ["Id"] = id, ["UserId"] = player["Id"].DeepClone(), ["ShipId"] = userShipId, ["SkinId"] = skinId });
			return new JsonObject { ["status"] = "1", ["id"] = id };
		}

		/// <summary>
		/// Puts the owned style userShipSkinId (a PlayerShipSkin id, 0 for the ship's own look) on
		/// the player ship userShipId.
		/// </summary>
		JsonObject EquipShipSkin(Dictionary<string, string> form, JsonObject player)
		{
			long userShipId = FormLong(form, "userShipId");
			long userSkinId = FormLong(form, "userShipSkinId");
			JsonNode playerShip = player["Ships"].AsArray().First(s => (long)s["Id"] == userShipId);
			playerShip["SkinId"] = userSkinId == 0 ? 0 : (int)player["ShipSkins"].AsArray().First(s => (long)s["Id"] == userSkinId)["SkinId"];
			return Ok();
		}

		JsonNode FindShip(int shipId)
		{
			return ReadData("configs/Ship.json").AsArray().FirstOrDefault(s => (int)s["Id"] == shipId);
		}

		static JsonNode ShipSkin(JsonNode ship, int skinId)
		{
			return ship?["Skins"].AsArray().FirstOrDefault(k => (int)k["Id"] == skinId);
		}

		static int FormInt(Dictionary<string, string> form, string key)
		{
			return form.TryGetValue(key, out string v) && int.TryParse(v, out int n) ? n : 0;
		}

		static long FormLong(Dictionary<string, string> form, string key)
		{
			return form.TryGetValue(key, out string v) && long.TryParse(v, out long n) ? n : 0;
		}
	}
}
