/// <summary>
/// Kinds of timed effect an ActionEvent can carry; ActionEvent.DoAction acts on four of them.
/// </summary>
public enum ActionEventType
{
    ActivateHitbox,
    DeactivateHitbox,
    SpawnPrefab,
    ActivateBlockDestructor,
    CustomAction,
    PlaySound,
    SpendStamina
}
