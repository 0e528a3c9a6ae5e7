/*
 * Shows the player's current objective. Show resets the view and posts a request for the player's
 * achievements; ProcessPlayerObjective picks one objective from the reply, and UpdateObjectiveUI
 * fills the requirement rows, progress, claim button and reward from it. The achievement configs
 * are merged once into AchievementDict, which both the selection and the drawing read.
 * currentObjective links what is shown to what is claimed. Claiming posts that objective's
 * achievement id, then ClaimAchievementRewardResult merges the updated records into the player's
 * stored achievements, picks the next objective, redraws, and adds any granted resources to the
 * player's totals and displays.
 */
using LocalizationPackage;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class ObjectivesSystemController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other components can reach it from their Start; Start assigns it again.
    /// </summary>
    public static ObjectivesSystemController current;
    public GameObject mainPanel;
    public Text achievementTitleLabel;
    public Text achievementDescriptionLabel;
    public Text txtClaimButton;
    public GameObject rewardPanel;
    public Image rewardImage;
    public Text rewardAmt;
    public Text noObjectiveText;
    public Button claimBtn;
    public Sprite icoCredits;
    public Sprite icoMineral;
    public Sprite icoGas;
    public Sprite icoUnobtanium;
    public Sprite icoFuel;
    public Sprite icoFuelPvp;

    public Transform objectiveItemPanelsHolder;
    public ObjectiveItemPanel objectiveItemPanelPrefab;
    /// <summary>
    /// Pool of requirement rows. Slot 0 is the panel referenced by objectiveItemPanelPrefab itself,
    /// and further slots are clones appended by GetObjectiveItemPanel.
    /// </summary>
    private List<ObjectiveItemPanel> objectiveItemPanels;

    /// <summary>
    /// Built on the first reply from the achievement configs, keyed by achievement id, with each
    /// achievement's requirements attached; it is null until then.
    /// </summary>
    Dictionary<int, Achievement> AchievementDict;

    /// <summary>
    /// The objective being shown and claimed. It is null when no entry qualifies, or just after a
    /// claim reply whose records are not yet processed.
    /// </summary>
    PlayerAchievement currentObjective;
    private void Start()
    {
        ObjectivesSystemController.current = this;

        objectiveItemPanels = new List<ObjectiveItemPanel>();
        // The referenced panel itself becomes the first pooled row rather than serving only as a
        // template.
        objectiveItemPanels.Add(objectiveItemPanelPrefab);

        rewardPanel.SetActive(false);
        claimBtn.gameObject.SetActive(false);
        noObjectiveText.gameObject.SetActive(false);
        
    }

    void Awake()
    {
        ObjectivesSystemController.current = this;
    }

    public Text txtTitle;

    private void Update()
    {
        // Keyboard shortcut that opens the panel with the click sound; it does not close it.
        if (Input.GetKeyUp (KeyCode.M)) {
            ShowButtonClick ();
        }
    }

    public void ShowButtonClick() {
        AudioManager.current.play_sfx ("UI/sfx_ui_click");
        Show ();
    }

    public void HideButtonClick() {
        AudioManager.current.play_sfx ("UI/sfx_ui_cancel");
        Hide ();
    }

    public void Show()
    {
        UpdateUITranslations();
        if(mainPanel.activeInHierarchy==false)
            mainPanel.SetActive(true);
        MainMenuController.current.ShowLoadingBlocker(false);
        noObjectiveText.gameObject.SetActive(false);
        rewardPanel.SetActive(false);
        claimBtn.gameObject.SetActive(false);

        // Rows from an earlier showing are hidden before the fetch, so old requirements are not
        // visible while the reply is pending.
        HideAllObjectiveItemPanels();

        // The fetch is asynchronous, so the rows, button and reward are filled in only once
        // ProcessPlayerObjective runs.
        PullPlayerObjective();

        var ge = mainPanel.GetComponentInChildren<GEAnim>();
        if(ge!=null)
            ge.MoveIn();

    }

    public void Hide()
    {
        mainPanel.SetActive(false);
    }

    private void PullPlayerObjective()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        // The loading blocker is cleared by ProcessPlayerObjective on success, or by the error
        // handler.
        MainMenuController.current.ShowLoadingBlocker(true);
        BgServer.CreatePost("player/achievement/get", form, null, false, null)
          .Subscribe(
              x =>
              {
                  ProcessPlayerObjective(x);
              },
              ex =>
              {
                  MainMenuController.current.ShowLoadingBlocker(false);
                  BgServer.ErrorResponse(ex, "Error Retrieving Player Achievement");
              }
            );
    }

    /// <summary>
    /// Expects a JSON array of player achievements. An empty array finds no objective, so the
    /// "no objective" text shows.
    /// </summary>
    private void ProcessPlayerObjective(string result)
    {
        MainMenuController.current.ShowLoadingBlocker(false);

        var list = JSON.Parse(result) as JSONArray;


        // Configs are read once per controller. A requirement whose achievement id is unknown is
        // skipped, and a requirement id already attached keeps its first entry.
        if(AchievementDict==null)
        {
            AchievementDict = new Dictionary<int, Achievement>();
            var achCon = GameState.configs["Achievement"] as Hashtable;
            foreach (DictionaryEntry entry in achCon)
            {
                var ach = entry.Value as Achievement;
                if (ach == null)
                    continue;
                AchievementDict.Add(ach.id, ach);
            }

            var archCon = GameState.configs["AchievementRequirement"] as Hashtable;
            foreach (DictionaryEntry entry in archCon)
            {
                var ar = entry.Value as AchievementRequirement;
                if (ar == null)
                    continue;

                Achievement ach;
                if (!AchievementDict.TryGetValue(ar.achievementId, out ach) || ach == null)
                    continue;

                if (ach.AchievementRequirementDict == null)
                    ach.AchievementRequirementDict = new Dictionary<int, AchievementRequirement>();
               
                if(!ach.AchievementRequirementDict.ContainsKey(ar.id))
                    ach.AchievementRequirementDict.Add(ar.id, ar);
            }
        }

        // Reset so that a reply with no qualifying entry shows the no-objective state instead of
        // the previous objective.
        currentObjective = null;
        

        // Takes the first OBJECTIVE entry, in reply order, that is unfinished or finished but
        // unclaimed; entries that are claimed, unknown or of another archtype are passed over. For
        // example, entries [claimed, in progress, unclaimed] select the second.
        foreach (JSONNode node in list)
        {
            PlayerAchievement p = new PlayerAchievement();
            p.id = node["Id"].AsLong;
            p.userId = node["UserId"].AsLong;
            p.achievementId = node["AchievementId"].AsInt;
            p.rewardClaimed = node["RewardClaimed"].AsBool;
            p.isCompleted = node["IsCompleted"].AsBool;
            p.progress = node["Progress"].AsInt;
            p.progressParam = node["ProgressParam"];
            
            if(AchievementDict.ContainsKey(p.achievementId))
            { 
                var ach = AchievementDict[p.achievementId];
                if (ach.archtype == "OBJECTIVE")
                {
                    if (p.isCompleted && p.rewardClaimed)
                        continue;

                    if (!p.isCompleted)
                    {
                        currentObjective = p;
                        break;
                    }

                    if (p.isCompleted && !p.rewardClaimed)
                    {
                        currentObjective = p;
                        break;
                    }
                }
            }

           
        }

        UpdateObjectiveUI();

    }

    private void UpdateObjectiveUI()
    {
        HideAllObjectiveItemPanels();

        // With nothing to show, the rows and reward area are hidden and the no-objective text
        // appears instead.
        if (currentObjective==null)
        {
            Utils.DebugLog("UpdateObjectiveUI: currentObjective is null");
            noObjectiveText.gameObject.SetActive(true);
            objectiveItemPanelsHolder.gameObject.SetActive(false);
            rewardPanel.SetActive(false);
            claimBtn.gameObject.SetActive(false);
            return;
        }

        // Visibility is switched before the checks below, so an achievement that fails them leaves
        // the holder visible with every row hidden.
        noObjectiveText.gameObject.SetActive(false);
        objectiveItemPanelsHolder.gameObject.SetActive(true);
        rewardPanel.SetActive(true);
        claimBtn.gameObject.SetActive(true);

        if (!AchievementDict.ContainsKey(currentObjective.achievementId))
            return ;

        var achieve = AchievementDict[currentObjective.achievementId];
        if (achieve == null)
            return;

        if (achieve.AchievementRequirementDict == null || achieve.AchievementRequirementDict.Count == 0 || achieve.archtype != "OBJECTIVE")
            return;

        //claim button
        if (currentObjective.isCompleted)
        {
            if (currentObjective.rewardClaimed)
            {
                claimBtn.interactable = false;
                txtClaimButton.text = Language.Get("COMPLETED", "Objectives", "COMPLETED");
            }
            else
            {
                claimBtn.interactable = true;
                txtClaimButton.text = Language.Get("CLAIM", "Objectives", "CLAIM");
            }
        }
        else
        {
            claimBtn.interactable = false;
            txtClaimButton.text = Language.Get("IN_PROGRESS", "Objectives", "IN PROGRESS");
        }

        // progressParam is a comma list of requirementId:value pairs. For example, "4:3,9:10"
        // gives {4:"3", 9:"10"}. Empty items, items without a colon, non-numeric ids and repeated
        // ids are skipped, so the first pair for an id wins.
        var dict = new Dictionary<int, string>();
                
        var arr = currentObjective.progressParam.Split(',');
        for(int i=0; i<arr.Length; i++)
        {
            if (arr[i].Length == 0)
                continue;

            var arrProgress = arr[i].Split(':');
            if (arrProgress.Length == 0 || arrProgress.Length == 1)
                continue;

            int key = 0;
            if (!Int32.TryParse(arrProgress[0], out key))
                continue;

            if (dict.ContainsKey(key))
                continue;

            dict.Add(key, arrProgress[1]);
        }

        // Rows are filled in the requirement dictionary's enumeration order, and pooled panels are
        // reused by index.
        int index = 0;
        foreach(AchievementRequirement ar in achieve.AchievementRequirementDict.Values)
        {
            if (ar == null)
                continue;

            Utils.DebugLog("ar.requirementDescription is " + ar.requirementDescription);

            var p = GetObjectiveItemPanel(index);
            p.objectiveDescriptionLabel.text = ar.requirementDescription;

            Utils.DebugLog("p.objectiveDescriptionLabel.text is " + p.objectiveDescriptionLabel.text);

            // A requirement with no entry in progressParam gets an empty progress label and no
            // tick.
            if (dict.ContainsKey(ar.id))
                GeneratePlayerProgressString(dict[ar.id], ar, p);
            else
            {
                p.tickImage.gameObject.SetActive(false);
                p.objectiveProgressLabel.text = string.Empty;
            }

            index+=1;
        }

        // The reward icon and amount appear only when rewardParamString yields a reward type that
        // parses as a number.
        if (!UpdateObjectiveRewardUI(achieve))
        {
            rewardImage.gameObject.SetActive(false);
            rewardAmt.gameObject.SetActive(false);
        }
        else
        {
            rewardImage.gameObject.SetActive(true);
            rewardAmt.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Compares the player's value with the requirement count. "3" against "5" shows " (3 / 5)"
    /// with no tick, while "5" or more shows the tick and hides the label. If either string is not
    /// an integer, the row keeps whatever tick and label state it already had.
    /// </summary>
    private void GeneratePlayerProgressString(string progressParam, AchievementRequirement ar, ObjectiveItemPanel p)
    {
        if (p == null)
            return;

        int playerProgress = 0;
        int achieveProgress = 0;
        if (!Int32.TryParse(progressParam, out playerProgress))
            return;

        if (!Int32.TryParse(ar.requirementCount, out achieveProgress))
            return;
        
        
        if(playerProgress>=achieveProgress)
        {
            p.tickImage.gameObject.SetActive(true);
            p.objectiveProgressLabel.gameObject.SetActive(false);
        }
        else
        {
            p.tickImage.gameObject.SetActive(false);
            p.objectiveProgressLabel.gameObject.SetActive(true);
            p.objectiveProgressLabel.text = " (" + playerProgress +" / " + achieveProgress + ")";
        }
        
    }

    public void ClaimAchievementRewardButtonClick()
    {
        // Disabled first so a second claim cannot be sent while the request is in flight; the
        // error path enables it again.
        claimBtn.interactable = false;
        ClaimAchievementReward();
    }

    void ClaimAchievementReward ()
	{
        if (currentObjective == null)
            return;

		var form = new WWWForm ();
		form.AddField ("token", GameState.token);
		form.AddField ("achievementId", currentObjective.achievementId.ToString ());

		MainMenuController.current.ShowLoadingBlocker (true);

		BgServer.CreatePost ("player/achievement/get_reward", form, null, false, null)
			.Subscribe (
				x => {
					ClaimAchievementRewardResult (x);
				},
				ex => {
                    MainMenuController.current.ShowLoadingBlocker (false);
                    claimBtn.interactable = true;
                    BgServer.ErrorResponse (ex, "Error Collecting Player Achievement Reward", true);
				}
			);
	}

	 void ClaimAchievementRewardResult (string result) {

        Utils.DebugLog("ClaimAchievementRewardResult");
        Utils.DebugLog(result);
        MainMenuController.current.ShowLoadingBlocker (false);
		// Cleared so that the next objective comes only from the updated records in this reply.
		currentObjective = null;

		JSONNode js = JSON.Parse (result);

		// Each updated record replaces the stored one with the same record Id, or is added and
		// flagged isNewAchievement. There is no break, unlike in ProcessPlayerObjective, so the
		// last qualifying OBJECTIVE record in the array becomes current.
		if (js ["UpdatedAchievements"] != null) {
			Dictionary<long, PlayerAchievement> dict = GameState.me.achievements;
			bool foundNew = false;
            for (int i = 0; i < js["UpdatedAchievements"].Count; i++)
            {

                PlayerItemUnlock p = new PlayerItemUnlock ();
                p.itemId = js ["UpdatedAchievements"] [i] ["Id"].AsInt;

                PlayerAchievement a = new PlayerAchievement ();
                a.id = js ["UpdatedAchievements"] [i] ["Id"].AsLong;
                a.userId = js ["UpdatedAchievements"] [i] ["UserId"].AsLong;
                a.achievementId = js ["UpdatedAchievements"] [i] ["AchievementId"].AsInt;
                a.rewardClaimed = js ["UpdatedAchievements"] [i] ["RewardClaimed"].AsBool;
                a.isCompleted = js ["UpdatedAchievements"] [i] ["IsCompleted"].AsBool;
                a.progress = js ["UpdatedAchievements"] [i] ["Progress"].AsInt;
                a.progressParam = js ["UpdatedAchievements"] [i] ["ProgressParam"];

				if (dict.ContainsKey (a.id)) {
					dict [a.id] = a;
				} else {
					dict.Add (a.id, a);
                    foundNew = true;
                    a.isNewAchievement = true;
                }


                if (AchievementDict.ContainsKey(a.achievementId))
                {
                    var ach = AchievementDict[a.achievementId];
                    if (ach.archtype == "OBJECTIVE")
                    {
                        if (!a.isCompleted)
                        {
                            currentObjective = a;
                        }

                        if (a.isCompleted && !a.rewardClaimed)
                        {
                            currentObjective = a;
                        }
                    }
                }
            }
			

			// The panel is redrawn only when the reply lists updated records; without them
			// currentObjective stays null while the panel keeps what it drew before.
			UpdateObjectiveUI ();
            if (foundNew)
            {
                MessageControllerNew.ShowSystemNotice("New Objective Unlocked!", 2f);
            }
        }
        else {
            Utils.DebugLog(" UpdatedAchievements is null");
        }

        
        // Each resource gain present in the reply is added to the local player state, and its
        // display is refreshed; a missing key leaves that resource unchanged.
        if (js["CreditsGain"] != null) {
            int creditsGain = js["CreditsGain"].AsInt;
            GameState.me.credits += creditsGain;
            ResourcesPanel.current.UpdateIngameCurrencyDisplay (GameState.me.credits);
        }

        if (js["MineralGain"] != null) {
            int mineralGain = js["MineralGain"].AsInt;
            GameState.me.mineral += mineralGain;
            ResourcesPanel.current.UpdateMineralDisplay (GameState.me.mineral);
        }

        if (js["GasGain"] != null) {
            int gasGain = js["GasGain"].AsInt;
            GameState.me.gas += gasGain;
            ResourcesPanel.current.UpdateGasDisplay (GameState.me.gas);
        }

        if (js["UnobtainiumGain"] != null) {
            int unobtainiumGain = js["UnobtainiumGain"].AsInt;
            GameState.me.unobtanium += unobtainiumGain;
            ResourcesPanel.current.UpdatePremiumCurrencyDisplay (GameState.me.unobtanium);
        }

        if (js["FuelGain"] != null) {
            int fuelGain = js["FuelGain"].AsInt;
            GameState.me.AddExploreEnergy(fuelGain);
            MainMenuController.current.UpdateEnergyBar ();
        }

        if (js["FuelPvpGain"] != null) {
            int fuelPvpGain = js["FuelPvpGain"].AsInt;
            GameState.me.AddPVPEnergy(fuelPvpGain);
            MainMenuController.current.UpdateEnergyBarPvp ();
        }
    }

    public bool UpdateObjectiveRewardUI(Achievement a)
    {
        // Only the first comma-separated item is used, read as type:amount. For example,
        // "2:100,5:1" casts 2 to a resource type and shows "100".
        if (a.rewardParamString == null || a.rewardParamString.Length == 0)
            return false;

        var arr = a.rewardParamString.Split(',');
        if (arr.Length == 0)
            return false;

        var arr2 = arr[0].Split(':');

        int rewardType = 0;
        if (!Int32.TryParse(arr2[0], out rewardType))
            return false;
        
        Constants.RESOURCE_TYPE type = (Constants.RESOURCE_TYPE)rewardType;

        // A type outside these cases keeps the previous sprite, and the method still returns true.
        switch (type)
        {
            case Constants.RESOURCE_TYPE.CREDITS:
                rewardImage.sprite = icoCredits;
                break;
            case Constants.RESOURCE_TYPE.EXPLORE_FUEL:
                rewardImage.sprite = icoFuel;
                break;
            case Constants.RESOURCE_TYPE.PVP_FUEL:
                rewardImage.sprite = icoFuelPvp;
                break;
            case Constants.RESOURCE_TYPE.MINERAL:
                rewardImage.sprite = icoMineral;
                break;
            case Constants.RESOURCE_TYPE.UNOBTAINIUM:
                rewardImage.sprite = icoUnobtanium;
                break;
            case Constants.RESOURCE_TYPE.GAS:
                rewardImage.sprite = icoGas;
                break;
        }

        rewardAmt.text = arr2[1];
        
         return true;

    }

    /// <summary>
    /// An index inside the pool reuses that row. A higher index clones the prefab under the holder
    /// with unit scale and zeroed position and rotation, then appends it to the pool.
    /// </summary>
    ObjectiveItemPanel GetObjectiveItemPanel(int index)
    {
        ObjectiveItemPanel o = null;
        if (index < objectiveItemPanels.Count)
        {
            o = objectiveItemPanels[index];

        }
        else
        {
            o = Instantiate(objectiveItemPanelPrefab);
            o.gameObject.transform.SetParent(objectiveItemPanelsHolder);
            o.transform.localScale = Vector3.one;
            o.GetComponent<RectTransform>().localPosition = Vector3.zero;
            o.GetComponent<RectTransform>().localRotation = Quaternion.identity;
            objectiveItemPanels.Add(o);
        }
        o.gameObject.SetActive(true);
        o.objectiveDescriptionLabel.text = "123abc";
        return o;
    }
    void HideAllObjectiveItemPanels()
    {
        for (int i = 0; i < objectiveItemPanels.Count; i++)
        {
            objectiveItemPanels[i].gameObject.SetActive(false);
        }
    }

    #region Localization
    public void UpdateUITranslations()
    {
        try
        {
            // A failed lookup is only logged as a warning, so Show carries on.
            txtTitle.text = LocalizationPackage.Language.Get("OBJECTIVES", "Objectives");
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning(ex);
        }
    }
    #endregion
}
