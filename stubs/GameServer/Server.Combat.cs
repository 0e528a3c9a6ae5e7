// The game server stand-in's battle results: explore/end2 (a stage battle) and pvp/end3 (a
// bounty battle). A battle is known by the key its start gave (explore/start_str, pvp/start_str):
// the start stores it in the player's state as
//   player["Battles"][key] = {
//     "Type": "explore" or "pvp",
//     "StageId": the Stage config id fought (explore),
//     "PlayerStageId": the player's stage entry (its "Id" in player["Stages"]) (explore),
//     "MatchupKey": the bounty target's key in player["Matchups"] (pvp),
//     "Team": [the player's fleet entries, as in the start reply: "PlayerShipId", "ShipId", "Level",
//              "Row", "Col", "Parts": [{"Id" (inventory id), "ItemId", "ItemType", ...}]],
//     "Enemy": [the enemy fleet entries],
//     "Loot": an item won on a victory, {"ItemId", "ItemType", "ItemRarity"[, "Level"]} (optional; the stage's Loot),
//     "ResourceLoot": resources won on a victory, {"Type": "Credit" or "Mineral", "Qty"} (optional)
//   }
// The client posts no session token with the result, only the key, so these two routes find
// their player by the key (BattleRoutes, PlayerOfBattle). The result: the player wins when a ship
// of the team is left (combatDetails gives each team ship's share of hull left); the rating is 1
// plus one for each of a special finish, no ship lost and no damage taken (0 for a defeat). A
// victory brings the stage's XP (to the player and to the team's crew) and credits (more by
// rating), the loot, opens the stage's next stage and its area; PvP brings the bounty target's rewards.
// Every ended battle is removed, so a key ends one battle only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int MAX_PLAYER_LEVEL = 60;
		/// <summary>Credit bonus percent by rating 1 to 4, as the result screen shows it.</summary>
		static readonly int[] RatingCreditBonus = { 0, 0, 30, 60, 100 };

		/// <summary>The routes answered for the player whose battle the form's key names, without a session token.</summary>
		static readonly HashSet<string> BattleRoutes = new HashSet<string> { "explore/end2", "pvp/end3" };

		JsonObject PlayerOfBattle(Dictionary<string, string> form)
		{
			string key = form.TryGetValue("key", out string k) ? k : string.Empty;
			return playersByDevice.Values.FirstOrDefault(p => p["Battles"] is JsonObject b && b.ContainsKey(key));
		}

		/// <summary>A copy of the stored state of the player on that device, or null; for tests.</summary>
		public JsonObject PlayerState(string deviceId)
		{
			lock (gate) {
				return playersByDevice.TryGetValue(deviceId, out JsonObject p) ? p.DeepClone().AsObject() : null;
			}
		}

		JsonObject ExploreEnd(Dictionary<string, string> form, JsonObject player)
		{
			return EndBattle(form, player, "explore");
		}

		JsonObject PvpEnd(Dictionary<string, string> form, JsonObject player)
		{
			return EndBattle(form, player, "pvp");
		}

		JsonObject EndBattle(Dictionary<string, string> form, JsonObject player, string type)
		{
			string key = form.TryGetValue("key", out string k) ? k : string.Empty;
			JsonObject battle = player?["Battles"]?[key] as JsonObject;
			if (battle == null || (string)battle["Type"] != type) return Error("This battle is over or unknown.");

			Dictionary<long, float> hpLeft = new Dictionary<long, float>();
			foreach (var entry in JsonNode.Parse(form["combatDetails"]).AsObject()) {
				hpLeft[long.Parse(entry.Key)] = (float)entry.Value.GetValue<double>();
			}

			bool isWin = hpLeft.Values.Any(h => h > 0f);
			bool isSpecial = isWin && form.TryGetValue("isSpecial", out string special) && special == "1";
			bool isNoDeath = isWin && hpLeft.Values.All(h => h > 0f);
			bool isUnscathed = isWin && hpLeft.Values.All(h => h >= 0.999f);
			int rating = isWin ? 1 + (isSpecial ? 1 : 0) + (isNoDeath ? 1 : 0) + (isUnscathed ? 1 : 0) : 0;

			JsonObject reply = Ok();
			reply["IsWin"] = isWin;
			reply["Rating"] = rating;
			reply["IsSpecial"] = isSpecial;
			reply["IsNoDeath"] = isNoDeath;
			reply["IsUnscathed"] = isUnscathed;

			int xp = 0, credits = 0;
			if (type == "explore") {
				JsonNode stage = ReadData("configs/Stage.json").AsArray().First(s => Int(s["Id"]) == Int(battle["StageId"]));
				if (isWin) {
					xp = Int(stage["RewardXp"]);
					credits = Int(stage["RewardCredits"]) * (100 + RatingCreditBonus[rating]) / 100;
				}
				EndStage(player, battle, stage, isWin, rating, reply);
				if (isWin) Advance(player, "WIN_STAGES", 1);
			} else {
				JsonNode target = (player["Matchups"] as JsonArray)?.FirstOrDefault(m => (string)m["Key"] == (string)battle["MatchupKey"]);
				int mineral = isWin ? Int(target?["RewardMineral"]) : 0;
				int points = isWin ? Int(target?["RewardPvpPoint"]) : 0;
				if (isWin) {
					xp = Int(target?["RewardXp"]);
					credits = Int(target?["RewardCredits"]);
					player["CombatPoint"] = Int(player["CombatPoint"]) + 1;
				}
				player["Mineral"] = Int(player["Mineral"]) + mineral;
				player["PvpPoint"] = Int(player["PvpPoint"]) + points;
				reply["MineralGain"] = mineral;
				reply["PvpPointGain"] = points;
				reply["CombatPoint"] = Int(player["CombatPoint"]);
				EndMatchup(player, battle, key, reply);
			}

			GainXp(player, xp);
			GainCrewXp(player, battle, xp);
			player["Credits"] = Int(player["Credits"]) + credits;
			reply["PlayerXpGain"] = xp;
			reply["CrewXpGain"] = xp;
			reply["XpGain"] = xp;
			reply["CreditsGain"] = credits;
			reply["Loot"] = isWin ? GiveLoot(player, battle["Loot"] as JsonObject) : new JsonObject();
			if (isWin && battle["ResourceLoot"] is JsonObject resource) {
				string kind = (string)resource["Type"];
				string field = kind == "Credit" ? "Credits" : kind;
				if (player[field] != null) {
					player[field] = Int(player[field]) + Int(resource["Qty"]);
					reply["ResourceLoot"] = resource.DeepClone();
				}
			}
			player["Battles"].AsObject().Remove(key);
			return reply;
		}

		/// <summary>Counts the attempt on the stage; a victory clears it, keeps the best rating and opens the next stage and its area.</summary>
		void EndStage(JsonObject player, JsonObject battle, JsonNode stage, bool isWin, int rating, JsonObject reply)
		{
			JsonArray stages = player["Stages"].AsArray();
			JsonNode own = stages.FirstOrDefault(s => Long(s["Id"]) == Long(battle["PlayerStageId"]))
				?? stages.FirstOrDefault(s => Int(s["StageId"]) == Int(stage["Id"]));
			JsonArray newStages = new JsonArray();
			JsonArray newAreas = new JsonArray();
			if (own != null) {
				own["Attempt"] = Int(own["Attempt"]) + 1;
				if (isWin) {
					own["Status"] = 1;
					own["Score"] = Math.Max(Int(own["Score"]), rating);
				}
			}
			// The stages seen so far; the client adds the new ones after them.
			reply["VisibleStages"] = new JsonArray(stages.Where(s => s["Visible"] == null || (bool)s["Visible"]).Select(s => (JsonNode)new JsonObject { ["Id"] = Long(s["Id"]) }).ToArray());
			int next = Int(stage["NextStage"]);
			if (isWin && next > 0 && !stages.Any(s => Int(s["StageId"]) == next)) {
				JsonNode nextStage = ReadData("configs/Stage.json").AsArray().FirstOrDefault(s => Int(s["Id"]) == next);
				if (nextStage != null) {
					JsonObject added = new JsonObject {
						["Id"] = stages.Select(s => Long(s["Id"])).DefaultIfEmpty(0).Max() + 1,
						["UserId"] = player["Id"].GetValue<long>(),
						["StageId"] = next,
						["Score"] = 0,
						["Attempt"] = 0,
						["DailyLimit"] = Int(nextStage["DailyLimit"]),
						["Status"] = 0,
						["CompleteTime"] = 0,
						["Visible"] = true,
						["Difficulty"] = Int(nextStage["Difficulty"]),
					};
					stages.Add(added);
					newStages.Add(added.DeepClone());
					JsonArray areas = player["Areas"].AsArray();
					int areaId = Int(nextStage["AreaId"]);
					if (!areas.Any(a => Int(a["AreaId"]) == areaId)) {
						JsonObject area = new JsonObject {
							["Id"] = areas.Select(a => Long(a["Id"])).DefaultIfEmpty(0).Max() + 1,
							["UserId"] = player["Id"].GetValue<long>(),
							["AreaId"] = areaId,
							["UnlockLevel"] = 0,
							["ClearCount"] = 0,
							["TotalCount"] = 0,
						};
						areas.Add(area);
						newAreas.Add(area.DeepClone());
					}
				}
			}
			reply["NewStage"] = newStages;
			reply["NewArea"] = newAreas;
		}

		/// <summary>The fought bounty target is done; the rest are sent back when the player has any.</summary>
		void EndMatchup(JsonObject player, JsonObject battle, string key, JsonObject reply)
		{
			if (!(player["Matchups"] is JsonArray matchups)) return;
			JsonNode fought = matchups.FirstOrDefault(m => (string)m["Key"] == (string)battle["MatchupKey"]);
			if (fought != null) matchups.Remove(fought);
			reply["Matchups"] = matchups.DeepClone();
		}

		/// <summary>Player XP and level (level L from 50 × L × (L − 1) XP); a new level refills the energies.</summary>
		static void GainXp(JsonObject player, int xp)
		{
			if (xp <= 0 || Int(player["Level"]) >= MAX_PLAYER_LEVEL) return;
			player["Xp"] = Int(player["Xp"]) + xp;
			int level = LevelOf(Int(player["Xp"]), 100, MAX_PLAYER_LEVEL);
			if (level <= Int(player["Level"])) return;
			player["Level"] = level;
			if (Int(player["Energy"]) < Int(player["MaxEnergy"])) player["Energy"] = Int(player["MaxEnergy"]);
			if (Int(player["EnergyPvp"]) < Int(player["MaxEnergyPvp"])) player["EnergyPvp"] = Int(player["MaxEnergyPvp"]);
			player["RegenStarted"] = 0;
			player["RegenStartedPvp"] = 0;
		}

		/// <summary>The team's crew below their rarity's level cap gain the XP.</summary>
		static void GainCrewXp(JsonObject player, JsonObject battle, int xp)
		{
			if (xp <= 0) return;
			JsonArray inventory = player["Inventory"].AsArray();
			foreach (JsonNode ship in battle["Team"].AsArray()) {
				foreach (JsonNode part in ship["Parts"]?.AsArray() ?? new JsonArray()) {
					if (Int(part["ItemType"]) != ITEM_TYPE_CREW || part["Id"] == null) continue;
					JsonNode crew = inventory.FirstOrDefault(i => Long(i["Id"]) == Long(part["Id"]));
					if (crew == null || Int(crew["Level"]) >= ItemMaxLevel(Int(crew["ItemRarity"]))) continue;
					crew["Xp"] = Int(crew["Xp"]) + xp;
					crew["Level"] = Math.Max(Int(crew["Level"]), ItemLevelOf(Int(crew["Xp"]), int.MaxValue));
				}
			}
		}

		/// <summary>A stored number as a long, whatever JSON number it was written as; absent is 0.</summary>
		static long Long(JsonNode n)
		{
			return n == null ? 0 : (long)double.Parse(n.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		static int Int(JsonNode n)
		{
			return (int)Long(n);
		}

		/// <summary>The highest level whose XP threshold (step × L × (L − 1) / 2) xp reaches.</summary>
		static int LevelOf(int xp, int step, int maxLevel)
		{
			int level = 1;
			while (level < maxLevel && (long)step * (level + 1) * level / 2 <= xp) level++;
			return level;
		}

		/// <summary>Puts the won item in storage and gives back its inventory entry; no loot gives an empty object.</summary>
		JsonObject GiveLoot(JsonObject player, JsonObject loot)
		{
			if (loot == null) return new JsonObject();
			return AddInventoryEntry(player, Int(loot["ItemId"]), Int(loot["ItemType"]), Int(loot["ItemRarity"]), loot["Level"] == null ? 1 : Int(loot["Level"]));
		}
	}
}
