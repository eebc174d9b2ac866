// Stand-in for UnityEngine.Collider (3D): only its enabled switch; there is no 3D physics.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
}
