// Stand-in for Spine.BoneData (spine-csharp 2.x): a bone's name, parent and setup position and rotation.
namespace Spine
{
	public class BoneData
	{
		public BoneData(string name, BoneData parent, float x, float y, float rotation)
		{
			Name = name;
			Parent = parent;
			X = x;
			Y = y;
			Rotation = rotation;
		}

		public string Name { get; private set; }
		public BoneData Parent { get; private set; }

		// In the parent's space (the skeleton's for a bone without parent); degrees
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Rotation { get; private set; }
	}
}
