/*
 * Holds a dialogue's id, three options, a close option and a selectCity flag; Open hands it to
 * DialogueManager.
 */
using UnityEngine;

public class Dialogue : ScriptableObject {

    public string id;
    public DialogueOption option1;
    public DialogueOption option2;
    public DialogueOption option3;
    public DialogueOption optionClose;

    public bool selectCity;

    public void Open(Transform transform, Vector3 shift, EntityManager.NPC npc) {
        DialogueManager.Instance.Open(this, transform, shift, npc);
    }

}
