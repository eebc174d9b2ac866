/// <summary>
/// What a dialogue option does. None hides the option.
/// </summary>
public enum DialogueAction
{
    None,
    ChangeDialogue,
    BecomeAgressive,
    Close
}
