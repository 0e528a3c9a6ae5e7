// Stand-in for UnityEngine.RaycastHit: one hit of Physics.RaycastAll, which hits nothing here; the
// scripts read only its collider.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get { return null; } }
	}
}
