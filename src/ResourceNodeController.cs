/*
 * Places one marker per configured resource node on the explore map, refreshes their countdowns
 * once a second, and runs the collect flow for a tapped marker. Start builds the markers from the
 * Stage and ResourceNode configs and the player's own node records. Update then calls
 * UpdateResourceNodeTime, which moves each marker into a ready-for-invasion or
 * ready-for-collection state when its time runs out. StartCollect opens the panel, posts the
 * request and animates a progress bar, and CollectCompleteResult applies the loot and any new
 * times the server returns. The hasSubmitted flag blocks a second request until
 * CloseCollectResourcePanel clears it, and a short numbered tutorial works on the same markers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

public class ResourceNodeController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so markers and other scripts can reach this instance; a later instance replaces
    /// it.
    /// </summary>
    public static ResourceNodeController current;
    public GameObject resourceNodesHolder;
    public GameObject collectResourcePanel;
    public Text titleText;
    public Button closeButton;
    public RawImage nodeImage;
    public GameObject progressBarPanel;
    public Image progressBarImage;
    public Text progressText;
    public GameObject resultsPanel;
    public Image resultsResourceLootImage;
    public Text resultsQuantity;
    public Sprite icoCredits;
    public Sprite icoMineral;
    public Sprite icoUnobtanium;
    public Sprite icoGas;
    /// <summary>
    /// Both config tables are fetched lazily from GameState.configs and kept for the controller's
    /// lifetime; configStage is also reused when a collect response names a new invading stage.
    /// </summary>
    Hashtable configStage;
    Hashtable configResourceNode;
    /// <summary>
    /// Holds only the markers that had a ResourceNodeMarker component, in config order; the timer
    /// loop and the tutorial arrows work on this list alone.
    /// </summary>
    List<ResourceNodeMarker> resourceNodeMarkerList;
    /// <summary>
    /// Time.time at which the next countdown refresh is due; it starts at 0, so the first Update
    /// refreshes at once.
    /// </summary>
    float nextupdateTime;
    /// <summary>
    /// Set only when the server answers a collect request; CollectTweenComplete switches to the
    /// results view only while this is true.
    /// </summary>
    bool collectComplete;
    /// <summary>
    /// True from the moment a collect request is sent until the panel is closed; StartCollect
    /// refuses new requests while it is set.
    /// </summary>
    bool hasSubmitted;
    /// <summary>
    /// Marker whose collect request is in flight; CollectCompleteResult resets its ready flags,
    /// text and stage from the response.
    /// </summary>
    ResourceNodeMarker selectedMarker;
    //Tutorial
    List<GameObject> TutorialArrowList;
    /// <summary>
    /// Current tutorial step, 0 after StartResourceNodeTutorial; processResourceNodeTutorial acts
    /// on values 1 to 5 and does nothing for any other value.
    /// </summary>
    int resourcenodeTutorialProgress;    

    public Text txtCollecting;
    public Text txtClose;

    void Awake()
    {
        current = this;
        // The collect panel starts hidden and is opened only by StartCollect.
        collectResourcePanel.SetActive(false);
    }

    void Start()
    {       
        PopulateResourceNodes();        
        UpdateUITranslations();
    }
    
    void Update()
    {
        // Limits the countdown refresh to about once a second instead of every frame: a refresh at
        // Time.time 3.2 makes the next one wait until 4.2.
        if (Time.time > nextupdateTime)
        {
            UpdateResourceNodeTime();
            //Update every second
            nextupdateTime = Time.time + 1.0f;
        }
        
    }
    
    /// <summary>
    /// Builds every marker in one pass over the ResourceNode config and gives each one of three
    /// starting states: unlocked by the player (readiness then decided by UpdateResourceNodeTime),
    /// locked but attackable by an active stage, or locked with no stage. Each call instantiates a
    /// full new set of markers and replaces the list, so it runs once from Start.
    /// </summary>
    void PopulateResourceNodes()
    {
        //retrieves data from game state configs and populates Resource Node during runtime.
        if (configStage == null)
            configStage = GameState.configs["Stage"] as Hashtable;
        if (configResourceNode == null)
            configResourceNode = GameState.configs["ResourceNode"] as Hashtable;

        resourceNodeMarkerList = new List<ResourceNodeMarker>();

        foreach (DictionaryEntry entry in configResourceNode)
        {
            ResourceNode resourceNode = entry.Value as ResourceNode;
            Stage stage = null;
            
            
            // The player's record for this node, or null when the player has not unlocked it; this
            // decides which of the two branches below runs.
            PlayerResourceNode pResourceNode = (GameState.me.playerResourceNodes.ContainsKey(resourceNode.id) ? GameState.me.playerResourceNodes[resourceNode.id] : null);
            bool resourceNodeUnlock = false;

            // Nodes with resourceType 0 get no marker at all.
            if (resourceNode.resourceType == 0)
                continue;

            GameObject newIcon = Instantiate(Resources.Load("GUI/ExploreCombined/Resource Node Marker Button", typeof(GameObject))) as GameObject;
            // SetParent with false keeps the prefab's local layout, so the anchoredPosition set
            // next places the marker in the holder's coordinates using the config x and y.
            newIcon.transform.SetParent(resourceNodesHolder.transform, false);
            RectTransform iconRT = newIcon.GetComponent<RectTransform>();
            iconRT.anchoredPosition = new Vector2(resourceNode.x, resourceNode.y);

            //INITIALIZE RESOURCENODE
            ResourceNodeMarker markerScript = newIcon.GetComponent<ResourceNodeMarker>();
            // Without the marker component the clone is not added to the list, so neither the
            // timer loop nor the tutorial touches it.
            if (markerScript == null)
            {
                Debug.LogWarning("Node Marker not found");
                continue;
            }

            // An empty image name hides the icon. Otherwise a coroutine fetches the texture from
            // the nodes/node_<image> asset bundle, so the icon appears some frames later.
            if (resourceNode.image == "")
                markerScript.icon.gameObject.SetActive(false);
            else
            {
                markerScript.icon.gameObject.SetActive(true);
                StartCoroutine(Utils.SetTextureAssetBundle("nodes/node_" + resourceNode.image, markerScript.icon, Utils.TextureType.Standard, true, true));
            }
            markerScript.frameImage.gameObject.SetActive(false);

            //if player has unlocked resource node
            if ( pResourceNode != null)
            {                
                Utils.DebugLog("  player unlocked this node!");

                // Unlocked nodes leave this method with both ready flags false (set in the else
                // branch further down); UpdateResourceNodeTime decides their readiness from the
                // player's times on its first tick.
                markerScript.isUnlockedByPlayer = true;
                markerScript.markerLockedImage.gameObject.SetActive(false);

                //find invading stage
                if (pResourceNode.invadeStageId != 0)
                {
                    Utils.DebugLog("  searching for invading stage id: " + pResourceNode.invadeStageId);
                    
                    // Linear scan of the Stage config for the invading stage id. A stage with that
                    // id is assigned only when its fleet has at least one entry; otherwise the
                    // scan goes on, and the marker can end up with no stage.
                    foreach (DictionaryEntry stageEntry in configStage)
                    {
                        stage = stageEntry.Value as Stage;
                        if (stage.id != pResourceNode.invadeStageId)
                            continue;

                        if (stage.fleet != null && stage.fleet.list.Count > 0)
                        {
                            if (stage != null)
                            {                                
                                markerScript.stage = stage;
                            }
                            break;
                        }
                    }

                }
            }
            else //if not, check if stage can unlock the resource node
            {
                Utils.DebugLog("  player did not unlock this node!");

                // A locked node shows no countdown, and UpdateResourceNodeTime skips it because
                // the player has no record for it.
                markerScript.timerText.text = string.Empty;
                markerScript.markerLockedImage.gameObject.SetActive(true);                
                                
                // For a locked node the stage comes from the explore controller's active stage for
                // this node id, and only a stage with stageType 2 makes the marker attackable.
                stage = CombinedExploreController.current.GetActiveStage(resourceNode.id);
                
                if (stage != null && stage.stageType == 2)
                {
                    Utils.DebugLog(" Will be unlocked by stage id : " + stage.id + " " + stage.translatedName());

                    markerScript.stage = stage;
                    resourceNodeUnlock = true;
                }
                else
                {
                    Utils.DebugLog(" No stage will unlock this resource node: " + resourceNode.id);
                }
            }            

            // An attackable locked node can be tapped at once and shows the under-attack text; its
            // lock image is hidden although isUnlockedByPlayer stays false.
            if (resourceNodeUnlock)
            {
                markerScript.nodeButton.enabled = true;
                markerScript.isReadyForCollection = false;
                markerScript.isReadyForInvasion = true;
                markerScript.markerLockedImage.gameObject.SetActive(false);
                markerScript.timerText.text = LocalizationPackage.Language.Get("UNDER_ATTACK", "Stages", "UNDER ATTACK!");
                Utils.DebugLog("  >> Can be unlocked ");
            }                
            else
            {
                // In this branch nodeButton.enabled is left as the prefab set it.
                markerScript.isReadyForCollection = false;
                markerScript.isReadyForInvasion = false;
            } 

            markerScript.nameText.text = resourceNode.translatedName();            
            markerScript.resourceNode = resourceNode;
            if (markerScript.stage != null)
            {
                Utils.DebugLog("stage has been assigned to this resource node: " + markerScript.stage.id + " " + markerScript.stage.translatedName());
            }
            resourceNodeMarkerList.Add(markerScript);
        }
    }

    /// <summary>
    /// Runs once a second from Update. Markers whose node the player has not unlocked are skipped,
    /// so their text stays as PopulateResourceNodes left it. For the rest the invasion countdown is
    /// checked first, and a marker already ready for invasion or collection keeps its label instead
    /// of showing the collection countdown.
    /// </summary>
    void UpdateResourceNodeTime()
    {
        if (resourceNodeMarkerList == null || resourceNodeMarkerList.Count == 0)
            return;
        
        foreach(ResourceNodeMarker resourceNodeMarker in resourceNodeMarkerList)
        {
            // A null node table is treated the same as a missing record for this node.
            PlayerResourceNode pNode = (GameState.me.playerResourceNodes != null && GameState.me.playerResourceNodes.ContainsKey(resourceNodeMarker.resourceNode.id) ? GameState.me.playerResourceNodes[resourceNodeMarker.resourceNode.id] : null);
            if (pNode == null)
                continue;

            //first check invade time (because it's always faster than collection)          
            if(resourceNodeMarker.stage != null && !resourceNodeMarker.isReadyForInvasion)
            {
                // The invasion countdown is watched only while a stage is assigned and the marker
                // is not yet flagged; once flagged, it stays so until a collect response clears
                // it.
                string _invadeTimerText = DateUtils.ConvertDateTimeToCountdownTime(pNode.invadeTime);
                // Both "00:00" and an empty string are treated as elapsed, so an empty or past
                // time makes the node ready immediately.
                if(_invadeTimerText == "00:00" || _invadeTimerText == string.Empty )
                {
                    Utils.DebugLog(" invadeTime is " + _invadeTimerText);
                    resourceNodeMarker.timerText.text = LocalizationPackage.Language.Get("UNDER_ATTACK", "Stages", "UNDER ATTACK!");

                    resourceNodeMarker.isReadyForInvasion = true;
                    resourceNodeMarker.nodeButton.enabled = true;
                }
            }

            // A ready marker is not relabelled with the collection countdown, so its UNDER ATTACK
            // or READY text stays visible.
            if (resourceNodeMarker.isReadyForCollection || resourceNodeMarker.isReadyForInvasion)
                continue;

            string collectionTime = pNode.collectionTime;
            // The countdown is written to the label first and then tested: "00:07" stays on screen
            // and is refreshed next second, while "00:00" or an empty result is replaced by READY
            // and enables the button.
            resourceNodeMarker.timerText.text = DateUtils.ConvertDateTimeToCountdownTime(collectionTime);

            if (resourceNodeMarker.timerText.text == "00:00" || resourceNodeMarker.timerText.text == string.Empty)
            {
                resourceNodeMarker.timerText.text = LocalizationPackage.Language.Get("READY", "Stages", "READY");
                resourceNodeMarker.isReadyForCollection = true;
                resourceNodeMarker.nodeButton.enabled = true;
            }
        }

    }
    
    /// <summary>
    /// Entry point for a marker tap. It rejects a missing marker or node, a tap while a request is
    /// pending, and a resource already at capacity. Otherwise it opens the panel in its progress
    /// state, sends the request and starts the progress tween, which does not wait for the
    /// response.
    /// </summary>
    public void StartCollect(ResourceNodeMarker marker)
    {
        if (marker == null || marker.resourceNode == null)
            return;
        
        if (hasSubmitted)
        {
            Utils.DebugLog("already submitted");
            return;
        }

        // selectedMarker is set past the re-entry guard, so a second tap during a pending
        // request cannot redirect where the response is applied.
        selectedMarker = marker;

        bool capped = false;
        string translationKey = string.Empty;
        // Only resource types 1, 4 and 6 are checked against storage; any other type goes straight
        // to the request. Being at capacity counts as full: credits 5000 with capacity 5000 is
        // capped.
        switch (marker.resourceNode.resourceType)
        {
            case 1: //Credit
                    Utils.DebugLog("Checking credits cap");
                    if (GameState.me.credits >= GameState.me.creditsCapacity)
                    {
                        Utils.DebugLog(GameState.me.credits + " >= " + GameState.me.creditsCapacity);
                        translationKey = "Credit";
                        capped = true;
                    }
                break;
            case 4: //Mineral
                Utils.DebugLog("Checking mineral cap");
                if (GameState.me.mineral >= GameState.me.mineralCapacity)
                {
                    Utils.DebugLog(GameState.me.mineral + " >= " + GameState.me.mineralCapacity);
                    translationKey = "Mineral";
                    capped = true;
                }
                break;
            case 6: //Gas
                Utils.DebugLog("Checking gas cap");
                if (GameState.me.gas >= GameState.me.gasCapacity)
                {
                    Utils.DebugLog(GameState.me.gas + " >= " + GameState.me.gasCapacity);
                    translationKey = "Gas";
                    capped = true;
                }
                break;
        }

        if(capped)
        {
            // The type word is inserted untranslated, giving for example "Credit storage capacity
            // exceeded". hasSubmitted is still false at this point, so the player can tap again
            // after closing the message.
            string message = "%s storage capacity exceeded";
            message = message.Replace("%s", translationKey);
            MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Close);
            return;
        }

        titleText.text = marker.nameText.text;
        nodeImage.texture = marker.icon.texture;

        // hasSubmitted is set before the request goes out, so a tap that arrives before the
        // response is refused.
        hasSubmitted = true;
        collectResourcePanel.SetActive(true);
        progressBarPanel.SetActive(true);
        resultsPanel.SetActive(false);
        // The bar and close button are reset because the panel is reused between collections; the
        // close button comes back only with the results.
        progressBarImage.fillAmount = 0;
        progressText.text = "0%";
        closeButton.gameObject.SetActive(false);
        // iTween calls CollectTweenUpdate and CollectTweenComplete by name on this GameObject, so
        // renaming them stops the bar without any error. The tween runs for 1.5 s and ignores the
        // time scale, so it keeps moving when the game's time scale is 0.
        collectComplete = false;

        //start network call
        CollectSubmit(marker.resourceNode.id);
        
        //start progress bar
        iTween.ValueTo(gameObject, iTween.Hash(
        "from", 0f,
        "to", 1f,
        "time", 1.5f,
        "ignoretimescale", true,
        "delay", 0,
        "easeType", iTween.EaseType.easeInOutCubic,
        "onupdate", "CollectTweenUpdate",
        "onupdatetarget", gameObject,
        "oncomplete", "CollectTweenComplete"
        ));
    }

    /// <summary>
    /// Tween callback with val running from 0 to 1: for example 0.456 gives a fill of 0.456 and the
    /// text "46%".
    /// </summary>
    void CollectTweenUpdate(float val)
    {
        progressBarImage.fillAmount = val;
        progressText.text = Mathf.RoundToInt(val * 100) + "%";
    }

    /// <summary>
    /// Called both at the tween's end and by CollectCompleteResult. Because only the response sets
    /// collectComplete, the results appear when the response arrives. A tween that finishes first
    /// just returns, and one that finishes later repeats the same switch.
    /// </summary>
    void CollectTweenComplete()
    {
        if (!collectComplete)
            return;

        progressBarPanel.SetActive(false);
        resultsPanel.SetActive(true);
        closeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Posts the token and node id. On success the raw text goes to CollectCompleteResult; a failed
    /// request reports the error and closes the panel, which also clears hasSubmitted.
    /// </summary>
    void CollectSubmit(int nodeId)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("resourceNodeId", nodeId);
        Utils.DebugLog("resourceNodeId is " + nodeId);

        BgServer.CreatePost("explore/resourcenode", form).Subscribe(response =>
        {
            CollectCompleteResult(response);
        }, exception =>
        {
            BgServer.ErrorResponse(exception, "Error Collecting Resource");
            CloseCollectResourcePanel();
        });
    }

    /// <summary>
    /// Switches to the results view before the body is checked, and closes the panel instead when
    /// HasError yields null. Otherwise it applies the loot, and any UpdatedResourceNode fields
    /// overwrite the shared PlayerResourceNode, so the next UpdateResourceNodeTime tick counts from
    /// the new times.
    /// </summary>
    void CollectCompleteResult(string res)
    {
        collectComplete = true;
        CollectTweenComplete();
        var JSONNode = BgServer.HasError(res, true);
        if (JSONNode == null)
        {
            CloseCollectResourcePanel();
            return;
        }
        
        DisplayResourceLoot(JSONNode);
        if (JSONNode["UpdatedResourceNode"] != null)
        {
            Utils.DebugLog(JSONNode["UpdatedResourceNode"].ToString());

            JSONNode jnode = JSONNode["UpdatedResourceNode"];

            // The record to update is chosen by the id in the response, not by selectedMarker, and
            // it changes only if the player already has a record for that id.
            int nodeId = jnode["ResourceNodeId"].AsInt;
            Utils.DebugLog("ResourceNodeId is " + nodeId);

            PlayerResourceNode resourceNode = (GameState.me.playerResourceNodes.ContainsKey(nodeId) ? GameState.me.playerResourceNodes[nodeId] : null);

            if (resourceNode != null)
            {
                //when the collectionTime is available in response, update this accordingly
                if (jnode["CollectionTime"] != null)
                {
                    Utils.DebugLog("prn.collectionTime was " + resourceNode.collectionTime);
                    // Clearing the marker's text and collection flag lets the next tick show the
                    // new collection countdown.
                    resourceNode.collectionTime = jnode["CollectionTime"].Value;

                    //this will reset marker timeText
                    if (selectedMarker != null)
                    {
                        selectedMarker.isReadyForCollection = false;
                        selectedMarker.timerText.text = string.Empty;
                    }                    
                    Utils.DebugLog("prn.collectionTime is  " + resourceNode.collectionTime);
                }                

                //when the invadeStageId is available in response, update this accordingly
                if (jnode["InvadeStageId"] != null)
                {
                    resourceNode.invadeStageId = jnode["InvadeStageId"].AsInt;
                    if (selectedMarker != null)
                    {
                        selectedMarker.isReadyForInvasion = false;
                    }                    
                    Utils.DebugLog("prn.invadeStageId is " + resourceNode.invadeStageId);

                    //find invading stage
                    Utils.DebugLog("  searching for stage id: " + resourceNode.invadeStageId);

                    // The config may not be cached yet if this runs before PopulateResourceNodes.
                    // The match rule is the same as there: the id must match and the fleet must be
                    // non-empty.
                    if (configStage == null )configStage = GameState.configs["Stage"] as Hashtable;

                    foreach (DictionaryEntry stageEntry in configStage)
                    {
                        Stage stage = stageEntry.Value as Stage;
                        if (stage.id != resourceNode.invadeStageId) continue;

                        if (stage.fleet != null && stage.fleet.list.Count > 0)
                        {
                            if (stage != null)
                            {
                                Utils.DebugLog("  assigning stage: " + stage.translatedName());
                                selectedMarker.stage = stage;
                            }
                            break;
                        }
                    }
                }
                
                //when the invadeTime is available in response, update this accordingly
                if (jnode["InvadeTime"] != null)
                {
                    resourceNode.invadeTime = jnode["InvadeTime"].Value;
                    Utils.DebugLog("prn.invadeTime is "+resourceNode.invadeTime);

                }

                // Both flags are cleared even when only some fields came back, so the next tick
                // works out the marker state again from the updated times.
                selectedMarker.isReadyForCollection = false;
                selectedMarker.isReadyForInvasion = false;

            }
        }

        // RegenStarted is applied whether or not the response contained a node update.
        if (JSONNode["RegenStarted"] != null)
            GameState.me.regenStarted = JSONNode["RegenStarted"].AsLong;
    }

    /// <summary>
    /// Adds the collected amount to the local totals and shows it, but only when both ResourceAmt
    /// and ResourceType are present. For types 1, 4 and 6 it shows the matching sprite and raises
    /// the total, so type 4 with amount 250 adds 250 mineral and shows "x 250". Any other type
    /// still shows the quantity but changes no total and keeps the previous sprite.
    /// </summary>
    void DisplayResourceLoot(JSONNode JSONNode)
    {
        if (JSONNode["ResourceAmt"] == null || JSONNode["ResourceType"] == null)
            return;

        //activate the icon
        resultsResourceLootImage.gameObject.SetActive(true);
        
        int amt = JSONNode["ResourceAmt"].AsInt;
        switch (JSONNode["ResourceType"].AsInt) 
        {
            case 1: //credit
                resultsResourceLootImage.sprite = icoCredits;
                GameState.me.credits += amt;
        if (ResourcesPanel.current != null)
                ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
        
                break;
            case 4:
                resultsResourceLootImage.sprite = icoMineral;
                GameState.me.mineral += amt;
        if (ResourcesPanel.current != null)
                ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
        
                break;
            case 6:
                resultsResourceLootImage.sprite = icoGas;
                GameState.me.gas += amt;
                Utils.DebugLog("Player's gas is now " + GameState.me.gas);
        if (ResourcesPanel.current != null)
                ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
                break;
        }
        resultsQuantity.text = "x " + amt.ToString();
    }

    public void CloseButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        CloseCollectResourcePanel();
    }

    /// <summary>
    /// Every path that ends a collection (close button, failed request, error response) comes here,
    /// and clearing hasSubmitted is what allows the next StartCollect.
    /// </summary>
    void CloseCollectResourcePanel()
    {
        collectResourcePanel.SetActive(false);
        hasSubmitted = false;
    }


    //Tutorial
    public void StartResourceNodeTutorial()
    {
        // Restarting from 0 means the end of the first conversation advances to step 1. Map
        // scrolling stays disabled until step 5 turns it back on.
        resourcenodeTutorialProgress = 0;
        if (CombinedExploreController.current != null)
        {
            CombinedExploreController.current.EnableMapScrolling(false);
            CombinedExploreController.current.CenterCameraOnPosition(0, 0);
        }
        TutorialController.StartConversation("ResourceNodeTutorial1");
        //when done talking will call updatResourceNodeTutorialProgress();
    }

    public void updatResourceNodeTutorialProgress()
    {
        resourcenodeTutorialProgress++;
        processResourceNodeTutorial();
    }

    /// <summary>
    /// Steps alternate between acting and talking. Steps 1 and 3 place arrows and then advance by
    /// themselves after a one-second delay, steps 2 and 4 start conversations whose end advances
    /// again, and step 5 removes the arrows, restores scrolling and records tutorial progress 12.
    /// </summary>
    public void processResourceNodeTutorial()
    {
        switch (resourcenodeTutorialProgress)
        {
            case 1:
                //highlight all the mines
                AddTutorialArrowToAllResourceNodes();
                StartCoroutine(DelayProcessTutorial(1.0f)); //wait for tutorial arrow to display
                break;
            case 2:
                TutorialController.StartConversation("ResourceNodeTutorial2");
                break;
            case 3:
                HighLightMine1();
                StartCoroutine(DelayProcessTutorial(1.0f)); //wait for tutorial arrow to display                
                break;
            case 4:
                TutorialController.StartConversation("ResourceNodeTutorial3");
                break;
            case 5:
                DeleteAllTutorialArrows();
                if (CombinedExploreController.current != null)
                {
                    CombinedExploreController.current.EnableMapScrolling(true);
                }
                TutorialController.UpdateTutorialProgress(12);
                break;
        }
    }

    /// <summary>
    /// Clones the explore controller's tutorialArrow2 under each tracked marker. With no controller
    /// or arrow template no arrows are made, but step 1 still advances after its delay.
    /// </summary>
    public void AddTutorialArrowToAllResourceNodes()
    {
        if (TutorialArrowList == null)
            TutorialArrowList = new List<GameObject>();
        foreach (ResourceNodeMarker node in resourceNodeMarkerList)
        {
            if (CombinedExploreController.current != null && CombinedExploreController.current.tutorialArrow2 != null)
            {
                GameObject playerMineralTutorialArrow = Instantiate(CombinedExploreController.current.tutorialArrow2);
                playerMineralTutorialArrow.transform.SetParent(node.transform, false);
                playerMineralTutorialArrow.gameObject.SetActive(true);
                TutorialArrowList.Add(playerMineralTutorialArrow);
            }

        }
    }

    /// <summary>
    /// Replaces all arrows with one on the marker whose node id is 15 and centres the camera on
    /// that marker's world position. The loop stops at the first such marker even when no arrow
    /// could be made.
    /// </summary>
    public void HighLightMine1()
    {
        if (TutorialArrowList == null)
            TutorialArrowList = new List<GameObject>();
        DeleteAllTutorialArrows();
        foreach (ResourceNodeMarker node in resourceNodeMarkerList)
        {
            if (node.resourceNode != null && node.resourceNode.id == 15)
            {
                if (CombinedExploreController.current != null && CombinedExploreController.current.tutorialArrow2 != null)
                {
                    GameObject playerMineralTutorialArrow = Instantiate(CombinedExploreController.current.tutorialArrow2);
                    playerMineralTutorialArrow.transform.SetParent(node.transform, false);
                    playerMineralTutorialArrow.gameObject.SetActive(true);
                    TutorialArrowList.Add(playerMineralTutorialArrow);
                    Vector3 pos = node.gameObject.transform.position;
                    Utils.DebugLog(pos.x + ", " + node.gameObject.transform.position.y);
                    CombinedExploreController.current.CenterCameraOnPosition(node.gameObject.transform.position.x, node.gameObject.transform.position.y);
                }
                break;
            }

        }
    }

    public void DeleteAllTutorialArrows()
    {
        if (TutorialArrowList == null)
            return;
        // Each arrow is deactivated first because Destroy only takes effect at the end of the
        // frame; the list is then cleared so later calls start empty.
        foreach (GameObject portal in TutorialArrowList)
        {
            portal.SetActive(false);
            Destroy(portal);
        }
        TutorialArrowList.Clear();
    }

    /// <summary>
    /// Sums scaled frame time, so the wait does not advance while the time scale is 0. At 60 frames
    /// per second a delay of 1.0 takes about 60 frames before the next step runs.
    /// </summary>
    private System.Collections.IEnumerator DelayProcessTutorial(float delay = 0.0f)
    {
        float elapsedTime = 0.0f;
        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        updatResourceNodeTutorialProgress();
    }

    /// <summary>
    /// Updates the static UI translations for this scene.
    /// </summary>
    public void UpdateUITranslations()
    {
        // If either Text reference is missing, the exception is logged as a warning and any label
        // after the failing one is left unset.
        try
        {
            txtCollecting.text = LocalizationPackage.Language.Get("COLLECTING", "Stages", "Collecting") + "...";
            txtClose.text = LocalizationPackage.Language.Get("CLOSE", "General", "CLOSE").ToUpper(); //btnClose
        }
        catch (Exception ex) { Debug.LogWarning(ex); }
    }
}

/// <summary>
/// Per-marker state that the controller reads and writes. resourceNode is the config entry, stage
/// (declared on the base type) is the assigned attacker, and the two ready flags decide whether the
/// timer loop relabels the marker.
/// </summary>
public class ResourceNodeMarker : CombinedExploreMarker
{
    public Text timerText;
    public RawImage icon;
    public Button nodeButton;
    public ResourceNode resourceNode;
    public bool isUnlockedByPlayer;
    public bool isReadyForCollection;
    public bool isReadyForInvasion;
}
