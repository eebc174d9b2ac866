using UnityEngine;
using UnityEngine.UI;

public class ItemStack : MonoBehaviour {
    // Variables
    public static ItemStack draggedItem; // Item that is currently being dragged
    [HideInInspector][SerializeField] private Item item; // Item in the ItemStack
    [HideInInspector]public Transform startParent; // Original slot of the ItemStack
    [SerializeField][HideInInspector] private int quantity = 1; // Quantity of the ItemStack
    public Image icon; // Icon on the ItemStack
    public Text stackNumber; // Text to show the Quantity
    public ItemDescriptionCaller caller; // ItemDescriptionCaller on the ItemStack

    public Item Item {
        get {
            return item;
        }
        set {
            item = value;
            if(caller) {
                caller.item = value;
            }
            // A null value would throw here. Non-stackable items hide the count by making its text
            // fully transparent.
            icon.sprite = item.inventoryIcon;

            if(item.stackable) {
                stackNumber.color = new Color(stackNumber.color.r, stackNumber.color.g, stackNumber.color.b, 1f);
            } else {
                stackNumber.color = new Color(stackNumber.color.r, stackNumber.color.g, stackNumber.color.b, 0f);
            }
        }
    }

    public int Quantity {
        get {
            return quantity;
        }
        set {
            // Values above the maximum are ignored and the old quantity is kept, so callers must
            // cap values before setting them. There is no lower bound.
            if(value <= GameManager.Instance.maxItemStack) {
                quantity = value;
                stackNumber.text = quantity.ToString();

                // Refreshes the Crafting Windows
                MenuManager.Instance.Inventory.OnChangeInventoryDelayed();

                // Destroys the Itemstack if it reaches 0
                if(quantity <= 0) {
                    // Zero or less removes the stack. Unity delays the destroy until the end of
                    // the frame, so the reference still works for the rest of this call.
                    Destroy(gameObject);
                }
            }
        }
    }

    // Uses the Itemstack
    public void Use(EntityManager.Entity entity) {
        // Only consumables that pass CanUse are handed to the hands.
        if(item is Consumable && (item as Consumable).CanUse(entity)) {
            MenuManager.Instance.hands.UseItem(entity, this);
        }
    }
}
