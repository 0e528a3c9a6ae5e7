/*
 * Shows loot details through text, image and panel references set from outside. Any pointer press
 * on the panel asks the current Combat2 instance to display its end summary, and does nothing
 * while no instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LootPanelUnityUI : MonoBehaviour, IPointerDownHandler
{
    public GameObject lootImgPositionDefault;
    public GameObject lootImgPositionCentered;
    public RawImage lootImgSpriteRaw;
    public Image lootImgSprite;
    public Image lootImgBorder;
    public Text lootName;
    public Text lootDesc;
    public Text lootLevel;
    public Text lootUnique;
    public Text lootLevelLabel;
    public Text lootUniqueHeader;
    public GameObject UniqueHeaderPanel;
    public Text lootSpecialHeader;
    public GameObject SpecialHeaderPanel;
    public GameObject[] statsPanels;
    public Text[] statsName;
    public Text[] statsValue;
    public GameObject[] specialPanels;
    public Text[] specialName;
    public Text[] specialValue;
    public GameObject rarityContainer;
    public Image[] rarities;

    public void OnPointerDown(PointerEventData data)
    {
        if (Combat2.current != null)
        {
            Combat2.current.DisplayEndSummary();
        }
    }

}
