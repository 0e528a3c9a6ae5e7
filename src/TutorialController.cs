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

	/// <summary>
	/// Sets up the second tutorial battle, fought without the server: the fleet the player formed
	/// on the sortie map (fleetJson, the fleet panel's [{"PlayerShipId", "Row", "Col"}]), each
	/// ship with the parts it has equipped, against the tutorial's enemy fleet; then opens the
	/// combat scene. The battle's end moves the tutorial on (Combat2.EndCombat).
	/// </summary>
	public static void StartCombatTutorial2(string fleetJson)
	{
		TextAsset fleets = Resources.Load(COMBAT_TUTORIAL_DATA, typeof(TextAsset)) as TextAsset;
		JSONNode tutorial = JSON.Parse(fleets.text);
		System.Collections.Generic.List<string> team = new System.Collections.Generic.List<string>();
		foreach (JSONNode entry in JSON.Parse(fleetJson).Childs)
		{
			PlayerShip ship;
			if (!GameState.me.ships.TryGetValue(entry["PlayerShipId"].AsLong, out ship) || ship.ship == null)
			{
				continue;
			}
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach (PlayerInventory part in GameState.me.inventory.Values)
			{
				if (part.shipId == ship.id && part.status == 2)
				{
					parts.Add(string.Format("{{\"Id\":{0},\"ItemId\":{1},\"ItemType\":{2},\"ItemRarity\":{3},\"ItemOrder\":{4},\"Level\":{5},\"Xp\":{6}}}",
						part.id, part.itemId, part.itemType, part.rarity, part.itemOrder, part.level, part.xp));
				}
			}
			team.Add(string.Format("{{\"PlayerShipId\":{0},\"ShipId\":{1},\"Level\":{2},\"Xp\":{3},\"SkinId\":{4},\"Row\":{5},\"Col\":{6},\"Parts\":[{7}]}}",
				ship.id, ship.ship.id, ship.level, ship.xp, ship.skinId, entry["Row"].AsInt, entry["Col"].AsInt, string.Join(",", parts.ToArray())));
		}
		string battle = "{\"Key\":\"tutorial2\",\"Team\":[" + string.Join(",", team.ToArray()) + "],\"Enemy\":" + tutorial["Enemy"].ToString() + "}";

		CombatState.Init();
		CombatState.state = "combatTutorial2";
		CombatState.InitCombat(JSON.Parse(battle));
		CombatState.isCombatTutorial2 = true;
		SceneLoaderController.CallSceneLoader("combat2", "TutorialController", true);
	}
}
