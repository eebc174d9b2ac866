// Stand-in for Spine.Bone (spine-csharp 2.x): a named bone holding the values set on it. The game's runtime exposes
// the local rotation as a public field. Nothing is posed and bones have no parents here: the world position stays at
// the skeleton's origin and the world rotation is the bone's own rotation.
namespace Spine
{
	public class Bone
	{
		public float rotation;

		public Bone(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public float WorldX { get; private set; }
		public float WorldY { get; private set; }
		public float WorldRotation { get { return rotation; } }

		public void SetToSetupPose()
		{
			rotation = 0f;
		}
	}
}
