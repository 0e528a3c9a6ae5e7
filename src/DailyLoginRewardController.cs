/*
 * Shows the daily login reward calendar and claims the day's reward from the server. On Start it
 * builds one icon per configured reward, ticks the days already reached, and opens itself once per
 * server-time day after a short delay. Each time the panel is shown, it posts a claim request. The
 * reply adds each granted item or resource to the player's state, refreshes the matching display
 * and shows a notice. If the reply carries a new login count, it re-ticks the calendar and
 * animates the newest day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginRewardController : MonoBehaviour
{
	/// <summary>
	/// Last instance to run Awake or Start; both assign it.
	/// </summary>
	public static DailyLoginRewardController current;

	public GameObject mainPanel;
	public ScrollRect dailyLoginRewardContainer;
	public GameObject rewardIcon;
	public RawImage creditsImg;
	public RawImage mineralsImg;
	public RawImage gasImg;
	public RawImage unobtainiumImg;

	/// <summary>
	/// Keyed by reward id, which UpdatePlayerDailyLoginProgress compares with the player's login
	/// count.
	/// </summary>
	Dictionary<int, DailyLoginReward> DailyLoginRewardDict;
	Dictionary<int, Item> ItemDict;
	/// <summary>
	/// Only rewards whose clone has an EquipmentNewGUIIcon get an entry here, and progress updates
	/// skip rewards without one.
	/// </summary>
	Dictionary<int, GameObject> DailyLoginRewardIconDict;
	/// <summary>
	/// Raised when a claim reply carries a new login count. It is cleared only once an animator on
	/// the matching icon starts, so it plays at most once per claim.
	/// </summary>
	bool needAnimation = false;
	
	void Start()
	{
		current = this;
		PopulateDailyLoginRewards();

		// The popup opens by itself once per calendar day of server time. The whole date is
		// stored, so the same day number in a later month opens it again.
		string day = GameState.serverTime.ToString("yyyy-MM-dd");
		string prevDay = PlayerPrefs.GetString("daily_login_reward_popup", string.Empty);
		if (day != prevDay) {
			PlayerPrefs.SetString("daily_login_reward_popup", day);
			PlayerPrefs.Save();
			StartCoroutine(ShowDelayed());
		}
	}

	void Awake() 
	{
		current = this;
	}

	void Update()
	{

	}

	IEnumerator ShowDelayed()
	{
		yield return new WaitForSeconds(1.5f);
		
		Show();
	}

	/// <summary>
	/// Every call sends a new claim request, whether it comes from the daily popup or the button.
	/// </summary>
	public void Show()
	{
		if(!mainPanel.activeInHierarchy)
			mainPanel.SetActive(true);

		MainMenuController.current.ShowLoadingBlocker(false);

		PullPlayerDailyLoginReward();

		var animator = mainPanel.GetComponent<GEAnim>();
		if(animator != null)
			animator.MoveIn();
	}

	public void Hide()
	{
        mainPanel.SetActive(false);
	}

	public void ShowButtonClick()
	{
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        Show();
	}

    public void HideButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        Hide();
    } 

	void PopulateDailyLoginRewards() {
		// The template stays hidden. Clones copy its inactive state and are shown only after being
		// placed under the scroll content.
		rewardIcon.SetActive(false);
		// The icons are built only on the first call; later calls just refresh the ticks.
		if(DailyLoginRewardDict == null) {
			DailyLoginRewardDict = new Dictionary<int, DailyLoginReward>();
			DailyLoginRewardIconDict = new Dictionary<int, GameObject>();
			Hashtable dailyRewardTable = GameState.configs["DailyLoginReward"] as Hashtable;
			foreach (DictionaryEntry entry in dailyRewardTable) {
				var dailyLoginReward = entry.Value as DailyLoginReward;
				if(dailyLoginReward == null)
					continue;

				DailyLoginRewardDict.Add(dailyLoginReward.id, dailyLoginReward);

				var icon = Instantiate(rewardIcon);
				var equipmentNewIconGUI = icon.GetComponent<EquipmentNewGUIIcon>();
				if(equipmentNewIconGUI == null)
					continue;

				equipmentNewIconGUI.levelLabel.text = dailyLoginReward.qty.ToString();
				equipmentNewIconGUI.tickImage.SetActive(false);

				// A reward type not listed here keeps the template's texture.
				switch (dailyLoginReward.type) {
				case "credits":
					equipmentNewIconGUI.sprt.texture = creditsImg.texture;
					break;
				case "minerals":
					equipmentNewIconGUI.sprt.texture = mineralsImg.texture;
					break;
				case "gas":
					equipmentNewIconGUI.sprt.texture = gasImg.texture;
					break;
				case "unobtainium":
					equipmentNewIconGUI.sprt.texture = unobtainiumImg.texture;
					break;
				case "item":
					// The item table is indexed the first time an item reward appears and is
					// reused for later ones.
					if(ItemDict == null) {
						ItemDict = new Dictionary<int, Item>();
						Hashtable itemTable = GameState.configs["Item"] as Hashtable;
						foreach (DictionaryEntry entry2 in itemTable) {
							var item = entry2.Value as Item;
							ItemDict.Add(item.id, item);
						}
					}
					if(!ItemDict.ContainsKey(dailyLoginReward.itemId))
						break;
					// The icon texture is loaded from an asset bundle by a coroutine on this
					// component, so it may appear after the icon is shown.
					StartCoroutine(Utils.SetTextureAssetBundle(ItemDict[dailyLoginReward.itemId].iconNameThumb, 
					                                            equipmentNewIconGUI.sprt, 
					                                            ItemDict[dailyLoginReward.itemId].textureType));
					break;
				}

				icon.transform.SetParent(dailyLoginRewardContainer.content.transform, false);
				icon.SetActive(true);

				DailyLoginRewardIconDict.Add(dailyLoginReward.id, icon);
			}
		}
		// Runs on every call, ticking days from GameState.me.dailyLoginCnt before any claim reply
		// has arrived.
		UpdatePlayerDailyLoginProgress();
	}

	void PullPlayerDailyLoginReward() {
		WWWForm w = new WWWForm();
		w.AddField("token", GameState.token);
		
		// The blocker and the hidden calendar are undone on success and on error.
		MainMenuController.current.ShowLoadingBlocker(true);
		dailyLoginRewardContainer.gameObject.SetActive(false);
		// The first handler receives the response text and the second receives the error.
		BgServer.CreatePost("player/dailyloginreward/claim", w).Subscribe(
			x => {
				ProcessPlayerLoginReward(x);
			},
			ex => {
				MainMenuController.current.ShowLoadingBlocker(false);
				dailyLoginRewardContainer.gameObject.SetActive(true);
				BgServer.ErrorResponse(ex, "Error Retrieving Daily Login Reward");
			});
	}

	private static Action<System.Exception> cew;

	void ProcessPlayerLoginReward(string result){
		MainMenuController.current.ShowLoadingBlocker(false);
		dailyLoginRewardContainer.gameObject.SetActive(true);
		var N = JSONNode.Parse(result);
		string translatedResourceName = string.Empty;
		// Each matching key below overwrites the name and quantity. So when a reply holds several
		// gains, the notice names only the last one, for example CreditsGain 100 with GasGain 5
		// shows 5 and the gas name.
		int quantity = 0;
		if(N["items"] != null){
			Utils.DebugLog("items : " + N["items"].ToString());
			for(int i = 0; i < N["items"].Count; i++){
				PlayerInventory playerInventory = new PlayerInventory();
				playerInventory.initInventory(N["items"][i]);
				// Dictionary.Add throws on an inventory id that is already present, and that would
				// stop the rest of the reply from being applied.
				GameState.me.inventory.Add(playerInventory.id, playerInventory);

				translatedResourceName = playerInventory.item.translatedName();
			}
			// For items, the quantity is the number of items while the name is that of the last
			// one: three items show 3 with the third item's name.
			quantity = N["items"].Count;
		}

		if(N["CreditsGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Credit");
			quantity = N["CreditsGain"].AsInt;
			GameState.me.credits += quantity;
			ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		}

		if(N["MineralGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Mineral");
			quantity = N["MineralGain"].AsInt;
			GameState.me.mineral += quantity;
			ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
		}
		
		if(N["GasGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Gas");
			quantity = N["GasGain"].AsInt;
			GameState.me.gas += quantity;
			ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
		}

		if(N["UnobtainiumGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Unobtainium");
			quantity = N["UnobtainiumGain"].AsInt;
			GameState.me.unobtanium += quantity;
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		}
		
		if(N["FuelGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Fuel");
			quantity = N["FuelGain"].AsInt;
			GameState.me.AddExploreEnergy(quantity);
			MainMenuController.current.UpdateEnergyBar();
		}
		
		if(N["FuelPvpGain"] != null){
			translatedResourceName = TranslateUtils.GetTranslatedResourceName("Bounty Contract");
			quantity = N["FuelPvpGain"].AsInt;
			GameState.me.AddPVPEnergy(quantity);
			MainMenuController.current.UpdateEnergyBarPvp();
		}

		// No notice is shown when the reply holds none of the known keys.
		if(translatedResourceName != string.Empty) {
			string rewardText = string.Format(LocalizationPackage.Language.Get("X_ADDED_SUCCESSFULLY", "General"), quantity, translatedResourceName);
			MessageControllerNew.ShowSystemNotice(rewardText);
		}

		// Only this key updates the count and arms the animation; without it the ticks are left as
		// they were.
		if(N["CurrentDailyLogin"] != null){
			GameState.me.dailyLoginCnt = N["CurrentDailyLogin"].AsInt;
			needAnimation = true;
			UpdatePlayerDailyLoginProgress();
		}
	}

	void UpdatePlayerDailyLoginProgress() {
		int currentProgress = GameState.me.dailyLoginCnt;
		foreach (var receivedReward in DailyLoginRewardDict.Values) {
			if(DailyLoginRewardIconDict == null || !DailyLoginRewardIconDict.ContainsKey(receivedReward.id))
				continue;

			var icon = DailyLoginRewardIconDict[receivedReward.id].GetComponent<EquipmentNewGUIIcon>();
			if(icon == null)
				continue;

			// With a count of 3, every reward whose id is 3 or lower is ticked, id 3 also animates
			// if armed, and higher ids are unticked.
			if(receivedReward.id <= currentProgress) {
				icon.tickImage.SetActive(true);

				if(receivedReward.id == currentProgress && needAnimation) {
					var animator = icon.GetComponentInChildren<GEAnim>();
					// If no animator is found, the flag stays set, so a later refresh can still
					// animate.
					if(animator != null) {
						animator.Anim_In_Scale();
						needAnimation = false;
					}
				}
			} else {
				icon.tickImage.SetActive(false);
			}
		}
	}
}
