/// <summary>
/// What choosing a dialogue option does: nothing, switch dialogue, turn aggressive, or close.
/// </summary>
public enum DialogueAction
{
    None,
    ChangeDialogue,
    BecomeAgressive,
    Close
}
