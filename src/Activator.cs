/*
 * Lets a world item be interacted with: InteractAction calls ToogleActive on the WorldItem passed
 * to Init, and OnGeneratePickup drops nothing.
 */
using UnityEngine;

public class Activator : MonoBehaviour, IInteractable {

    private WorldItem worldItem;

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    public void InteractAction()
    {
        worldItem.ToogleActive();
    }

    public void OnGeneratePickup()
    {
        //does not drop anything
    }
}
