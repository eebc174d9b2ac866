/*
 * Hotbar slot that registers with MenuManager as a main or secondary slot under its hotbar number
 * and shows its secondary item's icon and ammo count. Clicks while an item is dragged are checked
 * against both slots sharing that number before the base slot takes them; otherwise the click is
 * passed on or selects the hotbar index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HotbarSlot : ItemSlot {
    public enum HotbarType {
        MainSlot,
        SecondarySlot
    }

    public HotbarType type;
    public Image secSprite;
    public int hotbarNumber;

    public HotbarItem hotbarItem;

    public AmmoQuantity ammoQuantity;

    private void Start() {
        switch (type) {
            case HotbarType.MainSlot:
                MenuManager.Instance.SetHotbar(hotbarNumber, this);
                break;
            case HotbarType.SecondarySlot:
                MenuManager.Instance.SetSecondaryHotbar(hotbarNumber, this);
                break;
        }
    }

    public void UpdateSecondarySprite(ItemStack itemStack) {
        if (itemStack) {
            secSprite.sprite = itemStack.Item.inventoryIcon;
            secSprite.gameObject.SetActive(true);

            // Only ammo shows a count, mirrored from the shown stack's stack number.
            if (itemStack.Item is Ammo) {
                ammoQuantity.gameObject.SetActive(true);
                ammoQuantity.StartMirror(itemStack.stackNumber);
            } else {
                ammoQuantity.gameObject.SetActive(false);
            }
        } else {
            secSprite.gameObject.SetActive(false);
            ammoQuantity.gameObject.SetActive(false);
        }
    }

    public override void OnPointerClick(PointerEventData eventData) {
        ItemStack hotbarItemStack = ItemStack;
        if (MenuManager.Instance.DraggingItem) {
            ItemStack hotbar = MenuManager.Instance.GetHotbar(hotbarNumber).ItemStack;
            ItemStack secHotbar = MenuManager.Instance.GetSecondaryHotbar(hotbarNumber).ItemStack;

            // Armor and ore never go onto either hotbar.
            if (MenuManager.Instance.DraggingItem.Item is Armor || MenuManager.Instance.DraggingItem.Item is Ore) {
                return;
            }
            if (type == HotbarType.MainSlot) {
                // Main slot refuses ammo, and refuses great hammers, great swords and spears while
                // the secondary is filled; a bow is refused only when the secondary holds
                // something other than ammo.
                if (MenuManager.Instance.DraggingItem.Item is Ammo || (secHotbar && MenuManager.Instance.DraggingItem.Item is Weapon && ((MenuManager.Instance.DraggingItem.Item as Weapon).weaponType == WeaponType.GreatHammer ||
                    (MenuManager.Instance.DraggingItem.Item as Weapon).weaponType == WeaponType.GreatSword ||
                    (MenuManager.Instance.DraggingItem.Item as Weapon).weaponType == WeaponType.Spear ||
                    ((MenuManager.Instance.DraggingItem.Item as Weapon).weaponType == WeaponType.Bow && !(secHotbar.Item is Ammo))))) {
                    return;
                }
            }

            if (type == HotbarType.SecondarySlot) {
                // Secondary slot refuses everything while the main holds one of those weapons,
                // except ammo beside a bow, and never takes consumables, blocks, tools or weapons.
                if ((hotbar && hotbar.Item is Weapon && 
                    ((hotbar.Item as Weapon).weaponType == WeaponType.GreatHammer ||
                    (hotbar.Item as Weapon).weaponType == WeaponType.GreatSword ||
                    (hotbar.Item as Weapon).weaponType == WeaponType.Spear ||
                    ((hotbar.Item as Weapon).weaponType == WeaponType.Bow && !(MenuManager.Instance.DraggingItem.Item is Ammo)))) || (MenuManager.Instance.DraggingItem.Item is Consumable || MenuManager.Instance.DraggingItem.Item is Block || MenuManager.Instance.DraggingItem.Item is ToolItem || MenuManager.Instance.DraggingItem.Item is Weapon)) {
                    return;
                }
                
            }

            // A consumable or block in the main slot also keeps the secondary closed.
            if (type == HotbarType.SecondarySlot && hotbar) {
                if ((hotbar.Item is Consumable || hotbar.Item is Block)) {
                    return;
                }
            }

            base.OnPointerClick(eventData);
            // Changing the selected slot's contents tells MenuManager the held item changed.
            if (MenuManager.Instance.selectedSlot == hotbarNumber) {
                MenuManager.Instance.ItemChanged();
            }
        } else if (hotbarItemStack && MenuManager.Instance.CanChangeHotItems) {
            base.OnPointerClick(eventData);
            if (MenuManager.Instance.selectedSlot == hotbarNumber) {
                MenuManager.Instance.ItemChanged();
            }
        } else {
            MenuManager.Instance.SelectSlot(hotbarNumber);
        }
    }
}
