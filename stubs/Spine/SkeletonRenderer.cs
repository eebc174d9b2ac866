// Stand-in for SkeletonRenderer (spine-unity 2.x, global namespace): owns the Skeleton; nothing is drawn.
using Spine;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;

	[System.NonSerialized] Skeleton currentSkeleton;
	SkeletonData ownData;

	public Skeleton skeleton
	{
		get
		{
			// made on first use (a copy of this component makes its own)
			if (currentSkeleton == null)
				currentSkeleton = new Skeleton(SkeletonData);
			return currentSkeleton;
		}
	}

	internal SkeletonData SkeletonData
	{
		get
		{
			if (skeletonDataAsset != null)
				return skeletonDataAsset.GetSkeletonData(true);
			if (ownData == null)
				ownData = new SkeletonData();
			return ownData;
		}
	}
}
