/*
 * Handles death for flying entities. Die unregisters the entity, plays a death sound and, if
 * enabled, destroys the object after a delay, with an optional shader fade first. After death the
 * animation state reads Death once, then Fall or FallEnd depending on whether the entity is
 * grounded.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager{
	public class FlierDeathController : EntityController, IDeathController{
		public bool destroyOnDeath = false;
		public float destroyDelay;
		public bool useShaderHideEffect = false;
		public MeshRenderer renderer;

		public SFX deathSound;

		bool justDied;

		public override int FacingDirection {
			get {
				return 0;
			}
		}

		public void Die(){
			GameManager.Instance.UnregisterEntity(entity);
			justDied = true;
			AudioManager.Instance.Spawn(deathSound, transform).Play();
			if(destroyOnDeath){
				StartCoroutine(DoDestroy());
			}
		}
		
		IEnumerator DoDestroy(){
			yield return new WaitForSeconds(destroyDelay);
			if(useShaderHideEffect){
				Material[] mats = renderer.materials;
				float blend = 0f;
				// _Blend rises by the elapsed time each frame, so the fade lasts about one second;
				// at 50 fps that is roughly 50 frames.
				while(blend < 1f){
					blend += Time.deltaTime;
					for(int i = 0; i < mats.Length; i++){
						mats[i].SetFloat("_Blend", blend);
					}
					yield return null;
				}
			}
			Destroy(entity.gameObject);
		}

		public override AnimationState AnimationState{
			get{ 
				// Cleared on read, so Death is returned only once; later reads give Fall until
				// landing and FallEnd after it.
				if(justDied){
					justDied = false;
					return EntityManager.AnimationState.Death;
				}else{
					if (entity.Grounded) {
						return EntityManager.AnimationState.FallEnd;
					}
					return EntityManager.AnimationState.Fall;
				}
			}
		}

		public override bool WantsControl {
			get {
				return true;
			}
		}
	}
}
