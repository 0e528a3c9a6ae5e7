/*
 * Moves the combat end screens forward one step per call: an empty state shows loot, loot shows
 * the summary, and summary returns to the main menu.
 */
using UnityEngine;

public class CombatEndClick : MonoBehaviour
{
	void Update()
	{
		// Escape advances only from the loot screen.
		if (Input.GetKeyUp(KeyCode.Escape) && Combat2.current && Combat2.combatEndState == "loot")
			this.ProcessEndFlow();
	}

	public void ProcessEndFlow()
	{
		if(Combat2.current != null)
		{
			if(Combat2.combatEndState == string.Empty)
			{
				Combat2.combatEndState = "loot";
				Combat2.current.DisplayLoot();
			}
			else if(Combat2.combatEndState == "loot")
			{
				Combat2.current.DisplayEndSummary();
			}
			else if(Combat2.combatEndState == "summary")
			{
				Combat2.current.BackToMainMenu();
			}
		}
	}
}
