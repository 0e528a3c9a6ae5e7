/*
 * Runs the hangar's power-up flow for one target, which is either a player ship or an inventory
 * entry. OpenEnhancePanel resolves the target and fills a list of stored entries that may be fed
 * to it. Each selection toggle changes selectedFeedItems and re-runs UpdateEnhanceDisplay, which
 * previews the outcome through GetResult. A confirmed enhance posts to player/powerup, and
 * EnhanceResult writes the server's values into GetState.me and drops the fed entries. At most one
 * of targetShip and targetInventory is set, and the Get* helpers treat a non-null targetShip as
 * the ship case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

/// <summary>
/// The hangar's power-up panel. Upgrade feeds stored parts to an item or a ship, or stored crew to
/// a crew member, and the target gains their XP up to its level cap. Evolve feeds one stored crew
/// member of the same rarity to a crew member at its level cap, and the target gains a rarity star.
/// The player picks what to feed, sees the result, confirms, and the server's reply is applied to
/// GameState.me. The hangar's equipment panel and ship model are hidden while the panel is open and
/// shown again when it closes.
/// </summary>
public class PowerupController : MonoBehaviour
{
	/// <summary>
	/// Each feed adds this much XP per rarity star, plus its own accumulated xp (see GetResult).
	/// </summary>
	public const int FEED_XP_PER_RARITY = 125;
	/// <summary>
	/// The credit fee is charged per fed entry and does not depend on the feed's rarity or level.
	/// </summary>
	public const int CREDITS_PER_FEED = 100;
	/// <summary>
	/// Upgrade accepts up to this many feeds, while Evolve accepts one (GetMaxFeedItems).
	/// </summary>
	private const int MAX_FEED_ITEMS = 10;
	/// <summary>
	/// Only entries in storage can be fed, so equipped parts and crew are never consumed.
	/// </summary>
	private const int STATUS_STORED = 1;
	/// <summary>
	/// The part Item.Type values (weapon, armor, shield, engine) that Ship and Item targets accept.
	/// </summary>
	private static readonly int[] PART_TYPES = new int[] { 1, 2, 3, 4 };

	/// <summary>
	/// Set in Awake so other scripts can reach the panel.
	/// </summary>
	public static PowerupController current;

	public enum EnhanceType
	{
		Ship,
		Crew,
		Item
	}

	public enum EnhanceMode
	{
		Upgrade,
		Evolve
	}

	public GameObject powerupPanel;
	public GameObject powerupMainPanel;
	public GameObject resultsPanel;

	public Text inventoryPanelTitleLabel;
	public Text itemNameLabel;
	public Text itemStatsLabel;
	public Text itemBuffedStatsLabel;
	public Text itemCreditsFeeLabel;
	public Text selectedQuantityText;
	public PowerupIcon upgradeItemIcon;
	public Button enhanceButton;
	public Text enhanceButtonText;
	public GameObject inventoryScrollContainer;
	public GameObject enhanceItemPrefab;

	public Text resultsLevelText;
	public Slider resultsXPSlider;
	public GameObject resultsRarityPanel;
	public RawImage resultsItemRawImage;

	private EnhanceType enhanceType;
	private EnhanceMode enhanceMode;
	private PlayerInventory targetInventory;
	private PlayerShip targetShip;
	private ItemSort.Type sortType = ItemSort.Type.None;
	private List<PlayerInventory> inventoryItemsOrdered = new List<PlayerInventory>();
	/// <summary>
	/// A pool of icons keyed by inventory id, kept across openings; PopulateInventory hides them
	/// all, and SetSlot reactivates only those still eligible.
	/// </summary>
	private Dictionary<long, PowerupIcon> inventoryIcons = new Dictionary<long, PowerupIcon>();
	private Dictionary<long, PlayerInventory> selectedFeedItems = new Dictionary<long, PlayerInventory>();

	private void Awake()
	{
		current = this;
		// The prefab is only a template; SetSlot activates each clone.
		enhanceItemPrefab.SetActive(false);
		powerupPanel.SetActive(false);
	}

	/// <summary>
	/// The id is read as a player ship id when enhanceType is Ship and as an inventory id
	/// otherwise.
	/// </summary>
	public void OpenEnhancePanel(EnhanceType enhanceType, EnhanceMode enhanceMode, long inventoryOrShipId)
	{
		this.enhanceType = enhanceType;
		this.enhanceMode = enhanceMode;
		targetShip = null;
		targetInventory = null;
		if (enhanceType == EnhanceType.Ship)
		{
			GameState.me.ships.TryGetValue(inventoryOrShipId, out targetShip);
		}
		else
		{
			GameState.me.inventory.TryGetValue(inventoryOrShipId, out targetInventory);
		}

		// A target without its Ship or Item config is rejected, because the name, icon and stats
		// below need it.
		if ((targetShip == null || targetShip.ship == null) && (targetInventory == null || targetInventory.item == null))
		{
			ClosePowerupPanel();
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CANNOT_POWER_UP", "General", "This can't be powered up."), MessageControllerNew.Type.Close);
			return;
		}

		EquipmentController.current.equipmentPanel.SetActive(false);
		EquipmentController.current.shipModelHolder.SetActive(false);
		powerupPanel.SetActive(true);
		powerupMainPanel.SetActive(true);
		resultsPanel.SetActive(false);

		inventoryPanelTitleLabel.text = LocalizationPackage.Language.Get("SELECT_COMPONENTS", "General", "SELECT COMPONENTS");
		if (enhanceMode == EnhanceMode.Evolve)
		{
			enhanceButtonText.text = LocalizationPackage.Language.Get("EVOLVE", "General", "EVOLVE");
		}
		else
		{
			enhanceButtonText.text = LocalizationPackage.Language.Get("POWER_UP", "General", "POWER UP");
		}

		ShowIcon(upgradeItemIcon.iconImage, upgradeItemIcon.levelLabel);
		// Each opening starts with an empty selection.
		selectedFeedItems = new Dictionary<long, PlayerInventory>();
		PopulateInventory();
	}

	private void PopulateInventory()
	{
		// The order matters: filter, hide every pooled icon, sort, then redraw. Icons for entries
		// that are no longer eligible stay hidden.
		inventoryItemsOrdered = GameState.me.inventory.Values.Where(CanFeed).ToList();
		ResetInventory();
		SortInventory();
		GenerateInventoryIcons(true);
		UpdateEnhanceDisplay();
	}

	private bool CanFeed(PlayerInventory inventory)
	{
		// The target itself, equipped entries and entries without config are never offered.
		if (inventory == targetInventory || inventory.status != STATUS_STORED || inventory.item == null)
			return false;

		if (enhanceType == EnhanceType.Crew)
		{
			if (inventory.itemType != (int)Item.Type.Crew)
				return false;
			// Evolve only takes crew of the target's own rarity, so a rarity 3 target accepts only
			// rarity 3 crew.
			return enhanceMode == EnhanceMode.Upgrade || inventory.rarity == targetInventory.rarity;
		}
		return PART_TYPES.Contains(inventory.itemType);
	}

	public void ResetInventory()
	{
		foreach (KeyValuePair<long, PowerupIcon> entry in inventoryIcons)
		{
			entry.Value.gameObject.SetActive(false);
		}
	}

	public void SortInventory(ItemSort.Type sortType = ItemSort.Type.None)
	{
		// None keeps the previously chosen order, which is what PopulateInventory relies on when
		// it passes no argument.
		if (sortType != ItemSort.Type.None)
		{
			this.sortType = sortType;
		}

		switch (this.sortType)
		{
			case ItemSort.Type.Level:
				// Ties end on id, so equal entries keep a stable order between refreshes.
				inventoryItemsOrdered = inventoryItemsOrdered.OrderByDescending(o => o.level)
					.ThenByDescending(o => o.rarity)
					.ThenByDescending(o => o.xp)
					.ThenBy(o => o.id).ToList();
				break;
			case ItemSort.Type.Rarity:
				inventoryItemsOrdered = inventoryItemsOrdered.OrderByDescending(o => o.rarity)
					.ThenByDescending(o => o.level)
					.ThenByDescending(o => o.xp)
					.ThenBy(o => o.id).ToList();
				break;
			default:
				inventoryItemsOrdered = inventoryItemsOrdered.OrderBy(o => o.id).ToList();
				break;
		}
	}

	public void GenerateInventoryIcons(bool refresh = false)
	{
		for (int i = 0; i < inventoryItemsOrdered.Count; i++)
		{
			SetSlot(inventoryItemsOrdered[i], i, refresh);
		}
	}

	private void SetSlot(PlayerInventory inventory, int order, bool refresh)
	{
		PowerupIcon icon;
		// An icon is created once per inventory id, and refresh is forced so a new icon gets its
		// label and texture.
		if (!inventoryIcons.TryGetValue(inventory.id, out icon))
		{
			GameObject newIcon = Instantiate(enhanceItemPrefab);
			newIcon.name = "PowerupIcon" + inventory.id;
			newIcon.transform.SetParent(inventoryScrollContainer.transform, false);
			icon = newIcon.GetComponent<PowerupIcon>();
			inventoryIcons[inventory.id] = icon;
			refresh = true;
		}
		icon.gameObject.SetActive(true);
		// The position in the scroll list follows the sorted order.
		icon.transform.SetSiblingIndex(order);
		icon.inventory = inventory;
		icon.hightlightImage.SetActive(selectedFeedItems.ContainsKey(inventory.id));

		// Without refresh only position and highlight change, which avoids reloading the texture.
		if (refresh)
		{
			icon.levelLabel.text = LevelText(inventory.level, Rarity.GetMaxLevel(inventory.rarity));
			StartCoroutine(Utils.SetTextureAssetBundle(inventory.item.iconNameThumb, icon.iconImage, inventory.item.textureType));
		}
	}

	public void SelectFeedItem(PowerupIcon icon)
	{
		PlayerInventory inventory = icon.inventory;
		// Clicks on icons whose entry is not in the current eligible list are ignored.
		if (!inventoryItemsOrdered.Contains(inventory))
			return;

		bool selected = !selectedFeedItems.ContainsKey(inventory.id);
		// Adding past the limit plays the cancel sound and changes nothing; removing is always
		// allowed.
		if (selected && selectedFeedItems.Count >= GetMaxFeedItems())
		{
			AudioManager.current.play_sfx("UI/sfx_ui_cancel");
			return;
		}

		AudioManager.current.play_sfx("UI/sfx_ui_select_item");
		if (selected)
		{
			selectedFeedItems.Add(inventory.id, inventory);
		}
		else
		{
			selectedFeedItems.Remove(inventory.id);
		}
		icon.hightlightImage.SetActive(selected);
		UpdateEnhanceDisplay();
	}

	private int GetMaxFeedItems()
	{
		return enhanceMode == EnhanceMode.Evolve ? 1 : MAX_FEED_ITEMS;
	}

	private void UpdateEnhanceDisplay()
	{
		int level = GetTargetLevel();
		int rarity = GetTargetRarity();
		int newXp, newLevel, newRarity;
		GetResult(out newXp, out newLevel, out newRarity);

		itemNameLabel.text = GetTargetName();

		string stats = LocalizationPackage.Language.Get("LV", "General", "Lv") + " " + level + " / " + GetMaxLevel(rarity) + "\n";
		stats += LocalizationPackage.Language.Get("EXP", "General", "EXP") + ": " + GetTargetXp() + "\n";
		string buffedStats = string.Empty;
		// A rarity gain shows the new level cap; otherwise a level gain shows as, for example, "+
		// 2".
		if (newRarity != rarity)
		{
			buffedStats += "/ " + GetMaxLevel(newRarity);
		}
		else if (newLevel != level)
		{
			buffedStats += "+ " + (newLevel - level);
		}
		buffedStats += "\n" + (newXp != GetTargetXp() ? "+ " + (newXp - GetTargetXp()) : string.Empty) + "\n";

		Dictionary<string, float> statsNow = GetStatsVal(level, rarity);
		Dictionary<string, float> statsAfter = GetStatsVal(newLevel, newRarity);
		foreach (KeyValuePair<string, float> entry in statsNow)
		{
			// Stats that do not apply to this part type are left out of both columns.
			if (IsHiddenStat(entry.Key))
				continue;
			stats += Utils.translatedItemStatName(entry.Key) + ": " + FormatStat(entry.Key, entry.Value) + "\n";
			// Both dictionaries come from the same ship or item, so they hold the same keys.
			float after = statsAfter[entry.Key];
			buffedStats += (after != entry.Value ? "> " + FormatStat(entry.Key, after) : string.Empty) + "\n";
		}
		itemStatsLabel.text = stats;
		itemBuffedStatsLabel.text = buffedStats;

		itemCreditsFeeLabel.text = string.Format("{0:n0}", GetCost());
		selectedQuantityText.text = selectedFeedItems.Count + " / " + GetMaxFeedItems();
		// The button needs at least one feed and a target that can still be enhanced.
		enhanceButton.interactable = selectedFeedItems.Count > 0 && CanEnhance();
	}

	private bool CanEnhance()
	{
		int rarity = GetTargetRarity();
		if (enhanceMode == EnhanceMode.Evolve)
		{
			// Evolve only works on crew already at its level cap, with rarity at least
			// MIN_CREW_EVOLVE_RARITY and below MAX_CREW_EVOLVE_RARITY.
			return enhanceType == EnhanceType.Crew && GetTargetLevel() >= GetMaxLevel(rarity)
				&& rarity >= Rarity.MIN_CREW_EVOLVE_RARITY && rarity < Rarity.MAX_CREW_EVOLVE_RARITY;
		}
		// Upgrade only works below the level cap.
		return GetTargetLevel() < GetMaxLevel(rarity);
	}

	private void GetResult(out int newXp, out int newLevel, out int newRarity)
	{
		int xp = GetTargetXp();
		int level = GetTargetLevel();
		int rarity = GetTargetRarity();
		newXp = xp;
		newLevel = level;
		newRarity = rarity;
		if (selectedFeedItems.Count == 0)
			return;

		if (enhanceMode == EnhanceMode.Evolve)
		{
			// The Evolve preview raises rarity by one and leaves level and XP as they are.
			newRarity = rarity + 1;
			return;
		}

		int maxLevel = GetMaxLevel(rarity);
		// For example, a rarity 2 feed with 0 xp and a rarity 0 feed with 50 xp give 250 + (125 +
		// 50) = 425.
		int gain = selectedFeedItems.Values.Sum(o => FEED_XP_PER_RARITY * Math.Max(1, o.rarity) + o.xp);
		// XP is capped at the total needed for the cap level and never drops below the current
		// value; level follows from that XP, held between the current level and the cap.
		newXp = Math.Max(xp, Math.Min(xp + gain, Level.GetXpByLevel2(maxLevel)));
		newLevel = Math.Max(level, Math.Min(Level.GetLevelByXp2(newXp), maxLevel));
	}

	private int GetCost()
	{
		// For example, three feeds cost 300 credits.
		return selectedFeedItems.Count * CREDITS_PER_FEED;
	}

	public void EnhanceButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		if (selectedFeedItems.Count <= 0 || !CanEnhance())
			return;

		int cost = GetCost();
		// Client-side check on the cached balance; the server makes the real decision.
		if (cost > GameState.me.credits)
		{
			MessageControllerNew.ShowMessage(
				LocalizationPackage.Language.Get("INSUFFICIENT", "General", "Insufficient") + " " + LocalizationPackage.Language.Get("CREDITS", "General", "Credits") + ". " +
				LocalizationPackage.Language.Get("YOU_NEED", "General", "You need") + ": " + string.Format("{0:n0}", cost) + " " +
				LocalizationPackage.Language.Get("CREDITS", "General", "Credits") + ". ",
				MessageControllerNew.Type.Close);
			return;
		}

		string action = enhanceMode == EnhanceMode.Evolve
			? LocalizationPackage.Language.Get("EVOLVE_TITLE_CASE", "General", "Evolve")
			: LocalizationPackage.Language.Get("POWER_UP_TITLE_CASE", "General", "Power up");
		string message = string.Format(LocalizationPackage.Language.Get("A_B_USING_C_COMPONENTS_FOR_D_CREDITS", "General", "{0} {1} using {2} component(s) for {3} credits"),
			action, GetTargetName(), selectedFeedItems.Count, string.Format("{0:n0}", cost)) + "?";
		// DoEnhance runs only if the player confirms.
		MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Confirm, DoEnhance);
	}

	private void DoEnhance()
	{
		// This message has no close button and stays up until EnhanceResult hides it.
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General", "Loading") + "...", MessageControllerNew.Type.NoClose);

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("type", enhanceType.ToString());
		form.AddField("mode", enhanceMode.ToString());
		form.AddField("targetId", (targetShip != null ? targetShip.id : targetInventory.id).ToString());
		form.AddField("feedList", SelectedItemDataToJSONString());

		BgServer.CreatePost("player/powerup", form, null, true).Subscribe(
			x =>
			{
				EnhanceResult(x);
			},
			ex =>
			{
				BgServer.ErrorResponse(ex, "Error Power Up", true);
			}
			);
	}

	private string SelectedItemDataToJSONString()
	{
		// feedList is a JSON array of {"Id": "<inventory id>"} objects, with the ids as strings.
		JSONObject items = new JSONObject(JSONObject.Type.ARRAY);
		foreach (KeyValuePair<long, PlayerInventory> entry in selectedFeedItems)
		{
			JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
			data.AddField("Id", entry.Key.ToString());
			items.Add(data);
		}
		return items.ToString();
	}

	private void EnhanceResult(string result)
	{
		MessageControllerNew.Hide();

		JSONNode jsonNode = BgServer.HasError(result);
		// A null node means the reply carried an error, and no state is changed.
		if (jsonNode == null)
			return;

		// The server's values are applied, not the preview; a ship reply's rarity is not read.
		if (targetShip != null)
		{
			targetShip.xp = jsonNode["Xp"].AsInt;
			targetShip.level = jsonNode["Level"].AsInt;
		}
		else
		{
			targetInventory.xp = jsonNode["Xp"].AsInt;
			targetInventory.level = jsonNode["Level"].AsInt;
			targetInventory.rarity = jsonNode["Rarity"].AsInt;
		}
		GameState.me.credits = jsonNode["Credits"].AsInt;

		// Iterates a copy of the keys. Each fed entry leaves the player's inventory and the icon
		// pool.
		foreach (long inventoryId in selectedFeedItems.Keys.ToList())
		{
			GameState.me.inventory.Remove(inventoryId);
			PowerupIcon icon;
			if (inventoryIcons.TryGetValue(inventoryId, out icon))
			{
				Destroy(icon.gameObject);
				inventoryIcons.Remove(inventoryId);
			}
			// The hangar drops the entry fed away from its own lists.
			EquipmentController.current.RemoveItem(inventoryId);
		}
		// The selection is emptied so the next preview and the fee start from zero.
		selectedFeedItems = new Dictionary<long, PlayerInventory>();

		if (ResourcesPanel.current != null)
		{
			ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		}
		ShowResults();
	}

	private void ShowResults()
	{
		AudioManager.current.play_sfx("sfx_charge", false);

		powerupMainPanel.SetActive(false);
		resultsPanel.SetActive(true);

		int level = GetTargetLevel();
		int rarity = GetTargetRarity();
		resultsLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General", "Level") + " " + level;
		// At the cap, the XP bar is shown full.
		if (level >= GetMaxLevel(rarity))
		{
			resultsXPSlider.maxValue = 1;
			resultsXPSlider.value = 1;
		}
		else
		{
			// Otherwise the bar spans this level's XP range and shows progress within it.
			resultsXPSlider.maxValue = Level.GetXpByLevel2(level + 1) - Level.GetXpByLevel2(level);
			resultsXPSlider.value = GetTargetXp() - Level.GetXpByLevel2(level);
		}

		// Rarity stars appear only for inventory targets; star i lights when rarity is at least
		// i+1, so rarity 3 lights the first three.
		resultsRarityPanel.SetActive(targetInventory != null);
		Image[] starIcons = resultsRarityPanel.GetComponentsInChildren<Image>();
		for (int i = 0; i < starIcons.Length; i++)
		{
			starIcons[i].enabled = rarity >= i + 1;
		}
		ShowIcon(resultsItemRawImage, null);
	}

	public void ClosePowerupResultButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");

		resultsPanel.SetActive(false);
		// If the target can still be enhanced, the panel reopens with a refreshed list; otherwise
		// it closes.
		if (CanEnhance())
		{
			powerupMainPanel.SetActive(true);
			ShowIcon(upgradeItemIcon.iconImage, upgradeItemIcon.levelLabel);
			PopulateInventory();
		}
		else
		{
			ClosePowerupPanel();
		}
	}

	public void ClosePowerupPanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		ClosePowerupPanel();
	}

	private void ClosePowerupPanel()
	{
		powerupPanel.SetActive(false);
		EquipmentController.current.equipmentPanel.SetActive(true);
		EquipmentController.current.shipModelHolder.SetActive(true);
		// The hangar shows the target's new stats and level.
		EquipmentController.current.SetCurrentShipDetails();
		// Refreshes the hangar list, which still holds entries after some were fed away.
		EquipmentController.current.UpdateInventoryPanel();
	}

	private void ShowIcon(RawImage image, Text levelLabel)
	{
		// The results image passes no label, so only its texture is set.
		if (levelLabel != null)
		{
			levelLabel.text = LevelText(GetTargetLevel(), GetMaxLevel(GetTargetRarity()));
		}
		if (targetShip != null)
		{
			StartCoroutine(Utils.SetTextureAssetBundle(targetShip.Icon, image, Utils.TextureType.Ship));
		}
		else
		{
			StartCoroutine(Utils.SetTextureAssetBundle(targetInventory.item.iconNameThumb, image, targetInventory.item.textureType));
		}
	}

	private static string LevelText(int level, int maxLevel)
	{
		// At or above the cap the label reads "max" instead of a number.
		return level >= maxLevel ? LocalizationPackage.Language.Get("MAX", "General", "max") : level.ToString();
	}

	private string GetTargetName()
	{
		return targetShip != null ? targetShip.ship.translatedName() : targetInventory.item.translatedName();
	}

	private int GetTargetLevel()
	{
		return targetShip != null ? targetShip.level : targetInventory.level;
	}

	private int GetTargetXp()
	{
		return targetShip != null ? targetShip.xp : targetInventory.xp;
	}

	private int GetTargetRarity()
	{
		// Ships have no rarity; the 0 passes through to helpers that ignore it for ships.
		return targetShip != null ? 0 : targetInventory.rarity;
	}

	private int GetMaxLevel(int rarity)
	{
		return targetShip != null ? Level.MAX_SHIP_LEVEL : Rarity.GetMaxLevel(rarity);
	}

	private Dictionary<string, float> GetStatsVal(int level, int rarity)
	{
		return targetShip != null ? targetShip.GetStatsVal(level) : targetInventory.GetStatsVal(level, rarity);
	}

	private bool IsHiddenStat(string key)
	{
		if (targetInventory == null)
			return false;
		// Armor (2) and engine (4) hide Shield and Recovery, while shield (3) hides Armor and
		// Resist.
		switch (targetInventory.itemType)
		{
			case 2:
			case 4:
				return key == "Shield" || key == "Recovery";
			case 3:
				return key == "Armor" || key == "Resist";
			default:
				return false;
		}
	}

	private static string FormatStat(string key, float value)
	{
		// Percent stats follow the same rule as PlayerInventory.GetStats, but Speed is shown here
		// without a sign.
		if (key == "Accuracy" || key == "Critical" || key == "Evasion")
		{
			return string.Format("{0:#,##0.##}%", value * 100f);
		}
		return string.Format("{0:#,##0.##}", value);
	}
}
