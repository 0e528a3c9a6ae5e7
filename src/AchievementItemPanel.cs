using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the achievement lists, the component on the "AchievementItemPanel" prefab that
/// AchievementSystemController fills: title, requirements with progress, the reward and a claim
/// button, enabled only while the achievement is completed and its reward unclaimed.
/// </summary>
public class AchievementItemPanel : MonoBehaviour
{
	[HideInInspector]
	public int achievementId;

	public Text achievementTitleLabel;
	public Text achievementDescriptionLabel;
	public Button claimBtn;
	public Text txtClaimButton;
	public Image completedOverlay;
	public GameObject newAchievementNotification;
	public Image rewardImage;
	public Text rewardAmt;

	public void ClaimButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		claimBtn.interactable = false;
		AchievementSystemController.current.ClaimAchievementReward(achievementId);
	}
}
