/*
 * Drives the sortie map scene. On load it fills campaign-node markers from the Stage and StageNode
 * configs, NPC stage markers from the player's stage records, and bounty markers from
 * CombatState.matchups, then places the player's flagship model. Choosing a marker flies the
 * flagship to it; on arrival it opens the target panel for NPC or bounty markers and the campaign
 * panel for node markers. ShowFleetManage then loads the enemy fleet into the fleet panel, and
 * ConfirmAttack posts the chosen fleet to the server, deducts fuel on success, stores a combat
 * backup and loads combat2. The selection fields written by SelectMarker are read by every later
 * step, so SelectMarker must run before ShowFleetManage and ConfirmAttack; flagship and scroll
 * positions persist in PlayerPrefs between visits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class CombinedExploreController : MonoBehaviour {
	/// <summary>
	/// Bounty contracts spent per PvP attack. The same value sets the cost label, gates
	/// ShowFleetManage and InitiatePVP, and is deducted locally in ResPvpStart.
	/// </summary>
	public const int PVPFuelCost = 1;
	
	/// <summary>
	/// Set in Awake to the newest instance. ConfirmAttack passes PostResourceCheckConfirmAttack as
	/// its confirm callback through this reference.
	/// </summary>
	public static CombinedExploreController current;
	
	/// <summary>
	/// Crew config cache loaded lazily by SetPlayerDisplay; because it is static it survives
	/// reloading this scene.
	/// </summary>
	static Hashtable confCrew;

	public bool pvpListRefreshCalled;

	[Header("Panel")]
	public GameObject topPanel;

	[Header("Markers")]
	public CombinedExploreMarker[] npcMarkers;
	public CombinedExploreMarker[] bountyMarkers;
	public CombinedExploreMarker[] clanMarkers;

	[Header("Space Holders")]
	public GameObject spaceSceneHolder;
	public SU_SpaceSceneCamera spaceCamera;
	public GameObject[] mainCanvases;

	[Header("Energy Display")]
	public Text fuelLabel;
	public Text fuelTimeLabel;
	public Image progressFuelBar;
	public Text bountyFuelLabel;
	public Text bountyFuelTimeLabel;
	public Image progressFuelBarPvp;

  [Header("Target Panel References")]
  public CanvasGroup targetPanelCanvasGroup;
	public GameObject resetBountyTargetsPanel;
	public Text resetBountyTargetsCostText;
  public Animator targetPanelAnimator;
  public Image targetPanelAttackBountyImage;
  public Image targetPanelAttackFuelImage;

  [Header("Map Scroll Controller")]
  public ScrollRect mapScrollRect;
  /// <summary>
  /// Baseline captured in Awake. PanMap rotates the camera relative to these, so the yaw offset is
  /// zero while the map sits at its starting scroll position.
  /// </summary>
  private Vector2 originalMapPosition;
  private Vector3 originalMapRotation;

  [Header("Settings References")]
  public Toggle autoCombatToggle;

  [Header("Profile Panel")]
  public Text nameLabel;
  public Text levelLabel;
  public Text expLabel;
  public Slider expBarSlider;
  public Text infamyLabel;
  public Text threatLabel;
  public RawImage playerImage;
  
  [Header("Marker Panel")]
  public Text markerNameLabel;
  public Text markerGuildNameLabel;
  public GameObject markerRightPanel;
  public Text markerRightTextLabel;
  public Text markerRightTextValueLabel;
  public Text markerActionCostLabel;
  public Image[] markerShipsIcons;
  public Sprite[] markerShipsClassIconsLibrary;
  public Sprite[] ratingsIconsLibrary;
  public Sprite markerFrameSpriteYellow;
  public Sprite markerFrameSpriteBlue;
  
  [Header("Holders")]
  public GameObject stageNodesHolder;
  
  /// <summary>
  /// Selection state written by SelectMarker and FlagshipReachedMarker and read by ShowFleetManage,
  /// ConfirmAttack and the Initiate calls. selectedStage serves NPC and node markers;
  /// selectedPvpMatchup serves bounty markers.
  /// </summary>
  private CombinedExploreMarker selectedMarker;
  private Stage selectedStage;
  private PlayerCombatFleet selectedPvpMatchup;
  
  Hashtable configArea;
	Hashtable configStage;
  Hashtable configStageNode;
  
  [Header("Fleet Manage Panel")]
  public GameObject fleetPanel;
  CombinedExploreFleetManagement efm;
  
  private bool isLoading;

  [Header("Ship Portal")]
  public PixelCrushers.DialogueSystem.DialogueDatabase tutorialEn;
  public PixelCrushers.DialogueSystem.DialogueDatabase tutorialZhtw;

  [Header("Flagship")]
	public GameObject flagshipHolder;
	public GameObject flagshipDestination;
	/// <summary>
	/// Spawned in SetPlayerDisplay from the player's flagship ship. The thrusters are an effect
	/// under its EngineHolder child, shown only while the ship flies. isFlagshipMoving blocks a new
	/// selection until FlagshipReachedMarker clears it.
	/// </summary>
	private GameObject flagship;
	private GameObject flagshipThrusters;
	private bool isFlagshipMoving;

	public UnityEngine.UI.GraphicRaycaster SortieMapGR;
	public RectTransform SortieMapScrollContent;

  [Header("Campaign Panel")]
  public GameObject campaignPanel;
  public RawImage campaignPanelImage;
  public Text campaignStageTitle;
  public Text campaignNodeTitle;
  public Text campaignDesc;
  public Text campaignYesFuelValueText;
  public GameObject campaignYesButton;

  public GameObject campaignLockedButton;

  [Header("Tutorial")]
  public GameObject tutorialArrow;
  public GameObject tutorialArrow2;

  [Header("UI Translations")]
  public Text txtReturnToBase;
  public Text txtFormationSettings;
  public Text txtFormation;
  public Text txtAutoCombat;
  public Text txtRangePenalty;
  public Text txtFormationAttack;
  public Text txtFormationCancel;
  public Text txtYourFleet;
  public Text txtEnemyFleet;
  public Text txtAttackDirection;
  public Text txtPlayerAccuracyNone;
  public Text txtEnemyAccuracyNone;
  public Text txtPlayerAccuracy10;
  public Text txtEnemyAccuracy10;
  public Text txtPlayerAccuracy5;
  public Text txtEnemyAccuracy5;
  public Text txtReset;
  public Text txtResetAllBounty;
  public Text txtTargetAttack;
  public Text txtCost;
  public Text txtCampaignPanelYesUseButton;
  public Text txtCampaignPanelCloseButton;
  public Text txtCampaignPanelLockedButton;

	/// <summary>
	/// Runs before Start. The loader is shown at 0 and the main canvases are hidden here;
	/// PreloadElements reverses both once Start has built the map.
	/// </summary>
	void Awake () {
		current = this;
		
		SceneLoaderController.Init();
		SceneLoaderController.ShowLoaderProgress(0);
		
		// Must be read before any scroll event so that PanMap measures from the initial position.
		originalMapPosition = mapScrollRect.normalizedPosition;
		originalMapRotation = spaceCamera.transform.eulerAngles;
		
		isLoading = false;

    fleetPanel.SetActive(true);
    pvpListRefreshCalled = false;
		HideMainCanvas();

		// The target panel is hidden through its CanvasGroup, not deactivated, and Update treats
		// an alpha of 1 as the open state.
		HideTargetPanel();
    campaignPanel.SetActive(false);

		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Sortie");
  }

	/// <summary>
	/// Paired with ShowMainCanvas. The canvases are hidden during loading, while a start request is
	/// pending and before a scene change.
	/// </summary>
	private void HideMainCanvas() {
		for (int i = 0; i < mainCanvases.Length; i++) {
			mainCanvases[i].SetActive(false);
		}
  }

  private void ShowMainCanvas() {
		for (int i = 0; i < mainCanvases.Length; i++) {
			mainCanvases[i].SetActive(true);
		}
  }

  // Use this for initialization
	void Start () {
		// Order matters here: efm must be fetched before any fleet call. RandomizeNPCMarkers
		// caches configStage, which GetActiveStage reads during PopulateStageNodes.
		AudioManager.current.play_bgm("lhomme_pensant", true);
		
		efm = fleetPanel.GetComponent<CombinedExploreFleetManagement>();

    ResourcesPanel.current.UpdateAllDisplay();
    UpdateFuelPanels();

		// Besides the profile labels, this spawns the flagship and restores the saved flagship and
		// scroll positions.
		SetPlayerDisplay();
		PreloadElements();

		RandomizeNPCMarkers();
		RandomizePVPMarkers();
		PopulateStageNodes();
  }
  
  // Update is called once per frame
	void Update () {
		if (Application.loadedLevelName != "explore_combined") { 
			// This is to disable interaction when called via Back Button in 'enlist_ship' scene
			return;
		}
			
		// Escape closes the topmost open overlay, checked in this priority order, one per key
		// press. Only when none is open and no message, shop or purchase popup is active does it
		// return to the main menu.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (Calbevia.Instance && Calbevia.Instance.isOpen) {
				Calbevia.Instance.Close();

			} else if (GetMoreController.current && GetMoreController.current.mainPanel.activeInHierarchy) {
				GetMoreController.current.Hide();

			} else if (CombinedExploreFleetManagement.current && CombinedExploreFleetManagement.current.IsActive()) {
				CombinedExploreFleetManagement.current.Hide();

			} else if (targetPanelCanvasGroup.alpha == 1f) {
        HideTargetPanel();

			} else if (campaignPanel.activeSelf) {
				HideCampaignPanel();

			} else if (ObjectivesSystemController.current && ObjectivesSystemController.current.mainPanel.activeInHierarchy) {
				ObjectivesSystemController.current.HideButtonClick();

			} else if (!MessageControllerNew.isActive
					&& !ShopPopupController.isActive
					&& !PurchaseController.isActive) {
				GoToMainMenu();
			}
		}
	}

	/// <summary>
	/// Returns the first stage, in the enumeration order of stages, that has an enemy fleet,
	/// matches the difficulty, has attempts left today, has stageType 0 and has status 0. Returns
	/// null when none qualifies. A stage with any other status is skipped without ending the
	/// search; for example, records A (status 1) and B (status 0) that both match give B.
	/// </summary>
	Stage GetFurthestStageByDifficulty(int difficulty) {
		Dictionary<long, PlayerStage> stages = GameState.me.stages;
		Stage furthestStage = null;

		foreach (KeyValuePair<long, PlayerStage> entry in stages) {
			Stage currentStage = entry.Value.stage;
			if (currentStage == null) {
				continue;
			}

			if (currentStage.fleet == null || currentStage.fleet.list.Count <= 0) {
				continue;

			} else if (currentStage.difficulty != difficulty) {
				continue;

			} else if (entry.Value.attempt >= entry.Value.dailyLimit) { // Daily limit reached
				continue;

			} else if (entry.Value.stage.stageType != 0) {
				continue;

			} else if (entry.Value.status == 0) { // Not completed yet
				furthestStage = currentStage;
				break;
			}
		}
		
		return furthestStage;
	}

	/// <summary>
	/// Fills npcMarkers in slot order. Slot 0 gets the stage from GetFurthestStageByDifficulty,
	/// tried at difficulty 1, then 2, then 3, and a pulsing yellow frame. The remaining slots take
	/// config stages that have a fleet and a visible player record with attempts left and stageType
	/// 0. Unused slots are hidden.
	/// </summary>
	void RandomizeNPCMarkers () {
		if (configArea == null) {
			configArea = GameState.configs["Area"] as Hashtable;
		}
		if (configStage == null) {
			configStage = GameState.configs["Stage"] as Hashtable;
		}

		Dictionary<long, PlayerStage> stages = GameState.me.stages;
		List<Stage> selectedStages = new List<Stage>();

		Stage additionalStage = null;
		additionalStage = GetFurthestStageByDifficulty(1);
		if (additionalStage == null) {
			additionalStage	= GetFurthestStageByDifficulty(2);
		}
		if (additionalStage == null) {
			additionalStage	= GetFurthestStageByDifficulty(3);
		}

		// Add first stage
		// by default frame color is blue
		npcMarkers[0].frameImage.sprite = markerFrameSpriteBlue;
		// When no stage qualifies, slot 0 keeps the blue frame and is filled by the first regular
		// stage instead.
		if (additionalStage != null) {
			selectedStages.Add(additionalStage);
			npcMarkers[0].frameImage.sprite = markerFrameSpriteYellow;
			npcMarkers[0].frameImageAnimator.Play("Pulsate", 0);
		}

		// Add 4 stages, by order
		foreach (DictionaryEntry entry in configStage) {
			Stage currentStage = entry.Value as Stage;
			if (currentStage.fleet == null || currentStage.fleet.list.Count <= 0) {
				continue;
			}

			foreach(KeyValuePair<long, PlayerStage> entry2 in stages) {
				if (currentStage.id != entry2.Value.stageId) {
					continue;
				}
				else if (entry2.Value.attempt >= entry2.Value.dailyLimit) { // Daily limit reached
					continue;
				}
				else if (entry2.Value.stage == additionalStage) { // Additional stage exists
					continue;
				}
				else if (!entry2.Value.visible) { // Not yet visible
					continue;
				}
				else if (selectedStages.Contains(currentStage)) { // Already on the list
					continue;
				}
				else if (entry2.Value.stage.stageType != 0) {
					continue;
				}

				selectedStages.Add(currentStage);
			}
		}
		
		// Minimum player level per marker slot, indexed by i, so it covers five slots. Example: at
		// level 7, slots 0 to 2 open (levels 1, 1 and 5), while slots 3 and 4 show the level 10
		// and level 15 lock text.
		int[] mapUnlockLevelRequirement = new int[]{1, 1, 5, 10, 15};

		for(int i = 0; i < npcMarkers.Length; i++) {
			if (selectedStages.Count > i && selectedStages[i] != null) {
				npcMarkers[i].gameObject.SetActive(true);
				npcMarkers[i].id = selectedStages[i].id;
				npcMarkers[i].stage = selectedStages[i];
				if (GameState.me.level < mapUnlockLevelRequirement[i]) {
					npcMarkers[i].nameText.text = String.Format(LocalizationPackage.Language.Get("UNLOCKED_AT_LEVEL", "General"), mapUnlockLevelRequirement[i]);
					npcMarkers[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
					npcMarkers[i].ratingImage.gameObject.SetActive(false);
					npcMarkers[i].markerLockedImage.gameObject.SetActive(true);
					for(int j = 0; j < npcMarkers[i].difficultyImages.Length; j++) {
						npcMarkers[i].difficultyImages[j].gameObject.SetActive(false);
					}
				}
				else {
					npcMarkers[i].markerLockedImage.gameObject.SetActive(false);
					npcMarkers[i].GetComponent<UnityEngine.UI.Button>().interactable = true;

					// Picks the fleet ship with the highest level for the marker icon. Ties keep
					// the earlier ship, and if no level is above 0 the first ship is used.
					int mostDangerousShip = 0;
					int mostDangerousLevel = 0;
					for(int k = 0; k < selectedStages[i].fleet.list.Count; k++) {
						if (selectedStages[i].fleet.list[k].ship.level > mostDangerousLevel) {
							mostDangerousShip = k;
							mostDangerousLevel = selectedStages[i].fleet.list[k].ship.level;
						}
					}
					// Lights the first starRating difficulty images; a rating of 2 with three
					// images lights two.
					for(int j = 0; j < npcMarkers[i].difficultyImages.Length; j++) {
						if (j < selectedStages[i].starRating) {
							npcMarkers[i].difficultyImages[j].gameObject.SetActive(true);
						}
						else {
							npcMarkers[i].difficultyImages[j].gameObject.SetActive(false);
						}
					}

					npcMarkers[i].ratingImage.gameObject.SetActive(false);
					// A score of 0 leaves the rating hidden. Any other score indexes
					// ratingsIconsLibrary directly, so the library needs an entry at every score
					// value that occurs.
					foreach(KeyValuePair<long, PlayerStage> entry2 in stages) {
						if (entry2.Value.stageId == selectedStages[i].id) {
							if (entry2.Value.score == 0) break;
							npcMarkers[i].ratingImage.sprite = ratingsIconsLibrary[entry2.Value.score];
							npcMarkers[i].ratingImage.gameObject.SetActive(true);
							break;
						}
					}

					npcMarkers[i].nameText.text = selectedStages[i].translatedName();
					StartCoroutine(Utils.SetTextureAssetBundle(selectedStages[i].fleet.list[mostDangerousShip].ship.Icon, npcMarkers[i].markerImage, Utils.TextureType.Ship, true, true));
				}
			}
			else {
				// Hidden markers are also made non-interactive.
				npcMarkers[i].gameObject.SetActive(false);
				npcMarkers[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
			}
		}
	}

	/// <summary>
	/// Returns the first config stage on the given node that has an enemy fleet and whose player
	/// record has status 0. Stages with no player record, or whose record has another status, are
	/// skipped. Reads configStage, so the Stage config must already be cached. Null means the node
	/// has no playable stage.
	/// </summary>
	public Stage GetActiveStage(int stageNodeId) {
		Dictionary<long, PlayerStage> stages = GameState.me.stages;

		foreach(DictionaryEntry entry in configStage) {
			Stage stage = entry.Value as Stage;
			if (stage.stageNodeId != stageNodeId) {
				continue;
			}

			if (stage.fleet == null || stage.fleet.list.Count <= 0) {
				continue;
			}

			foreach(KeyValuePair<long, PlayerStage> entry2 in stages) {
				if (entry2.Value.stageId == stage.id) {
					if (entry2.Value.status == 0) { // Not completed yet
						return stage;
					}
					break;
				}
			}
		}

		return null;
	}

  /// <summary>
  /// First links every config stage to its StageNode by id. Then it creates one marker button per
  /// node under stageNodesHolder, at the node's x and y. Nodes with an active stage carry that
  /// stage and get a pulsing frame; SelectMarker shows a node whose stage is null as locked.
  /// </summary>
  void PopulateStageNodes () {
	if (configStage == null) {
        configStage = GameState.configs["Stage"] as Hashtable;
      }
		if (configStageNode == null) {
        configStageNode = GameState.configs["StageNode"] as Hashtable;
      }

		foreach(DictionaryEntry entry in configStage) {
			Stage stage = entry.Value as Stage;

			foreach(DictionaryEntry entry2 in configStageNode) {
				StageNode stageNode = entry2.Value as StageNode;

				if (stage.stageNodeId == stageNode.id) {
					stage.stageNode = stageNode;
				}
			}
      }

		foreach(DictionaryEntry entry in configStageNode) {
			StageNode sn = entry.Value as StageNode;

			Stage activeStage = GetActiveStage(sn.id);
			
			GameObject nodeMarkerGo = Instantiate(
					Resources.Load("GUI/ExploreCombined/Stage Node Marker Button", typeof(GameObject))
				) as GameObject;
			nodeMarkerGo.transform.SetParent(stageNodesHolder.transform, false);
			RectTransform rt = nodeMarkerGo.GetComponent<RectTransform>();
			rt.anchoredPosition = new Vector2(sn.x, sn.y);

			// Set Node Script
			StageNodeMarker nodeMarker = nodeMarkerGo.GetComponent<StageNodeMarker>();
			// Moves on to the next node; the button already instantiated stays in the holder
			// without node data.
			if (nodeMarker == null) {
				Debug.LogWarning("Node Marker not found");
				continue;
			}

			// An empty image name shows the fallback image. Otherwise the texture loads
			// asynchronously from the asset bundle path nodes/node_ followed by the name.
			if (sn.image == String.Empty) {
				nodeMarker.fallbackImage.gameObject.SetActive(true);
				nodeMarker.markerImage.gameObject.SetActive(false);

			} else {
				nodeMarker.fallbackImage.gameObject.SetActive(false);
				nodeMarker.markerImage.gameObject.SetActive(true);
				StartCoroutine(Utils.SetTextureAssetBundle("nodes/node_" + sn.image, nodeMarker.markerImage, Utils.TextureType.Standard, true, true));
			}
			nodeMarker.nameText.text = sn.translatedName();
			nodeMarker.stageNode = sn;
			if (activeStage != null) {
				nodeMarker.stage = activeStage;
				nodeMarker.frameImage.gameObject.SetActive(true);
				nodeMarker.frameImageAnimator.Play("Pulsate", 0);
			} else {
				nodeMarker.frameImage.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Completion callback for a refreshed PvP list: rebuilds the bounty markers, closes the
	/// waiting message and restores the canvases.
	/// </summary>
	public void RefreshPVPMatchesDone() {
		RandomizePVPMarkers();
		MessageControllerNew.Hide();
		
		ShowMainCanvas();
	}

  /// <summary>
  /// Maps CombatState.matchups to bountyMarkers by index. Markers beyond the list are hidden, and
  /// matchups beyond the marker count are not shown. The marker id is the list index. The icon
  /// comes from the highest-level ship and is left unchanged when no ship has a level above 0.
  /// </summary>
  void RandomizePVPMarkers () {
		for(int i = 0; i < bountyMarkers.Length; i++) {

			if (i >= CombatState.matchups.Count) {
				bountyMarkers[i].gameObject.SetActive(false);
				continue;
			}

			PlayerCombatFleet _pcf = CombatState.matchups[i];

			bountyMarkers[i].gameObject.SetActive(true);
			bountyMarkers[i].GetComponent<UnityEngine.UI.Button>().interactable = true;

			bountyMarkers[i].id = i;
			bountyMarkers[i].pvpMatchUp = _pcf;

			// Name
      bountyMarkers[i].nameText.text = _pcf.name;
			
			// Guild
			if (_pcf.guildName != null
					&& _pcf.guildName != string.Empty) {
				bountyMarkers[i].guildNameHolder.SetActive(true);
				bountyMarkers[i].guildNameText.text = "< " + _pcf.guildName + " >";
				
			} else {
				bountyMarkers[i].guildNameHolder.SetActive(false);
			}
			
			// Stats
			bountyMarkers[i].infamyText.text = LocalizationPackage.Language.Get("INFAMY", "General")+": "+_pcf.pvpPoint.ToString();
			bountyMarkers[i].threatLevelText.text = LocalizationPackage.Language.Get("THREAT_LEVEL", "General")+": "+_pcf.combatPoint.ToString();
			
			// Icon
			int mostDangerousLevel = 0;
			List<ShipCombat> matchupShips = _pcf.ships;
			ShipCombat mostDangerousShip = null;
			for (int j = 0; j < matchupShips.Count; j++) {
				ShipCombat ship = matchupShips[j];
				if (ship.level > mostDangerousLevel) {
					mostDangerousShip = ship;
					mostDangerousLevel = ship.level;
				}
			}

			if (mostDangerousShip != null) {
				StartCoroutine(Utils.SetTextureAssetBundle(mostDangerousShip.Icon, bountyMarkers[i].markerImage, Utils.TextureType.Ship, true, true));
			}
		}
  }

  /// <summary>
  /// Reverses the hiding done in Awake, then starts the tutorial step matching
  /// GameState.me.tutorial. Any other value starts nothing.
  /// </summary>
  void PreloadElements() {
    SceneLoaderController.HideLoaderProgress();
    ShowMainCanvas();
	
		UpdateUITranslations();
		
    switch(GameState.me.tutorial) {
      case 3:
        TutorialController.StartConversation("SortieMapTutorial1");
        break;
      case 4:
        // Runs the same check that EndSortieMapTutorial1 runs after setting progress to 4, so it
        // repeats on later visits at that step.
        CheckForCreditsToUnlockShip1();
        break;
      case 7:
        TutorialController.StartConversation("BlackMarketTutorialStart");
        break;
      case 10:
        ResourceNodeController.current.StartResourceNodeTutorial();
        break;
    }
  }

	public void GoToMainMenu() {
    AudioManager.current.play_sfx("UI/sfx_ui_select_marker", false);
		HideMainCanvas();
		SceneLoaderController.CallSceneLoader("main_menu", "Back Button");
  }
  
  public void HideCampaignPanelButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
    HideCampaignPanel();
  }

  void HideCampaignPanel() {
    campaignPanel.SetActive(false);
  }

  /// <summary>
  /// Makes the group fully transparent and non-interactive, and lets raycasts pass through to the
  /// map.
  /// </summary>
  public void HideTargetPanel() {
    targetPanelCanvasGroup.alpha = 0f;
    targetPanelCanvasGroup.interactable = false;
    targetPanelCanvasGroup.blocksRaycasts = false;
  }

  public void ShowTargetPanel() {
    targetPanelCanvasGroup.alpha = 1f;
    targetPanelCanvasGroup.interactable = true;
    targetPanelCanvasGroup.blocksRaycasts = true;
  }

  /// <summary>
  /// Makes the group visible and interactive first, then plays the sound and fires the SlideIn
  /// animator trigger.
  /// </summary>
  void TargetPanelSlideIn() {
    ShowTargetPanel();

		AudioManager.current.play_sfx("UI/sfx_ui_appear", false);
    targetPanelAnimator.SetTrigger("SlideIn");
  }

  // Select Map Marker
  public void SelectMarker(CombinedExploreMarker marker) {
		// Ignored while the flagship is still flying. Otherwise the flag is set and map raycasts
		// are disabled until FlagshipReachedMarker clears both, so only one flight runs at a time.
		if (isFlagshipMoving) return;
		isFlagshipMoving = true;

		if (SortieMapGR != null) {
    	SortieMapGR.enabled = false;
		}

		HideTargetPanel();

		selectedMarker = marker;

		// The destination is the marker's local position moved 50 units back along the marker's
		// forward axis. Example: a marker at (200, 100, 0) whose forward is (0, 0, 1) gives (200,
		// 100, -50).
		Vector3 tempPosition = selectedMarker.gameObject.transform.localPosition;
		tempPosition += selectedMarker.gameObject.transform.forward * -50;

    flagshipDestination.transform.localPosition = tempPosition;
    // Saved so that SetPlayerDisplay can put the flagship and the scroll back at this spot on the
    // next visit.
    PlayerPrefs.SetFloat("SortieMapFlagshipLastPosX", tempPosition.x);
    PlayerPrefs.SetFloat("SortieMapFlagshipLastPosY", tempPosition.y);
    PlayerPrefs.SetFloat("SortieMapFlagshipLastPosZ", tempPosition.z);
    PlayerPrefs.SetFloat("SortieMapScrollPosX", SortieMapScrollContent.anchoredPosition.x);
    PlayerPrefs.SetFloat("SortieMapScrollPosY", SortieMapScrollContent.anchoredPosition.y);

		// Stops any running tween on the ship and the holder before starting the new move.
		iTween.Stop(flagship);
    iTween.Stop(flagshipHolder);
    // Moves the holder at a constant 350 units per second rather than over a fixed duration, so
    // longer trips take longer. Each update calls FlagshipLookAt with the destination object, and
    // completion calls FlagshipReachedMarker on this object.
    iTween.MoveTo(
        flagshipHolder,
        iTween.Hash(
          "position", tempPosition,
          "islocal", true,
          "easetype", iTween.EaseType.easeInOutSine,
          "speed", 350f,
          "onupdatetarget", gameObject,
          "onupdate", "FlagshipLookAt",
					"onupdateparams", flagshipDestination,
          "oncompletetarget", gameObject,
          "oncomplete", "FlagshipReachedMarker"
        )
      );

    if (flagshipThrusters != null) {
      flagshipThrusters.SetActive(true);
    }
	}

	/// <summary>
	/// Turns the ship toward the destination gradually. LookAt produces the full target rotation,
	/// then the rotation is reset to a Slerp from the previous one by Time.deltaTime times 5. At 60
	/// frames per second this covers about 8 percent of the remaining angle each update.
	/// </summary>
	void FlagshipLookAt(UnityEngine.Object param) {
		GameObject targetPosition = (GameObject) param;
		if (targetPosition == null || flagship == null) return;

		var currentLookAt = targetPosition.transform.position;

		var currentPos = flagship.transform.rotation;
		flagship.transform.LookAt(currentLookAt, flagship.transform.up);
		var nextRot = flagship.transform.rotation.eulerAngles;
		flagship.transform.rotation = Quaternion.Slerp(currentPos, Quaternion.Euler(nextRot), Time.deltaTime * 5);
	}

	/// <summary>
	/// Tween completion handler: re-enables map input, hides the thrusters, then fills the panel
	/// for the marker's type.
	/// </summary>
	void FlagshipReachedMarker() {
		isFlagshipMoving = false;

		if (SortieMapGR != null) {
	    	SortieMapGR.enabled = true;
		}
	  
    if (flagshipThrusters != null) {
      flagshipThrusters.SetActive(false);
    }

    switch(selectedMarker.markerType) {
      case CombinedExploreMarker.MarkerType.Bounty:
        // enable resetBountyTargets button
        resetBountyTargetsPanel.SetActive(true);
        // The fee is shown in red when the player's credits are below it, otherwise in white.
        int fee = GetResetBountyTargetsFee();
        resetBountyTargetsCostText.text = String.Format("{0:n0}", fee);

        if (GameState.me.credits < fee) {
          resetBountyTargetsCostText.CrossFadeColor(Color.red, 0.5f, true, false);
        } else {
          resetBountyTargetsCostText.color = Color.white;
        }

        TargetPanelSlideIn();
        
        targetPanelAttackBountyImage.gameObject.SetActive(true);
        targetPanelAttackFuelImage.gameObject.SetActive(false);
        
        selectedPvpMatchup = selectedMarker.pvpMatchUp;
        
        if (selectedPvpMatchup == null) {
          Debug.LogError("Empty Matchup data");
          return;
          
        } else {
          markerNameLabel.text = selectedPvpMatchup.name;
          markerGuildNameLabel.text = String.Empty;
          
          // The grey cost label is only a hint; ShowFleetManage and InitiatePVP perform the actual
          // energy checks.
          markerActionCostLabel.text = PVPFuelCost.ToString();
          if (GameState.me.energyPvp < PVPFuelCost) {
            markerActionCostLabel.color = Color.grey;
          } else {
            markerActionCostLabel.color = Color.white;
          }
          
          // Fills one icon per matchup ship, up to markerShipsIcons.Length, and hides the extra
          // icons.
          for(int i = 0; i < markerShipsIcons.Length; i++) {
            var currentMarkerShipIcon = markerShipsIcons[i];
            
            if (i < selectedPvpMatchup.ships.Count) {
              // Holder
              currentMarkerShipIcon.gameObject.SetActive(true);
              
              // Icon
              var ship = selectedPvpMatchup.ships[i];
              
              // Class Icon
              currentMarkerShipIcon.GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(false);
              // Class id n maps to library entry n - 1, so id 1 uses entry 0. Ids outside the
              // library, or a null class, leave the class icon hidden.
              for (int iii = 0; iii < markerShipsClassIconsLibrary.Length; iii++) {
								if (ship.shipclass != null && ship.shipclass.id == (iii + 1)) {
									currentMarkerShipIcon.GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(true);
									currentMarkerShipIcon.GetComponent<CombinedExploreShipIcon>().shipClassIcon.sprite = markerShipsClassIconsLibrary[iii];
								}
							}
              
              // Ship Image
              StartCoroutine(Utils.SetTextureAssetBundle(ship.Icon, currentMarkerShipIcon.GetComponent<CombinedExploreShipIcon>().shipSpriteImage, Utils.TextureType.Ship, true, false));
              
            } else {
              currentMarkerShipIcon.gameObject.SetActive(false);
            }
          }
          
          markerRightPanel.SetActive(true);
          markerRightTextValueLabel.text = String.Format("{0:n0}", selectedPvpMatchup.pvpPoint);
        }
        break;

      case CombinedExploreMarker.MarkerType.NPC:
        // disable resetBountyTargets button
        resetBountyTargetsPanel.SetActive(false);

        TargetPanelSlideIn();

        // InitiateExplore later writes this selectedStage into CombatState.selectedStage.stage.
        selectedStage = selectedMarker.stage;
        
        markerNameLabel.text = selectedStage.translatedName();
        markerGuildNameLabel.text = String.Empty;
        
        markerActionCostLabel.text = selectedStage.fuelCost.ToString();
        if (GameState.me.energy < selectedStage.fuelCost) {
          markerActionCostLabel.color = Color.grey;
        } else {
          markerActionCostLabel.color = Color.white;
        }
        
        targetPanelAttackBountyImage.gameObject.SetActive(false);
        targetPanelAttackFuelImage.gameObject.SetActive(true);
        
        for(int i = 0; i < markerShipsIcons.Length; i++) {
          if (i < selectedStage.fleet.list.Count) {
            // Holder
            markerShipsIcons[i].gameObject.SetActive(true);
            // Class
            markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(false);
            for (int iii = 0; iii < markerShipsClassIconsLibrary.Length; iii++) {
              if (selectedStage.fleet.list[i].ship.shipclass.id == (iii + 1)) {
                markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(true);
                markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.sprite = markerShipsClassIconsLibrary[iii];
              }
            }
            // Image
            StartCoroutine(Utils.SetTextureAssetBundle(selectedStage.fleet.list[i].ship.Icon, markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipSpriteImage, Utils.TextureType.Ship, true, false));
          
          } else {
            markerShipsIcons[i].gameObject.SetActive(false);
          }
        }
        
        // The right panel shows infamy (pvpPoint) for bounty targets only, so it is hidden here.
        markerRightPanel.SetActive(false);
        break;
      
      case CombinedExploreMarker.MarkerType.Node:
				// Node markers use the campaign panel instead of the target panel. A null stage on
				// the marker, meaning GetActiveStage found none, shows the locked button and an
				// empty stage title.
				StageNodeMarker sn = selectedMarker as StageNodeMarker;
        selectedStage = selectedMarker.stage;

        campaignPanel.SetActive(true);
        campaignNodeTitle.text = LocalizationPackage.Language.Get("CAMPAIGN", "Stages", "CAMPAIGN").ToUpper() + ": " + sn.stageNode.translatedName();
        campaignDesc.text = sn.stageNode.description;
        StartCoroutine(Utils.SetTextureAssetBundle("nodes/node_" + sn.stageNode.image, campaignPanelImage, Utils.TextureType.Standard, true, false));

        if (sn.stage == null) {
          campaignYesButton.SetActive(false);
          campaignLockedButton.SetActive(true);
          campaignStageTitle.text = string.Empty;

        } else {
          campaignLockedButton.SetActive(false);
          campaignYesButton.SetActive(true);
          
          campaignStageTitle.text = sn.stage.translatedName();
          campaignYesFuelValueText.text = sn.stage.fuelCost + string.Empty;
          // The stage description is appended below the node description as lime rich text.
          campaignDesc.text += "\n<color=lime>" + sn.stage.description + "</color>";
        }
				break;
      
      // Any other marker type only hides the target panel.
      default:
        HideTargetPanel();
        break;
    }
  }

  /// <summary>
  /// Fills the profile panel, then spawns the flagship model. The ship loop ends at the first owned
  /// ship whose id matches the flagship id.
  /// </summary>
  void SetPlayerDisplay () {
		nameLabel.text = GameState.me.name;
		
		if (GameState.me.level >= Level.MAX_PLAYER_LEVEL) {
			levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
		} else {
			levelLabel.text = GameState.me.level.ToString();
		}

		// Progress is measured within the current level. Example: if level L needs 1,000 total xp,
		// L+1 needs 1,500 and the player has 1,200, the bar shows 200 of 500 and the label shows
		// 300 to next level.
		int xpNeeded = Level.GetPlayerXpByLevel2(GameState.me.level + 1);
		int xpLeft = xpNeeded - GameState.me.xp;
		if (GameState.me.level >= Level.MAX_PLAYER_LEVEL) {
			expLabel.text = "-";
		} else {
			expLabel.text = String.Format("{0:n0}", xpLeft) + " " + LocalizationPackage.Language.Get("TO_NEXT_LEVEL", "General");
		}

		expBarSlider.maxValue = Level.GetPlayerXpByLevel2(GameState.me.level + 1) - Level.GetPlayerXpByLevel2(GameState.me.level);
		expBarSlider.value = GameState.me.xp - Level.GetPlayerXpByLevel2(GameState.me.level);
		
		infamyLabel.text = String.Format("{0:n0}", GameState.me.pvpPoint);
		threatLabel.text = String.Format("{0:n0}", GameState.me.combatPoint);
		
		int characterId = GameState.me.profile;
		// Profile 0 falls back to the first inventory item, in enumeration order, with itemType 5,
		// nonzero status and itemOrder 1. If none matches, characterId stays 0 and is still used
		// as the crew key.
		if (characterId == 0) {
			// Get Captain's Image
			foreach(KeyValuePair<long, PlayerInventory> item in GameState.me.inventory) {
				PlayerInventory pl = item.Value;
				if (pl.itemType != 5 || pl.status == 0 || pl.itemOrder != 1) {
					continue;
				}

				characterId = pl.item.id;
				break;
			}
		}

		if (confCrew == null) {
			confCrew = GameState.configs["Crew"] as Hashtable;
		}
		var playerCrew = confCrew[characterId] as Crew;

		StartCoroutine(Utils.SetTextureAssetBundle(playerCrew.iconNameThumb, playerImage, Utils.TextureType.Crew, true));


		// A flagship id of 0 uses ship id 6 instead. If no owned ship has the resulting id, no
		// model is spawned and flagship and flagshipThrusters stay null, which FlagshipLookAt and
		// SelectMarker check for.
		int flagshipId = GameState.me.flagship != 0 ? GameState.me.flagship : 6;

		foreach(KeyValuePair<long, PlayerShip> entry2 in GameState.me.ships) {
			PlayerShip ps = entry2.Value;

			if (ps.ship.id == flagshipId) {
				
				Utils.DebugLog("created " + ps.ship.shipPrefabSimple);
				flagship = Instantiate(
						Resources.Load("Ships/Simple/" + ps.ship.shipPrefabSimple, typeof(GameObject))
						, flagshipHolder.transform.position
						, flagshipHolder.transform.rotation
					) as GameObject;
				// Scaled by 15 and parented to the holder so the holder's tweens move it; its pose
				// was copied from the holder at instantiation.
				flagship.transform.localScale = new Vector3(15, 15, 15);
				flagship.transform.SetParent(flagshipHolder.transform);
				// Restores the position saved by SelectMarker only when all three axes were
				// stored.
				if (PlayerPrefs.HasKey("SortieMapFlagshipLastPosX")
					&& PlayerPrefs.HasKey("SortieMapFlagshipLastPosY")
					&& PlayerPrefs.HasKey("SortieMapFlagshipLastPosZ")) {
        	Vector3 lastFlagshipPosition = new Vector3(
            PlayerPrefs.GetFloat("SortieMapFlagshipLastPosX"),
            PlayerPrefs.GetFloat("SortieMapFlagshipLastPosY"),
            PlayerPrefs.GetFloat("SortieMapFlagshipLastPosZ")
          );
					flagshipHolder.transform.localPosition = lastFlagshipPosition;
				}
        if (PlayerPrefs.HasKey("SortieMapScrollPosX")
					&& PlayerPrefs.HasKey("SortieMapScrollPosY")) {
       		Vector2 scrollPosition = new Vector2(
            PlayerPrefs.GetFloat("SortieMapScrollPosX"),
            PlayerPrefs.GetFloat("SortieMapScrollPosY")
          );
          SortieMapScrollContent.anchoredPosition = scrollPosition;
				}

        flagship.SetActive(true);
        SetChildLayerHelper childLayer = flagship.AddComponent<SetChildLayerHelper>();
        childLayer.layerName = "UI";

        // Only direct children are searched. Each child named EngineHolder gets a thruster effect,
        // kept inactive until SelectMarker starts a flight.
        foreach(Transform child in flagship.transform) {
				  if (child.name == "EngineHolder") {
            flagshipThrusters = Instantiate(
                Resources.Load("FX/Engine/fx_SortieThruster")
								, child.transform.position
								, child.transform.rotation
								) as GameObject;
            flagshipThrusters.transform.SetParent(child.transform);
            flagshipThrusters.SetActive(false);
				  }
				}

				break;
			}
		}
	}

	/// <summary>
	/// Refreshes the label and bar, then shows FULL once new_amount reaches maxEnergy; otherwise it
	/// shows the regen countdown.
	/// </summary>
	public void SetFuelDisplay (int new_amount) {
    UpdateExploreFuelDisplay();
    
		if (new_amount >= GameState.me.maxEnergy) {
			fuelTimeLabel.text = LocalizationPackage.Language.Get("FULL", "General");
		} else {
      UpdateExploreFuelCountdown();
		}
	}
	
	public void SetBountyFuelDisplay (int new_amount) {
    UpdateBountyFuelDisplay();
    
		if (new_amount >= GameState.me.maxEnergyPvp) {
			bountyFuelTimeLabel.text = LocalizationPackage.Language.Get("FULL", "General");
		} else {
      UpdateBountyFuelCountdown();
		}
	}

  /// <summary>
  /// Yaws the space camera by 30 degrees per unit of horizontal normalized scroll away from the
  /// start. Example: scrolling from x 0.2 to x 0.7 adds 15 degrees to the original y angle.
  /// Vertical scroll has no effect.
  /// </summary>
  public void PanMap() {
    Vector2 positionDelta = mapScrollRect.normalizedPosition - originalMapPosition;
    spaceCamera.transform.eulerAngles = new Vector3(originalMapRotation.x,
        originalMapRotation.y + (positionDelta.x * 30f),
        originalMapRotation.z);
  }

  public void EnableMapScrolling(bool enable) {
    mapScrollRect.enabled = enable;
  }

  /// <summary>
  /// Shifts the scroll content opposite to the given offset; x 100 and y 50 move it 100 left and 50
  /// down.
  /// </summary>
  public void CenterCameraOnPosition(float x, float y) {
    SortieMapScrollContent.anchoredPosition -= new Vector2(x, y);
  }

  // Fleet Manage Panel
  public void ShowFleetManage () {
		// Checks fuel for the selected marker's type and opens the GetMore panel instead when it
		// is short. Otherwise it opens the fleet panel under the matching fleet name and loads the
		// enemy fleet into it. Node and NPC share the same steps, except that Node first closes
		// the campaign panel. Both store the player's record for the marker's stage in
		// CombatState.selectedStage.
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		PlayerStage selectedPlayerStage = null;
		Dictionary<long, PlayerStage> stages = GameState.me.stages;

		switch(selectedMarker.markerType) {
			case CombinedExploreMarker.MarkerType.Node:
				HideCampaignPanel();

				// Not enough fuel
				if (GameState.me.energy < selectedMarker.stage.fuelCost) {
					GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
					return ;
				}

				foreach(KeyValuePair<long, PlayerStage> entry2 in stages) {
					PlayerStage ps = entry2.Value;
					if (ps.stageId == selectedMarker.stage.id) {
						selectedPlayerStage = ps;
						break;
					}
				}

				CombatState.selectedStage = selectedPlayerStage;

				// This fleet name matches the PlayerPrefs key under which InitiateExplore saves
				// the chosen fleet.
				CombinedExploreFleetManagement.playerPrefFleetName = "explore_fleet";
				CombinedExploreFleetManagement.current.Show();

				efm.enemyShips = selectedPlayerStage.stage.fleet.ships;
        efm.enemyFleetShips = selectedPlayerStage.stage.fleet.list;
        efm.JSONStringToPlayerFleetData(String.Empty);
	    	efm.LoadEnemyFleet();
			
				break;

			case CombinedExploreMarker.MarkerType.NPC:
				// Not enough fuel
				if (GameState.me.energy < selectedMarker.stage.fuelCost) {
					GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
					return ;
				}

				foreach(KeyValuePair<long, PlayerStage> entry2 in stages) {
					PlayerStage ps = entry2.Value;
					if (ps.stageId == selectedMarker.stage.id) {
						selectedPlayerStage = ps;
						break;
					}
				}

				CombatState.selectedStage = selectedPlayerStage;

				CombinedExploreFleetManagement.playerPrefFleetName = "explore_fleet";
				CombinedExploreFleetManagement.current.Show();

				efm.enemyShips = selectedPlayerStage.stage.fleet.ships;
        efm.enemyFleetShips = selectedPlayerStage.stage.fleet.list;
        efm.JSONStringToPlayerFleetData(String.Empty);
	    	efm.LoadEnemyFleet();
			
				break;
				
			case CombinedExploreMarker.MarkerType.Bounty:
				// Not enough fuel
				if (GameState.me.energyPvp < PVPFuelCost) {
					GetMoreController.current.Show(Constants.RESOURCE_TYPE.PVP_FUEL);
					return ;
				}

				CombinedExploreFleetManagement.playerPrefFleetName = "pvp_fleet";
				CombinedExploreFleetManagement.current.Show();
				
				// Stored in CombatState, where InitiatePVP reads the matchup key.
				CombatState.selectedMatchup = selectedMarker.pvpMatchUp;
				
				List<PlayerShip> psList = new List<PlayerShip>();
				List<PlayerFleetShip> pfsList = new List<PlayerFleetShip>();
				// Copies each combat ship into a new PlayerShip and a PlayerFleetShip with the
				// same row and column. This gives the fleet panel the same shapes it receives for
				// NPC fleets.
				foreach(ShipCombat ship in CombatState.selectedMatchup.ships) {
					PlayerShip ps = new PlayerShip();
					ps.id = ship.id;
					ps.level = ship.level;
					ps.status = ship.status;
					ps.ship = ship.ship;
					ps.shipclass = ship.shipclass;
					ps.row = ship.row;
					ps.col = ship.col;
					psList.Add(ps);

					PlayerFleetShip pfs = new PlayerFleetShip();
					pfs.ship = ps;
					pfs.row = ship.row;
					pfs.col = ship.col;
					pfsList.Add(pfs);
				}
				
				efm.enemyShips = psList;
        efm.enemyFleetShips = pfsList;
        efm.JSONStringToPlayerFleetData(String.Empty);
	    	efm.LoadEnemyFleet();

				break;
 		}
	}
	
	public void ConfirmAttack () {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		
		// At tutorial step 6 the fleet goes to the combat tutorial instead of the server, and the
		// Attack button stays disabled.
		if (GameState.me.tutorial == 6) {
      efm.btnAttack.interactable = false;
		  TutorialController.StartCombatTutorial2(efm.FleetDataToJSONString());
			return;
		}

    // The excess-resource warning appears at most once per day. Today's short date string is
    // stored when the warning is shown, and a matching stored string skips the check. The date is
    // saved before the player answers, so cancelling still suppresses the warning until the next
    // day. Either credits or minerals above capacity trigger it.
    DateTime dateNow = DateTime.Today;
    string dateNowString = dateNow.ToString("d");

    string storedDateNowString = PlayerPrefs.GetString("excess_resource_remind", String.Empty);

    if (storedDateNowString != dateNowString) {
      if (GameState.me.credits > GameState.me.creditsCapacity || GameState.me.mineral > GameState.me.mineralCapacity) {
        PlayerPrefs.SetString("excess_resource_remind", dateNowString);
        PlayerPrefs.Save();

        MessageControllerNew.ShowMessage(
            "You have excess resources.\n" +
            "(Capacity can be increased through research)\n" +
            "Excess resources will not be stored.\n" +
            "Do you still want to continue?",
            MessageControllerNew.Type.Confirm,
            CombinedExploreController.current.PostResourceCheckConfirmAttack,
            null
          );
        return;
      }
    }

    PostResourceCheckConfirmAttack();
  }

  /// <summary>
  /// Routes Node and NPC targets to InitiateExplore and Bounty targets to InitiatePVP. The scroll
  /// position is saved afterwards whether or not a request was actually sent.
  /// </summary>
  public void PostResourceCheckConfirmAttack() {
		switch(selectedMarker.markerType) {
       case CombinedExploreMarker.MarkerType.Node:
        InitiateExplore();
        break;

			case CombinedExploreMarker.MarkerType.NPC:
        InitiateExplore();
        break;
        
			case CombinedExploreMarker.MarkerType.Bounty:
        InitiatePVP();
        break;
		}

    PlayerPrefs.SetFloat("SortieMapScrollPosX", SortieMapScrollContent.anchoredPosition.x);
    PlayerPrefs.SetFloat("SortieMapScrollPosY", SortieMapScrollContent.anchoredPosition.y);
  }

	public void InitiateExplore () {
		// isLoading blocks repeat submits until the server answers or fails; both paths clear it,
		// and a refusal or a failure makes the Attack button usable again.
		if (isLoading) return ;
		if (!efm.IsValidFleet()) return;

    // Writes the stage chosen in SelectMarker into the player stage record stored by
    // ShowFleetManage. Both the fuel check and the deduction in ResExplore read it from there.
    CombatState.selectedStage.stage = selectedStage;
		Stage tempStage = CombatState.selectedStage.stage;
		if (GameState.me.energy < tempStage.fuelCost) {
			MessageControllerNew.ShowMessage(
					"Insufficient fuel. Need " + tempStage.fuelCost + " fuel.",
					MessageControllerNew.Type.Close
				);
			return;
		}

    // Disabled before posting. It is re-enabled only on a failure or a refusal, since success
    // loads another scene.
    efm.btnAttack.interactable = false;
    
    MessageControllerNew.ShowMessage(
        LocalizationPackage.Language.Get("ENTERING_BATTLE", "General") + "...",
        MessageControllerNew.Type.NoClose
      );
    
    HideMainCanvas();

    WWWForm form = new WWWForm();
    form.AddField("token", GameState.token);
    // This is the id of the player stage record, not the config stage's id.
    form.AddField("stageId", CombatState.selectedStage.id.ToString());
    form.AddField("fleet", efm.FleetDataToJSONString());

		// Saved under the same key as the fleet name set in ShowFleetManage.
		PlayerPrefs.SetString("explore_fleet", efm.FleetDataToJSONString());

    BgServer.CreatePost(
        "explore/start_str",
        form,
        null,
        false,
        null
      )
    .Subscribe(
      x => ResExplore(x),
      ex => {
        isLoading = false;
        efm.btnAttack.interactable = true;
        BgServer.ErrorResponse(ex, "Error Start Exploration", true);
      }
    );
    isLoading = true;
  }

  /// <summary>
  /// Handles the server reply. HasError returning null means a refusal: the Attack button is
  /// restored and nothing else changes. On success the state and return scene are set before
  /// SetBackup, which receives the state. Then fuel is deducted, the regen time is taken from
  /// RegenStarted, combat is initialized from the reply and combat2 loads.
  /// </summary>
  void ResExplore (string res) {
    isLoading = false;
    MessageControllerNew.Hide();
    
    JSONNode jn = BgServer.HasError(res);
    if (jn == null) {
      efm.btnAttack.interactable = true;
      return;
    }

    CombatState.state = "explore";
    CombatState.returnSceneOverride = "explore_combined";

    CombatBackup.SetBackup(res, CombatState.state, "combat2");

    // Fuel is deducted on the client only after the server has accepted the start.
    GameState.me.RemoveExploreEnergy(CombatState.selectedStage.stage.fuelCost);
		SetFuelDisplay(GameState.me.energy);
		GameState.me.regenStarted = jn["RegenStarted"].AsLong;

    CombatState.InitCombat(jn);

    SceneLoaderController.CallSceneLoader("combat2");
  }

	/// <summary>
	/// Mirrors InitiateExplore for bounty targets: checks energyPvp against PVPFuelCost, sends the
	/// matchup key with the fleet to pvp/start_str, and saves the fleet under pvp_fleet.
	/// </summary>
	public void InitiatePVP () {
		if (isLoading) return ;
		if (!efm.IsValidFleet()) return;
		
		if (GameState.me.energyPvp < PVPFuelCost) {
			MessageControllerNew.ShowMessage(
					"Insufficient Bounty Contracts. Need " + PVPFuelCost + " Bounty Contract.",
					MessageControllerNew.Type.Close
				);
			return;
		}

		efm.btnAttack.interactable = false;

    MessageControllerNew.ShowMessage(
        LocalizationPackage.Language.Get("ENTERING_BATTLE", "General") + "...",
        MessageControllerNew.Type.NoClose
      );
    
    HideMainCanvas();
    
    WWWForm form = new WWWForm();
    form.AddField("token", GameState.token);
    form.AddField("key", CombatState.selectedMatchup.key);
    form.AddField("fleet", efm.FleetDataToJSONString());

		PlayerPrefs.SetString("pvp_fleet", efm.FleetDataToJSONString());

    BgServer.CreatePost(
        "pvp/start_str",
        form,
        null,
        false,
        null
      )
    .Subscribe(
      x => ResPvpStart(x),
      ex => {
        isLoading = false;
        efm.btnAttack.interactable = true;
        BgServer.ErrorResponse(ex, "Error Start PvP", true);
      }
    );
    isLoading = true;
  }

  /// <summary>
  /// Follows the same flow as ResExplore, except that the state is set to pvp after InitCombat and
  /// before SetBackup, and one bounty cost is deducted.
  /// </summary>
  void ResPvpStart (string res) {
    isLoading = false;    
		MessageControllerNew.Hide();
    
    JSONNode jn = BgServer.HasError(res);
    if (jn == null) {
      efm.btnAttack.interactable = true;
      return;
    }
    
		GameState.me.RemovePVPEnergy(PVPFuelCost);
		SetBountyFuelDisplay(GameState.me.energyPvp);
		GameState.me.regenStartedPvp = jn["RegenStarted"].AsLong;

    CombatState.InitCombat(jn);
    CombatState.state = "pvp";
    
		CombatState.returnSceneOverride = "explore_combined";
		
    CombatBackup.SetBackup(res, CombatState.state, "combat2");

    SceneLoaderController.CallSceneLoader("combat2");
  }

  public void UpdateFuelPanels() {
    UpdateExploreFuelDisplay();
    UpdateExploreFuelCountdown();
    UpdateBountyFuelDisplay();
    UpdateBountyFuelCountdown();
  }

  public void UpdateExploreFuelDisplay() {
    fuelLabel.text = String.Format("{0:n0}", GameState.me.energy) + " / " + String.Format("{0:n0}", GameState.me.maxEnergy);
    // Fill ratio of current to max, so 30 of 60 gives 0.5. The float casts avoid integer division,
    // which would give 0 for any value below max.
    progressFuelBar.fillAmount = (float) GameState.me.energy / (float) GameState.me.maxEnergy;
  }

  public void UpdateExploreFuelCountdown() {
		// A countdown shows only when regen has started and energy is below max. Values above
		// 10000 seconds leave the label untouched. Example: 125 seconds gives mins 2 and secs 5,
		// shown as 02:05.
		if (GameState.me.regenStarted > 0 && GameState.me.energy < GameState.me.maxEnergy) {
      if (GameState.energyCountdown > 10000) {
        return;
      }

			double mins = Mathf.Floor((float) GameState.energyCountdown / 60);
			double secs = GameState.energyCountdown % 60;
			fuelTimeLabel.text = mins.ToString("00") + ":" + secs.ToString("00");

		} else {
			fuelTimeLabel.text = LocalizationPackage.Language.Get("FULL", "General");
		}
  }

  public void UpdateBountyFuelDisplay() {
		bountyFuelLabel.text = String.Format("{0:n0}", GameState.me.energyPvp) + " / " + String.Format("{0:n0}", GameState.me.maxEnergyPvp);
		progressFuelBarPvp.fillAmount = (float) GameState.me.energyPvp / (float) GameState.me.maxEnergyPvp;
  }
  
  /// <summary>
  /// Uses the same rules as UpdateExploreFuelCountdown, applied to the PvP regen fields.
  /// </summary>
  public void UpdateBountyFuelCountdown() {
		if (GameState.me.regenStartedPvp > 0 && GameState.me.energyPvp < GameState.me.maxEnergyPvp) {
      if (GameState.energyCountdownPvp > 10000) {
        return;
      }

			double mins = Mathf.Floor((float) GameState.energyCountdownPvp / 60);
			double secs = GameState.energyCountdownPvp % 60;
			bountyFuelTimeLabel.text = mins.ToString("00") + ":" + secs.ToString("00");

		} else {
			bountyFuelTimeLabel.text = LocalizationPackage.Language.Get("FULL", "General");
		}
  }

	/// <summary>
	/// Stores the toggle as 1 or 0 under the autoplay key.
	/// </summary>
	public void UpdateAutoCombatSettings() {
		if(autoCombatToggle.isOn) {
			PlayerPrefs.SetInt("autoplay", 1);
		} else {
			PlayerPrefs.SetInt("autoplay", 0);
		}
	}

  public void ResetBountyTargetsSubmitButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

    int fee = GetResetBountyTargetsFee();

    MessageControllerNew.ShowMessage(
        "Reset all Bounty Targets with " + String.Format("{0:n0}", fee) + " credits?",
        MessageControllerNew.Type.Confirm,
        SubmitResetBountyTargets
      );
  }

  /// <summary>
  /// The fee grows linearly at 100 credits per level, so a level 12 player pays 1,200.
  /// </summary>
  public int GetResetBountyTargetsFee() {
    return GameState.me.level * 100;
  }

  /// <summary>
  /// Checks credits locally before posting pvp/reset. ResetBountyTargetsResult then handles the
  /// reply and rebuilds the bounty markers.
  /// </summary>
  public void SubmitResetBountyTargets () {
    if (GameState.me.credits < GetResetBountyTargetsFee()) {
      MessageControllerNew.ShowMessage("You do not have enough credits.", MessageControllerNew.Type.Close);
      return;
    }
    
    WWWForm form = new WWWForm();
    form.AddField("token", GameState.token);

    MessageControllerNew.ShowMessage(
        LocalizationPackage.Language.Get("PROCESSING", "General") + "...",
        MessageControllerNew.Type.NoClose
      );

    BgServer.CreatePost(
        "pvp/reset",
        form,
        null,
        true,
        null
      )
    .Subscribe(
      x => ResetBountyTargetsResult(x),
      ex => {
        BgServer.ErrorResponse(ex, "Error ResetBountyTargets reset", true);
      }
    );
  }

  /// <summary>
  /// Only a reply that passes HasError deducts the fee from the local credits, refreshes the
  /// currency display and replaces the matchups from the Matchups array.
  /// </summary>
  void ResetBountyTargetsResult (string res) {
    MessageControllerNew.ShowMessage("Reset of Bounty Targets completed.", MessageControllerNew.Type.Close);
    
    JSONNode jn = BgServer.HasError(res);
    if (jn == null) {
      return;
    }
    
    GameState.me.credits -= GetResetBountyTargetsFee();
    ResourcesPanel.current.UpdateIngameCurrencyDisplay(0);
    
    CombatState.InitPvpList2(jn["Matchups"] as JSONArray);
    RandomizePVPMarkers();
  }

  /// <summary>
  /// Waits about two seconds of frame time, then shows the first tutorial arrow. Does nothing if
  /// the arrow is not assigned.
  /// </summary>
  IEnumerator ShowTutorialArrow() {
    if (tutorialArrow == null) yield break;

    float elapsedTime = 0;
    while (elapsedTime < 2f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
    
    tutorialArrow.SetActive(true);
  }

  /// <summary>
  /// Advances tutorial progress to 4, then starts the ship unlock conversation if credits already
  /// reach UNLOCK_SHIP1_CREDIT.
  /// </summary>
  public void EndSortieMapTutorial1() {
    TutorialController.UpdateTutorialProgress(4);
    CheckForCreditsToUnlockShip1();
  }

  public void EndSortieMapTutorial2() {
    // Nothing here
  }

  void CheckForCreditsToUnlockShip1() {
    if (GameState.me.credits >= TutorialController.UNLOCK_SHIP1_CREDIT) {
      TutorialController.StartConversation("AwaitingCreditsToUnlockShip1");
    }
  }

  void CheckForCreditsToUnlockShip2() {
  }

  // Campaign Panel Sign Up Now Button
  public void RedirectToHanger() {
    SceneLoaderController.CallSceneLoader("fleet_manage");
  }

  // Campaign Panel Use Unobtainium Button
  public void GetUnobtainiumForGatchaTutorial() {
    // Calls the tutorial grant, sets progress to 8, then starts the two-second arrow coroutine.
    TutorialController.GetUnobtainiumForGatchaTutorialCall();
    TutorialController.UpdateTutorialProgress(8);
    
    StartCoroutine(ShowTutorialArrow());
  }

  public void UpdateUITranslations () {
		// All label writes share one try block, so the first failure logs a warning and leaves the
		// remaining labels untranslated.
		try {
			txtReturnToBase.text = LocalizationPackage.Language.Get("RETURN_TO_BASE", "General");
			txtFormationSettings.text = LocalizationPackage.Language.Get("SETTINGS", "General");
			txtFormation.text = LocalizationPackage.Language.Get("FORMATION", "General");
			txtAutoCombat.text = LocalizationPackage.Language.Get("AUTO_COMBAT", "General");
			txtRangePenalty.text = LocalizationPackage.Language.Get("RANGE_PENALTY", "General");
			txtTargetAttack.text = LocalizationPackage.Language.Get("ATTACK", "General");
			txtFormationAttack.text = LocalizationPackage.Language.Get("ATTACK", "General");
			txtFormationCancel.text = LocalizationPackage.Language.Get("CANCEL", "General");
			txtYourFleet.text = LocalizationPackage.Language.Get("YOUR_FLEET", "General");
			txtEnemyFleet.text = LocalizationPackage.Language.Get("ENEMY_FLEET", "General");
			txtAttackDirection.text = LocalizationPackage.Language.Get("ATTACK_DIRECTION", "General");
			txtPlayerAccuracyNone.text = LocalizationPackage.Language.Get("NONE", "General");
			txtEnemyAccuracyNone.text = LocalizationPackage.Language.Get("NONE", "General");
			txtPlayerAccuracy10.text = "-10% " + LocalizationPackage.Language.Get("ACCURACY", "General");
			txtEnemyAccuracy10.text = "-10% " + LocalizationPackage.Language.Get("ACCURACY", "General");
			txtPlayerAccuracy5.text = "-5% " + LocalizationPackage.Language.Get("ACCURACY", "General");
			txtEnemyAccuracy5.text = "-5% " + LocalizationPackage.Language.Get("ACCURACY", "General");
			txtReset.text = LocalizationPackage.Language.Get("RESET", "General");
			txtResetAllBounty.text = LocalizationPackage.Language.Get("RESET_ALL_BOUNTY_TARGETS", "General") + "?";
			txtCost.text = LocalizationPackage.Language.Get("COST", "General");
			markerRightTextLabel.text = LocalizationPackage.Language.Get("INFAMY", "General");
			txtCampaignPanelYesUseButton.text = LocalizationPackage.Language.Get("USE", "General").ToUpper();
			txtCampaignPanelCloseButton.text = LocalizationPackage.Language.Get("CLOSE", "General").ToUpper();
			txtCampaignPanelLockedButton.text = LocalizationPackage.Language.Get("LOCKED", "General").ToUpper();
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
  }
}
