// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer and LineRenderer: they keep what is set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Renderers only store settings and draw nothing. On first read, material and materials swap
	/// each shared entry for a copy owned by this renderer. LineRenderer keeps colours, widths and
	/// a position list that SetVertexCount trims or pads with zero vectors.
	/// </summary>
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] string m_SortingLayerName = "Default";

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		// As in Unity: the first read gives this renderer its own copy of the shared material, so that changing
		// it does not change the other renderers that share the asset. A renderer without one gets a blank material.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null)
				{
					sharedMaterial = new Material();
					m_Materials[0].owner = this;
				}
				return OwnMaterials()[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { return (Material[])OwnMaterials().Clone(); }
			set { m_Materials = (Material[])value.Clone(); }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value; }
		}

		Material[] OwnMaterials()
		{
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material m = m_Materials[i];
				if (m != null && m.owner != this)
				{
					m_Materials[i] = new Material(m);
					m_Materials[i].owner = this;
				}
			}
			return m_Materials;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class LineRenderer : Renderer
	{
		[SerializeField] bool m_UseWorldSpace = true;
		[SerializeField] Color m_StartColor = Color.white;
		[SerializeField] Color m_EndColor = Color.white;
		[SerializeField] float m_StartWidth = 1f;
		[SerializeField] float m_EndWidth = 1f;
		[SerializeField] List<Vector3> m_Positions = new List<Vector3>();

		public bool useWorldSpace
		{
			get { return m_UseWorldSpace; }
			set { m_UseWorldSpace = value; }
		}

		public void SetColors(Color start, Color end)
		{
			m_StartColor = start;
			m_EndColor = end;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}

		public void SetVertexCount(int count)
		{
			while (m_Positions.Count > count)
				m_Positions.RemoveAt(m_Positions.Count - 1);
			while (m_Positions.Count < count)
				m_Positions.Add(new Vector3());
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}
	}
}
