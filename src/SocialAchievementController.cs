/*
 * Handles three social-page buttons, each with a two-tap flow. The first tap opens an external
 * page and, if the achievement is still unclaimed, relabels the claim button. The next tap claims
 * the reward through AchievementSystemController. Per-button flags on this component carry state
 * between the two taps. Every tap disables the button, and a coroutine re-enables it two seconds
 * later. Facebook pages open in the app when its package is installed, and in the browser
 * otherwise.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SocialAchievementController : MonoBehaviour
{
	/// <summary>
	/// Each flag is armed only after a first tap finds the claim button, its label and an unclaimed
	/// achievement, and is cleared on claim. The flags live in memory only.
	/// </summary>
	private bool hasClickedTwitterAchievement = false;
	private bool hasClickedCalbeviaAchievement = false;
	private bool hasClickedGameAchievement = false;

	public void OpenCalbeviaTwitterFollow()
	{
		// Second tap: claims the Twitter reward and disarms. This branch dereferences
		// AchievementSystemController.current with no null check.
		if (hasClickedTwitterAchievement)
		{
			AchievementSystemController.current.ClaimAchievementReward(AchievementSystemController.twitterAchievementId);
			hasClickedTwitterAchievement = false;
			StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.TwitterClaimBtn));
		}
		else
		{
			Application.OpenURL("https://twitter.com/intent/follow?user_id=100000000000000001");
			// If the controller, button or label is missing, the page still opens but the flag
			// stays unset, so the next tap opens the page again instead of claiming.
			if (AchievementSystemController.current != null && AchievementSystemController.current.TwitterClaimBtn !=null && AchievementSystemController.current.TwitterClaimBtnText != null)
			{
				StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.TwitterClaimBtn));
				// Once the achievement is claimed, the label is left alone and the flag is never
				// armed, so each tap just reopens the page.
				if (!AchievementSystemController.current.hasClaimedTwitterAchievement)
				{
					AchievementSystemController.current.TwitterClaimBtnText.text = LocalizationPackage.Language.Get("CLAIM", "Objectives", "CLAIM");
					hasClickedTwitterAchievement = true;
				}
			}
		}
		// Runs on both taps, so the button is disabled for the two-second wait after a claim and
		// after opening the page.
		if (AchievementSystemController.current != null && AchievementSystemController.current.TwitterClaimBtn != null)
		{
			AchievementSystemController.current.TwitterClaimBtn.interactable = false;
		}
	}

	public void OpenCalbeviaFBPage()
	{
		// Same two-tap flow as the Twitter button, for the first Facebook page and its claim
		// button.
		if (hasClickedCalbeviaAchievement)
		{
			AchievementSystemController.current.ClaimAchievementReward(AchievementSystemController.calbeviaLikeAchievementId);
			hasClickedCalbeviaAchievement = false;
			StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.CalbeviaFBClaimBtn));
		}
		else
		{
			// The app link is used only when the Facebook package is found; otherwise the web
			// address opens.
			if (checkPackageAppIsPresent("com.facebook.katana"))
			{
				Application.OpenURL("fb://page/100000000000001");
			}
			else
			{
				Application.OpenURL("https://facebook.com/100000000000001");
			}
			if (AchievementSystemController.current != null && AchievementSystemController.current.CalbeviaFBClaimBtn != null && AchievementSystemController.current.CalbeviaFBClaimBtnText != null)
			{
				StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.CalbeviaFBClaimBtn));
				if (!AchievementSystemController.current.hasClaimedCalbeviaLikeAchievement)
				{
					AchievementSystemController.current.CalbeviaFBClaimBtnText.text = LocalizationPackage.Language.Get("CLAIM", "Objectives", "CLAIM");
					hasClickedCalbeviaAchievement = true;
				}
			}
		}
		if (AchievementSystemController.current != null && AchievementSystemController.current.CalbeviaFBClaimBtn != null)
		{
			AchievementSystemController.current.CalbeviaFBClaimBtn.interactable = false;
		}
	}

	public void OpenGameFBPage()
	{
		// Same two-tap flow, for the second Facebook page and its own flag and button.
		if (hasClickedGameAchievement)
		{
			AchievementSystemController.current.ClaimAchievementReward(AchievementSystemController.gameLikeAchievementId);
			hasClickedGameAchievement = false;
			StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.GameFBClaimBtn));
		}
		else
		{
			if (checkPackageAppIsPresent("com.facebook.katana"))
			{
				Application.OpenURL("fb://page/100000000000002");
			}
			else
			{
				Application.OpenURL("https://facebook.com/100000000000002");
			}
			if (AchievementSystemController.current != null && AchievementSystemController.current.GameFBClaimBtn != null && AchievementSystemController.current.GameFBClaimBtnText != null)
			{
				StartCoroutine(DelaySetButtonInteractable(AchievementSystemController.current.GameFBClaimBtn));
				if (!AchievementSystemController.current.hasClaimedGameLikeAchievement)
				{
					AchievementSystemController.current.GameFBClaimBtnText.text = LocalizationPackage.Language.Get("CLAIM", "Objectives", "CLAIM");
					hasClickedGameAchievement = true;
				}
			}
		}
		if (AchievementSystemController.current != null && AchievementSystemController.current.GameFBClaimBtn != null)
		{
			AchievementSystemController.current.GameFBClaimBtn.interactable = false;
		}
	}

	/// <summary>
	/// Check if a specific package app is installed.
	/// Use case : To check if Facebook app is installed.
	/// </summary>
	/// <param name="package">Package name</param>
	/// <returns>True if app is installed. vice versa</returns>
	private bool checkPackageAppIsPresent(string package)
	{	
		// Asks the current Android activity for its PackageManager, then scans the whole
		// installed-package list one entry at a time.
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
		int num = appList.Call<int>("size");
		for (int i = 0; i < num; i++)
		{
			AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
			string packageNew = appInfo.Get<string>("packageName");
			// CompareTo returns 0 on an equal name, so the scan ends at the first match.
			if (packageNew.CompareTo(package) == 0)
			{
				return true;
			}
		}
		return false;
	}

	private IEnumerator DelaySetButtonInteractable(Button btn)
	{
		yield return new WaitForSeconds(2f);
		// Checked after the wait because the button can be destroyed during the two seconds.
		if (btn != null)
		{
			btn.interactable = true;
		}
	}
}
