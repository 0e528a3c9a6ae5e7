/*
 * Drives the sortie map scene end to end against the test server fixture, checking both what the
 * client shows and what the server stored. Each test opens the map under its own device name
 * through Play.OpenMap, sometimes at a tutorial step. Select is the usual first move: it taps a
 * marker and blocks until the map takes touches again, so target, fleet and attack controls can
 * then be driven. Server-side checks read either the fixture's stored player state or a fresh
 * login. The login ends the game's session, so tests read it only after the client has finished
 * its own requests.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ExploreTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public ExploreTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	/// <summary>
	/// Passes the fixture's server address along. The tutorialStep default of 0 serves the ordinary
	/// tests, while the tutorial tests pass the step they start from (6, 7 or 10).
	/// </summary>
	CombinedExploreController OpenMap(string device, int tutorialStep = 0)
	{
		return Play.OpenMap(fixture.Server.Url, device, tutorialStep);
	}

	/// <summary>The player as the server keeps it, read through a new login (which ends the game's session).</summary>
	JsonNode ServerPlayer(string device)
	{
		// Logging in again ends the game's session, so tests call this only after the client's
		// last request. The player sits under the login reply's Player key.
		return fixture.Login(device)["Player"];
	}

	/// <summary>Taps a marker and waits for the flagship to reach it, when the map takes touches again.</summary>
	static void Select(CombinedExploreMarker marker)
	{
		marker.OnClick();
		// Waiting on the graphic raycaster's enabled flag tells the helper the flagship has
		// arrived. Panel buttons tapped before then would find the map not yet taking touches.
		Assert.True(Play.Until(() => CombinedExploreController.current.SortieMapGR.enabled));
	}

	[Fact]
	public void TheMapShowsStagesNodesBountyTargetsAndFuel()
	{
		CombinedExploreController map = OpenMap("explore-open");

		// The new player has cleared nothing: stage 1 is the furthest, in slot 0; the other slots are empty.
		Assert.True(map.npcMarkers[0].gameObject.activeSelf);
		Assert.Equal(1, map.npcMarkers[0].stage.id);
		Assert.Equal("First Contact", map.npcMarkers[0].nameText.text);
		// Skip(1) leaves every slot after the first, and each one must be inactive.
		Assert.All(map.npcMarkers.Skip(1), m => Assert.False(m.gameObject.activeSelf));

		// One campaign marker per node; node 1 holds the stage not yet cleared.
		StageNodeMarker[] nodes = map.stageNodesHolder.GetComponentsInChildren<StageNodeMarker>();
		// Five campaign markers are expected. A player who has cleared nothing has a stage on node
		// 1 and none on node 2.
		Assert.Equal(5, nodes.Length);
		Assert.Equal(1, nodes.Single(n => n.stageNode.id == 1).stage.id);
		Assert.Null(nodes.Single(n => n.stageNode.id == 2).stage);

		// The bounty targets from the login, and the fuel bars.
		Assert.Equal(new[] { "Vex Marrow", "Iris Kade", "Old Harlan" }, map.bountyMarkers.Select(m => m.nameText.text));
		Assert.Equal("< Red Comet >", map.bountyMarkers[0].guildNameText.text);
		// Full fuel of 120 out of 120 gives a fill of exactly 1. Bounty contracts are a separate
		// pool of 10 with their own label.
		Assert.Equal("120 / 120", map.fuelLabel.text);
		Assert.Equal(1f, map.progressFuelBar.fillAmount);
		Assert.Equal("10 / 10", map.bountyFuelLabel.text);
		Assert.Equal("Captain", map.nameLabel.text);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheFuelTimerCountsDownToTheNextUnit()
	{
		CombinedExploreController map = OpenMap("explore-regen");
		// As a battle's start leaves the fuel, 290 seconds into the regeneration.
		GameState.me.RemoveExploreEnergy(5);
		GameState.me.regenStarted = (long)GameState.serverTimeStamp - 290;
		// Frames run until the countdown reaches 00:05, and fuel still reads 115 at that point.
		// When the unit lands, fuel reads 116 and the countdown restarts at 05:00, which the next
		// asserts check in that order.
		Assert.True(Play.Until(() => map.fuelTimeLabel.text == "00:05"));
		Assert.Equal("115 / 120", map.fuelLabel.text);
		Assert.True(Play.Until(() => map.fuelLabel.text == "116 / 120"));
		Assert.Equal("05:00", map.fuelTimeLabel.text);
	}

	[Fact]
	public void RegenerationStopsAtTheMaximum()
	{
		CombinedExploreController map = OpenMap("explore-regen-full");
		GameState.me.RemoveExploreEnergy(2);
		// Worked case: 120 - 2 = 118, and three full regeneration periods would add 3 units for
		// 121. Fuel must stop at 120 and regenStarted return to 0, which the map shows as FULL.
		GameState.me.regenStarted = (long)GameState.serverTimeStamp - 3 * Constants.FUEL_REGEN;
		Assert.True(Play.Until(() => GameState.me.regenStarted == 0));
		Assert.Equal(120, GameState.me.energy);
		Assert.Equal("FULL", map.fuelTimeLabel.text);
	}

	[Fact]
	public void AStageIsFoughtWithTheFleetFormedForItAndEndsOnTheServerWithItsRewards()
	{
		CombinedExploreController map = OpenMap("explore-stage");
		// Client values are captured before the battle so rewards can be checked as differences.
		// The inventory entry at 6 is matched on the server by Id 6.
		int credits = GameState.me.credits;
		int xp = GameState.me.xp;
		int crewXp = GameState.me.inventory[6].xp;
		Select(map.npcMarkers[0]);
		Assert.Equal(1f, map.targetPanelCanvasGroup.alpha);
		// The action cost label reads 5, the fuel this stage's start takes. The sum 120 - 5 = 115
		// is checked on both sides once combat begins.
		Assert.Equal("5", map.markerActionCostLabel.text);

		Assert.True(EngineRuntime.Click("SortieMapCanvas/TargetPanel/AttackButton"));
		CombinedExploreFleetManagement fleet = CombinedExploreFleetManagement.current;
		Assert.True(fleet.IsActive());
		// Both ships start in the formation; the stage's one enemy stands at row 1, column 1.
		Assert.Equal(2, fleet.playerSlots.Count(s => s.ship != null));
		Assert.Equal(9, fleet.enemySlots[4].ship.ship.id);
		// The second ship is taken out of the formation before the attack.
		Assert.True(EngineRuntime.Click("SortieMapCanvas/FleetPanel/Panel/Ships/Ship2"));
		Assert.Equal(1, fleet.playerSlots.Count(s => s.ship != null));

		// A start the server refuses (here an expired session) leaves the Attack button usable.
		string token = GameState.token;
		// A bad token makes the server refuse the start. The real token must be restored before
		// the second click, or that click would be refused too. The button staying interactable is
		// what allows the retry.
		GameState.token = "expired";
		Assert.True(EngineRuntime.Click("SortieMapCanvas/FleetPanel/Panel/AttackButton"));
		Assert.True(Play.Until(() => MessageControllerNew.thisInstance.label.text.Contains("session has expired")));
		Assert.True(fleet.btnAttack.interactable);
		GameState.token = token;
		MessageControllerNew.Hide();
		Assert.True(EngineRuntime.Click("SortieMapCanvas/FleetPanel/Panel/AttackButton"));
		Assert.True(Play.Until(() => Application.loadedLevelName == "combat2"));
		Assert.Equal("explore", CombatState.state);
		Assert.StartsWith("exp_", CombatState.key);
		Assert.Equal(new long[] { 1 }, CombatState.leftChars.Select(c => c.id));
		Assert.Equal(2, CombatState.leftChars[0].shipWeapons.Count);
		Assert.Equal(9, CombatState.rightChars.Single().ship.id);
		Assert.Equal(115, GameState.me.energy);
		// The saved fleet holds only ship 1 at row 0, column 0, since ship 2 was taken out.
		// Attempt still reads 0 on the server while the battle runs.
		Assert.Equal("[{\"PlayerShipId\":1,\"Row\":0,\"Col\":0}]", PlayerPrefs.GetString("explore_fleet", ""));
		JsonObject player = fixture.Server.PlayerState("explore-stage");
		Assert.Equal(115, (int)player["Energy"]);
		Assert.Equal(0, (int)player["Stages"][0]["Attempt"]);

		// Won on autoplay, the stage gives its rewards, on the server too, and opens the next stage.
		Combat2.current.ToggleAutoPlay();
		// Autoplay lets the AI fight until the end panel appears, under a longer limit of 20000.
		Assert.True(Play.Until(() => GameObject.Find("CombatCanvas/EndPanel") != null, 20000));
		Assert.True(CombatState.rightChars.All(c => c.hp <= 0));
		player = fixture.Server.PlayerState("explore-stage");
		// Stage XP and the crew's XP both rise by 50. Credits only need to have risen on the
		// client, but they must then match the server exactly.
		Assert.Equal(xp + 50, GameState.me.xp);
		Assert.Equal(xp + 50, (int)player["Xp"]);
		Assert.True(GameState.me.credits > credits);
		Assert.Equal(GameState.me.credits, (int)player["Credits"]);
		// Stage entry 0 now has Status 1 and Attempt 1. A second entry for stage 2 appears, and
		// the client also holds its server Id in its stages map.
		Assert.Equal(1, (int)player["Stages"][0]["Status"]);
		Assert.Equal(1, (int)player["Stages"][0]["Attempt"]);
		Assert.Equal(2, (int)player["Stages"][1]["StageId"]);
		Assert.True(GameState.me.stages.ContainsKey((long)player["Stages"][1]["Id"]));
		Assert.Equal(crewXp + 50, (int)player["Inventory"].AsArray().First(i => (long)i["Id"] == 6)["Xp"]);

		// The loot (a Pulse Laser), the summary with the share button, then back to the sortie map.
		GameObject share = Combat2.current.cep.shareResultsButton.gameObject;
		// The share button stays hidden until the summary page. Each NextButton tap moves on one
		// page: loot, then summary, then back to the map.
		Assert.False(share.activeSelf);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelLoot.alpha);
		Assert.Equal("Pulse Laser", Combat2.current.cep.lootPanel.lootName.text);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.Equal(1f, Combat2.current.cep.panelSummary.alpha);
		Assert.True(share.activeSelf);
		// Play.Output captures the text printed during the click, and the check reads the share
		// request's title from it.
		string printed = Play.Output(() => Assert.True(EngineRuntime.Click("CombatCanvas/EndPanel/ShareButton")));
		Assert.Contains("Share: \"Combat Result\" (Combat Result) asked", printed);
		EngineRuntime.Click("CombatCanvas/EndPanel/NextButton");
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void ABattleLeftWhenTheGameClosedIsFoughtOnAtTheNextStart()
	{
		// GetTempFileName creates the file, so it is deleted at once and the game starts with no
		// stored preferences at that path. Both starts get the same path so the second reads what
		// the first saved.
		string prefs = System.IO.Path.GetTempFileName();
		System.IO.File.Delete(prefs);
		Play.StartAgainst(fixture.Server.Url, "explore-restart", prefs);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		SceneLoaderController.CallSceneLoader("explore_combined", "OpenSceneButton", true);
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Play.Frames(3);
		CombinedExploreController map = CombinedExploreController.current;
		Select(map.npcMarkers[0]);
		map.ShowFleetManage();
		map.ConfirmAttack();
		Assert.True(Play.Until(() => Application.loadedLevelName == "combat2"));
		string key = CombatState.key;
		// The game closes mid-battle, keeping its preferences, and starts again.
		PlayerPrefs.Save();
		Play.StartAgainst(fixture.Server.Url, "explore-restart", prefs);
		Assert.True(Play.Until(() => Application.loadedLevelName == "combat2"));
		// The same combat key, state and return scene show the battle was resumed rather than
		// started anew.
		Assert.Equal(key, CombatState.key);
		Assert.Equal("explore", CombatState.state);
		Assert.Equal("explore_combined", CombatState.returnSceneOverride);
		System.IO.File.Delete(prefs);
	}

	[Fact]
	public void ABountyTargetIsFoughtForABountyContractAndGivesItsPvpRewards()
	{
		CombinedExploreController map = OpenMap("explore-bounty");
		int mineral = GameState.me.mineral;
		int points = GameState.me.pvpPoint;
		int combatPoint = GameState.me.combatPoint;
		Select(map.bountyMarkers[1]);
		Assert.Equal("Iris Kade", map.markerNameLabel.text);
		Assert.Equal("310", map.markerRightTextValueLabel.text);

		map.ShowFleetManage();
		Assert.Equal(2, CombinedExploreFleetManagement.current.enemySlots[4].ship.ship.id);
		// A start that fails (the server can't be reached) leaves the Attack button usable.
		Assert.True(Play.WithoutServer(map.ConfirmAttack, () => MessageControllerNew.thisInstance.label.text.Contains("Error Start PvP")));
		Assert.True(CombinedExploreFleetManagement.current.btnAttack.interactable);
		map.ConfirmAttack();
		Assert.True(Play.Until(() => Application.loadedLevelName == "combat2"));
		Assert.Equal("pvp", CombatState.state);
		Assert.Equal(2, CombatState.leftChars.Length);
		Assert.Equal(9021, CombatState.rightChars.Single().id);
		// One bounty contract is spent, taking the count from 10 to 9 on the client and in the
		// server's stored state.
		Assert.Equal(9, GameState.me.energyPvp);
		Assert.Equal(9, (int)fixture.Server.PlayerState("explore-bounty")["EnergyPvp"]);

		// Won, the battle gives this target's rewards, on the server too.
		Combat2.current.ToggleAutoPlay();
		Assert.True(Play.Until(() => GameObject.Find("CombatCanvas/EndPanel") != null, 20000));
		Assert.True(CombatState.rightChars.All(c => c.hp <= 0));
		JsonObject player = fixture.Server.PlayerState("explore-bounty");
		// Rewards are checked as differences: +300 mineral, +15 PvP points and +1 combat point.
		// The chosen matchup is cleared once the battle ends.
		Assert.Equal(mineral + 300, GameState.me.mineral);
		Assert.Equal(GameState.me.mineral, (int)player["Mineral"]);
		Assert.Equal(points + 15, GameState.me.pvpPoint);
		Assert.Equal(points + 15, (int)player["PvpPoint"]);
		Assert.Equal(combatPoint + 1, GameState.me.combatPoint);
		Assert.Null(CombatState.selectedMatchup);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void ResettingTheBountyTargetsDealsNewOnesForAFee()
	{
		CombinedExploreController map = OpenMap("explore-reset");
		Select(map.bountyMarkers[0]);
		Assert.True(map.resetBountyTargetsPanel.activeSelf);
		// Selecting a bounty target shows the reset panel with its fee of 100 credits.
		Assert.Equal("100", map.resetBountyTargetsCostText.text);

		Assert.True(EngineRuntime.Click("SortieMapCanvas/TargetPanel/ResetBountyTargets/ResetButton"));
		Assert.Equal("Reset all Bounty Targets with 100 credits?", MessageControllerNew.thisInstance.label.text);
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => MessageControllerNew.thisInstance.label.text == "Reset of Bounty Targets completed."));
		// Credits fall by the 100 fee to 4900 after the confirmed reset. The resources panel
		// formats the number with the game's culture.
		Assert.Equal(4900, GameState.me.credits);
		Assert.Equal(4900.ToString("N0", Constants.CULTURE), ResourcesPanel.current.creditsText.text);
		// The dealt list must match on the client and on the server, in the same key order. The
		// key b1 must no longer appear.
		Assert.Equal(new[] { "Nadia Sol", "Vex Marrow", "Iris Kade" }, map.bountyMarkers.Select(m => m.nameText.text));
		Assert.Equal(new[] { "Nadia Sol", "Vex Marrow", "Iris Kade" }, CombatState.matchups.Select(m => m.name));

		JsonNode player = ServerPlayer("explore-reset");
		Assert.Equal(4900, (int)player["Credits"]);
		Assert.Equal(CombatState.matchups.Select(m => m.key), player["Matchups"].AsArray().Select(m => (string)m["Key"]));
		Assert.DoesNotContain("b1", CombatState.matchups.Select(m => m.key));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AReadyResourceNodeIsCollectedOnceUntilItRefills()
	{
		CombinedExploreController map = OpenMap("explore-node");
		ResourceNodeController nodes = ResourceNodeController.current;
		ResourceNodeMarker outpost = nodes.resourceNodesHolder.GetComponentsInChildren<ResourceNodeMarker>().Single(m => m.resourceNode.id == 16);
		Assert.True(outpost.isUnlockedByPlayer);
		Assert.True(outpost.isReadyForCollection);
		Assert.Equal("READY", outpost.timerText.text);

		// The outpost is the third node; its button, copied with the marker, collects from that copy.
		Assert.True(EngineRuntime.Click("SortieMapCanvas/Map/ResourceNodes/Resource Node Marker Button(Clone)[2]/nodeButton"));
		// A tap on another node while the collection is pending doesn't take the outpost's reply.
		Assert.True(EngineRuntime.Click("SortieMapCanvas/Map/ResourceNodes/Resource Node Marker Button(Clone)[0]/nodeButton"));
		// The results panel belongs to the outpost's collection even though a second tap came
		// while the first reply was pending. It shows 1500, and credits reach 6500.
		Assert.True(Play.Until(() => nodes.resultsPanel.activeSelf));
		Assert.Equal("x 1500", nodes.resultsQuantity.text);
		Assert.Equal(6500, GameState.me.credits);
		Assert.False(outpost.isReadyForCollection);
		EngineRuntime.Click("PopupCanvas/CollectResourcePanel/CloseButton");
		// 31 frames let the timer label refresh after the collection. The pattern accepts 60:00 or
		// any 59:ss reading, since a second may or may not have passed by then.
		Play.Frames(31);
		Assert.Matches(@"^(59:\d\d|60:00)$", outpost.timerText.text);

		// Collecting again before the node refills is refused.
		nodes.StartCollect(outpost);
		// StartCollect on a node that has not refilled ends with the collect panel closed. Credits
		// stay at 6500 on both the client and the server.
		Assert.True(Play.Until(() => !nodes.collectResourcePanel.activeSelf));
		Assert.Equal(6500, GameState.me.credits);
		Assert.Equal(6500, (int)ServerPlayer("explore-node")["Credits"]);
	}

	[Fact]
	public void ARewardedVideoAddsFuel()
	{
		OpenMap("explore-video-reward");
		GetMoreController getMore = GetMoreController.current;
		getMore.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
		// Frames run until the label reads Free, and only then is the tap made.
		Assert.True(Play.Until(() => getMore.watchVideoText.text == "Free"));

		Assert.True(EngineRuntime.Click("PopupCanvas/GetMorePanel/WatchVideoButton"));
		// Worked case: 120 + 10 = 130. Video fuel may exceed the 120 maximum, as the 130 / 120
		// label shows.
		Assert.True(Play.Until(() => GameState.me.energy == 130));
		Assert.Equal("10 Fuel added successfully!", MessageControllerNew.thisInstance.label.text);
		Assert.Equal("130 / 120", CombinedExploreController.current.fuelLabel.text);
		Assert.False(getMore.mainPanel.activeSelf);
		JsonNode player = ServerPlayer("explore-video-reward");
		Assert.Equal(130, (int)player["Energy"]);
		// The server counts the one watched video.
		Assert.Equal(1, (int)player["Videos"]["Watched"]);
		// Opened again, the button waits for the count again.
		getMore.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
		Assert.False(getMore.watchVideoButton.interactable);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheGetMorePopupOffersTheShop()
	{
		OpenMap("explore-getmore");
		GetMoreController getMore = GetMoreController.current;
		getMore.Show(Constants.RESOURCE_TYPE.PVP_FUEL);
		Assert.Equal("Get More Bounty Contracts", getMore.titleText.text);

		// Buying more opens the shop's bounty contract packs; a small pack is bought.
		Assert.True(EngineRuntime.Click("PopupCanvas/GetMorePanel/BuyMoreButton"));
		// The popup was opened for PVP_FUEL, so Buy More lands on the bounty fuel page and not the
		// explore fuel page.
		Assert.True(ShopPopupController.current.bountyFuelPage.activeInHierarchy);
		Assert.False(ShopPopupController.current.exploreFuelPage.activeSelf);
		Play.Frames(1);
		Assert.True(EngineRuntime.Click("PopupCanvas/ShopPanel/BountyFuelPage/BOUNTY_FUEL_SMALL"));
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		// The small pack takes bounty contracts from 10 to 15, over their maximum of 10, and
		// leaves 80 unobtanium.
		Assert.True(Play.Until(() => GameState.me.energyPvp == 15));
		Assert.Equal("15 / 10", CombinedExploreController.current.bountyFuelLabel.text);
		Assert.Equal(80, GameState.me.unobtanium);

		JsonNode player = ServerPlayer("explore-getmore");
		Assert.Equal(15, (int)player["EnergyPvp"]);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AVideoRewardNeedsAVideoStartedOnTheServer()
	{
		OpenMap("explore-video");
		GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
		// The reward is claimed without a video having been started: the server refuses it.
		GetMoreController.current.AfterWatchVideo();
		// Calling AfterWatchVideo directly skips the start request, so the server refuses the
		// claim. Fuel stays at 120 on both sides.
		Assert.True(Play.Until(() => MessageControllerNew.thisInstance.label.text.Contains("This video was not started.")));
		Assert.Equal(120, GameState.me.energy);
		Assert.Equal(120, (int)ServerPlayer("explore-video")["Energy"]);
	}

	[Fact]
	public void TheSortieTutorialFightsItsBattleWithTheFormedFleetOffline()
	{
		CombinedExploreController map = OpenMap("explore-tutorial", 6);
		Select(map.npcMarkers[0]);
		map.ShowFleetManage();
		map.ConfirmAttack();
		// The Attack button is disabled as soon as the attack is confirmed.
		Assert.False(CombinedExploreFleetManagement.current.btnAttack.interactable);

		Assert.True(Play.Until(() => Application.loadedLevelName == "combat2"));
		Assert.True(CombatState.isCombatTutorial2);
		Assert.Equal("combatTutorial2", CombatState.state);
		// The tutorial battle uses both formed ships, with ship ids 6 and 9 and crew 16 on the
		// first. They face a fixed enemy pair.
		Assert.Equal(new long[] { 1, 2 }, CombatState.leftChars.Select(c => c.id));
		Assert.Equal(new[] { 6, 9 }, CombatState.leftChars.Select(c => c.ship.id));
		Assert.Equal(2, CombatState.leftChars[0].shipWeapons.Count);
		Assert.Equal(16, CombatState.leftChars[0].mainCrew.id);
		Assert.Equal(new[] { 1, 9 }, CombatState.rightChars.Select(c => c.ship.id));
		// No fuel is spent: energy stays at 120 on the client and the server.
		Assert.Equal(120, GameState.me.energy);
		Assert.Equal(120, (int)fixture.Server.PlayerState("explore-tutorial")["Energy"]);
		// The battle takes the tutorial up.
		Assert.True(Play.Until(() => !CombatState.isCombatTutorial2));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheBlackMarketTutorialGivesUnobtainiumForTwoDrawsOnce()
	{
		CombinedExploreController map = OpenMap("explore-gift", 7);
		// The step moves from 7 to 8 at once. Unobtanium reaches 180 once the server answers, and
		// the tutorial arrow appears after that.
		map.GetUnobtainiumForGatchaTutorial();
		Assert.Equal(8, GameState.me.tutorial);
		Assert.True(Play.Until(() => GameState.me.unobtanium == 180));
		Assert.True(Play.Until(() => map.tutorialArrow.activeSelf));

		// The server refuses a second claim, leaving 180 unobtanium and step 8 on both sides.
		map.GetUnobtainiumForGatchaTutorial();
		Assert.True(Play.Until(() => MessageControllerNew.isActive && MessageControllerNew.thisInstance.label.text.Contains("This gift is not available.")));
		Assert.Equal(180, GameState.me.unobtanium);
		JsonNode player = ServerPlayer("explore-gift");
		Assert.Equal(180, (int)player["Unobtanium"]);
		Assert.Equal(8, (int)player["Tutorial"]);
	}

	[Fact]
	public void TheResourceNodeTutorialPointsAtTheMinesThenEnds()
	{
		// After the Black Market tutorial (step 10), the map starts the resource-node tutorial.
		CombinedExploreController map = OpenMap("explore-node-tutorial", 10);
		ResourceNodeController nodes = ResourceNodeController.current;
		// At step 10 the map's scrolling is off while the tutorial runs, and it comes back on at
		// the tutorial's end.
		Assert.False(map.mapScrollRect.enabled);

		// Each conversation's end moves the tutorial on; the arrows' steps move on by themselves.
		nodes.updatResourceNodeTutorialProgress();
		// The first progress step places arrows on four node markers.
		Assert.Equal(4, nodes.resourceNodesHolder.GetComponentsInChildren<ResourceNodeMarker>().Count(m => m.transform.Cast<Transform>().Any(t => t.name.StartsWith("tutorialArrow2"))));
		// 35 frames let each arrow step play out before the next conversation end is simulated.
		// After the second step, only mine 15 keeps an active arrow.
		Play.Frames(35);
		nodes.updatResourceNodeTutorialProgress();
		ResourceNodeMarker mine = nodes.resourceNodesHolder.GetComponentsInChildren<ResourceNodeMarker>().Single(m => m.resourceNode.id == 15);
		Assert.Single(mine.transform.Cast<Transform>(), t => t.name.StartsWith("tutorialArrow2") && t.gameObject.activeSelf);
		Play.Frames(35);
		nodes.updatResourceNodeTutorialProgress();
		Assert.True(map.mapScrollRect.enabled);
		Assert.DoesNotContain(mine.transform.Cast<Transform>(), t => t.name.StartsWith("tutorialArrow2") && t.gameObject.activeSelf);
		// The tutorial's end reaches the server as the completed tutorial id.
		Assert.True(Play.Until(() => (int)fixture.Server.PlayerState("explore-node-tutorial")["Tutorial"] == TutorialController.COMPLETED_TUTORIAL_ID));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void BackClosesTheFleetPanelThenLeavesForTheMainMenu()
	{
		CombinedExploreController map = OpenMap("explore-back");
		Select(map.npcMarkers[0]);
		map.ShowFleetManage();
		// Each Escape press is followed by a frame so the key is handled. The first press closes
		// the fleet panel, and the second hides the target panel.
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.False(CombinedExploreFleetManagement.current.IsActive());
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.Equal(0f, map.targetPanelCanvasGroup.alpha);
		// A node's campaign panel closes the same way.
		Select(map.stageNodesHolder.GetComponentInChildren<StageNodeMarker>());
		Assert.True(map.campaignPanel.activeSelf);
		EngineRuntime.PressKey(KeyCode.Escape);
		Play.Frames(1);
		Assert.False(map.campaignPanel.activeSelf);
		// With nothing left open, Escape leaves for the main menu.
		EngineRuntime.PressKey(KeyCode.Escape);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));

		// The campaign area's back key leads to the main menu too.
		EngineRuntime.LoadScene("explore_area");
		// LoadScene opens the campaign area directly, and two frames let it start before Escape is
		// pressed.
		Play.Frames(2);
		EngineRuntime.PressKey(KeyCode.Escape);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
	}
}
