/*
 * Runs the gacha screen: it shows prices, owned counts and storage use, checks space and funds,
 * asks the server to open a crate or hire crew, and then plays the result. OpenGacha stores the
 * type, id and quantity in fields and may ask for confirmation. OpenGachaConfirmed reads those
 * fields, works out costs, and posts the request. OpenGachaResult adds the returned inventory
 * entry, deducts currency and items locally, and starts a coroutine that fills the result panel.
 * GachaResultsContinue and HideGachaPanel step the result screen forward and then restore the buy
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

using Object = UnityEngine.Object;

public class GachaController : MonoBehaviour
{
	/// <summary>
	/// Static handle to the controller, set in Awake; the last instance to run Awake replaces any
	/// earlier value.
	/// </summary>
	public static GachaController current;
	public enum GachaType
	{
		Item = 1,
		Crew = 2,	
	};
	
	/// <summary>
	/// Positive values are keys into the "Gacha" config table and the player's item ids. The
	/// negative values mark premium-currency purchases; OpenGachaConfirmed turns each one into a
	/// positive id before any lookup.
	/// </summary>
	public enum GachaID
	{
		Item_Standard_Crate = 296,
		
		Item_Rare_Crate = 553,
		Item_Rare_Crate_Buy = -554,
		
		Crew_Regular = 555,
		
		Crew_Elite = 556,
		Crew_Elite_Buy = -556,
	};
	
	public GameObject gachaResultPanel;
	
	public GameObject itemGachaBaseFXModelHolder;
	public GameObject crewGachaBaseFXModelHolder;
	public GameObject crewGachaSpecialFXModelHolder;
	public RawImage crewGachaAvatarSpriteHolder;
	public GameObject itemGachaChestModelHolder; 
	/// <summary>
	/// Chest model chosen by SetupItemResultFX; ShowItemFXModel later plays its "open" clip, so
	/// setup has to run first.
	/// </summary>
	private GameObject itemGachaFXModelSelected;
	public GameObject itemGachaFXModelRare; 
	public GameObject itemGachaFXModelStandard; 
	public GameObject gachaResultBGImageCanvas;
	
	public GameObject buyPanel;
	
	public Text crewReservesText;
	public Text itemStorageText;
	
	public Text buyCrewPanel1CostText;
	public Text buyCrewPanel3CostText;
	public Text buyCrewPremiumPurchasedText;
	
	public GameObject buyCrewPanel3CostImage;
	
	public Text buyCrewPanel2AmountText;
	public Text buyCrewPanel3AmountText;
	
	public Text buyItemPanel1CostText;
	public Text buyItemPanel3CostText;
	public Text buyItemPremiumPurchasedText;
	
	public GameObject buyItemPanel3CostImage;
	
	public Text buyItemPanel2AmountText;
	public Text buyItemPanel3AmountText;
	
	public Text gachaResultNameLabel;
	public Sprite rarityBronzeStar;
	public Sprite raritySilverStar;
	public Sprite rarityGoldStar;
	public Image[] gachaRaritySprites;
	
	/// <summary>
	/// Set by OpenGacha and read after the server replies, so these describe the pull that is in
	/// progress.
	/// </summary>
	[HideInInspector]
	public GachaType gachaType;
	[HideInInspector]
	public GachaID gachaID;
	[HideInInspector]
	public int quantity;
	/// <summary>
	/// Per-request costs are reset and filled in by OpenGachaConfirmed, then subtracted in
	/// OpenGachaResult only after the server succeeds.
	/// </summary>
	private bool isPurchase;
	private int unobtainiumCost;
	private int creditsCost;
	
	// item gacha result vars
	public GameObject gachaItemResultTextureSpriteHolder;
	public RawImage gachaItemResultTextureSprite;
	public Image gachaItemResultImage;
	public Text gachaResultDescriptionLabel;
	public GameObject stat1Panel;
	public GameObject stat2Panel;
	public GameObject stat3Panel;
	public Text stat1NameText;
	public Text stat1ValueText;
	public Text stat2NameText;
	public Text stat2ValueText;
	public Text stat3NameText;
	public Text stat3ValueText;
	public Image panelSkill;
	public Text labelSkillName;
	public Text labelSkillDesc;
	public GameObject gachaResultItemDetailsPanel;
	public Animator gachaResultItemDetailsAnimator;
	public Animator gachaResultBottomPanelAnimator;
	public Animator gachaResultCrewAnimator;
	public Animator gachaResultItemAnimator;
	/// <summary>
	/// True only when the pull uses up owned gacha items, which OpenGachaResult then removes from
	/// the player's stock.
	/// </summary>
	private bool deductItemFlag = false;
	
	/// <summary>
	/// Config table keyed by the int values of GachaID, read from GameState.configs["Gacha"].
	/// </summary>
	private Hashtable gachaItems;
	 public Text txtTitle;
		public Text txtCrewReserve;
	 public Text txtStorage;
	 public Text txtBack;
	 public Text txtCrewHirePremiumButton;
	 public Text txtCrewUsePremiumButton;
	 public Text txtCrewUseNormalButton;
	 public Text txtPartBuyPremiumButton;
	 public Text txtPartUsePremiumButton;
	 public Text txtPartUseNormalButton;
	
	
	/// <summary>
	/// Hides every result view and FX holder, so the screen opens on the buy panel.
	/// </summary>
	void Awake(){
		current = this;
		
		itemGachaChestModelHolder.SetActive(false);
		crewGachaAvatarSpriteHolder.gameObject.SetActive(false);
		gachaResultPanel.SetActive(false);
		gachaResultBGImageCanvas.SetActive(false);
		itemGachaBaseFXModelHolder.SetActive(false);
		crewGachaBaseFXModelHolder.SetActive(false);
	}
	
	// Use this for initialization
	void Start ()
	{
		// The premium slots (556, 553) show the Item's price, and the regular slots (555, 296)
		// show its cost in credits. A cost of zero or less hides the credits icon and blanks the
		// text, so a free pull shows no price.
		gachaItems = GameState.configs["Gacha"] as Hashtable;
		Item item = gachaItems[556] as Item;
		buyCrewPanel1CostText.text = string.Format("{0:n0}", item.price);
		
		item = gachaItems[555] as Item;
		buyCrewPanel3CostText.text = string.Format("{0:n0}", item.cost);
		if(item.cost <= 0){
			buyCrewPanel3CostImage.SetActive(false);
			buyCrewPanel3CostText.text = string.Empty;
		}
		
		
		item = gachaItems[553] as Item;
		buyItemPanel1CostText.text = string.Format("{0:n0}", item.price);
		
		item = gachaItems[296] as Item;
		buyItemPanel3CostText.text = string.Format("{0:n0}", item.cost);
		if(item.cost <= 0){
			buyItemPanel3CostImage.SetActive(false);
			buyItemPanel3CostText.text = string.Empty;
		}
		
		UpdateAchievementProgressText();
		UpdateGachaQtyDisplay();
		UpdateUITranslations();
		
	}
	
	/// <summary>
	/// Fills each premium button's "X purchased" text with the progress of achievement 2 (rare
	/// crates) or 3 (elite crew) against a fixed 10, for example "4 / 10".
	/// </summary>
	void UpdateAchievementProgressText()
	{
		string s = string.Format(LocalizationPackage.Language.Get("X_PURCHASED", "Gacha"), GetAchievementProgress(2) + " / " + 10);
		buyItemPremiumPurchasedText.text = s;
		
		s = string.Format(LocalizationPackage.Language.Get("X_PURCHASED", "Gacha"), GetAchievementProgress(3) + " / " + 10);
		buyCrewPremiumPurchasedText.text = s;
	}
	
	/// <summary>
	/// Adds one to the first achievement record that matches the id. Progress wraps at 10: a record
	/// at 9 becomes 10 and is set back to 0, so the shown count runs 0 to 9.
	/// </summary>
	void IncreaseAchievementProgress(int achievementId)
	{
		bool found = false;

        foreach(KeyValuePair<long, PlayerAchievement> entry in GameState.me.achievements)
        {
            if(entry.Value.achievementId != achievementId) continue;
            
            entry.Value.progress++;
            
            //if it's at it's max, reset it 
            if(entry.Value.progress >= 10) {
                entry.Value.progress = 0;
            }
            
            found = true;
            break;
        }

		// The first open for an achievement id creates its entry with progress 1, keyed by the
		// negated id so it stays apart from the server's record ids.
		if(!found){
			PlayerAchievement a = new PlayerAchievement();
			a.id = -1 * achievementId;
			a.achievementId = achievementId;
			a.progress = 1;
			a.userId = GameState.me.id;
			
			GameState.me.achievements.Add(a.id, a);
			
		}
	}
	
	/// <summary>
	/// Returns the progress of the first record matching the id, or 0 when the player has none yet.
	/// </summary>
	int GetAchievementProgress(int achievementId)
	{
		int p = 0;
		foreach(KeyValuePair<long, PlayerAchievement> entry in GameState.me.achievements){
			if(entry.Value.achievementId != achievementId) continue;
			p = entry.Value.progress; 
			break;
		}
		
		return p;
	}
	
	/// <summary>
	/// Refreshes the "You have N" text for all four gacha ids, plus the crew and parts storage
	/// lines shown as used / max.
	/// </summary>
	public void UpdateGachaQtyDisplay ()
	{
		buyCrewPanel2AmountText.text = LocalizationPackage.Language.Get("YOU_HAVE","General") + " " +  GameState.me.GetItemAmount( (int) GachaID.Crew_Elite).ToString();
		buyCrewPanel3AmountText.text = LocalizationPackage.Language.Get("YOU_HAVE","General") + " " +  GameState.me.GetItemAmount( (int) GachaID.Crew_Regular).ToString();
		
		buyItemPanel2AmountText.text = LocalizationPackage.Language.Get("YOU_HAVE","General") + " " + GameState.me.GetItemAmount( (int) GachaID.Item_Rare_Crate).ToString();
		buyItemPanel3AmountText.text = LocalizationPackage.Language.Get("YOU_HAVE","General") + " " +  GameState.me.GetItemAmount( (int) GachaID.Item_Standard_Crate).ToString();
		
		crewReservesText.text = StorageController.GetStorageCount(StorageController.StorageType.Crew).ToString() + " / " + StorageController.GetMaxStorageCount(StorageController.StorageType.Crew).ToString();		
		itemStorageText.text = StorageController.GetStorageCount(StorageController.StorageType.Parts).ToString() + " / " + StorageController.GetMaxStorageCount(StorageController.StorageType.Parts).ToString();
		
	}

	/// <summary>
	/// Storage counts as full when its count has reached the player's max, for example 50 of 50.
	/// Any type other than Item is checked against crew storage.
	/// </summary>
	bool IsInventoryLimit( GachaType type ){
		
		if(type == GachaType.Item){
			int count = StorageController.GetStorageCount(StorageController.StorageType.Parts);
			if(count >= GameState.me.partsInventoryMax){ return true; }
		}else{
			int count = StorageController.GetStorageCount(StorageController.StorageType.Crew);
			if(count >= GameState.me.crewsInventoryMax){ return true; }
		}
				
		return false;
	}
	
	void BuyMorePremiumCurrency(){
		PurchaseController.Show();
	}
	
	/// <summary>
	/// Checks storage before anything else, because a pull with no free slot would have nowhere to
	/// go. Premium purchases go straight to OpenGachaConfirmed. Other ids show a confirmation with
	/// the total credit cost, for example quantity 3 at cost 500 shows 1500, and only the confirm
	/// callback goes on. A zero cost skips the prompt.
	/// </summary>
	public void OpenGacha( GachaType type, GachaID gachaID, int quantity = 1)
	{
		this.gachaType = type;
		this.gachaID = gachaID;
		this.quantity = quantity;
		
		// make sure we have inventory space to display the result
		//
		if( IsInventoryLimit(gachaType) ){
			var s = string.Empty;
			if(type == GachaController.GachaType.Crew){
				s = string.Concat(LocalizationPackage.Language.Get("CREW_FULL", "Gacha"), ".\n");
				s += LocalizationPackage.Language.Get("REMOVE_SOME_CREW", "Gacha") + ".\n";
				s += string.Concat("(", StorageController.GetStorageCount(StorageController.StorageType.Crew), " / ", GameState.me.crewsInventoryMax, ")");
			}else{
				s = string.Concat(LocalizationPackage.Language.Get("INVENTORY_FULL", "Gacha"), ".\n");
				s += LocalizationPackage.Language.Get("REMOVE_SOME_ITEM", "Gacha") + ".\n";
				s += string.Concat("(", StorageController.GetStorageCount(StorageController.StorageType.Parts), " / ", GameState.me.partsInventoryMax, ")");
			}
			MessageControllerNew.ShowMessage(s, MessageControllerNew.Type.Close);
			return;
		}
			
		switch(gachaID){
		case GachaID.Crew_Elite_Buy:
		case GachaID.Item_Rare_Crate_Buy:
			
			// no prompt to get credits for pure unobtainium purchases, just do it
			//
			OpenGachaConfirmed();
			break;
			
		default:
		
			// The cast gives a null Item if the config table has no entry for this id.
			Item item = gachaItems[(int) gachaID  ] as Item;
			creditsCost = quantity * item.cost;
	
			// don't run a muliple quantity, only ask "are you sure" once
			//
			if (creditsCost <= 0) {
				OpenGachaConfirmed();
			} else {
				var s = string.Format(LocalizationPackage.Language.Get("IT_WILL_COST_X", "Gacha"), creditsCost, LocalizationPackage.Language.Get("CREDITS", "General"), "<color=lime>" + item.translatedName() + "</color>") + ". ";
				s += LocalizationPackage.Language.Get("PROCEED", "Gacha") + "?";
				MessageControllerNew.ShowMessage(s, MessageControllerNew.Type.Confirm, OpenGachaConfirmed);
			}
			break;
		}
		
	}
		
	/// <summary>
	/// Works from the fields OpenGacha set, so it must run after OpenGacha in the same pull,
	/// whether called directly or from the confirm dialog.
	/// </summary>
	void OpenGachaConfirmed( )
	{

		// in case we got an error earlier and the gacha data didn't get loaded.  
		// The game will still boot, and we should work, but things like gacha drop rates won't be correct
		//
		if (gachaItems == null){
			gachaItems = GameState.configs["Gacha"] as Hashtable;
		}
						
		// Taken before the switch, so for a premium purchase this is the count of the negative id.
		int count = GameState.me.GetItemAmount( (int) gachaID  );
		
		isPurchase = false;
		int creditsRemaining = 0;
		int unobtainiumRemaining = 0;
		creditsCost = 0;
		unobtainiumCost = 0;
		deductItemFlag = false;
		
		switch(gachaID){
		case GachaID.Crew_Elite_Buy:
			// From here on gachaID holds the positive id. That is the id sent to the server, used
			// to pick the chest model, and matched for achievement progress.
			gachaID = GachaID.Crew_Elite;
			 var crew_elite_item = gachaItems[(int) gachaID  ] as Item;
			unobtainiumCost = quantity * crew_elite_item.price;
			isPurchase = true;
			break;
			
		case GachaID.Item_Rare_Crate_Buy:
			gachaID = GachaID.Item_Rare_Crate;
			var item_rare_crate_item = gachaItems[(int) gachaID  ] as Item;
			unobtainiumCost = quantity * item_rare_crate_item.price;
			isPurchase = true;
			break;
			
		default:
			var default_item = gachaItems[(int) gachaID  ] as Item;
			
			// check if enough gacha items are available for the quantity to be opened
			if(count < quantity){
				var s = string.Concat(string.Format(LocalizationPackage.Language.Get("NOT_ENOUGH_ITEM", "Gacha"), ("<color=lime>" + default_item.translatedName() + "</color>")), ".\n" );
				s += string.Concat(string.Format(LocalizationPackage.Language.Get("FIND_BY_SORTIE_MISSIONS", "Gacha"), ("<color=lime>" + default_item.translatedName() + "</color>")), ".");
				MessageControllerNew.ShowMessage(s, MessageControllerNew.Type.Close);
				return;
			}
			// Owned-item pulls also cost credits, at quantity times the Item's cost. Premium
			// purchases leave creditsCost at zero.
			creditsCost = quantity * default_item.cost;
			deductItemFlag = true;
			break;
		}
		
		// check if sufficeint credits
		creditsRemaining = GameState.me.credits - creditsCost;
		if(creditsRemaining < 0){
			var g = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("CREDITS", "General")) + ". " + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
			MessageControllerNew.ShowMessage(g, MessageControllerNew.Type.Close);			
			return;
		}
		
		// check if sufficeint unobtainium 
		unobtainiumRemaining = GameState.me.unobtanium - unobtainiumCost;
		// Unobtainium is only checked when something is being bought with it. A shortfall offers
		// to open the purchase screen instead of just closing.
		if(unobtainiumCost > 0 && unobtainiumRemaining < 0){
			var g = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ". " + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";
			MessageControllerNew.ShowMessage(g, MessageControllerNew.Type.Confirm, BuyMorePremiumCurrency);
			return;
		}
		
		string sz = "player/gacha/open";
		var form = new WWWForm();
        form.AddField( "token", GameState.token );
        form.AddField( "id", ((int)gachaID).ToString() );
		if(isPurchase){ form.AddField( "isPurchase", "1" ); }
		
		// The loading message uses NoClose, so it stays up until OpenGachaResult or the error
		// handler clears it.
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);
		
		// Show the TAP TO CONTINUE background early.
		gachaResultBGImageCanvas.SetActive(true);
		
		// FX holders are reset and the right chest is picked before the reply arrives, so the
		// scene is ready when the result animates.
		if(gachaType == GachaType.Crew){
			SetupCrewResultFX();	
		}else{
			SetupItemResultFX();
		}
		
		// On success the raw response string goes to OpenGachaResult. On failure the result panel
		// is hidden, which restores the buy panel, and the error goes to BgServer.ErrorResponse.
		// No currency is deducted on that path.
		BgServer.CreatePost( sz, form).Subscribe(x => OpenGachaResult(x), 
						ex => { HideGachaPanel(); BgServer.ErrorResponse(ex, string.Empty, true); });
	}

	/// <summary>
	/// Builds a response string by hand and passes it to OpenGachaResult, running the result flow
	/// without a server call.
	/// </summary>
	void TestServerDelayOpenGacha ()
	{
		// make a fake server response, a random rarity of a regular item
		//
		var rarity = UnityEngine.Random.Range(1,3);
		
		if (UnityEngine.Random.Range(0,1) == 0) {
			gachaType = GachaType.Item;
			OpenGachaResult( "{\"Id\":" + UnityEngine.Random.Range(0, 999999) + ",\"UserId\":778933,\"ShipId\":0,\"ItemId\":141,\"ItemType\":1,\"ItemRarity\":"  + rarity + ",\"ItemOrder\":0,\"Xp\":0,\"Level\":1,\"Status\":1}" );
		}
		else	// random crew result (item type id == 5)
		{
			gachaType = GachaType.Crew;
			OpenGachaResult( "{\"Id\":" + UnityEngine.Random.Range(0, 999999) + ",\"UserId\":778933,\"ShipId\":0,\"ItemId\":100,\"ItemType\":5,\"ItemRarity\":"  + rarity +",\"ItemOrder\":0,\"Xp\":0,\"Level\":1,\"Status\":1}");
		}
	}
	
	/// <summary>
	/// BgServer.HasError returns null for an error response; the panel is then closed and nothing
	/// is deducted. Otherwise the returned entry is added to the player's inventory under its own
	/// id. The costs from OpenGachaConfirmed and any used gacha items are then taken off the local
	/// state.
	/// </summary>
	void OpenGachaResult( string result )
	{
		buyPanel.SetActive(false);
		MessageControllerNew.Hide();

		JSONNode response = BgServer.HasError(result);
		if (response == null) {
			HideGachaPanel();
			return;
		}
		
		PlayerInventory inv = new PlayerInventory(); 
		inv.initInventory(response);
				
		GameState.me.inventory.Add(inv.id, inv);
		
		UpdateGachaQtyDisplay();
		MainMenuController.current.ShowGachaResult();

		// deduct unobtainium and credits used
		//
		GameState.me.unobtanium -= unobtainiumCost;
		GameState.me.credits -= creditsCost;
		ResourcesPanel.current.UpdatePremiumCurrencyDisplay( GameState.me.unobtanium);
		ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		
		if (deductItemFlag)
		{
			GameState.me.RemoveItemByItemId((int) gachaID, quantity);
			UpdateGachaQtyDisplay();
			
			MainMenuController.current.UpdateGachaAmountDisplay();
		}
				
				
		// Item type 5 is a crew result. Crew FX are set up again here, because the result type
		// decides the view, not the gachaType chosen before the request. A loading message covers
		// the avatar texture load.
		if (inv.itemType == 5){
			SetupCrewResultFX();
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);
			StartCoroutine(ShowCrewGachaPanel(inv));
		} else {
			StartCoroutine(ShowItemGachaPanel(inv));
		}
				
		// Only the premium ids, already turned positive, advance an achievement: elite crew counts
		// toward 3 and rare crates toward 2, the same ids UpdateAchievementProgressText reads.
		switch(gachaID)
		{
		case GachaID.Crew_Elite:
			IncreaseAchievementProgress(3);
			break;
		
		case GachaID.Item_Rare_Crate:
			IncreaseAchievementProgress(2);
			break;
		}

		UpdateAchievementProgressText();
	}

	/// <summary>
	/// Hides the three stat rows and the skill panel and clears their text, so nothing from an
	/// earlier result carries over.
	/// </summary>
	private void ResetGachaItemDetails()
	{
		stat1Panel.SetActive(false);
		stat2Panel.SetActive(false);
		stat3Panel.SetActive(false);
		panelSkill.gameObject.SetActive(false);
		stat1NameText.text = string.Empty;
		stat1ValueText.text = string.Empty;
		stat2NameText.text = string.Empty;
		stat2ValueText.text = string.Empty;
		stat3NameText.text = string.Empty;
		stat3ValueText.text = string.Empty;		
	}
	
	/// <summary>
	/// Fills up to three stat rows from the crew's non-empty, non-"0" stats, in order. For example,
	/// stats A="0", B="12", C="", D="5", E="3", F="7" fill rows with B, D and E; F is skipped
	/// because the counter has passed 3.
	/// </summary>
	IEnumerator ShowCrewGachaPanel( PlayerInventory p)
	{
		ShowCrewFXModel(p);
		
		gachaResultPanel.SetActive(true);
		gachaResultBGImageCanvas.SetActive(true);
	
		ResetGachaItemDetails();

		var details = p.GetStats(0,0,true);
		var statCounter = 1;
		foreach(var entry in details)
		{
			if(entry.Value == string.Empty || entry.Value == "0" || statCounter > 3){ continue; }
			switch(statCounter)
			{
			case 1:
				stat1Panel.SetActive(true);
				stat1NameText.text = Utils.translatedItemStatName(entry.Key);
				stat1ValueText.text = entry.Value.ToString();
				break;
				
			case 2:
				stat2Panel.SetActive(true);
				stat2NameText.text = Utils.translatedItemStatName(entry.Key);
				stat2ValueText.text = entry.Value.ToString();
				break;
				
			case 3:
				stat3Panel.SetActive(true);
				stat3NameText.text = Utils.translatedItemStatName(entry.Key);
				stat3ValueText.text = entry.Value.ToString();
				break;
			}
			
			++statCounter;
		}
		
		var c = p.item as Crew;
		gachaResultNameLabel.text = c.translatedName();
		var skills = c.skills;
		
		// The avatar is kept disabled and black while its texture loads from the asset bundle, and
		// is enabled only once the panel is filled.
		crewGachaAvatarSpriteHolder.gameObject.SetActive(true);
		crewGachaAvatarSpriteHolder.texture = null;
		crewGachaAvatarSpriteHolder.color = UnityEngine.Color.black;
		crewGachaAvatarSpriteHolder.enabled = false;
		
		yield return StartCoroutine(Utils.SetTextureAssetBundle(c.iconNameFull, crewGachaAvatarSpriteHolder, Utils.TextureType.Crew, false, false));
		gachaResultItemDetailsPanel.SetActive(true);
		gachaItemResultTextureSpriteHolder.SetActive(false);
		
		MessageControllerNew.Hide();
		
		// Each skill writes to the same two labels, so after the loop they hold the last skill's
		// name and description.
		if(skills.Count > 0) {
			panelSkill.gameObject.SetActive(true);
			for(var i = 0; i < skills.Count; i++)
			{
				var skill = skills[i];
				labelSkillName.text = skill.translatedName();
				labelSkillDesc.text = skill.translatedDescription();
			}
		}else {
			panelSkill.gameObject.SetActive(false);
		}
		gachaResultDescriptionLabel.text = p.item.translatedDescription(); 
		
		
		// Nine star slots: slots below the rarity are shown and the rest hidden, so rarity 3 shows
		// slots 0 to 2. Every shown star gets the one sprite that Rarity.GetRaritySprite picks for
		// the whole rarity.
		for(int i = 0; i < 9; ++i)
		{
			Image gachaStar = gachaRaritySprites[i];
			if (i < p.rarity) {
				gachaStar.gameObject.SetActive(true);
				
				switch (Rarity.GetRaritySprite(p.rarity)) {
				case "bronze_star": gachaStar.sprite = rarityBronzeStar; break;
				case "silver_star": gachaStar.sprite = raritySilverStar; break;
				case "gold_star": 	gachaStar.sprite = rarityGoldStar;   break;
				}
			} else {
				gachaStar.gameObject.SetActive(false);
			}
		}
		
		crewGachaAvatarSpriteHolder.enabled = true;
			
		// Setting TeleportIn plays the avatar's entrance; HideGachaPanel clears it so the next
		// crew result can play it again.
		crewGachaAvatarSpriteHolder.GetComponent<Animator>().SetBool("TeleportIn", true);
		gachaResultPanel.SetActive(true);
		
		yield return null;
	}
	
	
	/// <summary>
	/// Shows the crew base FX, hides the chest, and destroys any rarity FX left from an earlier
	/// crew result, so they don't stack up in the holder.
	/// </summary>
	void SetupCrewResultFX()
	{
		crewGachaBaseFXModelHolder.SetActive(true);
		itemGachaChestModelHolder.SetActive(false);
		
		if (crewGachaSpecialFXModelHolder.transform.childCount > 0) {
			foreach(Transform child in crewGachaSpecialFXModelHolder.transform) {
				if (child.gameObject != crewGachaSpecialFXModelHolder) {
					Destroy(child.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Loads a rarity FX prefab from Resources under the special holder. Rarity 1 and 2, or any
	/// value outside 1 to 9, adds nothing; 3 gets the line burst, 4 lightning, and 5 to 9 the sun
	/// burst.
	/// </summary>
	void ShowCrewFXModel( PlayerInventory p )
	{
		string basePath = "FX/gacha/crew_gacha_fx/";
		string fxModel = string.Empty;
		
		// based on rarity, add prefab model and and animate it
		switch (p.rarity) {
		case 1: 
		case 2: break; // nothing special for lower rarities
		
		case 3: fxModel = basePath + "fx_line_burst_vertical"; break;
		case 4: fxModel = basePath + "fx_lightning_burst_vertical"; break;
			
		case 5: case 6: case 7: case 8: case 9: fxModel = basePath + "fx_sun_burst_vertical"; break;

		}
		
		// something special, get some special fx going
		//
		if (fxModel != string.Empty) {
			GameObject fx = Instantiate(Resources.Load(fxModel)) as GameObject;
			fx.transform.SetParent(crewGachaSpecialFXModelHolder.transform, false);
		}		
		
	}
	
	/// <summary>
	/// Shows the chest holder, clears earlier item FX, and shows only the chest for this id: the
	/// rare model for Item_Rare_Crate, the standard model for any other item id. Each model is
	/// null-checked.
	/// </summary>
	void SetupItemResultFX()
	{
				itemGachaChestModelHolder.SetActive(true);
				crewGachaBaseFXModelHolder.SetActive(false);
				
				if (itemGachaBaseFXModelHolder.transform.childCount > 0) {
					foreach(Transform child in itemGachaBaseFXModelHolder.transform) {
						if (child.gameObject != itemGachaBaseFXModelHolder) {
							Destroy(child.gameObject);
						}
					}
				}
				
				// crate or GFN model
				// set chest show/hide
				if (gachaID == GachaID.Item_Rare_Crate) {
					itemGachaFXModelSelected = itemGachaFXModelRare;
					if (itemGachaFXModelStandard != null)
					itemGachaFXModelStandard.SetActive(false);
				} else {
					itemGachaFXModelSelected = itemGachaFXModelStandard;
					if (itemGachaFXModelRare != null)
					itemGachaFXModelRare.SetActive(false);
				}	
				
				if (itemGachaFXModelSelected != null) {
					itemGachaFXModelSelected.SetActive(true);
					// Resets the "open" clip to time 0 with negative speed, so the chest is not
					// shown opening before the result arrives; ShowItemFXModel later replays it
					// forward at speed 1.
					Animation itemGachaFXModelSelectedAnim = itemGachaFXModelSelected.transform.GetComponent<Animation>();
					if (itemGachaFXModelSelectedAnim != null) {
						itemGachaFXModelSelectedAnim.Play("open");
						itemGachaFXModelSelectedAnim["open"].speed = -1;
						itemGachaFXModelSelectedAnim["open"].time = 0;
					}
				}
	}
	
	/// <summary>
	/// Enables the particle holder, plays the chest sound, and adds a rarity prefab: nothing for
	/// rarity 1, a default effect for 2, then line, lightning, and sun bursts for 3, 4 and 5 to 9.
	/// It reads the chest model SetupItemResultFX picked, and plays its "open" clip with StopAll,
	/// with no null check on the model or its Animation.
	/// </summary>
	void ShowItemFXModel( PlayerInventory p )
	{
		ShowItemFXParticleSystem();
		
		AudioManager.current.play_sfx("UI/sfx_ui_chest_get", false);
		
		string basePath = "FX/gacha/item_gacha_fx/";
		string fxModel = string.Empty;
		
		// based on rarity, add prefab model and and animate it
		switch (p.rarity) {
		case 1: break; // nothing special for lower rarities
		
		case 2: fxModel = basePath + "fx_item_gacha_default"; break;
		case 3: fxModel = basePath + "fx_line_burst"; break;
		case 4: fxModel = basePath + "fx_lightning_burst"; break;
		
		case 5: case 6: case 7: case 8: case 9: fxModel = basePath + "fx_sun_burst"; break;
		
		}
		
		// something special, get some special fx going
		//
		if (fxModel != string.Empty) {
			var fx = Instantiate(Resources.Load(fxModel)) as GameObject;
			fx.transform.SetParent(itemGachaBaseFXModelHolder.transform, false);
		}
			
		//  animate the gacha panel / case "open" clip without transition
		Animation itemGachaFXModelSelectedAnim = itemGachaFXModelSelected.transform.GetComponent<Animation>();
		itemGachaFXModelSelectedAnim.Play("open", PlayMode.StopAll);
		itemGachaFXModelSelectedAnim["open"].time = 0.0f;
		itemGachaFXModelSelectedAnim["open"].speed = 1;
	}
		
	void ShowItemFXParticleSystem()
	{
		itemGachaBaseFXModelHolder.SetActive(true);
	}
	
	void HideItemFXParticleSystem()
	{
		itemGachaBaseFXModelHolder.SetActive(false);
	}
	
	/// <summary>
	/// Same three-row stat fill as the crew panel, but "+0", "0%" and "0 %" also count as empty. It
	/// shows the item texture holder and hides the crew avatar, then sets the same nine-slot star
	/// display.
	/// </summary>
	public void SetItemGachaDetails( PlayerInventory p )
	{
		ResetGachaItemDetails();
		gachaResultNameLabel.text = p.item.translatedName();
		gachaResultDescriptionLabel.text = p.item.translatedDescription();

		var details = p.GetStats(0,0,true);
		var statCounter = 1;
		foreach(var entry in details)
		{
			if(entry.Value == string.Empty || entry.Value == "0" || entry.Value == "+0" || entry.Value == "0%" || entry.Value == "0 %" || statCounter > 3){ continue; }
			switch(statCounter)
			{
			case 1:
				stat1Panel.SetActive(true);
				stat1NameText.text = Utils.translatedItemStatName(entry.Key);
				stat1ValueText.text = entry.Value.ToString();
				break;
				
			case 2:
				stat2Panel.SetActive(true);
				stat2NameText.text = Utils.translatedItemStatName(entry.Key);
				stat2ValueText.text = entry.Value.ToString();
				break;
				
			case 3:
				stat3Panel.SetActive(true);
				stat3NameText.text = Utils.translatedItemStatName(entry.Key);
				stat3ValueText.text = entry.Value.ToString();
				break;
			}
			
			++statCounter;
		}
		gachaResultItemDetailsPanel.SetActive(true);
		gachaResultBGImageCanvas.SetActive(true);
		gachaItemResultTextureSpriteHolder.SetActive(true);
		
		crewGachaAvatarSpriteHolder.gameObject.SetActive(false);
		
		for(int i = 0; i < 9; ++i)
		{
			Image gachaStar = gachaRaritySprites[i];
			if (i < p.rarity) {
				gachaStar.gameObject.SetActive(true);
				
				switch (Rarity.GetRaritySprite(p.rarity)) {
				case "bronze_star": gachaStar.sprite = rarityBronzeStar; break;
				case "silver_star": gachaStar.sprite = raritySilverStar; break;
				case "gold_star": 	gachaStar.sprite = rarityGoldStar;   break;
				}
			} else {
				gachaStar.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Details and FX are set first, so the panel animates while the icon texture loads. The loaded
	/// texture is then turned into a Sprite pivoted at its lower-left corner at one pixel per unit,
	/// for the Image component.
	/// </summary>
	public IEnumerator ShowItemGachaPanel(PlayerInventory p )
	{
		gachaResultPanel.SetActive(true);
		string iconName = p.item.iconName;
		
		SetItemGachaDetails(p);
		ShowItemFXModel(p);
		
		yield return StartCoroutine(Utils.SetTextureAssetBundle(iconName, gachaItemResultTextureSprite, Utils.TextureType.Equipment, true, false));
		var tex = gachaItemResultTextureSprite.texture as Texture2D;
		var rec = new Rect(0,0,tex.width, tex.height);
		gachaItemResultImage.sprite = Sprite.Create(tex, rec, new Vector2(0,0),1);
		
		
		yield return null;
	}
	
	/// <summary>
	/// Works in two taps. If any intro animation has not finished one pass (normalizedTime below
	/// 1), the tap jumps all four animators to the end of their intro clips. Once the details,
	/// bottom panel and the crew or item animator have all finished, the next tap plays the cancel
	/// sound and closes the result view.
	/// </summary>
	public void GachaResultsContinue()
	{
		 
		// it should be a state machine, with each state dealing with their respective start animations
		// but its getting too late and i cant be bothered to flesh this out more, so its just what i need it to do
		
		AnimatorStateInfo aniState_GachaResultItemDetails = gachaResultItemDetailsAnimator.GetCurrentAnimatorStateInfo(0);
		
		// is (detail) still playing animation?
		//
		if (aniState_GachaResultItemDetails.normalizedTime >= 1) {
			
			AnimatorStateInfo aniState_GachaResultBottomPanel = gachaResultBottomPanelAnimator.GetCurrentAnimatorStateInfo(0);
			
			// is (bottom) still playing animation?
			//
			if (aniState_GachaResultBottomPanel.normalizedTime >= 1) {
				
				bool stillPlaying = false;
				
				if (gachaType == GachaType.Crew) {
					AnimatorStateInfo aniState_GachaResultCrewPanel = gachaResultCrewAnimator.GetCurrentAnimatorStateInfo(0);
					
					// is (avatar image) still playing animation?
					//
					stillPlaying = aniState_GachaResultCrewPanel.normalizedTime < 1;
					
				} else if (gachaType == GachaType.Item) {
					AnimatorStateInfo aniState_GachaResultItemHolder = gachaResultItemAnimator.GetCurrentAnimatorStateInfo(0);
					
					// is (image holder icon) still playing animation?
					//
					stillPlaying = aniState_GachaResultItemHolder.normalizedTime < 1;
				}
				
				if (!stillPlaying) {
					AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);
					
					HideGachaPanel();
					return; 
				}
				
			} // if (gachaResultBottomPanelAnimator)
			
		}  // if (gachaResultItemDetailsAnimator)
		
		// skip to the end of the intro animations
		gachaResultItemDetailsAnimator.Play("DetailsPanelSlideInAnimation", 0, 1);
		gachaResultBottomPanelAnimator.Play("BottomPanelSlideInAnimation", 0, 1);
		gachaResultCrewAnimator.Play("CrewGachaInAnimation", 0, 1);
		gachaResultItemAnimator.Play("ItemHolderAppearAnimation", 0, 1);
	}
	
	/// <summary>
	/// Closes the result view and also asks the main menu to close the gacha sub-menu.
	/// </summary>
	public void HideMainPanel()
	{
		HideGachaPanel();
		MainMenuController.current.CloseSubMenu(true);
	}

	/// <summary>
	/// Used both to close the result view and when a request fails. It turns off every result and
	/// FX view and brings back the buy panel, so the player can pull again.
	/// </summary>
	public void HideGachaPanel()
	{

		gachaResultPanel.SetActive(false);
		crewGachaBaseFXModelHolder.SetActive(false);
		itemGachaChestModelHolder.SetActive(false);
		gachaResultBGImageCanvas.SetActive(false);
		
		HideItemFXParticleSystem();
		
		if (gachaType == GachaType.Crew) {
			if (crewGachaAvatarSpriteHolder) {
				crewGachaAvatarSpriteHolder.GetComponent<Animator>().SetBool("TeleportIn", false);
				crewGachaAvatarSpriteHolder.gameObject.SetActive(false);
			}
		} else {
			
			HideItemFXParticleSystem();
		}
		
		buyPanel.SetActive(true);
		MainMenuController.current.HideGachaResult();
		
			
	}
	/// <summary>
	/// Writes the static button and header text. Any exception, such as an unassigned Text field,
	/// is logged as a warning instead of thrown, and the assignments after the failing one are
	/// skipped.
	/// </summary>
	public void UpdateUITranslations()
	{
		try
		{
			txtTitle.text = LocalizationPackage.Language.Get("SHOPS","General");
			txtCrewReserve.text = LocalizationPackage.Language.Get("CREW_RESERVES","General");
			txtStorage.text = LocalizationPackage.Language.Get("STORAGE","General");
			txtBack.text = LocalizationPackage.Language.Get("BACK","General");
			txtCrewHirePremiumButton.text = LocalizationPackage.Language.Get("HIRE","General");
			txtCrewUsePremiumButton.text = LocalizationPackage.Language.Get("USE","General");
			txtCrewUseNormalButton.text = LocalizationPackage.Language.Get("USE","General");
			txtPartBuyPremiumButton.text = LocalizationPackage.Language.Get("BUY","General");
			txtPartUsePremiumButton.text = LocalizationPackage.Language.Get("USE","General");
			txtPartUseNormalButton.text = LocalizationPackage.Language.Get("USE","General");
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
	
	}
}
