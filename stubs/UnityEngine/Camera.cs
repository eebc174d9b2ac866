// Stand-in for UnityEngine.Camera: an orthographic camera with real screen/viewport/world maths; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		internal static readonly List<Camera> cameras = new List<Camera>();

		float m_OrthographicSize = 5f;

		// The first enabled camera tagged MainCamera, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in cameras)
				{
					if (c.isDestroyed || !c.m_Enabled || !c.m_GameObject.activeInHierarchy)
						continue;
					if (c.m_GameObject.CompareTag("MainCamera"))
						return c;
					// Falling back to an untagged camera differs from Unity, whose Camera.main is
					// null when no enabled camera is tagged MainCamera.
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		public bool orthographic { get; set; } = true;

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		public float aspect
		{
			get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; }
		}

		public DepthTextureMode depthTextureMode { get; set; }

		public TransparencySortMode transparencySortMode { get; set; }

		/// <summary>
		/// The projection is always orthographic here, even when orthographic is false, whereas
		/// Unity would project by perspective.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			return new Vector3(0.5f + local.x / (2f * m_OrthographicSize * aspect), 0.5f + local.y / (2f * m_OrthographicSize), local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * m_OrthographicSize * aspect, (position.y - 0.5f) * 2f * m_OrthographicSize, position.z);
			return t.position + t.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}
	}
}
