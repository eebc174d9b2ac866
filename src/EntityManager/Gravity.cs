/*
 * Supplies a gravity value taken from Unity physics, from the planet, or from the component's own
 * gravity field, as gravityType selects.
 */
using UnityEngine;

namespace EntityManager{
	public class Gravity : MonoBehaviour{
		
		public GravityType gravityType;
		public float gravity = 0f;
		
		protected Entity entity;
		
		public virtual float Value{
			get{
				switch(gravityType){
				case GravityType.FromPhysics:
					return Physics.gravity.y;
				case GravityType.FromPlanet:
					return Planet.Instance.gravity;
				default:
					return gravity;
				}
			}
			
		}
		
		public virtual void Init(Entity entity){
			this.entity = entity;
		}
		
	}
}
