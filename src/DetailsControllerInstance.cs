using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LocalizationPackage;

/// <summary>
/// The item details panel, the component on the "ItemDetailsCanvas" prefab that DetailsController
/// instantiates and drives: a title, the details text, the item's picture and, when the caller
/// offers one, a sell button that hands the item to the caller's SellCallBack. Closing it (the
/// close button or the phone's back button) goes through DetailsController.Hide, which shows the
/// canvases it hid again.
/// </summary>
public class DetailsControllerInstance : MonoBehaviour
{
	public GameObject containerPanel;
	public Text titleText;
	public Text detailsText;
	public RawImage iconImage;
	public Button sellButton;
	public Button closeButton;

	// The item the sell button sells, and who sells it
	private long inventoryId = -1;
	private SellCallBack sellCallBack;

	public void ShowDetails(string title, string details, string texture_path, Utils.TextureType type, bool showSellButton, long inventoryId, SellCallBack sellCallBack)
	{
		containerPanel.SetActive(true);

		titleText.text = title;
		detailsText.text = details;

		// The picture of the previous item must not stay on while the new one loads.
		iconImage.texture = null;
		iconImage.gameObject.SetActive(!string.IsNullOrEmpty(texture_path));
		StartCoroutine(Utils.SetTextureAssetBundle(texture_path, iconImage, type));

		this.inventoryId = inventoryId;
		this.sellCallBack = sellCallBack;
		sellButton.gameObject.SetActive(showSellButton);
	}

	public void ShowInventoryDetails(long inventoryId, SellCallBack sellCallBack)
	{
		PlayerInventory inventory;
		if (!GameState.me.inventory.TryGetValue(inventoryId, out inventory) || inventory.item == null)
		{
			Debug.Log("Item details: no inventory item " + inventoryId);
			DetailsController.Hide();
			return;
		}

		Item item = inventory.item;
		string details = Description(item);
		details += Language.Get("LV", "General", "Lv") + " " + inventory.level + " / " + Rarity.GetMaxLevel(inventory.rarity) + "\n";
		foreach (KeyValuePair<string, string> entry in inventory.GetStats(0, 0, true))
		{
			details += Utils.translatedItemStatName(entry.Key) + ": " + entry.Value + "\n";
		}
		foreach (PlayerInventorySkill pis in inventory.skills)
		{
			if (pis.skill != null)
			{
				details += pis.skill.translatedName() + " " + Language.Get("LV", "General", "Lv") + " " + pis.level + "\n";
			}
		}

		ShowDetails(item.translatedName(), details, Picture(item), item.textureType, sellCallBack != null, inventoryId, sellCallBack);
	}

	public void ShowGenericItemDetails(Item item)
	{
		ShowDetails(item.translatedName(), Description(item), Picture(item), item.textureType, false, -1, null);
	}

	private static string Description(Item item)
	{
		if (string.IsNullOrEmpty(item.description) || item.description == "Description")
		{
			return string.Empty;
		}
		return item.translatedDescription() + "\n";
	}

	private static string Picture(Item item)
	{
		Crew crew = item as Crew;
		if (crew != null)
		{
			return crew.iconNameFull;
		}
		return item.iconName;
	}

	public void SellButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");

		SellCallBack callBack = sellCallBack;
		long id = inventoryId;
		DetailsController.Hide();
		if (callBack != null)
		{
			callBack(id);
		}
	}

	public void CloseButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back");

		DetailsController.Hide();
	}

	private void Update()
	{
		// The phone's back button closes the panel
		if (Input.GetKeyUp(KeyCode.Escape) && containerPanel.activeInHierarchy)
		{
			CloseButtonClick();
		}
	}
}
