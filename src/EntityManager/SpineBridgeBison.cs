/*
 * Drives a Spine skeleton from an entity's animation-state, damage and death events, plays sounds
 * for animation events, and mirrors the skeleton to the entity's facing. Start caches the
 * SkeletonAnimation, subscribes the handlers and starts a coroutine that plays random tail
 * motions. Three tracks are layered: 0 for the tail, 1 for the body and 2 for the hit flash.
 * Footstep events sample the ground under the entity and play the footstep sound of the item found
 * there.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager {
	public class SpineBridgeBison : MonoBehaviour, IVisibleRefresh {
		public Entity entity;
		
		private SkeletonAnimation skeleton;

		[Tooltip("If Checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.")]
		public bool skidWalking;
		/// <summary>
		/// Both are optional; if one is unassigned, its animation event plays no sound.
		/// </summary>
		public SFX kickDirt;
		public SFX tumbling;
		
		void Start () {
			skeleton = GetComponent<SkeletonAnimation>();
			entity.ChangeAnimationState += new System.EventHandler<AnimationEventArgs>(AnimationStateChanged);
			entity.Damaged += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			entity.Death += new System.EventHandler<DamageInfoEventArgs>(Damaged);
			skeleton.state.Event += OnEvent;
			entity.RegisterVisibleRefresh(this);
			StartCoroutine(MoveTail());
		}

		/// <summary>
		/// Event names are compared case-insensitively, and any other event name is ignored.
		/// </summary>
		void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e){
			if (e.Data.Name.Equals("Footstep", System.StringComparison.OrdinalIgnoreCase)){
				Vector3 pos = transform.position;
				ushort id = 0;
				int loops = 0;
				// Probes 0.25 below the position, then 0.5 below if the first point had neither
				// coverage nor block. The loop stops after two probes because loops reaches 2.
				// Coverage takes precedence over the block at the same point.
				do {
					pos.y -= 0.25f;
					ChunkBlock cb = Planet.Instance.GetChunkBlock(pos);
					id = (ushort)Planet.Instance.GetCoverage(cb.chunk, cb.x, cb.y);
					if (id <= 0){
						id = (ushort)Planet.Instance.GetBlock(cb.chunk, cb.x, cb.y);
					}
					loops++;
				}while(id == 0 && loops <= 1);
				Item item;
				
				// Nothing plays if the id is not in the database, if the item is neither Coverage
				// nor Block, or if it has no footstep sound.
				if (ItemDatabase.Instance.items.TryGetValue(id, out item)){
					if (item is Coverage){
						if ((item as Coverage).footstep){
							AudioManager.Instance.Spawn((item as Coverage).footstep, transform).Play();
						}
					} else if (item is Block){
						if ((item as Block).footstep){
							AudioManager.Instance.Spawn((item as Block).footstep, transform).Play();
						}
					} 
				}
				
			} else if (e.Data.Name.Equals("Kick Dirt", System.StringComparison.OrdinalIgnoreCase)){
				if(kickDirt){
					AudioManager.Instance.Spawn(kickDirt, transform).Play();
				}
			} else if (e.Data.Name.Equals("Tumbling", System.StringComparison.OrdinalIgnoreCase)){
				if(tumbling){
					AudioManager.Instance.Spawn(tumbling, transform).Play();
				}
			}
		}
		
		public void Refresh(){
			// Flips on a negative last direction, or a positive one when invertedDirection is set.
			// For example, -1 with invertedDirection false gives FlipX true.
			if (entity.invertedDirection?entity.LastFacedDirection > 0:entity.LastFacedDirection < 0){
				skeleton.skeleton.FlipX = true;
			} else {
				skeleton.skeleton.FlipX = false;
			}
		}

		/// <summary>
		/// Waits a random 2 to 5 seconds, then picks between two tail clips, since Random.Range(0,
		/// 2) returns 0 or 1. The clip runs on track 0 so it overlays the body on track 1. The loop
		/// never ends by itself; Death stops it.
		/// </summary>
		private IEnumerator MoveTail(){
			while(true){
				yield return new WaitForSeconds(Random.Range(2f, 5f));
				skeleton.state.SetAnimation(0, Random.Range(0, 2)==0?"tail":"tail2", false);
			}
		}

		protected void Damaged(object sender, DamageInfoEventArgs args){
			// Track 2 sits above both the tail and the body. This handler also receives Death.
			skeleton.state.SetAnimation(2, "hit bright", false);
		}
		
		/// <summary>
		/// SetAnimation replaces track 1 immediately, while AddAnimation with delay 0 queues a clip
		/// after the current one. States with no case leave the body track unchanged.
		/// </summary>
		protected void AnimationStateChanged(object sender, AnimationEventArgs args){
			switch (args.State){
			case AnimationState.Idle:
				if (args.PreviousState == AnimationState.Walk){
					skeleton.state.SetAnimation(1, "idle", true);
				} else {
					if (args.PreviousState == AnimationState.Fall){
						skeleton.state.SetAnimation(1, "idle falling end", false);
					} else if (args.PreviousState == AnimationState.Sleep){
						skeleton.state.SetAnimation(1, "sleep up", false);
					}
					skeleton.state.AddAnimation(1, "idle", true, 0);
				}
				break;
			case AnimationState.Walk:
				if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(1, "idle falling end", false);
					skeleton.state.AddAnimation(1, "walk", true, 0);
				} else if (args.PreviousState == AnimationState.Run){
					skeleton.state.SetAnimation(1, "skid", false);
					skeleton.state.AddAnimation(1, "walk", true, 0);
				} else {
					skeleton.state.SetAnimation(1, "walk", true);
				}
				break;
			case AnimationState.Run:
				if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(1, "running falling end", false);
					skeleton.state.AddAnimation(1, "run", true, 0);
				} else {
					skeleton.state.SetAnimation(1, "run", true);
				}
				break;
			case AnimationState.Slide:
				// With skidWalking set, skid plays whatever the previous state was, Fall included,
				// so falling skid is then never reached.
				if (skidWalking || args.PreviousState == AnimationState.Run){
					skeleton.state.SetAnimation(1, "skid", false);
				} else if (args.PreviousState == AnimationState.Fall){
					skeleton.state.SetAnimation(1, "falling skid", false);
				}
				break;
			case AnimationState.Jump:
				if (args.PreviousState == AnimationState.Run){
					skeleton.state.SetAnimation(1, "running jump", false);
				} else {
					skeleton.state.SetAnimation(1, "idle jump", false);
				}
				break;
			case AnimationState.Airborne:
				if (args.PreviousState == AnimationState.Jump){
					skeleton.state.AddAnimation(1, "airborne", false, 0);
				} else {
					skeleton.state.SetAnimation(1, "airborne", false);
				}
				break;
			case AnimationState.Fall:
				if (args.PreviousState == AnimationState.Airborne){
					skeleton.state.AddAnimation(1, "falling start", false, 0);
				}
				// Queued rather than set, so it follows falling start or any airborne clip still
				// playing.
				skeleton.state.AddAnimation(1, "falling", true, 0);
				break;
			case AnimationState.Preparation:
				skeleton.state.SetAnimation(1, "kick dirt", false);
				break;
			case AnimationState.Hurt:
				skeleton.state.SetAnimation(1, "hit", false);
				break;
			case AnimationState.Death:
				// Stops the tail coroutine and clears track 0 so no tail motion plays over the
				// death clip.
				this.StopAllCoroutines();
				skeleton.state.ClearTrack(0);
				skeleton.state.SetAnimation(1, "death", false);
				break;
			case AnimationState.Sleep:
				skeleton.state.SetAnimation(1, "sleep down", false);
				skeleton.state.AddAnimation(1, "sleep", true, 0);
				break;
			case AnimationState.Graze:
				skeleton.state.SetAnimation(1, "grazing", false);
				break;
			}
		}
	}
}
