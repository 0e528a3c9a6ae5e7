/*
 * Fills a shop entry's texts from the package table, keyed by the name of its packageId enum
 * value, and asks the shop controller to start a purchase when the entry is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LocalizationPackage;

public class ShopItemPanel : MonoBehaviour, IPointerClickHandler
{
  public ShopPopupController.PACKAGE_IDS packageId;
  public Text titleText;
  public Text descText;
  public Text costText;
  public GameObject discountBanner;
  public Text discountText;

  
  void Start()
  {
    string package = packageId.ToString();
    // The "n0" format adds group separators and drops decimals, for example 12000 becomes "12,000"
    // in English cultures.
    titleText.text = string.Format("{0:n0}", ShopPopupController.PACKAGES[package].amount) + " " + Language.Get(ShopPopupController.PACKAGES[package].nameTranslationKey, "General");
    descText.text = Language.Get(ShopPopupController.PACKAGES[package].descriptionTranslationKey, "ResourceShop");
    // A positive bonus shows the banner, for example "20% BONUS!". Otherwise the banner is hidden.
    if (ShopPopupController.PACKAGES[package].bonusAmount > 0)
    {
      discountBanner.SetActive(true);
      discountText.text = ShopPopupController.PACKAGES[package].bonusAmount + "% " + Language.Get("BONUS", "General") + "!";
    }
    else
    {      
      discountBanner.SetActive(false);
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {    
    ShopPopupController.PromptPurchasePackage(packageId.ToString());
  }
}
