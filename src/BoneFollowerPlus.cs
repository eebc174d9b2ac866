using UnityEngine;

namespace DravaRel
{
	/// <summary>
	/// Keeps this transform on a bone of a Spine skeleton, position and rotation. Unlike the spine BoneFollower it
	/// carries the flip of the skeleton as a negative x scale, so what hangs on it (the arrow on the bow) is mirrored too.
	/// </summary>
	public class BoneFollowerPlus : MonoBehaviour
	{
		public SkeletonRenderer skeletonRenderer;
		public string boneName;

		Spine.Bone bone;

		void LateUpdate()
		{
			if (bone == null)
			{
				bone = skeletonRenderer.skeleton.FindBone(boneName);
				if (bone == null)
				{
					return;
				}
			}

			bool flip = skeletonRenderer.skeleton.FlipX;
			transform.position = skeletonRenderer.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));

			// The world rotation of the bone is the one of the unflipped skeleton: with the flip (negative x scale) it turns the other way.
			float rotation = flip ? -bone.WorldRotation : bone.WorldRotation;
			transform.rotation = Quaternion.Euler(0f, 0f, skeletonRenderer.transform.eulerAngles.z + rotation);
			transform.localScale = new Vector3(flip ? -1f : 1f, 1f, 1f);
		}
	}
}
