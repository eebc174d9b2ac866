/*
 * Controller whose WantsAction is true while the entity is grounded and the Grazing key is held.
 * It reports the Graze animation and slows horizontal motion to a stop.
 */
using UnityEngine;
using System;

namespace EntityManager{
	public class GrazingController : EntityController, ICustomController{
		
		public override int FacingDirection {
			get {
				return 0;
			}
		}

		public bool WantsAction {
			get {
				return entity.Grounded && entity.Input.GetKey("Grazing");
			}
		}

		public void Action (){
		}

		public override AnimationState AnimationState {
			get {
				return EntityManager.AnimationState.Graze;
			}
		}

		public override void DoMove(){
			// Each second, drag removes 3 times the current speed. For example, a velocity of 2 at
			// deltaTime 0.02 loses 0.12, leaving 1.88. The sign checks set the velocity to 0 if a
			// long frame would overshoot past zero.
			float drag = 3;
			if(entity.Velocity.x > 0){
				entity.AddVelocity(-entity.Velocity.x*drag*Time.deltaTime, 0);
				if(entity.Velocity.x < 0) entity.SetVelocityX(0);
			}else if(entity.Velocity.x < 0){
				entity.AddVelocity(-entity.Velocity.x*drag*Time.deltaTime, 0);
				if(entity.Velocity.x > 0) entity.SetVelocityX(0);
			}
			entity.Translate(entity.Velocity.x * Time.deltaTime, 0f);
		}

		public bool CanStopOtherMovement {
			get {
				return false;
			}
		}
	}
}
