/*
 * On click, plays the sfx clip unless it is an empty string, then activates the assigned panel
 * through OpenPanel.
 */
using UnityEngine;

public class OpenPanelButton : MonoBehaviour {
    public GameObject panel;
    public string sfx = "sfx_click";
    public int panelZOrder = -1;

    static public void OpenPanel(GameObject opanel,int zorder=-1) {
        if (!opanel.activeInHierarchy) {
            opanel.SetActive(true);
        }
        opanel.SetActive(true);
    }

    void OnClick() {
        if (sfx!=string.Empty)
        {
            AudioManager.current.play_sfx(sfx);
        }
        OpenPanel(panel,panelZOrder);
    }
}
