/*
 * Allows the dragged item only when it is a Consumable whose itemOnCook is set.
 */
using UnityEngine;

public class CookRestriction : ItemRestriction {

	public override bool CheckRestriction() {
        Item dragging = MenuManager.Instance.DraggingItem.Item;

        if ((dragging is Consumable) && (dragging as Consumable).itemOnCook) {
            return true;
        }

        return false;
	}

}
