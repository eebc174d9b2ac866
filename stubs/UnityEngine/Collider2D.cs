// Stand-in for UnityEngine.Collider2D: a 2D shape that rays hit and triggers overlap, kept by Physics2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		bool m_IsTrigger;
		Vector2 m_Offset;

		// World geometry, kept by Physics2D.Sync.
		[NonSerialized] internal bool inWorld;
		[NonSerialized] internal bool wasTrigger;
		[NonSerialized] internal bool dirty;
		[NonSerialized] internal Vector2 center;
		[NonSerialized] internal Vector2 axisX;
		[NonSerialized] internal Vector2 axisY;
		[NonSerialized] internal float halfX;
		[NonSerialized] internal float halfY;
		[NonSerialized] internal float minX, minY, maxX, maxY;
		[NonSerialized] internal int cellMinX, cellMinY, cellMaxX, cellMaxY;
		[NonSerialized] internal bool inBigList;
		[NonSerialized] internal int queryStamp;
		[NonSerialized] internal HashSet<Collider2D> touching = new HashSet<Collider2D>();

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set
			{
				m_IsTrigger = value;
				Physics2D.ColliderChanged(this);
			}
		}

		public Vector2 offset
		{
			get { return m_Offset; }
			set
			{
				m_Offset = value;
				Physics2D.ColliderChanged(this);
			}
		}

		// The shape's size in local space (a box).
		internal virtual Vector2 ShapeSize
		{
			get { return Vector2.zero; }
		}

		public Bounds bounds
		{
			get
			{
				Physics2D.Sync();
				if (!inWorld)
					return new Bounds(Vector3.zero, Vector3.zero);
				float z = transform.position.z;
				return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, z), new Vector3(maxX - minX, maxY - minY, 0f));
			}
		}

		public bool OverlapPoint(Vector2 point)
		{
			Physics2D.Sync();
			return inWorld && Contains(point);
		}

		/// <summary>
		/// Every collider is tested here as a box, turned with its axes, with a tolerance of 1e-5.
		/// Unity tests each collider type by its own shape, such as a circle for CircleCollider2D.
		/// </summary>
		internal bool Contains(Vector2 p)
		{
			float dx = p.x - center.x, dy = p.y - center.y;
			const float eps = 1e-5f;
			return Math.Abs(dx * axisX.x + dy * axisX.y) <= halfX + eps && Math.Abs(dx * axisY.x + dy * axisY.y) <= halfY + eps;
		}

		// The Rigidbody2D this collider moves with (on its object or a parent), or null.
		internal Rigidbody2D attachedBody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_Parent)
				{
					Rigidbody2D rb = t.m_GameObject.GetComponent<Rigidbody2D>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}
	}
}
