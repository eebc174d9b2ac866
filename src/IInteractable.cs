/// <summary>
/// Contract for world-item behaviours that are set up from a WorldItem, interacted with, and told
/// when a pickup is generated.
/// </summary>
public interface IInteractable
{
    void Init(WorldItem worldItem);
    void InteractAction();
    void OnGeneratePickup();
}
