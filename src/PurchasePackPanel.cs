using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pack button of the unobtainium store. IAPManagerInstance fills its labels and the pack it
/// sells; a tap buys that pack through the store.
/// </summary>
public class PurchasePackPanel : MonoBehaviour
{
	[HideInInspector]
	public PackageItem packageItem;

	public Text baseValueText;
	public Text costText;
	public Text bonusValueText;
	public GameObject discountPanel;
	public Text discountText;

	public void PurchaseClick()
	{
		if (packageItem == null)
		{
			return;
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		IAPManager.Purchase(packageItem.id);
	}
}
