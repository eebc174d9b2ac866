/*
 * Keeps a tree's Spine sway animation in step with the game's wind strength. Start plays a looping
 * clip chosen from the current wind, which is always weak in the map editor. Clip names are a
 * prefix plus the growth stage, so a stage 2 tree in strong wind plays strongwind2. Each
 * GameManager wind change restarts the ChangeWind coroutine, which waits out any growth clip
 * before switching. In strong wind, burning or falling ends the strong sway, and chops play over
 * it on track 1.
 */
using UnityEngine;
using System;


public class SpineBridgeTree : MonoBehaviour {
	public TreeItem tree;
	private SkeletonAnimation skeleton;
	private WindForce currentWind;
	private WindForce lastWind;
	private bool quitting;

	private void Start() {
		skeleton = GetComponent<SkeletonAnimation>();
		switch((SceneDefinitions.Instance.inMapEditor) ? WindForce.Weak : GameManager.Instance.Wind) {
			case WindForce.Weak:
				// Weak wind reuses the normal sway clip slowed to 15–25% speed; the other cases
				// vary speed by about 5% so trees drift out of step.
				skeleton.state.SetAnimation(0, "normalwind" + tree.GrowthStage, true).TimeScale = UnityEngine.Random.Range(0.15f, 0.25f);
				break;
			case WindForce.Normal:
				skeleton.state.SetAnimation(0, "normalwind" + tree.GrowthStage, true).TimeScale = UnityEngine.Random.Range(0.95f, 1.05f);
				break;
			case WindForce.Strong:
				skeleton.state.SetAnimation(0, "strongwind" + tree.GrowthStage, true).TimeScale = UnityEngine.Random.Range(0.95f, 1.05f);
				break;
		}
		lastWind = currentWind = (SceneDefinitions.Instance.inMapEditor) ? WindForce.Weak : GameManager.Instance.Wind;
		tree.Chop += new EventHandler(ChopTree);
		tree.Burn += new EventHandler(OnBurn);
		tree.TreeFalling += new EventHandler(OnTreeFalling);
		// Subscribes only outside the editor; OnDestroy repeats this check when it removes the
		// handler.
		if(!SceneDefinitions.Instance.inMapEditor)
			GameManager.Instance.WindChange += new EventHandler<WindEventArgs>(WindChanged);
	}

	private void OnApplicationQuit() {
		quitting = true;
	}

	private void OnDestroy() {
		// While the application is quitting, the unsubscribe is skipped.
		if(!quitting) {
			if(!SceneDefinitions.Instance.inMapEditor)
				GameManager.Instance.WindChange -= new EventHandler<WindEventArgs>(WindChanged);
		}
	}

	private void WindChanged(object sender, WindEventArgs args) {
		// Stage 0 trees ignore wind changes and keep their current clip.
		if(tree.GrowthStage == 0)
			return;
		currentWind = args.CurrentWind;
		lastWind = args.LastWind;
		// Cancels any ChangeWind still waiting on a growth clip, so only the latest wind is
		// applied.
		StopAllCoroutines();
		StartCoroutine(ChangeWind());
	}
	private System.Collections.IEnumerator ChangeWind() {
		// Polls once per frame until track 0 no longer plays this stage's growth clip.
		while(skeleton.state.GetCurrent(0).Animation.Name == "growth" + tree.GrowthStage) {
			yield return null;
		}
		switch(currentWind) {
			case WindForce.Weak:
				// Leaving strong wind plays its ending clip first, and the new sway is queued
				// behind it.
				if(lastWind == WindForce.Strong)
					skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = UnityEngine.Random.Range(0.5f, 1.1f);
				skeleton.state.AddAnimation(0, "normalwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.15f, 0.25f);
				break;
			case WindForce.Normal:
				if(lastWind == WindForce.Strong)
					skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = UnityEngine.Random.Range(0.5f, 1.1f);
				skeleton.state.AddAnimation(0, "normalwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.95f, 1.05f);
				break;
			case WindForce.Strong:
				// A burning tree skips the intro and queues straight into the idle strong-wind
				// loop.
				if(!tree.Burning) {
					skeleton.state.SetAnimation(0, "introstrongwind" + tree.GrowthStage, false).TimeScale = UnityEngine.Random.Range(0.5f, 1.1f);
					skeleton.state.AddAnimation(0, "strongwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.9f, 1.05f);
				}
				else {
					skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.9f, 1.05f);
				}
				break;
		}
	}

	protected void ChopTree(object sender, EventArgs args) {
		if(tree.GrowthStage > 0)
			skeleton.state.SetAnimation(1, "chop", false);
	}

	protected void OnBurn(object sender, EventArgs args) {
		if(currentWind == WindForce.Strong) {
			// Only strong wind needs unwinding here: the ending clip runs at 1.5x speed, then the
			// idle loop follows.
			skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false).TimeScale = 1.5f;
			skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.9f, 1.05f);
		}
	}

	protected void OnTreeFalling(object sender, EventArgs args) {
		if(currentWind == WindForce.Strong) {
			skeleton.state.SetAnimation(0, "endstrongwind" + tree.GrowthStage, false);
			skeleton.state.AddAnimation(0, "idlestrongwind" + tree.GrowthStage, true, 0).TimeScale = UnityEngine.Random.Range(0.9f, 1.05f);
		}
	}
}
