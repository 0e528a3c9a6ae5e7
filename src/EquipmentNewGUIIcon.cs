/*
 * Clickable item icon shared by equipped slots and inventory panel entries. A click is routed by
 * state: crew-limited icons show a message, and non-equippable icons on the storage screen are
 * picked for selling. Otherwise the equipment controller equips or unequips the linked
 * EquipmentItem, depending on isEquipped. The rarity methods enable one star per rarity level and
 * give all shown stars one sprite chosen from the rarity. MakeBlank hides rarity, highlight and
 * tick and clears the level text, while UpdateIcon loads the thumbnail texture from an asset
 * bundle in a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Icon class used in new equipment GUI - both for equipped items and inventory panel items
/// </summary>
public class EquipmentNewGUIIcon : MonoBehaviour, IPointerClickHandler
{
    public GameObject thisObject;
    public RawImage sprt; //equipment icon image
    public bool isEquipped;
    public bool isEquippable = true; //shows if this item can be equipped to a ship; otherwise it can be selected for selling
    public bool crewLimited; //shows if the crew is can't be assigned to the ship (i.e. same crew is already equipped to the same ship)

    /// <summary>
    /// EquipmentItem that holds reference to this icon
    /// </summary>
    public EquipmentItem equipmentItem;

    public PlayerInventory inventory;

    public long inventoryId;

    public Item.Type itemType;
    public Text levelLabel;
    public GameObject tickImage;
    public GameObject hightlightImage;
    //rarity
    public GameObject rarityPanel;
    public GameObject lockImage;
    public Image[] rarityStars;
    public Sprite rarityStarBronze;
    public Sprite rarityStarSilver;
    public Sprite rarityStarGold;

    void Awake()
    {
        // Caches the GameObject in Awake so thisObject is set as soon as the component wakes.
        thisObject = gameObject;
    }

    public void ShowItemDetailsButtonLongPress()
    {
        DetailsController.ShowInventoryDetails(inventoryId, null);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The crew check runs first, so a limited crew is blocked before either the selling path
        // or the equip path is reached.
        if (crewLimited)
        {
            MessageControllerNew.ShowMessage("You cannot assign a copy of the same crew to the same ship.", MessageControllerNew.Type.Close);
            return;
        }

        // When no storage screen is active, a non-equippable icon falls through to the equip logic
        // below.
        if (!isEquippable && StorageController.current != null)
        {
            AudioManager.current.play_sfx("UI/sfx_ui_select_item");
            StorageController.current.SelectItemForSelling(equipmentItem);
            return;
        }
        
        if (EquipmentController.current == null)
            return;

        // Icons with no linked EquipmentItem do nothing on click.
        if (equipmentItem != null)
        {
            if (isEquipped)
            {
                EquipmentController.current.UnequipItem(equipmentItem);
            }
            else
            {
                EquipmentController.current.EquipItem(equipmentItem);
            }
        }
    }

    /// <summary>
    /// Rarity star sprite refs: bronze_star, silver_star, gold_star
    /// </summary>
    public void SetRarityStars()
    {
        if (equipmentItem == null)
            return;

        // Star i is shown when rarity is at least i + 1, so rarity 3 on five stars enables stars 0
        // to 2 and hides 3 and 4.
        for (var i = 0; i < rarityStars.Length; i++)
        {
            if (equipmentItem.inventory.rarity >= i + 1)
            {
                rarityStars[i].enabled = true;
                string spriteName = Rarity.GetRaritySprite(equipmentItem.inventory.rarity);
                // A null or unrecognised sprite name leaves the star's current sprite unchanged.
                if (spriteName != null)
                    switch (spriteName)
                    {
                        case "bronze_star":
                            rarityStars[i].sprite = rarityStarBronze;
                            break;
                        case "silver_star":
                            rarityStars[i].sprite = rarityStarSilver;
                            break;
                        case "gold_star":
                            rarityStars[i].sprite = rarityStarGold;
                            break;
                    }
            } else {
                rarityStars[i].enabled = false;
            }
        }
    }
    
    /// <summary>
    /// Works like the parameterless overload but takes the rarity directly, so it works for icons
    /// with no EquipmentItem.
    /// </summary>
    public void SetRarityStars(int rarity)
    {
        for (var i = 0; i < rarityStars.Length; i++)
        {
            if (rarity >= i + 1)
            {
                rarityStars[i].enabled = true;
                string spriteName = Rarity.GetRaritySprite(rarity);
                if (spriteName != null)
                    switch (spriteName)
                    {
                        case "bronze_star":
                            rarityStars[i].sprite = rarityStarBronze;
                            break;
                        case "silver_star":
                            rarityStars[i].sprite = rarityStarSilver;
                            break;
                        case "gold_star":
                            rarityStars[i].sprite = rarityStarGold;
                            break;
                    }
            } else {
                rarityStars[i].enabled = false;
            }
        }
    }

    public void MakeBlank()
    {
        rarityPanel.SetActive(false);
        hightlightImage.SetActive(false);
        tickImage.SetActive(false);
        levelLabel.text = string.Empty;
    }

    public void UpdateIcon()
    {
        // Runs as a coroutine on this MonoBehaviour, so the object must be active, and the texture
        // reaches sprt only when loading finishes.
        StartCoroutine(Utils.SetTextureAssetBundle(inventory.item.iconNameThumb, sprt, inventory.item.textureType));
    }
}
