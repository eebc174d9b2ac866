// Stand-in for UnityEngine.BoxCollider2D: a box collider of the given size around its offset.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
		Vector2 m_Size = Vector2.one;

		public Vector2 size
		{
			get { return m_Size; }
			set
			{
				m_Size = value;
				Physics2D.ColliderChanged(this);
			}
		}

		internal override Vector2 ShapeSize
		{
			get { return m_Size; }
		}
	}
}
