using UnityEngine;

/// <summary>
/// Moves between scenes and shows the loading progress while a scene sets itself up. Every scene
/// change goes through CallSceneLoader, which names who asked for it.
/// </summary>
public class SceneLoaderController : MonoBehaviour
{
	public static bool isPrologueScene = false;
	public static bool isLoaderShowing = false;
	public static float loaderProgress = 0f;

	/// <summary>Called by a scene's controller when it starts, before it reports progress.</summary>
	public static void Init(bool isPrologueScene = false)
	{
		SceneLoaderController.isPrologueScene = isPrologueScene;
		loaderProgress = 0f;
	}

	public static void ShowLoaderProgress(float progress, bool showLoader = true)
	{
		loaderProgress = Mathf.Clamp(progress, 0f, 1f);
		isLoaderShowing = showLoader || isLoaderShowing;
	}

	public static void HideLoaderProgress()
	{
		loaderProgress = 1f;
		isLoaderShowing = false;
	}

	/// <summary>Loads the scene; the loader shows its progress until the new scene hides it.</summary>
	public static void CallSceneLoader(string sceneName, string caller = "", bool showLoader = true)
	{
		Debug.Log("Loading scene " + sceneName + (string.IsNullOrEmpty(caller) ? string.Empty : " (from " + caller + ")"));
		ShowLoaderProgress(0f, showLoader);
		Application.LoadLevel(sceneName);
	}
}
