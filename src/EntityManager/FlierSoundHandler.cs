/*
 * Keeps a flying sound playing while the entity is airborne. It starts the sound in Start if the
 * entity is not grounded, stops it on landing and restarts it on leaving the ground. It stops the
 * sound for good once the entity dies.
 */
using UnityEngine;
using System;

namespace EntityManager{
	public class FlierSoundHandler : MonoBehaviour{
		
		public Entity entity;
		
		public SFX fly;
		
		private SFX instance;

		bool dead;
		
		void Start(){
			entity.GroundedChange += OnGroundedChange;
			entity.Death += OnDeath;
			if(!entity.ReallyGrounded){
				instance = AudioManager.Instance.Spawn(fly, transform);
				instance.Play();
			}
		}
		
		public void OnGroundedChange(object sender, GroundedEventArgs args){
			// Once the entity has died, changes in grounding no longer restart the sound.
			if(!dead){
				if(args.Grounded){
					if(instance){
						instance.Stop();
						instance = null;
					}
				}else{
					if(!instance){
						instance = AudioManager.Instance.Spawn(fly, transform);
						instance.Play();
					}
				}
			}
		}

		public void OnDeath(System.Object sender, DamageInfoEventArgs args){
			dead = true;
			if(instance){
				instance.Stop();
				instance = null;
			}
		}
	}
}
