// Stand-in for Spine.Bone (spine-csharp 2.x): a named bone under its parent; the skeleton computes its world values.
using System;

namespace Spine
{
	public class Bone
	{
		public float rotation;

		readonly BoneData data;
		readonly Bone parent;

		public Bone(BoneData data, Bone parent)
		{
			this.data = data;
			this.parent = parent;
			SetToSetupPose();
		}

		public string Name { get { return data.Name; } }

		// In the skeleton's space; a flipped skeleton mirrors the position, not the rotation
		public float WorldX { get; private set; }
		public float WorldY { get; private set; }
		public float WorldRotation { get; private set; }

		public void SetToSetupPose()
		{
			rotation = data.Rotation;
		}

		// From the parent's world values, computed before (the skeleton's origin for a bone without parent)
		internal void UpdateWorldTransform(bool flipX)
		{
			float side = flipX ? -1f : 1f;
			float x = parent != null ? parent.WorldX : 0f, y = parent != null ? parent.WorldY : 0f;
			float turn = parent != null ? parent.WorldRotation : 0f;
			double radians = turn * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			WorldX = x + side * (cos * data.X - sin * data.Y);
			WorldY = y + sin * data.X + cos * data.Y;
			WorldRotation = turn + rotation;
		}
	}
}
