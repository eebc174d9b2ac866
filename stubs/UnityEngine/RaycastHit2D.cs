// Stand-in for UnityEngine.RaycastHit2D: what a 2D ray hit; true when it hit something.
namespace UnityEngine
{
	/// <summary>
	/// Only point, normal, distance and collider are kept; a hit is true when its collider is set.
	/// </summary>
	public struct RaycastHit2D
	{
		Vector2 m_Point;
		Vector2 m_Normal;
		float m_Distance;
		Collider2D m_Collider;

		internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
		}

		public Vector2 point
		{
			get { return m_Point; }
		}

		public Vector2 normal
		{
			get { return m_Normal; }
		}

		public float distance
		{
			get { return m_Distance; }
		}

		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.m_Collider != null;
		}
	}
}
