using UnityEngine;

namespace EntityManager{
	[System.Serializable]
	public class EntityRaycast{

		public const float minLength = 0.2f;

		[SerializeField] private RaycastDirection direction; 
		[SerializeField] private Vector2 end; // Raycast end position relative to the game object
		[SerializeField] private Transform transform; // Game object that will use this Raycast

		[SerializeField] private Entity entity; // same gameobject as transform, used for calcs

		public float verticalMinLength = 0.42f;
		
		public RaycastHit2D lastHit;
		public RaycastHit2D[] lastHits;
		
		// Raycast direction
		public RaycastDirection Direction{
			get { return direction; }
			set { direction = value; }
		}

		// Raycast end position relative to the game object
		public Vector2 End{
			get { return end; }
			set { end = value; }
		}

		public Vector2 WorldEnd{
			// End is rotated with the object, so offsets follow its rotation.
			get { return transform.position + (transform.rotation *  End); }
		}

		public Vector2 PositionWorldEnd(Vector3 position){
			return position + transform.rotation * End;
		}

		// Raycast origin position relative to the game object
		public Vector2 Origin {
			get { return WorldEnd - (Vector2)(transform.rotation * GetDirection() * Length); }
		}
		
		// Game object that will use this Raycast
		public Transform Transform{
			get { return transform; }
			set { transform = value; }
		}

		public Entity Entity{
			get { return entity; }
			set { entity = value; }
		}
		
		// Hit length
		public float Length { 
			// Length grows with this frame's movement. Falling at vy = -10 with dt = 0.02 gives
			// 0.42 + 0.2 = 0.62 for Down. Horizontal rays never drop below minLength. Vertical
			// ones are not floored.
			get{ 
				// all calculations are made here based on entity.velocity
				if(Entity == null){
					// Without an Entity a fixed minLength ray is still returned, so callers keep
					// working.
					Debug.LogError("Smart Raycasts need a Entity Controller Reference");
					return minLength;
				}

				if(direction == RaycastDirection.Down){
					return verticalMinLength + -Entity.Velocity.y*Time.deltaTime;
				}else if(direction == RaycastDirection.Right){
					if(Entity.Velocity.x > 0f){
						return minLength + Entity.Velocity.x*Time.deltaTime;
					}else{
						return minLength;
					}
				}else if(direction == RaycastDirection.Left){
					if(Entity.Velocity.x < 0f){
						return minLength + -Entity.Velocity.x*Time.deltaTime;
					}else{
						return minLength;
					}
				}else{ // Up
					return verticalMinLength + Entity.Velocity.y*Time.deltaTime;
				}
			
			} 
		}
		
		public bool Raycast(int layerMask, float extraLength = 0f){ // Sends a ray in the respective direction and detects if collided with anything on LayerMask
			// Length reads Time.deltaTime and the current velocity, so casts are only meaningful
			// in the frame they are used. extraLength reaches past WorldEnd.
			lastHit = Physics2D.Raycast(Origin, transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if(lastHit){
				return true;
			}else{
				return false;
			}
		}

		public bool RaycastExtraOrigin(int layerMask, float extraOrigin){
			// The origin moves back by extraOrigin and the length grows by the same amount, so the
			// ray still ends at WorldEnd but starts further behind it.
			Vector2 newOrigin = WorldEnd - (Vector2)(transform.rotation * GetDirection() * (Length+extraOrigin));
			lastHit = Physics2D.Raycast(newOrigin, transform.rotation * GetDirection(), Length+extraOrigin, layerMask);
			if(lastHit){
				return true;
			}else{
				return false;
			}
		}

		public bool RaycastAll(int layerMask, float extraLength = 0f){
			lastHits = Physics2D.RaycastAll(Origin, transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if(lastHits != null && lastHits.Length > 0){
				return true;
			}else{
				return false;
			}
		}

		public bool RaycastFromPosition(Vector3 pos, int layerMask, float extraLength = 0f){
			Vector3 end = pos + transform.rotation *  End;
			// Same geometry as Origin, but placed at pos with the current rotation.
			Vector2 origin = end - transform.rotation * GetDirection() * Length;
			lastHit = Physics2D.Raycast(origin, transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if(lastHit){
				return true;
			}else{
				return false;
			}
		}

		// Retorna o vetor indicando a direcao do Raycast
		public Vector2 GetDirection(){
			switch(Direction){
				
				case RaycastDirection.Down:
					return new Vector2(0, -1);
				case RaycastDirection.Up:
					return new Vector2(0, 1);
				case RaycastDirection.Right:
					return new Vector2(1, 0);
				case RaycastDirection.Left:
					return new Vector2(-1, 0);
				// An unknown direction gives a zero vector, so the cast has no direction.
				default:
					return Vector2.zero;
			}
		}
	}
}
