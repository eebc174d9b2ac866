/*
 * An inventory or chest slot that holds one item stack as its last child transform, writes it to
 * and reads it from a binary stream, and turns mouse clicks into item moves. OnPointerClick reads
 * the slot's current stack and then, only while MenuManager allows changes, takes one of three
 * paths. A shift-click merges the stack into the open chest or the inventory and then moves it
 * there, a click while MenuManager.DraggingItem is set drops or merges the held stack, and a plain
 * click picks up or splits the slot's stack. Quantities are capped by
 * GameManager.Instance.maxItemStack, and most paths end by calling Inventory.OnChangeInventory.
 * SaveToStream and the two load methods share one record layout: a presence flag, the item's own
 * data, then a two-byte unsigned quantity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;

public class ItemSlot : MonoBehaviour, IPointerClickHandler {
    // Variables
    public bool isInventorySlot; // is it an inventory slot (the slots from the hotbar/bottom slots)
    public ItemRestriction restriction; // restriction for for the item placed here (example: armors)
    public bool placeable = true; // lock placement, if placeable = false, then no item can be placed here

    /// <summary>
    /// Returns null when the slot has no children; otherwise it returns the ItemStack component of
    /// the last child, so earlier children are never considered.
    /// </summary>
    public ItemStack ItemStack {
        get {
            if(transform.childCount > 0) {
                return transform.GetChild(transform.childCount - 1).GetComponent<ItemStack>();
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// An empty slot writes only false. A filled slot writes true, then lets the item write itself,
    /// then writes the quantity as a ushort, matching the read order in LoadFromStream.
    /// </summary>
    public void SaveToStream(BinaryWriter writer) {
        ItemStack stack = ItemStack;
        if (stack != null) {
            writer.Write(true);

            stack.Item.SaveToStream(writer);
            writer.Write((ushort)stack.Quantity);
        } else {
            writer.Write(false);
        }
    }

    /// <summary>
    /// Reads the record written by SaveToStream. On false nothing more is read and the slot is left
    /// as it is. The new stack is created as a child of this slot, and its quantity then goes
    /// through the ItemStack.Quantity setter.
    /// </summary>
    public void LoadFromStream(BinaryReader reader) {
        if (reader.ReadBoolean()) {
            Item item = ItemFactory.LoadFromStream(reader);
            ItemStack stack = MenuManager.Instance.Inventory.CreateItemStack(item, transform);
            stack.Quantity = reader.ReadUInt16();
        }
    }

    /// <summary>
    /// Reads the same record without building a UI stack. It reads and discards the quantity so the
    /// reader stays aligned for the next record, and it returns null for an empty slot.
    /// </summary>
    public static Item LoadFromStreamOnlyItem(BinaryReader reader) {
        Item item = null;
        if (reader.ReadBoolean()) {
            item = ItemFactory.LoadFromStream(reader);
            reader.ReadUInt16(); // skip quantity
        }

        return item;
    }

    public virtual void OnPointerClick(PointerEventData eventData) {
        AudioManager.Instance.Click();
        ItemStack itemStck = ItemStack;

        // When CanChangeHotItems is false, a click only plays the click sound.
        if(MenuManager.Instance.CanChangeHotItems) {
            // if you hold shift, Itemstacks are send from the inventory to the chest and back
            if(itemStck && Input.GetKey(KeyCode.LeftShift)) {
                // Shift-clicking an inventory slot sends its stack to the open chest, and
                // shift-clicking any other slot sends it to the inventory. With no open chest, an
                // inventory slot does nothing.
                if(isInventorySlot) {
                    ChestWindow chestWindow = MenuManager.Instance.GetOpenChest();
                    if(chestWindow) {
                        // push the stacks to the chest inventory
                        if(itemStck.Item.stackable) {
                            // Each pass fills the first chest stack with the same id that is below
                            // the cap. With a cap of 64, moving 10 onto a chest stack of 60 gives
                            // 70, so the chest stack becomes 64 and 6 remain, and the loop
                            // searches again. The loop stops when the moved quantity reaches 0 or
                            // no partial stack matches.
                            while(itemStck && itemStck.Quantity > 0) {
                                // For Stacks
                                bool found = false;

                                // Look for Itemstacks that have the same Item in the Chest Inventory
                                for(int i = 0; i < chestWindow.slots.Length; i++) {
                                    ItemSlot chestSlot = chestWindow.slots[i];
                                    if(chestSlot.ItemStack && chestSlot.ItemStack.Item.id == itemStck.Item.id && chestSlot.ItemStack.Quantity < GameManager.Instance.maxItemStack) {
                                        // calculate the new quantity 
                                        if(chestSlot.ItemStack.Quantity + itemStck.Quantity > GameManager.Instance.maxItemStack) {
                                            itemStck.Quantity = (chestSlot.ItemStack.Quantity + itemStck.Quantity) - GameManager.Instance.maxItemStack;
                                            chestSlot.ItemStack.Quantity = GameManager.Instance.maxItemStack;
                                            MenuManager.Instance.Inventory.OnChangeInventory();
                                            found = true;
                                            break;
                                        }

                                        chestSlot.ItemStack.Quantity += itemStck.Quantity;
                                        itemStck.Quantity = 0;
                                        MenuManager.Instance.Inventory.OnChangeInventory();
                                        found = true;
                                        break;
                                    }
                                }

                                if(!found) {
                                    break;
                                }
                            }
                        }

                        // Find a free slot
                        for(int i = 0; i < chestWindow.slots.Length; i++) {
                            // Whatever is left, or the whole stack if it is not stackable, is
                            // reparented into the first empty chest slot. If no chest slot is
                            // empty, the stack stays in this slot.
                            if(!chestWindow.slots[i].ItemStack) {
                                itemStck.transform.SetParent(chestWindow.slots[i].transform);
                                // After SetParent the moved stack is the chest slot's last child,
                                // so the getter returns it and this line recentres it in that
                                // slot.
                                chestWindow.slots[i].ItemStack.transform.localPosition = Vector3.zero;
                                MenuManager.Instance.Inventory.OnChangeInventory();
                                return;
                            }
                        }
                    }
                }
                else {
                    // push the stacks to the inventory
                    if(itemStck.Item.stackable) {
                        // Works like the chest merge, but searches the inventory grid slots[tab,
                        // index] tab by tab, covering tabs.Count tabs with slotsTab slots each.
                        while(itemStck && itemStck.Quantity > 0) {
                            bool found = false;

                            // Look for Itemstacks that have the same Item in the Inventory
                            for (int i = 0; i < MenuManager.Instance.Inventory.tabs.Count; i++) {
                                for(int j = 0; j < MenuManager.Instance.Inventory.slotsTab; j++) {
                                    ItemSlot invSlot = MenuManager.Instance.Inventory.slots[i, j];
                                    if(invSlot.ItemStack && invSlot.ItemStack.Item.id == itemStck.Item.id && invSlot.ItemStack.Quantity < GameManager.Instance.maxItemStack) {
                                        // calculate the new quantity 
                                        if (invSlot.ItemStack.Quantity + itemStck.Quantity > GameManager.Instance.maxItemStack) {
                                            itemStck.Quantity = (invSlot.ItemStack.Quantity + itemStck.Quantity) - GameManager.Instance.maxItemStack;
                                            invSlot.ItemStack.Quantity = GameManager.Instance.maxItemStack;
                                            MenuManager.Instance.Inventory.OnChangeInventory();
                                            found = true;
                                            break;
                                        }

                                        invSlot.ItemStack.Quantity += itemStck.Quantity;
                                        itemStck.Quantity = 0;
                                        MenuManager.Instance.Inventory.OnChangeInventory();
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (!found) {
                                break;
                            }
                        }
                    }

                    
                    // Find a free slot
                    for(int i = 0; i < MenuManager.Instance.Inventory.tabs.Count; i++) {
                        for(int j = 0; j < MenuManager.Instance.Inventory.slotsTab; j++) {
                            // The first empty slot in tab order receives the remaining stack. If
                            // every slot is full, nothing moves.
                            ItemSlot invSlot = MenuManager.Instance.Inventory.slots[i, j];
                            if(!invSlot.ItemStack) {
                                itemStck.transform.SetParent(invSlot.transform);
                                invSlot.ItemStack.transform.localPosition = Vector3.zero;
                                MenuManager.Instance.Inventory.OnChangeInventory();
                                return;
                            }
                        }
                    }
                }
            }else if(MenuManager.Instance.DraggingItem) {
                // If you are dragging an item somewhere
                if (!placeable) {
                    // A locked slot ignores every drop, including single-unit placement.
                    return;
                }

                // A slot without a restriction accepts any item. Otherwise CheckRestriction must
                // pass before anything is placed.
                if (restriction && !restriction.CheckRestriction()) {
                    return;
                }

                // If the itemstack exists, the item is stackable and they are the same
                if(itemStck && itemStck.Item.stackable && itemStck.Item.id == MenuManager.Instance.DraggingItem.Item.id) {
                    // Don't do anything if the stack that grows is already at the maximum (with control on a right click, the dragged one)
                    bool takeBack = eventData.button == PointerEventData.InputButton.Right && Input.GetKey(KeyCode.LeftControl);
                    // Control with a right click makes the held stack grow instead of the slot's
                    // stack, so the full-stack check is made on the growing side. With a cap of 64
                    // and a held stack of 64, that click does nothing.
                    if((takeBack ? MenuManager.Instance.DraggingItem : itemStck).Quantity == GameManager.Instance.maxItemStack) {
                        return;
                    }

                    // On right click it places 1, on left click it places the whole draggeditem stack 
                    if(eventData.button == PointerEventData.InputButton.Right) {
                        // if control is pressed, it takes 1 back from the slot, else it places 1, if the dragged stack is 0, its destroyed
                        if(Input.GetKey(KeyCode.LeftControl)) {
                            // Moves one unit from the slot into the held stack. If the slot held
                            // only 1, the Quantity setter destroys it when it reaches 0.
                            itemStck.Quantity--;
                            MenuManager.Instance.DraggingItem.Quantity++;
                        } else {
                            // Places one unit. When the held stack reaches 0 its setter destroys
                            // it, and the dragging reference is cleared here.
                            itemStck.Quantity++;
                            MenuManager.Instance.DraggingItem.Quantity--;
                            if(MenuManager.Instance.DraggingItem.Quantity == 0) {
                                MenuManager.Instance.DraggingItem = null;
                            }
                        }
                    }else {
                        // A left click merges as much as fits and leaves the overflow in the hand.
                        // With a cap of 64, a slot of 50 and a held stack of 20, the hand keeps 6
                        // and the slot becomes 64. Otherwise the whole held stack is added and the
                        // held object is destroyed.
                        if (itemStck.Quantity + MenuManager.Instance.DraggingItem.Quantity > GameManager.Instance.maxItemStack) {
                            MenuManager.Instance.DraggingItem.Quantity = (itemStck.Quantity + MenuManager.Instance.DraggingItem.Quantity) - GameManager.Instance.maxItemStack;
                            itemStck.Quantity = GameManager.Instance.maxItemStack;
                        } else {
                            itemStck.Quantity += MenuManager.Instance.DraggingItem.Quantity;
                            Destroy(MenuManager.Instance.DraggingItem.gameObject);
                            MenuManager.Instance.DraggingItem = null;
                        }
                    }
                }else if(itemStck) {
                    // if the slot has an item and you are dragging something and they are different, it swaps the items
                    if (eventData.button == PointerEventData.InputButton.Right) {
                        // A right click onto a different item does nothing, so only a left click
                        // swaps.
                        return;
                    }

                    // Swaps the two stacks. The slot's stack becomes the held one, with this slot
                    // recorded as startParent, and moves under dragItemParent, while the
                    // previously held stack is placed in this slot.
                    ItemStack tempStack = MenuManager.Instance.DraggingItem;
                    MenuManager.Instance.DraggingItem = itemStck;
                    MenuManager.Instance.DraggingItem.startParent = transform;
                    MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.dragItemParent);
                    MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
 
                    tempStack.transform.SetParent(transform);
                    tempStack.transform.localPosition = Vector3.zero;
                }else {
                    // else it just places it in the slot
                    if (eventData.button == PointerEventData.InputButton.Right) {
                        // A right click onto an empty slot takes one unit from the hand and
                        // creates a new stack of that item in this slot. The hand reference is
                        // cleared once the held quantity reaches 0.
                        MenuManager.Instance.DraggingItem.Quantity--;
                        MenuManager.Instance.Inventory.CreateItemStack(MenuManager.Instance.DraggingItem.Item, transform);
                        if (MenuManager.Instance.DraggingItem.Quantity == 0) {
                            MenuManager.Instance.DraggingItem = null;
                        }
                    } else {
                        // A left click drops the whole held stack into the slot and empties the
                        // hand.
                        MenuManager.Instance.DraggingItem.transform.SetParent(transform);
                        MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
                        MenuManager.Instance.DraggingItem = null;
                    }
                }

                // Reached by every dragging path that does not return early, so locked,
                // restricted, full-stack and right-click-swap cases skip this notification.
                MenuManager.Instance.Inventory.OnChangeInventory();
            }else if(itemStck) {
                // if you are not dragging an item and the slot has an item in it
                // try to split the stack on a right click (take only 1 if control is pressed), else pick up the full stack
                if(eventData.button == PointerEventData.InputButton.Right && itemStck.Quantity > 1) {
                    int takeQuantity;
                    if(Input.GetKey(KeyCode.LeftControl)) {
                        takeQuantity = 1;
                    } else {
                        // Half of the stack, rounded down, goes to the hand. For example, from 7
                        // the hand takes 3 and the slot keeps 4.
                        takeQuantity = itemStck.Quantity / 2;
                    }

                    itemStck.Quantity -= takeQuantity;
                    // The taken amount becomes a new stack under dragItemParent, and startParent
                    // records this slot as its origin.
                    MenuManager.Instance.DraggingItem = MenuManager.Instance.Inventory.CreateItemStack(itemStck.Item, MenuManager.Instance.dragItemParent);
                    MenuManager.Instance.DraggingItem.Quantity = takeQuantity;
                    MenuManager.Instance.DraggingItem.startParent = transform;
                    MenuManager.Instance.Inventory.OnChangeInventory();
                } else {
                    // Picks up the whole stack by moving it under dragItemParent and remembering
                    // this slot as startParent.
                    MenuManager.Instance.DraggingItem = itemStck;
                    MenuManager.Instance.DraggingItem.startParent = transform;
                    MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.dragItemParent);
                    MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
                    MenuManager.Instance.Inventory.OnChangeInventory();
                }
            }
        }
    }
}
