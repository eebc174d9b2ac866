// Stand-in for UVTextureAnimator (a sprite-sheet UV animation script): steps through texture frames; nothing is drawn.
using UnityEngine;

public class UVTextureAnimator : MonoBehaviour
{
	// Restarts the animation from its first frame: there are no frames to show.
	public void Reset()
	{
	}
}
