/*
 * Crouch state controller: it takes control while the entity is grounded and the digital vertical
 * axis reads -1, zeroes horizontal speed on Crouch, faces wherever the horizontal axis points and
 * shows the crouch animation. Pressing Jump while crouched starts a downward passthrough, and
 * holding Jump turns passthrough collisions off.
 */
using UnityEngine;

namespace EntityManager{
    public class CrouchController : EntityController, ICrouchController {
        #region Customizable Variables
        public bool allowFreeMovement;
        #endregion
        #region Properties
        public override bool WantsControl {
            get {
                // Only a full down reading of -1 counts, and leaving the ground cancels the
                // crouch.
                return entity.Grounded && entity.Input.VerticalAxisDigital == -1;
            }
        }

        public override bool AllowFreeMovement {
            get {
                return allowFreeMovement;
            }
        }

        public override bool Crouching {
            get {
                return true;
            }
        }

        public override int FacingDirection {
            get {
                // This is the raw digital axis, so it is 0 when there is no horizontal input.
                return entity.Input.HorizontalAxisDigital;
            }
        }

        public bool WantsCrouch {
            get {
                return WantsControl;
            }
        }
        #endregion

        public void Crouch(){
            // Only X is zeroed, and vertical velocity is left as it is.
            entity.SetVelocityX(0);
        }

        public override AnimationState AnimationState {
            get {
                return AnimationState.Crouch;
            }
        }
        public override bool ShouldDoPassthroughCollisions {
            get {
                // Reading this getter has a side effect: on the frame Jump is first pressed it
                // starts a down passthrough.
                if (entity.Input.GetKeyDown("Jump")){
                    entity.ActivateDownPassthrough();
                }

                // The getter answers false while Jump stays held and true again once it is
                // released.
                if (entity.Input.GetKey("Jump")){
                    return false;
                }
                
                return true;
            }
        }
    }
}
