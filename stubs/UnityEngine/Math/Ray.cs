// Stand-in for UnityEngine.Ray, what Camera.ScreenPointToRay gives Physics.RaycastAll; with no
// physics to cast it into, it carries nothing.
namespace UnityEngine
{
	public struct Ray
	{
	}
}
