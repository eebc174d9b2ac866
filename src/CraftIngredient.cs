/*
 * Shows one recipe ingredient as an icon and a count, and hands itself back to the owning
 * CraftWindow's pool when removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftIngredient : MonoBehaviour {
    [HideInInspector]
    public Item item;

    public Image icon;
    public Text quantity;

    public Color haveQuantity, dontHaveQuantity;

    [HideInInspector]
    public CraftWindow craftWindow;
    public ItemDescriptionCaller caller;

    public void SetIngredient(Item item, int quantity, bool haveQuantity) {
        this.item = item;
        if (caller) { caller.item = item; }

        icon.sprite = item.inventoryIcon;

        this.quantity.text = quantity.ToString();

        // The count's colour shows whether the inventory holds enough of this ingredient.
        this.quantity.color = haveQuantity ? this.haveQuantity : dontHaveQuantity;
    }

    public void Remove() {
        craftWindow.IngredientPool = this;
    }

}
