// Stand-in for the Vungle ad SDK. An advert is always available; asking to play one prints the
// request and reports, at once, that it was watched to the end.
using System;
using UnityEngine;

public class AdFinishedEventArgs
{
	public bool IsCompletedView;
}

public static class Vungle
{
	/// <summary>Raised when an advert closes, telling whether it was watched to the end.</summary>
	public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

	public static void init(string appId)
	{
		Debug.Log("Vungle.init: " + appId);
	}

	public static bool isAdvertAvailable()
	{
		return true;
	}

	public static void playAd(string user)
	{
		Debug.Log("Vungle.playAd: " + user + " (watched to the end)");
		onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = true });
	}
}
