/// <summary>
/// Named tutorial steps (GameState.me.tutorial). The hangar guide runs at step 2, after the first
/// combat tutorial; finishing it leads on to the sortie map's tutorial at step 3.
/// </summary>
public enum TutorialStates
{
	FINISH_HANGAR_GUIDE = 3
}
