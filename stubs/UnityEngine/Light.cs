// Stand-in for UnityEngine.Light and UnityEngine.RenderSettings: they keep the colours and values set; nothing is lit.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] float m_Range = 10f;
		[SerializeField] float m_Intensity = 1f;

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public float range
		{
			get { return m_Range; }
			set { m_Range = value; }
		}

		public float intensity
		{
			get { return m_Intensity; }
			set { m_Intensity = value; }
		}
	}

	public sealed class RenderSettings : Object
	{
		public static Color ambientLight { get; set; }
	}
}
