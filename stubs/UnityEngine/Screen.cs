// Stand-in for UnityEngine.Screen: the size of the (absent) window, 1280x720 unless SetResolution changes it.
namespace UnityEngine
{
	public static class Screen
	{
		static int m_Width = 1280;
		static int m_Height = 720;

		public static int width
		{
			get { return m_Width; }
		}

		public static int height
		{
			get { return m_Height; }
		}

		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = m_Width;
				r.height = m_Height;
				return r;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			m_Width = width;
			m_Height = height;
			fullScreen = fullscreen;
		}
	}
}
