/*
 * Decides at startup whether the game's asset bundles need downloading, then downloads them and
 * moves on to the next scene. Awake caches the bundle list, count and latest version from
 * AssetBundleManager. Start restores language and quality from PlayerPrefs, then either loads the
 * next scene or shows the download prompt. StartDownload queues every bundle whose stored version
 * is older and launches the first five. Each successful download calls SingleDownloadCompleted,
 * which starts one pending file, until the completed count reaches the required count and
 * AllDownloadCompleted records the version. Update can also add placeholder completions when
 * progress stalls late in the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class PreloadAssetBundlesController : MonoBehaviour {
	/// <summary>
	/// Size of the first batch that StartDownload launches; after that, each completion starts one
	/// more.
	/// </summary>
	const int MAX_CONCURRENT_DOWNLOADS = 5;

	public static PreloadAssetBundlesController current;
	public int latestVersion = 0;
	public GameObject filesProgressPanel;
	public GameObject soundPanel;
	public GameObject proceedPromptPanel;
	public Slider filesProgressBar;
	public Text filesProgressLabel;
	/// <summary>
	/// StartDownload reads the file name from "f" and the version from "v" in each entry under
	/// "bundles".
	/// </summary>
	private static JSONClass assetsList;
	private string fileName;
	private int totalAssetCount;
	/// <summary>
	/// Denominator for the progress percentage and for the 80% stall check in Update.
	/// </summary>
	private int actualRequiredTotalAssetCount;
	private Dictionary<string, int> downloadList;
	private List<string> completedList;
	/// <summary>
	/// Reset on each completion, so Update measures time since the last finished file.
	/// </summary>
	private float startDownloadTime;

	public Text txtSound;
	public Text txtSoundInfo;
	public Text txtGameDataTitle;
	public Text txtExitButton;
	public Text txtProceedButton;
	public Text txtGameDataDescription;

	void Awake () {
		Screen.fullScreen = true;
		current = this;
		AssetBundleManager.InitAssetBundle ();
		// StartDownload reads this many entries from the "bundles" list.
		totalAssetCount = AssetBundleManager.bundlesHashTable.Count;
		assetsList = AssetBundleManager.assetsList;
		latestVersion = AssetBundleManager.latestVersion;
		soundPanel.SetActive (false);
		HideDownloadUI ();
		// Creates completedList before the first Update, which reads its count every frame.
		ResetProgress ();
	}

	private void HideDownloadUI () {
		proceedPromptPanel.SetActive (false);
		filesProgressPanel.SetActive (false);
	}

	private void ShowDownloadUI () {
		proceedPromptPanel.SetActive (true);
		filesProgressPanel.SetActive (true);
	}

	// Use this for initialization
	void Start () {
		GameState.selectedLang = SystemLanguage.English;
		string lang = PlayerPrefs.GetString("Language", string.Empty);
		// A saved name that matches no supported language leaves English selected.
		if (lang != string.Empty) {
			foreach (KeyValuePair<SystemLanguage,string> keyPair in Constants.SupportedLanguages) {
				if (keyPair.Value == lang) {
					GameState.selectedLang = keyPair.Key;
					break;
				}
			}
		}

		if (Constants.SupportedLanguages.ContainsKey(GameState.selectedLang)) {
			LocalizationPackage.Language.SwitchLanguage(Constants.SupportedLanguages[GameState.selectedLang]);
		}

		GameState.GameQuality defaultQuality = GameState.GameQuality.Low;
		GameState.GameQuality thisQuality = defaultQuality;
		try {
			thisQuality = (GameState.GameQuality)PlayerPrefs.GetInt("quality", (int)defaultQuality);
		} catch (Exception ex) {
			Debug.Log(ex);
		}
		GameState.SetQuality(thisQuality);
		int tmpInt = PlayerPrefs.GetInt("AssetDownloadVer", 0);
		// Example: stored 3 and latest 4 shows the prompt; stored 4 goes straight to the next
		// scene. The screen is kept awake during the download.
		if (tmpInt < latestVersion) {
			Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
			ShowDownloadUI();
			soundPanel.SetActive(true);
		} else {
			LoadNextScene();
		}
		// Runs after the panels are shown, so their labels pass the activeInHierarchy checks.
		UpdateUITranslations();
	}

	void LoadNextScene() {
		Application.LoadLevel(Application.loadedLevel + 1);
	}

	// Update is called once per frame
	void Update () {
		if (Application.loadedLevelName != "preload_assets") return;
		if (Input.GetKeyUp(KeyCode.Escape) == true) {
			Debug.Log("preload_assets quit called");
			Application.Quit();
		}
		// Example: 41 of 50 done (0.82) with no completion for 20 seconds adds a "Skip" entry.
		// That entry counts as a completion, resets the timer and starts another pending file.
		if (completedList.Count > 0 && Time.fixedTime - startDownloadTime > 20.0f && (completedList.Count / (float)actualRequiredTotalAssetCount) > 0.8f) {
			SingleDownloadCompleted("Skip" + Time.fixedTime);
		}
	}

	private void ResetProgress () {
		filesProgressLabel.text = string.Empty;
		fileName = string.Empty;
		filesProgressBar.value = 0;
		filesProgressBar.maxValue = totalAssetCount;
		downloadList = new Dictionary<string, int>();
		completedList = new List<string>();
	}

	public void ProceedDownloadButtonClick () {
		proceedPromptPanel.SetActive(false);
		StartDownload();
	}

	public void CancelDownloadButtonClick () {
		proceedPromptPanel.SetActive(false);
		Application.Quit();
	}

	public void StartDownload () {
		ResetProgress();

		startDownloadTime = Time.fixedTime;
		actualRequiredTotalAssetCount = 0;
        int fileVersion, i = 0;
        for (; i < totalAssetCount; i++) {
			fileName = (string)assetsList["bundles"][i]["f"];
			fileName = fileName.ToLower();
            int.TryParse((string)assetsList["bundles"][i]["v"], out fileVersion);
            // The default of 0 means every file with a positive version is queued on a first run.
            if (PlayerPrefs.GetInt("preload_asset_" + fileName, 0) < fileVersion) {
				downloadList.Add(fileName, fileVersion);
            }
		}

		// Example: if 3 of 10 bundles are out of date, the bar runs from 0 to 3.
		actualRequiredTotalAssetCount = downloadList.Count;
		filesProgressBar.maxValue = downloadList.Count;
		i = 0;
		Dictionary<string,int> tmpDict = new Dictionary<string, int>();
		// Started entries are removed in a second loop, because changing a dictionary while
		// enumerating it throws.
		foreach (KeyValuePair<string, int> keyPair in downloadList) {
			if (i >= MAX_CONCURRENT_DOWNLOADS) break;
			StartCoroutine(DownloadSingleAsset(keyPair.Key, keyPair.Value));
			tmpDict.Add(keyPair.Key, keyPair.Value);
			i++;
		}
		foreach (KeyValuePair<string, int> keyPair in tmpDict) {
			downloadList.Remove(keyPair.Key);
		}
		// When nothing is out of date, 0 >= 0 holds and the scene advances immediately.
		if (completedList.Count >= actualRequiredTotalAssetCount) {
			AllDownloadCompleted();
		}
	}

	private void SingleDownloadCompleted (string asset) {
		startDownloadTime = Time.fixedTime;
		completedList.Add(asset);
		filesProgressBar.value = completedList.Count;
		filesProgressLabel.text = LocalizationPackage.Language.Get("LOADING_PROGRESS", "General") + ": " + (int)((float)completedList.Count / (float)actualRequiredTotalAssetCount * 100f) + "%";
		if (completedList.Count >= actualRequiredTotalAssetCount) {
			AllDownloadCompleted();
		} else {
			if (downloadList.Count > 0) {
				// Takes just the first pending entry, and breaks right after Remove so the
				// enumeration does not continue over the changed dictionary.
				foreach (KeyValuePair<string, int> keyPair in downloadList) {
					StartCoroutine(DownloadSingleAsset(keyPair.Key, keyPair.Value));
					downloadList.Remove(keyPair.Key);
					break;
				}
			}
		}
	}

	private void AllDownloadCompleted () {
		// Makes the next Start skip the prompt until latestVersion rises.
		PlayerPrefs.SetInt("AssetDownloadVer", latestVersion);
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		LoadNextScene();
	}

	private IEnumerator DownloadSingleAsset (string asset, int fileVersion) {
		asset = asset.ToLower();
		string url = "https://static.example/bg/bundles/u5/android/" + asset + ".android.class";
		// A higher fileVersion than the cached copy forces a fresh download.
		WWW www = WWW.LoadFromCacheOrDownload(url, fileVersion);
		yield return www;
		// A failed file is not recorded or counted; it is requested again.
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.Log(www.error + " url: " + url);
			www.Dispose();
			StartCoroutine(DownloadSingleAsset(asset, fileVersion));
			yield break;
		}
		// Written only on success, so an interrupted run later queues just the files still
		// missing.
		PlayerPrefs.SetInt("preload_asset_" + asset, fileVersion);
		www.Dispose();
		www = null;
		SingleDownloadCompleted(asset);
		yield break;
	}

	public void UpdateUITranslations () {
		try {
			// Labels that are not active keep their existing text.
			if (txtSound.gameObject.activeInHierarchy) {
				txtSound.text = LocalizationPackage.Language.Get("SOUND", "General");
			}
			if (txtSoundInfo.gameObject.activeInHierarchy) {
				txtSoundInfo.text = LocalizationPackage.Language.Get("YOU_CAN_TURN_ON_SOUND_AGAIN", "General");
			}
			if (txtGameDataTitle.gameObject.activeInHierarchy) {
				txtGameDataTitle.text = LocalizationPackage.Language.Get("GAME_DATA_FILES", "General");
			}
			if (txtExitButton.gameObject.activeInHierarchy) {
				txtExitButton.text = LocalizationPackage.Language.Get("EXIT", "General");
			}
			if (txtProceedButton.gameObject.activeInHierarchy) {
				txtProceedButton.text = LocalizationPackage.Language.Get("PROCEED", "General");
			}
			if (txtGameDataDescription.gameObject.activeInHierarchy) {
				// The localized description is formatted with the game title, then two more
				// localized sentences are appended.
				txtGameDataDescription.text = string.Format(LocalizationPackage.Language.Get("REQUIRES_THE_DOWNLOAD_OF_ADDITIONAL_GAME_DATA", "General"), LocalizationPackage.Language.Get("GAME_TITLE", "General")) + ". " + LocalizationPackage.Language.Get("PLEASE_ENSURE_STRONG_CONNECTION", "General") + ". " + LocalizationPackage.Language.Get("DOWNLOAD_VIA_WIFI", "General") + ".";
			}
		} catch (Exception ex) {
			Debug.LogWarning(ex);
		}
	}

}
