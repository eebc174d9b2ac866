// Stand-in for UnityEngine.Rigidbody2D: a body moved by Physics2D in the fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		Vector2 m_Velocity;
		bool m_IsKinematic;
		float m_AngularVelocity;

		[NonSerialized] internal Vector2 force;
		[NonSerialized] internal float torque;
		[NonSerialized] internal HashSet<Collider2D> contacts = new HashSet<Collider2D>();

		internal const float mass = 1f;

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		// Degrees per second.
		public float angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}

		public void AddForce(Vector2 force)
		{
			AddForce(force, ForceMode2D.Force);
		}

		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse)
				m_Velocity = m_Velocity + force * (1f / mass);
			else
				this.force = this.force + force;
		}

		// A force at a world point: also a torque around the body's position.
		public void AddForceAtPosition(Vector2 force, Vector2 position)
		{
			this.force = this.force + force;
			Vector3 p = transform.position;
			torque += (position.x - p.x) * force.y - (position.y - p.y) * force.x;
		}
	}
}
