/*
 * Plays a charred tree's Spine clip, a one-shot sprout at growth stage 0 or a looping clip such as
 * charcoal3 for later stages, and layers a chop clip on track 1 when a grown tree is chopped.
 */
using UnityEngine;
using System;


public class SpineBridgeTreeCharcoal : MonoBehaviour {
	public TreeItem tree;
	private SkeletonAnimation skeleton;
	private WindForce currentWind;
	private WindForce lastWind;

	private void Start() {
		skeleton = GetComponent<SkeletonAnimation>();
		if(tree.GrowthStage == 0) {
			skeleton.state.SetAnimation(0, "sprout", false);
		}
		else {
			skeleton.state.SetAnimation(0, "charcoal" + tree.GrowthStage, true);
		}
		tree.Chop += new EventHandler(ChopTree);
	}

	protected void ChopTree(object sender, EventArgs args) {
		if(tree.GrowthStage > 0)
			skeleton.state.SetAnimation(1, "chop", false);
	}
}
