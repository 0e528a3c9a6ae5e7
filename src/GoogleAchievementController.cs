/*
 * Loads achievement rules from a bundled JSON resource, connects to Google Play Games once the
 * tutorial is done, unlocks each achievement whose threshold the player meets, then shows the
 * Google achievements screen. Awake subscribes to the connection events and may start an automatic
 * connection. A button tap sets showUICalled and either triggers at once or connects, and the
 * connection-result handler then calls TriggerAchievements. The shared
 * GameState.googlePlayServiceInitialized flag and handlersSubscribed together make only the
 * subscribing instance unsubscribe in OnDestroy.
 */
using SA.Common.Pattern;
using SimpleJSON;
using UnityEngine;

public class GoogleAchievementController : MonoBehaviour {

    /// <summary>
    /// Read as an "achievements" array whose entries carry "type", "value" and optionally
    /// "google_id". When left unassigned it is filled from Resources in Awake.
    /// </summary>
    public JSONClass AchievementsJSON;
    public GameObject GooglePlayButton;
    /// <summary>
    /// Set only by the button handler and cleared by TriggerAchievements, so a connection that
    /// succeeds without a tap unlocks and shows nothing.
    /// </summary>
    private bool showUICalled = false;
    private bool handlersSubscribed = false;

    private void Awake() {
        GooglePlayButton.SetActive(true);
        if (AchievementsJSON == null) {
            var file = (TextAsset)Resources.Load("Data/achievements", typeof(TextAsset));
            AchievementsJSON = JSONNode.Parse(file.text) as JSONClass;
        }
        if(AchievementsJSON == null) {
            print("ERROR loading achievements json");
        }
        // achievements are enabled after tutorial
        if(GameState.me == null || GameState.me.tutorial < TutorialController.COMPLETED_TUTORIAL_ID) {
            return;
        }
        if (!GameState.googlePlayServiceInitialized) {
            GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
            GooglePlayConnection.ActionConnectionResultReceived += onGooglePlayConnectionResultReceived;
            GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
            // The flag lives on GameState so later Awake calls do not subscribe the handlers
            // again while this instance is alive.
            GameState.googlePlayServiceInitialized = true;
            handlersSubscribed = true;
        }
        // Once the key exists, whether 1 or 0, no automatic connection is attempted on later
        // loads; only the button connects.
        if(PlayerPrefs.HasKey("google_play_service")) {
            return;
        }else{
            // Players past level 3 with no key are marked 0 without connecting, e.g. a level 4
            // player gets 0 and never auto-connects.
            if (GameState.me != null && GameState.me.level > 3) {
                PlayerPrefs.SetInt("google_play_service", 0);
                return;
            } else {
                // try to connect to the play service. on success it will set a player pref so that we dont have to keep calling this
                GooglePlayConnection.Instance.Connect();
            }
        }
    }
    /// <summary>
    /// Runs for both the automatic and the button-driven connection; writing 1 on success stops
    /// Awake from auto-connecting again.
    /// </summary>
    private void onGooglePlayConnectionResultReceived(GooglePlayConnectionResult result) {
        if (result.IsSuccess) {
            TriggerAchievements();
            PlayerPrefs.SetInt("google_play_service", 1);
        } else {
            PlayerPrefs.SetInt("google_play_service", 0);
        }
    }
    private void OnPlayerDisconnected() {

    }

    private void OnDestroy() {
        // Clearing the shared flag here lets a later instance subscribe again.
        if (handlersSubscribed) {
            GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
            GooglePlayConnection.ActionConnectionResultReceived -= onGooglePlayConnectionResultReceived;
            GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
            GameState.googlePlayServiceInitialized = false;
            handlersSubscribed = false;
        }
    }

    private void OnPlayerConnected() {
    }

    /// <summary>
    /// Called when the user taps the "AchievementsUI" button
    /// </summary>
    public void ShowGoogleAchievementsButtonClick() {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING","General") + "...");
        showUICalled = true;
        ToggleAchievementsSystem();
    }

    private void ToggleAchievementsSystem() {
        MessageControllerNew.ShowMessage("Connecting to Play Service...");
        // When already connected no result event will arrive, so achievements are triggered
        // directly.
        if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
            TriggerAchievements();
        } else {
            GooglePlayConnection.Instance.Connect();
        }
    }
    private void TriggerAchievements() {
        int totalAchievements = AchievementsJSON["achievements"].Count;
        if (!showUICalled) {
            // just making sure
            return;
        }
        showUICalled = false;
        for (var i = 0; i < totalAchievements; i++) {
            // Each value must be integer text; for a "level" entry with value 5, a player at level
            // 7 passes 7 >= 5 and unlocks it.
            var achievementValue = int.Parse(AchievementsJSON["achievements"][i]["value"].Value);
            string achievementType = AchievementsJSON["achievements"][i]["type"].Value;
            switch (achievementType) {
                case "level":
                    if (GameState.me.level >= achievementValue) {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "ship_count":
                    if (GameState.me.ships.Count >= achievementValue) {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "ship_skin_count":
                    if (GameState.me.shipSkins != null && GameState.me.shipSkins.Count >= achievementValue) {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "credit":
                    if (GameState.me.credits >= achievementValue) {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                        
                    }
                    break;
                case "mineral":
                    if (GameState.me.mineral >= achievementValue) {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);

                    }
                    break;
            }
        }
        // The UI is shown after the loop even when no entry qualified.
        SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
    }
    private void UnlockAchievement(JSONNode achievement) {
        if(achievement == null) {
            return;
        }
        // Entries whose google_id lookup compares equal to null are skipped; otherwise its string
        // value is sent.
        if (achievement["google_id"] != null) {
            SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievement(achievement["google_id"].Value);
        }
    }

}
