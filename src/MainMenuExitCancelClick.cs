/*
 * Closes the main menu's current submenu when this object is clicked.
 */
using UnityEngine;

public class MainMenuExitCancelClick : MonoBehaviour {

	private void OnClick(){
		MainMenuController.current.CloseSubMenu(true);
	}
	
}
