// Stand-in for UnityEngine.Physics (3D): only the gravity setting; there is no 3D physics.
namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
	}
}
