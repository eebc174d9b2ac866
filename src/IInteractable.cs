// A world item component that does something when the player interacts with it (E)
public interface IInteractable
{
    void Init(WorldItem worldItem);
    void InteractAction();
    void OnGeneratePickup();
}
