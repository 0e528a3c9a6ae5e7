using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu scene: the cover-flow menu with its sub-menus, the fuel bars, the gacha ticket
/// badge, the loading blocker and the slowly turning view of the player's ships. Escape closes
/// the topmost open panel, else asks whether to leave the game.
/// </summary>
public class MainMenuController : MonoBehaviour
{
	public static MainMenuController current;

	public GameObject mainMenuPanel;
	public GameObject[] subMenus;
	public GameObject exitPromptPanel;
	public GameObject loadingBlocker;
	public GameObject gachaResultCanvas;

	public Slider energyBar;
	public Text energyText;
	public Slider energyBarPvp;
	public Text energyPvpText;
	public GameObject gachaAmountBadge;
	public Text gachaAmountText;

	public GameObject camera_parent;
	public bool rotate_camera = true;
	public float rotateSpeed = 2f;
	bool popupOpen;

	void Awake()
	{
		current = this;
	}

	void Start()
	{
		AudioManager.current.play_bgm("BGM/bgm_main_menu", true);
		ShowLoadingBlocker(false);
		gachaResultCanvas.SetActive(false);
		CloseSubMenu(true);
		UpdateEnergyBar();
		UpdateEnergyBarPvp();
		UpdateGachaAmountDisplay();
	}

	void Update()
	{
		if (rotate_camera) {
			camera_parent.transform.Rotate(0f, rotateSpeed * Time.deltaTime, 0f);
		}
		// A message, the item details, the resource shop or the store (a purchase) keeps the key;
		// it counts as open when the last frame ended with it open, as it may close itself first.
		if (Input.GetKeyUp(KeyCode.Escape) && !popupOpen) {
			if (AnnouncementController.current && AnnouncementController.current.mainPanel.activeInHierarchy) {
				AnnouncementController.current.HideButtonClick();
			} else if (IsSubMenuOpen()) {
				CloseSubMenu(true);
			} else {
				exitPromptPanel.SetActive(true);
			}
		}
	}

	void LateUpdate()
	{
		popupOpen = MessageControllerNew.isActive || DetailsController.isActive || ShopPopupController.isActive
			|| PurchaseController.isActive;
	}

	bool IsSubMenuOpen()
	{
		if (exitPromptPanel.activeSelf) {
			return true;
		}
		foreach (GameObject menu in subMenus) {
			if (menu.activeSelf) {
				return true;
			}
		}
		return false;
	}

	public void CloseSubMenu(bool showMainMenu)
	{
		foreach (GameObject menu in subMenus) {
			menu.SetActive(false);
		}
		exitPromptPanel.SetActive(false);
		if (showMainMenu) {
			mainMenuPanel.SetActive(true);
			ResourcesPanel.current.Show();
		}
	}

	public void ExitGame()
	{
		PlayerPrefs.Save();
		Application.Quit();
	}

	public void ShowLoadingBlocker(bool show)
	{
		loadingBlocker.SetActive(show);
	}

	public void ShowGachaResult()
	{
		gachaResultCanvas.SetActive(true);
		mainMenuPanel.SetActive(false);
	}

	public void HideGachaResult()
	{
		gachaResultCanvas.SetActive(false);
		mainMenuPanel.SetActive(true);
	}

	public void UpdateEnergyBar()
	{
		energyBar.maxValue = GameState.me.maxEnergy;
		energyBar.value = GameState.me.energy;
		energyText.text = GameState.me.energy + "/" + GameState.me.maxEnergy;
	}

	public void UpdateEnergyBarPvp()
	{
		energyBarPvp.maxValue = GameState.me.maxEnergyPvp;
		energyBarPvp.value = GameState.me.energyPvp;
		energyPvpText.text = GameState.me.energyPvp + "/" + GameState.me.maxEnergyPvp;
	}

	public void UpdateGachaAmountDisplay()
	{
		int tickets = 0;
		// The ticket ids are GachaController.GachaID: standard and rare crates, regular and elite crew.
		foreach (int gachaId in new int[] { 296, 553, 555, 556 }) {
			tickets += GameState.me.GetItemAmount(gachaId);
		}
		gachaAmountText.text = tickets.ToString();
		gachaAmountBadge.SetActive(tickets > 0);
	}
}
