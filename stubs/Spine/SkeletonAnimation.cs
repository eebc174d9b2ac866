// Stand-in for SkeletonAnimation (spine-unity 2.x, global namespace): runs its AnimationState, poses the bones and computes their world values each frame.
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer
{
	public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);

	[field: System.NonSerialized] public event UpdateBonesDelegate UpdateLocal;

	[System.NonSerialized] Spine.AnimationState currentState;

	public Spine.AnimationState state
	{
		get
		{
			// made on first use (a copy of this component makes its own)
			if (currentState == null)
				currentState = new Spine.AnimationState(SkeletonData);
			return currentState;
		}
	}

	public virtual void Update()
	{
		state.Update(Time.deltaTime);
		// The animations pose every bone at its setup rotation; UpdateLocal turns them from there
		skeleton.SetBonesToSetupPose();
		if (UpdateLocal != null)
			UpdateLocal(this);
		skeleton.UpdateWorldTransform();
	}
}
