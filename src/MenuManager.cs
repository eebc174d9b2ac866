/*
 * Runs the in-game UI as a singleton set in Awake. It tracks two parallel rows of ten hotbar slots
 * and a table of windows registered by name, and keeps the player's Hands in step with the
 * selected slot. Update maps keys to window toggles and slot choices. Opening or closing
 * inventory-like windows expands or collapses the hotbar. Several members index fixed keys ("Quit
 * Menu", "Inventory", "Cooker", "Tiny Chest", "Small Chest"), so those windows must be registered
 * before Update runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EntityManager;

public class MenuManager : MonoBehaviour
{
	public Tooltip tooltip;

	/// <summary>
	/// Indexed by hotbar number minus one, with numbers 1 to 10; slot 10 is bound to the Hotbar0
	/// key. All ten entries in both rows must be set before UnselectAllHotbars or ContractHotbar
	/// run, since those loops touch every one.
	/// </summary>
	HotbarSlot[] hotbarSlots = new HotbarSlot[10];
	HotbarSlot[] secondaryHotbarSlots = new HotbarSlot[10];

	public Hands hands;
	public Dictionary<string, Window> windows = new Dictionary<string, Window>();

	public Animator hotbarAnim;

	/// <summary>
	/// 0 means no slot is selected; MainSelectedItem, SecondarySelectedItem and ItemChanged treat
	/// it that way.
	/// </summary>
	[HideInInspector]	public	int selectedSlot = 0;

	Inventory inventory;

	public	Inventory		 Inventory
	{
		get { return inventory; }
	}

	public RectTransform dragItemParent;

	ItemStack draggingItem;

	static MenuManager instance;

	#region Hand Functions

	void Awake()
	{
		instance = this;
	}

	public void	SetHotbar(int hotbarNumber, HotbarSlot slot)
	{
		hotbarSlots[hotbarNumber - 1] = slot;
	}

	public HotbarSlot	GetHotbar(int hotbarNumber)
	{
		return hotbarSlots[hotbarNumber - 1];
	}

	public void	SetSecondaryHotbar(int hotbarNumber, HotbarSlot slot)
	{
		secondaryHotbarSlots[hotbarNumber - 1] = slot;
	}

	public	HotbarSlot	GetSecondaryHotbar(int hotbarNumber)
	{
		return secondaryHotbarSlots[hotbarNumber - 1];
	}

	/// <summary>
	/// Starts true even though no item is held yet; the first assignment to DraggingItem sets it to
	/// match the item.
	/// </summary>
	bool dragging = true;

	public bool Dragging
	{
		get
		{
			return dragging;
		}
		set
		{
			dragging = value;
		}
	}

	public	ItemStack DraggingItem
	{
		get
		{
			return draggingItem;
		}

		// Sets the dragging flag from whether value tests true, stores the stack, and then tells
		// Hands so it can react to the held item.
		set
		{
			if(value)
			{
				dragging = true;
			}
			else
			{
				dragging = false;
			}

			draggingItem = value;
			hands.DraggingItemOnHand();
		}
	}

	#endregion

	void	Start()
	{
		// Replaces any inspector-assigned Hands with the player entity's component, so the player
		// must exist by the time Start runs.
		hands = GameManager.Instance.player.Entity.GetComponent<Hands>();
	}

	public	void	SetTooltip(string langCode)
	{
		tooltip.SetTooltip(langCode);
	}

	/// <summary>
	/// Choosing the slot that is already selected does nothing. If the new slot holds a Consumable,
	/// it is used at once and the selection stays where it was. Otherwise all highlights are
	/// cleared, both rows' slots at that number are highlighted, and both hands take their stacks.
	/// </summary>
	public	void SelectSlot(int hotbarNumber)
	{
		if(!hands.CanChangeHandItem())
		{
			return;
		}

		if(selectedSlot != hotbarNumber)
		{
			if(GetHotbar(hotbarNumber).ItemStack && GetHotbar(hotbarNumber).ItemStack.Item is Consumable)
			{
				GetHotbar(hotbarNumber).ItemStack.Use(GameManager.Instance.player.Entity);
				return;
			}

			selectedSlot = hotbarNumber;
			UnselectAllHotbars();
			GetHotbar(hotbarNumber).hotbarItem.Select();
			GetSecondaryHotbar(hotbarNumber).hotbarItem.Select();
			hands.MainHand = GetHotbar(hotbarNumber).ItemStack;
			hands.SecondaryHand = GetSecondaryHotbar(hotbarNumber).ItemStack;
		}
	}

	/// <summary>
	/// Returns null while no slot is selected.
	/// </summary>
	public ItemStack MainSelectedItem()
	{
		ItemStack stack = null;

		if(selectedSlot > 0)
		{
			stack = GetHotbar(selectedSlot).ItemStack;
		}

		return stack;
	}

	public ItemStack SecondarySelectedItem()
	{
		ItemStack stack = null;

		if(selectedSlot > 0)
		{
			return GetSecondaryHotbar(selectedSlot).ItemStack;
		}

		return stack;
	}

	/// <summary>
	/// While an item is being dragged the hands are left alone. Otherwise they are reloaded from
	/// the selected slot, or emptied when none is selected.
	/// </summary>
	public void ItemChanged()
	{
		if(!DraggingItem)
		{
			if(selectedSlot > 0)
			{
				hands.MainHand = GetHotbar(selectedSlot).ItemStack;
				hands.SecondaryHand = GetSecondaryHotbar(selectedSlot).ItemStack;
			}
			else
			{
				hands.MainHand = null;
				hands.SecondaryHand = null;
			}
		}
	}

	private void UnselectAllHotbars()
	{
		for(int i = 0; i < hotbarSlots.Length;i++)
		{
			hotbarSlots[i].hotbarItem.Unselect();
		}

		for(int i = 0; i < secondaryHotbarSlots.Length;i++)
		{
			secondaryHotbarSlots[i].hotbarItem.Unselect();
		}
	}

	#region Windows

	/// <summary>
	/// A duplicate key logs an error and returns false, keeping the first window. The "Inventory"
	/// window is also kept for the Inventory property, which is null if it is not an Inventory. The
	/// "Controls" window opens at once for a first-time player.
	/// </summary>
	public bool RegisterWindow(string key, Window window)
	{
		Window w;
		if(windows.TryGetValue(key, out w))
		{
			Debug.LogError("The key: \"" + key + "\" already is registered in windows.");
			return false;
		}

		windows.Add(key, window);

		if(key == "Inventory")
		{
			this.inventory = window as Inventory;
		}
		else if(key == "Controls")
		{
			if(GameManager.Instance.player.firstTime)
			{
				window.Open();
			}
		}
		return true;
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an unregistered key; the other window
	/// methods below share this.
	/// </summary>
	public	Window		GetWindow(string key)
	{
		return windows[key];
	}

	public	Window		OpenWindow(string key)
	{
		windows[key].Open();
		return windows[key];
	}

	public	void		OpenWindowNoReturn(string key)
	{
		OpenWindow(key);
	}

	/// <summary>
	/// Collapses the hotbar if no inventory-like window is left open. Closing never expands it.
	/// </summary>
	public	Window		CloseWindow(string key)
	{
		windows[key].Close();

		if(!CanChangeHotItems)
		{
			ContractHotbar();
		}

		return windows[key];
	}

	public	Window		ToogleWindow(string key)
	{
		if(windows[key].isOpen)
		{
			CloseWindow(key);
		}
		else
		{
			OpenWindow(key);
		}

		return windows[key];
	}

	/// <summary>
	/// Matches a substring of each window's windowName, not its registry key. Afterwards the hotbar
	/// is expanded or collapsed according to which windows remain open.
	/// </summary>
	public	bool		CloseAllWindowsWithWord(string word)
	{
		bool windowsClosed = false;
		foreach(KeyValuePair<string, Window> kvp in windows)
		{
			Window w = kvp.Value;
			if(w.isOpen && w.windowName.Contains(word))
			{
				w.Close();
				windowsClosed = true;
			}
		}

		if(CanChangeHotItems)
		{
			ExpandHotbar();
		}
		else
		{
			ContractHotbar();
		}

		return windowsClosed;
	}

	/// <summary>
	/// The first block toggles the quit menu; the block after it runs in the same frame. Trace:
	/// Menu pressed with Inventory open, so the first block does nothing and the second closes
	/// Inventory. Menu pressed with nothing open, so the first block opens the quit menu and the
	/// second skips. Menu pressed with the quit menu open, so the first block closes it and the
	/// second then clears the UI selection.
	/// </summary>
	void	Update()
	{
		if(!GameManager.Instance.IsInputFieldSelected())
		{
			if(cInput.GetKeyDown("Menu"))
			{
				if(GetWindow("Quit Menu").isOpen)
				{
					CloseWindow("Quit Menu");
				}
				else
				{
					bool otherWindowOpen = false;
					foreach(KeyValuePair<string, Window> kvp in windows)
					{
						if(kvp.Value.isOpen)
						{
							otherWindowOpen = true;
							break;
						}
					}

					if(!otherWindowOpen)
					{
						OpenWindow("Quit Menu");
					}
				}
			}
			
			if(cInput.GetKeyDown("Inventory"))
			{
				ToogleWindow("Inventory");
			}
			
			if(cInput.GetKeyDown("Craft"))
			{
				ToogleWindow("Craft");
			}

			if(cInput.GetKeyDown("Hotbar1"))
			{
				SelectSlot(1);
			}
			
			if(cInput.GetKeyDown("Hotbar2"))
			{
				SelectSlot(2);
			}
			
			if(cInput.GetKeyDown("Hotbar3"))
			{
				SelectSlot(3);
			}
			
			if(cInput.GetKeyDown("Hotbar4"))
			{
				SelectSlot(4);
			}
			
			if(cInput.GetKeyDown("Hotbar5"))
			{
				SelectSlot(5);
			}
			
			if(cInput.GetKeyDown("Hotbar6"))
			{
				SelectSlot(6);
			}
			
			if(cInput.GetKeyDown("Hotbar7"))
			{
				SelectSlot(7);
			}
			
			if(cInput.GetKeyDown("Hotbar8"))
			{
				SelectSlot(8);
			}
			
			if(cInput.GetKeyDown("Hotbar9"))
			{
				SelectSlot(9);
			}
			
			// The 0 key selects slot 10, the last in the row.
			if(cInput.GetKeyDown("Hotbar0"))
			{
				SelectSlot(10);
			}
		}

		// Unlike the block above, this one runs even while an input field is selected.
		if(cInput.GetKeyDown("Menu") && !windows["Quit Menu"].isOpen)
		{
			foreach(KeyValuePair<string, Window> kvp in windows)
			{
				if(kvp.Value.isOpen)
				{
					kvp.Value.Close();
				}
			}
			GameManager.Instance.RemoveUISelection(true);
		}
	}

	/// <summary>
	/// True while any of the four windows that let the player rearrange hotbar items is open. All
	/// four keys must be registered.
	/// </summary>
	public bool CanChangeHotItems
	{
		get
		{
			if(windows["Inventory"].isOpen || windows["Cooker"].isOpen || windows["Tiny Chest"].isOpen || windows["Small Chest"].isOpen)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// The tiny chest is checked first. The result is null if neither chest is open, or if the open
	/// window is not a ChestWindow.
	/// </summary>
	public	ChestWindow GetOpenChest()
	{
		if(windows["Tiny Chest"].isOpen)
		{
			return windows["Tiny Chest"] as ChestWindow;
		}
		else if(windows["Small Chest"].isOpen)
		{
			return windows["Small Chest"] as ChestWindow;
		}

		return null;
	}

	#endregion

	public void ExpandHotbar()
	{
		hotbarAnim.SetBool("Expanded", true);
	}

	/// <summary>
	/// Before collapsing, each main slot refreshes its secondary sprite from the paired secondary
	/// slot's stack.
	/// </summary>
	public void ContractHotbar()
	{
		for(int i = 0; i < hotbarSlots.Length; i++)
		{
			hotbarSlots[i].UpdateSecondarySprite(secondaryHotbarSlots[i].ItemStack);
		}
		hotbarAnim.SetBool("Expanded", false);
	}

	/// <summary>
	/// True once an Awake has stored an instance.
	/// </summary>
	public static bool	isActive
	{
		get { return instance != null; }
	}

	public static MenuManager		Instance
	{
		get { return instance; }
	}
}
