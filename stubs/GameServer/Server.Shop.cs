// The game server stand-in's resource shop: packs of a resource bought with unobtainium, their
// contents and prices in data/shop_packages.json.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>Buys a pack: its amount, plus its bonus percent, for its cost.</summary>
		JsonObject BuyPackage(Dictionary<string, string> form, JsonObject player)
		{
			JsonNode package = ReadData("shop_packages.json")[form["package"]];
			int cost = (int)package["Cost"];
			if ((int)player["Unobtanium"] < cost) return Error("Not enough unobtainium.");
			string resource = (string)package["Resource"];
			int amount = (int)package["Amount"];
			player["Unobtanium"] = (int)player["Unobtanium"] - cost;
			player[resource] = (int)player[resource] + amount + amount * (int)package["Bonus"] / 100;
			JsonObject reply = Ok();
			foreach (string field in new[] { "Unobtanium", "Credits", "Energy", "EnergyPvp" }) reply[field] = player[field].DeepClone();
			return reply;
		}
	}
}
