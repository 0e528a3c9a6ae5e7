/*
 * A promotion pack panel: IAPManagerInstance assigns its packageId and rewrites costText, and a
 * click hands the id to IAPManager.Purchase unless the pack is marked as bought.
 */
using UnityEngine;
using UnityEngine.UI;


public class PromotionPack : MonoBehaviour
{
	public string packageId;

	public Text titleText;
	public Text discountText;
	public Text costText;
	
	public GameObject cratePanel;
	public GameObject crewPanel;
	public GameObject mineralPanel;
	public GameObject creditsPanel;
	
	public Text crateAmountText;
	public Text crewAmountText;
	public Text mineralAmountText;
	public Text creditsAmountText;

	public bool isLimited;

	public int achievementId;

	public void SetLimited() {
		costText.text = "Purchased";
	}
	
	public void PurchaseClick() {
		// isLimited is set by the manager once the pack's achievement is held, which makes the
		// pack once-only.
		if (isLimited) {
			MessageControllerNew.ShowMessage("You can only purchase this item once.", MessageControllerNew.Type.Close, null, null);
			return;
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		IAPManager.Purchase(packageId);
	}

	public void TestPurchase() {
    }
}
