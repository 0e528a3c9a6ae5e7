// Stand-in for the UnityEngine.SceneManagement namespace, which a script names without calling
// into it; scenes load through Application.LoadLevel from the table the host registers.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
