// The scene table: what Unity's build settings and scene files hold for the game. Each scene
// has a build index and the scripts it carries, each on a root object named after it; the
// engine stand-in fills their unset serialized fields with blank placeholders. A scene whose
// scripts are not in the build yet loads empty and says so.
using System;
using UnityEngine;

public static class SceneTable
{
	public static void Register()
	{
		Scene("preload_assets", 0, typeof(AudioManager), typeof(PreloadAssetBundlesController));
		Scene("login", 1, typeof(LoginController));
		Scene("main_menu", 2, typeof(MainMenuController), typeof(ResourcesPanel));
		Scene("explore_area", 3);
		Scene("explore_combined", 4);
		Scene("fleet_manage", 5);
		Scene("combat2", 6);
	}

	/// <summary>Registers a scene carrying these scripts.</summary>
	static void Scene(string name, int buildIndex, params Type[] scripts)
	{
		EngineRuntime.RegisterScene(name, buildIndex, () => {
			GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.AddComponent<Camera>();
			foreach (Type script in scripts) new GameObject(script.Name).AddComponent(script);
			if (scripts.Length == 0) Debug.Log("Scene " + name + " loaded empty: its scripts are not in the build yet");
		});
	}
}
