/*
 * Tracks the one open dialogue and its NPC, shows it in the bubble, and closes it when the player
 * strays too far.
 */
using UnityEngine;

public class DialogueManager : MonoBehaviour {

    public DialogueBubble dialogueBubble;

    private Dialogue currentDialogue;
    private EntityManager.NPC currentNPC;

    public static bool isActive {
        get { return instance != null; }
    }

    /// <summary>
    /// Set in Awake, so Instance is null until this component has woken; isActive reports that.
    /// </summary>
    private static DialogueManager instance;
    public static DialogueManager Instance {
        get { return instance; }
    }

    public bool IsDialogueOpen() {
        return (currentDialogue != null);
    }

    private void Awake() {
        instance = this;
    }

	public void Open (Dialogue dialogue, Transform transform, Vector3 shift, EntityManager.NPC npc) {
	    currentDialogue = dialogue;
	    currentNPC = npc;

	    // Only a non-null dialogue initialises the bubble and marks the NPC as talking.
	    if (currentDialogue is Dialogue) {
	        dialogueBubble.Init(transform, shift, dialogue, npc);
	        npc.inDialogue = true;
	    }
	}

    public void Close() {
        if (currentDialogue != null) {
            dialogueBubble.Close();
            currentNPC.inDialogue = false;
            currentDialogue = null;
            currentNPC = null;
        }
    }

    private void Update() {
        // Beyond 6 units from the NPC, the bubble's close option is triggered as if clicked.
        if (currentNPC != null && !GameManager.Instance.player.Entity.CheckAllowedDistance(6, currentNPC.transform.position)) {
            dialogueBubble.OptionCloseClick();
        }
    }

}
