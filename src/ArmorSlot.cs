/*
 * Handles clicks on an armor slot. While an item is dragged, the slot accepts only armor of its
 * own type: it either drops the item in or swaps it with the stack already there. With nothing
 * dragged, it picks up the slot's stack. Each accepted change ends with the inventory's change
 * notification.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ArmorSlot : ItemSlot {
	
	public ArmorType		type;

	public override void OnPointerClick(PointerEventData eventData)
	{
		if(MenuManager.Instance.DraggingItem)
		{
			// A non-armor item or armor of another type is refused with a message naming the slot;
			// a type not listed below leaves that name empty.
			if(!(MenuManager.Instance.DraggingItem.Item is Armor) || (MenuManager.Instance.DraggingItem.Item as Armor).armorType != type)
			{
				string		slotName = string.Empty;
				switch(type)
				{
					case ArmorType.Head:
					slotName = "Head Armor";
					break;

					case ArmorType.Back:
					slotName = "Back Armor";
					break;

					case ArmorType.Chest:
					slotName = "Chest Armor";
					break;

					case ArmorType.Pants:
					slotName = "Pants Armor";
					break;
				}
				MessageManager.Instance.AddLangMessage("Only Armor", slotName);
				return;
			}

			if(ItemStack)
			{
				// Swap: the stack already in the slot becomes the dragged item, remembering this
				// slot as its origin, while the dropped stack takes its place here.
				ItemStack		stack = MenuManager.Instance.DraggingItem;
				MenuManager.Instance.DraggingItem = ItemStack;
				MenuManager.Instance.DraggingItem.startParent = transform;
				MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.dragItemParent);
				MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
				stack.transform.SetParent(transform);
				stack.transform.localPosition = Vector3.zero;
			}
			else
			{
				MenuManager.Instance.DraggingItem.transform.SetParent(transform);
				MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
				MenuManager.Instance.DraggingItem = null;

			}
			MenuManager.Instance.Inventory.OnChangeInventory();
		}
		else if (ItemStack && MenuManager.Instance.CanChangeHotItems)
		{
			MenuManager.Instance.DraggingItem = ItemStack;
			MenuManager.Instance.DraggingItem.startParent = transform;
			MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.dragItemParent);
			MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
			MenuManager.Instance.Inventory.OnChangeInventory();
		}
	}
}
