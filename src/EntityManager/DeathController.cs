/*
 * Death state controller that keeps control for good once active. Die opens a short knockback
 * animation window and plays the death sound. When destroyOnDeath is set, Die also unregisters the
 * entity and starts a coroutine. That coroutine waits the delay, waits while an NPC speech bubble
 * is open, can fade the materials through a shader blend value, and then destroys the entity's
 * GameObject.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager{
    public class DeathController : EntityController, IDeathController {
        public bool destroyOnDeath;
        public float destroyDelay;
        public bool useShaderHideEffect;
        public MeshRenderer renderer;
        public SFX deathSound;
        public NPC npc;
        /// <summary>
        /// Retrasar el tiempo de muerte para que la animacion de caida siga
        /// </summary>
        private float knockbackTimer;

        public override int FacingDirection {
            get {
                return 0;
            }
        }

        public void Die(){
            // At least 0.25 s of knockback animation plays before AnimationState can switch to
            // Death.
            knockbackTimer = Time.time + 0.25F;

            if (deathSound){
                AudioManager.Instance.Spawn(deathSound, transform).Play();
            }

            if (destroyOnDeath){
                // Remove from GameManager
                GameManager.Instance.UnregisterEntity(entity);
                StartCoroutine(DoDestroy());
            }
        }

        IEnumerator DoDestroy(){
            yield return new WaitForSeconds(destroyDelay);

            // Wait for dialogue (if any)
            while (npc && npc.SpeechBubble){
                yield return null;
            }

            if (useShaderHideEffect){
                // Renderer.materials returns per-renderer instances, so the fade does not touch
                // shared materials.
                Material[] mats = renderer.materials;

                float blend = 0;
                // Blend rises by deltaTime each frame, so the fade takes about one second.
                while (blend < 1){
                    blend += Time.deltaTime;

                    for (int i = 0; i < mats.Length; i ++){
                        mats[i].SetFloat("_Blend", blend);
                    }

                    yield return null;
                }
            }
            
            Destroy(entity.gameObject);
        }

        public override AnimationState AnimationState {
            get {
                // Death shows only once the window has passed and the entity has landed.
                if (Time.time > knockbackTimer && entity.Grounded){
                    return AnimationState.Death;
                }
                return AnimationState.Knockback;
            }
        }

        public override bool WantsControl {
            get {
                return true;
            }
        }
    }
}
