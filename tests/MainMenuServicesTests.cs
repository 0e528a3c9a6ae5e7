/*
 * Drives the main menu's services against the test server as a player of the test's own, keyed by
 * a device id. Each test reaches the menu through ReachMainMenu, sometimes after seeding
 * server-side progress with WinFirstStage or a saved tutorial step. It then works one service
 * (daily reward, achievements, objectives, crates and beacons, the store, announcements, the
 * external achievements service or fuel reminders) and checks both GameState and what the panels
 * show. Failure paths cut the server off and check that the screen is left usable, and most tests
 * end by checking that the engine recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class MainMenuServicesTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture fixture;
	/// <summary>
	/// xUnit builds a fresh instance for every test, so each test gets a new device id and so a
	/// player of its own on the shared server.
	/// </summary>
	readonly string device = "services-" + Guid.NewGuid().ToString("N");

	public MainMenuServicesTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	/// <summary>
	/// Reaches the main menu as this test's own player. Unless dailyPopup, today's daily login
	/// popup counts as already shown, so it stays out of the test.
	/// </summary>
	void ReachMainMenu(bool dailyPopup = false)
	{
		// The game is started first; the device id and popup setting below are then set before
		// Play.Until lets any frame run.
		Play.StartAgainst(fixture.Server.Url);
		// Ties the game's login to this test's device, the same one WinFirstStage logs in as, so
		// progress seeded there shows up in the menu.
		Environment.SetEnvironmentVariable("DEVICE_ID", device);
		// Unless dailyPopup is set, today's UTC date in year-month-day form is stored as the
		// popup's last showing.
		PlayerPrefs.SetString("daily_login_reward_popup", dailyPopup ? "" : DateTime.UtcNow.ToString("yyyy-MM-dd"));
		Assert.True(Play.Until(() => Application.loadedLevelName == "main_menu"));
		// Two more frames let the menu's start-up work run before the test acts on it.
		Play.Frames(2);
	}

	static int Parts()
	{
		// Counts inventory entries whose type lies between Item.Type.Weapon and Item.Type.Engine
		// inclusive, the range the crate test expects a new part to land in.
		return GameState.me.inventory.Values.Count(i => i.itemType >= (int)Item.Type.Weapon && i.itemType <= (int)Item.Type.Engine);
	}

	static bool ServerAnswered()
	{
		// The loading blocker is up while a request is pending, so its being hidden is taken as
		// the server's reply having arrived.
		return !MainMenuController.current.loadingBlocker.activeSelf;
	}

	[Fact]
	public void TheDailyLoginRewardIsClaimedOnceADay()
	{
		// The popup is left free to open by itself on arrival.
		ReachMainMenu(dailyPopup: true);
		DailyLoginRewardController daily = Play.Live<DailyLoginRewardController>();
		// The credit count from before the automatic claim, used as the base for the 1,000 reward.
		int credits = GameState.me.credits;

		// The popup opens by itself and claims day 1: 1,000 credits.
		Assert.True(Play.Until(() => GameState.me.dailyLoginCnt == 1));
		Assert.True(daily.mainPanel.activeSelf);
		Assert.Equal(credits + 1000, GameState.me.credits);
		// The resources panel must show the new total formatted N0 with Constants.CULTURE, the
		// same format it is compared with here.
		Assert.Equal(GameState.me.credits.ToString("N0", Constants.CULTURE), ResourcesPanel.current.creditsText.text);
		// Counting inactive icons too, exactly one calendar day carries a tick after the first
		// claim.
		Assert.Equal(1, daily.dailyLoginRewardContainer.content.GetComponentsInChildren<EquipmentNewGUIIcon>(true).Count(i => i.tickImage.activeSelf));

		// Opened again the same day, it shows the calendar and gives nothing more.
		daily.HideButtonClick();
		daily.ShowButtonClick();
		// Reopening sends a request too; once it is answered the credits and login count must be
		// unchanged.
		Assert.True(Play.Until(ServerAnswered));
		Assert.Equal(credits + 1000, GameState.me.credits);
		Assert.Equal(1, GameState.me.dailyLoginCnt);

		// Shown by itself on this day number a month ago, it opens by itself again today.
		DateTime today = GameState.serverTime;
		// The menu is loaded once with the server time a month back, so the popup counts as shown
		// on that date; loading again at today's time finds a last showing that is not today.
		GameState.serverTime = today.AddMonths(-1);
		EngineRuntime.LoadScene("main_menu");
		Play.Frames(2);
		GameState.serverTime = today;
		EngineRuntime.LoadScene("main_menu");
		Play.Frames(2);
		daily = Play.Live<DailyLoginRewardController>();
		// Right after the load the panel is still closed; it opens a few frames later, which the
		// wait below allows for.
		Assert.False(daily.mainPanel.activeSelf);
		Assert.True(Play.Until(() => daily.mainPanel.activeSelf && ServerAnswered()));

		// With the server gone, the failed claim leaves the calendar shown and the menu usable.
		daily.HideButtonClick();
		// Nothing is expected to listen on port 1 of the loopback address, so the claim request
		// fails to connect.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1/");
		daily.ShowButtonClick();
		Assert.True(Play.Until(ServerAnswered));
		// After the failure the calendar container is still shown.
		Assert.True(daily.dailyLoginRewardContainer.gameObject.activeSelf);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheAchievementListsShowTheirProgress()
	{
		ReachMainMenu();
		Assert.True(EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/AchievementsButton"));
		Assert.True(Play.Until(ServerAnswered));
		AchievementSystemController screen = Play.Live<AchievementSystemController>();
		Assert.True(screen.mainPanel.activeSelf);

		// Single fails unless the daily tab holds exactly one row, inactive rows included.
		AchievementItemPanel patrol = screen.dailyContainer.content.GetComponentsInChildren<AchievementItemPanel>(true).Single();
		Assert.Equal("Daily Patrol", patrol.achievementTitleLabel.text);
		// No battle has been won yet, so progress reads 0 of 3 and the claim button stays
		// disabled.
		Assert.Equal("Win 3 battles today (0 / 3)", patrol.achievementDescriptionLabel.text);
		Assert.Equal("IN PROGRESS", patrol.txtClaimButton.text);
		Assert.False(patrol.claimBtn.interactable);
		Assert.Equal("500", patrol.rewardAmt.text);
		// The long-term tab lists exactly these two rows, in this order.
		Assert.Equal(new[] { "Crate Collector", "Elite Recruiter" },
			screen.longtermContainer.content.GetComponentsInChildren<AchievementItemPanel>(true).Select(p => p.achievementTitleLabel.text));

		// Left on the long-term tab and opened again, it shows the daily tab alone; the hidden
		// long-term tab holds each row once.
		Assert.True(EngineRuntime.Click("MainMenuServicesCanvas/AchievementsPanel/LongTermTabButton"));
		screen.HideButtonClick();
		// Reopening refreshes the lists, and the count of 2 below shows the long-term rows were
		// not added a second time.
		screen.ShowButtonClick();
		Assert.True(Play.Until(ServerAnswered));
		// One frame lets the tab switch take effect before the tab states are checked.
		Play.Frames(1);
		Assert.True(screen.dailyTab.activeSelf && !screen.longtermTab.activeSelf);
		Assert.Equal(2, screen.longtermContainer.content.GetComponentsInChildren<AchievementItemPanel>(true).Length);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	/// <summary>The player wins the first stage on the server this many times, each battle started and ended as the game does.</summary>
	void WinFirstStage(int times)
	{
		// Logs in through the fixture as this test's device and plays the battles by direct HTTP
		// calls, before the game itself is started.
		string token = (string)fixture.Login(device)["Token"];
		for (int i = 0; i < times; i++) {
			// Each battle is started on stage 1 with player ship 1 at row 0, column 0.
			JsonNode battle = fixture.Post("explore/start_str", new Dictionary<string, string> {
				["token"] = token, ["stageId"] = "1", ["fleet"] = "[{\"PlayerShipId\":1,\"Row\":0,\"Col\":0}]" });
			// The end call carries the Key from the start reply, which ties it to the battle just
			// started.
			fixture.Post("explore/end2", new Dictionary<string, string> { ["key"] = (string)battle["Key"], ["combatDetails"] = "{\"1\":1}" });
		}
	}

	[Fact]
	public void ThreeStagesWonTodayLetTheDailyPatrolRowClaimItsReward()
	{
		// The wins are stored on the server before the game logs in, so the menu reads 3 of 3 on
		// arrival.
		WinFirstStage(3);
		ReachMainMenu();
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/AchievementsButton");
		Assert.True(Play.Until(ServerAnswered));
		AchievementSystemController screen = Play.Live<AchievementSystemController>();
		// A local function reads the row again each time, so the checks after the claim see its
		// current labels.
		AchievementItemPanel Patrol() => screen.dailyContainer.content.GetComponentsInChildren<AchievementItemPanel>(true).Single();
		Assert.Equal("Win 3 battles today (3 / 3)", Patrol().achievementDescriptionLabel.text);
		int credits = GameState.me.credits;

		// Invoking onClick runs the claim handler directly, without a pointer click through the
		// engine.
		Patrol().claimBtn.onClick.Invoke();
		// The daily patrol pays the 500 credits its row showed.
		Assert.True(Play.Until(() => GameState.me.credits == credits + 500));
		Assert.Equal("COMPLETED", Patrol().txtClaimButton.text);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AFollowIsRewardedOnTheSecondTapOnce()
	{
		ReachMainMenu();
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/AchievementsButton");
		Assert.True(Play.Until(ServerAnswered));
		AchievementSystemController screen = Play.Live<AchievementSystemController>();
		// The social tab is opened directly through ShowTab instead of by its tab button.
		screen.ShowTab(AchievementSystemController.TAB_TYPE.Social);
		int unobtanium = GameState.me.unobtanium;

		const string TWITTER = "MainMenuServicesCanvas/AchievementsPanel/SocialTab/TwitterButton";
		// The first tap opens the page and arms the claim; the button is back after two seconds.
		string printed = Play.Output(() => EngineRuntime.Click(TWITTER));
		Assert.Contains("Application.OpenURL: https://twitter.com/intent/follow", printed);
		Assert.Equal("CLAIM", screen.TwitterClaimBtnText.text);
		// The 90 passed to Play.Until bounds the wait for the two-second lockout to end.
		Assert.True(Play.Until(() => screen.TwitterClaimBtn.interactable, 90));

		// With the server gone the claim fails, and the button is back after two seconds too.
		Assert.True(Play.WithoutServer(() => EngineRuntime.Click(TWITTER), () => screen.TwitterClaimBtn.interactable, 90));
		// Another tap and lockout come before the claim that succeeds below.
		EngineRuntime.Click(TWITTER);
		Assert.True(Play.Until(() => screen.TwitterClaimBtn.interactable, 90));

		EngineRuntime.Click(TWITTER);
		Assert.True(Play.Until(() => screen.hasClaimedTwitterAchievement));
		// The follow reward is 20 unobtanium.
		Assert.Equal(unobtanium + 20, GameState.me.unobtanium);
		Assert.Equal("COMPLETED", screen.TwitterClaimBtnText.text);

		// The server keeps the claim: a second claim gives nothing.
		screen.ClaimAchievementReward(AchievementSystemController.twitterAchievementId);
		Assert.True(Play.Until(ServerAnswered));
		Assert.Equal(unobtanium + 20, GameState.me.unobtanium);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AClaimedObjectiveGivesWayToTheNextAtOnce()
	{
		// One win makes the first objective claimable.
		WinFirstStage(1);
		ReachMainMenu();
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/ObjectivesButton");
		Assert.True(Play.Until(ServerAnswered));
		ObjectivesSystemController screen = Play.Live<ObjectivesSystemController>();
		Assert.True(screen.mainPanel.activeSelf);
		// The first objective is shown in the prefab row itself, ticked, with a claim for 1000
		// credits.
		Assert.Equal("Win your first battle", screen.objectiveItemPanelPrefab.objectiveDescriptionLabel.text);
		Assert.True(screen.objectiveItemPanelPrefab.tickImage.gameObject.activeSelf);
		Assert.Equal("CLAIM", screen.txtClaimButton.text);
		Assert.Equal("1000", screen.rewardAmt.text);

		// Replies the stand-in never gives: an objective opened with nothing counted yet ticks no
		// row it reuses, and a player with no records gets the no-objective text.
		void Reply(string handler, string json) => typeof(ObjectivesSystemController).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { json });
		Reply("ClaimAchievementRewardResult", "{\"UpdatedAchievements\":[{\"Id\":5,\"AchievementId\":10,\"ProgressParam\":\"\"}]}");
		Assert.False(screen.objectiveItemPanelPrefab.tickImage.gameObject.activeSelf);
		// An empty list is the reply for a player with no objective records.
		Reply("ProcessPlayerObjective", "[]");
		Assert.True(screen.noObjectiveText.gameObject.activeSelf);
		// Opening the screen again reloads the player's objectives from the server after the
		// injected replies.
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/ObjectivesButton");
		Assert.True(Play.Until(ServerAnswered));
		int credits = GameState.me.credits;

		// With the server gone, the failed claim takes the blocker away and CLAIM can be tapped again.
		Assert.True(Play.WithoutServer(() => EngineRuntime.Click("MainMenuServicesCanvas/ObjectivesPanel/ClaimButton"),
			() => ServerAnswered() && screen.claimBtn.interactable));
		Assert.True(EngineRuntime.Click("MainMenuServicesCanvas/ObjectivesPanel/ClaimButton"));
		Assert.True(Play.Until(() => GameState.me.credits == credits + 1000));
		Assert.False(screen.noObjectiveText.gameObject.activeSelf);
		ObjectiveItemPanel[] rows = screen.objectiveItemPanelsHolder.GetComponentsInChildren<ObjectiveItemPanel>();
		// Each text is the description followed by the progress label, and OrderBy makes the check
		// independent of row order.
		Assert.Equal(new[] { "Equip 3 items (0 / 3)", "Upgrade an item (0 / 1)" }, rows.Select(r => r.objectiveDescriptionLabel.text + r.objectiveProgressLabel.text).OrderBy(t => t));
		Assert.Equal("IN PROGRESS", screen.txtClaimButton.text);
		Assert.False(screen.claimBtn.interactable);
		EngineRuntime.Click("MainMenuServicesCanvas/ObjectivesPanel/CloseButton");
		// Closing hides the panel, so a row is no longer active in the hierarchy.
		Assert.False(rows[1].gameObject.activeInHierarchy);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AStandardCrateIsOpenedForItsCreditCost()
	{
		ReachMainMenu();
		GachaController gacha = Play.Live<GachaController>();
		int credits = GameState.me.credits;
		// The part count from before the crate, compared after the purchase and again after a
		// fresh login.
		int parts = Parts();

		// With the server gone, the failed request takes the chest and its backdrop away.
		Assert.True(Play.WithoutServer(() => {
			gacha.OpenGacha(GachaController.GachaType.Item, GachaController.GachaID.Item_Standard_Crate);
			EngineRuntime.Click("MessageCanvas/yesButton");
		}, () => !gacha.gachaResultBGImageCanvas.activeSelf && !gacha.itemGachaChestModelHolder.activeSelf));

		gacha.OpenGacha(GachaController.GachaType.Item, GachaController.GachaID.Item_Standard_Crate);
		// The yes button of the confirm dialog sends the purchase.
		Assert.True(EngineRuntime.Click("MessageCanvas/yesButton"));
		// The wait ends once the player holds no item with the standard crate's id.
		Assert.True(Play.Until(() => GameState.me.GetItemAmount((int)GachaController.GachaID.Item_Standard_Crate) == 0));
		Play.Frames(2);
		// The crate costs 1500 credits and adds exactly one ship part.
		Assert.Equal(credits - 1500, GameState.me.credits);
		Assert.Equal(parts + 1, Parts());
		Assert.True(gacha.gachaResultPanel.activeSelf);
		Assert.False(gacha.buyPanel.activeSelf);

		gacha.HideGachaPanel();
		// Hiding the result brings the buy panel back.
		Assert.True(gacha.buyPanel.activeSelf);
		Assert.Empty(EngineRuntime.Exceptions);

		// The server kept it: logged in again, the crate is gone and the part is stored.
		ReachMainMenu();
		Assert.Equal(credits - 1500, GameState.me.credits);
		Assert.Equal(0, GameState.me.GetItemAmount((int)GachaController.GachaID.Item_Standard_Crate));
		Assert.Equal(parts + 1, Parts());
	}

	[Fact]
	public void ARecruitBeaconHoldingTheHighestIdGivesANewCrewMember()
	{
		ReachMainMenu();
		GachaController gacha = Play.Live<GachaController>();
		// The highest inventory id is taken as the beacon, and the assert checks that it is a
		// regular crew beacon.
		long beacon = GameState.me.inventory.Keys.Max();
		Assert.Equal((int)GachaController.GachaID.Crew_Regular, GameState.me.inventory[beacon].itemId);
		int crew = GameState.me.GetInventoryCount(Item.Type.Crew);
		StorageController storage = Play.Live<StorageController>();
		// The reserves are opened and closed once before the gacha, so the later check is of a
		// second showing.
		EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/CrewReservesButton");
		storage.CloseStoragePanelButtonClick();

		gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Regular);
		// Confirming the dialog sends the beacon's use to the server.
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => GameState.me.GetInventoryCount(Item.Type.Crew) == crew + 1));
		// The beacon is used up: its inventory entry is gone.
		Assert.False(GameState.me.inventory.ContainsKey(beacon));
		Assert.True(gacha.gachaResultPanel.activeSelf);
		// Reopened, the crew reserves show the new member and the empty slots up to their capacity.
		gacha.HideGachaPanel();
		MessageControllerNew.Hide();
		Assert.True(EngineRuntime.Click("MainMenuCanvas/MainMenuPanel/CrewReservesButton"));
		// One icon per slot up to crewsInventoryMax, filled or empty.
		Assert.Equal(GameState.me.crewsInventoryMax, storage.crewInventoryScrollContainer.GetComponentsInChildren<EquipmentNewGUIIcon>().Length);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void TheBlackMarketTutorialWalksThroughABeaconThenACrateAndEnds()
	{
		ReachMainMenu();
		// Step 8 is saved on the server, and the second login starts the menu at that tutorial
		// step.
		Play.SaveTutorialStep(fixture.Server, device, 8);
		ReachMainMenu();
		const string BUY = "MainMenuServicesCanvas/BlackMarketPanel/BuyPanel/";
		MainMenuTutorialController tutorial = Play.Live<MainMenuTutorialController>();
		GachaController gacha = Play.Live<GachaController>();
		// Opening the black market prints the start of the BlackMarketTutorial conversation.
		Assert.Contains("Conversation: BlackMarketTutorial", Play.Output(() => EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/BlackMarketButton")));

		// Where the conversation ends: the elite beacon (50 of the player's 100 unobtainium) alone can be bought.
		tutorial.updateGatchaTutorialProgress();
		Assert.True(tutorial.PremiumCrewBuyButton.interactable && !tutorial.PremiumItemBuyButton.interactable);
		// Bought, the beacon moves the tutorial on, and the next conversation starts as the shop shows again.
		string printed = Play.Output(() => {
			Assert.True(EngineRuntime.Click(BUY + "BuyEliteBeaconButton"));
			MessageControllerNew.thisInstance.ConfirmButtonClick();
			// 100 minus the beacon's 50 leaves 50 unobtanium.
			Assert.True(Play.Until(() => GameState.me.unobtanium == 50 && ServerAnswered()));
			gacha.HideGachaPanel();
			Play.Frames(2);
		});
		Assert.Contains("Conversation: BlackMarketTutorial2", printed);
		// The server now holds tutorial step 9.
		Assert.Equal(9, (int)fixture.Server.PlayerState(device)["Tutorial"]);

		// Then the rare crate (30), and the walkthrough ends.
		tutorial.updateGatchaTutorialProgress();
		Assert.True(tutorial.PremiumItemBuyButton.interactable);
		Assert.True(EngineRuntime.Click(BUY + "BuyRareCrateButton"));
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		// 50 minus the crate's 30 leaves 20 unobtanium, after which the server's step reaches 10.
		Assert.True(Play.Until(() => GameState.me.unobtanium == 20 && ServerAnswered()));
		Assert.True(Play.Until(() => (int)fixture.Server.PlayerState(device)["Tutorial"] == 10));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void EliteCrewIsBoughtWithUnobtainiumUntilItRunsShortThenTheStoreIsOffered()
	{
		ReachMainMenu();
		GachaController gacha = Play.Live<GachaController>();
		int crew = GameState.me.GetInventoryCount(Item.Type.Crew);
		// The player has no Elite Recruiter record yet, and another record has the id 3.
		GameState.me.achievements[3] = new PlayerAchievement { id = 3, achievementId = 9 };

		// Two purchases bring unobtanium to 0; each waits for the crew count to grow by one.
		for (int bought = 1; bought <= 2; bought++) {
			gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Elite_Buy);
			Assert.True(Play.Until(() => GameState.me.GetInventoryCount(Item.Type.Crew) == crew + bought));
			Play.Frames(2);
			gacha.HideGachaPanel();
		}
		Assert.Equal(0, GameState.me.unobtanium);
		// Entries of item type 5, ordered by id and past the first crew-count of them, must each
		// have rarity 3 or more.
		Assert.All(GameState.me.inventory.Values.Where(i => i.itemType == 5).OrderBy(i => i.id).Skip(crew), c => Assert.True(c.rarity >= 3));

		gacha.OpenGacha(GachaController.GachaType.Crew, GachaController.GachaID.Crew_Elite_Buy);
		// With too little unobtanium, a prompt offers to buy more; confirming it opens the
		// purchase screen, and the crew count stays the same.
		Assert.Contains("BUY_MORE_NOW", MessageControllerNew.thisInstance.label.text);
		MessageControllerNew.thisInstance.ConfirmButtonClick();
		Assert.True(Play.Until(() => PurchaseController.isActive));
		Assert.Equal(crew + 2, GameState.me.GetInventoryCount(Item.Type.Crew));
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AnUnpaidPurchaseLeavesThePlayerUnchangedAndAnOwnedPackIsRefused()
	{
		ReachMainMenu();
		int unobtanium = GameState.me.unobtanium;
		// The player already owns the Veteran Pack.
		GameState.me.achievements.Add(-6, new PlayerAchievement { id = -6, achievementId = 6 });
		// The store's second pack button is missing: only its pack goes unshown.
		Action<GameObject> build = EngineRuntime.Prefabs["GUI/Panels/IAPManagerInstance"];
		// The prefab builder is wrapped: it runs the normal build and then clears the second
		// button, so the store has a missing slot to skip.
		EngineRuntime.Prefabs["GUI/Panels/IAPManagerInstance"] = prefab => { build(prefab); prefab.GetComponent<IAPManagerInstance>().buttons[1] = null; };
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/StoreButton");
		IAPManagerInstance store = Play.Live<IAPManagerInstance>();
		// Once the first button holds its pack, the store has filled its buttons.
		Assert.True(Play.Until(() => store.buttons[0].packageItem != null));
		Play.Frames(2);
		// The store gives no real price, so the game's own prices show.
		Assert.Equal("US$ 2.99", store.buttons[0].costText.text);
		// The third button still gets its price even though the second one is missing.
		Assert.Equal("US$ 9.99", store.buttons[2].costText.text);
		Assert.Equal("Purchased", store.veteranPackPanel.costText.text);

		Assert.True(EngineRuntime.Click("IAPManagerInstance/sidePromotionPanel/PromotionsButton"));
		Assert.True(store.promotionPanel.activeSelf);
		Assert.True(EngineRuntime.Click("IAPManagerInstance/promotionPanel/starterPackPanel/BuyButton"));
		// The unpaid purchase ends with this message; five more frames give any late reward time
		// to show up before the totals are checked.
		Assert.True(Play.Until(() => MessageControllerNew.isActive && MessageControllerNew.thisInstance.label.text == "Purchase failed or cancelled."));
		Play.Frames(5);
		Assert.Equal(unobtanium, GameState.me.unobtanium);
		Assert.Equal(0, GameState.me.currencyPremiumPurchased);
		// No record of achievement 5 is added.
		Assert.False(GameState.me.HasAchievement(5));
		MessageControllerNew.thisInstance.HideButtonClick();

		Assert.True(EngineRuntime.Click("IAPManagerInstance/promotionPanel/veteranPackPanel/BuyButton"));
		// Achievement 6 is already held, so the owned pack is refused as soon as it is tapped,
		// with no wait needed.
		Assert.Equal("You can only purchase this item once.", MessageControllerNew.thisInstance.label.text);
		MessageControllerNew.thisInstance.HideButtonClick();
		Assert.True(EngineRuntime.Click("IAPManagerInstance/promotionPanel/CloseButton"));
		Assert.False(store.promotionPanel.activeSelf);
		Assert.True(EngineRuntime.Click("IAPManagerInstance/CloseButton"));
		// Closing the store leaves the store manager inactive.
		Assert.False(IAPManager.isActive);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void AnnouncementsShowOneAfterTheOtherAndATapOpensTheLink()
	{
		ReachMainMenu();
		AnnouncementController announcements = Play.Live<AnnouncementController>();
		EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/AnnouncementsButton");
		Assert.True(Play.Until(() => announcements.mainPanel.activeSelf));
		Assert.True(announcements.announcementButton.interactable);

		// Tapping the image prints the link it opens.
		string printed = Play.Output(() => EngineRuntime.Click("MainMenuServicesCanvas/AnnouncementPanel/Image"));
		Assert.Contains("Application.OpenURL: https://web.studio.example/news/double-credits", printed);
		// Closing one shows the next; closing the last closes the panel.
		EngineRuntime.Click("MainMenuServicesCanvas/AnnouncementPanel/CloseButton");
		Assert.True(announcements.mainPanel.activeSelf);
		printed = Play.Output(() => EngineRuntime.Click("MainMenuServicesCanvas/AnnouncementPanel/Image"));
		Assert.Contains("Application.OpenURL: https://web.studio.example/news/new-ships", printed);
		EngineRuntime.Click("MainMenuServicesCanvas/AnnouncementPanel/CloseButton");
		Assert.False(announcements.mainPanel.activeSelf);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void GooglePlayAchievementsUnlockWhatThePlayerEarned()
	{
		ReachMainMenu();
		// The first visit connected: it is not tried again by itself.
		Assert.Equal(1, PlayerPrefs.GetInt("google_play_service", -1));
		// At level 5, only the achievement named level_5 may unlock, not those named level_10 or
		// ships_3.
		GameState.me.level = 5;

		string printed = Play.Output(() => EngineRuntime.Click("MainMenuServicesCanvas/ServiceButtons/GooglePlayButton"));
		Assert.Contains("Google Play: achievement level_5 unlocked", printed);
		Assert.DoesNotContain("level_10", printed);
		Assert.DoesNotContain("ships_3", printed);
		Assert.Contains("Google Play: achievements screen shown", printed);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void FuelRemindersFollowTheNotificationSetting()
	{
		ReachMainMenu();
		// Three below the maximum, so the reminder is scheduled for 3 times Constants.FUEL_REGEN
		// seconds.
		GameState.me.energy = GameState.me.maxEnergy - 3;

		string printed = Play.Output(() => NotificationController.SetNotificationsState(true));
		Assert.Contains("Notification scheduled in " + 3 * Constants.FUEL_REGEN + " s: Star Battleships: Your Fuel tanks are full.", printed);

		printed = Play.Output(() => {
			// Turning notifications off cancels them all, and the later SetEnergyNotifications
			// call must schedule nothing.
			NotificationController.SetNotificationsState(false);
			NotificationController.SetEnergyNotifications();
		});
		Assert.Contains("Notifications: all cancelled", printed);
		Assert.DoesNotContain("scheduled", printed);
	}
}
