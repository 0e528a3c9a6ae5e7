using UnityEngine;

/// <summary>
/// The crew details' "Set leader" button: makes the crew shown the player's leader (profile).
/// </summary>
public class SetAsLeaderButton : MonoBehaviour
{
	public int crewId;

	public void OnClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		EquipmentController.current.SetLeader(crewId);
	}
}
