// Stand-in for UnityEngine.Gizmos: editor debug drawing; keeps the colour, draws nothing.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
