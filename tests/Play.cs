using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, from a clean engine, and runs frames.</summary>
public static class Play
{
	public static void Start()
	{
		EngineRuntime.Reset();
		SceneTable.Register();
		EngineRuntime.LoadScene(0);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) EngineRuntime.Frame();
	}

	public static T Live<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}
}
