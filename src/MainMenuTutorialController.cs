/*
 * Runs the main-menu tutorial: it points an arrow panel at the menu button for the current
 * tutorial step, then steps through the shop gacha part of the tutorial. CheckTutorialProgress
 * (called from Awake) maps GameState.me.tutorial to a tracked button, and Update keeps the arrow
 * on it. Steps 8 and 9 hook StartGatchaTutorial onto the shop button. From there,
 * gatchaTutorialProgress advances only through updateGatchaTutorialProgress, which runs
 * processGatchaTutorial. EndGatchaTutorial sets the tutorial to step 10 and unhooks the shop
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UniRx;
using UniRx.Triggers;

public class MainMenuTutorialController : MonoBehaviour
{
	public Button SortieButton;
	public Button HangarButton;
	public Button StorageButton;
	public Button DevelopButton;
	public Button GuildButton;
	public Button ShopButton;
	public Button SettingsButton;

	public Button ShopBackButton;
	public Button PremiumCrewUseButton;
	public Button PremiumCrewBuyButton;
	public Button StandardCrewUseButton;
	public Button PremiumItemUseButton;
	public Button PremiumItemBuyButton;
	public Button StandardItemUseButton;

	public GameObject tutorialArrowPanel;
	bool isArrowTrackingObject;
	GameObject trackedObject;

	/// <summary>
	/// Gacha sub-step: 1 is the premium crew purchase, 2 is the item dialogue check, 3 is the
	/// premium item purchase, and any other value ends the tutorial.
	/// </summary>
	int gatchaTutorialProgress;
	int playerUnobtainium;
	/// <summary>
	/// Placeholder costs until StartGatchaTutorial reads the real prices from the "Gacha" config.
	/// </summary>
	int premiumCrewGatchaCost = 999;
	int premiumItemGatchaCost = 999;

	private void Start()
	{
	}

	private void Awake()
	{
		CheckTutorialProgress();
	}

	private void Update()
	{
		// While tracking, this moves the arrow onto the object every frame and activates the
		// panel.
		if (isArrowTrackingObject && trackedObject!=null)
		{
			positionTutorialArrow(trackedObject.transform.position);
		}
	}

	public void CheckTutorialProgress()
	{
		if (GameState.me == null)
		{
			return;
		}

		// Steps 1 to 7 only choose which button the arrow follows. Any value outside 1 to 9,
		// including finished tutorials, clears tracking and hides the arrow.
		switch (GameState.me.tutorial)
		{
			case 1:
				if (SortieButton.gameObject != null)
				{
					trackedObject = SortieButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 2:
				if (HangarButton.gameObject != null)
				{
					trackedObject = HangarButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 3:
				if (SortieButton.gameObject != null)
				{
					trackedObject = SortieButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 4:
				if (SortieButton.gameObject != null)
				{
					trackedObject = SortieButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 5:
				if (HangarButton.gameObject != null)
				{
					trackedObject = HangarButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 6:
				if (SortieButton.gameObject != null)
				{
					trackedObject = SortieButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 7:
				if (SortieButton.gameObject != null)
				{
					trackedObject = SortieButton.gameObject; 
					isArrowTrackingObject = true;
				}
				break;
			case 8:
				if (ShopButton.gameObject != null)
				{
					trackedObject = ShopButton.gameObject;
					isArrowTrackingObject = true;

					ShopButton.onClick.AddListener(StartGatchaTutorial);
				}
				break;
			case 9:
				if (ShopButton.gameObject != null)
				{
					trackedObject = ShopButton.gameObject;
					isArrowTrackingObject = true;
					ShopButton.onClick.AddListener(StartGatchaTutorial);
				}
				break;
			default:
				trackedObject = null;
    		    isArrowTrackingObject = false;
				ShowTutorialArrow(false);
				break;
		}
	}

	public void positionTutorialArrow(Vector3 position)
	{
		if (tutorialArrowPanel == null)
		{
			return;
		}

		tutorialArrowPanel.transform.position = position; 

		// enable tutorial arrow
		ShowTutorialArrow(true);
	}

	private void ShowTutorialArrow(bool flg)
	{
		if (tutorialArrowPanel == null)
		{
			return;
		}

		tutorialArrowPanel.gameObject.SetActive(flg);
	}

	// gatcha tutorial 
	private void StartGatchaTutorial()
	{
		trackedObject = null;
        isArrowTrackingObject = false;
		ShowTutorialArrow(false);
		EnableGatchaButtons(false);

		// The gacha items keyed 556 and 553 supply the crew and item costs that later balance
		// checks compare against.
		Hashtable gachas = GameState.configs["Gacha"] as Hashtable;
		Item premiumCrewGatcha = gachas[556] as Item;
		premiumCrewGatchaCost = premiumCrewGatcha.price;

		Item premiumItemGatcha = gachas[553] as Item;
		premiumItemGatchaCost = premiumItemGatcha.price;

		Utils.DebugLog(" premiumCrewGatchaCost is " + premiumCrewGatchaCost);
		Utils.DebugLog(" premiumItemGatchaCost is " + premiumItemGatchaCost);

		// At step 9 progress is set to 1 and then incremented to 2, so the crew purchase is
		// skipped and the item-cost check runs first. Other steps start a conversation and wait
		// for progress to be advanced.
		if (GameState.me.tutorial == 9)
		{
			gatchaTutorialProgress = 1; // skip dialog, just tell them how to get unobtanium
			playerUnobtainium = GameState.me.unobtanium;
			updateGatchaTutorialProgress ();
		}
		else
		{
			TutorialController.StartConversation("BlackMarketTutorial");
		}
	}

	public void updateGatchaTutorialProgress()
	{
		gatchaTutorialProgress++;
		processGatchaTutorial();
	}

	public void processGatchaTutorial()
	{
		Utils.DebugLog("processGatchaTutorial : " + gatchaTutorialProgress);
		switch (gatchaTutorialProgress)
		{
			case 1:
				// Reads the balance again, because it may have changed since StartGatchaTutorial.
				playerUnobtainium = GameState.me.unobtanium;
				// Too little currency for the crew gacha ends the whole gacha tutorial.
				if (playerUnobtainium < premiumCrewGatchaCost)
				{
					EndGatchaTutorial();
				}
				else
				{
					addTutorialArrow(PremiumCrewBuyButton);

					// Every shop button is locked, then only the crew buy button is unlocked, so
					// that is the one thing the player can press.
					EnableGatchaButtons(false);
					PremiumCrewBuyButton.interactable = true;
					PremiumCrewBuyButton.onClick.AddListener(OnPremiumCrewGatchaClick);				
				}
				break;
			case 2:
				// Compares the predicted balance set on the crew click. For example, 1500 minus a
				// 999 cost leaves 501, which is below a 999 item cost, so the tutorial ends.
				if (playerUnobtainium < premiumItemGatchaCost)
				{
				    EndGatchaTutorial();
				}
				else
				{
					// The dialogue starts on a later fixed update, and this step leaves the
					// buttons locked. Step 3 then unlocks only the item buy button.
					displayDialogueWhenVisible(PremiumItemBuyButton, "BlackMarketTutorial2");
					EnableGatchaButtons(false);
				}
				break;
			case 3:
				addTutorialArrow(PremiumItemBuyButton);
				PremiumItemBuyButton.interactable = true;
				PremiumItemBuyButton.onClick.AddListener(OnPremiumItemGatchaClick);
				break;
			default:
				EndGatchaTutorial();
				break;
		}
	}

	private void OnPremiumCrewGatchaClick()
	{
		Utils.DebugLog("OnPremiumCrewGatchaClick");
		// Removing the listener stops a second click from advancing progress again.
		PremiumCrewBuyButton.onClick.RemoveListener(OnPremiumCrewGatchaClick);
		ShowTutorialArrow(false);
		// Subtracts the crew cost from the current balance to predict what remains for the item
		// gacha check in step 2.
		playerUnobtainium = GameState.me.unobtanium - premiumCrewGatchaCost;
		// Saves step 9, so re-entering the shop resumes at the item part.
		TutorialController.UpdateTutorialProgress(9);
		updateGatchaTutorialProgress(); // show next of black market tutorial
	}

	private void OnPremiumItemGatchaClick()
	{
		Utils.DebugLog("OnPremiumItemGatchaClick");
		PremiumItemBuyButton.onClick.RemoveListener(OnPremiumItemGatchaClick);
		ShowTutorialArrow(false);
		// Advances progress from 3 to 4, which reaches the default case and ends the tutorial.
		updateGatchaTutorialProgress(); // show next of black market tutorial
	}

	private void EnableGatchaButtons(bool flg)
	{
		ShopBackButton.interactable = flg;
		PremiumCrewUseButton.interactable = flg;
		PremiumCrewBuyButton.interactable = flg;
		StandardCrewUseButton.interactable = flg;
		PremiumItemUseButton.interactable = flg;
		PremiumItemBuyButton.interactable = flg;
		StandardItemUseButton.interactable = flg;
	}

	private void EndGatchaTutorial()
	{
		// Unlocks the shop buttons that the tutorial locked, and marks the tutorial finished with
		// step 10.
		EnableGatchaButtons(true);
		trackedObject = null;
        isArrowTrackingObject = false;
		ShowTutorialArrow(false);
		TutorialController.UpdateTutorialProgress(10);

		// Unhooks the shop button so that later visits do not restart the gacha tutorial.
		ShopButton.onClick.RemoveListener(StartGatchaTutorial);
	}

	// Common
	private void addTutorialArrow(Button uiElement, bool isTracking = false) 
	{
        if (uiElement == null)
        {
            return;
        }

		// The arrow is placed and hidden right away, then shown from the subscription callback.
		tutorialArrowPanel.transform.position = uiElement.gameObject.transform.position; 
		tutorialArrowPanel.SetActive(false);
		// FixedUpdateAsObservable adds an ObservableFixedUpdateTrigger, so the callback runs on a
		// fixed update. It then destroys both trigger components added here.
		uiElement.gameObject.AddComponent<ObservableVisibleTrigger>()
.            FixedUpdateAsObservable()
.            Subscribe(x => {
				tutorialArrowPanel.SetActive(true);
				ObservableVisibleTrigger visibilityObject = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
				if (visibilityObject != null)
				{
					Destroy(visibilityObject);
				}
				ObservableFixedUpdateTrigger fixedUpdateObject = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
				if (fixedUpdateObject != null)
				{
					Destroy(fixedUpdateObject);
				}
				// isTracking defaults to false, so the arrows placed by the gacha steps stay where
				// they are and are not moved by Update.
				if (isTracking)
				{
					isArrowTrackingObject = true;
				}
			});
	}

    private void displayDialogueWhenVisible(Button uiElement, string dialogueID) 
	{
		if (uiElement == null)
		{
			return;
		}

		// Uses the same pattern as addTutorialArrow: the conversation starts from a fixed update
		// callback, and both trigger components are then destroyed.
		uiElement.gameObject.AddComponent<ObservableVisibleTrigger>()
.            FixedUpdateAsObservable()
.            Subscribe(x => {
					Utils.DebugLog("it became visible");
					ObservableVisibleTrigger visibilityObject = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
					if (visibilityObject != null)
					{
						Destroy(visibilityObject);
					}
					ObservableFixedUpdateTrigger fixedUpdateObject = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
					if (fixedUpdateObject != null)
					{
						Destroy(fixedUpdateObject);
					}
					TutorialController.StartConversation(dialogueID);
				});
	}
}
