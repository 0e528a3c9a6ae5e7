/*
 * Button handler that leaves the equipment screen for a powerup flow. It hides the inventory
 * panel, the equipment panel and the ship model, and stores the chosen inventory id. From the
 * enhance type and mode it picks which upgrade screen opens after saving, then saves the
 * equipment.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenPowerupPanelClick : MonoBehaviour
{
    public long inventoryId = -1;
    public PowerupController.EnhanceType enhanceType;
    public PowerupController.EnhanceMode enhanceMode;

    public void ButtonClick()
    {
        EquipmentController.current.HideInventoryPanel();
        EquipmentController.current.equipmentPanel.SetActive(false);
        EquipmentController.current.selectedPowerupId = inventoryId;
        EquipmentController.current.shipModelHolder.SetActive(false);
        // Crew needs both type and mode. A crew mode other than Upgrade or Evolve, or an unlisted
        // type, leaves the previous callback in place.
        switch (enhanceType)
        {
            case PowerupController.EnhanceType.Ship:
                EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenShipUpgrade;
                break;
            case PowerupController.EnhanceType.Crew:
                switch(enhanceMode)
                {
                    case PowerupController.EnhanceMode.Upgrade:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenCrewUpgrade;
                        break;
                    case PowerupController.EnhanceMode.Evolve:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenCrewEvolve;
                        break;
                }
                break;
            case PowerupController.EnhanceType.Item:
                EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenItemUpgrade;
                break;
        }
        // Saving comes last, so the callback and selected id are already set when the save starts.
        EquipmentController.current.SaveEquipment();      
    }
}
