/*
 * Dialogue state controller that takes control and asks for its action while the NPC is in
 * dialogue. It turns the entity toward the player, and its action does nothing.
 */
using UnityEngine;

namespace EntityManager{
    public class DialogueController : EntityController, ICustomController {
        #region Customizable Variables
        public NPC npc;
        #endregion
        public override int FacingDirection {
            get {
                // A player at exactly the same X gives 1.
                return GameManager.Instance.player.transform.position.x < transform.position.x ? -1 : 1;
            }
        }

        public override bool WantsControl {
            get {
                return npc.inDialogue;
            }
        }

        public bool WantsAction {
            get {
                return npc.inDialogue;
            }
        }


        public void Action (){
            // Do nohing...
        }

        public bool CanStopOtherMovement {
            get {
                return false;
            }
        }
    }
}
