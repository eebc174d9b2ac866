/*
 * Drives a Spine skeleton from an entity's animation-state, damage and death events, and flips it
 * to match the entity's facing whenever the entity asks for a visible refresh. Each state change
 * first stops any running coroutine, then replaces or queues clips on track 0. Hit flashes go on
 * track 1, so they play over the body animation. The Idle and Fly coroutines loop until the next
 * state change.
 */
using UnityEngine;
using System.Collections;
using System;


namespace EntityManager {
	public class SpineBridgeVulture : MonoBehaviour, IVisibleRefresh {
		public Entity entity;
		private SkeletonAnimation skeleton;

		#region Unity Methods
		private void Start() {
			skeleton = GetComponent<SkeletonAnimation>();
			// Death is routed to Damaged as well, so dying also plays the hit flash on track 1.
			entity.ChangeAnimationState += new EventHandler<AnimationEventArgs>(AnimationStateChanged);
			entity.Damaged += new EventHandler<DamageInfoEventArgs>(Damaged);
			entity.Death += new EventHandler<DamageInfoEventArgs>(Damaged);
			entity.RegisterVisibleRefresh(this);
		}
		#endregion

		public void Refresh() {
			// invertedDirection reverses which sign of the direction counts as flipped; a
			// direction of exactly 0 leaves FlipX false either way.
			if(entity.invertedDirection ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0)
				skeleton.skeleton.FlipX = true;
			else
				skeleton.skeleton.FlipX = false;
		}

		protected void Damaged(object sender, DamageInfoEventArgs args) {
			skeleton.state.SetAnimation(1, "hit bright", false);
		}

		private IEnumerator Idle() {
			while(true) {
				// The int overload excludes the maximum, so this waits either 4 or 5 seconds.
				yield return new WaitForSeconds(UnityEngine.Random.Range(4, 6));
				// About 60% of the time, one idle2 play is queued, and looping idle is queued
				// again four seconds later.
				if(UnityEngine.Random.value < 0.6f) {
					skeleton.state.AddAnimation(0, "idle2", false, 0);
					yield return new WaitForSeconds(4);
					skeleton.state.AddAnimation(0, "idle", true, 0);
				}
			}
		}
		private IEnumerator Fly() {
			while(true) {
				skeleton.state.SetAnimation(0, "flapping wings", false);
				skeleton.state.AddAnimation(0, "idle fly", true, 0);
				// Fast horizontal flight waits 3 to 6 seconds before the next flap; slower flight
				// flaps again after one second.
				if(Mathf.Abs(entity.Velocity.x) > 5.0f)
					yield return new WaitForSeconds(UnityEngine.Random.Range(3.0f, 6.0f));
				else
					yield return new WaitForSeconds(1.0f);
			}
		}

		protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
			// Stops the Idle or Fly loop so it can't queue clips on top of the new state.
			StopAllCoroutines();
			switch(args.State) {
				case AnimationState.Idle:
					// SetAnimation cuts the current clip at once, while AddAnimation waits for it
					// to end. After Walk, idle cuts in; after Fall, only falling end is set;
					// otherwise idle queues behind the current clip.
					if(args.PreviousState == AnimationState.Walk)
						skeleton.state.SetAnimation(0, "idle", true);
					else if(args.PreviousState == AnimationState.Fall)
						skeleton.state.SetAnimation(0, "falling end", false);
					else
						skeleton.state.AddAnimation(0, "idle", true, 0);
					StartCoroutine(Idle());
					break;
				case AnimationState.Slide:
					skeleton.state.SetAnimation(0, "flapping wings2", true);
					break;
				case AnimationState.Walk:
					if(args.PreviousState == AnimationState.Fly || args.PreviousState == AnimationState.FlyUp) {
						skeleton.state.SetAnimation(0, "flapping wings2", false);
						skeleton.state.AddAnimation(0, "walk", true, 0);
					}
					else {
						skeleton.state.SetAnimation(0, "walk", true);
					}
					break;
				case AnimationState.Fall:
					skeleton.state.AddAnimation(0, "falling", true, 0);
					break;
				case AnimationState.FallEnd:
					// After death, the landing clip queues behind the death clip instead of
					// cutting it off.
					if(args.PreviousState == AnimationState.Death)
						skeleton.state.AddAnimation(0, "falling end", false, 0);
					else
						skeleton.state.SetAnimation(0, "falling end", false);
					break;
				case AnimationState.Hurt:
					if(entity.Grounded)
						skeleton.state.SetAnimation(0, "hit", false);
					else
						skeleton.state.SetAnimation(0, "fly hit", false);
					break;
				case AnimationState.Death:
					skeleton.state.SetAnimation(0, "death", false);
					break;
				case AnimationState.Fly:
					StartCoroutine(Fly());
					break;
				case AnimationState.FlyUp:
					if(args.PreviousState == AnimationState.Attack)
						skeleton.state.AddAnimation(0, "flapping wings2", true, 0);
					else
						skeleton.state.SetAnimation(0, "flapping wings2", true);
					break;
				case AnimationState.Attack:
					skeleton.state.SetAnimation(0, "attack", false);
					break;
				case AnimationState.Peck:
					skeleton.state.SetAnimation(0, "pecking ground", false);
					break;
			}
		}
	}
}
