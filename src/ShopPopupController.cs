/*
 * Sells fixed packs of credits, explore fuel and bounty contracts for unobtainium through one
 * popup that has a page for each kind. The static Show methods pick a page through the instance
 * that Awake stored in current. PromptPurchasePackage keeps the pack id in pendingPackage and
 * opens a confirm message whose confirm runs PurchasePackage. PurchasePackage posts the id to the
 * server, and PurchaseResult copies the balances from the reply and refreshes whichever resource
 * displays exist.
 */
using System.Collections.Generic;
using LocalizationPackage;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The resource shop popup: packs of credits and explore fuel bought with unobtainium. Each page
/// holds a ShopItemPanel per pack; a tap asks to confirm, then the server makes the purchase.
/// </summary>
public class ShopPopupController : MonoBehaviour
{
	const string BUY_PATH = "shop/buy_package";

	/// <summary>The packs; a member's name is its key in PACKAGES and in the purchase.</summary>
	public enum PACKAGE_IDS
	{
		CREDITS_SMALL,
		CREDITS_LARGE,
		EXPLORE_FUEL_SMALL,
		EXPLORE_FUEL_LARGE,
		BOUNTY_FUEL_SMALL,
		BOUNTY_FUEL_LARGE
	}

	/// <summary>One pack: the amount it gives (bonusAmount percent more), for cost unobtainium.</summary>
	public class Package
	{
		public int amount;
		public int bonusAmount;
		public int cost;
		public string nameTranslationKey;
		public string descriptionTranslationKey;

		public Package(int amount, int bonusAmount, int cost, string nameTranslationKey, string descriptionTranslationKey)
		{
			this.amount = amount;
			this.bonusAmount = bonusAmount;
			this.cost = cost;
			this.nameTranslationKey = nameTranslationKey;
			this.descriptionTranslationKey = descriptionTranslationKey;
		}
	}

	/// <summary>
	/// Keyed by the enum member's name, so PromptPurchasePackage must get exactly such a name; any
	/// other string makes the indexer throw KeyNotFoundException. For example, CREDITS_LARGE gives
	/// 50,000 credits for 200 unobtainium.
	/// </summary>
	public static Dictionary<string, Package> PACKAGES = new Dictionary<string, Package> {
		{ PACKAGE_IDS.CREDITS_SMALL.ToString(), new Package(10000, 0, 50, "CREDITS", "CREDITS_PACK_DESCRIPTION") },
		{ PACKAGE_IDS.CREDITS_LARGE.ToString(), new Package(50000, 20, 200, "CREDITS", "CREDITS_PACK_DESCRIPTION") },
		{ PACKAGE_IDS.EXPLORE_FUEL_SMALL.ToString(), new Package(30, 0, 20, "FUEL", "FUEL_PACK_DESCRIPTION") },
		{ PACKAGE_IDS.EXPLORE_FUEL_LARGE.ToString(), new Package(120, 25, 60, "FUEL", "FUEL_PACK_DESCRIPTION") },
		{ PACKAGE_IDS.BOUNTY_FUEL_SMALL.ToString(), new Package(5, 0, 20, "BOUNTY_CONTRACTS", "BOUNTY_PACK_DESCRIPTION") },
		{ PACKAGE_IDS.BOUNTY_FUEL_LARGE.ToString(), new Package(20, 25, 60, "BOUNTY_CONTRACTS", "BOUNTY_PACK_DESCRIPTION") }
	};

	public static ShopPopupController current;

	public GameObject shopPanel;
	public GameObject creditsPage;
	public GameObject exploreFuelPage;
	public Text unobtainiumText;

	/// <summary>
	/// Holds the id of the pack awaiting confirmation. A second prompt before the first is
	/// confirmed replaces it, so the later pack is the one bought.
	/// </summary>
	string pendingPackage;

	public static bool isActive
	{
		// Also false when the panel itself is active but a parent is hidden, because
		// activeInHierarchy is used.
		get { return current != null && current.shopPanel.activeInHierarchy; }
	}

	void Awake()
	{
		// The static Show and Prompt methods all go through current, so they need this Awake to
		// have run; before it, they fail on a null reference.
		current = this;
		shopPanel.SetActive(false);
	}

	public static void ShowBuyMoreCredits()
	{
		current.Show(current.creditsPage);
	}

	public static void ShowBuyMoreExploreFuel()
	{
		current.Show(current.exploreFuelPage);
	}

	void Show(GameObject page)
	{
		// Only the passed page is shown and the other two are hidden, so all three page fields
		// must be assigned even when just one page is asked for.
		creditsPage.SetActive(page == creditsPage);
		exploreFuelPage.SetActive(page == exploreFuelPage);
		bountyFuelPage.SetActive(page == bountyFuelPage);
		// The {0:n0} format groups thousands, so 50000 shows as 50,000 under a culture that groups
		// with commas.
		unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
		shopPanel.SetActive(true);
	}

	public void CloseButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		shopPanel.SetActive(false);
	}

	public static void PromptPurchasePackage(string packageId)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Package package = PACKAGES[packageId];
		// For CREDITS_SMALL the name becomes 10,000 followed by the translated CREDITS, giving a
		// question like "BUY 10,000 credits FOR 50 UNOBTAINIUM?" with each word translated.
		string name = string.Format("{0:n0}", package.amount) + " " + Language.Get(package.nameTranslationKey, "General");
		current.pendingPackage = packageId;
		MessageControllerNew.ShowMessage(Language.Get("BUY", "General") + " " + name + " " + Language.Get("FOR", "General") + " " +
			string.Format("{0:n0}", package.cost) + " " + Language.Get("UNOBTAINIUM", "General") + "?", MessageControllerNew.Type.Confirm, current.PurchasePackage);
	}

	void PurchasePackage()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("package", pendingPackage);
		BgServer.CreatePost(BUY_PATH, form, null, true).Subscribe(PurchaseResult, ex => BgServer.ErrorResponse(ex, "Error Buying Package", true));
	}

	void PurchaseResult(string reply)
	{
		// HasError gives null for an error reply, and then no balance or display is changed.
		JSONNode res = BgServer.HasError(reply);
		if (res == null) {
			return;
		}
		// All four balances are taken from the reply rather than worked out here, so the client
		// follows whatever the server charged and gave.
		GameState.me.unobtanium = res["Unobtanium"].AsInt;
		GameState.me.credits = res["Credits"].AsInt;
		GameState.me.energy = res["Energy"].AsInt;
		GameState.me.energyPvp = res["EnergyPvp"].AsInt;
		unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
		// Each display is refreshed only when its screen exists in the loaded scene.
		if (ResourcesPanel.current != null) {
			ResourcesPanel.current.UpdateAllDisplay();
		}
		if (MainMenuController.current != null) {
			MainMenuController.current.UpdateEnergyBar();
		}
		if (CombinedExploreController.current != null) {
			CombinedExploreController.current.UpdateFuelPanels();
		}
		MessageControllerNew.ShowMessage(Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.AutoClose);
	}

	public static void UpdateUnobtainiumDisplay()
	{
		if (current != null) {
			current.unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
		}
	}

	public GameObject bountyFuelPage;

	public static void ShowBuyMoreBountyFuel()
	{
		current.Show(current.bountyFuelPage);
	}
}
