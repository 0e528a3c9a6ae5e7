// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its centre and its full size.
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Extents;

		// size is the full edge length on each axis (twice the extents), as in Unity.
		public Bounds(Vector3 center, Vector3 size)
		{
			m_Extents = size * 0.5f;
		}

		public Vector3 size { get { return m_Extents * 2f; } }
	}
}
