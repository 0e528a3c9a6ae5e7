using PixelCrushers.DialogueSystem;
using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// The tutorial's shared steps: its conversations, and the step the player has reached
/// (GameState.me.tutorial), which the server keeps so a restart resumes there. The first combat
/// tutorial is fought with the fleets in Resources/Data/combat_tutorial, never on the server.
/// </summary>
public class TutorialController : MonoBehaviour
{
	const string PROGRESS_PATH = "player/tutorial";
	const string COMBAT_TUTORIAL_DATA = "Data/combat_tutorial";

	/// <summary>The step after which no tutorial runs.</summary>
	public const int COMPLETED_TUTORIAL_ID = 12;
	/// <summary>The ship the tutorial has the player unlock, and the credits it costs.</summary>
	public const int UNLOCK_SHIP1_ID = 1;
	public const int UNLOCK_SHIP1_CREDIT = 5000;

	/// <summary>Sets up the first tutorial battle and opens the combat scene.</summary>
	public static void StartCombatTutorial()
	{
		TextAsset fleets = Resources.Load(COMBAT_TUTORIAL_DATA, typeof(TextAsset)) as TextAsset;
		CombatState.Init();
		CombatState.state = "combatTutorial";
		CombatState.InitCombat(JSON.Parse(fleets.text));
		CombatState.isCombatTutorial = true;
		SceneLoaderController.CallSceneLoader("combat2", "TutorialController", true);
	}

	/// <summary>Starts the named tutorial conversation, ending the one running.</summary>
	public static void StartConversation(string title)
	{
		DialogueManager.StopConversation();
		DialogueManager.StartConversation(title);
	}

	/// <summary>Moves the player to the given tutorial step, here and on the server.</summary>
	public static void UpdateTutorialProgress(int step)
	{
		GameState.me.tutorial = step;
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("tutorial", step);
		BgServer.CreatePost(PROGRESS_PATH, form).Subscribe(x => BgServer.HasError(x), ex => BgServer.ErrorResponse(ex, "Error Saving Tutorial Progress"));
	}
}
