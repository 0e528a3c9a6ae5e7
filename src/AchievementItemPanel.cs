using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the achievement lists, the component on the "AchievementItemPanel" prefab that
/// AchievementSystemController fills: title, requirements with progress, the reward and a claim
/// button, enabled only while the achievement is completed and its reward unclaimed.
/// </summary>
public class AchievementItemPanel : MonoBehaviour
{
	/// <summary>The achievement definition this row shows; its id is what a claim sends.</summary>
	[HideInInspector]
	public int achievementId;

	public Text achievementTitleLabel;
	public Text achievementDescriptionLabel;
	public Button claimBtn;
	public Text txtClaimButton;
	/// <summary>Shown over a row whose reward has been claimed.</summary>
	public Image completedOverlay;
	/// <summary>The "new" badge, for an achievement first seen in a reward reply.</summary>
	public GameObject newAchievementNotification;
	public Image rewardImage;
	public Text rewardAmt;

	/// <summary>
	/// The claim button's handler. The button is disabled at once so repeated taps send one
	/// claim; the list is rebuilt from the reply.
	/// </summary>
	public void ClaimButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		claimBtn.interactable = false;
		AchievementSystemController.current.ClaimAchievementReward(achievementId);
	}
}
