// Stand-in for Stan's Assets' Google Play games services: a device signed in to Google Play.
// Connect prints the request and answers, on the spot, with a successful connection; the
// achievements screen and unlocks print what was asked.
using System;
using UnityEngine;

public enum GPConnectionState
{
	STATE_DISCONNECTED,
	STATE_CONNECTED,
}

public class GooglePlayConnectionResult
{
	public bool IsSuccess { get; private set; }

	public GooglePlayConnectionResult(bool isSuccess)
	{
		IsSuccess = isSuccess;
	}
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
	public static Action ActionPlayerConnected = delegate { };
	public static Action ActionPlayerDisconnected = delegate { };
	public static Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	public static GPConnectionState State { get; private set; }

	public void Connect()
	{
		Debug.Log("Google Play: connect asked; signed in");
		State = GPConnectionState.STATE_CONNECTED;
		ActionPlayerConnected();
		ActionConnectionResultReceived(new GooglePlayConnectionResult(true));
	}
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
	public void ShowAchievementsUI()
	{
		Debug.Log("Google Play: achievements screen shown");
	}

	public void UnlockAchievement(string achievementId)
	{
		Debug.Log("Google Play: achievement " + achievementId + " unlocked");
	}
}
