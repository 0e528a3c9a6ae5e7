using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// The login step (scene "login"): signs in as this device, stores the session, the player and
/// the game's configs in GameState, then opens the main menu. When the server can't be reached
/// the error is shown and the game goes no further.
/// </summary>
public class LoginController : MonoBehaviour
{
	const string LOGIN_PATH = "player/login";
	const string CONFIG_PATH = "config/all";

	JSONNode playerNode;
	float clockTime;
	bool keepTime;

	void Start()
	{
		Login();
	}

	public void Login()
	{
		GameState.deviceId = SystemInfo.deviceUniqueIdentifier;
		WWWForm form = new WWWForm();
		form.AddField("platform", Constants.PLATFORM_DEVICE);
		form.AddField("deviceId", GameState.deviceId);
		BgServer.CreatePost(LOGIN_PATH, form, null, true).Subscribe(LoginResult, ex => BgServer.ErrorResponse(ex, "Error Logging In", true));
	}

	void LoginResult(string reply)
	{
		JSONNode res = BgServer.HasError(reply);
		if (res == null) {
			return;
		}
		GameState.token = res["Token"].Value;
		GameState.serverTime = DateTime.ParseExact(res["ServerTime"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		GameState.serverTimeStamp = res["ServerTimeStamp"].AsDouble;
		clockTime = Time.realtimeSinceStartup;
		// The player links its items, ships and stages to the configs, so it is read after them.
		playerNode = res["Player"];

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		BgServer.CreatePost(CONFIG_PATH, form, null, true).Subscribe(ConfigResult, ex => BgServer.ErrorResponse(ex, "Error Loading Game Data", true));
	}

	void ConfigResult(string reply)
	{
		JSONNode res = BgServer.HasError(reply);
		if (res == null) {
			return;
		}
		LoadConfigs(res["Configs"]);
		GameState.me = new Player();
		GameState.me.init(playerNode);
		GameState.SetEnergyRegenRate();
		Regenerate();
		// The login step stays through every scene, moving the server clock and the fuel on.
		keepTime = true;
		DontDestroyOnLoad(gameObject);
		CombatState.Init();
		CombatState.InitPvpList2(playerNode["Matchups"] as JSONArray);
		Debug.Log("Logged in as " + GameState.me.name + " (player " + GameState.me.id + "), " + GameState.configs.Count + " kinds of game data loaded");
		GameState.state = "main_menu";
		// A battle left unfinished when the game closed is fought on.
		if (CombatBackup.HasBackup()) {
			CombatBackup.LoadBackup();
			return;
		}
		// A new player, at the first tutorial step, watches the prologue, which leads on to the
		// first battle; everyone else goes to the main menu.
		SceneLoaderController.CallSceneLoader(GameState.me.tutorial == 1 ? "prologue" : "main_menu", "Login");
	}

	// Real time, so a faster or paused battle (Time.timeScale) doesn't change the clock.
	void Update()
	{
		int seconds = Mathf.FloorToInt(Time.realtimeSinceStartup - clockTime);
		if (!keepTime || seconds < 1) {
			return;
		}
		clockTime += seconds;
		GameState.serverTime = GameState.serverTime.AddSeconds(seconds);
		GameState.serverTimeStamp += seconds;
		Regenerate();
		if (CombinedExploreController.current != null) {
			CombinedExploreController.current.UpdateFuelPanels();
		}
		if (MainMenuController.current != null) {
			MainMenuController.current.UpdateEnergyBar();
			MainMenuController.current.UpdateEnergyBarPvp();
		}
	}

	static void Regenerate()
	{
		Player me = GameState.me;
		me.AddExploreEnergy(Regenerated(me.energy, me.maxEnergy, ref me.regenStarted, GameState.fuelRegenRate, ref GameState.energyCountdown));
		me.AddPVPEnergy(Regenerated(me.energyPvp, me.maxEnergyPvp, ref me.regenStartedPvp, GameState.energyRegenRate, ref GameState.energyCountdownPvp));
	}

	// One unit a rate's seconds since regenStarted, which moves on by the units, up to max; the
	// countdown is the seconds to the next unit.
	static int Regenerated(int fuel, int max, ref long regenStarted, int rate, ref double countdown)
	{
		if (regenStarted <= 0 || fuel >= max) {
			return 0;
		}
		int units = (int)Math.Max(0, Math.Min(max - fuel, Math.Floor((GameState.serverTimeStamp - regenStarted) / rate)));
		regenStarted += (long)units * rate;
		countdown = regenStarted + rate - GameState.serverTimeStamp;
		return units;
	}

	public static void LoadConfigs(JSONNode configs)
	{
		Hashtable skills = Load(configs, "ItemSkill", n => {
			Skill x = new Skill();
			x.init(n);
			for (int i = 0; i < n["Effects"].Count; i++) {
				SkillEffect effect = new SkillEffect();
				effect.init(n["Effects"][i]);
				if (!x.effects.ContainsKey(effect.level)) {
					x.effects[effect.level] = new List<SkillEffect>();
				}
				x.effects[effect.level].Add(effect);
			}
			return new DictionaryEntry(x.id, x);
		});
		Load(configs, "Weapon", n => { Weapon x = new Weapon(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Armor", n => { Armor x = new Armor(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Shield", n => { Shield x = new Shield(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Engine", n => { Engine x = new Engine(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Crew", n => { Crew x = new Crew(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Gacha", n => { Gacha x = new Gacha(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Item", n => { Item x = new Item(); x.init(n); return WithSkills(x, skills); });
		Load(configs, "Ship", n => {
			Ship x = new Ship();
			x.init(n);
			if (x.skillUlti > 0) {
				x.special = skills[x.skillUlti] as Skill;
			}
			return new DictionaryEntry(x.id, x);
		});
		Load(configs, "Area", n => { Area x = new Area(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "StageNode", n => { StageNode x = new StageNode(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "Stage", n => { Stage x = new Stage(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "ResourceNode", n => { ResourceNode x = new ResourceNode(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "DailyLoginReward", n => { DailyLoginReward x = new DailyLoginReward(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "Achievement", n => { Achievement x = new Achievement(); x.init(n); return new DictionaryEntry(x.id, x); });
		Load(configs, "AchievementRequirement", n => { AchievementRequirement x = new AchievementRequirement(); x.init(n); return new DictionaryEntry(x.id, x); });
		// The enemy fleets, each given to the stages fought against it.
		Hashtable fleets = Load(configs, "Fleet", n => { PlayerFleet x = new PlayerFleet(); x.init(n); return new DictionaryEntry(x.id, x); });
		foreach (Stage stage in ((Hashtable)GameState.configs["Stage"]).Values) {
			stage.fleet = fleets[stage.fleetId] as PlayerFleet;
		}
	}

	static DictionaryEntry WithSkills(Item item, Hashtable skills)
	{
		foreach (int skillId in item.skillIds) {
			if (skills[skillId] is Skill skill) {
				item.skills.Add(skill);
			}
		}
		return new DictionaryEntry(item.id, item);
	}

	static Hashtable Load(JSONNode configs, string kind, Func<JSONNode, DictionaryEntry> build)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i < configs[kind].Count; i++) {
			DictionaryEntry entry = build(configs[kind][i]);
			table[entry.Key] = entry.Value;
		}
		GameState.configs[kind] = table;
		GameState.configloaded[kind] = true;
		return table;
	}
}
