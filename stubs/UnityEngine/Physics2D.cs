// Stand-in for UnityEngine.Physics2D: ray casts against box colliders, bodies under gravity and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

		const float cellSize = 2f;
		const int maxCells = 1024;
		const float eps = 1e-4f;
		static readonly List<Collider2D> colliders = new List<Collider2D>();
		static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		static readonly List<Transform> dirtyTransforms = new List<Transform>();
		static readonly List<Collider2D> dirtyColliders = new List<Collider2D>();
		static readonly HashSet<Collider2D> moved = new HashSet<Collider2D>();
		static readonly Dictionary<long, List<Collider2D>> grid = new Dictionary<long, List<Collider2D>>();
		static readonly List<Collider2D> bigList = new List<Collider2D>();
		static int queryStamp;

		struct Message
		{
			public GameObject target;
			public string name;
			public object arg;
		}

		static readonly List<Message> messages = new List<Message>();

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, layerMask, true);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			return Cast(origin, direction, distance, layerMask, false).ToArray();
		}

		// Hits sorted by distance (only the nearest one when nearest is set). A ray that starts inside a collider hits it at
		// distance 0; a zero-length ray finds the collider containing the origin.
		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask, bool nearest)
		{
			Sync();
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			float len = direction.magnitude;
			Vector2 dir = len > 1e-6f ? new Vector2(direction.x / len, direction.y / len) : Vector2.zero;
			if (len <= 1e-6f || distance < 0f)
				distance = 0f;
			float reach = Math.Min(distance, 1e6f) + Reach;
			Vector2 end = new Vector2(origin.x + dir.x * reach, origin.y + dir.y * reach);
			List<Collider2D> candidates = Query(Math.Min(origin.x, end.x), Math.Min(origin.y, end.y), Math.Max(origin.x, end.x), Math.Max(origin.y, end.y));
			foreach (Collider2D c in candidates)
			{
				if ((layerMask & (1 << c.m_GameObject.layer)) == 0)
					continue;
				float t;
				Vector2 normal;
				if (!RayBox(c, origin, dir, distance, out t, out normal))
					continue;
				hits.Add(new RaycastHit2D(c, new Vector2(origin.x + dir.x * t, origin.y + dir.y * t), normal, t));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			if (nearest && hits.Count > 1)
				hits.RemoveRange(1, hits.Count - 1);
			return hits;
		}

		// A ray whose end lies on a surface hits it, whatever the rounding of its length (a standing body's feet ray)
		const float Reach = 1e-4f;

		static bool RayBox(Collider2D c, Vector2 o, Vector2 dir, float distance, out float t, out Vector2 normal)
		{
			t = 0f;
			normal = Vector2.zero;
			if (c.Contains(o))
			{
				normal = new Vector2(-dir.x, -dir.y);
				return true;
			}
			if (dir.x == 0f && dir.y == 0f)
				return false;
			float dx = o.x - c.center.x, dy = o.y - c.center.y;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector2 n = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				Vector2 u = axis == 0 ? c.axisX : c.axisY;
				float h = axis == 0 ? c.halfX : c.halfY;
				float lo = dx * u.x + dy * u.y;
				float ld = dir.x * u.x + dir.y * u.y;
				if (Math.Abs(ld) < 1e-9f)
				{
					if (Math.Abs(lo) > h)
						return false;
					continue;
				}
				float t1 = (-h - lo) / ld, t2 = (h - lo) / ld;
				float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
				if (near > tmin)
				{
					tmin = near;
					n = ld > 0f ? new Vector2(-u.x, -u.y) : u;
				}
				if (far < tmax)
					tmax = far;
			}
			if (tmax < tmin || tmax < 0f || tmin > distance + Reach || tmin < 0f)
				return false;
			t = tmin;
			normal = n;
			return true;
		}

		// ---- the collider world ----

		internal static void AddCollider(Collider2D c)
		{
			colliders.Add(c);
			ColliderChanged(c);
		}

		internal static void AddBody(Rigidbody2D rb)
		{
			bodies.Add(rb);
		}

		internal static void ColliderChanged(Collider2D c)
		{
			if (!c.dirty)
			{
				c.dirty = true;
				dirtyColliders.Add(c);
			}
		}

		internal static void TransformChanged(Transform t)
		{
			if (!t.physicsDirty)
			{
				t.physicsDirty = true;
				dirtyTransforms.Add(t);
			}
		}

		// Brings every changed collider's world geometry and grid cells up to date.
		internal static void Sync()
		{
			if (dirtyTransforms.Count > 0)
			{
				Transform[] list = dirtyTransforms.ToArray();
				dirtyTransforms.Clear();
				foreach (Transform t in list)
				{
					t.physicsDirty = false;
					MarkColliders(t);
				}
			}
			if (dirtyColliders.Count > 0)
			{
				Collider2D[] list = dirtyColliders.ToArray();
				dirtyColliders.Clear();
				foreach (Collider2D c in list)
				{
					c.dirty = false;
					Update(c);
				}
			}
		}

		static void MarkColliders(Transform t)
		{
			List<Component> comps = t.m_GameObject.components;
			for (int i = 0; i < comps.Count; i++)
			{
				Collider2D c = comps[i] as Collider2D;
				if (c != null)
					ColliderChanged(c);
			}
			for (int i = 0; i < t.m_Children.Count; i++)
				MarkColliders(t.m_Children[i]);
		}

		static void Update(Collider2D c)
		{
			GameObject go = c.m_GameObject;
			bool inWorld = !c.isDestroyed && c.m_Enabled && go != null && !go.isDestroyed && !go.isAsset && go.activeInHierarchy;
			if (!inWorld)
			{
				if (c.inWorld)
				{
					RemoveFromGrid(c);
					c.inWorld = false;
					moved.Add(c);
				}
				return;
			}
			Vector2 size = c.ShapeSize, off = c.offset;
			float hx = size.x * 0.5f, hy = size.y * 0.5f;
			Transform t = go.transform;
			Vector3 p0 = t.LocalToWorld(new Vector3(off.x - hx, off.y - hy, 0f));
			Vector3 px = t.LocalToWorld(new Vector3(off.x + hx, off.y - hy, 0f));
			Vector3 py = t.LocalToWorld(new Vector3(off.x - hx, off.y + hy, 0f));
			float exX = px.x - p0.x, exY = px.y - p0.y, eyX = py.x - p0.x, eyY = py.y - p0.y;
			float lx = (float)Math.Sqrt(exX * exX + exY * exY), ly = (float)Math.Sqrt(eyX * eyX + eyY * eyY);
			Vector2 ux = lx > 0f ? new Vector2(exX / lx, exY / lx) : Vector2.zero;
			Vector2 uy = ly > 0f ? new Vector2(eyX / ly, eyY / ly) : Vector2.zero;
			if (lx == 0f)
				ux = ly > 0f ? new Vector2(uy.y, -uy.x) : new Vector2(1f, 0f);
			if (ly == 0f)
				uy = new Vector2(-ux.y, ux.x);
			Vector2 center = new Vector2(p0.x + (exX + eyX) * 0.5f, p0.y + (exY + eyY) * 0.5f);
			float ax = (Math.Abs(exX) + Math.Abs(eyX)) * 0.5f, ay = (Math.Abs(exY) + Math.Abs(eyY)) * 0.5f;
			float minX = center.x - ax, maxX = center.x + ax, minY = center.y - ay, maxY = center.y + ay;
			bool same = c.inWorld && c.wasTrigger == c.isTrigger && minX == c.minX && maxX == c.maxX && minY == c.minY && maxY == c.maxY
				&& ux == c.axisX && uy == c.axisY;
			c.center = center;
			c.axisX = ux;
			c.axisY = uy;
			c.halfX = lx * 0.5f;
			c.halfY = ly * 0.5f;
			c.wasTrigger = c.isTrigger;
			if (same)
				return;
			if (c.inWorld)
				RemoveFromGrid(c);
			c.minX = minX;
			c.maxX = maxX;
			c.minY = minY;
			c.maxY = maxY;
			AddToGrid(c);
			c.inWorld = true;
			moved.Add(c);
		}

		static int Cell(float v)
		{
			return (int)Math.Floor(v / cellSize);
		}

		static long Key(int x, int y)
		{
			return ((long)x << 32) ^ (uint)y;
		}

		static void AddToGrid(Collider2D c)
		{
			c.cellMinX = Cell(c.minX);
			c.cellMaxX = Cell(c.maxX);
			c.cellMinY = Cell(c.minY);
			c.cellMaxY = Cell(c.maxY);
			if ((long)(c.cellMaxX - c.cellMinX + 1) * (c.cellMaxY - c.cellMinY + 1) > maxCells)
			{
				c.inBigList = true;
				bigList.Add(c);
				return;
			}
			c.inBigList = false;
			for (int x = c.cellMinX; x <= c.cellMaxX; x++)
			{
				for (int y = c.cellMinY; y <= c.cellMaxY; y++)
				{
					List<Collider2D> cell;
					long key = Key(x, y);
					if (!grid.TryGetValue(key, out cell))
					{
						cell = new List<Collider2D>();
						grid[key] = cell;
					}
					cell.Add(c);
				}
			}
		}

		static void RemoveFromGrid(Collider2D c)
		{
			if (c.inBigList)
			{
				bigList.Remove(c);
				return;
			}
			for (int x = c.cellMinX; x <= c.cellMaxX; x++)
			{
				for (int y = c.cellMinY; y <= c.cellMaxY; y++)
				{
					List<Collider2D> cell;
					long key = Key(x, y);
					if (grid.TryGetValue(key, out cell))
					{
						cell.Remove(c);
						if (cell.Count == 0)
							grid.Remove(key);
					}
				}
			}
		}

		// Colliders in the world whose box meets the rectangle.
		static List<Collider2D> Query(float minX, float minY, float maxX, float maxY)
		{
			List<Collider2D> result = new List<Collider2D>();
			int stamp = ++queryStamp;
			int cx0 = Cell(minX), cx1 = Cell(maxX), cy0 = Cell(minY), cy1 = Cell(maxY);
			if ((long)(cx1 - cx0 + 1) * (cy1 - cy0 + 1) > maxCells)
			{
				foreach (Collider2D c in colliders)
				{
					if (c.inWorld && Overlaps(c, minX, minY, maxX, maxY))
						result.Add(c);
				}
				return result;
			}
			for (int x = cx0; x <= cx1; x++)
			{
				for (int y = cy0; y <= cy1; y++)
				{
					List<Collider2D> cell;
					if (!grid.TryGetValue(Key(x, y), out cell))
						continue;
					foreach (Collider2D c in cell)
					{
						if (c.queryStamp == stamp)
							continue;
						c.queryStamp = stamp;
						if (Overlaps(c, minX, minY, maxX, maxY))
							result.Add(c);
					}
				}
			}
			foreach (Collider2D c in bigList)
			{
				if (Overlaps(c, minX, minY, maxX, maxY))
					result.Add(c);
			}
			return result;
		}

		static bool Overlaps(Collider2D c, float minX, float minY, float maxX, float maxY)
		{
			return c.minX <= maxX && c.maxX >= minX && c.minY <= maxY && c.maxY >= minY;
		}

		// Separating-axis test of two boxes.
		static bool ShapesOverlap(Collider2D a, Collider2D b)
		{
			return !Separated(a, b, a.axisX) && !Separated(a, b, a.axisY) && !Separated(a, b, b.axisX) && !Separated(a, b, b.axisY);
		}

		static bool Separated(Collider2D a, Collider2D b, Vector2 axis)
		{
			float ra = a.halfX * Math.Abs(a.axisX.x * axis.x + a.axisX.y * axis.y) + a.halfY * Math.Abs(a.axisY.x * axis.x + a.axisY.y * axis.y);
			float rb = b.halfX * Math.Abs(b.axisX.x * axis.x + b.axisX.y * axis.y) + b.halfY * Math.Abs(b.axisY.x * axis.x + b.axisY.y * axis.y);
			float d = Math.Abs((b.center.x - a.center.x) * axis.x + (b.center.y - a.center.y) * axis.y);
			return d > ra + rb;
		}

		// ---- the fixed step ----

		internal static void Step(float dt)
		{
			Sync();
			colliders.RemoveAll(c => c.isDestroyed && !c.inWorld && !c.dirty);
			bodies.RemoveAll(b => b.isDestroyed);
			foreach (Rigidbody2D rb in bodies.ToArray())
			{
				GameObject go = rb.m_GameObject;
				if (rb.isDestroyed || go.isAsset || !go.activeInHierarchy)
					continue;
				MoveBody(rb, dt);
				Sync();
			}
			Triggers();
			Message[] list = messages.ToArray();
			messages.Clear();
			foreach (Message m in list)
				EngineLoop.SendToObject(m.target, m.name, m.arg);
		}

		static void MoveBody(Rigidbody2D rb, float dt)
		{
			Transform t = rb.transform;
			if (rb.isKinematic)
			{
				rb.force = Vector2.zero;
				rb.torque = 0f;
				Vector2 kv = rb.velocity;
				if (kv.x != 0f || kv.y != 0f)
					t.position = t.position + new Vector3(kv.x * dt, kv.y * dt, 0f);
				if (rb.angularVelocity != 0f)
					Rotate(t, rb.angularVelocity * dt);
				return;
			}

			// The body's solid colliders and their combined box.
			List<Collider2D> solids = new List<Collider2D>();
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			foreach (Collider2D c in rb.m_GameObject.GetComponentsInChildren<Collider2D>())
			{
				if (!c.inWorld || c.isTrigger || c.attachedBody != rb)
					continue;
				solids.Add(c);
				minX = Math.Min(minX, c.minX);
				minY = Math.Min(minY, c.minY);
				maxX = Math.Max(maxX, c.maxX);
				maxY = Math.Max(maxY, c.maxY);
			}

			Vector2 v = rb.velocity;
			// Every body here has mass 1 and a gravity scale of 1, while Unity applies each
			// Rigidbody2D's own mass and gravityScale.
			v = new Vector2(v.x + (gravity.x + rb.force.x / Rigidbody2D.mass) * dt, v.y + (gravity.y + rb.force.y / Rigidbody2D.mass) * dt);
			rb.force = Vector2.zero;
			if (rb.torque != 0f)
			{
				float w = solids.Count > 0 ? maxX - minX : 1f, h = solids.Count > 0 ? maxY - minY : 1f;
				float inertia = Math.Max(Rigidbody2D.mass * (w * w + h * h) / 12f, 1e-3f);
				rb.angularVelocity += rb.torque / inertia * dt * Mathf.Rad2Deg;
				rb.torque = 0f;
			}
			float dx = v.x * dt, dy = v.y * dt;
			HashSet<Collider2D> now = new HashSet<Collider2D>();
			List<KeyValuePair<Collider2D, Vector2>> points = new List<KeyValuePair<Collider2D, Vector2>>();
			Vector2 before = v;

			if (solids.Count > 0)
			{
				// x first, then y; each stops at the nearest solid collider in the way.
				Collider2D hitX = null, hitY = null;
				if (dx != 0f)
				{
					foreach (Collider2D o in Query(Math.Min(minX, minX + dx), minY, Math.Max(maxX, maxX + dx), maxY))
					{
						if (!Obstacle(o, rb) || o.minY >= maxY - eps || o.maxY <= minY + eps)
							continue;
						if (dx > 0f && o.minX >= maxX - eps && o.minX - maxX < dx)
						{
							dx = Math.Max(0f, o.minX - maxX);
							hitX = o;
						}
						else if (dx < 0f && o.maxX <= minX + eps && o.maxX - minX > dx)
						{
							dx = Math.Min(0f, o.maxX - minX);
							hitX = o;
						}
					}
				}
				minX += dx;
				maxX += dx;
				if (dy != 0f)
				{
					foreach (Collider2D o in Query(minX, Math.Min(minY, minY + dy), maxX, Math.Max(maxY, maxY + dy)))
					{
						if (!Obstacle(o, rb) || o.minX >= maxX - eps || o.maxX <= minX + eps)
							continue;
						if (dy > 0f && o.minY >= maxY - eps && o.minY - maxY < dy)
						{
							dy = Math.Max(0f, o.minY - maxY);
							hitY = o;
						}
						else if (dy < 0f && o.maxY <= minY + eps && o.maxY - minY > dy)
						{
							dy = Math.Min(0f, o.maxY - minY);
							hitY = o;
						}
					}
				}
				if (hitX != null)
				{
					v = new Vector2(0f, v.y);
					now.Add(hitX);
					points.Add(new KeyValuePair<Collider2D, Vector2>(hitX, new Vector2(dx > 0f || before.x > 0f ? maxX : minX, (Math.Max(minY, hitX.minY) + Math.Min(maxY, hitX.maxY)) * 0.5f)));
				}
				if (hitY != null)
				{
					v = new Vector2(v.x, 0f);
					now.Add(hitY);
					points.Add(new KeyValuePair<Collider2D, Vector2>(hitY, new Vector2((Math.Max(minX, hitY.minX) + Math.Min(maxX, hitY.maxX)) * 0.5f, before.y > 0f ? maxY + dy : minY + dy)));
				}
				if (hitX != null || hitY != null)
					rb.angularVelocity = 0f;
			}

			rb.velocity = v;
			if (dx != 0f || dy != 0f)
				t.position = t.position + new Vector3(dx, dy, 0f);
			if (rb.angularVelocity != 0f)
				Rotate(t, rb.angularVelocity * dt);

			// Contact messages: Enter the first step of a contact, Stay while it lasts.
			foreach (KeyValuePair<Collider2D, Vector2> p in points)
			{
				Collider2D other = p.Key;
				Rigidbody2D otherBody = other.attachedBody;
				Vector2 ov = otherBody != null ? otherBody.velocity : Vector2.zero;
				Vector2 rel = new Vector2(before.x - ov.x, before.y - ov.y);
				string name = rb.contacts.Contains(other) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
				Collider2D mine = solids[0];
				Queue(mine.m_GameObject, rb.m_GameObject, name, new Collision2D(other, rel, p.Value));
				Queue(other.m_GameObject, otherBody != null ? otherBody.m_GameObject : null, name, new Collision2D(mine, new Vector2(-rel.x, -rel.y), p.Value));
			}
			// A contact that leaves this set ends without a message here, while Unity sends
			// OnCollisionExit2D when a contact ends.
			rb.contacts = now;
		}

		static void Rotate(Transform t, float degrees)
		{
			Vector3 e = t.eulerAngles;
			t.eulerAngles = new Vector3(e.x, e.y, e.z + degrees);
		}

		static bool Obstacle(Collider2D o, Rigidbody2D rb)
		{
			return o.inWorld && !o.isTrigger && o.attachedBody != rb;
		}

		// To the collider's object and, if it is another one, to its body's object.
		static void Queue(GameObject target, GameObject bodyObject, string name, object arg)
		{
			Message m = new Message();
			m.target = target;
			m.name = name;
			m.arg = arg;
			messages.Add(m);
			if (bodyObject != null && bodyObject != target)
			{
				m.target = bodyObject;
				messages.Add(m);
			}
		}

		// Trigger pairs of the colliders that changed since the last step.
		static void Triggers()
		{
			Sync();
			Collider2D[] list = new Collider2D[moved.Count];
			moved.CopyTo(list);
			moved.Clear();
			foreach (Collider2D c in list)
			{
				HashSet<Collider2D> current = new HashSet<Collider2D>();
				if (c.inWorld)
				{
					Rigidbody2D body = c.attachedBody;
					foreach (Collider2D p in Query(c.minX, c.minY, c.maxX, c.maxY))
					{
						// Here a trigger pair reports even when neither collider has a
						// Rigidbody2D, while Unity sends trigger messages only when at least one
						// side has a body.
						if (p == c || !(c.isTrigger || p.isTrigger) || p.m_GameObject == c.m_GameObject)
							continue;
						if (body != null && p.attachedBody == body)
							continue;
						if (ShapesOverlap(c, p))
							current.Add(p);
					}
				}
				// Only Enter and Exit are queued here, while Unity also sends OnTriggerStay2D on
				// each step while a pair keeps overlapping.
				foreach (Collider2D p in current)
				{
					if (c.touching.Add(p))
					{
						p.touching.Add(c);
						TriggerMessage(c, p, "OnTriggerEnter2D");
					}
				}
				foreach (Collider2D p in new List<Collider2D>(c.touching))
				{
					if (!current.Contains(p))
					{
						c.touching.Remove(p);
						p.touching.Remove(c);
						TriggerMessage(c, p, "OnTriggerExit2D");
					}
				}
			}
		}

		static void TriggerMessage(Collider2D a, Collider2D b, string name)
		{
			Rigidbody2D ab = a.isDestroyed ? null : a.attachedBody;
			Rigidbody2D bb = b.isDestroyed ? null : b.attachedBody;
			Queue(a.m_GameObject, ab != null ? ab.m_GameObject : null, name, b);
			Queue(b.m_GameObject, bb != null ? bb.m_GameObject : null, name, a);
		}

		internal static void Clear()
		{
			colliders.Clear();
			bodies.Clear();
			dirtyTransforms.Clear();
			dirtyColliders.Clear();
			moved.Clear();
			grid.Clear();
			bigList.Clear();
			messages.Clear();
			gravity = new Vector2(0f, -9.81f);
		}
	}
}
