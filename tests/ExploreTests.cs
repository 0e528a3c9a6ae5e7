using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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

	/// <summary>Logs in as a new player on this device and opens the sortie map from the main menu.</summary>
	CombinedExploreController OpenMap(string device)
	{
		Play.StartAgainst(fixture.Server.Url);
		Environment.SetEnvironmentVariable("DEVICE_ID", device);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		SceneLoaderController.CallSceneLoader("explore_combined", "OpenSceneButton", true);
		Assert.True(Play.Until(() => Application.loadedLevelName == "explore_combined"));
		Play.Frames(3);
		return CombinedExploreController.current;
	}

	/// <summary>The player as the server keeps it, read through a new login (which ends the game's session).</summary>
	JsonNode ServerPlayer(string device)
	{
		using HttpClient client = new HttpClient();
		FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { ["platform"] = Constants.PLATFORM_DEVICE, ["deviceId"] = device });
		return JsonNode.Parse(client.PostAsync(fixture.Server.Url + "player/login", form).Result.Content.ReadAsStringAsync().Result)["Player"];
	}

	/// <summary>Taps a marker and waits for the flagship to reach it.</summary>
	static void Select(CombinedExploreMarker marker)
	{
		marker.OnClick();
		Assert.True(Play.Until(() => !CombinedExploreController.current.SortieMapGR.enabled == false && (
			CombinedExploreController.current.targetPanelCanvasGroup.alpha == 1f || CombinedExploreController.current.campaignPanel.activeSelf)));
	}

	[Fact]
	public void TheMapShowsStagesNodesBountyTargetsAndFuel()
	{
		CombinedExploreController map = OpenMap("explore-open");

		// The new player has cleared nothing: stage 1 is the furthest, in slot 0; the other slots are empty.
		Assert.True(map.npcMarkers[0].gameObject.activeSelf);
		Assert.Equal(1, map.npcMarkers[0].stage.id);
		Assert.Equal("First Contact", map.npcMarkers[0].nameText.text);
		Assert.All(map.npcMarkers.Skip(1), m => Assert.False(m.gameObject.activeSelf));

		// One campaign marker per node; node 1 holds the stage not yet cleared.
		StageNodeMarker[] nodes = map.stageNodesHolder.GetComponentsInChildren<StageNodeMarker>();
		Assert.Equal(5, nodes.Length);
		Assert.Equal(1, nodes.Single(n => n.stageNode.id == 1).stage.id);
		Assert.Null(nodes.Single(n => n.stageNode.id == 2).stage);

		// The bounty targets from the login, and the fuel bars.
		Assert.Equal(new[] { "Vex Marrow", "Iris Kade", "Old Harlan" }, map.bountyMarkers.Select(m => m.nameText.text));
		Assert.Equal("< Red Comet >", map.bountyMarkers[0].guildNameText.text);
		Assert.Equal("120 / 120", map.fuelLabel.text);
		Assert.Equal(1f, map.progressFuelBar.fillAmount);
		Assert.Equal("10 / 10", map.bountyFuelLabel.text);
		Assert.Equal("Captain", map.nameLabel.text);
		Assert.Empty(EngineRuntime.Exceptions);
	}
}
