// Stand-in for SkeletonDataAsset (spine-unity 2.x, global namespace): the asset holding a skeleton's setup data,
// kept in memory (one SkeletonData per asset) instead of read from exported files.
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	SkeletonData skeletonData;

	public SkeletonData GetSkeletonData(bool quiet)
	{
		if (skeletonData == null)
			skeletonData = new SkeletonData();
		return skeletonData;
	}
}
