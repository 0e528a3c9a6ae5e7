using System;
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
	/// <summary>
	/// Unobtanium bought with real money, counted up by purchases; some ships unlock once it
	/// reaches their unlockUnobtainium.
	/// </summary>
	public int currencyPremiumPurchased;

	public int creditsCapacity;
	public int mineralCapacity;
	public int gasCapacity;

	public int crewsInventoryMax;
	public int partsInventoryMax;

	/// <summary>Explore fuel, its regeneration cap and the server time its regeneration started
	/// (0 when it is not regenerating).</summary>
	public int energy;
	public int maxEnergy = Constants.FUEL_CAP;
	public long regenStarted;

	/// <summary>PvP fuel (bounty contracts), with its own cap and regeneration start.</summary>
	public int energyPvp;
	public int maxEnergyPvp = Constants.PVP_FUEL_CAP;
	public long regenStartedPvp;

	/// <summary>Seconds until the bounty targets are renewed.</summary>
	public double pvpCountdown;
	public int pvpPoint;
	public int combatPoint;

	/// <summary>Crew item id shown as the player's portrait; 0 means none was chosen.</summary>
	public int profile;
	/// <summary>Ship definition id shown on the sortie map; 0 means none was chosen.</summary>
	public int flagship;
	/// <summary>Tutorial step reached. Steps 1 to 9 each drive a tutorial prompt; 12 is the last
	/// step recorded, after which no tutorial runs.</summary>
	public int tutorial;
	public int dailyLoginCnt;
	public int memberLevel;

	/// <summary>Owned items by inventory id.</summary>
	public Dictionary<long, PlayerInventory> inventory = new Dictionary<long, PlayerInventory>();
	/// <summary>Owned ships by player ship id.</summary>
	public Dictionary<long, PlayerShip> ships = new Dictionary<long, PlayerShip>();
	/// <summary>Unlocked ship styles by player skin id.</summary>
	public Dictionary<long, PlayerShipSkin> shipSkins = new Dictionary<long, PlayerShipSkin>();
	/// <summary>Reached stages by player stage id.</summary>
	public Dictionary<long, PlayerStage> stages = new Dictionary<long, PlayerStage>();
	/// <summary>Reached areas by player area id.</summary>
	public Dictionary<long, PlayerArea> areas = new Dictionary<long, PlayerArea>();
	/// <summary>Achievement records by player achievement id.</summary>
	public Dictionary<long, PlayerAchievement> achievements = new Dictionary<long, PlayerAchievement>();
	/// <summary>Owned resource nodes by resource node (definition) id; a node without an entry is
	/// locked.</summary>
	public Dictionary<int, PlayerResourceNode> playerResourceNodes = new Dictionary<int, PlayerResourceNode>();

	public Player()
	{
	}

	/// <summary>
	/// Reads the login reply's player. Fields whose key is absent keep their current value; each
	/// array present replaces its collection. Entries are keyed by their Id (resource nodes by
	/// ResourceNodeId), so a repeated Id keeps the last entry.
	/// </summary>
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
				playerResourceNodes[prn.resourceNodeId] = prn;
			}
		}
		// The battles' saved speed, clamped as Combat2.initCombatSpeed clamps it.
		float combatSpeed = UnityEngine.Mathf.Floor(UnityEngine.PlayerPrefs.GetFloat("combat_speed"));
		CombatState.combatSpeed = combatSpeed > 3 || combatSpeed < 1 ? 1 : combatSpeed;
	}

	/// <summary>
	/// Rewards (achievements, daily login, videos) may take fuel past maxEnergy, as the server
	/// keeps it; only a negative gain is ignored. Once fuel is at or above maxEnergy the
	/// regeneration stops (regenStarted 0). Example: 100 of 120 plus 30 gives 130, not
	/// regenerating.
	/// </summary>
	public void AddExploreEnergy(int fuelGain)
	{
		if (fuelGain <= 0)
		{
			return;
		}
		energy += fuelGain;
		if (energy >= maxEnergy)
		{
			regenStarted = 0;
		}
	}

	/// <summary>Same rule as AddExploreEnergy, against maxEnergyPvp and regenStartedPvp.</summary>
	public void AddPVPEnergy(int fuelPvpGain)
	{
		if (fuelPvpGain <= 0)
		{
			return;
		}
		energyPvp += fuelPvpGain;
		if (energyPvp >= maxEnergyPvp)
		{
			regenStartedPvp = 0;
		}
	}

	/// <summary>
	/// Spends fuel, never going below 0. regenStarted is left alone: the caller stores the
	/// server's RegenStarted from the same reply.
	/// </summary>
	public void RemoveExploreEnergy(int fuelCost)
	{
		if (fuelCost <= 0)
		{
			return;
		}
		energy = Math.Max(0, energy - fuelCost);
	}

	public void RemovePVPEnergy(int pVPFuelCost)
	{
		if (pVPFuelCost <= 0)
		{
			return;
		}
		energyPvp = Math.Max(0, energyPvp - pVPFuelCost);
	}

	/// <summary>
	/// Sets fuel to an exact amount (a negative amount gives 0), for example a refill to
	/// maxEnergy on level-up; reaching maxEnergy stops the regeneration.
	/// </summary>
	public void SetExploreEnergy(int amount)
	{
		energy = Math.Max(0, amount);
		if (energy >= maxEnergy)
		{
			regenStarted = 0;
		}
	}

	public void SetPVPEnergy(int amount)
	{
		energyPvp = Math.Max(0, amount);
		if (energyPvp >= maxEnergyPvp)
		{
			regenStartedPvp = 0;
		}
	}

	/// <summary>
	/// Number of inventory entries of one item type (equipped or not), compared by the enum's
	/// int value with PlayerInventory.itemType, e.g. Item.Type.Crew with itemType 5.
	/// </summary>
	public int GetInventoryCount(Item.Type type)
	{
		int count = 0;
		foreach (KeyValuePair<long, PlayerInventory> entry in inventory)
		{
			if (entry.Value != null && entry.Value.itemType == (int)type)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// How many of one item the player holds, for example gacha crates (item id 553): each
	/// inventory entry with that itemId counts as one.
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

	/// <summary>
	/// Removes up to quantity inventory entries with that itemId, lowest inventory id first;
	/// holding fewer removes all of them.
	/// </summary>
	public void RemoveItemByItemId(int itemId, int quantity)
	{
		if (quantity <= 0)
		{
			return;
		}
		List<long> keys = new List<long>();
		foreach (KeyValuePair<long, PlayerInventory> entry in inventory)
		{
			if (entry.Value != null && entry.Value.itemId == itemId)
			{
				keys.Add(entry.Key);
			}
		}
		keys.Sort();
		for (int i = 0; i < keys.Count && i < quantity; i++)
		{
			inventory.Remove(keys[i]);
		}
	}

	/// <summary>
	/// True when the player has any record of that achievement definition, completed or not;
	/// a purchase grant adds a bare record (IAPManagerInstance) and counts as having it.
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
