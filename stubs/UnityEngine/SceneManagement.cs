// Stand-in for UnityEngine.SceneManagement: scenes load from the table the host registers.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { EngineRuntime.LoadScene(sceneName); }
	}
}
