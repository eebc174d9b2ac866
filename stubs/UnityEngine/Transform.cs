// Stand-in for UnityEngine.Transform: a real hierarchy; local position/rotation/scale composed through the parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		// Value of changeCounter at this transform's last change (position, rotation, scale, parent).
		internal int stamp;
		internal bool physicsDirty;
		internal static int changeCounter;

		internal Transform()
		{
		}

		void Changed()
		{
			stamp = ++changeCounter;
			Physics2D.TransformChanged(this);
		}

		// Local point of this transform -> world point.
		internal Vector3 LocalToWorld(Vector3 p)
		{
			Transform t = this;
			while (t != null)
			{
				p = t.m_LocalPosition + t.m_LocalRotation * new Vector3(p.x * t.m_LocalScale.x, p.y * t.m_LocalScale.y, p.z * t.m_LocalScale.z);
				t = t.m_Parent;
			}
			return p;
		}

		// World point -> local point of this transform.
		internal Vector3 WorldToLocal(Vector3 p)
		{
			if (m_Parent != null)
				p = m_Parent.WorldToLocal(p);
			p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		/// <summary>
		/// Unity exposes lossyScale as public, while here it is private and only multiplies local
		/// scales axis by axis.
		/// </summary>
		Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_LocalScale;
				for (Transform t = m_Parent; t != null; t = t.m_Parent)
					s = new Vector3(s.x * t.m_LocalScale.x, s.y * t.m_LocalScale.y, s.z * t.m_LocalScale.z);
				return s;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return LocalToWorld(position);
		}

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.LocalToWorld(m_LocalPosition); }
			set
			{
				m_LocalPosition = m_Parent == null ? value : m_Parent.WorldToLocal(value);
				Changed();
			}
		}

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set
			{
				m_LocalPosition = value;
				Changed();
			}
		}

		public Quaternion rotation
		{
			get
			{
				Quaternion q = m_LocalRotation;
				for (Transform t = m_Parent; t != null; t = t.m_Parent)
					q = t.m_LocalRotation * q;
				return q;
			}
			set
			{
				m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
				Changed();
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set
			{
				m_LocalRotation = Quaternion.Euler(value);
				Changed();
			}
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set
			{
				m_LocalScale = value;
				Changed();
			}
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent)
				return;
			for (Transform t = p; t != null; t = t.m_Parent)
			{
				if (t == this)
					return;
			}
			GameObject go = m_GameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null)
				p.m_Children.Add(this);
			if (worldPositionStays)
			{
				m_LocalPosition = p == null ? pos : p.WorldToLocal(pos);
				m_LocalRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Changed();
			if (go.activeInHierarchy != wasActive)
				EngineLoop.ActivationChanged(go, wasActive);
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public void SetSiblingIndex(int index)
		{
			// On a transform with no parent this returns without change, while Unity reorders the
			// root objects of the scene.
			if (m_Parent == null)
				return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if (index < 0)
				index = 0;
			if (index > list.Count)
				index = list.Count;
			list.Insert(index, this);
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position = position + translation;
			else
				position = position + rotation * translation;
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}
	}
}
