// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements). A device without the ad network
// never has a video ready; asking to show one prints the request and reports it failed.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Finished
	}

	public class ShowOptions
	{
		/// <summary>The player the reward is for, passed on to the ad network.</summary>
		public string gamerSid;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static void Initialize(string gameId)
		{
			Debug.Log("Advertisement.Initialize: " + gameId);
		}

		public static bool IsReady(string placementId)
		{
			return false;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("Advertisement.Show: " + placementId + " (no video available)");
			options?.resultCallback?.Invoke(ShowResult.Failed);
		}
	}
}
