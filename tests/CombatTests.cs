using System;
using System.Collections.Generic;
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
		Play.Logged(log => {
			Assert.True(Play.Until(() => Combat2.current != null && Application.loadedLevelName == "combat2", 100));

			// The guided steps: each conversation ends with the next step (its last line, tapped
			// away), each highlighted button is tapped on the player's turn.
			string cooldown = null;
			foreach (string step in new[] { "CombatTutorial1", "CombatTutorial2", BUTTONS + "BasicAtkButton", "CombatTutorial3",
					BUTTONS + "DefendButton", BUTTONS + "DefendButton", "CombatTutorial5", BUTTONS + "SpecialButton", BUTTONS + "SpecialButton", "CombatTutorial6" }) {
				if (step.StartsWith("CombatTutorial")) {
					Assert.True(Frames(() => log.ToString().Contains("Conversation: " + step), 3000), "no " + step + "\n" + log);
					Combat2.current.updateTutorialProgress();
				} else {
					Assert.True(Frames(() => Clickable(step), 3000), "no " + step + "\n" + log);
					Assert.True(EngineRuntime.Click(step));
					// The special's first tap shows its full cooldown in the info panel.
					if (step.EndsWith("SpecialButton")) cooldown ??= GameObject.Find("CombatCanvas/ActionInfoPanel/Cooldown").GetComponent<Text>().text;
				}
			}
			Assert.True(Play.Until(() => fixture.Server.PlayerState(DEVICE)["Tutorial"].GetValue<int>() == 2));

			// At the ship's next turn, the special's cooldown overlay fills the share of that
			// cooldown that its label says is left.
			SkillBtnUnityUI ult = Combat2.current.ultiPanel.GetComponent<SkillBtnUnityUI>();
			Assert.True(Frames(() => {
				if (Clickable(BUTTONS + "BasicAtkButton") && string.IsNullOrEmpty(ult.cooldownLabel.text)) EngineRuntime.Click(BUTTONS + "BasicAtkButton");
				return !string.IsNullOrEmpty(ult.cooldownLabel.text);
			}, 3000), log.ToString());
			Assert.Equal(float.Parse(ult.cooldownLabel.text.TrimEnd('s')) / float.Parse(cooldown.TrimEnd('s')), ult.cooldownOverlay.fillAmount, 0.01);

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

	/// <summary>
	/// Opens the sortie map as the device's player and attacks a target from it as the player
	/// does: taps its marker, forms the fleet (the first ship alone, if asked), switches auto-combat
	/// on if asked and attacks; runs until combat2 is up.
	/// </summary>
	void Attack(string device, Func<CombinedExploreController, CombinedExploreMarker> target, bool alone, bool autoplay)
	{
		CombinedExploreController map = Play.OpenMap(fixture.Server.Url, device);
		if (autoplay) EngineRuntime.Click("SortieMapCanvas/AutoCombatToggle");
		target(map).OnClick();
		Assert.True(Play.Until(() => map.SortieMapGR.enabled));
		Assert.True(EngineRuntime.Click("SortieMapCanvas/TargetPanel/AttackButton"));
		if (alone) Assert.True(EngineRuntime.Click("SortieMapCanvas/FleetPanel/Panel/Ships/Ship2"));
		Assert.True(EngineRuntime.Click("SortieMapCanvas/FleetPanel/Panel/AttackButton"));
		Assert.True(Play.Until(() => Combat2.current != null && Application.loadedLevelName == "combat2"));
	}

	static long Number(JsonNode n)
	{
		return long.Parse(n.ToJsonString());
	}

	[Fact]
	public void ANewPlayerWatchesThePrologueWhichEndsInTheCombatTutorial()
	{
		// A server with the new player as shipped: at the first tutorial step.
		using GameServer.Server shipped = new GameServer.Server("http://127.0.0.1:" + ServerFixture.FreePort() + "/");
		shipped.Start();
		Play.Logged(log => {
			Play.StartAgainst(shipped.Url, "newcomer");
			Assert.True(Play.Until(() => Application.loadedLevelName == "prologue"));
			Assert.True(Frames(() => Play.Live<PrologueController>().noticeLabel.text.StartsWith("The discovery"), 100));
			Assert.True(Frames(() => Application.loadedLevelName == "combat2", 3000));
			Assert.True(Frames(() => log.ToString().Contains("Conversation: CombatTutorial1"), 1000));
			Assert.Empty(EngineRuntime.Exceptions);
		});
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
	public void ATurretTurnsTheShortWayPastZeroAndKeepsItsSpawnPoint()
	{
		GameObject turret = new GameObject("Turret"), spawn = new GameObject("Spawn");
		spawn.transform.SetParent(turret.transform);
		turret.transform.localEulerAngles = new Vector3(0f, 315f, 0f);
		ShipPrefabScript ship = new GameObject("Ship").AddComponent<ShipPrefabScript>();
		ship.EnergyTurrets = new[] { turret };
		ship.EnergyWeaponSpawnLocation = new[] { spawn };
		// From diagonal left (315) to diagonal right (45) is a turn of 90 degrees.
		Assert.True(ship.AnimateTurrets(ShipPrefabScript.TurretType.EnergyTurret, new Vector3(0f, 45f, 0f)));
		Assert.Single(ship.GetValidWeaponSpawnLocation(Weapon.DamageType.Energy, new Vector3(0f, 45f, 0f)));
	}

	[Fact]
	public void AnAppliedEffectHitsAtOnceThenEachTurnForItsDurationAndWaitsOutItsCooldown()
	{
		CombatSkill.resetSession();
		SkillEffect burn = new SkillEffect { action = (int)SkillEffect.Action.Apply, target = (int)SkillEffect.Target.Default, actionTarget = "hp",
			effectValueBase = 50f, effectValue = 50f, duration = 2, cooldown = 3, chance = 1f };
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

		// A repair of the weakest ally, with every ally destroyed, finds no one to repair.
		SkillEffect repair = new SkillEffect { action = (int)SkillEffect.Action.Heal, target = (int)SkillEffect.Target.AllyHpLowest, actionTarget = "hp",
			effectValue = 100f, chance = 1f };
		CombatEffect repairEffect = new CombatEffect();
		repairEffect.init(repair);
		attacker.hp = 0f;
		CombatSkill.PerformSkill(new Svelto.Tasks.SerialTaskCollection(), repairEffect, attacker, defender, team, enemies);
		Assert.Equal(0f, attacker.hp);
	}

	[Fact]
	public void ThePlayerFightsARoundByHandChoosingWeaponsTargetAndDefence()
	{
		Attack("combat-hand", map => map.bountyMarkers[2], true, false);
		ShipCombat ship = CombatState.leftChars[0];
		Play.Logged(log => {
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
			Assert.True(EngineRuntime.Click(BUTTONS + "DefendButton"));
			Assert.True(EngineRuntime.Click(BUTTONS + "DefendButton"));
			Assert.Equal((int)CombatUtil.QueuedActionType.Defend, ship.currentQueuedActionType);
			Assert.Equal(0.2f, ship.defendEvasionBonus);
			Assert.False(Combat2.current.actionPanel.gameObject.activeSelf);

			// With the first weapon off as well, the attack fires nothing and the battle goes on.
			Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000), log.ToString());
			Assert.True(EngineRuntime.Click(BUTTONS + "WeaponButton1"));
			Assert.DoesNotContain(ship.shipEquips, e => e.isSelectedForActivation);
			Assert.True(EngineRuntime.Click(BUTTONS + "BasicAtkButton"));
			Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000), log.ToString());
			Assert.Empty(EngineRuntime.Exceptions);
		});
	}

	const string OPTIONS = "CombatCanvas/OptionsPanel/";

	[Fact]
	public void TheCombatOptionsSetSpeedAutoplayCutscenesAndActionTimerAndPauseTheBattleWhileAsking()
	{
		Attack("combat-options", map => map.npcMarkers[0], true, false);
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
		Attack("combat-escape", map => map.npcMarkers[0], true, false);
		JsonObject player = fixture.Server.PlayerState("combat-escape");
		Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000));

		Assert.True(EngineRuntime.Click(OPTIONS + "QuitButton"));
		Assert.True(MessageControllerNew.isActive);
		Assert.Equal("ESCAPE_COMBAT", MessageControllerNew.thisInstance.label.text);
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Assert.Equal(1f, Time.timeScale);
		// The battle left unfinished is forgotten on the device, and the server gave nothing for it.
		Assert.Equal(string.Empty, PlayerPrefs.GetString("CombatBackupFleetData", null));
		JsonObject saved = fixture.Server.PlayerState("combat-escape");
		Assert.Equal(Number(player["Xp"]), Number(saved["Xp"]));
		Assert.Equal(Number(player["Stages"][0]["Attempt"]), Number(saved["Stages"][0]["Attempt"]));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void ABattleWhoseResultTheServerRefusesOrCannotTakeGoesBackToTheMap()
	{
		// An autoplayed battle ends; its result goes with a key the server doesn't know, or to no
		// server at all, and the offered retry is declined.
		foreach (bool unreachable in new[] { false, true }) {
			Attack("combat-end-" + unreachable, map => map.npcMarkers[0], true, true);
			if (unreachable) Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1/");
			else CombatState.key = "unknown";
			Assert.True(Play.Until(() => MessageControllerNew.isActive, 20000));
			if (unreachable) MessageControllerNew.thisInstance.CancelButtonClick();
			Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		}
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TappingAShipShowsTheSkillEffectsOnItUntilClosed()
	{
		Attack("combat-effects", map => map.npcMarkers[0], true, false);
		Assert.True(Frames(() => Clickable(BUTTONS + "BasicAtkButton"), 3000));
		ShipCombat ship = CombatState.leftChars[0], enemy = CombatState.rightChars[0];
		GameObject panel = Combat2.current.SkillEffectPanel;
		Text text = Combat2.current.SkillEffectText;

		// The player's ship carries its crew's skill; tapping it lists it instead of targeting it.
		Combat2.current.OnGridSelect(GameObject.Find("LeftFormation/Slot" + ship.row + ship.col));
		Assert.True(panel.activeSelf);
		Assert.StartsWith("Critical hits deal +", text.text);
		Assert.True(EngineRuntime.Click("CombatCanvas/SkillEffectPanel/CloseButton"));
		Assert.False(panel.activeSelf);

		// The enemy, already the target, has none.
		Combat2.current.OnGridSelect(GameObject.Find("RightFormation/Slot" + enemy.row + enemy.col));
		Assert.True(panel.activeSelf);
		Assert.Equal("No Skill Effects.", text.text);
		Assert.True(EngineRuntime.Click("CombatCanvas/SkillEffectPanel/CloseButton"));
		Assert.False(panel.activeSelf);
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
