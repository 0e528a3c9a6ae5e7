/*
 * Re-sorts one of two inventories on click. It plays the click sound, then for the chosen
 * controller clears the slots, sorts by sortType and regenerates the icons, in that order. Any
 * other controller value changes nothing.
 */
using UnityEngine;

public class SortButton : MonoBehaviour
{
	public ItemSort.Type sortType;
	public ItemSort.Controller sortController;

	public void OnClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");

		switch (sortController)
		{
			case ItemSort.Controller.ShipyardInventory:
				EquipmentController.current.ResetSlots();
				EquipmentController.current.SortInventory(sortType);
				EquipmentController.current.GenerateInventoryIcons(false);
				break;
			case ItemSort.Controller.Powerup:
				PowerupController.current.ResetInventory();
				PowerupController.current.SortInventory(sortType);
				PowerupController.current.GenerateInventoryIcons(false);
				break;
		}
	}
}
