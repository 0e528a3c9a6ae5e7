// The game server stand-in's sortie map: starting explore and PvP battles, each remembered under
// its key in player["Battles"] for the battle's end (see Server.Combat.cs),
// resetting the bounty targets (drawn from data/bounty_targets.json), collecting from resource
// nodes, the rewarded videos' daily count and rewards, the black market tutorial's gift, and the
// regeneration of fuel and bounty contracts (at the game's rates, on every request of a signed-in
// player). The rules and amounts are in data/explore.json; the enemy fleets in data/configs/Fleet.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int STATUS_EQUIPPED = 2;
		const int REWARD_EXPLORE_FUEL = 2;
		const int REWARD_PVP_FUEL = 3;
		const int REWARD_UNOBTAINIUM = 5;
		const int FUEL_REGEN = 300;
		const int PVP_FUEL_REGEN = 1800;
		const string NODE_TIME_FORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";

		// ------------------------------------------------------------ battles

		/// <summary>Starts a stage's battle and takes its fuel; its end counts the attempt.</summary>
		JsonObject StartExplore(Dictionary<string, string> form, JsonObject player)
		{
			long playerStageId = form.TryGetValue("stageId", out string s) && long.TryParse(s, out long id) ? id : 0;
			JsonNode playerStage = player["Stages"].AsArray().First(st => (long)st["Id"] == playerStageId);
			int stageId = (int)playerStage["StageId"];
			JsonNode stage = ReadData("configs/Stage.json").AsArray().First(st => (int)st["Id"] == stageId);
			JsonNode fleet = ReadData("configs/Fleet.json").AsArray().First(f => (long)f["Id"] == (long)stage["FleetId"]);
			if ((int)playerStage["Attempt"] >= (int)playerStage["DailyLimit"]) return Error("This stage's daily limit is reached.");
			int fuelCost = (int)stage["FuelCost"];
			if ((int)player["Energy"] < fuelCost) return Error("Not enough fuel.");
			JsonArray team = Team(form, player);
			if (team.Count == 0) return Error("Your fleet has no ships.");

			JsonArray enemy = new JsonArray();
			foreach (JsonNode ship in fleet["Ships"].AsArray()) {
				JsonObject entry = ship.DeepClone().AsObject();
				entry["PlayerShipId"] = 0;
				entry["Xp"] = 0;
				enemy.Add(entry);
			}
			SpendFuel(player, "Energy", "MaxEnergy", "RegenStarted", fuelCost);
			return Battle(player, "exp_" + Guid.NewGuid().ToString("N").Substring(0, 12), "explore", stageId, playerStageId, team, enemy, "RegenStarted", stage["Loot"]);
		}

		/// <summary>Starts the battle against a bounty target, for a bounty contract.</summary>
		JsonObject StartPvp(Dictionary<string, string> form, JsonObject player)
		{
			form.TryGetValue("key", out string key);
			JsonNode matchup = Matchups(player).First(m => (string)m["Key"] == key);
			if (matchup["Status"] != null && (int)matchup["Status"] != 0) return Error("This bounty target has been fought already.");
			int cost = (int)ReadData("explore.json")["PvpFuelCost"];
			if ((int)player["EnergyPvp"] < cost) return Error("Not enough bounty contracts.");
			JsonArray team = Team(form, player);
			if (team.Count == 0) return Error("Your fleet has no ships.");

			SpendFuel(player, "EnergyPvp", "MaxEnergyPvp", "RegenStartedPvp", cost);
			string battleKey = "pvp_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			JsonObject reply = Battle(player, battleKey, "pvp", 0, 0, team, matchup["Fleet"].DeepClone().AsArray(), "RegenStartedPvp", null);
			player["Battles"][battleKey]["MatchupKey"] = key;
			return reply;
		}

		/// <summary>
		/// The player's ships of the posted formation (fleet: [{"PlayerShipId", "Row", "Col"}]), each
		/// with the parts equipped on it.
		/// </summary>
		static JsonArray Team(Dictionary<string, string> form, JsonObject player)
		{
			JsonArray team = new JsonArray();
			foreach (JsonNode placed in JsonNode.Parse(form["fleet"]).AsArray()) {
				long shipId = long.Parse(placed["PlayerShipId"].ToString());
				int row = int.Parse(placed["Row"].ToString());
				int col = int.Parse(placed["Col"].ToString());
				JsonNode ship = player["Ships"].AsArray().First(sh => (long)sh["Id"] == shipId);
				JsonArray parts = new JsonArray();
				foreach (JsonNode item in player["Inventory"].AsArray()) {
					if (Long(item["ShipId"]) == shipId && (int)item["Status"] == STATUS_EQUIPPED) parts.Add(item.DeepClone());
				}
				team.Add(new JsonObject {
					["PlayerShipId"] = shipId, ["ShipId"] = ship["ShipId"].DeepClone(), ["Level"] = ship["Level"].DeepClone(),
					["Xp"] = ship["Xp"].DeepClone(), ["Row"] = row, ["Col"] = col, ["SkinId"] = ship["SkinId"].DeepClone(), ["Parts"] = parts
				});
			}
			return team;
		}

		/// <summary>Spends fuel; dropping below the cap starts its regeneration, if it wasn't running.</summary>
		static void SpendFuel(JsonObject player, string fuel, string max, string regenStarted, int cost)
		{
			player[fuel] = (int)player[fuel] - cost;
			if ((int)player[fuel] < (int)player[max] && long.Parse(player[regenStarted].ToJsonString()) == 0) {
				player[regenStarted] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			}
		}

		/// <summary>
		/// Adds the fuel and bounty contracts regenerated since RegenStarted (Unix seconds, as
		/// ServerTimeStamp), one a rate's seconds, moving RegenStarted on by them; at the cap it stops.
		/// </summary>
		static void Regenerate(JsonObject player)
		{
			Regenerate(player, "Energy", "MaxEnergy", "RegenStarted", FUEL_REGEN);
			Regenerate(player, "EnergyPvp", "MaxEnergyPvp", "RegenStartedPvp", PVP_FUEL_REGEN);
		}

		static void Regenerate(JsonObject player, string fuel, string max, string regenStarted, int rate)
		{
			long started = long.Parse(player[regenStarted].ToJsonString());
			if (started <= 0) return;
			int room = (int)player[max] - (int)player[fuel];
			int units = (int)Math.Max(0, Math.Min(room, (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - started) / rate));
			player[fuel] = (int)player[fuel] + units;
			player[regenStarted] = units >= room ? 0L : started + (long)units * rate;
		}

		/// <summary>Remembers the battle under its key and replies as the combat scene reads it.</summary>
		static JsonObject Battle(JsonObject player, string key, string type, int stageId, long playerStageId, JsonArray team, JsonArray enemy, string regenStarted, JsonNode loot)
		{
			if (player["Battles"] == null) player["Battles"] = new JsonObject();
			player["Battles"][key] = new JsonObject {
				["Type"] = type, ["StageId"] = stageId, ["PlayerStageId"] = playerStageId, ["Team"] = team.DeepClone(), ["Enemy"] = enemy.DeepClone(), ["Loot"] = loot?.DeepClone()
			};
			JsonObject reply = Ok();
			reply["Key"] = key;
			reply["Team"] = team;
			reply["Enemy"] = enemy;
			reply["RegenStarted"] = player[regenStarted].DeepClone();
			return reply;
		}

		// ------------------------------------------------------------ bounty targets

		static JsonArray Matchups(JsonObject player)
		{
			if (player["Matchups"] == null) player["Matchups"] = new JsonArray();
			return player["Matchups"].AsArray();
		}

		/// <summary>Deals new bounty targets, the next ones of the pool in turn, for a fee per player level.</summary>
		JsonObject ResetBountyTargets(Dictionary<string, string> form, JsonObject player)
		{
			JsonNode rules = ReadData("explore.json");
			int fee = (int)player["Level"] * (int)rules["BountyResetFeePerLevel"];
			if ((int)player["Credits"] < fee) return Error("You do not have enough credits.");
			player["Credits"] = (int)player["Credits"] - fee;

			JsonArray pool = ReadData("bounty_targets.json").AsArray();
			int count = (int)rules["BountyTargets"];
			int round = player["BountyRound"] == null ? 1 : (int)player["BountyRound"];
			player["BountyRound"] = round + 1;
			JsonArray matchups = new JsonArray();
			for (int i = 0; i < count && i < pool.Count; i++) {
				JsonObject target = pool[(round * count + i) % pool.Count].DeepClone().AsObject();
				target["Key"] = Guid.NewGuid().ToString("N").Substring(0, 12);
				target["Status"] = 0;
				matchups.Add(target);
			}
			player["Matchups"] = matchups;
			JsonObject reply = Ok();
			reply["Matchups"] = matchups.DeepClone();
			reply["Credits"] = player["Credits"].DeepClone();
			return reply;
		}

		// ------------------------------------------------------------ resource nodes

		/// <summary>
		/// Collects an owned node that is ready: its amount, up to the storage capacity, and the next
		/// collection time.
		/// </summary>
		JsonObject CollectResourceNode(Dictionary<string, string> form, JsonObject player)
		{
			int nodeId = form.TryGetValue("resourceNodeId", out string s) && int.TryParse(s, out int id) ? id : 0;
			if (player["ResourceNodes"] == null) player["ResourceNodes"] = new JsonArray();
			JsonNode owned = player["ResourceNodes"].AsArray().FirstOrDefault(n => (int)n["ResourceNodeId"] == nodeId);
			JsonNode node = ReadData("configs/ResourceNode.json").AsArray().FirstOrDefault(n => (int)n["Id"] == nodeId);
			JsonNode yield = ReadData("explore.json")["ResourceNodes"][nodeId.ToString()];
			if (owned == null || node == null || yield == null) return Error("This resource node is not yours.");
			DateTime now = DateTime.UtcNow;
			if (DateTime.TryParseExact((string)owned["CollectionTime"], NODE_TIME_FORMAT, CultureInfo.InvariantCulture,
					DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime ready) && ready > now) {
				return Error("This resource node is not ready for collection.");
			}

			int type = (int)node["ResourceType"];
			string resource = type == 1 ? "Credits" : type == 4 ? "Mineral" : type == 6 ? "Gas" : "Unobtanium";
			int amount = (int)yield["Amount"];
			if (resource != "Unobtanium") {
				int room = (int)player[resource + "Capacity"] - (int)player[resource];
				if (room <= 0) return Error(resource + " storage capacity exceeded.");
				amount = Math.Min(amount, room);
			}
			player[resource] = (int)player[resource] + amount;
			owned["CollectionTime"] = now.AddMinutes((int)yield["CollectMinutes"]).ToString(NODE_TIME_FORMAT, CultureInfo.InvariantCulture);
			Advance(player, "COLLECT_RESOURCES", 1);

			JsonObject reply = Ok();
			reply["ResourceAmt"] = amount;
			reply["ResourceType"] = type;
			reply["UpdatedResourceNode"] = owned.DeepClone();
			reply["RegenStarted"] = player["RegenStarted"].DeepClone();
			return reply;
		}

		// ------------------------------------------------------------ rewarded videos

		/// <summary>Today's video record: {"Day", "Watched", "Key"}, started afresh each day.</summary>
		static JsonNode Videos(JsonObject player)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			if (player["Videos"] == null || (string)player["Videos"]["Day"] != today) {
				player["Videos"] = new JsonObject { ["Day"] = today, ["Watched"] = 0, ["Key"] = string.Empty };
			}
			return player["Videos"];
		}

		JsonObject VideosWatchedToday(Dictionary<string, string> form, JsonObject player)
		{
			JsonObject reply = Ok();
			reply["WatchedToday"] = (int)Videos(player)["Watched"];
			reply["DailyLimit"] = (int)ReadData("explore.json")["VideoDailyLimit"];
			return reply;
		}

		/// <summary>Hands out the key a video's reward is claimed with, while today's limit allows.</summary>
		JsonObject BeforeWatchVideo(Dictionary<string, string> form, JsonObject player)
		{
			JsonNode videos = Videos(player);
			if ((int)videos["Watched"] >= (int)ReadData("explore.json")["VideoDailyLimit"]) return Error("No videos available. Please try again tomorrow.");
			videos["Key"] = Guid.NewGuid().ToString("N");
			JsonObject reply = Ok();
			reply["VideoKey"] = (string)videos["Key"];
			return reply;
		}

		/// <summary>Gives a watched video's reward, once per key: explore fuel, bounty contracts or unobtainium.</summary>
		JsonObject AfterWatchVideo(Dictionary<string, string> form, JsonObject player)
		{
			JsonNode videos = Videos(player);
			form.TryGetValue("video_key", out string key);
			if (string.IsNullOrEmpty(key) || key != (string)videos["Key"]) return Error("This video was not started.");
			string rewardType = form["reward_type"];
			int type = int.Parse(rewardType);
			int amount = (int)ReadData("explore.json")["VideoRewards"][rewardType];
			if (type == REWARD_EXPLORE_FUEL) {
				player["Energy"] = (int)player["Energy"] + amount;
				if ((int)player["Energy"] >= (int)player["MaxEnergy"]) player["RegenStarted"] = 0L;
			} else if (type == REWARD_PVP_FUEL) {
				player["EnergyPvp"] = (int)player["EnergyPvp"] + amount;
				if ((int)player["EnergyPvp"] >= (int)player["MaxEnergyPvp"]) player["RegenStartedPvp"] = 0L;
			} else if (type == REWARD_UNOBTAINIUM) {
				player["Unobtanium"] = (int)player["Unobtanium"] + amount;
			}
			videos["Key"] = string.Empty;
			videos["Watched"] = (int)videos["Watched"] + 1;
			JsonObject reply = Ok();
			reply["RewardType"] = type;
			reply["AmountGained"] = amount;
			reply["WatchedToday"] = (int)videos["Watched"];
			return reply;
		}

		// ------------------------------------------------------------ tutorial

		/// <summary>
		/// The black market tutorial's gift (tutorial steps 7 and 8), once: the unobtainium for one
		/// elite crew draw and one rare item draw.
		/// </summary>
		JsonObject GachaTutorialUnobtainium(Dictionary<string, string> form, JsonObject player)
		{
			int step = (int)player["Tutorial"];
			if ((step != 7 && step != 8) || player["GachaTutorialGift"] != null) return Error("This gift is not available.");
			JsonArray gachas = ReadData("configs/Gacha.json").AsArray();
			int gift = gachas.Where(g => (int)g["Id"] == 556 || (int)g["Id"] == 553).Sum(g => (int)g["Price"]);
			player["Unobtanium"] = (int)player["Unobtanium"] + gift;
			player["GachaTutorialGift"] = true;
			JsonObject reply = Ok();
			reply["Unobtanium"] = player["Unobtanium"].DeepClone();
			return reply;
		}
	}
}
