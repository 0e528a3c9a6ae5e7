/*
 * Drives the achievements window as a MonoBehaviour reachable through the static current field.
 * Show opens the panel and requests the player's achievements from the server;
 * ProcessPlayerAchievements rebuilds the shared GameState.me.achievements map from the reply and
 * calls UpdateAchievementUI. UpdateAchievementUI sorts the records and instantiates one
 * AchievementItemPanel prefab per visible record into the daily, long-term or social scroll
 * container. ClaimAchievementReward posts a claim; its result handler merges the returned records
 * into the same map, redraws, and adds the returned resource gains to the player's totals. Both
 * redraw paths share the lazily built AchievementDict lookup of config achievements.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using SimpleJSON;

public class AchievementSystemController : MonoBehaviour
{
	/// <summary>
	/// Set in both Awake and Start; Awake runs first, so other scripts can use it from their own
	/// Start.
	/// </summary>
	public static AchievementSystemController current;
	
	public GameObject mainPanel;
	
	public GameObject dailyTab;
	public GameObject longtermTab;
	public GameObject socialTab;
	
	public ScrollRect dailyContainer;
	public ScrollRect longtermContainer;
	public ScrollRect socialContainer;
	
	public Toggle dailyToggle;
	
    public Sprite icoCredits;
    public Sprite icoMineral;
    public Sprite icoGas;
    public Sprite icoUnobtanium;
    public Sprite icoFuel;
    public Sprite icoFuelPvp;
	
	public Button TwitterClaimBtn;
	public Text TwitterClaimBtnText;
	public Button CalbeviaFBClaimBtn;
	public Text CalbeviaFBClaimBtnText;
	public Button GameFBClaimBtn;
	public Text GameFBClaimBtnText;
	/// <summary>
	/// Config achievement ids of the SOCIAL2 achievements that UpdateAchievementUI maps to the
	/// three fixed claim buttons above instead of list panels.
	/// </summary>
	public const int twitterAchievementId = 165;
	public const int calbeviaLikeAchievementId = 166;
	public const int gameLikeAchievementId = 167;
	
	/// <summary>
	/// These three flags are only ever set to true, by UpdateAchievementUI when the matching social
	/// achievement is already claimed.
	/// </summary>
	[HideInInspector]
	public bool hasClaimedTwitterAchievement = false;
	[HideInInspector]
	public bool hasClaimedCalbeviaLikeAchievement = false;
	[HideInInspector]
	public bool hasClaimedGameLikeAchievement = false;
	
	/// <summary>
	/// Maps config achievement id to Achievement. It is built on first use by whichever of
	/// ProcessPlayerAchievements or UpdateAchievementUI runs first. Building it also fills each
	/// Achievement's AchievementRequirementDict, so the requirement maps live on the shared config
	/// objects themselves.
	/// </summary>
	private Dictionary<int, Achievement> AchievementDict = null;
	
	void Start() 
	{
		current = this;	
	}
	
	void Awake()
	{
		current = this;
    }

    void Update()
    {
    }

    public void ShowButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);
        Show();
    }

    public void HideButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);
        Hide();
    }

    /// <summary>
    /// Order matters: the loading blocker is cleared, old item panels are removed, then
    /// PullPlayerAchievements raises the blocker again until the server replies.
    /// </summary>
    public void Show()
    {
		UpdateUITranslations();
		if (mainPanel.activeInHierarchy == false)
    	{
			mainPanel.SetActive(true);
		}
		
		MainMenuController.current.ShowLoadingBlocker(false);
		
		ClearAchievementPanels();
		
		PullPlayerAchievements();
		
		GEAnim an = mainPanel.GetComponentInChildren<GEAnim>();
		if (an != null) an.MoveIn();
		
		// Setting the toggle before ShowTab keeps the tab toggles in step with the tab that is
		// actually shown.
		dailyToggle.isOn = true;
		ShowTab(TAB_TYPE.Daily);
	}
	
    public void Hide()
    {
		mainPanel.SetActive(false);
	}
	
	private void PullPlayerAchievements()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		
		MainMenuController.current.ShowLoadingBlocker(true);
		// The success path hands off to ProcessPlayerAchievements, which lowers the blocker
		// itself. The error path must lower it here, or the blocker would stay up.
		BgServer.CreatePost ("player/achievement/get", form, null, false, null).Subscribe((string result)=> {
			ProcessPlayerAchievements(result);
		}, ex =>
		{
			MainMenuController.current.ShowLoadingBlocker(false);
			BgServer.ErrorResponse(ex, "Error Retrieving Player Achievement", false);
		});
	}
	
	private void ProcessPlayerAchievements(string result)
	{
		MainMenuController.current.ShowLoadingBlocker(false);
		
		// This is the player's shared map, keyed by the player-achievement record id rather than
		// the config id. It is emptied so that the server reply fully replaces it.
		Dictionary<long, PlayerAchievement> dict = GameState.me.achievements;
		
		//remove all existing items
		dict.Clear();
		
		// The reply is expected to be a JSON array of player-achievement records.
		JSONArray objects = JSONNode.Parse(result) as JSONArray;
		// An empty reply returns before UpdateAchievementUI, so the panels cleared by Show stay
		// empty.
		if (objects.Count == 0)
		{
			return;
		}
		
		if (AchievementDict == null)
		{
			AchievementDict = new Dictionary<int, Achievement>();
				
			Hashtable achievementDict = GameState.configs["Achievement"] as Hashtable;
			foreach (DictionaryEntry de in achievementDict)
			{
				Achievement a = de.Value as Achievement;
				if (a == null) continue;
				AchievementDict.Add(a.id, a);
			}
			
			Hashtable achievementRequirementDict = GameState.configs["AchievementRequirement"] as Hashtable;
			foreach (DictionaryEntry de in achievementRequirementDict)
			{
				AchievementRequirement ar = de.Value as AchievementRequirement;
				if (ar == null) continue;
				
				Achievement relatedAchievement = AchievementDict[ar.achievementId];
				if (relatedAchievement == null) continue;
				
				if (relatedAchievement.AchievementRequirementDict == null)
				{
					relatedAchievement.AchievementRequirementDict = new Dictionary<int, AchievementRequirement>();
				}
				
				// A requirement id already attached to the achievement is skipped rather than
				// added twice.
				if (relatedAchievement.AchievementRequirementDict.ContainsKey(ar.id) == false)
					relatedAchievement.AchievementRequirementDict.Add(ar.id, ar);
			}
		}
		
		foreach(JSONNode o in objects)
		{
			PlayerAchievement pa = new PlayerAchievement();
			
			pa.id = o["Id"].AsLong;
			pa.userId = o["UserId"].AsLong;
			pa.achievementId = o["AchievementId"].AsInt;
			pa.rewardClaimed = o["RewardClaimed"].AsBool;
			pa.isCompleted = o["IsCompleted"].AsBool;
			pa.progress = o["Progress"].AsInt;
			pa.progressParam = o["ProgressParam"];
			
			// Indexer assignment, so a repeated record id keeps the last record in the array.
			dict[pa.id] = pa;
		}
		
		UpdateAchievementUI();
	}
	
	/// <summary>
	/// Builds the " (done / needed)" suffix shown after a requirement's description. REACH_LEVEL_X
	/// gets no suffix, and nor does any value that fails to parse as an int. Progress is capped at
	/// the requirement: with progressParam "7" and requirementCount "5" the result is " (5 / 5)".
	/// </summary>
	private string GeneratePlayerProgressString(string progressParam, AchievementRequirement ar)
	{
		string progressStr = string.Empty;
		
		switch(ar.requirementType)
		{
		case "REACH_LEVEL_X":
			break;
		default:
			{
				int resultProgress = 0;
				int requirement = 0;
				if (int.TryParse(progressParam, out resultProgress) == false)
					break;
				
				if (int.TryParse(ar.requirementCount, out requirement) == false)
					break;
				
				if (resultProgress > requirement) resultProgress = requirement;
				
				progressStr = " (" + resultProgress +" / "+ requirement + ")" ;
			}
			break;
		}
		
		return progressStr;
	}
	
	/// <summary>
	/// The reply is handled by ClaimAchievementRewardResult; the loading blocker stays up until
	/// that reply or an error arrives.
	/// </summary>
	public void ClaimAchievementReward(int achievementId)
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("achievementId", achievementId.ToString());
		
		MainMenuController.current.ShowLoadingBlocker(true);
		BgServer.CreatePost ("player/achievement/get_reward", form, null, false, null).Subscribe((string result)=> {
			ClaimAchievementRewardResult(result);
		}, ex =>
		{
			MainMenuController.current.ShowLoadingBlocker(false);
			BgServer.ErrorResponse(ex, "Error Collecting Player Achievement Reward", true);
		});
	}

	private void ClaimAchievementRewardResult(string result)
	{
		Utils.DebugLog("ClaimAchievementRewardResult");
		Utils.DebugLog(result);
		
		MainMenuController.current.ShowLoadingBlocker(false);
		
		JSONNode jNode = JSONNode.Parse(result);
		
		// The reply may carry the updated player-achievement records, plus optional per-resource
		// gain fields handled below.
		if (jNode["UpdatedAchievements"] != null)
		{
			Dictionary<long, PlayerAchievement> paList = GameState.me.achievements;
			
			bool foundNewAchievement = false;
			bool foundOldUnclaimed = false;
			for(int i = 0; i < jNode["UpdatedAchievements"].Count; ++i)
			{
				PlayerItemUnlock pu = new PlayerItemUnlock();
				pu.itemId = jNode["UpdatedAchievements"][i]["Id"].AsInt;
				
				PlayerAchievement pa = new PlayerAchievement();
				
				pa.id = jNode["UpdatedAchievements"][i]["Id"].AsLong;
				pa.userId = jNode["UpdatedAchievements"][i]["UserId"].AsLong;
				pa.achievementId = jNode["UpdatedAchievements"][i]["AchievementId"].AsInt;
				pa.rewardClaimed = jNode["UpdatedAchievements"][i]["RewardClaimed"].AsBool;
				pa.isCompleted = jNode["UpdatedAchievements"][i]["IsCompleted"].AsBool;
				pa.progress = jNode["UpdatedAchievements"][i]["Progress"].AsInt;
				pa.progressParam = jNode["UpdatedAchievements"][i]["ProgressParam"];
				
				// A known record is replaced by a fresh object, so flags set on the old object,
				// such as isNewAchievement, are not carried over. An unknown record is added and
				// marked new, which makes UpdateAchievementUI show its new-achievement marker.
				if (paList.ContainsKey(pa.id))
				{
					paList[pa.id] = pa;
					if (pa.isCompleted && !pa.rewardClaimed)
					{
						foundOldUnclaimed = true;
					}
				}
				else
				{
					paList.Add(pa.id, pa);
					foundNewAchievement = true;
					
					pa.isNewAchievement = true;
				}
			}

			UpdateAchievementUI();
			
			// A newly completed but unclaimed existing record takes precedence, so at most one
			// notice is shown.
			if (foundOldUnclaimed)
			{
				MessageControllerNew.ShowSystemNotice("Achievement Completed!", 2f);
			}
			else if (foundNewAchievement)
			{
				MessageControllerNew.ShowSystemNotice("New Achievement Unlocked!", 2f);
			}
		}
		else
		{
			Utils.DebugLog(" UpdatedAchievements is null");
		}
		
	
		//update the resources UI here
		if (jNode["CreditsGain"] != null)
		{
			int creditsGain = jNode["CreditsGain"].AsInt;
			GameState.me.credits += creditsGain;
			ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		}
		
		if (jNode["MineralGain"] != null)
		{
			int mineralGain = jNode["MineralGain"].AsInt;
			GameState.me.mineral += mineralGain;
			ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
		}
		
		if (jNode["GasGain"] != null)
		{
			int gasGain = jNode["GasGain"].AsInt;
			GameState.me.gas += gasGain;
			ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
		}
		
		if (jNode["UnobtainiumGain"] != null)
		{
			int unobGain = jNode["UnobtainiumGain"].AsInt;
			GameState.me.unobtanium += unobGain;
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		}
		
		if (jNode["FuelGain"] != null)
		{
			int fuelGain = jNode["FuelGain"].AsInt;
			// Fuel goes through AddExploreEnergy / AddPVPEnergy rather than a plain addition, and
			// the energy bar is redrawn afterwards.
			GameState.me.AddExploreEnergy(fuelGain);
			
			MainMenuController.current.UpdateEnergyBar();
		}
		
		if (jNode["FuelPvpGain"] != null)
		{
			int fuelPvpGain = jNode["FuelPvpGain"].AsInt;
			GameState.me.AddPVPEnergy(fuelPvpGain);
			
			MainMenuController.current.UpdateEnergyBarPvp();
		}
	}
	
	/// <summary>
	/// The true argument includes inactive panels. Unity's Destroy takes effect at the end of the
	/// frame, so the old panels are still children while new ones are added in the same frame.
	/// </summary>
	private void ClearAchievementPanels()
	{
		foreach(AchievementItemPanel p in dailyContainer.GetComponentsInChildren<AchievementItemPanel>(true))
		{
			Destroy(p.gameObject);
		}
		
		foreach(AchievementItemPanel p in longtermContainer.GetComponentsInChildren<AchievementItemPanel>(true))
		{
			Destroy(p.gameObject);
		}
		
		foreach(AchievementItemPanel p in socialContainer.GetComponentsInChildren<AchievementItemPanel>(true))
		{
			Destroy(p.gameObject);
		}
	}
	
	/// <summary>
	/// Redraws every list from GameState.me.achievements: the records are sorted, the old panels
	/// cleared, and each record that survives the filters below gets a new panel.
	/// </summary>
	private void UpdateAchievementUI()
	{
		Dictionary<long, PlayerAchievement> paList = GameState.me.achievements;
		
		int unCompletedIndex = 0, completedIndex = 0, socialCompletedIndex = 0;
		
		if (AchievementDict == null)
		{
			AchievementDict = new Dictionary<int, Achievement>();
				
			Hashtable achievementDict = GameState.configs["Achievement"] as Hashtable;
			foreach (DictionaryEntry de in achievementDict)
			{
				Achievement a = de.Value as Achievement;
				if (a == null) continue;
				AchievementDict.Add(a.id, a);
			}
			
			Hashtable achievementRequirementDict = GameState.configs["AchievementRequirement"] as Hashtable;
			foreach (DictionaryEntry de in achievementRequirementDict)
			{
				AchievementRequirement ar = de.Value as AchievementRequirement;
				if (ar == null) continue;
				
				Achievement relatedAchievement = AchievementDict[ar.achievementId];
				if (relatedAchievement == null) continue;
				
				if (relatedAchievement.AchievementRequirementDict == null)
				{
					relatedAchievement.AchievementRequirementDict = new Dictionary<int, AchievementRequirement>();
				}
				
				relatedAchievement.AchievementRequirementDict.Add(ar.id, ar);
			}
		}
		
		List<PlayerAchievement> pList = new List<PlayerAchievement>(paList.Values);
		// Sorting first sets the order of panels within each container, since unfinished panels
		// are then inserted at increasing sibling indices.
		pList.Sort(SortAchievement);
		
		ClearAchievementPanels();
		
		foreach(PlayerAchievement pa in pList)
		{
			// A record is skipped when its config achievement is unknown, has no requirements, or
			// is of archtype OBJECTIVE.
			if (AchievementDict.ContainsKey(pa.achievementId) == false)
				continue;
			
			Achievement a = AchievementDict[pa.achievementId];
			if (a == null) continue;
			
			if (a.AchievementRequirementDict == null || a.AchievementRequirementDict.Count == 0)
				continue;
			
			if (a.archtype == "OBJECTIVE")
				continue;
			
			// SOCIAL2 achievements never get list panels. They only relabel their fixed button as
			// completed and set the matching flag once claimed.
			if (a.archtype == "SOCIAL2")
			{
				if (pa.rewardClaimed)
				{
					switch(pa.achievementId)
					{
						case twitterAchievementId:
						TwitterClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
						hasClaimedTwitterAchievement = true;
						break;
						
						case calbeviaLikeAchievementId:
						CalbeviaFBClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
						hasClaimedCalbeviaLikeAchievement = true;
						break;
						
						case gameLikeAchievementId:
						GameFBClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
						hasClaimedGameLikeAchievement = true;
						break;
					}
				}
				
				continue;
			}
			
			// Finished and claimed achievements stay visible only in the daily list, where they
			// are shown greyed out; other archtypes drop them.
			if (a.archtype != "DAILY" && pa.isCompleted && pa.rewardClaimed) continue;
			
			GameObject go = Instantiate(Resources.Load("GUI/Panels/AchievementItemPanel")) as GameObject;
			AchievementItemPanel p = go.GetComponent<AchievementItemPanel>();
			if (p == null) continue;
			
			p.achievementTitleLabel.text = a.title;
			
			// There are three button states: claimed (disabled, COMPLETED, overlay shown),
			// completed but unclaimed (enabled, CLAIM) and unfinished (disabled, IN PROGRESS).
			if (pa.isCompleted)
			{
				if (pa.rewardClaimed)
				{
					p.claimBtn.interactable = false;
					p.txtClaimButton.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
					p.completedOverlay.gameObject.SetActive(true);
				}
				else
				{
					p.claimBtn.interactable = true;
					p.txtClaimButton.text = LocalizationPackage.Language.Get("CLAIM", "Objectives", "CLAIM");
				}
			}
			else
			{
				p.claimBtn.interactable = false;
				p.txtClaimButton.text = LocalizationPackage.Language.Get("IN_PROGRESS", "Objectives", "IN PROGRESS");
			}
			
			// progressParam holds comma-separated "requirementId:value" pairs. For example,
			// "12:3,13:1" gives {12:"3", 13:"1"}. Pairs with no colon or a non-numeric id are
			// skipped, and for a repeated id the first pair wins.
			Dictionary<int,string> progressDict = new Dictionary<int, string>();
			
			string[] progressParamArr = pa.progressParam.Split(',');
			foreach(string cp in progressParamArr)
			{
				if (cp.Length == 0) continue;
				
				string[] ca = cp.Split(':');
				if (ca.Length == 0 || ca.Length == 1) continue;
				
				int reqid = 0;
				if (int.TryParse(ca[0], out reqid) == false)
					continue;
				
				if (progressDict.ContainsKey(reqid)) continue;
				
				progressDict.Add(reqid, ca[1]);
			}
			
			// One line per requirement, joined by newlines, each followed by its progress suffix
			// when the record has a value for that requirement id, e.g. "Win battles (3 / 5)".
			string description = string.Empty;
			foreach(AchievementRequirement ar in a.AchievementRequirementDict.Values)
			{
				if (ar == null) continue;
				
				if (description != string.Empty)
					description += "\n";
				
				description += ar.requirementDescription;
				
				if (progressDict.ContainsKey(ar.id))
					description += GeneratePlayerProgressString(progressDict[ar.id], ar);
			}
			
			// The panel keeps the config id, not the record id.
			p.achievementId = a.id;
			p.achievementDescriptionLabel.text = description;
			
			if (pa.isNewAchievement)
			{
				p.newAchievementNotification.SetActive(true);
			}
			
			bool hasReward = UpdateAchievementRewardUI(a, p);
			if (hasReward == false)
			{
				p.rewardImage.gameObject.SetActive(false);
				p.rewardAmt.gameObject.SetActive(false);
			}
			
			// Here "completed" means finished and claimed; a finished but unclaimed achievement
			// still counts as open.
			bool isCompleted = pa.isCompleted && pa.rewardClaimed;
			
			// DAILY goes to the daily list, SOCIAL to the social list, and every other archtype to
			// the long-term list; the order of case labels does not affect this. Open entries are
			// inserted at a running per-container index so they stay in sorted order at the top,
			// while claimed ones move to the end.
			switch(a.archtype)
			{
				case "DAILY":
				{
					p.gameObject.transform.SetParent(dailyContainer.content.transform, false);
					if (isCompleted)
					{
						p.gameObject.transform.SetAsLastSibling();
					}
					else
					{
						p.gameObject.transform.SetSiblingIndex(unCompletedIndex);
						unCompletedIndex++;
					}
				}
				break;
			
				default:
				{
					p.gameObject.transform.SetParent(longtermContainer.content.transform, false);
					if (isCompleted)
					{
						p.gameObject.transform.SetAsLastSibling();
					}
					else
					{
						p.gameObject.transform.SetSiblingIndex(completedIndex);
						completedIndex++;
					}
				}
				break;
				
				case "SOCIAL":
				{
					p.gameObject.transform.SetParent(socialContainer.content.transform, false);
					if (isCompleted)
					{
						p.gameObject.transform.SetAsLastSibling();
					}
					else
					{
						p.gameObject.transform.SetSiblingIndex(socialCompletedIndex);
						socialCompletedIndex++;
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Comparer for List.Sort: higher config ordering first, and equal ordering falls back to
	/// ascending id. For example, ordering 5 sorts before ordering 2, and with equal ordering id 10
	/// sorts before id 12. Nulls, unknown configs and any exception compare as equal (0).
	/// </summary>
	private int SortAchievement(PlayerAchievement x, PlayerAchievement y)
	{
		try
		{
			if (x == null || y == null)
				return 0; 
			
			if (AchievementDict == null)
				return 0;
			
			if (AchievementDict.ContainsKey(x.achievementId) == false ||
				AchievementDict.ContainsKey(y.achievementId) == false)
				return 0;
			
			if (AchievementDict[x.achievementId].ordering == AchievementDict[y.achievementId].ordering)
			{
				if (AchievementDict[x.achievementId].id == AchievementDict[y.achievementId].id)
					return 0;
				return AchievementDict[x.achievementId].id < AchievementDict[y.achievementId].id ? -1 : 1;
			}
			else
			{
				return AchievementDict[x.achievementId].ordering < AchievementDict[y.achievementId].ordering ? 1 : -1;
			}
		}
		catch(System.Exception)
		{
		}
		
		return 0; 
	}
	
	/// <summary>
	/// Shows only the first reward in rewardParamString, which is read as comma-separated
	/// "type:amount" entries. For "2:500,3:10", only "2:500" is used: 2 is cast to
	/// Constants.RESOURCE_TYPE to pick the icon, and "500" becomes the amount text. A type with no
	/// case here keeps the prefab's sprite. Returning false makes the caller hide the reward icon
	/// and amount.
	/// </summary>
	public bool UpdateAchievementRewardUI(Achievement a, AchievementItemPanel p)
	{
		if (a.rewardParamString == null || a.rewardParamString.Length == 0)
			return false;
		
		string[] p1 = a.rewardParamString.Split(',');
		if (p1.Length == 0)
			return false;
			
		string[] p2 = p1[0].Split(':');
		
		int resourceType = 0;
		if (int.TryParse(p2[0], out resourceType) == false)
			return false;
		
		switch((Constants.RESOURCE_TYPE)resourceType)
		{
			case Constants.RESOURCE_TYPE.CREDITS:
			p.rewardImage.sprite = icoCredits;
			break;
			
			case Constants.RESOURCE_TYPE.EXPLORE_FUEL:
			p.rewardImage.sprite = icoFuel;
			break;
			
			case Constants.RESOURCE_TYPE.PVP_FUEL:
			p.rewardImage.sprite = icoFuelPvp;
			break;
			
			case Constants.RESOURCE_TYPE.MINERAL:
			p.rewardImage.sprite = icoMineral;
			break;
			
			case Constants.RESOURCE_TYPE.UNOBTAINIUM:
			p.rewardImage.sprite = icoUnobtanium;
			break;
			
			case Constants.RESOURCE_TYPE.GAS:
			p.rewardImage.sprite = icoGas;
			break;
		}
		
		p.rewardAmt.text = p2[1];
		
		return true;
	}
	
	private void HideTabs()
	{
		dailyTab.SetActive(false);
		longtermTab.SetActive(false);
		socialTab.SetActive(false);
	}
	
	public enum TAB_TYPE
	{
		Daily,
		LongTerm,
		Social,
	}
	
    private struct PlayerAchievementProgress
    {
        private int requirementId;
        private string progress;
    }
	
	/// <summary>
	/// Hides all tabs, then activates the chosen one and makes it the last sibling, so it draws
	/// above the others.
	/// </summary>
	public void ShowTab(TAB_TYPE type)
	{
		HideTabs();
		
		switch(type)
		{
			case TAB_TYPE.Daily:
			{
				if (dailyTab.activeInHierarchy == false)
				{
					dailyTab.SetActive(true);
				}

				dailyTab.transform.SetAsLastSibling();
			}
			break;
			
			case TAB_TYPE.LongTerm:
			{
				if (longtermTab.activeInHierarchy == false)
				{
					longtermTab.SetActive(true);
				}
				
				longtermTab.transform.SetAsLastSibling();
			}
			break;
			
			case TAB_TYPE.Social:
			{
				if (socialTab.activeInHierarchy == false)
				{
					socialTab.SetActive(true);
				}

				socialTab.transform.SetAsLastSibling();
			}
			break;
		}
	}
	
	public Text txtTitle;
	public Text txtDailyTitle;
	public Text txtLongTermTitle;
	public Text txtSocialTitle;
	/// <summary>
	/// Any exception, such as an unassigned Text reference, is logged as a warning so that Show
	/// still continues.
	/// </summary>
	public void UpdateUITranslations()
	{
		try
		{
			txtTitle.text = LocalizationPackage.Language.Get("ACHIEVEMENTS", "Objectives", "ACHIEVEMENTS");
			txtDailyTitle.text = LocalizationPackage.Language.Get("DAILY", "Objectives", "Daily");
			txtLongTermTitle.text = LocalizationPackage.Language.Get("MISSIONS", "Objectives", "Missions");
			txtSocialTitle.text = LocalizationPackage.Language.Get("SOCIAL", "Objectives", "Social");
		}
		catch(System.Exception ex)
		{
			Debug.LogWarning(ex);
		}
	}
}
