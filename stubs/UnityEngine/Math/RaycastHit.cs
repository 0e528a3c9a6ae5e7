// Stand-in for UnityEngine.RaycastHit: one hit returned by Physics.RaycastAll; the scripts read only its collider.
namespace UnityEngine
{
	public struct RaycastHit
	{
		Collider m_Collider;

		// For the engine side (Physics.RaycastAll) to build hits; the scripts never construct one.
		internal RaycastHit(Collider collider)
		{
			m_Collider = collider;
		}

		public Collider collider { get { return m_Collider; } }
	}
}
