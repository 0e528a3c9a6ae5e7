using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : IClassFixture<ServerFixture>
{
	const string DEVICE = "test-device";
	readonly ServerFixture fixture;

	public CombatTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	void ReachMainMenu()
	{
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Play.Frames(2);
	}

	/// <summary>Runs the action, collecting what the game prints.</summary>
	static void Logged(Action<StringWriter> action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			action(log);
		} finally {
			Console.SetOut(console);
		}
	}

	/// <summary>Runs frames (no server request pending) until the condition holds.</summary>
	static bool Frames(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); i++) EngineRuntime.Frame();
		return condition();
	}

	static bool Clickable(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null && go.GetComponent<UnityEngine.UI.Button>().interactable;
	}

	const string BUTTONS = "CombatCanvas/ActionPanel/";

	[Fact]
	public void TheCombatTutorialRunsToItsEndAndSavesTheTutorialStep()
	{
		ReachMainMenu();
		GameState.me.tutorial = 1;
		TutorialController.StartCombatTutorial();
		Logged(log => {
			Assert.True(Play.Until(() => Combat2.current != null && Application.loadedLevelName == "combat2", 100));

			// The guided steps: each conversation ends with the next step (its last line, tapped
			// away), each highlighted button is tapped on the player's turn.
			foreach (string step in new[] { "CombatTutorial1", "CombatTutorial2", BUTTONS + "BasicAtkButton", "CombatTutorial3",
					BUTTONS + "DefendButton", BUTTONS + "DefendButton", "CombatTutorial5", BUTTONS + "SpecialButton", BUTTONS + "SpecialButton", "CombatTutorial6" }) {
				if (step.StartsWith("CombatTutorial")) {
					Assert.True(Frames(() => log.ToString().Contains("Conversation: " + step), 3000), "no " + step + "\n" + log);
					Combat2.current.updateTutorialProgress();
				} else {
					Assert.True(Frames(() => Clickable(step), 3000), "no " + step + "\n" + log);
					Assert.True(EngineRuntime.Click(step));
				}
			}
			Assert.True(Play.Until(() => fixture.Server.PlayerState(DEVICE)["Tutorial"].GetValue<int>() == 2));

			// The options are hidden in the tutorial: the player attacks on each of the team's turns.
			Assert.True(Frames(() => {
				if (Clickable(BUTTONS + "BasicAtkButton")) EngineRuntime.Click(BUTTONS + "BasicAtkButton");
				return GameObject.Find("CombatCanvas/EndPanel") != null;
			}, 20000), log.ToString());
			Assert.True(CombatState.rightChars.All(c => c.hp <= 0) || CombatState.leftChars.All(c => c.hp <= 0));
			Assert.Contains("Conversation: CombatTutorial7", log.ToString());
			EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
			EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
			Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
			Assert.Equal(2, GameState.me.tutorial);
			Assert.Empty(EngineRuntime.Exceptions);
		});
	}

	[Fact]
	public void TheSecondCombatTutorialIsFoughtWithThePlayersFleetAndMovesTheTutorialOn()
	{
		ReachMainMenu();
		GameState.me.tutorial = 6;
		Logged(log => {
			TutorialController.StartCombatTutorial2("[{\"PlayerShipId\":1,\"Row\":0,\"Col\":1},{\"PlayerShipId\":2,\"Row\":1,\"Col\":0}]");
			Assert.True(Frames(() => Combat2.current != null && Application.loadedLevelName == "combat2", 100));
			Assert.Equal(2, CombatState.leftChars.Length);
			Assert.Equal(2, CombatState.leftChars[0].shipEquips.Count);
			Assert.NotNull(CombatState.leftChars[0].shipShield);
			Assert.True(Frames(() => log.ToString().Contains("Conversation: CombatTutorial8"), 3000));
			Assert.True(Frames(() => {
				if (Clickable(BUTTONS + "BasicAtkButton")) EngineRuntime.Click(BUTTONS + "BasicAtkButton");
				return Combat2.current.GetState() == "end_display";
			}, 20000));
			Assert.True(Play.Until(() => fixture.Server.PlayerState(DEVICE)["Tutorial"].GetValue<int>() == 7));
			EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
			EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
			Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
			Assert.Empty(EngineRuntime.Exceptions);
		});
	}

	/// <summary>A fleet entry of the start reply: the ship and the parts it carries in the player's inventory.</summary>
	static JsonObject FleetEntry(JsonObject player, long playerShipId, int row, int col)
	{
		JsonObject ship = (JsonObject)player["Ships"].AsArray().First(s => Number(s["Id"]) == playerShipId).DeepClone();
		JsonArray parts = new JsonArray(player["Inventory"].AsArray().Where(i => Number(i["ShipId"]) == playerShipId && Number(i["Status"]) == 2).Select(i => i.DeepClone()).ToArray());
		return new JsonObject { ["PlayerShipId"] = playerShipId, ["ShipId"] = ship["ShipId"].DeepClone(), ["Level"] = ship["Level"].DeepClone(), ["Xp"] = 0, ["SkinId"] = 0, ["Row"] = row, ["Col"] = col, ["Parts"] = parts };
	}

	static long Number(JsonNode n)
	{
		return long.Parse(n.ToJsonString());
	}

	[Fact]
	public void AnExploreBattleEndsOnTheServerAndShowsItsRewards()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		// The start (explore/start_str) replies with the key and both fleets, and keeps the battle.
		string key = "explore_" + Guid.NewGuid().ToString("N");
		JsonArray team = new JsonArray(FleetEntry(player, 1, 0, 1), FleetEntry(player, 2, 1, 1));
		JsonArray enemy = new JsonArray(new JsonObject { ["PlayerShipId"] = 0, ["ShipId"] = 9, ["Level"] = 1, ["Xp"] = 0, ["Row"] = 0, ["Col"] = 1,
			["Parts"] = new JsonArray(new JsonObject { ["ItemId"] = 1, ["ItemType"] = 1, ["ItemRarity"] = 1, ["ItemOrder"] = 1, ["Level"] = 1 }) });
		fixture.Server.AddBattle(DEVICE, key, new JsonObject { ["Type"] = "explore", ["StageId"] = 1, ["PlayerStageId"] = 1,
			["Team"] = team.DeepClone(), ["Enemy"] = enemy.DeepClone(), ["Loot"] = new JsonObject { ["ItemId"] = 9, ["ItemType"] = 2, ["ItemRarity"] = 2 } });
		JsonObject reply = new JsonObject { ["Key"] = key, ["RegenStarted"] = 0, ["Team"] = team, ["Enemy"] = enemy };
		int credits = GameState.me.credits;
		int xp = GameState.me.xp;
		int crewXp = (int)Number(player["Inventory"].AsArray().First(i => Number(i["Id"]) == 6)["Xp"]);

		// What CombinedExploreController.ResExplore does with the reply; the player has autoplay on.
		PlayerPrefs.SetInt("autoplay", 1);
		CombatState.Init();
		CombatState.state = "explore";
		CombatState.selectedStage = GameState.me.stages[1];
		CombatState.InitCombat(SimpleJSON.JSON.Parse(reply.ToJsonString()));
		SceneLoaderController.CallSceneLoader("combat2", "CombinedExploreController", true);

		Assert.True(Frames(() => Combat2.current != null && Combat2.current.GetState() == "end", 20000));
		Assert.True(Play.Until(() => GameObject.Find("CombatCanvas/EndPanel") != null));
		Assert.True(CombatState.rightChars.All(c => c.hp <= 0));
		JsonObject saved = fixture.Server.PlayerState(DEVICE);
		Assert.Equal(xp + 50, GameState.me.xp);
		Assert.Equal(xp + 50, saved["Xp"].GetValue<int>());
		Assert.True(GameState.me.credits > credits);
		Assert.Equal(GameState.me.credits, saved["Credits"].GetValue<int>());
		Assert.Equal(1, saved["Stages"][0]["Status"].GetValue<int>());
		Assert.Equal(2, saved["Stages"][1]["StageId"].GetValue<int>());
		Assert.True(GameState.me.stages.ContainsKey(saved["Stages"][1]["Id"].GetValue<long>()));
		Assert.Equal(crewXp + 50, Number(saved["Inventory"].AsArray().First(i => Number(i["Id"]) == 6)["Xp"]));
		Assert.Equal(9, saved["Inventory"].AsArray().Last()["ItemId"].GetValue<int>());
		Assert.False(saved["Battles"].AsObject().ContainsKey(key));

		// Loot, summary, then back to the sortie map.
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelLoot.alpha);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelSummary.alpha);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void ANewPlayerWatchesThePrologueWhichEndsInTheCombatTutorial()
	{
		// A server with the new player as shipped: at the first tutorial step.
		using GameServer.Server shipped = new GameServer.Server("http://127.0.0.1:" + ServerFixture.FreePort() + "/");
		shipped.Start();
		Logged(log => {
			Play.StartAgainst(shipped.Url, "newcomer");
			Assert.True(Play.Until(() => Application.loadedLevelName == "prologue"));
			Assert.True(Frames(() => Play.Live<PrologueController>().noticeLabel.text.StartsWith("The discovery"), 100));
			Assert.True(Frames(() => Application.loadedLevelName == "combat2", 3000));
			Assert.True(Frames(() => log.ToString().Contains("Conversation: CombatTutorial1"), 1000));
			Assert.Empty(EngineRuntime.Exceptions);
		});
	}

	[Fact]
	public void ABountyBattleEndsOnTheServerWithItsPvpRewards()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		string key = "pvp_" + Guid.NewGuid().ToString("N");
		JsonArray team = new JsonArray(FleetEntry(player, 1, 0, 0), FleetEntry(player, 2, 0, 2));
		JsonArray enemy = new JsonArray(new JsonObject { ["PlayerShipId"] = 77, ["ShipId"] = 9, ["Level"] = 1, ["Xp"] = 0, ["Row"] = 1, ["Col"] = 1,
			["Parts"] = new JsonArray(new JsonObject { ["ItemId"] = 1, ["ItemType"] = 1, ["ItemRarity"] = 1, ["ItemOrder"] = 1, ["Level"] = 1 }) });
		fixture.Server.AddBattle(DEVICE, key, new JsonObject { ["Type"] = "pvp", ["MatchupKey"] = "b1", ["Team"] = team.DeepClone(), ["Enemy"] = enemy.DeepClone() });
		JsonObject reply = new JsonObject { ["Key"] = key, ["RegenStarted"] = 0, ["Team"] = team, ["Enemy"] = enemy };
		int mineral = GameState.me.mineral;
		int points = GameState.me.pvpPoint;
		int combatPoint = GameState.me.combatPoint;

		// What CombinedExploreController.ResPvpStart does with the reply; the player has autoplay on.
		PlayerPrefs.SetInt("autoplay", 1);
		CombatState.Init();
		CombatState.state = "pvp";
		CombatState.InitCombat(SimpleJSON.JSON.Parse(reply.ToJsonString()));
		SceneLoaderController.CallSceneLoader("combat2", "CombinedExploreController", true);

		Assert.True(Frames(() => Combat2.current != null && Combat2.current.GetState() == "end", 20000));
		Assert.True(Play.Until(() => GameObject.Find("CombatCanvas/EndPanel") != null));
		JsonObject saved = fixture.Server.PlayerState(DEVICE);
		Assert.Equal(mineral + 200, GameState.me.mineral);
		Assert.Equal(GameState.me.mineral, saved["Mineral"].GetValue<int>());
		Assert.Equal(points + 10, GameState.me.pvpPoint);
		Assert.Equal(points + 10, saved["PvpPoint"].GetValue<int>());
		Assert.Equal(combatPoint + 1, GameState.me.combatPoint);
		Assert.Null(CombatState.selectedMatchup);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AccuracyLosesTheRangePenaltyOfTheWeaponsTypeAndTheDefendersEvasion()
	{
		CombatSkill.resetMultiplier();
		CombatSkill.resetMultiplierWeapon();
		Weapon laser = new Weapon();
		laser.init(SimpleJSON.JSON.Parse("{\"Type\":1,\"DamageType\":2,\"Accuracy\":0.9}"));
		ShipCombat attacker = new ShipCombat { row = 1, accuracy = 0.05f, charType = "player" };
		ShipCombat defender = new ShipCombat { row = 1, evasion = 0.1f, charType = "ai" };
		Assert.Equal(0.9f + 0.05f - 0.1f - 0.1f, CombatUtil.CalculateAccuracy(laser.accuracy, attacker, defender, laser), 4);

		// A skill taking away the range penalty of energy weapons.
		CombatSkill.multiplier["RangePenaltyEnergy"] = 0f;
		Assert.Equal(0.9f + 0.05f - 0.1f, CombatUtil.CalculateAccuracy(laser.accuracy, attacker, defender, laser), 4);

		// Defending adds 20% evasion until the defender's next turn, which it then plays again.
		defender.currentQueuedActionType = (int)CombatUtil.QueuedActionType.Defend;
		defender.PerformDefendAction();
		Assert.Equal(0.9f + 0.05f - 0.1f - 0.2f, CombatUtil.CalculateAccuracy(laser.accuracy, attacker, defender, laser), 4);
		defender.ResetAction(true);
		Assert.Equal(0.9f + 0.05f - 0.1f, CombatUtil.CalculateAccuracy(laser.accuracy, attacker, defender, laser), 4);
		Assert.Equal((int)CombatUtil.QueuedActionType.ActionCooldown, defender.currentQueuedActionType);
	}

	[Fact]
	public void AnAppliedEffectHitsAtOnceThenEachTurnForItsDurationAndWaitsOutItsCooldown()
	{
		CombatSkill.resetSession();
		SkillEffect burn = new SkillEffect { action = (int)SkillEffect.Action.Apply, target = (int)SkillEffect.Target.Default, actionTarget = "hp",
			effectValue = 100f, duration = 2, cooldown = 3, chance = 1f };
		CombatEffect effect = new CombatEffect();
		effect.init(burn);
		ShipCombat attacker = new ShipCombat { hpMax = 1000f, hp = 1000f, charType = "player" };
		ShipCombat defender = new ShipCombat { hpMax = 1000f, hp = 1000f, charType = "ai" };
		attacker.effectOnAttackHit.Add(effect);
		List<CombatEffect> effects = attacker.effectOnAttackHit;
		ShipCombat[] team = { attacker }, enemies = { defender };

		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), effects, attacker, defender, team, enemies);
		Assert.Equal(900f, defender.hp);
		Assert.Single(defender.effectStartTurn);

		// The defender's turns: the burn hits at its start, and is gone after its two turns.
		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), defender.effectStartTurn, defender, null, enemies, team);
		Assert.Equal(800f, defender.hp);
		defender.UpdateCooldown();
		defender.UpdateCooldown();
		Assert.Empty(defender.effectStartTurn);

		// The attacker's skill waits three turns before it can fire again.
		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), effects, attacker, defender, team, enemies);
		Assert.Equal(800f, defender.hp);
		attacker.UpdateCooldown();
		attacker.UpdateCooldown();
		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), effects, attacker, defender, team, enemies);
		Assert.Equal(800f, defender.hp);
		attacker.UpdateCooldown();
		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), effects, attacker, defender, team, enemies);
		Assert.Equal(700f, defender.hp);
	}

	[Fact]
	public void ALostBattleGivesNoRewardAndItsKeyEndsOneBattleOnly()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		string key = "explore_" + Guid.NewGuid().ToString("N");
		fixture.Server.AddBattle(DEVICE, key, new JsonObject { ["Type"] = "explore", ["StageId"] = 1, ["PlayerStageId"] = 1,
			["Team"] = new JsonArray(FleetEntry(player, 1, 0, 1)), ["Enemy"] = new JsonArray() });
		WWWForm form = new WWWForm();
		form.AddField("combatDetails", "{\"1\":0}");
		form.AddField("key", key);
		form.AddField("isSpecial", "0");
		List<string> replies = new List<string>();
		for (int i = 0; i < 2; i++) {
			UniRx.ObservableExtensions.Subscribe(BgServer.CreatePost("explore/end2", form), replies.Add);
			Assert.True(Play.Until(() => replies.Count == i + 1));
		}

		SimpleJSON.JSONNode result = BgServer.HasError(replies[0]);
		Assert.False(result["IsWin"].AsBool);
		Assert.Equal(0, result["Rating"].AsInt);
		Assert.Equal(0, result["CreditsGain"].AsInt);
		Assert.Equal(0, result["NewStage"].Count);
		JsonObject saved = fixture.Server.PlayerState(DEVICE);
		Assert.Equal(Number(player["Credits"]), Number(saved["Credits"]));
		Assert.Equal(Number(player["Stages"][0]["Attempt"]) + 1, Number(saved["Stages"][0]["Attempt"]));
		Assert.Equal(Number(player["Stages"][0]["Status"]), Number(saved["Stages"][0]["Status"]));
		Assert.NotNull(BgServer.HasError(replies[1], false)["error"]);
	}

	/// <summary>
	/// Starts an explore battle as CombinedExploreController.ResExplore does with the start reply
	/// (the server keeps the battle, the backup is set), with the player's autoplay setting, and
	/// runs until combat2 is up. Returns the battle's key.
	/// </summary>
	string StartExploreBattle(JsonArray team, JsonArray enemy, bool autoplay)
	{
		string key = "explore_" + Guid.NewGuid().ToString("N");
		fixture.Server.AddBattle(DEVICE, key, new JsonObject { ["Type"] = "explore", ["StageId"] = 1, ["PlayerStageId"] = 1,
			["Team"] = team.DeepClone(), ["Enemy"] = enemy.DeepClone(), ["Loot"] = new JsonObject { ["ItemId"] = 9, ["ItemType"] = 2, ["ItemRarity"] = 2 } });
		string reply = new JsonObject { ["Key"] = key, ["RegenStarted"] = 0, ["Team"] = team, ["Enemy"] = enemy }.ToJsonString();
		PlayerPrefs.SetInt("autoplay", autoplay ? 1 : 0);
		CombatState.Init();
		CombatState.state = "explore";
		CombatState.selectedStage = GameState.me.stages[1];
		CombatBackup.SetBackup(reply, "explore", "combat2");
		CombatState.InitCombat(SimpleJSON.JSON.Parse(reply));
		SceneLoaderController.CallSceneLoader("combat2", "CombinedExploreController", true);
		Assert.True(Frames(() => Combat2.current != null && Application.loadedLevelName == "combat2", 100));
		return key;
	}

	static JsonObject Enemy(int row, int col)
	{
		return new JsonObject { ["PlayerShipId"] = 0, ["ShipId"] = 9, ["Level"] = 1, ["Xp"] = 0, ["Row"] = row, ["Col"] = col,
			["Parts"] = new JsonArray(new JsonObject { ["ItemId"] = 1, ["ItemType"] = 1, ["ItemRarity"] = 1, ["ItemOrder"] = 1, ["Level"] = 1 }) };
	}

	[Fact]
	public void ThePlayerFightsARoundByHandChoosingWeaponsTargetAndDefence()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		StartExploreBattle(new JsonArray(FleetEntry(player, 1, 0, 1)), new JsonArray(Enemy(0, 0), Enemy(0, 2)), false);
		ShipCombat ship = CombatState.leftChars[0];
		Logged(log => {
			// The ship's turn opens with a basic attack of all its weapons queued at the default target.
			Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000), log.ToString());
			Assert.Equal((int)CombatUtil.QueuedActionType.BasicAtk, ship.currentQueuedActionType);
			ShipCombat other = CombatState.rightChars.Single(e => e != ship.target);
			ShipCombat first = ship.target;

			// Tap the other enemy, leave the second weapon out, then tap the basic attack again to fire.
			Combat2.current.OnGridSelect(GameObject.Find("RightFormation/Slot" + other.row + other.col));
			Assert.Same(other, ship.target);
			Assert.True(EngineRuntime.Click(BUTTONS + "WeaponButton2"));
			Assert.False(ship.shipEquips[1].isSelectedForActivation);
			Assert.True(EngineRuntime.Click(BUTTONS + "BasicAtkButton"));
			float hp = other.hp;
			Assert.True(Frames(() => other.hp < hp, 3000), log.ToString());
			Assert.Equal(first.hpMax, first.hp);

			// One weapon fired: the shorter cooldown of a single weapon. The turn passes on: the
			// enemies act, then it's the ship's turn again, and now it defends (tap, tap to commit).
			Assert.Equal((int)CombatUtil.QueuedActionType.ActionCooldown, ship.currentQueuedActionType);
			Assert.Equal(CombatUtil.CalculateBasicAtkCooldown(1), ship.currentMaxAction);
			Assert.False(Combat2.current.actionPanel.gameObject.activeSelf);
			Assert.True(Frames(() => Clickable(BUTTONS + "DefendButton"), 3000), log.ToString());
			Assert.True(ship.shieldHp < ship.shieldHpMax);
			float shield = ship.shieldHp;
			Assert.True(EngineRuntime.Click(BUTTONS + "DefendButton"));
			Assert.True(EngineRuntime.Click(BUTTONS + "DefendButton"));
			Assert.Equal((int)CombatUtil.QueuedActionType.Defend, ship.currentQueuedActionType);
			Assert.Equal(0.2f, ship.defendEvasionBonus);
			Assert.True(ship.shieldHp > shield);
			Assert.False(Combat2.current.actionPanel.gameObject.activeSelf);
			Assert.Empty(EngineRuntime.Exceptions);
		});
	}

	const string OPTIONS = "CombatCanvas/OptionsPanel/";

	[Fact]
	public void TheCombatOptionsSetSpeedAutoplayCutscenesAndActionTimerAndPauseTheBattleWhileAsking()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		StartExploreBattle(new JsonArray(FleetEntry(player, 1, 0, 1)), new JsonArray(Enemy(0, 1)), false);
		ShipCombat ship = CombatState.leftChars[0];
		Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000));
		Text speed = GameObject.Find(OPTIONS + "SpeedButton/Text").GetComponent<Text>();

		// Speed x2; asking to quit pauses the battle, saying no resumes it at that speed.
		Assert.True(EngineRuntime.Click(OPTIONS + "SpeedButton"));
		Assert.Equal(("x2", 2f, 2f), (speed.text, Time.timeScale, PlayerPrefs.GetFloat("combat_speed")));
		Assert.True(EngineRuntime.Click(OPTIONS + "QuitButton"));
		Assert.True(MessageControllerNew.isActive);
		Assert.Equal(0f, Time.timeScale);
		MessageControllerNew.thisInstance.CancelButtonClick();
		Assert.Equal(2f, Time.timeScale);
		// x3, then back round to x1.
		Assert.True(EngineRuntime.Click(OPTIONS + "SpeedButton"));
		Assert.Equal(("x3", 3f), (speed.text, Time.timeScale));
		Assert.True(EngineRuntime.Click(OPTIONS + "SpeedButton"));
		Assert.Equal(("x1", 1f, 1f), (speed.text, Time.timeScale, PlayerPrefs.GetFloat("combat_speed")));

		// Reduced cutscenes; the action timers hidden over the ships.
		Assert.True(EngineRuntime.Click(OPTIONS + "CutsceneButton"));
		Assert.Equal(1, PlayerPrefs.GetInt("cutscene_settings", -1));
		Assert.Equal("OPTION_CUTSCENE_REDUCED", GameObject.Find(OPTIONS + "CutsceneButton/Text").GetComponent<Text>().text);
		Assert.True(EngineRuntime.Click(OPTIONS + "ActionTimerButton"));
		Assert.Equal(0, PlayerPrefs.GetInt("action_timer_settings", -1));
		Assert.False(ship.shipStatusScript.CountdownLabel.gameObject.activeSelf);

		// Autoplay on: the AI takes the waiting ship's turn, which fires without a tap; then off again.
		Assert.True(EngineRuntime.Click(OPTIONS + "AutoPlayButton"));
		Assert.Equal(1, PlayerPrefs.GetInt("autoplay", -1));
		Assert.False(Combat2.current.actionPanel.gameObject.activeSelf);
		Assert.True(Frames(() => ship.currentQueuedActionType == (int)CombatUtil.QueuedActionType.ActionCooldown, 3000));
		Assert.True(EngineRuntime.Click(OPTIONS + "AutoPlayButton"));
		Assert.Equal(0, PlayerPrefs.GetInt("autoplay", -1));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void EscapingABattleAsksFirstThenGoesBackToTheMapWithoutTellingTheServer()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		string key = StartExploreBattle(new JsonArray(FleetEntry(player, 1, 0, 1)), new JsonArray(Enemy(0, 1)), false);
		Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000));

		Assert.True(EngineRuntime.Click(OPTIONS + "QuitButton"));
		Assert.True(MessageControllerNew.isActive);
		Assert.Equal("ESCAPE_COMBAT", MessageControllerNew.thisInstance.label.text);
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Assert.Equal(1f, Time.timeScale);
		// The battle left unfinished is forgotten on the device, and the server still holds it unended.
		Assert.Equal(string.Empty, PlayerPrefs.GetString("CombatBackupFleetData", null));
		JsonObject saved = fixture.Server.PlayerState(DEVICE);
		Assert.True(saved["Battles"].AsObject().ContainsKey(key));
		Assert.Equal(Number(player["Stages"][0]["Attempt"]), Number(saved["Stages"][0]["Attempt"]));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TappingAShipShowsTheSkillEffectsOnItUntilClosed()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		StartExploreBattle(new JsonArray(FleetEntry(player, 1, 0, 1)), new JsonArray(Enemy(0, 1)), false);
		Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000));
		GameObject panel = Combat2.current.SkillEffectPanel;
		Text text = Combat2.current.SkillEffectText;

		// The player's ship carries its crew's skill; tapping it lists it instead of targeting it.
		Combat2.current.OnGridSelect(GameObject.Find("LeftFormation/Slot01"));
		Assert.True(panel.activeSelf);
		Assert.StartsWith("Critical hits deal +", text.text);
		Assert.True(EngineRuntime.Click("CombatCanvas/SkillEffectPanel/CloseButton"));
		Assert.False(panel.activeSelf);

		// The enemy, already the target, has none.
		Combat2.current.OnGridSelect(GameObject.Find("RightFormation/Slot01"));
		Assert.True(panel.activeSelf);
		Assert.Equal("No Skill Effects.", text.text);
		Assert.True(EngineRuntime.Click("CombatCanvas/SkillEffectPanel/CloseButton"));
		Assert.False(panel.activeSelf);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheResultIsSharedFromTheBattleSummary()
	{
		ReachMainMenu();
		JsonObject player = fixture.Server.PlayerState(DEVICE);
		StartExploreBattle(new JsonArray(FleetEntry(player, 1, 0, 1), FleetEntry(player, 2, 1, 1)), new JsonArray(Enemy(0, 1)), true);
		Assert.True(Frames(() => Combat2.current.GetState() == "end", 20000));
		Assert.True(Play.Until(() => GameObject.Find("CombatCanvas/EndPanel") != null));
		// The share button comes with the summary, after the loot.
		GameObject share = Combat2.current.cep.shareResultsButton.gameObject;
		Assert.False(share.activeSelf);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.True(share.activeSelf);
		Logged(log => {
			Assert.True(EngineRuntime.Click("CombatCanvas/EndPanel/ShareButton"));
			Assert.Contains("Share: \"Combat Result\" (Combat Result) asked", log.ToString());
		});
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AutoCombatIsSwitchedFromTheSortieMap()
	{
		ReachMainMenu();
		SceneLoaderController.CallSceneLoader("explore_combined", "OpenSceneButton", true);
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		CombinedExploreController map = CombinedExploreController.current;
		Assert.False(map.autoCombatToggle.isOn);
		EngineRuntime.Click("SortieMapCanvas/AutoCombatToggle");
		Assert.Equal(1, PlayerPrefs.GetInt("autoplay", -1));
		EngineRuntime.Click("SortieMapCanvas/AutoCombatToggle");
		Assert.Equal(0, PlayerPrefs.GetInt("autoplay", -1));
		Assert.Empty(EngineRuntime.Exceptions);
	}
}
