/*
 * Restriction that accepts the item being dragged in MenuManager only when it is an Ore, Block or
 * Misc flagged as fuel.
 */
using UnityEngine;

public class FuelRestriction : ItemRestriction {

    public override bool CheckRestriction() {
        Item item = MenuManager.Instance.DraggingItem.Item;
        if (item is Ore) {
            if ((item as Ore).isFuel)
                return true;
        } else if (item is Block) {
            if ((item as Block).isFuel)
                return true;
        } else if (item is Misc) {
            if ((item as Misc).isFuel)
                return true;
        }
        return false;
    }
}
