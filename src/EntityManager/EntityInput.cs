/*
 * Turns named cInput bindings into the axis and button values an entity reads, returning 0 or
 * false whenever the game is not in the MainGame state. GetKey, GetKeyDown, GetKeyUp and GetAxis
 * also return a neutral value while an input field is selected, so typing into UI does not move
 * the entity. The digital axes, run button and hand buttons read keys through GetKey, so they
 * share that gate. The hand buttons are also ignored while the pointer is over a UI object.
 */
using UnityEngine;

namespace EntityManager{
	public class EntityInput : BaseInput{
		
		[Tooltip("Check this to make the default movement run instead of walk, so to walk the player needs to hold the run button.")]
		[SerializeField] private bool runAsDefault = false;
		
		// properties =======================================================================
		public override float HorizontalAxis {
			get {
				if(GameManager.Instance.State == GameState.MainGame) return GetAxis("Horizontal");
				return 0f;
			}
		}
		
		/// <summary>
		/// Opposing keys cancel out: Left and Right held together give 0, not whichever direction
		/// is checked first.
		/// </summary>
		public override int HorizontalAxisDigital {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					if(GetKey("Left") && GetKey("Right")){
						return 0;
					}else if(GetKey("Left")){
						return -1;
					}else if(GetKey("Right")){
						return 1;
					}
				}
				return 0;
			}
		}
		
		public override float VerticalAxis {
			get {
				if(GameManager.Instance.State == GameState.MainGame) return GetAxis("Vertical");
				return 0f;		
			}
		}

		public override int VerticalAxisDigital {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					// Down and Up held together cancel to 0, the same way as the horizontal keys.
					if(GetKey("Down") && GetKey("Up")){
						return 0;
					}else if(GetKey("Down")){
						return -1;
					}else if(GetKey("Up")){
						return 1;
					}
				}
				return 0;
			}
		}
		
		public override bool RunButton {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					// Inverted here so the property reports whether to run, whatever runAsDefault
					// is set to.
					if(RunAsDefault) return !GetKey("Run");
					else return GetKey("Run");
				}
				return false;
			}
		}
		
		public override bool MainHandButton {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					// A click on a UI element is not passed on as a hand action. This reads
					// EventSystem.current, so the scene needs an EventSystem.
					if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return false;
					return GetKey("LeftClick");
				}
				return false;
			}
		}

		public override bool MainHandButtonDown {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return false;
					return GetKeyDown("LeftClick");
				}
				return false;		
			}
		}

		public override bool SecondaryHandButton {
			get {
				if(GameManager.Instance.State == GameState.MainGame){
					if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return false;
					return GetKey("RightClick");
				}
				return false;	
			}
		}

		public override bool RunAsDefault {
			get { return runAsDefault; }
			set { runAsDefault = value;}
		}
		
		
		// ===================================================================================
		
		public override bool GetKey(string key){
			if(GameManager.Instance.State == GameState.MainGame){
				// Checked before querying cInput, so text typed into a field never counts as a
				// game key press.
				if(GameManager.Instance.IsInputFieldSelected()) return false;
				return cInput.GetKey(key);
			}
			return false;
		}
		
		public override bool GetKeyDown(string key){
			if(GameManager.Instance.State == GameState.MainGame){
				if(GameManager.Instance.IsInputFieldSelected()) return false;
				return cInput.GetKeyDown(key);
			}
			return false;			
		}
		
		public override bool GetKeyUp(string key){
			if(GameManager.Instance.State == GameState.MainGame){
				if(GameManager.Instance.IsInputFieldSelected()) return false;
				return cInput.GetKeyUp(key);
			}
			return false;
		}

		/// <summary>
		/// Axis counterpart of GetKey with the same two gates. HorizontalAxis and VerticalAxis read
		/// their values through it.
		/// </summary>
		public virtual float GetAxis(string key){
			if(GameManager.Instance.State == GameState.MainGame){
				if(GameManager.Instance.IsInputFieldSelected()) return 0f;
				return cInput.GetAxis(key);
			}
			return 0f;
		}
	}
}
