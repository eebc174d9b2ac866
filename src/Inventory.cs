/*
 * Runs the player's inventory window. Start builds a grid of ItemSlots for each tab, and there are
 * also two hotbars and a paired equip and visual slot for each of four armor pieces. An item stack
 * is a GameObject made from itemPrefab and parented under a slot's transform, so a slot's contents
 * are whatever stack sits beneath it. AddItem, RemoveItem and Close move or change stacks, and
 * OnChangeInventory raises InventoryChanged and sets needSave. A coroutine started in Start saves
 * to a binary file every five seconds while needSave is set. LoadInventory and SaveInventory walk
 * the slots in one fixed order, since the file is read back purely by position.
 */
using System.Collections;
using System.IO;
using U3D.Threading.Tasks;
using UnityEngine;

public class Inventory : Window
{

    public GameObject slotPrefab;
    public GameObject itemPrefab;
    /// <summary>
    /// Number of slots made in every tab. It is the second dimension of slots and the inner bound
    /// of every tab loop, so changing it also changes how many slot records the save file holds.
    /// </summary>
    public int slotsTab = 40;
    public GameObject pickupBlock;
    public UnityEngine.UI.Text charName;

    /// <summary>
    /// Each body part has an equip slot and a visual slot. The Get*Visual methods prefer the visual
    /// slot and fall back to the equip slot.
    /// </summary>
    public ItemSlot headEquip, headVisual;
    public ItemSlot chestEquip, chestVisual;
    public ItemSlot backEquip, backVisual;
    public ItemSlot pantsEquip, pantsVisual;
    public HotbarSlot[] hotbarSlots, secondaryHotbarSlots;
    /// <summary>
    /// Indexed [tab, slot index] and filled in Start with one ItemSlot for every pair.
    /// </summary>
    public ItemSlot[,] slots;
    public event System.EventHandler InventoryChanged;

    /// <summary>
    /// Set by OnChangeInventory and cleared only at the end of SaveInventory. The periodic save in
    /// DoSaveInventory checks it.
    /// </summary>
    [HideInInspector]
    public bool needSave;

    /// <summary>
    /// Base for the save path, which is built as
    /// dataPath/../Save/&lt;SaveName&gt;/Player/inventory.inv.
    /// </summary>
    string dataPath;

