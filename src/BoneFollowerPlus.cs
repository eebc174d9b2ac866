/*
 * Each late frame, puts this transform on a named Spine bone, copying the bone's world position
 * and rotation and the skeleton's flip. The bone is looked up on demand, and the lookup is retried
 * every frame until it is found.
 */
using UnityEngine;

namespace DravaRel
{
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

			// A flipped skeleton turns the other way
			float rotation = flip ? -bone.WorldRotation : bone.WorldRotation;
			transform.rotation = Quaternion.Euler(0f, 0f, skeletonRenderer.transform.eulerAngles.z + rotation);
			// A negative x scale mirrors this object to match the flipped skeleton.
			transform.localScale = new Vector3(flip ? -1f : 1f, 1f, 1f);
		}
	}
}
