using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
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

	/// <summary>A fleet entry of the start reply: the ship and the parts it carries in the player's inventory.</summary>
	static JsonObject FleetEntry(JsonObject player, long playerShipId, int row, int col)
	{
		JsonObject ship = (JsonObject)player["Ships"].AsArray().First(s => (long)s["Id"] == playerShipId).DeepClone();
		JsonArray parts = new JsonArray(player["Inventory"].AsArray().Where(i => (long)i["ShipId"] == playerShipId && (int)i["Status"] == 2).Select(i => i.DeepClone()).ToArray());
		return new JsonObject { ["PlayerShipId"] = playerShipId, ["ShipId"] = (int)ship["ShipId"], ["Level"] = (int)ship["Level"], ["Xp"] = 0, ["SkinId"] = 0, ["Row"] = row, ["Col"] = col, ["Parts"] = parts };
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
		Assert.Equal(50, GameState.me.xp);
		Assert.Equal(50, saved["Xp"].GetValue<int>());
		Assert.True(GameState.me.credits > credits);
		Assert.Equal(GameState.me.credits, saved["Credits"].GetValue<int>());
		Assert.Equal(1, saved["Stages"][0]["Status"].GetValue<int>());
		Assert.Equal(2, saved["Stages"][1]["StageId"].GetValue<int>());
		Assert.True(GameState.me.stages.ContainsKey(saved["Stages"][1]["Id"].GetValue<long>()));
		Assert.Equal(50, saved["Inventory"].AsArray().First(i => (long)i["Id"] == 6)["Xp"].GetValue<int>());
		Assert.Equal(9, saved["Inventory"].AsArray().Last()["ItemId"].GetValue<int>());
		Assert.Empty(saved["Battles"].AsObject());

		// Loot, summary, then back to the sortie map.
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelLoot.alpha);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelSummary.alpha);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Assert.Empty(EngineRuntime.Exceptions);
	}
}
