// Stand-in for the Vungle ad SDK. A device without the ad network never has an advert
// available; asking to play one prints the request and reports it as not watched.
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
		return false;
	}

	public static void playAd(string user)
	{
		Debug.Log("Vungle.playAd: " + user + " (no advert available)");
		onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = false });
	}
}
