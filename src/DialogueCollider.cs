/*
 * Starts its NPC's dialogue only when no other dialogue is open.
 */
using UnityEngine;

public class DialogueCollider : MonoBehaviour {

    public EntityManager.NPC npc;

    public void StartDialogue() {
        if (!DialogueManager.Instance.IsDialogueOpen()) {
            npc.OpenDialogue();
        }
    }
}
