/*
 * Runs the login scene against the test server. A normal start must reach the main menu with a
 * token, a loaded player and every listed config table filled, and a second start must return as
 * the same player. A start against a port with no server must show the error message and stay on
 * the login scene without a token.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class LoginTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;

	public LoginTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void LogsInLoadsEveryConfigAndReachesTheMainMenu()
	{
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Assert.False(string.IsNullOrEmpty(GameState.token));
		Assert.NotNull(GameState.me);
		foreach (string kind in new[] { "Gacha", "Ship", "DailyLoginReward", "Item", "Area", "Stage", "StageNode", "Crew",
				"ResourceNode", "Achievement", "AchievementRequirement", "Weapon", "Armor", "Shield", "Engine", "ItemSkill" }) {
			// Each table must hold more than one entry, and the kind is passed as the failure
			// message so a short table is named.
			Assert.True(((Hashtable)GameState.configs[kind]).Count > 1, kind);
		}
		Assert.IsType<Gacha>(((Hashtable)GameState.configs["Gacha"])[556]);
		long firstId = GameState.me.id;

		// A second start logs in as the same player.
		Play.StartAgainst(fixture.Server.Url);
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		Assert.Equal(firstId, GameState.me.id);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void WithTheServerDownLoginShowsTheErrorAndGoesNoFurther()
	{
		GameState.token = null;
		// The port comes from FreePort and no server is started on it, so every request fails to
		// connect.
		Play.StartAgainst("http://127.0.0.1:" + ServerFixture.FreePort() + "/");
		Assert.True(Play.Until(() => MessageControllerNew.isActive));
		Assert.StartsWith("An error has been encountered", MessageControllerNew.thisInstance.label.text);
		// Thirty frames give any later scene change time to happen before the scene name is
		// checked.
		Play.Frames(30);
		Assert.Equal("login", Application.loadedLevelName);
		Assert.Null(GameState.token);
	}
}
