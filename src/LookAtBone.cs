/*
 * Holds inspector settings that select a Spine bone on a skeleton renderer, plus an active flag.
 */
using UnityEngine;
using Spine;
using System.Runtime.CompilerServices;

public class LookAtBone : MonoBehaviour
{
	public SkeletonRenderer skeletonRenderer;
	[SpineBone("", "skeletonRenderer")]
	public string boneName;
	public Bone bone;
	public bool active;
}
