// The game server stand-in's main-menu endpoints: the daily login reward, achievements and
// objectives with their rewards, the gacha ("Black Market") crates and crew beacons, and the
// store purchases (refused: no receipt can be verified here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int ITEM_TYPE_CREW = 5;
		static readonly string[] PartKinds = { "Weapon", "Armor", "Shield", "Engine" };
		readonly Random gachaRandom = new Random();

		// ------------------------------------------------------------ daily login reward

		/// <summary>
		/// Gives the next day's reward of the calendar (data/configs/DailyLoginReward.json, by day
		/// number, starting again after the last day) once per server day; later claims that day
		/// only tell the day reached.
		/// </summary>
		JsonObject ClaimDailyLoginReward(Dictionary<string, string> form, JsonObject player)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			int reached = player["CurrentDailyLogin"] == null ? 0 : (int)player["CurrentDailyLogin"];
			JsonObject reply = new JsonObject();
			if ((string)player["LastDailyLogin"] != today) {
				JsonArray calendar = ReadData("configs/DailyLoginReward.json").AsArray();
				int day = reached % calendar.Count + 1;
				JsonNode reward = calendar.First(r => (int)r["Id"] == day);
				int qty = (int)reward["Qty"];
				switch ((string)reward["Type"]) {
				case "credits": Gain(player, reply, "Credits", "CreditsGain", qty); break;
				case "minerals": Gain(player, reply, "Mineral", "MineralGain", qty); break;
				case "gas": Gain(player, reply, "Gas", "GasGain", qty); break;
				case "unobtainium": Gain(player, reply, "Unobtanium", "UnobtainiumGain", qty); break;
				case "item":
					JsonArray items = new JsonArray();
					int itemId = (int)reward["ItemId"];
					for (int i = 0; i < qty; i++) items.Add(AddInventoryEntry(player, itemId, ItemTypeOf("Item", itemId), 1));
					reply["items"] = items;
					break;
				}
				reached = day;
				player["CurrentDailyLogin"] = day;
				player["LastDailyLogin"] = today;
			}
			reply["CurrentDailyLogin"] = reached;
			return reply;
		}

		// ------------------------------------------------------------ achievements

		/// <summary>The player's achievements and objectives, a JSON array.</summary>
		JsonNode GetAchievements(Dictionary<string, string> form, JsonObject player)
		{
			return PlayerAchievements(player).DeepClone();
		}

		/// <summary>
		/// Gives the reward of a completed achievement not claimed yet (form field achievementId,
		/// the achievement's definition id), with the next objective after an objective. A social
		/// follow or like (archtype SOCIAL2) is taken on the player's word: claiming it completes it.
		/// </summary>
		JsonObject GetAchievementReward(Dictionary<string, string> form, JsonObject player)
		{
			int achievementId = FormInt(form, "achievementId");
			JsonArray definitions = ReadData("configs/Achievement.json").AsArray();
			JsonNode definition = definitions.First(a => (int)a["Id"] == achievementId);
			JsonArray list = PlayerAchievements(player);
			JsonNode entry = list.FirstOrDefault(a => (int)a["AchievementId"] == achievementId);
			if ((string)definition["Archtype"] == "SOCIAL2") {
				if (entry == null) entry = AddAchievementEntry(player, achievementId, false);
				entry["IsCompleted"] = true;
			}
			if (entry == null || !(bool)entry["IsCompleted"] || (bool)entry["RewardClaimed"]) return Error("This reward can't be claimed.");
			entry["RewardClaimed"] = true;
			JsonObject reply = new JsonObject();
			JsonArray updated = new JsonArray(entry.DeepClone());
			reply["UpdatedAchievements"] = updated;
			if ((string)definition["Archtype"] == "OBJECTIVE") {
				// The next objective, by the objectives' order: the first not claimed yet, opened
				// for the player if it has no entry.
				foreach (JsonNode objective in definitions.Where(a => (string)a["Archtype"] == "OBJECTIVE").OrderByDescending(a => (int)a["Ordering"])) {
					JsonNode next = list.FirstOrDefault(a => (int)a["AchievementId"] == (int)objective["Id"]);
					if (next != null && (bool)next["RewardClaimed"]) continue;
					updated.Add((next ?? AddAchievementEntry(player, (int)objective["Id"], false)).DeepClone());
					break;
				}
			}
			// "type:amount" pairs, types numbered as the game's RESOURCE_TYPE.
			foreach (string pair in ((string)definition["RewardParam"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				string[] p = pair.Split(':');
				int amount = int.Parse(p[1]);
				switch (int.Parse(p[0])) {
				case 1: Gain(player, reply, "Credits", "CreditsGain", amount); break;
				case 2: Gain(player, reply, "Energy", "FuelGain", amount); break;
				case 3: Gain(player, reply, "EnergyPvp", "FuelPvpGain", amount); break;
				case 4: Gain(player, reply, "Mineral", "MineralGain", amount); break;
				case 5: Gain(player, reply, "Unobtanium", "UnobtainiumGain", amount); break;
				case 6: Gain(player, reply, "Gas", "GasGain", amount); break;
				}
			}
			return reply;
		}

		/// <summary>A new day opens the stages' daily attempts again and starts the daily achievements afresh.</summary>
		void NewDay(JsonObject player)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if ((string)player["Day"] == today) return;
			player["Day"] = today;
			foreach (JsonNode stage in player["Stages"].AsArray()) stage["Attempt"] = 0;
			HashSet<int> daily = ReadData("configs/Achievement.json").AsArray().Where(a => (string)a["Archtype"] == "DAILY").Select(a => (int)a["Id"]).ToHashSet();
			foreach (JsonNode entry in PlayerAchievements(player).Where(a => daily.Contains((int)a["AchievementId"]))) {
				entry["IsCompleted"] = false;
				entry["RewardClaimed"] = false;
				entry["ProgressParam"] = string.Join(",", Progress(entry).Keys.Select(requirementId => requirementId + ":0"));
			}
		}

		/// <summary>
		/// Counts a deed (a requirement type) towards each achievement that asks for it; one whose
		/// requirements are all met is completed. Progress is kept as "requirementId:count" pairs.
		/// </summary>
		void Advance(JsonObject player, string requirementType, int amount)
		{
			JsonArray requirements = ReadData("configs/AchievementRequirement.json").AsArray();
			foreach (JsonNode requirement in requirements.Where(r => (string)r["RequirementType"] == requirementType)) {
				int achievementId = (int)requirement["AchievementId"];
				JsonNode entry = PlayerAchievements(player).FirstOrDefault(a => (int)a["AchievementId"] == achievementId) ?? AddAchievementEntry(player, achievementId, false);
				if ((bool)entry["IsCompleted"]) continue;
				Dictionary<int, int> progress = Progress(entry);
				progress[(int)requirement["Id"]] = progress.GetValueOrDefault((int)requirement["Id"]) + amount;
				entry["ProgressParam"] = string.Join(",", progress.Select(pair => pair.Key + ":" + pair.Value));
				entry["IsCompleted"] = requirements.Where(r => (int)r["AchievementId"] == achievementId)
					.All(r => progress.GetValueOrDefault((int)r["Id"]) >= (int)r["RequirementCount"]);
			}
		}

		static Dictionary<int, int> Progress(JsonNode entry)
		{
			return ((string)entry["ProgressParam"]).Split(',', StringSplitOptions.RemoveEmptyEntries)
				.Select(pair => pair.Split(':')).ToDictionary(pair => int.Parse(pair[0]), pair => int.Parse(pair[1]));
		}

		// ------------------------------------------------------------ gacha

		/// <summary>
		/// Opens a crate (296 standard, 553 rare: a ship part) or a crew beacon (555 regular, 556
		/// elite: a crew member), rare and elite giving rarity 3 or better. With isPurchase=1 it is
		/// bought for its price in unobtainium; otherwise one the player holds is used, for its
		/// cost in credits. The result must fit in storage; the reply is the new inventory entry.
		/// </summary>
		JsonObject OpenGacha(Dictionary<string, string> form, JsonObject player)
		{
			int gachaId = FormInt(form, "id");
			JsonNode gacha = ReadData("configs/Gacha.json").AsArray().First(g => (int)g["Id"] == gachaId);
			bool crew = gachaId == 555 || gachaId == 556;
			int minRarity = gachaId == 553 || gachaId == 556 ? 3 : 1;
			JsonArray inventory = player["Inventory"].AsArray();
			int stored = inventory.Count(i => crew ? (int)i["ItemType"] == ITEM_TYPE_CREW : (int)i["ItemType"] >= 1 && (int)i["ItemType"] <= 4);
			if (stored >= (int)player[crew ? "CrewsInventoryMax" : "PartsInventoryMax"]) return Error("Your storage is full.");

			bool purchase = form.TryGetValue("isPurchase", out string p) && p == "1";
			JsonNode ticket = null;
			if (purchase) {
				if ((int)player["Unobtanium"] < (int)gacha["Price"]) return Error("Not enough unobtainium.");
			} else {
				ticket = inventory.FirstOrDefault(i => (int)i["ItemId"] == gachaId && (int)i["Status"] == STATUS_STORED);
				if (ticket == null) return Error("You have none to open.");
				if ((int)player["Credits"] < (int)gacha["Cost"]) return Error("Not enough credits.");
			}

			List<JsonNode> pool = (crew ? new[] { "Crew" } : PartKinds)
				.SelectMany(kind => ReadData("configs/" + kind + ".json").AsArray())
				.Where(e => (int)e["Rarity"] >= minRarity).ToList();
			JsonNode drawn = pool[gachaRandom.Next(pool.Count)];

			if (purchase) {
				player["Unobtanium"] = (int)player["Unobtanium"] - (int)gacha["Price"];
			} else {
				inventory.Remove(ticket);
				player["Credits"] = (int)player["Credits"] - (int)gacha["Cost"];
			}
			// Rare crates and elite beacons count towards the next guaranteed one (achievements 2
			// and 3), starting again after 10, as the game counts them.
			if (minRarity == 3) {
				int counter = crew ? 3 : 2;
				JsonNode count = PlayerAchievements(player).FirstOrDefault(a => (int)a["AchievementId"] == counter) ?? AddAchievementEntry(player, counter, false);
				count["Progress"] = ((int)count["Progress"] + 1) % 10;
				count["ProgressParam"] = counter + ":" + (int)count["Progress"];
			}
			return AddInventoryEntry(player, (int)drawn["Id"], (int)drawn["Type"], (int)drawn["Rarity"]);
		}

		// ------------------------------------------------------------ store purchases

		/// <summary>
		/// A store purchase is credited only once the store has vouched for its receipt. No store
		/// can be reached from here and no key is at hand to check a receipt's signature, so every
		/// receipt is refused and the purchase stays pending on the device.
		/// </summary>
		JsonObject AndroidTransaction(Dictionary<string, string> form, JsonObject player)
		{
			return Error("The purchase can't be verified.");
		}

		// ------------------------------------------------------------ player state

		static void Gain(JsonObject player, JsonObject reply, string field, string replyField, int amount)
		{
			player[field] = (int)player[field] + amount;
			reply[replyField] = (reply[replyField] == null ? 0 : (int)reply[replyField]) + amount;
		}

		static JsonArray PlayerAchievements(JsonObject player)
		{
			if (player["Achievements"] == null) player["Achievements"] = new JsonArray();
			return player["Achievements"].AsArray();
		}

		/// <summary>A new achievement record of the player, completed and claimed when done is set.</summary>
		static JsonNode AddAchievementEntry(JsonObject player, int achievementId, bool done)
		{
			JsonArray list = PlayerAchievements(player);
			JsonObject entry = new JsonObject {
				["Id"] = list.Count == 0 ? 1 : list.Max(a => (long)a["Id"]) + 1,
				["UserId"] = (long)player["Id"],
				["AchievementId"] = achievementId,
				["RewardClaimed"] = done,
				["IsCompleted"] = done,
				["Progress"] = done ? 1 : 0,
				["ProgressParam"] = string.Empty,
			};
			list.Add(entry);
			return entry;
		}

		/// <summary>Stores a new item (or crew member, with its skills), its id never one used before, and gives a copy of its entry.</summary>
		JsonObject AddInventoryEntry(JsonObject player, int itemId, int itemType, int rarity, int level = 1)
		{
			JsonArray inventory = player["Inventory"].AsArray();
			long id = (long)player["NextInventoryId"];
			player["NextInventoryId"] = id + 1;
			JsonObject entry = new JsonObject {
				["Id"] = id,
				["UserId"] = (long)player["Id"],
				["ShipId"] = 0,
				["ItemId"] = itemId,
				["ItemType"] = itemType,
				["ItemRarity"] = rarity,
				["ItemOrder"] = 0,
				["Xp"] = 0,
				["Level"] = level,
				["Status"] = STATUS_STORED,
			};
			if (itemType == ITEM_TYPE_CREW) {
				JsonNode crew = ReadData("configs/Crew.json").AsArray().First(c => (int)c["Id"] == itemId);
				entry["Skills"] = new JsonArray(crew["SkillIds"].AsArray().Select(id => (JsonNode)new JsonObject { ["SkillId"] = (int)id, ["SkillLevel"] = 1, ["IsSpecial"] = 0 }).ToArray());
			}
			inventory.Add(entry);
			return (JsonObject)entry.DeepClone();
		}

		int ItemTypeOf(string kind, int itemId)
		{
			JsonNode item = ReadData("configs/" + kind + ".json").AsArray().FirstOrDefault(i => (int)i["Id"] == itemId);
			return item == null ? 0 : (int)item["Type"];
		}
	}
}
