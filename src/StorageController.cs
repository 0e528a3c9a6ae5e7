/*
 * Drives one storage screen with two modes: upgrading the base's credit and mineral capacity
 * through server research, and listing crew or parts items so the player can pick some to sell.
 * The research path shows placeholder text, asks the server for the current levels, and redraws
 * the display. An upgrade first checks the balance locally, asks the player to confirm, then posts
 * the request and applies the result to GameState. The storage path caches one EquipmentItem per
 * inventory id, hides every old slot, then lays out sorted icons and blank slots. Selected items
 * collect in a capped dictionary until they are sold, credited at the server's price, and removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SimpleJSON;
using UniRx;

public class StorageController : MonoBehaviour
{
	/// <summary>
	/// Upper limit on how many items can be selected for one sale. It is enforced in
	/// SelectItemForSelling and shown as the denominator of the "n / 10" counter.
	/// </summary>
	private const int MAX_SELL_ITEMS = 10;

	/// <summary>
	/// Set in Awake, so other scripts can reach the active instance. With several instances, the
	/// last one to wake wins.
	/// </summary>
	public static StorageController current;
	public Button sellButton;
	public StorageType storageType;

    /// <summary>
    /// Item type codes that count as parts. Crew items are matched separately by type 5, both in
    /// InitInventory and in PopulateInventoryPanel.
    /// </summary>
    private int[] ITEM_TYPES = new int[] { 2, 4, 3, 1 };
	private Dictionary<long, EquipmentItem> inventoryItems;     // Inventory equipment (itemId,equipmentitem)
	/// <summary>
	/// Items ticked for sale, keyed by inventory id. A new dictionary is made on every opening and
	/// after every successful sale.
	/// </summary>
	private Dictionary<long, EquipmentItem> selectedSellItems;
	/// <summary>
	/// Rebuilt on each PopulateInventoryPanel call. Its order is the order of the icons in the
	/// container, and the order in which their textures load.
	/// </summary>
	private List<EquipmentItem> inventoryItemsOrdered;
	public GameObject mainCanvas;
	public GameObject storageMainPanel;
	public GameObject crewInventoryPanel;
	public GameObject partsInventoryPanel;
    public GameObject researchPanel;
	public GameObject crewInventoryScrollContainer;
	public GameObject partsInventoryScrollContainer;
	public GameObject inventoryIconPrefab;
	public GameObject storageSlotsTextPanel;
	public Text storageSlotsText;
	public Text headerText;
    public CanvasGroup sellCanvasGroup;
	public Text sellQuantityText;

    public enum StorageType : int
    {
        Null = 0,
        Parts = 1,
        Crew = 2
    }

    #region BASE
    public enum ResearchType : int
    {
        Credit = 1,
        Mineral = 2
    }
    /// <summary>
    /// Remembers which upgrade DoResearch sent, because ResearchResult reads it to decide which
    /// level to raise.
    /// </summary>
    private ResearchType currentResearchType;

    public Text upgradeCreditsTitleLevelText;
    public Text upgradeCreditsCostText;
    public Text upgradeCreditsCostValueText;
    public Text upgradeCreditsCapacityText;
    public Button upgradeCreditsButton;

    public Text upgradeMineralTitleLevelText;
    public Text upgradeMineralCostText;
    public Text upgradeMineralCostValueText;
    public Text upgradeMineralCapacityText;
    public Button upgradeMineralButton;

    /// <summary>
    /// These ten values are filled only by GetPlayerResearchInfoResult. Until that reply arrives
    /// they hold their defaults, or the last values received.
    /// </summary>
    private int CurrentCreditResearchLevel;
    private int CurrentMineralResearchLevel;
    private int BaseCredit;
    private int BaseMineral;
    private int MaxCreditResearchLevel;
    private int MaxMineralResearchLevel;
    private int CreditIncreasePerLevel;
    private int MineralIncreasePerLevel;
    private int CreditCostPerLevel;
    private int MineralCostPerLevel;
    #endregion BASE

    //storage text edits
    public Text txtStorageSelectTitle;
    public Text txtStorageSelectDesc;
    public Text txtReservesSelectTitle;
    public Text txtReservesSelectDesc;
    public Text txtSlotCapacity;
    public Text txtSelected;
    public Text txtSellButton;

    public Text txtBaseSelectTitle;
    public Text txtBaseSelectDesc;
    public Text txtResearchSelectTitle;
    public Text txtResearchSelectDesc;
    public Text txtCreditsStorageTitle;
    public Text txtMineralStorageTitle;

	private void Awake()
	{
		current = this;
		// Null here means no mode chosen yet. OpenStoragePanel then falls back to the parts layout
		// until a type is passed.
		storageType = StorageType.Null; 
	}
	
	private void Start()
	{
		// The cache is created here, so OpenStoragePanel and RemoveItem must not run before Start.
		inventoryItems = new Dictionary<long, EquipmentItem>();
		// The prefab is a template in the scene. It is hidden so that only its Instantiate clones
		// show.
		inventoryIconPrefab.SetActive(false);
		storageMainPanel.SetActive(false);
	}

    public void OpenResearchPanelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        OpenResearchPanel();
    }

    /// <summary>
    /// Open Research panel
    /// </summary>
    public void OpenResearchPanel()
    {
        // Placeholders are written before the request, so stale numbers from an earlier opening
        // never show while the reply is pending.
        UpdateUITranslations();
        ResourcesPanel.current.Hide();
        headerText.text = LocalizationPackage.Language.Get("BASE_RESEARCH", "General");

        storageMainPanel.SetActive(true);
        researchPanel.SetActive(true);
        crewInventoryPanel.SetActive(false);
        partsInventoryPanel.SetActive(false);
        storageSlotsTextPanel.SetActive(false);
        Utils.HideCanvasGroup(sellCanvasGroup);

        upgradeCreditsTitleLevelText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeCreditsCostText.text = "-";
        upgradeCreditsCostValueText.text = "-";
        upgradeCreditsCapacityText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        // Both upgrade buttons stay disabled until UpdateBaseResearchDisplay re-enables the ones
        // that are below their maximum level.
        upgradeCreditsButton.interactable = false;

        upgradeMineralTitleLevelText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeMineralCostText.text = "-";
        upgradeMineralCostValueText.text = "-";
        upgradeMineralCapacityText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeMineralButton.interactable = false;

        GetPlayerResearchInfo();
    }

    /// <summary>
    /// Get player base research info
    /// </summary>
    void GetPlayerResearchInfo()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);

        // Runs asynchronously. On failure only the error handler runs, and the panel stays on its
        // loading text with the buttons disabled.
        BgServer.CreatePost("player/research/get_base_info", form).Subscribe(
            x =>
            {
                GetPlayerResearchInfoResult(x);
            },
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error Checking User Research");
            }
            );
    }

    /// <summary>
    /// Update after result back from server
    /// </summary>
    void UpdateBaseResearchDisplay()
    {
        // The credit and mineral halves below use the same rules. Below the maximum, the next
        // level's cost and capacity are shown. At the maximum, the button is disabled and the
        // final capacity is shown.
        upgradeCreditsTitleLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General") + " " + CurrentCreditResearchLevel;

        int nextLevel = CurrentCreditResearchLevel + 1;
        if (CurrentCreditResearchLevel < MaxCreditResearchLevel) // not maxed
        {
            upgradeCreditsCostText.text = LocalizationPackage.Language.Get("UPGRADE_TO_LEVEL", "General") + " " + nextLevel + "?";
            upgradeCreditsButton.interactable = true;
            upgradeCreditsCostValueText.text = string.Format("{0:n0}", GetCreditResearchCost(nextLevel));
            // Displays current capacity + increment = BaseCredit + nextLevel × increment. For
            // example, with BaseCredit 1000, an increment of 500 and level 2, the next level is 3
            // and the right-hand side is 1000 + 1500 = 2,500. The "n0" format adds group
            // separators.
            upgradeCreditsCapacityText.text = string.Format("{0:n0}", GameState.me.creditsCapacity) + " + " + string.Format("{0:n0}", CreditIncreasePerLevel) +  " = " + string.Format("{0:n0}", BaseCredit + (nextLevel * CreditIncreasePerLevel));
        }
        else
        {
            upgradeCreditsCostText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeCreditsButton.interactable = false;
            upgradeCreditsCostValueText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeCreditsCapacityText.text = string.Format("{0:n0}", BaseCredit + (MaxCreditResearchLevel * CreditIncreasePerLevel));
        }

        upgradeMineralTitleLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General") + " " + CurrentMineralResearchLevel;

        nextLevel = CurrentMineralResearchLevel + 1;
        if (CurrentMineralResearchLevel < MaxMineralResearchLevel) // not maxed
        {
            upgradeMineralCostText.text = LocalizationPackage.Language.Get("UPGRADE_TO_LEVEL", "General") + " " + nextLevel + "?";
            upgradeMineralButton.interactable = true;
            // Same formula as GetMineralResearchCost, next level × cost per level, written inline.
            upgradeMineralCostValueText.text = string.Format("{0:n0}", (nextLevel * MineralCostPerLevel));
            upgradeMineralCapacityText.text = string.Format("{0:n0}", GameState.me.mineralCapacity) + " + " + string.Format("{0:n0}", MineralIncreasePerLevel) +  " = " + string.Format("{0:n0}", BaseMineral + (nextLevel * MineralIncreasePerLevel));
        }
        else
        {
            upgradeMineralCostText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeMineralButton.interactable = false;
            upgradeMineralCostValueText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");

            upgradeMineralCapacityText.text = string.Format("{0:n0}", BaseMineral + (MaxMineralResearchLevel * MineralIncreasePerLevel));
        }
    }

    /// <summary>
    /// Get and update server result data
    /// </summary>
    /// <param name="result"></param>
    void GetPlayerResearchInfoResult(string result)
    {
        JSONNode jsonNode = JSONNode.Parse(result);
        // A reply with no Status is dropped silently, which leaves the loading placeholders in
        // place.
        if (jsonNode == null || jsonNode["Status"] == null)
        {
            return;
        }

        BaseCredit = jsonNode["BaseCredit"].AsInt;
        BaseMineral = jsonNode["BaseMineral"].AsInt;
        MaxCreditResearchLevel = jsonNode["MaxCreditResearchLevel"].AsInt;
        MaxMineralResearchLevel = jsonNode["MaxMineralResearchLevel"].AsInt;
        CreditIncreasePerLevel = jsonNode["CreditIncreasePerLevel"].AsInt;
        MineralIncreasePerLevel = jsonNode["MineralIncreasePerLevel"].AsInt;
        CreditCostPerLevel = jsonNode["CreditCostPerLevel"].AsInt;
        MineralCostPerLevel = jsonNode["MineralCostPerLevel"].AsInt;

        // Player Research
        JSONNode playerResearch = jsonNode["PlayerResearchBase"];
        // Only entries of type 1 (credit) and type 2 (mineral) are read, and other types are
        // ignored. A level missing from the reply keeps whatever value the field already had.
        for (int i = 0; i < playerResearch.Count; i++)
        {
            int type = playerResearch[i]["Type"].AsInt;
            int level = playerResearch[i]["Level"].AsInt;
            if (type == (int)ResearchType.Credit)
            {
                CurrentCreditResearchLevel = level;
            }
            else if (type == (int)ResearchType.Mineral)
            {
                CurrentMineralResearchLevel = level;
            }
        }

        UpdateBaseResearchDisplay();
    }

    /// <summary>
    /// Cost is linear in the target level. With CreditCostPerLevel 200, level 3 costs 600 and level
    /// 4 costs 800.
    /// </summary>
    int GetCreditResearchCost(int level)
    {
        int cost = 0;
        cost = level * CreditCostPerLevel;
        return cost;
    }

    public void UpgradeCreditsCapacityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");

        int curLevel = CurrentCreditResearchLevel;
        int nextLevel = curLevel + 1;
        int cost = GetCreditResearchCost(nextLevel);
        // This check uses the locally known balance only. Passing it leads to the confirm dialog,
        // and the server is not asked until the player confirms.
        if (cost > GameState.me.credits)
        {
            MessageControllerNew.ShowMessage(
                LocalizationPackage.Language.Get("INSUFFICIENT", "General") + " " + LocalizationPackage.Language.Get("CREDITS", "General") + ". " +
                LocalizationPackage.Language.Get("YOU_NEED", "General") + ": " + string.Format("{0:n0}", cost) + " " +
                LocalizationPackage.Language.Get("CREDITS", "General") + ". ",
                MessageControllerNew.Type.Close);
            return;
        }

        string message = string.Format(LocalizationPackage.Language.Get("UPGRADE_STORAGE_TO_LEVEL_USING_X", "General"),
                LocalizationPackage.Language.Get("CREDITS", "General"), nextLevel, string.Format("{0:n0}", cost) + " " +
                LocalizationPackage.Language.Get("CREDITS", "General")) + "?";
        // DoCreditsResearch is called only when the player confirms. Cancelling leaves everything
        // unchanged.
        MessageControllerNew.ShowMessage(
            message,
            MessageControllerNew.Type.Confirm, DoCreditsResearch);
    }

    int GetMineralResearchCost(int level)
    {
        int cost = 0;
        cost = level * MineralCostPerLevel;
        return cost;
    }

    public void UpgradeMineralCapacityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");

        int curLevel = CurrentMineralResearchLevel;
        int nextLevel = curLevel + 1;
        int cost = GetMineralResearchCost(nextLevel);
        if (cost > GameState.me.mineral)
        {
            MessageControllerNew.ShowMessage(
                LocalizationPackage.Language.Get("INSUFFICIENT", "General") + " " + LocalizationPackage.Language.Get("MINERAL", "General") + ". " +
                LocalizationPackage.Language.Get("YOU_NEED", "General") + ": " + string.Format("{0:n0}", cost) + " " +
                LocalizationPackage.Language.Get("MINERAL", "General") + ". ",
                MessageControllerNew.Type.Close);
            return;
        }

        string message = string.Format(LocalizationPackage.Language.Get("UPGRADE_STORAGE_TO_LEVEL_USING_X", "General"),
                LocalizationPackage.Language.Get("MINERAL", "General"), nextLevel, string.Format("{0:n0}", cost) + " " +
                LocalizationPackage.Language.Get("MINERAL", "General")) + "?";
        MessageControllerNew.ShowMessage(
            message,
            MessageControllerNew.Type.Confirm, DoMineralResearch);
    }

    void DoCreditsResearch()
    {
        // The button is disabled before the request, so a second tap cannot send another upgrade.
        // UpdateBaseResearchDisplay re-enables it after a reply or an error.
        upgradeCreditsButton.interactable = false;
        DoResearch(ResearchType.Credit);
    }

    void DoMineralResearch()
    {
        upgradeMineralButton.interactable = false;
        DoResearch(ResearchType.Mineral);
    }

    /// <summary>
    /// Do the research and upgrade
    /// </summary>
    void DoResearch(ResearchType type)
    {
        // Stored before the post because the reply handler does not receive the type.
        currentResearchType = type;
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("type", (int)type);

        // The NoClose message blocks the screen until ResearchResult or the error handler replaces
        // or hides it.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);

        BgServer.CreatePost("player/research/upgrade_base", form).Subscribe(
            x =>
            {
                ResearchResult(x);
            },
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error DoResearch", true);
                // Redrawing restores the button states that DoCreditsResearch or DoMineralResearch
                // disabled.
                UpdateBaseResearchDisplay();
            }
            );
    }

    void ResearchResult(string result)
    {
        JSONNode jsonNode = JSONNode.Parse(result);
        if (jsonNode == null || jsonNode["Status"] == null)
        {
            // The cast to object forces a plain reference comparison instead of the JSON library's
            // overloaded equality. The server's error text is shown only when both error and msg
            // are present; otherwise the loading message is just hidden.
            if ((object)jsonNode != null && jsonNode["error"] != null && jsonNode["msg"] != null)
            {
                MessageControllerNew.ShowMessage("Error: " + jsonNode["msg"].Value, MessageControllerNew.Type.Close);
            }
            else
            {
                MessageControllerNew.Hide();
            }
            
            UpdateBaseResearchDisplay();
            return;
        }

        string message = string.Empty;
        if (currentResearchType == ResearchType.Credit)
        {
            // The level is raised locally instead of being re-read from the server. The cost is
            // then computed for the new level, which matches the cost that was quoted for
            // nextLevel before confirmation.
            CurrentCreditResearchLevel++;
            int cost = GetCreditResearchCost(CurrentCreditResearchLevel);

            GameState.me.credits = GameState.me.credits - cost;
            // Capacity is recomputed from the base rather than added to, so it matches the formula
            // the display uses. For example, 1000 + 3 × 500 = 2500.
            GameState.me.creditsCapacity = BaseCredit + (CurrentCreditResearchLevel * CreditIncreasePerLevel);

            ResourcesPanel.current.UpdateIngameCurrencyCapacityDisplay();
            ResourcesPanel.current.UpdateIngameCurrencyDisplay(0);

            message = "\nCredit Capacity increased to " + string.Format("{0:n0}", GameState.me.creditsCapacity);
        }

        if (currentResearchType == ResearchType.Mineral)
        {
            CurrentMineralResearchLevel++;
            int cost = GetMineralResearchCost(CurrentMineralResearchLevel);

            GameState.me.mineral = GameState.me.mineral - cost;
            GameState.me.mineralCapacity = BaseMineral + (CurrentMineralResearchLevel * MineralIncreasePerLevel);

            ResourcesPanel.current.UpdateMineralCapacityDisplay();
            ResourcesPanel.current.UpdateMineralDisplay(0);

            message = "\nMineral Capacity increased to " + string.Format("{0:n0}", GameState.me.mineralCapacity);
        }

        MessageControllerNew.ShowMessage("Research completed!" + message, MessageControllerNew.Type.Close);
        UpdateBaseResearchDisplay();
    }

    #region STORAGE
    public void OpenStoragePanel(StorageType storageType = StorageType.Null)
	{
		UpdateUITranslations();
		// Passing Null keeps the previously chosen type, so the panel can be reopened without
		// naming one. Later checks in this method read the field, not the parameter.
		if (storageType != StorageType.Null)
			this.storageType = storageType;
    
	    // The shared main panel is reused for both modes, so the research panel is hidden here and
	    // the sell controls are shown.
	    storageMainPanel.SetActive(true);
        researchPanel.SetActive(false);
		storageSlotsTextPanel.SetActive(true);
		Utils.ShowCanvasGroup(sellCanvasGroup);

		if (this.storageType == StorageType.Crew)
		{
			crewInventoryPanel.SetActive(true);
			partsInventoryPanel.SetActive(false);
		}
		else
		{
			crewInventoryPanel.SetActive(false);
			partsInventoryPanel.SetActive(true);
		}

		// Each opening starts a fresh selection. The cached EquipmentItem objects persist, so
		// their isSelected flags are cleared too.
		selectedSellItems = new Dictionary<long, EquipmentItem>();
		foreach (KeyValuePair<long, EquipmentItem> entry in inventoryItems)
			entry.Value.isSelected = false;
		
		// Update text count
		sellQuantityText.text = "0 / " + MAX_SELL_ITEMS;

		// Order matters. InitInventory adds any new items to the cache, and ResetSlots hides every
		// old icon and blank slot. PopulateInventoryPanel then shows only what belongs to this
		// view, and the expand button is moved after the slots last.
		InitInventory();

		ResetSlots();
		PopulateInventoryPanel();
		SetExpandStorageButton();
	}

	/// <summary>
	/// Get current storage count of given type
	/// </summary>
	/// <param name="checkType"></param>
	/// <returns></returns>
	public static int GetStorageCount(StorageType checkType)
	{
		int count = 0;
        switch (checkType)
		{
		case StorageType.Crew:
			// Crew storage counts one item type, while parts storage sums four. An unknown type,
			// including Null, gives 0.
			count = GameState.me.GetInventoryCount(Item.Type.Crew);
			break;
		case StorageType.Parts:
			count = GameState.me.GetInventoryCount(Item.Type.Armor);
			count += GameState.me.GetInventoryCount(Item.Type.Engine);
			count += GameState.me.GetInventoryCount(Item.Type.Shield);
			count += GameState.me.GetInventoryCount(Item.Type.Weapon);
			break;
		default:
			break;
		}
		
		return count;
	}
	
	public static int GetMaxStorageCount(StorageType checkType)
	{
		int count = 0;
		switch (checkType)
		{
		case StorageType.Crew:
			// Capacities come from GameState. Null or any other type returns 0, which means no
			// blank slots are drawn.
			count = GameState.me.crewsInventoryMax;
			break;
		case StorageType.Parts:
			count = GameState.me.partsInventoryMax;
			break;
		default:
			break;
		}
		
		return count;
	}
	
	/// <summary>
	/// Init inventory items
	/// </summary>
	private void InitInventory()
	{
        // Only ids not already cached are added. Existing EquipmentItem objects, and the icons
        // they hold, are reused across openings. The cache can hold both crew and parts items, so
        // views filter again when they display it.
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
		{
			PlayerInventory inventory = entry.Value; 

			// Skip the item if not the right type
			if (storageType == StorageType.Parts && !ITEM_TYPES.Contains(inventory.itemType))
				continue;
            else if (storageType == StorageType.Crew && inventory.itemType != 5)
				continue;
            else if (inventoryItems.ContainsKey(inventory.id))
                continue;
			inventoryItems.Add(inventory.id, new EquipmentItem().Init(inventory));
		}
	}
	
	private void PopulateInventoryPanel()
	{
		storageSlotsText.text = GetStorageCount(storageType)+ " / " + GetMaxStorageCount(storageType);

		switch (storageType)
		{
		case StorageType.Crew:
			headerText.text = LocalizationPackage.Language.Get("CREW_RESERVES", "General");
			break;
		case StorageType.Parts:
			headerText.text = LocalizationPackage.Language.Get("STORAGE", "General");
			break;
		default:
			headerText.text = string.Empty;
			break;
		}
		
		// Sort items
		inventoryItemsOrdered = new List<EquipmentItem>();
		foreach (KeyValuePair<long, EquipmentItem> entry in inventoryItems)
		{
			EquipmentItem ei = entry.Value;

			// Skip the item if not the right type
			if (storageType == StorageType.Parts && !ITEM_TYPES.Contains(ei.inventory.itemType))
				continue;
            else if (storageType == StorageType.Crew && ei.inventory.itemType != 5)
				continue;
			else if (ei.isEquipped)
				continue;
			
			inventoryItemsOrdered.Add(ei);
		}
		
		// Sort order is rarity descending, then level descending, then xp descending, then name
		// ascending, then id ascending. The id breaks any remaining tie, so the layout is the same
		// on every opening. For example, two rarity-3 items at level 5 are ordered by xp, 900
		// before 400.
		inventoryItemsOrdered = inventoryItemsOrdered.OrderByDescending(o => o.inventory.rarity)
			.ThenByDescending(o => o.inventory.level)
				.ThenByDescending(o => o.inventory.xp)
				.ThenBy(o => o.inventory.item.name)
				.ThenBy(o => o.inventory.id).ToList();


        GenerateInventoryIcons();


        // Shows empty slots
		for (int i = GetMaxStorageCount(storageType), j = inventoryItemsOrdered.Count; j < i; j++)
		{
			SetEmptySlot(j, j);
		}

        // Textures load after the layout is built, so the grid appears at once and its pictures
        // fill in over the following frames.
        StartCoroutine(LoadInventoryIcons());

	}


    /// <summary>
    /// Inits the slots and icons for later loads
    /// </summary>
    public void GenerateInventoryIcons()
    {
        for (int i = 0; i < inventoryItemsOrdered.Count; i++)
        {
            SetSlot(inventoryItemsOrdered[i], i);
        }
	}

    /// <summary>
    /// Loads the already created icons and gui
    /// </summary>
    /// <returns></returns>
    public IEnumerator LoadInventoryIcons()
    {
        for (int i = 0; i < inventoryItemsOrdered.Count; i++)
        {
            // Each LoadSlotIcon yields one frame after starting its texture request. That starts
            // one request per frame, while earlier requests carry on in parallel.
            yield return StartCoroutine(LoadSlotIcon(inventoryItemsOrdered[i]));
        }   
    }

    
    private void ResetSlots()
	{
        // Every cached icon is hidden, including icons of the other mode and icons of equipped
        // items. PopulateInventoryPanel later re-activates only the icons it places.
        foreach (KeyValuePair<long, EquipmentItem> entry in inventoryItems)
		{
            if(entry.Value.iconNew == null)
                continue;
            entry.Value.iconNew.thisObject.SetActive(false); 
		}

		int max = 0;
		if (storageType == StorageType.Crew)
		{
			max = GetMaxStorageCount(StorageType.Crew);
		}
		else
		{
			max = GetMaxStorageCount(StorageType.Parts);
		}
        
        // Hides the slots named EmptySlot0 through EmptySlot(max - 1), the names SetEmptySlot gives.
        for (int i = 0; i < max; i++)
		{
            Transform slotTransform = null;
			if (storageType == StorageType.Crew)
			{
				slotTransform = crewInventoryScrollContainer.transform.Find("EmptySlot" + i);
			}
			else
			{
				slotTransform = partsInventoryScrollContainer.transform.Find("EmptySlot" + i);
			}

			if (slotTransform != null)
			{
                slotTransform.gameObject.SetActive(false);
			}

		}
	}
	
	/// <summary>
	/// A blank slot is found by its name and reused, or cloned from the prefab once. Its sibling
	/// index is set only when it is created, and it is made active on every call.
	/// </summary>
	private void SetEmptySlot(int slot, int zorder)
	{
		Transform slotTransform = null;
		if (storageType == StorageType.Crew)
		{
			slotTransform = crewInventoryScrollContainer.transform.Find("EmptySlot" + slot);
		}
		else
		{
			slotTransform = partsInventoryScrollContainer.transform.Find("EmptySlot" + slot);
		}
		
        if(slotTransform == null)
        {
          
            // The clone is inactive while it is set up, and it is attached with worldPositionStays
            // false so the layout group's local placement applies.
            GameObject newEmptySlot =  Instantiate(inventoryIconPrefab) ;
            newEmptySlot.name = "EmptySlot" + slot;
            EquipmentNewGUIIcon newEmptyIcon = newEmptySlot.GetComponent<EquipmentNewGUIIcon>();
            slotTransform = newEmptyIcon.transform;
            newEmptyIcon.MakeBlank();
            slotTransform.gameObject.SetActive(false);
           
			if (storageType == StorageType.Crew)
			{
                
				newEmptySlot.transform.SetParent(crewInventoryScrollContainer.transform,false);
			}
			else
			{
                newEmptySlot.transform.SetParent(partsInventoryScrollContainer.transform, false);

            }

            slotTransform.SetSiblingIndex(zorder);

        }
        slotTransform.gameObject.SetActive(true);

    }
	
	private void SetExpandStorageButton()
	{
		Transform slotTransform = null;
		
		if (storageType == StorageType.Crew)
		{
			slotTransform = crewInventoryScrollContainer.transform.Find("Expand Storage Button");
		}
		else
		{
			slotTransform = partsInventoryScrollContainer.transform.Find("Expand Storage Button");
		}
		
		// Expects a child named "Expand Storage Button" in the container, because there is no null
		// check. Moving it last keeps it after every icon and blank slot.
		slotTransform.SetAsLastSibling();

        ExpandSlotButton expandSlotButton = slotTransform.GetComponent<ExpandSlotButton>();
        // Tells the button which capacity it expands, following the current mode.
        expandSlotButton.storageType = storageType;
        Debug.Log(expandSlotButton + ";" + storageType);
    }

    private IEnumerator LoadSlotIcon(EquipmentItem ei)
	{
        EquipmentNewGUIIcon eicon = ei.iconNew;

		string iconName = ei.inventory.item.iconName;
        
        // Crew icons load from a "Thumb/" path as crew textures, and all other items load as
        // equipment textures.
        if (ei.inventory.itemType == 5)
        {
            StartCoroutine(
                Utils.SetTextureAssetBundle("Thumb/"+iconName, eicon.sprt, Utils.TextureType.Crew));
        }
		else{


            StartCoroutine(Utils.SetTextureAssetBundle(iconName, eicon.sprt, Utils.TextureType.Equipment));
        }
        yield return null;
	}


    private void SetSlot(EquipmentItem ei, int zorder)
    {
        GameObject newIcon;
        EquipmentNewGUIIcon eicon;

        // An icon is made once per EquipmentItem and cached in iconNew. The level label, rarity
        // stars and parent container are set only when it is created. Sibling order and the
        // per-call fields below are refreshed on every call.
        if (ei.iconNew != null)
        {
            eicon = ei.iconNew;
            newIcon = eicon.thisObject;

            newIcon.SetActive(true);
        }
        else
        {
            GameObject newIconPrefab = Instantiate(inventoryIconPrefab);
            eicon = newIconPrefab.GetComponent<EquipmentNewGUIIcon>();
            ei.iconNew = eicon;
            newIcon = eicon.thisObject;

            newIcon.SetActive(true);

            eicon.isEquippable = false;
                        
            // Items at or above their rarity's maximum level show the localized "MAX" text in
            // place of a number.
            if (ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
                eicon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            else
                eicon.levelLabel.text = ei.inventory.level.ToString();
            
            eicon.equipmentItem = ei;
            eicon.SetRarityStars(ei.inventory.rarity);

            if (storageType == StorageType.Crew)
            {
                newIconPrefab.transform.SetParent(crewInventoryScrollContainer.transform,false);
            }
            else
            {
                newIconPrefab.transform.SetParent(partsInventoryScrollContainer.transform,false);
            }
        }
        eicon.thisObject.transform.SetSiblingIndex(zorder);

        // Remove all highlights
        eicon.hightlightImage.SetActive(false);
        eicon.tickImage.SetActive(false);
        eicon.equipmentItem = ei;
        eicon.inventory = ei.inventory;
        eicon.inventoryId = ei.inventory.id;
        eicon.isEquipped = ei.isEquipped;
    }

	private int GetSelectedItemSalePrice()
	{
		int price = 0;
		foreach (KeyValuePair<long, EquipmentItem> entry in selectedSellItems)
		{
			// Prices are read from GameState's inventory entries, not from the cached items. This
			// total is used only for the confirmation text; the amount credited comes from the
			// server reply.
			price += GameState.me.inventory[entry.Key].GetSellPrice();
		}
		return price;
	}

	/// <summary>
	/// Sell button
	/// </summary>
	public void SellButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		// Does nothing when no items are selected.
		if (selectedSellItems.Count <= 0)
			return;

		int quantity = selectedSellItems.Count;
		int price = GetSelectedItemSalePrice();

		string sellText = string.Empty;
		string sellName = string.Empty;

		if (storageType == StorageType.Crew)
		{
			// The same sale is worded as dismissing crew or selling parts, depending on the
			// current mode.
			sellText = LocalizationPackage.Language.Get("DISMISS", "General");
            sellName = LocalizationPackage.Language.Get("CREW", "Game Terms");
		}
		else
		{
			sellText = LocalizationPackage.Language.Get("SELL", "General");
			sellName = LocalizationPackage.Language.Get("PARTS", "Game Terms");
		}

        string message = string.Format(LocalizationPackage.Language.Get("SELL_A_B_FOR_C_CREDITS", "General"), sellText, quantity, sellName, string.Format("{0:n0}", price)) + "?";
		MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Confirm, SellSelectedItems);
	}

	/// <summary>
	/// Sell & dismiss items
	/// </summary>
	private void SellSelectedItems()
	{
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		// The list is a JSON array with one object per selected item and its id as a string, for
		// example [{"Id":"17"},{"Id":"42"}].
		form.AddField("sellList", SelectedItemDataToJSONString());

        BgServer.CreatePost("player/inventory/sell_list_str", form, null, true).Subscribe(
            x =>
            {
                SellSelectedItemsResult(x);
            },
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error Sell Items", true);
            }
            );
	}

	private void SellSelectedItemsResult(string result)
    {
        MessageControllerNew.Hide();

        JSONNode jsonNode = JSONNode.Parse(result);

		// Success requires Status exactly "1" and a Price field. On anything else the raw reply is
		// shown and nothing is removed.
		if (jsonNode["Status"] == null || jsonNode["Status"].Value != "1" || jsonNode["Price"] == null)
		{
			MessageControllerNew.ShowMessage("Error selling item. Error Code: " + result, MessageControllerNew.Type.Close);
			return;
		}

		int price = jsonNode["Price"].AsInt;
		// Credits grow by the price the server reports, not by the total shown in the
		// confirmation.
		GameState.me.credits += price;

		#region NOTIFICATION
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.AutoClose);
		#endregion

		// Remove items
		foreach (KeyValuePair<long, EquipmentItem> entry in selectedSellItems)
		{
			// Remove inventory item from player
			GameState.me.inventory.Remove(entry.Key);
			// Each RemoveItem call rebuilds the whole grid, so selling n items rebuilds it n
			// times. The GameState entry is already removed by this point, so RemoveItem's own
			// removal finds nothing to do.
			RemoveItem(entry.Key);
		}

		selectedSellItems = new Dictionary<long, EquipmentItem>();
		// Update text count
		sellQuantityText.text = "0 / " + MAX_SELL_ITEMS;
	}
	
	/// <summary>
	/// Get JSON string for selected sell item data
	/// </summary>
	/// <returns></returns>
	private string SelectedItemDataToJSONString()
	{
		string js = string.Empty;
		JSONObject data;
		JSONObject items = new JSONObject(JSONObject.Type.ARRAY);
		
		foreach (KeyValuePair<long, EquipmentItem> entry in selectedSellItems)
		{
			data = new JSONObject(JSONObject.Type.OBJECT);
			// Ids are sent as strings rather than numbers. The array order follows the
			// dictionary's enumeration order.
			data.AddField("Id", entry.Value.inventory.id.ToString());
			items.Add(data);
		}
		
		js = items.ToString();
		
		return js;
	}

	/// <summary>
	/// Select an item
	/// </summary>
	/// <param name="equipmentItem"></param>
	public void SelectItemForSelling(EquipmentItem equipmentItem)
	{
		// At the cap, only new selections are refused and play the cancel sound. Deselecting an
		// already selected item still goes through.
		if (selectedSellItems.Count >= MAX_SELL_ITEMS && equipmentItem.isSelected == false)
		{
			AudioManager.current.play_sfx("UI/sfx_ui_cancel");
			return;
		}

		// Toggles the item: its flag, its highlight and its place in the dictionary always change
		// together.
		equipmentItem.isSelected = !equipmentItem.isSelected;
		equipmentItem.iconNew.hightlightImage.SetActive(equipmentItem.isSelected);

		if (equipmentItem.isSelected)
		{
			selectedSellItems.Add(equipmentItem.inventory.id, equipmentItem);
		}
		else if (selectedSellItems.ContainsKey(equipmentItem.inventory.id))
		{
			selectedSellItems.Remove(equipmentItem.inventory.id);
		}

		// The sell button is enabled only while at least one item is selected.
		if (selectedSellItems.Count > 0)
		{
			sellButton.interactable = true;
		}
		else
		{
			sellButton.interactable = false;
		}

		sellQuantityText.text = selectedSellItems.Count + " / " + MAX_SELL_ITEMS;
	}

	/// <summary>
	/// Remove an item
	/// </summary>
	public void RemoveItem(long inventoryId)
	{
		// Ids that are not cached are ignored.
		if (inventoryItems.ContainsKey(inventoryId))
		{
			// ResetSlots runs before the cache removal because it can only hide icons it still
			// finds in the cache. The removed item's icon stays in the container, inactive.
			ResetSlots();
			inventoryItems.Remove(inventoryId);

			if (GameState.me.inventory.ContainsKey(inventoryId))
			{
				GameState.me.inventory.Remove(inventoryId);
			}

			// Rebuilds the grid and slot counter without the item, then refreshes the credits
			// display with the current balance.
			PopulateInventoryPanel();
			ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
        }
    }
    #endregion

    public void CloseStoragePanelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        CloseStoragePanel();
    }

    private void CloseStoragePanel()
    {
        // Only the outer panel is hidden. The next Open call resets the inner panels it needs.
        storageMainPanel.SetActive(false);
    }
    public void UpdateUITranslations()
    {
        // Any failure, such as an unassigned Text field, is logged as a warning so the panel still
        // opens. The assignments after the failing one are skipped.
        try
        {
            txtStorageSelectTitle.text = LocalizationPackage.Language.Get("STORAGE", "General");
            txtStorageSelectDesc.text = LocalizationPackage.Language.Get("MANAGE_YOUR_EXCESS_ITEMS", "General");

            txtReservesSelectTitle.text = LocalizationPackage.Language.Get("CREW_RESERVES", "General");
            txtReservesSelectDesc.text = LocalizationPackage.Language.Get("MANAGE_YOUR_RESERVE_CREW", "General");

            txtSlotCapacity.text = LocalizationPackage.Language.Get("CAPACITY", "General") + ":";
            txtSelected.text = LocalizationPackage.Language.Get("SELECTED", "General")+":";
            txtSellButton.text = LocalizationPackage.Language.Get("SELL", "General");

            txtBaseSelectTitle.text = LocalizationPackage.Language.Get("BASE", "General");
            txtBaseSelectDesc.text = LocalizationPackage.Language.Get("BASE_DESCRIPTION", "General");

            txtResearchSelectTitle.text = LocalizationPackage.Language.Get("EQUIPMENT", "General");
            txtResearchSelectDesc.text = LocalizationPackage.Language.Get("EQUIPMENT_DESCRIPTION", "General") + " ("+ LocalizationPackage.Language.Get("COMING_SOON", "General") +")";

            txtCreditsStorageTitle.text = LocalizationPackage.Language.Get("CREDITS", "General") + " " + LocalizationPackage.Language.Get("STORAGE", "General");
            txtMineralStorageTitle.text = LocalizationPackage.Language.Get("MINERAL", "General") + " " + LocalizationPackage.Language.Get("STORAGE", "General");
            
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex);
        }

    }

}
