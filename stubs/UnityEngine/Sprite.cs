// Stand-in for UnityEngine.Sprite: a blank placeholder whose bounds are a 1x1 square around its pivot.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Bounds m_Bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 0f));

		public Bounds bounds
		{
			get { return m_Bounds; }
		}
	}
}
