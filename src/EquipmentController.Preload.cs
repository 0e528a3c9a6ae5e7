using System.Collections;

/// <summary>
/// The hangar's loading step: the loader shown in Awake stays up until the hangar is set up.
/// </summary>
public partial class EquipmentController
{
	IEnumerator PreloadIcons()
	{
		yield return null;
		SceneLoaderController.ShowLoaderProgress(1.0f, false);
		PostPreloadInit();
		SceneLoaderController.HideLoaderProgress();
	}
}
