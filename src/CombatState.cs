/*
 * Holds the state of one combat session in static fields. It turns server JSON into ShipCombat
 * objects, places them in each side's 3x3 formation grid and in flat arrays, and keeps PvP matchup
 * lists. Init must run before anything else, because InitPvpList and InitFormation look ships up
 * in the cached configShip table. InitCombat resets the arrays and charIndex, then fills the
 * player side before the enemy side. As a result, chars holds player ships first, then enemies,
 * and each ship's charId equals its index in chars. SetParts attaches each equipment entry to a
 * ship by its item type.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class CombatState
{
    // Formation grid
    public const int MAX_ROW = 3;
    public const int MAX_COL = 3;

    /// <summary>
    /// Set from the fleet data's Key in InitCombat. GetPvpMatchUp drops its first four characters
    /// before comparing it with matchup keys.
    /// </summary>
    public static string key;
    /// <summary>
    /// Compared with "pvp" in InitCombat to decide whether to look up a PvP matchup.
    /// </summary>
    public static string state;
    public static string returnSceneOverride;

    public static ShipCombat[] chars;
    public static ShipCombat[] leftChars;
    public static ShipCombat[] rightChars;

    public static ShipCombat[,] leftFormationGrid;
    public static ShipCombat[,] rightFormationGrid;

    public static int totalCount;
    public static int playerCount;
    public static int enemyCount;

    /// <summary>
    /// Next free slot in chars. InitCombat resets it to 0, and both InitFormation calls share it,
    /// so enemy ships continue numbering after the player ships.
    /// </summary>
    private static int charIndex = 0;

    public static List<PvpMatchup> pvpList = new List<PvpMatchup>();
    public static List<PlayerCombatFleet> matchups = new List<PlayerCombatFleet>();

    /// <summary>
    /// Cleared by InitPvpList when any match has status 0. It keeps its previous value when the
    /// response has no Matches array.
    /// </summary>
    public static bool isPvpAllDone = true;

    public static PlayerCombatFleet selectedMatchup;
    public static PlayerStage selectedStage;
    public static PlayerArea selectedArea;

    public static float combatSpeed = 1.0f;

    public static bool isEndSpecial = false;

    /// <summary>
    /// Filled by CombatUIUtil.CalculateHpLeft as the mean of each ship's hp/hpMax fraction on that
    /// side.
    /// </summary>
    public static float avgPlayerHpLeft;
    public static float avgEnemyHpLeft;

    public static List<CombatEffectSource> additionalStatEffectList = new List<CombatEffectSource>();

    // config data
    private static Hashtable configShip;
    private static Hashtable confWeapon;
    private static Hashtable confArmor;
    private static Hashtable confShield;
    private static Hashtable confEngine;
    private static Hashtable confCrew;
    private static Hashtable confItemSkill;

    // Combat Tutorial
    public static bool isCombatTutorial = false;

    public static bool isCombatTutorial2 = false;

    /// <summary>
    /// Replaces pvpList with the matches in the response. It reads NewCountdown even when Matches
    /// is absent. Each match gets a fleet of ShipCombat objects built from its Fleet entries.
    /// </summary>
    public static void InitPvpList(JSONNode jsonPvp)
    {
        pvpList.Clear();

        GameState.me.pvpCountdown = jsonPvp["NewCountdown"].AsDouble;

        JSONArray pvpData = jsonPvp["Matches"] as JSONArray;

        if (pvpData != null)
        {
            // Reset before the loop, so a single status-0 match is enough to flip it to false.
            isPvpAllDone = true;
            foreach (JSONNode pvpNode in pvpData)
		    {
                PvpMatchup o = new PvpMatchup();
                o.key = (string)pvpNode["Key"];
                o.userId = (long)pvpNode["UserId"].AsLong;
                o.fleetId = (long)pvpNode["FleetId"].AsLong;
                o.name = (string)pvpNode["Name"];
                o.profile = (int)pvpNode["Profile"].AsInt;
                o.level = (int)pvpNode["Level"].AsInt;
                o.status = (int)pvpNode["Status"].AsInt;
                pvpList.Add(o);

                if (o.status == 0)
                {
                    isPvpAllDone = false;
                }

                JSONArray jsonFleet = pvpNode["Fleet"] as JSONArray;
                foreach (JSONNode fleetNode in jsonFleet)
			    {
					ShipCombat sc = new ShipCombat();
					sc.id = fleetNode["PlayerShipId"].AsLong;
					
					sc.xp = fleetNode["Xp"].AsInt;
					sc.level = fleetNode["Level"].AsInt;
					sc.row = fleetNode["Row"].AsInt;
					sc.col = fleetNode["Col"].AsInt;
					
					int shipId = fleetNode["ShipId"].AsInt;
					// A ShipId missing from the config still adds the ShipCombat to the fleet, but
					// with ship, shipclass and skin left unset.
					if(configShip.ContainsKey( shipId ))
					{ 
						sc.ship = configShip[ shipId ] as Ship;
						sc.shipclass = sc.ship.shipClass;
						
						if(fleetNode["SkinId"] != null)
						{
						sc.skinId = fleetNode["SkinId"].AsInt;
						// A skin is applied only for a positive id found in the ship's skinList.
						// For example, SkinId 0 stores skinId 0 and leaves skin unset.
						if(sc.ship != null && sc.skinId > 0 && sc.ship.skinList.ContainsKey(sc.skinId))
						{
								sc.skin = sc.ship.skinList[sc.skinId];
						}
						}
						
					}

                    JSONArray jsonParts = fleetNode["Parts"] as JSONArray;
                    if (jsonParts != null)
                    {
                        SetParts(jsonParts, sc);
                    }

                    o.fleet.Add(sc);
			    }
            }

            // When every match has a nonzero status, this overrides the NewCountdown value read
            // above with 0.
            if (isPvpAllDone)
            {
                GameState.me.pvpCountdown = 0;
            }
        }
        else
        {
            UnityEngine.Debug.Log("No PVP matches");
        }
    }

    /// <summary>
    /// Replaces matchups with one PlayerCombatFleet per entry, each parsed by its own init. A null
    /// array leaves the list empty.
    /// </summary>
    public static void InitPvpList2(JSONArray jsonMatches)
    {
        matchups.Clear();

        if (jsonMatches != null)
        {
            foreach (JSONNode matchup in jsonMatches)
            {
                PlayerCombatFleet plf = new PlayerCombatFleet();
                plf.init(matchup);
                matchups.Add(plf);
            }
        }
        else
        {
            UnityEngine.Debug.Log("No PVP matches");
        }
    }

    /// <summary>
    /// Skips the first four characters of the combat key and returns the matchup whose key equals
    /// the rest. The key must be at least four characters long, or Substring throws. When nothing
    /// matches, it returns a fresh empty PlayerCombatFleet instead of null.
    /// </summary>
    private static PlayerCombatFleet GetPvpMatchUp(string key)
    {
        if (matchups == null)
            return new PlayerCombatFleet();
        string pvpKey = key.Substring(4);
        foreach (PlayerCombatFleet o in matchups)
        {
            if (o.key == pvpKey)
                return o;
        }

        return new PlayerCombatFleet();
    }

    public static void InitCombat(JSONNode fleetData)
    {
        additionalStatEffectList.Clear();
        charIndex = 0;

        key = (string)fleetData["Key"];

        JSONNode teamFleet = fleetData["Team"];
        JSONNode enemyFleet = fleetData["Enemy"];

        // The lookup runs only when no matchup was selected beforehand, so a selection made
        // earlier takes precedence.
        if (state == "pvp" && selectedMatchup == null)
        {
            selectedMatchup = GetPvpMatchUp(key);
        }

        // The array sizes come from the JSON counts, and InitFormation fills exactly that many
        // slots on each side.
        playerCount = teamFleet.Count;
        enemyCount = enemyFleet.Count;
        totalCount = playerCount + enemyCount;
        chars = new ShipCombat[totalCount];

        leftChars = new ShipCombat[playerCount];
        rightChars = new ShipCombat[enemyCount];

        leftFormationGrid = new ShipCombat[MAX_ROW, MAX_COL];
        rightFormationGrid = new ShipCombat[MAX_ROW, MAX_COL];

        // Cells that no ship claims stay null, which marks an empty formation slot.
        for (int row = 0; row < MAX_ROW; row++)
        {
            for (int col = 0; col < MAX_COL; col++)
            {
                leftFormationGrid[row, col] = null;
                rightFormationGrid[row, col] = null;
            }
        }

        // The player side goes first, so its ships take charIds 0 to playerCount-1. For example,
        // with 3 player and 2 enemy ships, the enemies get charIds 3 and 4.
        InitFormation(teamFleet, true);
        InitFormation(enemyFleet, false);
    }

    /// <summary>
    /// Each table is cached only while its field is still null, so later calls do not pick up
    /// changes to GameState.configs.
    /// </summary>
    public static void Init()
    {
        if (configShip == null) configShip = GameState.configs["Ship"] as Hashtable;
        if (confWeapon == null) confWeapon = GameState.configs["Weapon"] as Hashtable;
        if (confArmor == null) confArmor = GameState.configs["Armor"] as Hashtable;
        if (confShield == null) confShield = GameState.configs["Shield"] as Hashtable;
        if (confEngine == null) confEngine = GameState.configs["Engine"] as Hashtable;
        if (confCrew == null) confCrew = GameState.configs["Crew"] as Hashtable;
        if (confItemSkill == null) confItemSkill = GameState.configs["ItemSkill"] as Hashtable;

    }

    /// <summary>
    /// Builds one ShipCombat per JSON entry for the chosen side. Each is stored in that side's
    /// list, its formation grid and the shared chars array. charType is "player" or "ai".
    /// </summary>
    private static void InitFormation(JSONNode data, bool isPlayer)
    {
        JSONNode fleetData = null;

        int row;
        int col;

        ShipCombat[] charList;
        ShipCombat[,] formationGrid;

        string type = "";

        if (isPlayer)
        {
            charList = leftChars;
            formationGrid = leftFormationGrid;
            type = "player";
        }
        else
        {
            charList = rightChars;
            formationGrid = rightFormationGrid;
            type = "ai";
        }

        for (int i = 0; i < data.Count; i++)
        {
            fleetData = data[i];

            // A missing Row or Col defaults to 0. If two ships share a cell, the later one
            // overwrites it in the grid but both stay in charList and chars.
            row = fleetData["Row"] == null ? 0 : fleetData["Row"].AsInt;
            col = fleetData["Col"] == null ? 0 : fleetData["Col"].AsInt;

            ShipCombat sc = new ShipCombat();
            charList[i] = sc;

            sc.id = (long)fleetData["PlayerShipId"].AsLong;
            sc.ship = configShip[fleetData["ShipId"].AsInt] as Ship;
            sc.shipclass = sc.ship.shipClass;
            sc.charType = type;

            sc.level = fleetData["Level"].AsInt;
            sc.xp = fleetData["Xp"].AsInt;

            if (fleetData["SkinId"] != null)
            {
                sc.skinId = fleetData["SkinId"].AsInt;
                if (sc.ship != null && sc.skinId > 0 && sc.ship.skinList.ContainsKey(sc.skinId))
                {
                    sc.skin = sc.ship.skinList[sc.skinId];
                }

            }

            sc.row = row;
            sc.col = col;
            sc.charId = charIndex;

            // An ultimate is attached only when skillUlti is positive, the special exists and its
            // effects contain key 1. Only the first effect in that list is used. The ship prefab
            // is wrapped in an Item so the effect has an icon to show.
            if (sc.ship.skillUlti > 0)
            {
                if (sc.ship.special != null)
                {
                    if (sc.ship.special.effects.ContainsKey(1))
                    {
                        CombatEffect ce = new CombatEffect();
                        ce.init(sc.ship.special.effects[1][0]);
                        ce.skill = sc.ship.special;

                        Item item = new Item();
                        item.iconNameThumb = sc.ship.shipPrefab;
                        item.textureType = Utils.TextureType.Ship;
                        ce.item = item;
                        sc.ulti = ce;
                    }
                }
            }

            if (fleetData["Parts"] != null)
            {
                JSONArray jsonParts = fleetData["Parts"] as JSONArray;
                if (jsonParts != null)
                {
                    SetParts(jsonParts, sc);
                }
            }

            // Update formation
            formationGrid[sc.row, sc.col] = sc;

			chars[charIndex] = sc;

            charIndex++;
        }
    }

    /// <summary>
    /// Routes each part by ItemType. Type 1 weapons go into shipWeapons and also get a ShipEquip.
    /// Armor (2), shield (3) and engine (4) each fill a single slot, so a later part of the same
    /// type replaces an earlier one. Crew (5) are appended to shipCrews. Any other type is parsed
    /// and then dropped.
    /// </summary>
    public static void SetParts(JSONArray partsData, ShipCombat sc)
    {
        foreach(JSONNode o in partsData)
        {
            int itemType = o["ItemType"].AsInt;
            int rarity = o["ItemRarity"].AsInt;
            int itemOrder = o["ItemOrder"].AsInt;

			PlayerInventory pio = new PlayerInventory();
			
			pio.initInventory(o);
				
            switch (itemType)
            {
                case 1:

				sc.shipWeapons.Add(pio);

				Weapon weapon = pio.item as Weapon;

                // Each weapon's damage is computed once here from the inventory level and rarity
                // and stored in damageFinal, which the damage-summing helpers read later. Cooldown
                // starts at 0.
                ShipEquip se = new ShipEquip();
                se.itemOrder = itemOrder;
                se.turnsRequiredForCooldown = 0;
                se.rarity = rarity;
                se.level = pio.level;
                se.damageFinal = weapon.Damage(pio.level, pio.rarity);
                se.weapon = weapon;

                se.AddEffects(pio);

                sc.shipEquips.Add(se);
				break;
			case 2:
				sc.shipArmor = pio;
				sc.AddEffects(pio);
				break;
			case 3:
				sc.shipShield = pio;
				sc.AddEffects(pio);
                break;
			case 4:
				sc.shipEngine = pio;
				sc.AddEffects(pio);
				break;
			case 5:
				pio.itemOrder =  itemOrder;
				sc.shipCrews.Add(pio);
				sc.AddEffects(pio);
                // The crew at ItemOrder 1 becomes mainCrew; other orders are only added to the
                // list.
                if (itemOrder == 1)
                {
                    sc.mainCrew = pio.item as Crew;
                }
                break;
			}
        }
    }
}    
