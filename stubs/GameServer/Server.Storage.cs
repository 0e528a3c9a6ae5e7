// The game server stand-in's storage endpoints: base research (storage capacity upgrades, their
// rules in data/research.json) and selling stored items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int RESEARCH_CREDIT = 1;
		const int STATUS_STORED = 1;
		const int SELL_PRICE_PER_RARITY = 100;
		const int SELL_PRICE_PER_LEVEL = 50;

		/// <summary>The research rules, and the levels the player has reached.</summary>
		JsonObject ResearchInfo(Dictionary<string, string> form, JsonObject player)
		{
			JsonObject reply = Ok();
			foreach (var rule in ReadData("research.json").AsObject()) reply[rule.Key] = rule.Value.DeepClone();
			reply["PlayerResearchBase"] = PlayerResearch(player).DeepClone();
			return reply;
		}

		/// <summary>Raises a storage capacity one level, for level times the cost per level.</summary>
		JsonObject UpgradeResearch(Dictionary<string, string> form, JsonObject player)
		{
			int type = FormInt(form, "type");
			JsonObject rules = ReadData("research.json").AsObject();
			string kind = type == RESEARCH_CREDIT ? "Credit" : "Mineral";
			string resource = type == RESEARCH_CREDIT ? "Credits" : "Mineral";
			JsonArray levels = PlayerResearch(player);
			JsonNode entry = levels.FirstOrDefault(e => (int)e["Type"] == type);
			int level = entry == null ? 0 : (int)entry["Level"];
			if (level >= (int)rules["Max" + kind + "ResearchLevel"]) return Error("This storage is at its maximum level.");
			int next = level + 1;
			int cost = next * (int)rules[kind + "CostPerLevel"];
			if ((int)player[resource] < cost) return Error("Not enough " + resource.ToLower() + ".");
			player[resource] = (int)player[resource] - cost;
			if (entry == null) levels.Add(new JsonObject { ["Type"] = type, ["Level"] = next });
			else entry["Level"] = next;
			player[resource + "Capacity"] = (int)rules["Base" + kind] + next * (int)rules[kind + "IncreasePerLevel"];
			return Ok();
		}

		/// <summary>Sells the listed stored items for their price: per rarity star and per level above 1.</summary>
		JsonObject SellItems(Dictionary<string, string> form, JsonObject player)
		{
			JsonArray inventory = player["Inventory"].AsArray();
			List<JsonNode> sold = new List<JsonNode>();
			foreach (JsonNode wanted in JsonNode.Parse(form["sellList"]).AsArray()) {
				sold.Add(inventory.First(i => (long)i["Id"] == long.Parse(wanted["Id"].ToString())));
			}
			int price = sold.Sum(i => Math.Max(1, (int)i["ItemRarity"]) * SELL_PRICE_PER_RARITY + (Math.Max(1, (int)i["Level"]) - 1) * SELL_PRICE_PER_LEVEL);
			foreach (JsonNode item in sold) inventory.Remove(item);
			player["Credits"] = (int)player["Credits"] + price;
			JsonObject reply = Ok();
			reply["Price"] = price;
			return reply;
		}

		static JsonArray PlayerResearch(JsonObject player)
		{
			if (player["ResearchBase"] == null) player["ResearchBase"] = new JsonArray();
			return player["ResearchBase"].AsArray();
		}
	}
}
