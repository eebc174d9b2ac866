/*
 * Airborne movement for flying entities, with no gravity. The acceleration is rolled once per Init
 * from accelerationRange. Each frame, drag and input-driven acceleration are applied to each axis
 * before translating, and the animation is chosen from flapWings and horizontal speed. The
 * IAirController jump members are inert, except that WantsJump reports upward input.
 */
using UnityEngine;

namespace EntityManager{
	public class FlyController : EntityController, IAirController{
		
		float acceleration;
		public Vector2 accelerationRange;
		public float maxSpeed;
		public float drag;

		public bool useAnalogueInput = false;
		
		/// <summary>
		/// When true, this overrides the speed-based choice of animation.
		/// </summary>
		[HideInInspector] public bool flapWings = false;
		
		
		/// <summary>
		/// Always reads false, and the setter discards its value.
		/// </summary>
		public bool JumpButtonHeld {
			get {
				return false;
			}
			set {
			}
		}
		
		public override AnimationState AnimationState{ 
			get{
				if(flapWings){
					return EntityManager.AnimationState.FlapWings;
				}else{
					// Horizontal speed below 3 selects FlyUp; otherwise Fly is selected.
					if(Mathf.Abs(entity.Velocity.x) < 3){
						return EntityManager.AnimationState.FlyUp;
					}else{
						return EntityManager.AnimationState.Fly;
					}
				}
			}
		}
		
		public override int FacingDirection{
			get{ return Mathf.Abs(entity.Input.HorizontalAxis) > 0.3f ? entity.Input.HorizontalAxisDigital : 0; }
		}
		
		
		/// <summary>
		/// True whenever the digital vertical input points up. Jump itself does nothing.
		/// </summary>
		public bool WantsJump {
			get {
				return entity.Input.VerticalAxisDigital > 0;
			}
		}
		
		public override EntityController Init (Entity entity){
			// The float Random.Range includes both ends. Each entity gets its own acceleration,
			// which is fixed until the next Init.
			acceleration = Random.Range(accelerationRange.x, accelerationRange.y);
			return base.Init(entity);
		}
		
		public void Jump (){
		}
		
		
		
		public override void DoMove() {
			MoveInX();
			MoveInY();
		}
		
		protected virtual void MoveInX(){
			if(entity.Velocity.x > 0){
				entity.AddVelocity(-entity.Velocity.x*drag*Time.deltaTime, 0);
				if(entity.Velocity.x < 0) entity.SetVelocityX(0);
			}else if(entity.Velocity.x < 0){
				entity.AddVelocity(-entity.Velocity.x*drag*Time.deltaTime, 0);
				if(entity.Velocity.x > 0) entity.SetVelocityX(0);
			}
			// get target velocity
			float finalSpeed = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * acceleration * Time.deltaTime;
			// check if maxSpeed is maintained
			if(entity.Velocity.x + finalSpeed > maxSpeed && finalSpeed > 0){
				entity.SetVelocityX(maxSpeed);
			}else if(entity.Velocity.x + finalSpeed < -maxSpeed && finalSpeed < 0){
				entity.SetVelocityX(-maxSpeed);
			}else{
				entity.AddVelocity(finalSpeed, 0f);
			}
			// final position
			entity.Translate(entity.Velocity.x * Time.deltaTime, 0f, false);
		}
		
		protected virtual void MoveInY(){
			if(entity.Velocity.y > 0){
				entity.AddVelocity(0, -entity.Velocity.y*drag*Time.deltaTime);
				if(entity.Velocity.y < 0) entity.SetVelocityY(0);
			}else if(entity.Velocity.y < 0){
				entity.AddVelocity(0, -entity.Velocity.y*drag*Time.deltaTime);
				if(entity.Velocity.y > 0) entity.SetVelocityY(0);
			}
			// get target velocity
			float finalSpeed = (useAnalogueInput ? entity.Input.VerticalAxis : entity.Input.VerticalAxisDigital) * acceleration * Time.deltaTime;
			// check if maxSpeed is maintained
			if(entity.Velocity.y + finalSpeed > maxSpeed && finalSpeed > 0){
				entity.SetVelocityY(maxSpeed);
			}else if(entity.Velocity.y + finalSpeed < -maxSpeed && finalSpeed < 0){
				entity.SetVelocityY(-maxSpeed);
			}else{
				entity.AddVelocity(0f, finalSpeed);
			}
			// final position
			entity.Translate(0f, entity.Velocity.y * Time.deltaTime, true);
		}
		
		public override bool ShouldApplyGravity {
			get {
				return false;
			}
		}

		
	}
	
	
}
