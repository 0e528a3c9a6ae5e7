using UnityEngine;

/// <summary>
/// Moves between scenes. Every scene change goes through CallSceneLoader, which names who asked
/// for it; the loading screen's progress is not drawn.
/// </summary>
public class SceneLoaderController : MonoBehaviour
{
	public static void Init(bool isPrologueScene = false)
	{
	}

	public static void ShowLoaderProgress(float progress, bool showLoader = true)
	{
	}

	public static void HideLoaderProgress()
	{
	}

	public static void CallSceneLoader(string sceneName, string caller = "", bool showLoader = true)
	{
		Debug.Log("Loading scene " + sceneName + (string.IsNullOrEmpty(caller) ? string.Empty : " (from " + caller + ")"));
		Application.LoadLevel(sceneName);
	}
}
