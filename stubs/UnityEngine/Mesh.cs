// Stand-in for UnityEngine.Mesh and UnityEngine.MeshFilter: a mesh keeps the arrays set on it; nothing is drawn.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Color[] m_Colors = new Color[0];

		// The filter this copy was made for by MeshFilter.mesh; null for a shared asset.
		internal MeshFilter owner;

		public Mesh()
		{
		}

		internal Mesh(Mesh source)
		{
			name = source.name;
			m_Vertices = source.vertices;
			m_Triangles = source.triangles;
			m_Uv = source.uv;
			m_Normals = source.normals;
			m_Tangents = source.tangents;
			m_Colors = source.colors;
		}

		// As in Unity, the getters hand out copies and the setters keep copies.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = (int[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = (Vector2[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = (Vector3[])value.Clone(); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = (Vector4[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = (Color[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Triangles = new int[0];
			m_Uv = new Vector2[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Colors = new Color[0];
		}

		// Reorders data for the GPU in Unity; nothing to do here.
		public void Optimize()
		{
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		// As in Unity: the first read gives this filter its own copy of the shared mesh (a new empty one if none);
		// a mesh assigned here is already its own.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null || m_Mesh.owner != this)
				{
					m_Mesh = m_Mesh == null ? new Mesh() : new Mesh(m_Mesh);
					m_Mesh.owner = this;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				if (value != null)
					value.owner = this;
			}
		}
	}
}
