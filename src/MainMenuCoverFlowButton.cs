using UnityEngine;

/// <summary>
/// Main menu buttons.
/// </summary>
public class MainMenuCoverFlowButton : MonoBehaviour {

	/// <summary>
	/// Types of buttons
	/// </summary>
	public enum ButtonType
	{
		Null,
		ShopDevelopItem,
		ShopHireCrew,
		ShopBounty,
		ShopMisc,
		StorageParts,
		StorageCrew,
		ResearchBase,
		ResearchEquipment,
		ExploreCampaign,
		ExploreSortie
	}

	// Type of button
	public ButtonType buttonType;

	/// <summary>
	/// Plays the click sound and opens the panel or scene for this button type
	/// </summary>
	public void OnClick ()
	{		
		// The click sound plays for every type, including those with no case below or an empty
		// one.
		AudioManager.current.play_sfx ("UI/sfx_ui_click", false);
		switch (buttonType) {
		case ButtonType.ShopDevelopItem:
			break;
		case ButtonType.ShopHireCrew:
			break;
		case ButtonType.ShopMisc:
			ShopPopupController.ShowBuyMoreExploreFuel();
			break;
		case ButtonType.StorageParts:
			StorageController.current.OpenStoragePanel(StorageController.StorageType.Parts);
			break;
		case ButtonType.StorageCrew:
			StorageController.current.OpenStoragePanel(StorageController.StorageType.Crew);
			break;
		case ButtonType.ResearchBase:
			StorageController.current.OpenResearchPanel();
			break;
		case ButtonType.ExploreCampaign:
			SceneLoaderController.CallSceneLoader("explore_area", "OpenSceneButton", true);
			break;
		case ButtonType.ExploreSortie:
			// A tutorial value of 1 starts the combat tutorial instead of loading the sortie
			// scene.
			if (GameState.me.tutorial == 1) {
				TutorialController.StartCombatTutorial ();
			} else {
				SceneLoaderController.CallSceneLoader ("explore_combined", "OpenSceneButton", true);
			}
			break;
		}
	}
}
