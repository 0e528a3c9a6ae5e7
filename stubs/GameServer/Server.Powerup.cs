// The game server stand-in's power-up endpoint: feeding stored parts or crew to an item, a crew
// member or a ship (Upgrade), or one crew member to another at its level cap (Evolve). Its rules
// are the game's (Level, Rarity and PowerupController in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int FEED_XP_PER_RARITY = 125;
		const int CREDITS_PER_FEED = 100;
		const int MAX_FEED_ITEMS = 10;
		const int MAX_SHIP_LEVEL = 60;
		const int MIN_CREW_EVOLVE_RARITY = 1;
		const int MAX_CREW_EVOLVE_RARITY = 9;

		/// <summary>
		/// Feeds the listed stored entries (feedList, a JSON array of {"Id"}) to the target (type
		/// Ship, Crew or Item, targetId) in mode Upgrade or Evolve, for CREDITS_PER_FEED each.
		/// Replies with the target's Xp, Level and Rarity, and the player's Credits.
		/// </summary>
		JsonObject Powerup(Dictionary<string, string> form, JsonObject player)
		{
			form.TryGetValue("type", out string type);
			form.TryGetValue("mode", out string mode);
			long targetId = FormLong(form, "targetId");
			JsonArray inventory = player["Inventory"].AsArray();

			JsonNode target;
			switch (type) {
				case "Ship":
					target = player["Ships"].AsArray().FirstOrDefault(s => (long)s["Id"] == targetId);
					break;
				case "Item":
					target = inventory.FirstOrDefault(i => (long)i["Id"] == targetId && (int)i["ItemType"] >= 1 && (int)i["ItemType"] <= 4);
					break;
				case "Crew":
					target = inventory.FirstOrDefault(i => (long)i["Id"] == targetId && (int)i["ItemType"] == ITEM_TYPE_CREW);
					break;
				default:
					return Error("Invalid power-up type.");
			}
			bool evolve = mode == "Evolve";

			List<JsonNode> fed = new List<JsonNode>();
			foreach (JsonNode wanted in JsonNode.Parse(form["feedList"]).AsArray()) {
				fed.Add(inventory.First(i => (long)i["Id"] == long.Parse(wanted["Id"].ToString())));
			}
			if (fed.Count == 0 || fed.Count > (evolve ? 1 : MAX_FEED_ITEMS)) return Error("Wrong number of items to feed.");

			int rarity = type == "Ship" ? 0 : (int)target["ItemRarity"];
			int level = (int)target["Level"];
			int xp = (int)target["Xp"];
			int maxLevel = type == "Ship" ? MAX_SHIP_LEVEL : ItemMaxLevel(rarity);
			if (evolve) {
				if (level < maxLevel || rarity < MIN_CREW_EVOLVE_RARITY || rarity >= MAX_CREW_EVOLVE_RARITY) return Error("This crew member can't evolve.");
				if ((int)fed[0]["ItemRarity"] != rarity) return Error("Evolving takes a crew member of the same rarity.");
			} else if (level >= maxLevel) {
				return Error("This is at its maximum level.");
			}
			int cost = fed.Count * CREDITS_PER_FEED;
			if ((int)player["Credits"] < cost) return Error("Not enough credits.");

			if (evolve) {
				rarity++;
				target["ItemRarity"] = rarity;
			} else {
				int gain = fed.Sum(i => FEED_XP_PER_RARITY * Math.Max(1, (int)i["ItemRarity"]) + (int)i["Xp"]);
				xp = Math.Max(xp, Math.Min(xp + gain, ItemXpThreshold(maxLevel)));
				level = Math.Max(level, ItemLevelOf(xp, maxLevel));
				target["Xp"] = xp;
				target["Level"] = level;
			}
			foreach (JsonNode item in fed) inventory.Remove(item);
			player["Credits"] = (int)player["Credits"] - cost;

			JsonObject reply = Ok();
			reply["Xp"] = xp;
			reply["Level"] = level;
			reply["Rarity"] = rarity;
			reply["Credits"] = (int)player["Credits"];
			Advance(player, "UPGRADE_ITEMS", 1);
			return reply;
		}

		/// <summary>Total XP an item, crew member or ship needs to be at level: 100 × (L² − 1).</summary>
		static int ItemXpThreshold(int level)
		{
			return level <= 1 ? 0 : 100 * level * level - 100;
		}

		static int ItemLevelOf(int xp, int maxLevel)
		{
			int level = 1;
			while (level < maxLevel && ItemXpThreshold(level + 1) <= xp) level++;
			return level;
		}

		/// <summary>An item's or crew member's level cap: 20 per star.</summary>
		static int ItemMaxLevel(int rarity)
		{
			return Math.Max(1, rarity) * 20;
		}
	}
}
