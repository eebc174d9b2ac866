/*
 * Shows a chest's contents as a grid of item slots and writes any changes back to the chest when
 * the window closes. Start builds one slot per ChestSize value. Open stores the chest, mirrors
 * chest.slots into the slots' ItemStacks, links the chest to this window and registers it with the
 * GameManager. Close unregisters, places any item still being dragged, then copies each slot's
 * stack back into chest.slots before calling chest.Closed. SetSlots indexes the slots array, so
 * Start must have run before Open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChestWindow : Window {

	public ChestSize		size;
	public RectTransform	slotsPanel;
	public GameObject		slotPrefab;
	public ItemSlot[]		slots;
	public Text				headerText;
	public GameObject		itemPrefab;

	private Chest			chest;

	protected override void Start()
	{
		base.Start();

		// The enum's numeric value is the slot count; a size worth 12 makes 12 slot objects.
		slots = new ItemSlot[(int)size];

		for(int i = 0; i < (int)size; i++)
		{
			GameObject				go = Instantiate<GameObject>(slotPrefab);

			go.transform.SetParent(slotsPanel);
			// SetParent keeps world scale by default, so the scale is reset to match the panel.
			go.transform.localScale = Vector3.one;
			slots[i] = go.GetComponent<ItemSlot>();
		}
	}

	public void Open(string title, Chest chest)
	{
		SetTitle(title);

		this.chest = chest;
		SetSlots();
		chest.chestWindow = this;

		GameManager.Instance.RegisterOpenWindow(this, chest.transform.position);

		Open(false);
	}

	public void SetTitle(string title)
	{
		headerText.text= title;
	}

	private void SetSlots()
	{
		// Loops over the chest's entries and uses the same index into the window's slots, so
		// chest.slots may not be longer than the slots array.
		for(int i = 0; i < chest.slots.Length; i++)
		{
			ItemStack		stack = slots[i].ItemStack;

			// An entry counts as filled only when it is non-null and has an item; otherwise any
			// stack left in the slot from an earlier chest is destroyed.
			if (chest.slots[i] != null && chest.slots[i].item)
			{
				if(stack == null)
				{
					GameObject		item = Instantiate(itemPrefab, slots[i].transform.position, Quaternion.identity);
					// The item is parented to the window to fix its scale, then moved under the
					// slot without keeping world position and centred there.
					item.transform.SetParent(transform);
					item.transform.localScale = Vector3.one;
					item.transform.SetParent(slots[i].transform, false);
					item.transform.localPosition = Vector3.zero;
					ItemStack		newStack = item.GetComponent<ItemStack>();
					newStack.Item = chest.slots[i].item;
					newStack.Quantity = chest.slots[i].quantity;
				}
				else
				{
					// An existing stack is reused and overwritten rather than replaced.
					stack.Item = chest.slots[i].item;
					stack.Quantity = chest.slots[i].quantity;
				}
			}
			else if(slots[i].ItemStack != null)
			{
				Destroy(slots[i].ItemStack.gameObject);
			}
		}
	}

	public override void Close()
	{
		GameManager.Instance.UnregisterOpenWindow(this);

		base.Close(false);

		// An item still being dragged goes back to its starting parent if that is empty, otherwise
		// to the first empty chest slot; if none is empty, the drag stays set.
		if(MenuManager.Instance.DraggingItem)
		{
			if(MenuManager.Instance.DraggingItem.startParent.childCount == 0)
			{
				MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.startParent);
				MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
				MenuManager.Instance.DraggingItem = null;
			}
			else
			{
				for(int i = 0; i < (int)size; i++)
				{
					if(!slots[i].ItemStack)
					{
						MenuManager.Instance.DraggingItem.transform.SetParent(slots[i].transform);
						MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
						MenuManager.Instance.DraggingItem = null;
						break;
					}
				}
			}
		}

		// Each slot with a stack overwrites its chest entry or creates one; each empty slot clears
		// its entry to null, so items taken out are removed from the chest.
		for(int i = 0; i < slots.Length; i++)
		{
			ItemStack			stack = slots[i].ItemStack;
			
			if (stack)
			{
				if (chest.slots[i] != null)
				{
					chest.slots[i].item = stack.Item;
					chest.slots[i].quantity = stack.Quantity;
				}
				else
					chest.slots[i] = new ItemQuantity(stack.Item, stack.Quantity);
			}
			else if (chest.slots[i] != null)
				chest.slots[i] = null;
		}

		// Called last so the chest sees its updated slots.
		chest.Closed();
	}
}
