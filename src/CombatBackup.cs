/*
 * Saves an in-progress combat to PlayerPrefs and restores it later for the same player. SetBackup
 * writes the fleet data, type and scene, plus stage and area ids when a stage is selected.
 * HasBackup runs the same user and empty-field checks that LoadBackup uses before LoadBackup
 * rebuilds CombatState and loads the saved scene. Clear blanks the keys.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public static class CombatBackup
{
	public static void SetBackup(string combat, string type, string sceneName = "combat")
	{
		// Storing the player id lets LoadBackup and HasBackup ignore a backup written by another
		// player on the same device.
		PlayerPrefs.SetString("CombatBackupUser", GameState.me.id.ToString());
		PlayerPrefs.SetString("CombatBackupFleetData", combat);
		PlayerPrefs.SetString("CombatBackupType", type);
		PlayerPrefs.SetString("CombatScene", sceneName);

		// Stage and area keys are written only when a stage is selected; otherwise values from an
		// earlier call remain.
		if (CombatState.selectedStage != null)
		{
			PlayerPrefs.SetString("CombatBackupPlayerStageId", CombatState.selectedStage.id.ToString());
			PlayerPrefs.SetInt("CombatBackupStageDifficulty", CombatState.selectedStage.difficulty);

			if (CombatState.selectedArea != null)
				PlayerPrefs.SetString("CombatBackupPlayerAreaId", CombatState.selectedArea.id.ToString());
		}
	}

	public static void Clear()
	{
		// CombatScene is not reset here, so a later load still reads the last scene saved.
		PlayerPrefs.SetString("CombatBackupUser", string.Empty);
		PlayerPrefs.SetString("CombatBackupFleetData", string.Empty);
		PlayerPrefs.SetString("CombatBackupType", string.Empty);
		PlayerPrefs.SetString("CombatBackupPlayerStageId", string.Empty);
		PlayerPrefs.SetInt("CombatBackupStageDifficulty", 0);
		PlayerPrefs.SetString("CombatBackupPlayerAreaId", string.Empty);
	}

	public static void LoadBackup()
	{
        long userId = 0;
        // An empty or non-numeric value leaves userId at 0, which the next check treats as no
        // backup.
        long.TryParse(PlayerPrefs.GetString("CombatBackupUser", string.Empty), out userId);
        
        if (userId == 0 || userId != GameState.me.id)
        {
    		return;
		}

		string fleet = PlayerPrefs.GetString("CombatBackupFleetData", string.Empty);
		string type = PlayerPrefs.GetString("CombatBackupType", string.Empty);

		if (fleet == string.Empty || type == string.Empty)
		{
			return;
		}

		// A null result stops the load before any CombatState field is changed.
		JSONNode combat = BgServer.HasError(fleet);

		if (combat == null)
		{
			return;
		}

        CombatState.state = type;
        CombatState.InitCombat(combat);

		// This tests CombatState.state after InitCombat has run, not the stored type string.
		if (CombatState.state == "explore")
		{
			long playerAreaId = 0;
			PlayerArea playerArea = null;
			long playerStageId = 0;
			int stageDifficulty = 0;
			PlayerStage playerStage = null;

			long.TryParse(PlayerPrefs.GetString("CombatBackupPlayerAreaId", "0"), out playerAreaId);
			long.TryParse(PlayerPrefs.GetString("CombatBackupPlayerStageId", "0"), out playerStageId);
			stageDifficulty = PlayerPrefs.GetInt("CombatBackupStageDifficulty", 0);
			// Fresh objects are the fallback when no saved area or stage matches.
			playerArea = new PlayerArea();
			playerStage = new PlayerStage();

			foreach (KeyValuePair<long, PlayerArea> item in GameState.me.areas)
			{
				PlayerArea pa = item.Value;

				if (pa.id == playerAreaId)
				{
					playerArea = pa;
					break;
				}
			}

			// There is no break here, so if several stages match both id and difficulty, the last
			// one in iteration order is kept.
			foreach (KeyValuePair<long, PlayerStage> item in GameState.me.stages)
			{
				PlayerStage ps = item.Value;

				if (ps.difficulty == stageDifficulty && playerStageId == ps.id)
					playerStage = ps;
			}

			CombatState.selectedArea = playerArea;
			CombatState.selectedStage = playerStage;
		}

        string sceneName = PlayerPrefs.GetString("CombatScene", "combat");

        if (sceneName == "combat2")
        {
            CombatState.returnSceneOverride = "explore_combined";
        }

        SceneLoaderController.CallSceneLoader(sceneName, string.Empty, true);
	}

	public static bool HasBackup()
	{
        long userId = 0;
        long.TryParse(PlayerPrefs.GetString("CombatBackupUser", string.Empty), out userId);

        if (userId == 0 || userId != GameState.me.id)
			return false;

		string fleet = PlayerPrefs.GetString("CombatBackupFleetData", string.Empty);
		string type = PlayerPrefs.GetString("CombatBackupType", string.Empty);

		if (fleet == string.Empty || type == string.Empty)
			return false;

		return true;
	}
}
