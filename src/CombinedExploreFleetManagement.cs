/*
 * The panel works with two sets of FleetManageShipIcon: list icons, one per owned ship, rebuilt by
 * Show, and the fixed formation slots. Placing a ship links a list icon and a slot both ways
 * (slot.shiplink, icon.formationSlotHolderlink and isEquipped), and PlaceInSlot and RemoveFromSlot
 * keep both sides in step. A slot's index and its grid place match as index = row * MAX_COL + col
 * throughout. Show must run before JSONStringToPlayerFleetData, which finds ships among the list
 * icons; RefreshAll redraws after each change.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sortie map's fleet panel, opened before an attack: the player's ships are listed, and a tap
/// puts a ship in the first free place of the player's formation (CombatState.MAX_ROW ×
/// MAX_COL), or takes it out again; the enemy's formation is shown beside it. The formation is
/// kept in PlayerPrefs under playerPrefFleetName ("explore_fleet" or "pvp_fleet") as the JSON
/// sent with the attack: [{"PlayerShipId", "Row", "Col"}, ...].
/// </summary>
public class CombinedExploreFleetManagement : MonoBehaviour
{
	public static CombinedExploreFleetManagement current;
	public static string playerPrefFleetName = "explore_fleet";

	public GameObject mainPanel;
	public Button btnAttack;
	public GameObject shipListHolder;
	public FleetManageShipIcon[] playerSlots;
	public FleetManageShipIcon[] enemySlots;

	public List<PlayerShip> enemyShips = new List<PlayerShip>();
	public List<PlayerFleetShip> enemyFleetShips = new List<PlayerFleetShip>();

	List<FleetManageShipIcon> shipIcons = new List<FleetManageShipIcon>();

	void Awake()
	{
		current = this;
		// Slots are numbered row by row: with MAX_COL of 3, slot 4 is row 1, col 1.
		for (int i = 0; i < playerSlots.Length; i++) {
			playerSlots[i].row = i / CombatState.MAX_COL;
			playerSlots[i].col = i % CombatState.MAX_COL;
		}
		for (int i = 0; i < enemySlots.Length; i++) {
			enemySlots[i].row = i / CombatState.MAX_COL;
			enemySlots[i].col = i % CombatState.MAX_COL;
		}
		mainPanel.SetActive(false);
	}

	public void Show()
	{
		// Old icons are destroyed and the slots emptied, so a reopened panel starts with no
		// formation until JSONStringToPlayerFleetData loads one.
		foreach (FleetManageShipIcon icon in shipIcons) {
			Destroy(icon.gameObject);
		}
		shipIcons.Clear();
		foreach (FleetManageShipIcon slot in playerSlots) {
			slot.ship = null;
			slot.shiplink = null;
		}

		foreach (KeyValuePair<long, PlayerShip> entry in GameState.me.ships) {
			PlayerShip ps = entry.Value;
			GameObject go = Instantiate(Resources.Load("GUI/ExploreCombined/Fleet Manage Ship Icon", typeof(GameObject))) as GameObject;
			go.name = "Ship" + ps.id;
			go.transform.SetParent(shipListHolder.transform, false);
			FleetManageShipIcon icon = go.GetComponent<FleetManageShipIcon>();
			icon.id = ps.id;
			icon.ship = ps;
			icon.isEquipped = false;
			icon.formationSlotHolderlink = null;
			icon.hasWeapons = HasWeapons(ps);
			// The lambda captures this pass's own icon variable, so each button reports its own
			// ship.
			go.GetComponent<Button>().onClick.AddListener(() => ShipIconClick(icon));
			shipIcons.Add(icon);
		}

		btnAttack.interactable = true;
		mainPanel.SetActive(true);
		RefreshAll();
	}

	public void Hide()
	{
		mainPanel.SetActive(false);
	}

	public bool IsActive()
	{
		return mainPanel.activeInHierarchy;
	}

	/// <summary>
	/// True when any inventory item on this ship is of weapon type with status 2; the result is
	/// stored on the icon when it is built and not updated later in this class.
	/// </summary>
	static bool HasWeapons(PlayerShip ps)
	{
		foreach (KeyValuePair<long, PlayerInventory> item in GameState.me.inventory) {
			if (item.Value.shipId == ps.id && item.Value.itemType == (int)Item.Type.Weapon && item.Value.status == 2) {
				return true;
			}
		}
		return false;
	}

	public void ShipIconClick(FleetManageShipIcon icon)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		if (icon.isEquipped) {
			RemoveFromSlot(icon.formationSlotHolderlink);
		} else {
			// Array order is row by row, so a new ship takes the lowest free row, then the
			// leftmost column.
			FleetManageShipIcon slot = System.Array.Find(playerSlots, s => s.ship == null);
			if (slot == null) {
				MessageControllerNew.ShowMessage("Your formation is full.", MessageControllerNew.Type.Close);
				return;
			}
			PlaceInSlot(icon, slot);
		}
		RefreshAll();
	}

	public void FormationSlotClick(FleetManageShipIcon slot)
	{
		if (slot.ship == null) {
			return;
		}
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		RemoveFromSlot(slot);
		RefreshAll();
	}

	void PlaceInSlot(FleetManageShipIcon icon, FleetManageShipIcon slot)
	{
		slot.ship = icon.ship;
		slot.id = icon.id;
		slot.hasWeapons = icon.hasWeapons;
		slot.shiplink = icon;
		icon.formationSlotHolderlink = slot;
		icon.isEquipped = true;
	}

	/// <summary>
	/// Clears the icon's side of the link too, so that ship can be placed again; the slot's id and
	/// hasWeapons are left as they were.
	/// </summary>
	void RemoveFromSlot(FleetManageShipIcon slot)
	{
		if (slot.shiplink != null) {
			slot.shiplink.isEquipped = false;
			slot.shiplink.formationSlotHolderlink = null;
		}
		slot.ship = null;
		slot.shiplink = null;
	}

	void RefreshAll()
	{
		foreach (FleetManageShipIcon icon in shipIcons) {
			icon.Refresh();
		}
		foreach (FleetManageShipIcon slot in playerSlots) {
			slot.Refresh();
		}
	}

	public void LoadEnemyFleet()
	{
		foreach (FleetManageShipIcon slot in enemySlots) {
			slot.ship = null;
		}
		foreach (PlayerFleetShip pfs in enemyFleetShips) {
			// Entries outside the grid are dropped; enemy slots get only the ship, with no link to
			// a list icon.
			int index = pfs.row * CombatState.MAX_COL + pfs.col;
			if (index >= 0 && index < enemySlots.Length) {
				enemySlots[index].ship = pfs.ship;
			}
		}
		foreach (FleetManageShipIcon slot in enemySlots) {
			slot.RefreshEnemy();
		}
	}

	/// <summary>
	/// Only filled slots are written, row by row; nothing is saved to PlayerPrefs here.
	/// </summary>
	public string FleetDataToJSONString()
	{
		JSONObject fleet = new JSONObject(JSONObject.Type.ARRAY);
		foreach (FleetManageShipIcon slot in playerSlots) {
			if (slot.ship == null) {
				continue;
			}
			JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
			entry.AddField("PlayerShipId", slot.ship.id);
			entry.AddField("Row", slot.row);
			entry.AddField("Col", slot.col);
			fleet.Add(entry);
		}
		return fleet.ToString();
	}

	public void JSONStringToPlayerFleetData(string json)
	{
		// An empty argument falls back to the saved formation; an empty save leaves nothing to
		// place.
		if (string.IsNullOrEmpty(json)) {
			json = PlayerPrefs.GetString(playerPrefFleetName, string.Empty);
		}
		foreach (FleetManageShipIcon slot in playerSlots) {
			if (slot.ship != null) {
				RemoveFromSlot(slot);
			}
		}

		bool placed = false;
		JSONNode fleet = string.IsNullOrEmpty(json) ? null : JSON.Parse(json);
		if (fleet != null) {
			for (int i = 0; i < fleet.Count; i++) {
				FleetManageShipIcon icon = shipIcons.Find(s => s.id == fleet[i]["PlayerShipId"].AsLong);
				int index = fleet[i]["Row"].AsInt * CombatState.MAX_COL + fleet[i]["Col"].AsInt;
				// An entry is skipped when its ship is no longer owned, is already placed, lies
				// outside the grid or its slot is taken.
				if (icon == null || icon.isEquipped || index < 0 || index >= playerSlots.Length || playerSlots[index].ship != null) {
					continue;
				}
				PlaceInSlot(icon, playerSlots[index]);
				placed = true;
			}
		}
		// When nothing could be placed, the first ships in list order fill the first slots, e.g.
		// five ships and six slots fill slots 0 to 4.
		if (!placed) {
			for (int i = 0; i < shipIcons.Count && i < playerSlots.Length; i++) {
				PlaceInSlot(shipIcons[i], playerSlots[i]);
			}
		}
		RefreshAll();
	}

	public bool IsValidFleet()
	{
		if (System.Array.Exists(playerSlots, s => s.ship != null)) {
			return true;
		}
		MessageControllerNew.ShowMessage("Place at least one ship in your formation.", MessageControllerNew.Type.Close);
		return false;
	}
}
