/*
 * Runs the ship-building screen: it lists each ship the config marks for sale, filters the list by
 * ship class, shows the selected ship's stats, special and cost, and sends the build request.
 * ShowShipYard swaps the equipment panel for this one, builds the icons once through PopulateShips
 * and reapplies the last class filter. A tap on an icon reaches SelectShip through
 * SelectShipByIndex, and SelectShip redraws the panel through UpdateShipDetails. A build goes
 * through UnlockShipButtonClick, a confirmation, UnlockShip and then UnlockShipResult, which
 * records the new ship locally and deducts its cost; tutorial step 3 adds arrows and messages
 * along the way.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ShipyardController : MonoBehaviour
{
	
	/// <summary>
	/// Set in Awake; icons and other controllers call back through it.
	/// </summary>
	public		static 	   ShipyardController current;
	
	public     GameObject  shipyardPanel;
	
	public	   Text		   shipNameTitleText;
	public	   Text		   shipClassTitleText;
	public	   Text		   selectedClassTypeNameText;
	public	   Text		   selectedClassTypeDescText;
	public	Button[]	classTypeButtons;
	
	public	   Text		   shipSpecialNameText;
	public	   Text		   shipSpecialDescText;
	public	RawImage 		shipSpecialIconImage;
	public	   UIPolygon 	statsPolygon;
	
	public GameObject 	shipCostCreditsPanel;
	public GameObject 	shipCostMineralPanel;
	public GameObject 	shipCostGasPanel;
	public GameObject 	shipCostUnobtainiumPanel;
	public GameObject 	shipLockedReasonPanel;
	public 	   Text		   shipCostCreditsText;
	public 	   Text		   shipCostMineralText;
	public 	   Text		   shipCostGasText;
	public 	   Text		   shipCostUnobtainiumText;
	public 	   Text		   shipLockedReasonText;
	public	Button		   unlockShipButton;
	public	   Text		   unlockShipButtonText;
	
	public	GameObject 	shipsIconContainerPanel;
	public	GameObject 	shipIconPrefab;
	
	/// <summary>
	/// shipsList is keyed by ship id and is used for highlight updates; shipsListOrdered holds the
	/// same entries in display order, and each icon's shipIndex is a position in that ordered list.
	/// </summary>
	private Dictionary<long, ShipyardShip> shipsList;
	private List<ShipyardShip>			   shipsListOrdered;
	private ShipyardShip				   selectedShip;
	/// <summary>
	/// Makes PopulateShips run once per controller, so later openings reuse the icons and their
	/// owned flags.
	/// </summary>
	private bool						   initDone;
	/// <summary>
	/// Last class filter chosen; it is kept when the panel closes, so reopening shows the same
	/// class.
	/// </summary>
	public ShipClass.ShipType			   selectedShipType;
	
	public HangarTutorialController tutorialController;
	public Sprite [] 				shipsClassIconsLibrary;
	
	public DialogueDatabase			tutorialEn;
	public DialogueDatabase			tutorialZhtw;
	
	/// <summary>
	/// True only while the panel is active in the hierarchy; a missing panel reference counts as
	/// inactive.
	/// </summary>
	public bool isActive {
		get {
			if(this.shipyardPanel == null) return false;
			return this.shipyardPanel.activeInHierarchy;
		}
	}
	
	// Translations
	public Text txtShipClassTitle;
	public Text txtBackButton;
	public Text specialNameLabel;
	public Text txtClassLight;
	public Text txtClassMedium;
	public Text txtClassHeavy;
	public Text txtClassTank;
	public Text txtClassTactical;
	public Text txtStatATK;
	public Text txtStatHP;
	public Text txtStatDEF;
	public Text txtStatEVA;
	public Text txtStatPWR;
	public Text txtStatSPD;

	void Awake() {
		current = this;
		this.initDone = false;
		this.shipyardPanel.SetActive(false);
		// Light is the filter used the first time the shipyard opens.
		this.selectedShipType		 = ShipClass.ShipType.Light;
	}
	
	void Start() {
		UpdateUITranslations();
	}
	
	/// <summary>
	/// The icons must exist before SelectShipType filters them and picks a selection. The tutorial
	/// check runs after that because GetShipIcon can find only visible icons.
	/// </summary>
	public void ShowShipYard() {
		EquipmentController.current.equipmentPanel.SetActive(false);
		this.shipyardPanel.SetActive(true);
		this.PopulateShips();
		this.SelectShipType(this.selectedShipType);
		ResourcesPanel.current.Show();

		if(GameState.me.tutorial == 3) {
			this.CheckIfShip1IsAlreadyUnlocked();
		}
	}
	
	/// <summary>
	/// Restores the equipment panel and refreshes its ship details; at tutorial step 4 the hangar
	/// tutorial starts from here.
	/// </summary>
	public void HideShipYard() {
		ResourcesPanel.current.Hide();
		this.shipyardPanel.SetActive(false);
		EquipmentController.current.equipmentPanel.SetActive(true);
		EquipmentController.current.SetCurrentShipDetails();
		
		if(GameState.me.tutorial == 4) {
			EquipmentController.current.tutorialController.StartHangarTutorial();
		}
	}
	
	public void BackButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		this.HideShipYard();
	}
	
	/// <summary>
	/// Builds one icon per for-sale ship. A ship counts as owned when any player ship has its
	/// config id. Icons are then created in sorted order and named icon0, icon1 and so on, which
	/// GetShipIcon relies on.
	/// </summary>
	private void PopulateShips() {
		if(this.initDone) return;
		this.initDone = true;
		
		
		this.shipsList 			= new Dictionary<long, ShipyardShip>();
		this.shipsListOrdered	= new List<ShipyardShip>();
		int index = 0;
		Hashtable shipsHashtable = GameState.configs["Ship"] as Hashtable;
		foreach (DictionaryEntry shipObj in shipsHashtable) {
			Ship ship = shipObj.Value as Ship;

			// Check if ship is available for selling
			if(!ship.forSale) {
				continue;
			}
			
			ShipyardShip shipyardShip	= new ShipyardShip();
			shipyardShip.shipId			= ship.id;
			shipyardShip.ship			= ship;
			shipyardShip.owned			= false;
			
			// Dictionary.Add throws if two for-sale ships share an id, so ids must be unique.
			this.shipsList.Add((long)ship.id, shipyardShip);
			
			// Look for owned ships
			foreach (KeyValuePair<long, PlayerShip> shipPair in GameState.me.ships) {
				PlayerShip playerShip = shipPair.Value;
				if(playerShip.ship.id == ship.id) {
					shipyardShip.owned	= true;
					break;
				}
			}
			
			this.shipsListOrdered.Add(shipyardShip);
			index++;
		}
		
		// Sort ship icon list
		this.shipsListOrdered = this.shipsListOrdered.OrderBy(o => o.ship.credits)
													 .OrderByDescending(o => o.owned)
													 .ToList();
		
		// Icons are created in the order of the sort above. LINQ sorts are stable, so the second
		// sort puts owned ships first and keeps ascending credit cost inside each group: A (500,
		// not owned), B (100, owned), C (200, not owned) becomes B, C, A.
		for(int i=0; i<this.shipsListOrdered.Count; i++) {
			GameObject 			shipIconObject;
			ShipyardShipIcon	shipIcon;
			ShipClass			shipClass;
			
			// Create ship icon instance
			shipIconObject						= (GameObject) Instantiate(this.shipIconPrefab);
			// The name encodes the position in the ordered list, and GetShipIcon finds icons by
			// this name.
			shipIconObject.gameObject.name 		= "icon"+i;
			shipIconObject.SetActive(true);
			shipIconObject.transform.SetAsLastSibling();
			
			shipIcon							= shipIconObject.GetComponent<ShipyardShipIcon>();
			
			ShipyardShip shipyardShip;
			shipyardShip						= this.shipsListOrdered[i];
			shipyardShip.shipIconObject			= shipIconObject;
			shipyardShip.shipIcon				= shipIcon;
			shipyardShip.shipListIndex			= i;

			shipClass							= shipyardShip.ship.shipClass;
			if(shipClass == null)
			{
				shipIcon.shipClassIcon.enabled = false;
			}
			else
			{
				// Class id n uses library sprite n-1, so class id 3 gets
				// shipsClassIconsLibrary[2]; an id with no sprite in the library leaves the icon
				// as the prefab set it.
				for(int j = 0; j < shipsClassIconsLibrary.Length; j++)
				{
					if(shipClass.id == (j+1))
					{
						shipIcon.shipClassIcon.enabled = true;
						shipIcon.shipClassIcon.sprite = shipsClassIconsLibrary[j];
						break;
					}
				}
			}

			
			// Fetch ship icon texture
			if(shipyardShip.Icon != string.Empty)
			{
				// A coroutine loads the texture asynchronously; an icon whose Icon string is empty
				// keeps the prefab image.
				StartCoroutine(Utils.SetTextureAssetBundle(shipyardShip.Icon, shipIcon.shipRawImage, Utils.TextureType.Ship));
			}
			
			if(shipyardShip.owned) {
				shipIcon.tickImage.enabled 	= true;
			} else {
				shipIcon.tickImage.enabled 	= false;
			}
			shipIcon.shipIndex				= shipyardShip.shipListIndex;
			
			shipyardShip.shipIconObject.transform.SetParent(this.shipsIconContainerPanel.transform, false);
		}
		
		// The first entry after sorting becomes the default selection, and it is an owned ship
		// whenever one is owned. The prefab is then hidden so it does not appear among the icons.
		this.selectedShip = this.shipsListOrdered[0];
		this.shipIconPrefab.SetActive(false);
	}
	
	
	/// <summary>
	/// UI entry point; the int must match a ShipClass.ShipType value.
	/// </summary>
	public void SelectShipTypeButtonClick(int shipType) {
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		this.SelectShipType((ShipClass.ShipType)shipType);
	}
	
	private void SelectShipType(ShipClass.ShipType shipType) {
		// ColorBlock is a struct, so these are two separate copies of the first button's colours:
		// white for idle buttons and green for the chosen one. Each copy is assigned back to a
		// button below.
		ColorBlock colors = this.classTypeButtons[0].colors;
		colors.normalColor = Color.white;
		
		ColorBlock colors2 = this.classTypeButtons[0].colors;
		colors2.normalColor = Color.green;
		
		for(var i=0;i<this.classTypeButtons.Length;i++) {
			this.classTypeButtons[i].colors = colors;
			var arrowImageTrans = this.classTypeButtons[i].transform.Find("ArrowImage");
			if(arrowImageTrans != null)
			{
				arrowImageTrans.gameObject.SetActive(false);
			}
			
			// Button i stands for the type whose value is i + 1, and only that button gets the
			// arrow and the green colour.
			if((int)shipType == (i+1)) {
				if(arrowImageTrans != null)
				{
					arrowImageTrans.gameObject.SetActive(true);
				}
				this.classTypeButtons[i].colors = colors2;
			}

		}

		ShipyardShip firstShip = null;
		// Icons outside the chosen class are deactivated, and firstShip is the first match in
		// display order.
		foreach(ShipyardShip shipyardShip in this.shipsListOrdered) {
			if(shipyardShip.ship.shipClass.GetShipType() == shipType) {
				shipyardShip.shipIcon.gameObject.SetActive(true);
				if(firstShip == null)
					firstShip = shipyardShip;
			} else {
				shipyardShip.shipIcon.gameObject.SetActive(false);
			}
		}
		// The current selection is kept only if its icon is still visible under the new class
		// filter. Otherwise the first visible ship is chosen; when the class has no ships, the
		// previous selection stays.
		if(firstShip != null && (this.selectedShip == null || this.selectedShip.shipIcon == null || !this.selectedShip.shipIcon.gameObject.activeInHierarchy))
		{
			this.selectedShip =  firstShip;
		}
			
			
		
		
		// The class name and description come from the selected ship, so when the chosen class has
		// no ships they still describe the class of the previous selection.
		this.selectedClassTypeNameText.text = selectedShip.ship.shipClass.translatedShipTypeName();
		this.selectedClassTypeDescText.text = selectedShip.ship.shipClass.translatedShipTypeDesc();
		this.selectedShipType = shipType;
		
		this.SelectShip(this.selectedShip);
		
		// TUTORIAL
		switch(GameState.me.tutorial){
			// At tutorial step 3, choosing any class other than Light points the arrow back to the
			// first class button.
			case 3:
				if(selectedShipType == ShipClass.ShipType.Light){
					
				}else{
					tutorialController.TrackGameObject(null);
					tutorialController.positionTutorialArrow(
					
					classTypeButtons[0].transform.position , false);
				}
			break;
		}
		
	}
	
	/// <summary>
	/// shipIndex is a position in shipsListOrdered, as stored on each icon by PopulateShips.
	/// </summary>
	public void SelectShipByIndex(int shipIndex) {

		this.SelectShip(this.shipsListOrdered[shipIndex]);
	}
	
	/// <summary>
	/// Stores the selection, runs the tutorial step 3 prompts and redraws the details panel.
	/// </summary>
	public void SelectShip(ShipyardShip ship) {
		this.selectedShip 	= ship;
		
		// TUTORIAL
		switch(GameState.me.tutorial){
			// At tutorial step 3 with the Light filter, selecting the tutorial ship moves the
			// arrow to the Build button; any other selection makes the arrow track that ship's
			// icon, when the icon can be found.
			case 3:
			if(selectedShipType == ShipClass.ShipType.Light){
				if(selectedShip.ship.id == TutorialController.UNLOCK_SHIP1_ID){
					tutorialController.TrackGameObject(null);
					tutorialController.positionTutorialArrow(unlockShipButton.transform.position , false);
					TutorialController.ShowTutorialMessage("Tap \"Build\" to construct the ship.", 3f);
				}else{
					var icon = this.GetShipIcon(TutorialController.UNLOCK_SHIP1_ID);
					if(icon!=null){
						tutorialController.TrackGameObject(icon);
						TutorialController.ShowTutorialMessage(
						"Tap the Elemental corvette icon", 
						3f);
					}
				}
			}else{
				
			}	
			break;
		}
					
		
		this.UpdateShipDetails();
	}
	
	/// <summary>
	/// Finds the ship's position in the ordered list and then the object named
	/// icon&lt;position&gt;. GameObject.Find returns only active objects, so an icon hidden by the
	/// class filter, or a ship that is not for sale, gives null.
	/// </summary>
	public GameObject GetShipIcon(int shipId) {
		int shipIndex = -1;
		GameObject shipObject = null;
		for (int i=0;i<this.shipsListOrdered.Count; i++) {
			if(this.shipsListOrdered[i].ship.id == shipId) {
				shipIndex = i;
				break;
			}
		}

		if(shipIndex != -1) {
			shipObject = GameObject.Find("icon"+shipIndex);
		}
		
		return shipObject;
	}
	
	/// <summary>
	/// Redraws the whole panel for selectedShip: icon highlights, the six-point stats polygon, the
	/// cost or lock panel, names, the special description and the 3D model. It needs selectedShip
	/// set and the icons built.
	/// </summary>
	public void UpdateShipDetails() {
		
		// Ship icons
		foreach(KeyValuePair<long, ShipyardShip> shipPair in this.shipsList) {
			ShipyardShip sShip = shipPair.Value;

			// Unity's bool conversion on the component skips entries whose icon is missing or
			// destroyed.
			if(!sShip.shipIcon)
				continue;

			if(sShip.ship.id == this.selectedShip.ship.id) {
				sShip.shipIcon.highlightImage.gameObject.SetActive(true);
			} else {
				sShip.shipIcon.highlightImage.gameObject.SetActive(false);
			}
		}
		
		// Stats polygon
		this.statsPolygon.enabled										= false;
		this.statsPolygon.VerticesDistances[0]							= ShipStatsHexUtil.GetSPD(this.selectedShip.ship.baseSpeed);
		this.statsPolygon.VerticesDistances[1]							= ShipStatsHexUtil.GetPWR(this.selectedShip.ship.baseCharge);
		this.statsPolygon.VerticesDistances[2]							= ShipStatsHexUtil.GetEVA(this.selectedShip.ship.baseEvasion);
		this.statsPolygon.VerticesDistances[3]							= ShipStatsHexUtil.GetDEF(this.selectedShip.ship.baseArmor, this.selectedShip.ship.baseResist);
		this.statsPolygon.VerticesDistances[4]							= ShipStatsHexUtil.GetHP(this.selectedShip.ship.baseHp);
		this.statsPolygon.VerticesDistances[5]							= ShipStatsHexUtil.GetATK(this.selectedShip.ship.baseCritical);
		this.statsPolygon.enabled										= true;		
		this.statsPolygon.DrawPolygon(6, statsPolygon.VerticesDistances, statsPolygon.rotation);
	
		// Unlock info
		if(this.selectedShip.ship.isLocked) {
			// Locked ships show the lock reason and possibly a Build button; the others show their
			// cost panels.
			this.ShowLockedShip(this.selectedShip.ship);
		} else {
			this.ShowUnlockableShip(this.selectedShip.ship);
		}
		
		this.shipNameTitleText.text	= this.selectedShip.ship.translatedName();

		// Class
        ShipClass shipClass = this.selectedShip.ship.shipClass;
        if (shipClass == null || shipClass.name == null || shipClass.name == string.Empty)
        {
            this.shipClassTitleText.text = "Unknown";
        }
        else
        {
            this.shipClassTitleText.text = shipClass.translatedName();
        }

        // Special
        PlayerShip playerShip = new PlayerShip();
        // A throwaway level 1 ship supplies the base stats for the special's value. enhanceValues
        // is empty, so no enhancement is included.
        playerShip.level = 1;
        playerShip.ship = this.selectedShip.ship;
        Dictionary<string, float> snapshotStats = playerShip.GetStatsVal(0);
        Dictionary<string, float> enhanceValues = new Dictionary<string, float>();

		if(this.selectedShip.ship.special == null) {
			this.shipSpecialNameText.text	= "-";
			this.shipSpecialDescText.text	= string.Empty;
            this.shipSpecialIconImage.enabled = false;
		} else {
			this.shipSpecialNameText.text	= this.selectedShip.ship.special.translatedName();
            float specialVal = ShipSpecialUtil.CalculateSpecialValueForHangar(this.selectedShip.ship.special.id, snapshotStats, enhanceValues);
            // The description's {0} gets the value formatted with N0; for example 1234.6 becomes
            // "1,235" under an English culture.
            this.shipSpecialDescText.text	= string.Format(this.selectedShip.ship.special.translatedDescription(), specialVal.ToString("N0"));

            StartCoroutine(Utils.SetTextureAssetBundle(this.selectedShip.ship.special.iconName, this.shipSpecialIconImage, Utils.TextureType.Skill));
		}
		
		// Owned ships hide the cost panels set above and the Build button; ships not yet owned
		// show the button.
		if(this.selectedShip.owned) {
			HideCostPanels();
			this.unlockShipButton.gameObject.SetActive(false);
		} else {
			this.unlockShipButton.gameObject.SetActive(true);
		}
		
		EquipmentController.current.UpdateShip3DModel(this.selectedShip.ship);
	}
	
	/// <summary>
	/// Shows a cost panel only for a cost above zero, so credits 0 hides the credits panel. A cost
	/// the player cannot cover is drawn in the equipment controller's red. The button is made
	/// interactable here whatever the player holds, and CanUnlockShip does the real check on tap.
	/// </summary>
	private void ShowUnlockableShip(Ship ship) {
		this.shipLockedReasonPanel.SetActive(false);
		
		if(ship.credits > 0) {
			this.shipCostCreditsPanel.SetActive(true);
			this.shipCostCreditsText.text	= string.Format("{0:n0}", ship.credits);
			if(GameState.me.credits >= ship.credits) {
				this.shipCostCreditsText.color	= Color.white;
			} else {
				this.shipCostCreditsText.color	= EquipmentController.current.redColor;
			}
		} else {
			this.shipCostCreditsPanel.SetActive(false);
		}
		
		if(ship.mineral > 0) {
			this.shipCostMineralPanel.SetActive(true);
			this.shipCostMineralText.text	= string.Format("{0:n0}", ship.mineral);
			if(GameState.me.mineral >= ship.mineral) {
				this.shipCostMineralText.color	= Color.white;
			} else {
				this.shipCostMineralText.color	= EquipmentController.current.redColor;
			}
		} else {
			this.shipCostMineralPanel.SetActive(false);
		}
		
		if(ship.gas > 0) {
			this.shipCostGasPanel.SetActive(true);
			this.shipCostGasText.text		= string.Format("{0:n0}", ship.gas);
			if(GameState.me.gas >= ship.gas) {
				this.shipCostGasText.color		= Color.white;
			} else {
				this.shipCostGasText.color		= EquipmentController.current.redColor;
			}
		} else {
			this.shipCostGasPanel.SetActive(false);
		}
		
		if(ship.unobtainium > 0) {
			this.shipCostUnobtainiumPanel.SetActive(true);
			this.shipCostUnobtainiumText.text	= string.Format("{0:n0}", ship.unobtainium);
			if(GameState.me.unobtanium >= ship.unobtainium) {
				this.shipCostUnobtainiumText.color	= Color.white;
			} else {
				this.shipCostUnobtainiumText.color	= EquipmentController.current.redColor;
			}
		} else {
			this.shipCostUnobtainiumPanel.SetActive(false);
		}
		
		
		this.unlockShipButton.interactable			= true;
		this.unlockShipButtonText.text				= LocalizationPackage.Language.Get("Build", "General", "Build").ToUpper();
		
		// ColorBlock is a struct, so the changed copy must be assigned back to take effect.
		ColorBlock colors 							= this.unlockShipButton.colors;
		colors.normalColor 							= Color.white;
		this.unlockShipButton.colors				= colors;
	}

	/// <summary>
	/// Starts from a fully locked look, then reopens the Build button if CanUnlockShip passes
	/// without messages. When it fails and a premium amount is needed, the reason shows how much
	/// more must be bought: 500 needed with 120 purchased shows 380 to go.
	/// </summary>
	private void ShowLockedShip(Ship ship) {
		this.shipCostCreditsPanel.SetActive(false);
		this.shipCostMineralPanel.SetActive(false);
		this.shipCostGasPanel.SetActive(false);
		this.shipCostUnobtainiumPanel.SetActive(false);
		this.shipLockedReasonPanel.SetActive(true);
		this.unlockShipButton.interactable			= false;
		this.unlockShipButtonText.text				= LocalizationPackage.Language.Get("LOCKED", "General", "LOCKED");
		this.shipLockedReasonText.text				= ship.lockReason;
		
		
		ColorBlock colors 							= this.unlockShipButton.colors;
		colors.normalColor 							= Color.grey;
		this.unlockShipButton.colors				= colors;
		
		if(this.CanUnlockShip(false)) {
				this.unlockShipButton.interactable			= true;
				colors.normalColor 							= Color.white;
				this.unlockShipButton.colors				= colors;
				this.unlockShipButtonText.text				= LocalizationPackage.Language.Get("Build", "General", "Build").ToUpper();
				this.shipLockedReasonText.text				= String.Format(LocalizationPackage.Language.Get("PURCHASE_X_TO_BUILD", "General", "PURCHASE_X_TO_BUILD"), ship.unlockUnobtainium, LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + " (" + LocalizationPackage.Language.Get("UNLOCKED", "General") + ")";
				
				// For ship id 8 on a device whose model matches the pattern, a different reason
				// text is shown; CanUnlockShip lets that same case through.
				if( (ship.id == 8) && this.IsDeviceType("samsung")) {
					this.shipLockedReasonText.text	= LocalizationPackage.Language.Get("FREE_FOR_SAMSUNG", "General")+"!";
				}
		} else if(ship.unlockUnobtainium > 0) {
			if(GameState.me.currencyPremiumPurchased < ship.unlockUnobtainium) {
					int stillNeeded = ship.unlockUnobtainium - GameState.me.currencyPremiumPurchased;
					this.shipLockedReasonText.text				= String.Format(LocalizationPackage.Language.Get("PURCHASE_X_TO_BUILD", "General", "PURCHASE_X_TO_BUILD"), ship.unlockUnobtainium, LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + " ("+string.Format(LocalizationPackage.Language.Get("X_TO_GO", "General"), stillNeeded)+")";
			}
		}
		
	}
	
	/// <summary>
	/// The pattern is a case-insensitive regular expression that can match anywhere in
	/// SystemInfo.deviceModel, not a plain substring test.
	/// </summary>
	private bool IsDeviceType(string pattern) {
		string s = SystemInfo.deviceModel;
		if( Regex.IsMatch (s, pattern, RegexOptions.IgnoreCase) ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Checks in a fixed order and stops at the first failure, showing only that message when
	/// asked. A locked ship passes only through the device case for ship 8 or through enough
	/// purchased premium currency. An unlocked ship with a premium requirement fails. Then credits,
	/// mineral, gas and unobtanium are compared in that order, so a player short of both credits
	/// and gas sees only the credits message.
	/// </summary>
	private bool CanUnlockShip(bool showErrorMessage = false) {
		if(this.selectedShip.ship.isLocked) {
			
			if( (this.selectedShip.ship.id == 8) && this.IsDeviceType("samsung")) {
				return true;
			}
			
			if(this.selectedShip.ship.unlockUnobtainium > 0) {
				if(GameState.me.currencyPremiumPurchased >= this.selectedShip.ship.unlockUnobtainium) {
					return true;
				} else {
					if(showErrorMessage) {
						MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(10). Please contact support.", MessageControllerNew.Type.Close);
					}
					return false;
				}
			}
			
			if(showErrorMessage) {
				MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(10). Please contact support.", MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(this.selectedShip.ship.unlockUnobtainium > 0) {
			if(showErrorMessage) {
				MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(11). Please contact support.", MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(GameState.me.credits < this.selectedShip.ship.credits) {
			if(showErrorMessage) {
				string msg = String.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Credits", "General")) +".\n"+
							 LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") +".\n"+ LocalizationPackage.Language.Get("BUY_MORE_NOW", "General")+"?";
				// Only the credits shortfall offers a confirm button, which opens the
				// buy-more-credits shop.
				MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.CloseConfirm, ShopPopupController.ShowBuyMoreCredits);
			}
			return false;
		}
		
		if(GameState.me.mineral < this.selectedShip.ship.mineral) {
			if(showErrorMessage) {
				string msg = String.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Mineral", "General")) +".\n"+
							 LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") +".";
				MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(GameState.me.gas < this.selectedShip.ship.gas) {
			if(showErrorMessage) {
				string msg = String.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Gas", "General")) +".";
				MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		if(GameState.me.unobtanium < this.selectedShip.ship.unobtainium) {
			if(showErrorMessage) {
				string msg = String.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) +".";
				MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
			}
			return false;
		}
		
		return true;
	}
	
	private void ShowCostPanels() {
		this.shipCostCreditsPanel.SetActive(true);
		this.shipCostGasPanel.SetActive(true);
		this.shipCostMineralPanel.SetActive(true);
		this.shipCostUnobtainiumPanel.SetActive(true);
		this.shipLockedReasonPanel.SetActive(true);
	}
	
	private void HideCostPanels() {
		this.shipCostCreditsPanel.SetActive(false);
		this.shipCostGasPanel.SetActive(false);
		this.shipCostMineralPanel.SetActive(false);
		this.shipCostUnobtainiumPanel.SetActive(false);
		this.shipLockedReasonPanel.SetActive(false);
	}
	
	/// <summary>
	/// The resource check runs here with messages before the confirmation, and again in UnlockShip
	/// after the confirmation, where it shows no message.
	/// </summary>
	public void UnlockShipButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		
		if(!this.CanUnlockShip(true)) {
			return;
		}
		MessageControllerNew.HideSystemNotice();//Close any existing dialogs already open
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CONFIRM_PURCHASE", "General"), MessageControllerNew.Type.Confirm, this.UnlockShip);
	}

	// Shows the right tutorial dialogue when the player is at tutorial step 3 and already owns the first tutorial ship
	public void CheckIfShip1IsAlreadyUnlocked()
	{
		bool ship1Obtained = false;
		var ship1Id = TutorialController.UNLOCK_SHIP1_ID;
		foreach (KeyValuePair<long, PlayerShip> shipPair in GameState.me.ships) 
		{
			if(shipPair.Value.ship.id == ship1Id) 
			{
				ship1Obtained	= true;
				break;
			}
		}

		// Owning the ship already moves the tutorial straight to step 4. Otherwise the arrow
		// tracks the ship's icon, which GetShipIcon finds only while the icon is visible.
		if (ship1Obtained)
		{
			TutorialController.StartConversation("UnlockShip1");
			TutorialController.UpdateTutorialProgress(4);
		}
		else{
			var icon = this.GetShipIcon(ship1Id);
					if(icon!=null){
						tutorialController.TrackGameObject(icon);
					}
		
		}
	}

	/// <summary>
	/// Escape acts as Back only in the fleet_manage scene and only while the panel is open.
	/// </summary>
	void Update() {
	  string scene = Application.loadedLevelName;
	  if(scene != "fleet_manage") {
		  return;
	  }

	  if(Input.GetKeyUp(KeyCode.Escape) && this.isActive) {
		  this.BackButtonClick();
	  }
	}

	/// <summary>
	/// The button becomes non-interactable for the request and is made interactable again when the
	/// details are redrawn; UnlockShipResult does that through SelectShip after a successful build.
	/// </summary>
	private void UnlockShip() {
		this.unlockShipButton.interactable = false;
		if(!this.CanUnlockShip(false)) {
			return; // Already showed error message
		}
		
		WWWForm form = new WWWForm();
		form.AddField("token",		GameState.token);
		form.AddField("shipId", 	this.selectedShip.ship.id.ToString());
		// The device flag is added only for ship 8 on a matching device.
		if( (8 == this.selectedShip.ship.id) && this.IsDeviceType("samsung")) {
			form.AddField("isSamsung", 	"1");
		}
		
		// A processing message with no close button is shown while the request is out.
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
		BgServer.CreatePost("player/ship/unlock3", form, null, true, null)
		.Subscribe(result => 
			{
					this.UnlockShipResult(result);
			},
				ex => {
					BgServer.ErrorResponse(ex, "Error Unlock Ship", true);
			});
	}

	/// <summary>
	/// Parses the reply and branches three ways: an error with a msg shows that code, a reply with
	/// status and id records the ship locally, and anything else shows the raw reply.
	/// </summary>
	private void UnlockShipResult(string result) {
		var N = SimpleJSON.JSONNode.Parse(result);
		
		if(N["error"].Value != null && N["msg"] != null) {
			MessageControllerNew.ShowMessage("Error unlocking ship. Error Code: " + N["msg"].Value, MessageControllerNew.Type.Close);
			return;
		} 
		
		if(N["status"] != null && N["id"] != null) {
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("UNLOCKED", "General") + ": " + this.selectedShip.ship.translatedName(), MessageControllerNew.Type.Close);
			
			// Update player ship and inventory
			PlayerShip playerShip						= new PlayerShip();
			playerShip.id								= N["id"].AsLong;
			playerShip.xp								= 0;
			playerShip.level							= 1;
			playerShip.status							= 1;
			playerShip.ship								= this.selectedShip.ship;
			playerShip.shipclass						= playerShip.ship.shipClass;
			// The indexer stores the entry under the new player ship id, or replaces the entry
			// already there.
			GameState.me.ships[playerShip.id]			= playerShip;
			
			// Resources are deducted locally only for ships with no premium requirement; a ship
			// costing 1000 credits and 200 gas lowers those totals by 1000 and 200.
			if(playerShip.ship.unlockUnobtainium == 0) {
				// Deduct player resources
				GameState.me.credits					-= playerShip.ship.credits;
				GameState.me.mineral					-= playerShip.ship.mineral;
				GameState.me.gas						-= playerShip.ship.gas;
				GameState.me.unobtanium					-= playerShip.ship.unobtainium;
				
				// Update resources bar
				ResourcesPanel.current.UpdateAllDisplay();
			}
			
			// Each returned item is built from its JSON and added to the inventory under its own
			// id.
			if(N["items"] != null) {
				Utils.DebugLog("ship items : "+N["items"].ToString());
				int i=0;
				for(i=0;i<N["items"].Count;i++) {
					PlayerInventory playerItem = new PlayerInventory();
					playerItem.initInventory(N["items"][i]);
					GameState.me.inventory.Add(playerItem.id, playerItem);
				}
			}
			
			//TUTORIAL
			if(playerShip.ship.id == TutorialController.UNLOCK_SHIP1_ID){
				// Building the tutorial ship at step 3 queues the next dialogue for when the first
				// class button is visible, advances to step 4 and clears the tracked icon.
				if(GameState.me.tutorial==3){
					TutorialController.displayDialogueWhenVisible(classTypeButtons[0], "UnlockShip1");
					TutorialController.UpdateTutorialProgress(4);
					this.tutorialController.TrackGameObject(null);
				}
			}
			
			// Update shipyard ship icon
			this.selectedShip.shipIcon.shipRawImage.color		= Color.white;
			// The icon is marked owned in place and keeps its spot in the display order, since
			// PopulateShips does not run again.
			this.selectedShip.owned								= true;
			this.selectedShip.shipIcon.tickImage.enabled		= true;
			
			this.SelectShip(this.selectedShip);
			
			EquipmentController.current.UnlockShip(playerShip);
			
			Dictionary<string,object> eventArgs = new Dictionary<string, object>();
			eventArgs.Add("c",GameState.me.ships.Count);

		} else {
			MessageControllerNew.ShowMessage("Error unlocking ship. Error Code: " + result, MessageControllerNew.Type.Close);
		}
	}
 
 	/// <summary>
 	/// Fills the static labels. A missing Text reference throws, is logged as a warning, and leaves
 	/// the labels after it unset.
 	/// </summary>
 	public void UpdateUITranslations() {
 		try {
			 this.txtShipClassTitle.text = LocalizationPackage.Language.Get("Ship Class", "General", "Ship Class"); //<!-- SHIP CLASS -->
			 this.txtBackButton.text = LocalizationPackage.Language.Get("BACK", "General"); //<!-- BACK -->
			 this.specialNameLabel.text = LocalizationPackage.Language.Get("SHIP_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
			 
			// Ship Classes
			this.txtClassLight.text = LocalizationPackage.Language.Get("Light", "Ships and Specials", "Light");
			this.txtClassMedium.text = LocalizationPackage.Language.Get("Medium", "Ships and Specials", "Medium");
			this.txtClassHeavy.text = LocalizationPackage.Language.Get("Heavy", "Ships and Specials", "Heavy");
			this.txtClassTank.text = LocalizationPackage.Language.Get("Tank", "Ships and Specials", "Tank");
			this.txtClassTactical.text = LocalizationPackage.Language.Get("Tactical", "Ships and Specials", "Tactical");
			 
			// Stats
			this.txtStatATK.text = LocalizationPackage.Language.Get("ATK", "Ships and Specials", "ATK");
			this.txtStatHP.text = LocalizationPackage.Language.Get("HP", "Ships and Specials", "HP");
			this.txtStatDEF.text = LocalizationPackage.Language.Get("DEF", "Ships and Specials", "DEF");
			this.txtStatEVA.text = LocalizationPackage.Language.Get("EVA", "Ships and Specials", "EVA");
			this.txtStatPWR.text = LocalizationPackage.Language.Get("PWR", "Ships and Specials", "PWR");
			this.txtStatSPD.text = LocalizationPackage.Language.Get("SPD", "Ships and Specials", "SPD");
			 
		} catch(Exception ex) {
			 Debug.LogWarning(ex);
		}
 	}
}
