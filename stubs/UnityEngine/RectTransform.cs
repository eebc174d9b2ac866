// Stand-in for UnityEngine.RectTransform: a Transform that also holds the UI rectangle's data (nothing is laid out).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }

		public Vector2 anchoredPosition { get; set; }

		internal RectTransform()
		{
		}
	}
}
