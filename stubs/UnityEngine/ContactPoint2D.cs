// Stand-in for UnityEngine.ContactPoint2D: where two 2D colliders touch.
namespace UnityEngine
{
	public struct ContactPoint2D
	{
		Vector2 m_Point;

		internal ContactPoint2D(Vector2 point)
		{
			m_Point = point;
		}

		public Vector2 point
		{
			get { return m_Point; }
		}
	}
}
