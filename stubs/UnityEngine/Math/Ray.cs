// Stand-in for UnityEngine.Ray: a half-line from an origin along a unit direction (what Camera.ScreenPointToRay returns).
using System.Globalization;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		// The direction is stored normalized, as in Unity.
		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		// Unity's format: "Origin: (0.0, 1.0, -10.0), Dir: (0.0, 0.0, 1.0)".
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", m_Origin, m_Direction);
		}
	}
}
