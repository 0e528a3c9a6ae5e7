// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements). A video is always ready; asking
// to show one prints the request and reports, at once, that it was watched to the end.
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
			return true;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("Advertisement.Show: " + placementId + " (watched to the end)");
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
