/*
 * Plays a click sound only when an AudioManager exists, then opens url with Application.OpenURL.
 */
using UnityEngine;

public class OpenURLClick : MonoBehaviour {

	public string url;

	public void OnClick() {
		if (AudioManager.current) {
			AudioManager.current.play_sfx("UI/sfx_ui_click");
		}
		OpenURL(url);
	}

	 void OpenURL(string targeturl) {
		Application.OpenURL(targeturl);
	}

}
