/*
 * Runs the in-app store panel and the purchase flow on top of Unity IAP. Init builds two static
 * catalogs, the currency packs and the once-only promotion packs, registers every id with the
 * store and starts initialization; OnInitialized stores the store handles and redraws the panel
 * through Show. A purchase goes from BuyConsumable to the store, then to ProcessPurchase, which
 * keeps the transaction pending and forwards its receipt through ProcessTransaction and
 * CallServerPurchase to the game server. When the server replies with success or reports the
 * transaction already exists, ProcessPurchaseRes confirms the pending product; on success it also
 * credits currency, packages, inventory and achievements to GameState.me and refreshes the labels.
 * The store handles, catalogs and start/done callbacks are static and shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPManagerInstance : MonoBehaviour, IStoreListener
{
	
	/// <summary>
	/// Set by Init and invoked by ProcessPurchase before the receipt goes to the server, so it
	/// stays null until Init has run.
	/// </summary>
	private static OnPurchaseStart onPurchaseStartFunc;
	public delegate void OnPurchaseStart();
	
	/// <summary>
	/// Set by Init and replaced in ProcessPurchaseRes with the callback passed down the purchase
	/// chain; BuyConsumable and ProcessPurchaseRes invoke it when a purchase ends without credit.
	/// </summary>
	private static OnPurchaseDone onPurchaseDoneFunc;
	public delegate void OnPurchaseDone();
	
	/// <summary>
	/// Both store handles are static and set only in OnInitialized; IsInitialized is true once both
	/// are non-null, and every store call reads them.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	// Product identifiers for all products capable of being purchased.
	// Google Play will recognize them as "products".
	public const string PACK_Unob_150 = "com.syderex.battlegalaxy.unobtainium.150";
	public const string PACK_Unob_250 = "com.syderex.battlegalaxy.unobtainium.250";
	public const string PACK_Unob_500 = "com.syderex.battlegalaxy.unobtainium.500";
	public const string PACK_Unob_1000 = "com.syderex.battlegalaxy.unobtainium.1000";
	public const string PACK_Unob_2500 = "com.syderex.battlegalaxy.unobtainium.2500";
	public const string PACK_Unob_5000 = "com.syderex.battlegalaxy.unobtainium.5000";
	public const string PACK_STARTER = "com.calbevia.starbattleships.pack.starter";
	public const string PACK_VETERAN = "com.calbevia.starbattleships.pack.veteran";
	public const string PACK_ADMIRAL = "com.calbevia.starbattleships.pack.admiral";

	private string KEY_PURCHASE_RECEIPT = "purchaseReceipt";

	/// <summary>
	/// Keyed by store product id and rebuilt by each Init run; UpdatePackageDisplay walks it to
	/// fill the currency buttons, and GetLocalizedPrice falls back to each item's cost text.
	/// </summary>
	public static Dictionary<string, PackageItem> PACKAGES;
	/// <summary>
	/// The three once-only packs, shown through the promotion panels rather than the buttons array.
	/// </summary>
	public static Dictionary<string, PackageItem> PROMOTION_PACKAGES;

	public GameObject thisCanvas;
	public GameObject loadingAnimation; //loading anim
	
	public Text unobtainiumText;
	
	public PurchasePackPanel[] buttons;
	public Animator animator;
	
	public GameObject sidePromotionPanel;
	public GameObject promotionPanel;

	/// <summary>
	/// Product that ConsumeCurrentPurchasingProduct confirms; CallServerPurchase sets it when a
	/// server reply arrives and Init clears it.
	/// </summary>
	private Product currentPurchasingProduct;
	
	public Text sidePromoPanelStarterPackCostText;
	public Text sidePromoPanelVeteranPackCostText;
	public Text sidePromoPanelAdmiralPackCostText;
	
	public PromotionPack starterPackPanel;
	public PromotionPack veteranPackPanel;
	public PromotionPack admiralPackPanel;

	public bool initDone;
	public bool initInProgress;

	private static IAPManagerInstance _instance = null;
	
	private string m_LastTransationID;
	private string m_LastReceipt;
	private bool m_PurchaseInProgress;

	public Text txtTitle;
	public Text txtNews;
	public Text txtDescription;
	public Text txtPaymentIssues;
	
	/// <summary>
	/// Looks up a scene instance on first access when Awake has not already claimed the slot, and
	/// keeps that object across scene loads.
	/// </summary>
	public static IAPManagerInstance Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<IAPManagerInstance>();
				if (_instance != null) {
					DontDestroyOnLoad(_instance.gameObject);
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// The first instance to wake claims the singleton; later instances stay in the scene but are
	/// not stored.
	/// </summary>
	private void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(this);
		}
	}

	/// <summary>
	/// Guarded so repeated Show calls build the catalog and start UnityPurchasing only once.
	/// initDone is set right after Initialize is requested; OnInitializeFailed clears it, so the
	/// next Show tries again.
	/// </summary>
	public void Init() {
		if (initDone || initInProgress) {
			return;
		}

		initInProgress = true;
		
		onPurchaseStartFunc = new OnPurchaseStart(onPurchaseStart);
		onPurchaseDoneFunc = new OnPurchaseDone(onPurchaseDone);
		
		// Prices here are fallback text; GetLocalizedPrice replaces them with the store's
		// localized price once initialized. packageValue and packageBonus mirror the title and
		// additional text, e.g. 250 and 50 for pack250, while pack150 sets no additional or bonus
		// text.
		PackageItem pack150 = new PackageItem();
		pack150.id = PACK_Unob_150;
		pack150.title = "150 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack150.cost = "US$ 2.99";
		pack150.packageValue = 150;
		pack150.packageBonus = 0;

		PackageItem pack250 = new PackageItem();
		pack250.id = PACK_Unob_250;
		pack250.title = "250 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack250.cost = "US$ 4.99";
		pack250.additional = "+50 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		// The localized X_%_MORE template is filled with the percent as its only argument.
		pack250.bonus = string.Format(LocalizationPackage.Language.Get("X_%_MORE", "General"), "20");
		pack250.packageValue = 250;
		pack250.packageBonus = 50;

		PackageItem pack500 = new PackageItem();
		pack500.id = PACK_Unob_500;
		pack500.title = "500 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack500.cost = "US$ 9.99";
		pack500.additional = "+150 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack500.bonus = string.Format(LocalizationPackage.Language.Get("X_%_MORE", "General"), "30");
		pack500.packageValue = 500;
		pack500.packageBonus = 150;

		PackageItem pack1000 = new PackageItem();
		pack1000.id = PACK_Unob_1000;
		pack1000.title = "1,000 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack1000.cost = "US$ 19.99";
		pack1000.additional = "+350 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack1000.bonus = string.Format(LocalizationPackage.Language.Get("X_%_MORE", "General"), "35");
		pack1000.packageValue = 1000;
		pack1000.packageBonus = 350;

		PackageItem pack2500 = new PackageItem();
		pack2500.id = PACK_Unob_2500;
		pack2500.title = "2,500 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack2500.cost = "US$ 49.99";
		pack2500.additional = "+1,000 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack2500.bonus = string.Format(LocalizationPackage.Language.Get("X_%_MORE", "General"), "40");
		pack2500.packageValue = 2500;
		pack2500.packageBonus = 1000;

		PackageItem pack5000 = new PackageItem();
		pack5000.id = PACK_Unob_5000;
		pack5000.title = "5,000 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack5000.cost = "US$ 99.99";
		pack5000.additional = "+2,500 " + LocalizationPackage.Language.Get("UNOBTAINIUM", "General");
		pack5000.bonus = string.Format(LocalizationPackage.Language.Get("X_%_MORE", "General"), "50");
		pack5000.packageValue = 5000;
		pack5000.packageBonus = 2500;
		
		// Buttons are filled in this dictionary's enumeration order, pairing buttons[0] with the
		// first pack enumerated.
		PACKAGES = new Dictionary<string, PackageItem>();
		PACKAGES.Add(pack150.id, pack150);
		PACKAGES.Add(pack250.id, pack250);
		PACKAGES.Add(pack500.id, pack500);
		PACKAGES.Add(pack1000.id, pack1000);
		PACKAGES.Add(pack2500.id, pack2500);
		PACKAGES.Add(pack5000.id, pack5000);

		PackageItem packStarter = new PackageItem();
		packStarter.id = PACK_STARTER;
		packStarter.title = "Starter Pack";
		packStarter.cost = "US$4.99";
		packStarter.additional = string.Empty;
		packStarter.bonus = string.Empty;
		packStarter.packageValue = 0;
		packStarter.packageBonus = 0;

		PackageItem packVeteran = new PackageItem();
		packVeteran.id = PACK_VETERAN;
		packVeteran.title = "Veteran Pack";
		packVeteran.cost = "US$19.99";
		packVeteran.additional = string.Empty;
		packVeteran.bonus = string.Empty;
		packVeteran.packageValue = 0;
		packVeteran.packageBonus = 0;

		PackageItem packAdmiral = new PackageItem();
		packAdmiral.id = PACK_ADMIRAL;
		packAdmiral.title = "Admiral Pack";
		packAdmiral.cost = "US$49.99";
		packAdmiral.additional = string.Empty;
		packAdmiral.bonus = string.Empty;
		packAdmiral.packageValue = 0;
		packAdmiral.packageBonus = 0;

		PROMOTION_PACKAGES = new Dictionary<string, PackageItem>();
		PROMOTION_PACKAGES.Add(packStarter.id, packStarter);
		PROMOTION_PACKAGES.Add(packVeteran.id, packVeteran);
		PROMOTION_PACKAGES.Add(packAdmiral.id, packAdmiral);
		
		// Ties each promotion panel to its product id, which PromotionPack.PurchaseClick passes on
		// when clicked.
		starterPackPanel.packageId = PACK_STARTER;
		veteranPackPanel.packageId = PACK_VETERAN;
		admiralPackPanel.packageId = PACK_ADMIRAL;
		
		// Every product, the once-only packs included, is registered as consumable; the once-only
		// limit is kept on the client through isLimited and achievements 5 to 7.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (KeyValuePair<string, PackageItem> s in PACKAGES)
		{
			builder.AddProduct(s.Key, UnityEngine.Purchasing.ProductType.Consumable);
		}
		foreach (KeyValuePair<string, PackageItem> s in PROMOTION_PACKAGES)
		{
			builder.AddProduct(s.Key, UnityEngine.Purchasing.ProductType.Consumable);
		}

		// Initialization finishes asynchronously in OnInitialized or OnInitializeFailed, so the
		// store may still be unready when Init returns.
		UnityPurchasing.Initialize(this, builder);

		currentPurchasingProduct = null;
		
		initDone = true;
		initInProgress = false;
	}

	/// <summary>
	/// Ids waiting in ConfirmPendingPurchaseAfterDelay; each is added before the wait and removed
	/// after confirming.
	/// </summary>
	private HashSet<string> m_PendingProducts = new HashSet<string>();

	/// <summary>
	/// Until the store is ready this shows a closable loading message and returns; OnInitialized
	/// calls Show again after a successful initialization, which hides that message and draws the
	/// panel.
	/// </summary>
	public void Show() {
		Init();
		if (!IsInitialized()) {
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...",
				MessageControllerNew.Type.Close, null, null);
			return;
		}

		MessageControllerNew.Hide();
		
		UpdateUnobtainiumDisplay();
		UpdatePackageDisplay();
		
		// The side promotion panel follows the global PROMOTION_ACTIVE flag, while the full
		// promotion panel always starts closed.
		sidePromotionPanel.SetActive(Constants.PROMOTION_ACTIVE);
		promotionPanel.SetActive(false);
		
		loadingAnimation.SetActive(false);
		
		animator.Play("PurchasePanelAnimateIn");

		UpdateUITranslations();
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back", false);
		IAPManager.Hide();
	}

	public void UpdateUnobtainiumDisplay() {
		// The n0 format groups thousands with no decimals, e.g. 12345 shows as 12,345 under an
		// English culture.
		unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
	}

	private void Update() {
		// Escape closes the panel only while its canvas is active in the hierarchy, so the key
		// does nothing while the store is hidden.
		if (Input.GetKeyUp(KeyCode.Escape)  && thisCanvas.activeInHierarchy) {
			HideButtonClick();
		}
	}

	public void ShowPromotionPanel() {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		promotionPanel.SetActive(true);
	}

	public void HidePromotionPanel() {
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back", false);
		promotionPanel.SetActive(false);
	}

	/// <summary>
	/// These three setters mark a pack as bought in both its side label and its PromotionPack;
	/// isLimited makes PurchaseClick refuse further buys. ProcessAchievementResult and
	/// SetPromotionalPacks call them for achievements 5, 6 and 7.
	/// </summary>
	public void SetStarterPackPurchased() {
		sidePromoPanelStarterPackCostText.text = "Purchased";
		starterPackPanel.costText.text = "Purchased";
		starterPackPanel.isLimited = true;
	}

	public void SetVeteranPackPurchased() {
		sidePromoPanelVeteranPackCostText.text = "Purchased";
		veteranPackPanel.costText.text = "Purchased";
		veteranPackPanel.isLimited = true;
	}

	public void SetAdmiralPackPurchased() {
		sidePromoPanelAdmiralPackCostText.text = "Purchased";
		admiralPackPanel.costText.text = "Purchased";
		admiralPackPanel.isLimited = true;
	}
	
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
	    // show is computed before the handles are stored, so it is true when the store was not yet
	    // initialized and Show then replaces the loading message.
	    bool show = false;
	    if (!IsInitialized())
	    {
		    show = true;
	    }
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        Debug.Log("IAP Init Completed"+IsInitialized());
	    if (show) {
		    Show();
	    }
    }

	private void onPurchaseStart() {
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...",
			MessageControllerNew.Type.AutoClose, null, null);
	}
	
	private void onPurchaseDone() {
	}

    /// <summary>
    /// Only a product the store knows and lists as available starts a purchase, whose result
    /// arrives later in ProcessPurchase or OnPurchaseFailed; every other path runs the done
    /// callback at once.
    /// </summary>
    public void BuyConsumable(string productId)
    {
	    // If Purchasing has been initialized ...
	    if (IsInitialized())
	    {
		    // ... look up the Product reference with the general product identifier and the Purchasing 
		    // system's products collection.
		    Product product = m_StoreController.products.WithID(productId);

		    // If the product exists, and its purchasing system is available to make purchases: note the 
		    // attempt, then asynchronously attempt the purchase.
		    if (product != null && product.availableToPurchase)
		    {
			    RecordLog(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
			    m_StoreController.InitiatePurchase(product);
		    }
		    else
		    {
			    RecordLog(string.Format("BuyProductID: '{0}' FAIL. Not purchasing product, either is not found or is not available for purchase", productId));
			    onPurchaseDoneFunc();
		    }
	    }
	    else
	    {
		    RecordLog(string.Format("BuyProductID FAIL. Not initialized."));
		    onPurchaseDoneFunc();
	    }
    }

    /// <summary>
    /// Clearing initDone lets the next Init, called from Show, rebuild the catalogs and request
    /// initialization again.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check the error for reason.
        RecordLog(string.Format("OnInitializeFailed InitializationFailureReason:" + error));
        initDone = false;
    }

    /// <summary>
    /// A duplicate transaction is confirmed so the store can close it without any message; any
    /// other reason, a user cancel included, shows the same closable message.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		RecordLog(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		if (failureReason == PurchaseFailureReason.DuplicateTransaction) {
			m_StoreController.ConfirmPendingPurchase(product);
		} else {
			MessageControllerNew.ShowMessage("Purchase failed or cancelled.", MessageControllerNew.Type.Close, null, null);
		}
    }

    /// <summary>
    /// Returns Pending on every path, so Unity IAP keeps the transaction open until
    /// ConfirmPendingPurchase and delivers an unconfirmed one here again on a later initialization.
    /// Without a logged-in player and token nothing is sent and the purchase stays pending.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
	    Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
        Debug.Log("Receipt: " + e.purchasedProduct.receipt);

        m_LastTransationID = e.purchasedProduct.transactionID;
        m_LastReceipt = e.purchasedProduct.receipt;
        m_PurchaseInProgress = false;

        if (GameState.me != null && GameState.token != null) {
			// Shows the auto-closing processing message while the server call is out.
			onPurchaseStartFunc();

			RecordLog(string.Format("ProcessPurchase1: PASS. Product: '{0}'", e.purchasedProduct.receipt));
			string xReceipt = e.purchasedProduct.receipt;
			JSONNode receiptRes = JSON.Parse(xReceipt);
			JSONNode payloadObj = JSON.Parse((string)receiptRes["Payload"]);

			ProcessTransaction(e.purchasedProduct, onPurchaseDoneFunc);
		}

        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Repackages the Unity IAP receipt (Store, Payload, signature) as the JSON the server expects.
    /// The product goes with the request, so the server reply confirms the product it was sent for.
    /// </summary>
    public void ProcessTransaction(Product p, OnPurchaseDone onPurchaseDoneFunc) {
	    JSONClass receiptData = new JSONClass();

        RecordLog(string.Format("ProcessPurchase2: PASS. Product: '{0}'", p.receipt));
        JSONNode receiptRes = JSON.Parse(p.receipt);
        JSONNode payloadObj = JSON.Parse((string)receiptRes["Payload"]);
        // The Unity IAP receipt is a JSON object; its Store field and its Payload string are read
        // here.
        string storeStr = (string)receiptRes["Store"];
        
        receiptData["store"] = storeStr;
        receiptData["transaction_id"] = p.transactionID;
        // A missing signature or Payload field is sent as an empty string rather than left out.
        if (receiptRes["signature"] != null) {
	        receiptData["signature"] = (string)receiptRes["signature"];
        } else {
	        receiptData["signature"] = "";
        }
        if (receiptRes["Payload"] != null) {
	        receiptData["payload"] = (string)receiptRes["Payload"];
        } else {
	        receiptData["payload"] = "";
        }

        receiptData["developerPayload"] = "";

		CallServerPurchase(receiptData, onPurchaseDoneFunc, p);
    }
	
    /// <summary>
    /// The payload string is parsed again as JSON, and its signature and json members go into the
    /// receipt, so the signature set in ProcessTransaction is replaced by the payload's. The form
    /// carries the store, the player token and the serialized receipt.
    /// </summary>
    private void CallServerPurchase(JSONClass receiptData, OnPurchaseDone onPurchaseDoneFunc, Product p)
    {
	    WWWForm form = new WWWForm();

	    string uri = "payment/transactionandroid";
	    form.AddField("store", receiptData["store"].Value);

        JSONNode payload = JSON.Parse(receiptData["payload"].Value);
        receiptData["signature"] = payload["signature"].Value;
        receiptData["json"] = payload["json"].Value;
        string receiptJson = receiptData.ToString();
	    
	    form.AddField("token", GameState.token);
	    form.AddField("receipt", receiptJson);
	    
	    Utils.DebugLogWarning("Receipt sent: " + receiptJson);

		// A failed request is only reported through BgServer.ErrorResponse; the product is not
		// confirmed and stays pending in the store.
		BgServer.CreatePost(uri, form, null, true, null).Subscribe(
			xs => {
				// Another purchase may have come in since; this reply confirms its own product.
				currentPurchasingProduct = p;
				ProcessPurchaseRes(xs, onPurchaseDoneFunc);
			},
			ex => {
				BgServer.ErrorResponse(ex, "Error process purchase", true);
			}
		);
    }

    /// <summary>
    /// Does nothing until a server reply has set the product; otherwise tells the store the pending
    /// purchase is done.
    /// </summary>
    private void ConsumeCurrentPurchasingProduct() {
	    if (currentPurchasingProduct == null) {
		    return;
	    }

	    m_StoreController.ConfirmPendingPurchase(currentPurchasingProduct);
    }
    
    /// <summary>
    /// A reply message containing the sought text counts as already processed: the current product
    /// is confirmed and true is returned, so ProcessPurchaseRes shows no error.
    /// </summary>
    private bool HasDuplicateTransaction(string searchWithinThis) {
	    string sought = "Transaction Exists";
	    int index = searchWithinThis.IndexOf(sought);
	    if (index < 0) {
		    return false;
	    }

	    ConsumeCurrentPurchasingProduct();
	    return true;
    }

    /// <summary>
    /// A null result from BgServer.HasError ends the purchase through the done callback without
    /// crediting or confirming anything. An error reply is either a duplicate, confirmed silently,
    /// or shown as an error; a success reply confirms the product and applies its rewards.
    /// </summary>
    private void ProcessPurchaseRes(string res, OnPurchaseDone onPurchaseDoneFuncParam) {
	    JSONNode resObj = BgServer.HasError(res, false);
        if (resObj == null) {
            onPurchaseDoneFunc();
        }
        else {
	        if (resObj["error"] != null) {
		        string msg = resObj["msg"].Value;
		        
		        if (HasDuplicateTransaction(msg)) {
		        }
		        else {
			        Debug.Log("Show Error: " + msg);
			        MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Error, null, null);
		        }
	        }
	        else {
		        // The callback passed down the chain becomes the static done callback for later
		        // calls.
		        onPurchaseDoneFunc = onPurchaseDoneFuncParam;

		        ConsumeCurrentPurchasingProduct();

		        long orderId = resObj["Id"].AsLong;
                float value = resObj["Value"].AsFloat;
                float bonus = resObj["Bonus"].AsFloat;
                string unit = (string)resObj["Unit"];

                // Both spellings of the unit count. Value and Bonus are summed and truncated to
                // int: Value 250 and Bonus 50 add 300 to unobtanium and 250 to
                // currencyPremiumPurchased, and the message shows the bonus line and a total of
                // 300.
                if (unit == "unobtanium" || unit == "unobtainium") {
	                float totalTopup = value + bonus;
                    GameState.me.unobtanium += (int)totalTopup;
	                GameState.me.currencyPremiumPurchased += (int)value;

	                if (ResourcesPanel.current) {
		                ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
	                }

	                ShopPopupController.UpdateUnobtainiumDisplay();
	                UpdateUnobtainiumDisplay();

	                string message = "You have purchased " + value.ToString("N0") + " Unobtainium";
	                if (bonus > 0) {
		                message += "\n(Bonus +" + bonus.ToString("N0") + ")";
	                }
	                message += "\nOrder #" + orderId + ". Total Unobtainium Gained: " + totalTopup.ToString("N0");
	                MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Close, null, null);
                }
                else {
	                string message = "Purchase successful.";
	                message += "\nOrder #" + orderId + ".";
                	MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Close, null, null);
                }
		        
		        // Each optional part of the reply is applied only when present and non-empty, or
		        // non-zero for AchievementId.
		        if (resObj["PackageList"] != null && resObj["PackageList"].Count > 0) {
			        ProcessPackageResult(resObj["PackageList"]);
		        }
		        
		        if (resObj["InventoryList"] != null && resObj["InventoryList"].Count > 0) {
			        ProcessInventoryResult(resObj["InventoryList"]);
		        }
		        
		        if (resObj["AchievementId"] != null && resObj["AchievementId"].AsInt != 0) {
			        ProcessAchievementResult(resObj["AchievementId"].AsInt);
		        }
	        }
        }
    }

    /// <summary>
    /// Units are matched case-sensitively and an unknown unit is skipped; the resource panel is
    /// redrawn once after all entries.
    /// </summary>
    private static void ProcessPackageResult(JSONNode node) {
	    for (int i = 0; i < node.Count; i++) {
		    string unit = node[i]["Unit"].Value;
		    
		    switch (unit) {
			    case "Credit":
				    GameState.me.credits += node[i]["Value"].AsInt;
				    break;
			    case "Mineral":
				    GameState.me.mineral += node[i]["Value"].AsInt;
				    break;
			    case "Gas":
				    GameState.me.gas += node[i]["Value"].AsInt;
				    break;
			    case "Unobtainium":
				    GameState.me.unobtanium += node[i]["Value"].AsInt;
				    break;
		    }
	    }

	    if (ResourcesPanel.current) {
		    ResourcesPanel.current.UpdateAllDisplay();
	    }
    }
    
    /// <summary>
    /// Each entry becomes a new inventory item keyed by its server Id; Dictionary.Add throws if
    /// that Id is already in the inventory, which stops the loop there.
    /// </summary>
    private static void ProcessInventoryResult(JSONNode node) {
	    for (int i = 0; i < node.Count; i++) {
		    PlayerInventory inv = new PlayerInventory();
		    inv.id = node[i]["Id"].AsLong;
		    inv.itemId = node[i]["ItemId"].AsInt;
		    inv.itemType = node[i]["ItemType"].AsInt;
		    inv.rarity = node[i]["ItemRarity"].AsInt;
		    inv.status = node[i]["Status"].AsInt;
		    inv.xp = node[i]["Xp"].AsInt;
		    inv.level = node[i]["Level"].AsInt;

		    inv.SetItem(inv.itemId, inv.itemType);

		    GameState.me.inventory.Add(inv.id, inv);
	    }

	    if (MainMenuController.current) {
		    MainMenuController.current.UpdateGachaAmountDisplay();
	    }
    }
    
    /// <summary>
    /// Returns early when the negated id is already recorded, so the pack labels and gacha display
    /// change only on the first record. Example: achievementId 6 is stored under -6 and marks the
    /// veteran pack bought; ids other than 5, 6 and 7 are only recorded.
    /// </summary>
    private void ProcessAchievementResult(int achievementId) {
	    PlayerAchievement achievement = new PlayerAchievement();
	    achievement.id = -1 * achievementId; //so that the list won't overlap with server id
	    achievement.achievementId = achievementId;
	    achievement.userId = GameState.me.id;

	    if (GameState.me.achievements.ContainsKey(achievement.id)) {
		    return;
	    }

	    GameState.me.achievements.Add(achievement.id, achievement);
	    
	    switch (achievementId) {
		    case 5: //starter pack
			    SetStarterPackPurchased();
			    break;
		    case 6: //veteran pack
			    SetVeteranPackPurchased();
			    break;
		    case 7: //admiral pack
			    SetAdmiralPackPurchased();
			    break;
	    }

	    if (MainMenuController.current) {
		    MainMenuController.current.UpdateGachaAmountDisplay();
	    }
    }
    
    private void OnMessageDialogueClosed()
    {
        onPurchaseDoneFunc();
    }

    private static bool IsInitialized ()
    {
        return (m_StoreController != null && m_StoreExtensionProvider != null);
    }

    private static void RecordLog (string log)
    {
        Debug.Log(log);
    }

    /// <summary>
    /// buttons must have at least as many entries as PACKAGES. A null button is skipped with its
    /// pack, and the next pack goes on the next button.
    /// </summary>
    private void UpdatePackageDisplay () {
	    int i = 0;
	    foreach (KeyValuePair<string, PackageItem> entry in PACKAGES) {
		    if (buttons[i] == null) {
			    i++;
			    continue;
		    }

		    string localizedPrice = GetLocalizedPrice(entry.Value);
		    
		    buttons[i].baseValueText.text = entry.Value.title;
		    buttons[i].costText.text = localizedPrice;
		    
		    // The bonus line and discount badge appear only when the pack has that text.
		    if (entry.Value.additional != null) {
			    buttons[i].bonusValueText.text = entry.Value.additional;
			    buttons[i].bonusValueText.gameObject.SetActive(true);
		    }
		    else {
			    buttons[i].bonusValueText.gameObject.SetActive(false);
		    }

		    if (entry.Value.bonus != null) {
			    buttons[i].discountText.text = entry.Value.bonus;
			    buttons[i].discountPanel.gameObject.SetActive(true);
		    }
		    else {
			    buttons[i].discountPanel.gameObject.SetActive(false);
		    }
		    
		    buttons[i].packageItem = entry.Value;
		    i++;
	    }

	    // Promotion packs do not use the buttons array; each goes to its side label and
	    // PromotionPack through SetPromotionalPacks.
	    foreach (KeyValuePair<string, PackageItem> entry in PROMOTION_PACKAGES) {
		    SetPromotionalPacks(entry.Value);
	    }
    }

    /// <summary>
    /// A pack whose achievement (5, 6 or 7) is already held shows Purchased and stays limited;
    /// otherwise it shows its price and is unlocked. An id outside the three constants changes
    /// nothing.
    /// </summary>
    private void SetPromotionalPacks(PackageItem pack) {
	    string localizedPrice = GetLocalizedPrice(pack);
	    switch (pack.id) {
		    case PACK_STARTER:
			    if (GameState.me.HasAchievement(5)) {
				    SetStarterPackPurchased();
			    }
			    else {
				    sidePromoPanelStarterPackCostText.text = localizedPrice;
				    starterPackPanel.costText.text = localizedPrice;

				    starterPackPanel.isLimited = false;
			    }

			    break;
		    case PACK_VETERAN:
			    if (GameState.me.HasAchievement(6)) {
				    SetVeteranPackPurchased();
			    }
			    else {
				    sidePromoPanelVeteranPackCostText.text = localizedPrice;
				    veteranPackPanel.costText.text = localizedPrice;

				    veteranPackPanel.isLimited = false;
			    }
			    break;
		    case PACK_ADMIRAL:
			    if (GameState.me.HasAchievement(7)) {
				    SetAdmiralPackPurchased();
			    }
			    else {
				    sidePromoPanelAdmiralPackCostText.text = localizedPrice;
				    admiralPackPanel.costText.text = localizedPrice;
				    
				    admiralPackPanel.isLimited = false;
			    }
			    break;
	    }
    }
    
    /// <summary>
    /// Uses the store's localized price once initialized, else the fixed cost text. A missing,
    /// empty, 0 or $0.01 store price also falls back, e.g. a $0.01 price for the 150 pack yields
    /// US$ 2.99.
    /// </summary>
    private string GetLocalizedPrice (PackageItem pack)
    {
	    if (!IsInitialized())
	    {
		    Debug.Log("GetLocalizedPrice not init yet");
		    return pack.cost;
	    }

	    if (m_StoreController.products != null)
	    {
		    var product = m_StoreController.products.WithID (pack.id);

		    string locPriceStr = product.metadata.localizedPriceString;
		    if (locPriceStr != null && locPriceStr != "$0.01" && locPriceStr != string.Empty && locPriceStr != "0") {
			    return product.metadata.localizedPriceString;
		    }
	    }

	    return pack.cost;
    }

	/// <summary>
	/// Waits five seconds before confirming the product, keeping its id in m_PendingProducts
	/// meanwhile.
	/// </summary>
	private IEnumerator ConfirmPendingPurchaseAfterDelay(Product p) {
		m_PendingProducts.Add(p.definition.id);
		Debug.Log("Delaying confirmation of " + p.definition.id + " for 5 seconds.");
		yield return new WaitForSeconds(5);
		Debug.Log("Confirming purchase of " + p.definition.id);
		m_StoreController.ConfirmPendingPurchase(p);
		m_PendingProducts.Remove(p.definition.id);
	}
	
	/// <summary>
	/// An exception from a lookup or a label stops the remaining assignments and is only logged as
	/// a warning, so Show still completes.
	/// </summary>
	public void UpdateUITranslations() {
		try {
			txtTitle.text = LocalizationPackage.Language.Get("UNOBTAINIUM_EXCHANGE", "General");
			txtNews.text = LocalizationPackage.Language.Get("NEWS", "General");
			txtDescription.text = LocalizationPackage.Language.Get("MAKE_A_PURCHASE_SUPPORT", "General") + ".";
			txtPaymentIssues.text = LocalizationPackage.Language.Get("PAYMENT_ISSUES", "General") + "?";
		}
		catch (Exception e) {
			Debug.LogWarning(e);
		}
	}
}
