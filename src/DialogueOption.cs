/// <summary>
/// A dialogue choice: the action it triggers and the dialogue it leads to.
/// </summary>
[System.Serializable]
public class DialogueOption
{
    public DialogueAction action;
    public Dialogue nextDialogue;
}
