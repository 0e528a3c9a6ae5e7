using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded videos from two ad networks, Unity Ads first and Vungle when Unity Ads has none
/// ready. Init starts both networks once; PlayVideoAd plays a video and calls onFinished when it
/// was watched to the end, onNotFinished otherwise (skipped, failed or none available). The
/// manager is made on first use and kept across scenes.
/// </summary>
public class VideoAdManager : MonoBehaviour
{
	const string UNITY_ADS_GAME_ID = "UNITY_ADS_GAME_ID";
	const string UNITY_ADS_PLACEMENT = "rewardedVideo";
	const string VUNGLE_APP_ID = "VUNGLE_APP_ID";

	static VideoAdManager instance;

	bool initialized;
	Action pendingFinished;
	Action pendingNotFinished;

	public static VideoAdManager Instance
	{
		get {
			if (instance == null) {
				GameObject go = new GameObject("VideoAdManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<VideoAdManager>();
			}
			return instance;
		}
	}

	public void Init()
	{
		if (initialized) {
			return;
		}
		initialized = true;
		Advertisement.Initialize(UNITY_ADS_GAME_ID);
		Vungle.init(VUNGLE_APP_ID);
		Vungle.onAdFinishedEvent += e => VideoEnded(e.IsCompletedView);
	}

	public bool IsUnityAdAvailable()
	{
		return Advertisement.IsReady(UNITY_ADS_PLACEMENT);
	}

	public bool IsVungleAdAvailable()
	{
		return Vungle.isAdvertAvailable();
	}

	public void PlayVideoAd(string userId, Action onNotFinished, Action onFinished)
	{
		pendingFinished = onFinished;
		pendingNotFinished = onNotFinished;
		if (IsUnityAdAvailable()) {
			ShowOptions options = new ShowOptions();
			options.gamerSid = userId;
			options.resultCallback = result => VideoEnded(result == ShowResult.Finished);
			Advertisement.Show(UNITY_ADS_PLACEMENT, options);
		} else if (IsVungleAdAvailable()) {
			Vungle.playAd(userId);
		} else {
			VideoEnded(false);
		}
	}

	void VideoEnded(bool finished)
	{
		Action callback = finished ? pendingFinished : pendingNotFinished;
		pendingFinished = null;
		pendingNotFinished = null;
		if (callback != null) {
			callback();
		}
	}
}
