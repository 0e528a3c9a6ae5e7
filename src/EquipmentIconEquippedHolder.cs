/*
 * Equipped-slot holder that, when clicked, plays a click sound and asks the active equipment
 * controller to open the inventory panel for this slot's item type and order.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EquipmentIconEquippedHolder : MonoBehaviour, IPointerClickHandler
{
    public int itemOrder;
    public EquipmentNewGUIIcon itemHolderIcon;
    public GameObject itemTypeIconObject;
    public Item.Type itemType;

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);
        if (EquipmentController.current)
        {
            EquipmentController.current.ShowInventoryPanel((int) itemType, itemOrder);
        }
    }
}
