/*
 * Drives the tutorial's server calls and its two battles. Each combat tutorial sets up
 * CombatState, loads a battle into it and opens the combat2 scene. The first battle comes from a
 * fleets file alone. The second joins the key and enemy from a file with a team built from the
 * player's own ships, parts and skills. UpdateTutorialProgress records a step both locally and on
 * the server, and the unobtainium call sets the premium currency from the server's reply.
 */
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
	const string COMBAT_TUTORIAL2_DATA = "Data/combat_tutorial2";
	const string GACHA_UNOBTAINIUM_PATH = "player/tutorial/unobtainium";

	public const int COMPLETED_TUTORIAL_ID = 12;
	public const int UNLOCK_SHIP1_ID = 1;
	public const int UNLOCK_SHIP1_CREDIT = 5000;

	public static void StartCombatTutorial()
	{
		// Resources.Load's result is cast with as, so a missing file gives null and reading its
		// text then throws.
		TextAsset fleets = Resources.Load(COMBAT_TUTORIAL_DATA, typeof(TextAsset)) as TextAsset;
		CombatState.Init();
		CombatState.state = "combatTutorial";
		CombatState.InitCombat(JSON.Parse(fleets.text));
		// The flag is set only after InitCombat has taken the fleets, right before the combat2
		// scene is loaded.
		CombatState.isCombatTutorial = true;
		SceneLoaderController.CallSceneLoader("combat2", "TutorialController", true);
	}

	public static void StartConversation(string title)
	{
		// Any running conversation is stopped first, so the titled one starts on its own.
		DialogueManager.StopConversation();
		DialogueManager.StartConversation(title);
	}

	public static void UpdateTutorialProgress(int step)
	{
		// The step is set locally before the post, so the client moves on even if the save fails;
		// the reply is only checked for an error.
		GameState.me.tutorial = step;
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("tutorial", step);
		BgServer.CreatePost(PROGRESS_PATH, form).Subscribe(x => BgServer.HasError(x), ex => BgServer.ErrorResponse(ex, "Error Saving Tutorial Progress"));
	}

	public static void StartCombatTutorial2(string fleetJson)
	{
		TextAsset fleets = Resources.Load(COMBAT_TUTORIAL2_DATA, typeof(TextAsset)) as TextAsset;
		JSONNode tutorial = JSON.Parse(fleets.text);
		JSONNode formation = JSON.Parse(fleetJson);

		// The team is rebuilt from GameState.me, because fleetJson gives only each ship's
		// PlayerShipId, Row and Col. An entry whose ship is not owned or has no ship config is
		// skipped, and a null formation leaves the team empty. For example,
		// [{PlayerShipId:7,Row:0,Col:1}] with ship 7 owned becomes one entry at row 0, column 1,
		// carrying ship 7's parts.
		JSONObject team = new JSONObject(JSONObject.Type.ARRAY);
		for (int i = 0; formation != null && i < formation.Count; i++)
		{
			PlayerShip ps;
			if (!GameState.me.ships.TryGetValue(formation[i]["PlayerShipId"].AsLong, out ps) || ps.ship == null)
			{
				continue;
			}
			JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
			entry.AddField("PlayerShipId", ps.id);
			entry.AddField("ShipId", ps.ship.id);
			entry.AddField("Level", ps.level);
			entry.AddField("Xp", ps.xp);
			entry.AddField("Row", formation[i]["Row"].AsInt);
			entry.AddField("Col", formation[i]["Col"].AsInt);
			entry.AddField("SkinId", ps.skinId);
			JSONObject parts = new JSONObject(JSONObject.Type.ARRAY);
			foreach (PlayerInventory pi in GameState.me.inventory.Values)
			{
				// Only inventory items on this ship whose status is 2 become its parts.
				if (pi.shipId != ps.id || pi.status != 2)
				{
					continue;
				}
				JSONObject part = new JSONObject(JSONObject.Type.OBJECT);
				part.AddField("Id", pi.id);
				part.AddField("ItemId", pi.itemId);
				part.AddField("ItemType", pi.itemType);
				part.AddField("ItemRarity", pi.rarity);
				part.AddField("ItemOrder", pi.itemOrder);
				part.AddField("Level", pi.level);
				JSONObject skills = new JSONObject(JSONObject.Type.ARRAY);
				foreach (PlayerInventorySkill skill in pi.skills)
				{
					JSONObject s = new JSONObject(JSONObject.Type.OBJECT);
					s.AddField("SkillId", skill.skillId);
					s.AddField("SkillLevel", skill.level);
					s.AddField("IsSpecial", skill.isSpecial);
					skills.Add(s);
				}
				part.AddField("Skills", skills);
				parts.Add(part);
			}
			entry.AddField("Parts", parts);
			team.Add(entry);
		}

		JSONObject battle = new JSONObject(JSONObject.Type.OBJECT);
		battle.AddField("Key", tutorial["Key"].Value);
		battle.AddField("Team", team);
		// The enemy fleet is copied through its text, because the file is parsed with SimpleJSON
		// while the battle is built with JSONObject.
		battle.AddField("Enemy", new JSONObject(tutorial["Enemy"].ToString()));

		CombatState.Init();
		CombatState.state = "combatTutorial2";
		// The assembled battle is written out and parsed again, because InitCombat takes a
		// SimpleJSON node.
		CombatState.InitCombat(JSON.Parse(battle.ToString()));
		CombatState.isCombatTutorial2 = true;
		SceneLoaderController.CallSceneLoader("combat2", "TutorialController", true);
	}

	public static void GetUnobtainiumForGatchaTutorialCall()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		BgServer.CreatePost(GACHA_UNOBTAINIUM_PATH, form, null, true).Subscribe(GetUnobtainiumForGatchaTutorialResult, ex => BgServer.ErrorResponse(ex, "Error Getting Unobtainium", true));
	}

	static void GetUnobtainiumForGatchaTutorialResult(string reply)
	{
		JSONNode res = BgServer.HasError(reply);
		if (res == null)
		{
			return;
		}
		// Only the premium currency is taken from the reply and shown.
		GameState.me.unobtanium = res["Unobtanium"].AsInt;
		if (ResourcesPanel.current != null)
		{
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		}
	}
}
