// Stand-in for UnityEngine.Collision2D: what OnCollisionEnter2D/OnCollisionStay2D receive.
namespace UnityEngine
{
	public class Collision2D
	{
		Collider2D m_Collider;
		Vector2 m_RelativeVelocity;
		ContactPoint2D[] m_Contacts;

		internal Collision2D(Collider2D collider, Vector2 relativeVelocity, Vector2 point)
		{
			m_Collider = collider;
			m_RelativeVelocity = relativeVelocity;
			// Always one contact here; Unity can report several contact points.
			m_Contacts = new ContactPoint2D[] { new ContactPoint2D(point) };
		}

		// The other collider.
		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public Vector2 relativeVelocity
		{
			get { return m_RelativeVelocity; }
		}

		public ContactPoint2D[] contacts
		{
			get { return m_Contacts; }
		}
	}
}
