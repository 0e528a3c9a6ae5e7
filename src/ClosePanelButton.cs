/*
 * Closes one panel on click: plays the cancel sound if an AudioManager exists, reactivates every
 * panel in reopenPanelsList, then deactivates closePanel.
 */
using UnityEngine;

public class ClosePanelButton : MonoBehaviour
{
	public GameObject closePanel;
	public GameObject[] reopenPanelsList;
	public bool playFadeOut = true;

	// ========================================================================
	public void OnClick()
	{
		if (AudioManager.current)
			AudioManager.current.play_sfx("UI/sfx_ui_cancel");

		if (reopenPanelsList != null) {
			for (int i = 0; i < reopenPanelsList.Length; i++) {
				reopenPanelsList [i].SetActive (true);
			}
		}

		closePanel.SetActive(false);
	}
}
