// Stand-in for SkeletonDataAsset (spine-unity 2.x, global namespace): one SkeletonData kept in memory.
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	SkeletonData skeletonData;

	/// <summary>
	/// Gives an empty SkeletonData and ignores quiet. spine-unity reads it from the skeleton file.
	/// </summary>
	public SkeletonData GetSkeletonData(bool quiet)
	{
		if (skeletonData == null)
			skeletonData = new SkeletonData();
		return skeletonData;
	}
}
