/*
 * Runs the first scene, the asset bundle preload, from a reset engine. One test checks that a
 * saved language and quality are applied in its first frames. Another checks that downloading
 * marks every bundle and the version in preferences and then moves on to scene 1, and that a
 * restart skips the prompt. A third checks that cancelling asks the app to quit.
 */
using UnityEngine;
using Xunit;

public class PreloadTests
{
	[Fact]
	public void SavedLanguageAndQualityAreAppliedAtStart()
	{
		Play.Start();
		// The preferences are set after the reset but before any frame runs, so the scene's first
		// frames read them.
		PlayerPrefs.SetString("Language", "DE");
		PlayerPrefs.SetInt("quality", (int)GameState.GameQuality.High);
		Play.Frames(2);
		Assert.Equal(SystemLanguage.German, GameState.selectedLang);
		Assert.Equal(LocalizationPackage.LanguageCode.DE, LocalizationPackage.Language.CurrentLanguage());
		Assert.Equal(GameState.GameQuality.High, GameState.quality);
		Assert.Equal(2, QualitySettings.antiAliasing);
	}

	[Fact]
	public void DownloadRecordsEveryBundleThenLoadsTheNextScene()
	{
		Play.Start();
		Play.Frames(2);
		PreloadAssetBundlesController preload = Play.Live<PreloadAssetBundlesController>();
		// No download version is recorded yet, so the scene asks before downloading.
		Assert.True(preload.proceedPromptPanel.activeSelf);

		preload.ProceedDownloadButtonClick();
		Play.Frames(2);
		Assert.Equal("LOADING_PROGRESS: 100%", preload.filesProgressLabel.text);
		foreach (string bundle in AssetBundleManager.bundlesHashTable.Keys) {
			Assert.Equal(1, PlayerPrefs.GetInt("preload_asset_" + bundle, 0));
		}
		Assert.Equal(AssetBundleManager.latestVersion, PlayerPrefs.GetInt("AssetDownloadVer", 0));
		// The screen, kept awake for the download, may sleep again as the system has it.
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
		Play.Frames(1);
		// Scene 1 loads one frame after the download completes.
		Assert.Equal(1, Application.loadedLevel);

		// A second start finds the versions recorded and goes straight on.
		EngineRuntime.LoadScene(0);
		Play.Frames(2);
		Assert.Equal(1, Application.loadedLevel);
		Assert.Empty(EngineRuntime.Exceptions);
	}

	[Fact]
	public void CancellingTheDownloadQuits()
	{
		Play.Start();
		Play.Frames(2);
		Play.Live<PreloadAssetBundlesController>().CancelDownloadButtonClick();
		Assert.True(EngineRuntime.QuitRequested);
		// Cancelling records no download version, so the next start asks again.
		Assert.Equal(0, PlayerPrefs.GetInt("AssetDownloadVer", 0));
	}
}