    public void OnChangeInventory()
    {
        needSave = true;
        if (InventoryChanged != null)
            InventoryChanged(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Holds the pending coroutine while one is queued. DoOnChangeInventoryDelayed sets it back to
    /// null after running, so a later call can queue again.
    /// </summary>
    IEnumerator changeInventoryDelayed;
    /// <summary>
    /// Calls OnChangeInventory within a frame if there is no OnChangeInventoryDelayed coroutine already.
    /// </summary>
    public void OnChangeInventoryDelayed()
    {
        if (changeInventoryDelayed == null)
        {
            changeInventoryDelayed = DoOnChangeInventoryDelayed();
            StartCoroutine(changeInventoryDelayed);
        }
    }

    IEnumerator DoOnChangeInventoryDelayed()
    {
        // Waiting one frame means every change made during the current frame is reported by a
        // single OnChangeInventory.
        yield return null;
        OnChangeInventory();
        changeInventoryDelayed = null;
    }

    protected override void Start()
    {
        dataPath = Application.dataPath;
        base.Start();

        // The grid is sized from tabs.Count after base.Start has run. LoadInventory below needs
        // every slot in place, because it reads one record per slot.
        slots = new ItemSlot[tabs.Count, slotsTab];
        for (int i = 0; i < tabs.Count; i++)
            for (int j = 0; j < slotsTab; j++)
            {
                GameObject go = Instantiate(slotPrefab, tabs[i].tabPanel.position, Quaternion.identity);
                go.transform.SetParent(tabs[i].tabPanel);
                // SetParent keeps world scale by default, so the local scale is reset to stop the
                // panel's scale carrying over to the slot.
                go.transform.localScale = Vector3.one;

                slots[i, j] = go.GetComponent<ItemSlot>();
                slots[i, j].isInventorySlot = true;
            }

        charName.text = GameManager.Instance.player.charName;

        LoadInventory();
        MenuManager.Instance.ContractHotbar();

        // Saving starts only after the load. The needSave flag set while loading is what triggers
        // the first write, about five seconds later.
        StartCoroutine(DoSaveInventory());
    }

    void SaveInventoryThread()
    {
        Task.Run(() =>
        {
            while (true)
            {
                System.Threading.Thread.Sleep(5000);

                if (needSave)
                    lock (this)
                    {
                        SaveInventory();
                    }
            }
        });
    }

    IEnumerator DoSaveInventory()
    {
        while (true)
        {
            yield return new WaitForSeconds(5);

            // The save waits while an item is being dragged, because the dragged stack sits
            // outside its slot until it is dropped, as the re-parenting in Close shows.
            if (needSave && !MenuManager.Instance.DraggingItem)
                SaveInventory();
        }
    }

    /// <summary>
    /// Returns null both for an empty slot and for a stack whose item is not Armor, through the as
    /// cast.
    /// </summary>
    public Armor GetHeadEquip()
    {
        if (headEquip.ItemStack)
            return headEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetChestEquip()
    {
        if (chestEquip.ItemStack)
            return chestEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetBackEquip()
    {
        if (backEquip.ItemStack)
            return backEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetPantsEquip()
    {
        if (pantsEquip.ItemStack)
            return pantsEquip.ItemStack.Item as Armor;

        return null;
    }

    /// <summary>
    /// Gives what should be drawn on the head: the visual slot's item if one is there, otherwise
    /// the equipped item. It returns null when both slots are empty or hold something that is not
    /// Armor.
    /// </summary>
    public Armor GetHeadVisual()
    {
        if (headVisual.ItemStack)
            return headVisual.ItemStack.Item as Armor;

        if (headEquip.ItemStack)
            return headEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetChestVisual()
    {
        if (chestVisual.ItemStack)
            return chestVisual.ItemStack.Item as Armor;

        if (chestEquip.ItemStack)
            return chestEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetBackVisual()
    {
        if (backVisual.ItemStack)
            return backVisual.ItemStack.Item as Armor;

        if (backEquip.ItemStack)
            return backEquip.ItemStack.Item as Armor;

        return null;
    }

    public Armor GetPantsVisual()
    {
        if (pantsVisual.ItemStack)
            return pantsVisual.ItemStack.Item as Armor;

        if (pantsEquip.ItemStack)
            return pantsEquip.ItemStack.Item as Armor;

        return null;
    }

    /// <summary>
    /// Anything that is not Armor of type Head is silently ignored. The old stack is destroyed and
    /// a new stack of quantity 1 is created. Destroy takes effect at the end of the frame, so both
    /// stacks sit under the slot until then. No OnChangeInventory is raised here.
    /// </summary>
    public void SetHeadEquip(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Head)
            {
                if (headEquip.ItemStack)
                    Destroy(headEquip.ItemStack.gameObject);

                CreateItemStack(item, headEquip.transform);
            }
        }
    }

    /// <summary>
    /// Same pattern as SetHeadEquip, accepting only Chest armor. The new-game branch of
    /// LoadInventory uses it.
    /// </summary>
    public void SetChestEquip(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Chest)
            {
                if (chestEquip.ItemStack)
                    Destroy(chestEquip.ItemStack.gameObject);

                CreateItemStack(item, chestEquip.transform);
            }
        }
    }

    public void SetBackEquip(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Back)
            {
                if (backEquip.ItemStack)
                    Destroy(backEquip.ItemStack.gameObject);

                CreateItemStack(item, backEquip.transform);
            }
        }
    }

    public void SetPantsEquip(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Pants)
            {
                if (pantsEquip.ItemStack)
                    Destroy(pantsEquip.ItemStack.gameObject);

                CreateItemStack(item, pantsEquip.transform);
            }
        }
    }

    /// <summary>
    /// Same pattern as SetHeadEquip, but it fills the visual slot that GetHeadVisual checks first.
    /// </summary>
    public void SetHeadVisual(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Head)
            {
                if (headVisual.ItemStack)
                    Destroy(headVisual.ItemStack.gameObject);

                CreateItemStack(item, headVisual.transform);
            }
        }
    }

    public void SetChestVisual(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Chest)
            {
                if (chestVisual.ItemStack)
                    Destroy(chestVisual.ItemStack.gameObject);

                CreateItemStack(item, chestVisual.transform);
            }
        }
    }

    public void SetBackVisual(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Back)
            {
                if (backVisual.ItemStack)
                    Destroy(backVisual.ItemStack.gameObject);

                CreateItemStack(item, backVisual.transform);
            }
        }
    }

    public void SetPantsVisual(Item item)
    {
        if (item is Armor)
        {
            Armor a = item as Armor;
            if (a.armorType == ArmorType.Pants)
            {
                if (pantsVisual.ItemStack)
                    Destroy(pantsVisual.ItemStack.gameObject);

                CreateItemStack(item, pantsVisual.transform);
            }
        }
    }

    /// <summary>
    /// After closing, a stack that is still being dragged gets placed. It goes back to its start
    /// slot if that slot is still empty, otherwise to the first empty hotbar slot, otherwise to the
    /// first empty tab slot. If all of these are taken, the drag stays as it is.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (MenuManager.Instance.DraggingItem)
        {
            // A childCount of 0 means no stack took the start slot during the drag.
            if (MenuManager.Instance.DraggingItem.startParent.childCount == 0)
            {
                MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.startParent);
                MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
                MenuManager.Instance.DraggingItem = null;
            }
            else
            {
                for (int i = 0; i < hotbarSlots.Length; i++)
                {
                    if (!hotbarSlots[i].ItemStack)
                    {
                        MenuManager.Instance.DraggingItem.transform.SetParent(hotbarSlots[i].transform);
                        MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
                        MenuManager.Instance.DraggingItem = null;
                        MenuManager.Instance.ItemChanged();
                        return;
                    }
                }

                for (int i = 0; i < tabs.Count; i++)
                    for (int j = 0; j < slotsTab; j++)
                    {
                        if (!slots[i, j].ItemStack)
                        {
                            MenuManager.Instance.DraggingItem.transform.SetParent(slots[i, j].transform);
                            MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;
                            MenuManager.Instance.DraggingItem = null;
                            return;
                        }
                    }
            }
        }
    }

    /// <summary>
    /// Starter items for a new save. AddItem places them like any other gain, dropping a Pickup if
    /// no slot fits.
    /// </summary>
    public void AddResources()
    {
        AddItem(ItemFactory.CreateFromID(5189), 1);
        AddItem(ItemFactory.CreateFromID(5188), 1);
        AddItem(ItemFactory.CreateFromID(5001), 1);
        AddItem(ItemFactory.CreateFromID(5134), 30);
    }

    /// <summary>
    /// Reads in a fixed order: head, back, chest and pants (equip then visual for each), then the
    /// hotbar, the secondary hotbar, and the tabs row by row, and finally one byte for the selected
    /// hotbar slot. This order must match SaveInventory exactly. Without a save file, a new
    /// character gets default chest and pants armor plus the starter items.
    /// </summary>
    public void LoadInventory()
    {
        if (Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player") && File.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player/inventory.inv"))
        {
            using (FileStream fs = File.Open(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player/inventory.inv", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    headEquip.LoadFromStream(br);
                    headVisual.LoadFromStream(br);

                    backEquip.LoadFromStream(br);
                    backVisual.LoadFromStream(br);

                    chestEquip.LoadFromStream(br);
                    chestVisual.LoadFromStream(br);

                    pantsEquip.LoadFromStream(br);
                    pantsVisual.LoadFromStream(br);

                    for (int i = 0; i < hotbarSlots.Length; i++)
                    {
                        hotbarSlots[i].LoadFromStream(br);
                    }

                    for (int i = 0; i < secondaryHotbarSlots.Length; i++)
                    {
                        secondaryHotbarSlots[i].LoadFromStream(br);
                    }

                    for (int i = 0; i < tabs.Count; i++)
                        for (int j = 0; j < slotsTab; j++)
                        {
                            slots[i, j].LoadFromStream(br);
                        }

                    MenuManager.Instance.SelectSlot(br.ReadByte());
                    MenuManager.Instance.ContractHotbar();


                    // Marks the freshly loaded data as needing a save, so the periodic save
                    // rewrites the file about five seconds after start.
                    OnChangeInventory();
                }
            }
        }
        else
        {
            // SetChestEquip and SetPantsEquip silently drop these items if their armorType does
            // not match.
            SetChestEquip(ItemDatabase.Instance.items[5142]);
            SetPantsEquip(ItemDatabase.Instance.items[5143]);

            AddResources();
        }
    }



    /// <summary>
    /// Creates each missing directory level, then writes in the same order LoadInventory reads.
    /// needSave is cleared only after the whole write has finished, so if the write throws, the
    /// flag stays set.
    /// </summary>
    public void SaveInventory()
    {
        if (!Directory.Exists(dataPath + "/../Save"))
            Directory.CreateDirectory(dataPath + "/../Save");

        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName);

        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player"))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player");

        using (FileStream fs = File.Open(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Player/inventory.inv", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
        {
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                headEquip.SaveToStream(bw);
                headVisual.SaveToStream(bw);

                backEquip.SaveToStream(bw);
                backVisual.SaveToStream(bw);

                chestEquip.SaveToStream(bw);
                chestVisual.SaveToStream(bw);

                pantsEquip.SaveToStream(bw);
                pantsVisual.SaveToStream(bw);


                for (int i = 0; i < hotbarSlots.Length; i++)
                {
                    hotbarSlots[i].SaveToStream(bw);
                }

                for (int i = 0; i < secondaryHotbarSlots.Length; i++)
                {
                    secondaryHotbarSlots[i].SaveToStream(bw);
                }

                for (int i = 0; i < tabs.Count; i++)
                    for (int j = 0; j < slotsTab; j++)
                    {
                        slots[i, j].SaveToStream(bw);
                    }

                // The selected slot is written as a single byte and read back by LoadInventory
                // through ReadByte and SelectSlot.
                bw.Write((byte)MenuManager.Instance.selectedSlot);
            }
        }

        needSave = false;
    }

    /// <summary>
    /// A stackable item first tops up a stack with the same id that is below maxItemStack,
    /// searching the hotbar, then the secondary hotbar, then the tabs. Otherwise a new stack is
    /// created in the first empty hotbar slot, then the first empty tab slot, so the secondary
    /// hotbar only gains items by topping up. If nothing fits, the item is dropped as a Pickup at
    /// the player.
    /// </summary>
    public void AddItem(Item item, int quantity = 1, bool addLog = false)
    {
        if (item.stackable)
        {
            for (int i = 0; i < hotbarSlots.Length; i++)
            {
                HotbarSlot slot = hotbarSlots[i];
                if (slot.ItemStack && slot.ItemStack.Item.id == item.id)
                {
                    if (slot.ItemStack.Quantity < GameManager.Instance.maxItemStack)
                    {
                        if (slot.ItemStack.Quantity + quantity > GameManager.Instance.maxItemStack)
                        {
                            // Example: with maxItemStack 100, a stack of 90 and a quantity of 25,
                            // overflow is 15. The stack becomes 100 and the recursive call places
                            // the 15 elsewhere. The now-full stack fails the < check there, so it
                            // is skipped.
                            int overflow = slot.ItemStack.Quantity + quantity - GameManager.Instance.maxItemStack;
                            slot.ItemStack.Quantity = GameManager.Instance.maxItemStack;
                            // The recursive call leaves addLog false, so only this outer call
                            // logs, and it logs the whole quantity.
                            AddItem(item, overflow);
                        }
                        else
                        {
                            slot.ItemStack.Quantity += quantity;
                        }

                        OnChangeInventory();

                        if (addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);

                        return;
                    }
                }
            }

            for (int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                HotbarSlot slot = secondaryHotbarSlots[i];
                if (slot.ItemStack && slot.ItemStack.Item.id == item.id)
                {
                    if (slot.ItemStack.Quantity < GameManager.Instance.maxItemStack)
                    {
                        if (slot.ItemStack.Quantity + quantity > GameManager.Instance.maxItemStack)
                        {
                            int overflow = slot.ItemStack.Quantity + quantity - GameManager.Instance.maxItemStack;
                            slot.ItemStack.Quantity = GameManager.Instance.maxItemStack;
                            AddItem(item, overflow);
                        }
                        else
                        {
                            slot.ItemStack.Quantity += quantity;
                        }

                        OnChangeInventory();

                        if (addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);

                        return;
                    }
                }
            }

            for (int i = 0; i < tabs.Count; i++)
            {
                for (int j = 0; j < slotsTab; j++)
                {
                    if (slots[i, j].ItemStack && slots[i, j].ItemStack.Item.id == item.id)
                    {
                        if (slots[i, j].ItemStack.Quantity < GameManager.Instance.maxItemStack)
                        {
                            if (slots[i, j].ItemStack.Quantity + quantity > GameManager.Instance.maxItemStack)
                            {
                                int overflow = slots[i, j].ItemStack.Quantity + quantity - GameManager.Instance.maxItemStack;
                                slots[i, j].ItemStack.Quantity = GameManager.Instance.maxItemStack;
                                AddItem(item, overflow);
                            }
                            else
                            {
                                slots[i, j].ItemStack.Quantity += quantity;
                            }

                            OnChangeInventory();

                            if (addLog)
                                PickupLogManager.Instance.AddLog(item, quantity);

                            return;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < hotbarSlots.Length; i++)
        {
            if (!hotbarSlots[i].ItemStack)
            {
                ItemStack iS = CreateItemStack(item, hotbarSlots[i].transform);
                // A quantity above maxItemStack is split. This stack takes maxItemStack and the
                // rest goes through AddItem again, which may fill more slots or drop a Pickup.
                // This also applies to non-stackable items given a large quantity.
                if (quantity > GameManager.Instance.maxItemStack)
                {
                    iS.Quantity = GameManager.Instance.maxItemStack;
                    int overflow = quantity - GameManager.Instance.maxItemStack;
                    MenuManager.Instance.ItemChanged();

                    AddItem(item, overflow);

                    OnChangeInventory();

                    if (addLog)
                        PickupLogManager.Instance.AddLog(item, quantity);

                    return;
                }
                else
                {
                    iS.Quantity = quantity;
                    MenuManager.Instance.ItemChanged();

                    OnChangeInventory();

                    if (addLog)
                        PickupLogManager.Instance.AddLog(item, quantity);

                    return;
                }
            }
        }

        for (int i = 0; i < tabs.Count; i++)
        {
            for (int j = 0; j < slotsTab; j++)
            {
                if (!slots[i, j].ItemStack)
                {
                    // Same split as the hotbar branch, but no MenuManager.ItemChanged call is made
                    // for tab slots.
                    ItemStack iS = CreateItemStack(item, slots[i, j].transform);
                    if (quantity > GameManager.Instance.maxItemStack)
                    {
                        iS.Quantity = GameManager.Instance.maxItemStack;
                        int overflow = quantity - GameManager.Instance.maxItemStack;

                        AddItem(item, overflow);

                        OnChangeInventory();

                        if (addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);

                        return;
                    }
                    else
                    {
                        iS.Quantity = quantity;

                        OnChangeInventory();

                        if (addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);

                        return;
                    }
                }
            }
        }

        // Reached only when no slot could take the item. It spawns a pickup block at the player's
        // TargetablePosition holding the whole remaining quantity, with no OnChangeInventory and
        // no log entry.
        GameObject go = Instantiate(pickupBlock, GameManager.Instance.player.Entity.TargetablePosition, Quaternion.identity);

        // Tilts the dropped block around z by a random whole number of degrees, within about 30
        // either way.
        go.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(30, -30));

        Pickup p = go.GetComponent<Pickup>();

        p.Item = item;
        p.Quantity = quantity;
    }

    /// <summary>
    /// Any empty hotbar or tab slot makes this true for every item. Otherwise a stackable item also
    /// fits when a stack with the same id is below maxItemStack in any of the three areas. It does
    /// not tell whether a whole quantity fits.
    /// </summary>
    public bool HaveSpace(Item item)
    {
        for (int i = 0; i < hotbarSlots.Length; i++)
        {
            if (!hotbarSlots[i].ItemStack)
            {
                return true;
            }
        }

        for (int i = 0; i < tabs.Count; i++)
        {
            for (int j = 0; j < slotsTab; j++)
            {
                if (!slots[i, j].ItemStack)
                {
                    return true;
                }
            }
        }

        if (item.stackable)
        {
            for (int i = 0; i < hotbarSlots.Length; i++)
            {
                HotbarSlot slot = hotbarSlots[i];
                if (slot.ItemStack && slot.ItemStack.Item.id == item.id && slot.ItemStack.Quantity < GameManager.Instance.maxItemStack)
                {
                    return true;
                }
            }

            for (int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                HotbarSlot slot = secondaryHotbarSlots[i];
                if (slot.ItemStack && slot.ItemStack.Item.id == item.id && slot.ItemStack.Quantity < GameManager.Instance.maxItemStack)
                {
                    return true;
                }
            }

            for (int i = 0; i < tabs.Count; i++)
            {
                for (int j = 0; j < slotsTab; j++)
                {
                    if (slots[i, j].ItemStack && slots[i, j].ItemStack.Item.id == item.id && slots[i, j].ItemStack.Quantity < GameManager.Instance.maxItemStack)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Takes from matching stacks in the tabs first, then the hotbar, then the secondary hotbar,
    /// which is the reverse of AddItem's area order. A stack smaller than the remainder is set to 0
    /// and the rest carries on. For example, removing 10 from stacks of 4 and 8 leaves them at 0
    /// and 2.
    /// </summary>
    public void RemoveItem(Item item, int quantity)
    {
        for (int i = 0; i < tabs.Count; i++)
            for (int j = 0; j < slotsTab; j++)
            {
                ItemStack itemStack = slots[i, j].ItemStack;
                if (itemStack != null && itemStack.Item.id == item.id)
                {
                    if (itemStack.Quantity >= quantity)
                    {
                        itemStack.Quantity -= quantity;
                        return;
                    }
                    else
                    {
                        quantity -= itemStack.Quantity;
                        // The emptied stack object stays under its slot at this point.
                        itemStack.Quantity = 0;
                    }
                }
            }

        for (int i = 0; i < hotbarSlots.Length; i++)
        {
            ItemStack itemStack = hotbarSlots[i].ItemStack;
            if (itemStack != null && itemStack.Item.id == item.id)
            {
                if (itemStack.Quantity >= quantity)
                {
                    itemStack.Quantity -= quantity;
                    return;
                }
                else
                {
                    quantity -= itemStack.Quantity;
                    itemStack.Quantity = 0;
                }
            }
        }

        for (int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack itemStack = secondaryHotbarSlots[i].ItemStack;
            if (itemStack != null && itemStack.Item.id == item.id)
            {
                if (itemStack.Quantity >= quantity)
                {
                    itemStack.Quantity -= quantity;
                    return;
                }
                else
                {
                    quantity -= itemStack.Quantity;
                    itemStack.Quantity = 0;
                }
            }
        }

        OnChangeInventory();
    }

    /// <summary>
    /// Both overloads start the stack at quantity 1, and callers set the real amount afterwards.
    /// Parenting with worldPositionStays false and then a zero local position centres the stack in
    /// the slot.
    /// </summary>
    public ItemStack CreateItemStack(Item item, Transform slotTransform)
    {
        GameObject go = Instantiate(itemPrefab, slotTransform.position, Quaternion.identity);
        go.transform.SetParent(slotTransform, false);
        go.transform.localPosition = Vector3.zero;

        ItemStack itemStack = go.GetComponent<ItemStack>();
        itemStack.Item = item;
        itemStack.Quantity = 1;

        return itemStack;
    }

    /// <summary>
    /// Makes a stack with no parent, left where Instantiate puts it. The caller has to parent and
    /// place it.
    /// </summary>
    public ItemStack CreateItemStack(Item item)
    {
        GameObject go = Instantiate(itemPrefab);

        ItemStack itemStack = go.GetComponent<ItemStack>();
        itemStack.Item = item;
        itemStack.Quantity = 1;

        return itemStack;
    }

}
