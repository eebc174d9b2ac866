/*
 * Drives a Spine skeleton from an entity's events. Body animations play on track 1 when the
 * entity's animation state changes, a hit flash plays on track 2 on damage or death, and a
 * coroutine plays random trunk animations on track 0. Spine events named footstep or stomp shake
 * the camera and play the footstep sound when the player is near. Start fetches the skeleton
 * before subscribing any handler.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager {
	public class SpineBridgeMammoth : MonoBehaviour, IVisibleRefresh {
		public Entity entity;
		public MammothAttackController attackController;
		public SFX footstep;
		
		private SkeletonAnimation skeleton;
		
		[Tooltip("If checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.")]
		public bool skidWalking;
		
		void Start () {
			skeleton = GetComponent<SkeletonAnimation>();
			skeleton.state.Event += OnEvent;
			entity.ChangeAnimationState += new System.EventHandler<AnimationEventArgs>(AnimationStateChanged);
			entity.Damaged += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			// Death reuses Damaged, so dying also plays the hit flash.
			entity.Death += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			entity.RegisterVisibleRefresh(this);
			StartCoroutine(MoveTrunk());
		}
		
		void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e){
			float dist = Vector3.Distance(transform.position, GameManager.Instance.player.transform.position);
			// Shake strength falls linearly with distance and stops at 40 units; at a distance of
			// 20 a footstep shakes with (40-20)/100 = 0.2.
			if (dist <= 40){
			
				if (e.Data.Name.Equals("footstep", System.StringComparison.OrdinalIgnoreCase)){
					GameManager.Instance.CamTrack.Shake(0.2f, (40- dist)/100);
					AudioManager.Instance.Spawn(footstep, transform).Play();
				}
				
				if (e.Data.Name.Equals("stomp", System.StringComparison.OrdinalIgnoreCase)){
					GameManager.Instance.CamTrack.Shake(0.4f, (40- dist)/80);
					AudioManager.Instance.Spawn(footstep, transform).Play();
				}
			}
		}
		
		public void Refresh(){
			// invertedDirection swaps which sign of LastFacedDirection flips the skeleton, so
			// normally a negative direction flips it and when inverted a positive one does.
			if (entity.invertedDirection?entity.LastFacedDirection > 0:entity.LastFacedDirection < 0){
				skeleton.skeleton.FlipX = true;
			} else {
				skeleton.skeleton.FlipX = false;
			}
		}
		
		private IEnumerator MoveTrunk(){
			while(true){
				yield return new WaitForSeconds(Random.Range(1f, 2f));
				// Track 0 runs beside the body track, so a trunk motion overlays walking or
				// idling; a new one starts every 1 to 2 seconds.
				skeleton.state.SetAnimation(0, Random.Range(0, 2)==0?"trunk":"trunk2", false);
			}
		}
		
		protected void Damaged(object sender, DamageInfoEventArgs args){
			skeleton.state.SetAnimation(2, "hit bright", false);
		}
		
		protected void AnimationStateChanged(object sender, AnimationEventArgs args){
			switch (args.State){
			case AnimationState.Idle:
				skeleton.state.SetAnimation(1, "idle", true);
				break;
			case AnimationState.Walk:
				skeleton.state.SetAnimation(1, "walk", true);
				break;
			case AnimationState.Run:
				skeleton.state.SetAnimation(1, "run", true);
				break;
			case AnimationState.Airborne:
				skeleton.state.SetAnimation(1, "idle", false);
				break;
			case AnimationState.Fall:
				skeleton.state.SetAnimation(1, "idle", false);
				break;
			case AnimationState.Hurt:
				skeleton.state.SetAnimation(1, "hit", false);
				break;
			case AnimationState.Death:
				// Stopping coroutines ends MoveTrunk, and clearing track 0 removes any trunk
				// animation still playing over the death.
				this.StopAllCoroutines();
				skeleton.state.ClearTrack(0);
				skeleton.state.SetAnimation(1, "death", false);
				break;
			case AnimationState.Attack:
				skeleton.state.SetAnimation(1, attackController.CurrentMobAttack.animationName, false);
				break;
			}
		}
	}
}
