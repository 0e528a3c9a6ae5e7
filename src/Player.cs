/*
 * Holds the signed-in player's resources, fuel, progress and owned collections, filled by init
 * from the login reply and then changed in place by the fuel and inventory helpers. Each fuel
 * pool, explore and PvP, pairs an amount with a cap and a regeneration start; the add and set
 * helpers zero the start once the amount reaches the cap, and LoginController.Regenerated adds
 * nothing while the start is zero or below. The inventory queries and the removal walk the
 * inventory dictionary, which is keyed by inventory id, so one item id can appear in many entries.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The signed-in player's state, as the server sends it at login. init reads the whole player:
/// the scalar fields and the arrays Inventory, Ships, ShipSkins, Stages, Areas, Achievements and
/// ResourceNodes, each entry read by its own class's init. The entries are linked to the objects
/// in GameState.configs (items, ships, skins, stages, areas), so init must run after the configs
/// are loaded; entries whose config is missing keep a null link.
/// </summary>
public class Player
{
	public long id;
	public string name;
	public int level;
	public int xp;

	public int credits;
	public int mineral;
	public int gas;
	public int unobtanium;
	public int currencyPremiumPurchased;

	public int creditsCapacity;
	public int mineralCapacity;
	public int gasCapacity;

	public int crewsInventoryMax;
	public int partsInventoryMax;

	public int energy;
	/// <summary>
	/// Kept when the reply has no MaxEnergy key. AddExploreEnergy does not clamp to it, so energy
	/// can end above the cap.
	/// </summary>
	public int maxEnergy = Constants.FUEL_CAP;
	/// <summary>
	/// Server timestamp the next fuel unit counts from, on the clock of GameState.serverTimeStamp;
	/// 0 means no regeneration. With rate 300, start 1000 and now 1650, LoginController.Regenerated
	/// grants 2 units, moves the start to 1600 and sets the countdown to 250.
	/// </summary>
	public long regenStarted;

	public int energyPvp;
	public int maxEnergyPvp = Constants.PVP_FUEL_CAP;
	public long regenStartedPvp;

	public double pvpCountdown;
	public int pvpPoint;
	public int combatPoint;

	public int profile;
	public int flagship;
	public int tutorial;
	public int dailyLoginCnt;
	public int memberLevel;

	/// <summary>
	/// Keyed by each entry's own id, so two entries of the same item stay apart.
	/// </summary>
	public Dictionary<long, PlayerInventory> inventory = new Dictionary<long, PlayerInventory>();
	public Dictionary<long, PlayerShip> ships = new Dictionary<long, PlayerShip>();
	public Dictionary<long, PlayerShipSkin> shipSkins = new Dictionary<long, PlayerShipSkin>();
	public Dictionary<long, PlayerStage> stages = new Dictionary<long, PlayerStage>();
	public Dictionary<long, PlayerArea> areas = new Dictionary<long, PlayerArea>();
	public Dictionary<long, PlayerAchievement> achievements = new Dictionary<long, PlayerAchievement>();
	public Dictionary<int, PlayerResourceNode> playerResourceNodes = new Dictionary<int, PlayerResourceNode>();

	public Player()
	{
	}

	public void init(JSONNode json)
	{
		if (json["Id"] != null)
		{
			id = json["Id"].AsLong;
		}
		if (json["Name"] != null)
		{
			name = json["Name"].Value;
		}
		if (json["Level"] != null)
		{
			level = json["Level"].AsInt;
		}
		if (json["Xp"] != null)
		{
			xp = json["Xp"].AsInt;
		}
		if (json["Credits"] != null)
		{
			credits = json["Credits"].AsInt;
		}
		if (json["Mineral"] != null)
		{
			mineral = json["Mineral"].AsInt;
		}
		if (json["Gas"] != null)
		{
			gas = json["Gas"].AsInt;
		}
		if (json["Unobtanium"] != null)
		{
			unobtanium = json["Unobtanium"].AsInt;
		}
		if (json["CurrencyPremiumPurchased"] != null)
		{
			currencyPremiumPurchased = json["CurrencyPremiumPurchased"].AsInt;
		}
		if (json["CreditsCapacity"] != null)
		{
			creditsCapacity = json["CreditsCapacity"].AsInt;
		}
		if (json["MineralCapacity"] != null)
		{
			mineralCapacity = json["MineralCapacity"].AsInt;
		}
		if (json["GasCapacity"] != null)
		{
			gasCapacity = json["GasCapacity"].AsInt;
		}
		if (json["CrewsInventoryMax"] != null)
		{
			crewsInventoryMax = json["CrewsInventoryMax"].AsInt;
		}
		if (json["PartsInventoryMax"] != null)
		{
			partsInventoryMax = json["PartsInventoryMax"].AsInt;
		}
		if (json["Energy"] != null)
		{
			energy = json["Energy"].AsInt;
		}
		if (json["MaxEnergy"] != null)
		{
			maxEnergy = json["MaxEnergy"].AsInt;
		}
		if (json["RegenStarted"] != null)
		{
			regenStarted = json["RegenStarted"].AsLong;
		}
		if (json["EnergyPvp"] != null)
		{
			energyPvp = json["EnergyPvp"].AsInt;
		}
		if (json["MaxEnergyPvp"] != null)
		{
			maxEnergyPvp = json["MaxEnergyPvp"].AsInt;
		}
		if (json["RegenStartedPvp"] != null)
		{
			regenStartedPvp = json["RegenStartedPvp"].AsLong;
		}
		if (json["PvpCountdown"] != null)
		{
			pvpCountdown = json["PvpCountdown"].AsDouble;
		}
		if (json["PvpPoint"] != null)
		{
			pvpPoint = json["PvpPoint"].AsInt;
		}
		if (json["CombatPoint"] != null)
		{
			combatPoint = json["CombatPoint"].AsInt;
		}
		if (json["Profile"] != null)
		{
			profile = json["Profile"].AsInt;
		}
		if (json["Flagship"] != null)
		{
			flagship = json["Flagship"].AsInt;
		}
		if (json["Tutorial"] != null)
		{
			tutorial = json["Tutorial"].AsInt;
		}
		// Same key as the daily login claim reply.
		if (json["CurrentDailyLogin"] != null)
		{
			dailyLoginCnt = json["CurrentDailyLogin"].AsInt;
		}
		if (json["MemberLevel"] != null)
		{
			memberLevel = json["MemberLevel"].AsInt;
		}

		// Each collection is rebuilt only when its key is present, dropping what an earlier init
		// put there; a repeated id keeps the last entry read.
		if (json["Inventory"] != null)
		{
			inventory = new Dictionary<long, PlayerInventory>();
			foreach (JSONNode n in json["Inventory"].Childs)
			{
				PlayerInventory inv = new PlayerInventory();
				inv.initInventory(n);
				inventory[inv.id] = inv;
			}
		}
		if (json["Ships"] != null)
		{
			ships = new Dictionary<long, PlayerShip>();
			foreach (JSONNode n in json["Ships"].Childs)
			{
				PlayerShip ps = new PlayerShip();
				ps.init(n);
				ships[ps.id] = ps;
			}
		}
		if (json["ShipSkins"] != null)
		{
			shipSkins = new Dictionary<long, PlayerShipSkin>();
			foreach (JSONNode n in json["ShipSkins"].Childs)
			{
				PlayerShipSkin pss = new PlayerShipSkin();
				pss.init(n);
				shipSkins[pss.id] = pss;
			}
		}
		if (json["Stages"] != null)
		{
			stages = new Dictionary<long, PlayerStage>();
			foreach (JSONNode n in json["Stages"].Childs)
			{
				PlayerStage pst = new PlayerStage();
				pst.init(n);
				stages[pst.id] = pst;
			}
		}
		if (json["Areas"] != null)
		{
			areas = new Dictionary<long, PlayerArea>();
			foreach (JSONNode n in json["Areas"].Childs)
			{
				PlayerArea pa = new PlayerArea();
				pa.init(n);
				areas[pa.id] = pa;
			}
		}
		if (json["Achievements"] != null)
		{
			achievements = new Dictionary<long, PlayerAchievement>();
			foreach (JSONNode n in json["Achievements"].Childs)
			{
				PlayerAchievement pach = new PlayerAchievement();
				pach.init(n);
				achievements[pach.id] = pach;
			}
		}
		if (json["ResourceNodes"] != null)
		{
			playerResourceNodes = new Dictionary<int, PlayerResourceNode>();
			foreach (JSONNode n in json["ResourceNodes"].Childs)
			{
				PlayerResourceNode prn = new PlayerResourceNode();
				prn.init(n);
				// Keyed by the resource node's config id, not by the entry's own id, unlike the
				// other collections.
				playerResourceNodes[prn.resourceNodeId] = prn;
			}
		}
		// The battles' saved speed, clamped as Combat2.initCombatSpeed clamps it.
		float combatSpeed = UnityEngine.Mathf.Floor(UnityEngine.PlayerPrefs.GetFloat("combat_speed"));
		CombatState.combatSpeed = combatSpeed > 3 || combatSpeed < 1 ? 1 : combatSpeed;
	}

	/// <summary>
	/// Reaching the cap zeroes regenStarted, which stops LoginController's regeneration for this
	/// pool.
	/// </summary>
	public void AddExploreEnergy(int fuelGain)
	{
		energy += fuelGain;
		if (energy >= maxEnergy)
		{
			regenStarted = 0;
		}
	}

	public void AddPVPEnergy(int fuelPvpGain)
	{
		energyPvp += fuelPvpGain;
		if (energyPvp >= maxEnergyPvp)
		{
			regenStartedPvp = 0;
		}
	}

	/// <summary>
	/// Neither clamps at zero nor touches regenStarted; while regenStarted stays 0,
	/// LoginController.Regenerated adds nothing even below the cap.
	/// </summary>
	public void RemoveExploreEnergy(int fuelCost)
	{
		energy -= fuelCost;
	}

	public void RemovePVPEnergy(int pVPFuelCost)
	{
		energyPvp -= pVPFuelCost;
	}

	/// <summary>
	/// Same cap rule as AddExploreEnergy; setting an amount below the cap leaves regenStarted as it
	/// was.
	/// </summary>
	public void SetExploreEnergy(int amount)
	{
		energy = amount;
		if (energy >= maxEnergy)
		{
			regenStarted = 0;
		}
	}

	public void SetPVPEnergy(int amount)
	{
		energyPvp = amount;
		if (energyPvp >= maxEnergyPvp)
		{
			regenStartedPvp = 0;
		}
	}

	public int GetInventoryCount(Item.Type type)
	{
		int count = 0;
		foreach (KeyValuePair<long, PlayerInventory> entry in inventory)
		{
			// Compares the raw int itemType with the enum number, so it depends on Item.Type
			// matching the server codes.
			if (entry.Value != null && entry.Value.itemType == (int)type)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts inventory entries, one per entry, not a quantity field; MainMenuController sums this
	/// over the gacha ticket ids for its badge.
	/// </summary>
	public int GetItemAmount(int itemId)
	{
		int count = 0;
		foreach (KeyValuePair<long, PlayerInventory> entry in inventory)
		{
			if (entry.Value != null && entry.Value.itemId == itemId)
			{
				count++;
			}
		}
		return count;
	}

	public void RemoveItemByItemId(int itemId, int quantity)
	{
		List<long> keys = new List<long>();
		foreach (KeyValuePair<long, PlayerInventory> entry in inventory)
		{
			if (entry.Value != null && entry.Value.itemId == itemId)
			{
				keys.Add(entry.Key);
			}
		}
		// Ascending sort removes the lowest inventory ids first: with matching ids 12, 5 and 9 and
		// quantity 2, entries 5 and 9 go. A quantity above the match count removes all matches,
		// and zero or less removes none; only the local dictionary changes.
		keys.Sort();
		for (int i = 0; i < keys.Count && i < quantity; i++)
		{
			inventory.Remove(keys[i]);
		}
	}

	/// <summary>
	/// Matches the entry's achievementId, not the dictionary key, so it needs a full scan.
	/// </summary>
	public bool HasAchievement(int achievementId)
	{
		foreach (KeyValuePair<long, PlayerAchievement> entry in achievements)
		{
			if (entry.Value != null && entry.Value.achievementId == achievementId)
			{
				return true;
			}
		}
		return false;
	}
}
