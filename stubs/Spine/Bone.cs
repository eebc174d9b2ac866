// Stand-in for Spine.Bone (spine-csharp 2.x): a named bone without parent that holds the values set on it.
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
