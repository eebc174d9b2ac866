/*
 * Turns an entity's animation-state changes into Spine animation calls and mirrors the skeleton to
 * match the entity's facing direction. Start caches the SkeletonAnimation and then subscribes to
 * the entity's events, so `entity` must be assigned before Start runs. The body animation runs on
 * track 0 and is chosen from both the new state and the previous one. A one-shot hit flash plays
 * on track 1, on top of the body animation. The AI's aggressive state selects alternate idle and
 * walk loops.
 */
using UnityEngine;

namespace EntityManager{
	public class SpineBridgeBear : MonoBehaviour, IVisibleRefresh {
		public Entity entity;
		public BearAI ai;
		
		private SkeletonAnimation skeleton;

		void Start () {
			// Cached before subscribing, because every handler and Refresh read this field.
			skeleton = GetComponent<SkeletonAnimation>();
			entity.ChangeAnimationState += new System.EventHandler<AnimationEventArgs>(AnimationStateChanged);
			entity.Damaged += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			entity.Death += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			entity.RegisterVisibleRefresh(this);
		}

		/// <summary>
		/// Flips when the last faced direction is negative, or when it is positive if
		/// invertedDirection is set. For example, LastFacedDirection -1 with invertedDirection
		/// false gives FlipX true; the same value with invertedDirection true gives false.
		/// </summary>
		public void Refresh(){
			if (entity.invertedDirection?entity.LastFacedDirection > 0:entity.LastFacedDirection < 0){
				skeleton.skeleton.FlipX = true;
			} else {
				skeleton.skeleton.FlipX = false;
			}
		}

		/// <summary>
		/// Also handles Death. Track 1 lets the flash play over the body animation on track 0
		/// without interrupting it.
		/// </summary>
		protected void Damaged(object sender, DamageInfoEventArgs args){
			skeleton.state.SetAnimation(1, "hit bright", false);
		}

		/// <summary>
		/// SetAnimation replaces track 0 at once, while AddAnimation with delay 0 queues behind the
		/// current entry, so a one-shot transition finishes before its loop starts. States with no
		/// case leave the track unchanged.
		/// </summary>
		protected void AnimationStateChanged(object sender, AnimationEventArgs args){
			switch (args.State){
			case AnimationState.Idle:
				if (args.PreviousState == AnimationState.Walk){
					if (ai.CurrentState == BearAI.State.Agressive){
						skeleton.state.SetAnimation(0, "idle agressive", true);
					} else {
						skeleton.state.SetAnimation(0, "idle", true);
					}
				} else {
					// If the previous state has no transition clip, the idle loop below is queued
					// behind whatever is still playing instead of cutting it off.
					if (args.PreviousState == AnimationState.Stand){
						skeleton.state.SetAnimation(0, "stand up end", false);
					} else if  (args.PreviousState == AnimationState.Fall){
						skeleton.state.SetAnimation(0, "idle falling end", false);
					} else if (args.PreviousState == AnimationState.Sleep){
						skeleton.state.SetAnimation(0, "sleep up", false);
					}
					if (ai.CurrentState == BearAI.State.Agressive){
						skeleton.state.AddAnimation(0, "idle agressive", true, 0);
					} else {
						skeleton.state.AddAnimation(0, "idle", true, 0);
					}
				}
				break;
			case AnimationState.Walk:
				if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(0, "idle falling end", false);
					if (ai.CurrentState == BearAI.State.Agressive){
						skeleton.state.AddAnimation(0, "walk agressive", true, 0);
					} else {
						skeleton.state.AddAnimation(0, "walk", true, 0);
					}
				} else if (args.PreviousState == AnimationState.Run){
					// Coming out of Run, a single skid plays before walking resumes.
					skeleton.state.SetAnimation(0, "skid", false);
					if (ai.CurrentState == BearAI.State.Agressive){
						skeleton.state.AddAnimation(0, "walk agressive", true, 0);
					} else {
						skeleton.state.AddAnimation(0, "walk", true, 0);
					}
				} else {
					if (ai.CurrentState == BearAI.State.Agressive){
						skeleton.state.SetAnimation(0, "walk agressive", true);
					} else {
						skeleton.state.SetAnimation(0, "walk", true);
					}
				}
				break;
			case AnimationState.BackWalk:
				skeleton.state.SetAnimation(0, "walk back", true);
				break;
			case AnimationState.Run:
				if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(0, "running falling end", false);
					skeleton.state.AddAnimation(0, "run", true, 0);
				} else {
					skeleton.state.SetAnimation(0, "run", true);
				}
				break;
			case AnimationState.Slide:
				// Slide only animates when coming from Run or Fall; from any other state, track 0
				// keeps its current animation.
				if (args.PreviousState == AnimationState.Run){
					skeleton.state.SetAnimation(0, "skid", false);
				} else if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(0, "falling skid", false);
				}
				break;
			case AnimationState.Jump:
				if (args.PreviousState == AnimationState.Run){
					skeleton.state.SetAnimation(0, "running jump", false);
				} else {
					skeleton.state.SetAnimation(0, "idle jump", false);
				}
				break;
			case AnimationState.Airborne:
				// Queued so the jump clip finishes before airborne begins.
				if (args.PreviousState == AnimationState.Jump){
					skeleton.state.AddAnimation(0, "airborne", false, 0);
				} else {
					skeleton.state.SetAnimation(0, "airborne", false);
				}
				break;
			case AnimationState.Fall:
				if (args.PreviousState == AnimationState.Airborne){
					skeleton.state.AddAnimation(0, "falling start", false, 0);
				}
				// Always queued and never set, so it waits behind falling start or any clip still
				// on the track.
				skeleton.state.AddAnimation(0, "falling", true, 0);
				break;
			case AnimationState.Preparation:
				skeleton.state.SetAnimation(0, "kick dirt", false);
				break;
			case AnimationState.Hurt:
				if (args.PreviousState == AnimationState.Stand){
					skeleton.state.SetAnimation(0, "stand up hit", false);
				} else {
					skeleton.state.SetAnimation(0, "hit", false);
				}
				break;
			case AnimationState.Death:
				if (args.PreviousState == AnimationState.Stand){
					skeleton.state.SetAnimation(0, "stand up death", false);
				} else {
					skeleton.state.SetAnimation(0, "death", false);
				}
				break;
			case AnimationState.Sleep:
				skeleton.state.SetAnimation(0, "sleep down", false);
				skeleton.state.AddAnimation(0, "sleep", true, 0);
				break;
			case AnimationState.Attack:
				skeleton.state.SetAnimation(0, "attack", false);
				skeleton.state.AddAnimation(0, "idle agressive", true, 0);
				break;
			case AnimationState.Stand:
				// After Hurt, the hit clip is allowed to finish before the stand up loop;
				// otherwise the intro plays first.
				if (args.PreviousState == AnimationState.Hurt){
					skeleton.state.AddAnimation(0, "stand up", true, 0);
				} else {
					skeleton.state.SetAnimation(0, "stand up intro", false);
					skeleton.state.AddAnimation(0, "stand up", true, 0);
				}
				break;
			}
		}
	}
}
