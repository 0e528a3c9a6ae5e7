// The scene table: what Unity's build settings and scene files hold for the game. Each scene
// has a build index and the scripts it carries, each on a root object named after it; the
// engine stand-in fills their unset serialized fields with blank placeholders.
using System;
using UnityEngine;

public static class SceneTable
{
	public static void Register()
	{
		Scene("preload_assets", 0, typeof(PreloadAssetBundlesController));
		Scene("login", 1);
	}

	/// <summary>Registers a scene carrying these scripts; one with none logs that it loaded empty.</summary>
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
