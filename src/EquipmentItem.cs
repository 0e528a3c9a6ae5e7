/*
 * Wraps a player inventory record with equipment state. Init copies the ship id, marks the item
 * equipped when status is 2, and maps its type and order to a flat slot index into the
 * controller's equip containers. UnequipItem and UpdateEquippedSlotIcon both use that index to
 * hide or show the slot's icon image. Unequipping also resets the slot fields and asks the
 * controller to recompute ship details.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentItem
{
    public PlayerInventory inventory;
    public int holderId;
    public bool isEquipped;
    public bool isSelected;
    public long shipId;
    public int itemOrder;
    public EquipmentNewGUIIcon iconNew;
    

    public EquipmentItem Init(PlayerInventory inventory)
    {
        this.inventory = inventory;
        shipId = inventory.shipId;

        isSelected = false;
        if (inventory.status == 2)
        {
            isEquipped = true;
            // An equipped item with order 0 is moved to slot 1, so neither holderId nor itemOrder
            // starts below the type's first slot.
            if (inventory.itemOrder == 0)
                inventory.itemOrder = 1;
            // Each type starts at its own offset: type 1 at 0, type 2 at 3, type 3 at 4, type 4 at
            // 5 and type 5 at 6. For example, type 2 with order 1 gives 0 + 3 = 3. Any other type
            // gets -1.
            switch(inventory.itemType)
            {
                case 1 :
                    holderId = inventory.itemOrder - 1;
                    break;
                case 2 :
                    holderId = inventory.itemOrder - 1 + 3;
                    break;
                case 3 :
                    holderId = inventory.itemOrder - 1 + 4;
                    break;
                case 4 :
                    holderId = inventory.itemOrder - 1 + 5;
                    break;
                case 5 :
                    holderId = inventory.itemOrder - 1 + 6;
                    break;
                default :
                    holderId = -1;
                    break;
            }
            UpdateEquippedSlotIcon();
        }
        else
        {
            isEquipped = false;
            
        }
        itemOrder = inventory.itemOrder;
        return this;
    }

    public bool UnequipItem()
    {
        if (!isEquipped)
            return false;
        // The slot container is looked up while holderId still holds the slot, before it is reset
        // to 0 below.
        RawImage img = EquipmentController.current.equipContainers[holderId].GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.sprt;
        if (img.enabled)
            img.enabled = false;

        isEquipped = false;
        holderId = 0;
        itemOrder = 0;
        shipId = 0;
        
        // Marks the controller's equipment as changed before the ship details are refreshed.
        EquipmentController.current.equimentsChanged = true;
        EquipmentController.current.SetShipDetails();
        return true;       
    }

    public void UpdateEquippedSlotIcon()
    {
        // Init never assigns iconNew, so when Init calls this, the icon only refreshes if iconNew
        // was set beforehand.
        if (!isEquipped || iconNew == null)
            return;
        RawImage img = EquipmentController.current.equipContainers[holderId].GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.sprt;
        if (!img.enabled)
            img.enabled = true;
        iconNew.UpdateIcon();
    }
}
