/*
 * Lists craftable items, either a crafting table's recipes or a default set when opened without a
 * table, filtered by search text and the active category tab. Opening scans the inventory into
 * per-item totals before building the list, and those totals back HaveQuantity and GetQuantity.
 * Inventory changes rescan and recheck every listed recipe, while tab changes rebuild the list.
 * Ingredient and recipe views are recycled through two queues instead of being destroyed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CraftWindow : Window {

    public Text headerText;
    public string noTableText;

    public InputField searchBox;

    public GameObject ingredientPrefab, recipePrefab;
    public RecipesList recipesList;

    public Scrollbar scrollbar;

    [HideInInspector]
    public List<Item> defaultItems = new List<Item>();

    /// <summary>
    /// Total quantity held per item id, summed over hotbar and grid slots; rebuilt by
    /// ScanInventory.
    /// </summary>
    private Dictionary<int, int> itemsInInventory;
    private Queue<CraftIngredient> ingredientPool;
    private Queue<Recipe> recipePool;

    private CraftingTable craftingTable;

    protected override void Start() {
        base.Start();

        // The count map and pools are created here, so they exist only once Start has run.
        itemsInInventory = new Dictionary<int, int>();
        ingredientPool = new Queue<CraftIngredient>();
        recipePool = new Queue<Recipe>();

        ChangeTab += TabChanged;
        (MenuManager.Instance.GetWindow("Inventory") as Inventory).InventoryChanged += RecheckRecipes;
    }

    public void Open(string title, CraftingTable craftingTable) {
        headerText.text = title;

        this.craftingTable = craftingTable;
        // Gives the table a reference back to this window.
        craftingTable.craftWindow = this;

        ScanInventory();

        SetRecipes();

        GameManager.Instance.RegisterOpenWindow(this, craftingTable.transform.position);

        base.Open();
    }

    public override void Open() {
        headerText.text = LanguageManager.Instance.GetLanguageString(noTableText);

        // A null table makes SetRecipes use defaultItems and stops Close from notifying a table.
        craftingTable = null;

        ScanInventory();

        SetRecipes();

        base.Open();
    }

    public override void Close() {
        GameManager.Instance.UnregisterOpenWindow(this);

        if (craftingTable) { craftingTable.Closed(); }

        // Clearing the search means the next opening starts with an unfiltered list.
        searchBox.text = string.Empty;
        base.Close();
    }

    public void SetTitle(string title) {
        headerText.text = title;
    }

    private void TabChanged(object sender, EventArgs args) {
        SetRecipes();
        // The scrollbar reset runs as a coroutine so it can wait for later frames.
        StartCoroutine(RefreshScrollbar());
    }

    public void SetRecipes() {
        recipesList.RemoveAllRecipes();

        // An empty search skips the name filter; otherwise a name must contain it, ignoring case.
        string search = searchBox.text.Trim();

        if (craftingTable == null) {
            for (int i = 0; i < defaultItems.Count; i++) {

                bool search_ok = defaultItems[i].itemName.IndexOf(search, System.StringComparison.OrdinalIgnoreCase) >= 0;
                if (search.Length > 0 && !search_ok) {
                    continue;
                }

                // Category.None on the active tab means every category is shown.
                if (ActiveTab.category != Category.None && ActiveTab.category != defaultItems[i].Category) {
                    continue;
                }

                recipesList.AddRecipe(defaultItems[i]);
            }
        }
        else {
            for (int i = 0; i < craftingTable.items.Count; i++) {
                if (search.Length > 0 && craftingTable.items[i].itemName.IndexOf(search, System.StringComparison.OrdinalIgnoreCase) < 0) {
                    continue;
                }

                if (ActiveTab.category != Category.None && ActiveTab.category != craftingTable.items[i].Category) {
                    continue;
                }

                recipesList.AddRecipe(craftingTable.items[i]);
            }
        }

    }

    public CraftIngredient IngredientPool {
        get {
            // An empty queue creates a fresh view and wires it to this window; recycled views keep
            // that link.
            if (ingredientPool.Count == 0) {
                GameObject obj = Instantiate(ingredientPrefab);
                CraftIngredient ingredient = obj.GetComponent<CraftIngredient>();
                ingredient.craftWindow = this;
                return ingredient;
            }
            return ingredientPool.Dequeue();
        }

        set {
            // Detaching with worldPositionStays false and zeroing the position parks the view
            // outside the list until reused.
            value.transform.SetParent(null, false);
            value.transform.position = Vector3.zero;
            ingredientPool.Enqueue(value);
        }
    }

    public Recipe RecipePool {
        get {
            if (recipePool.Count == 0) {
                GameObject obj = Instantiate(recipePrefab);
                Recipe recipe = obj.GetComponent<Recipe>();
                recipe.craftWindow = this;
                return recipe;
            }
            return recipePool.Dequeue();
        }

        set {
            value.transform.SetParent(null, false);
            value.transform.position = Vector3.zero;
            // Resets the amount to 1 so a reused recipe does not keep the last chosen quantity.
            value.quantity = 1;
            value.quantityInput.text = value.quantity.ToString();
            recipePool.Enqueue(value);
        }
    }

    public void ScanInventory() {
        itemsInInventory.Clear();
        Inventory inv = (MenuManager.Instance.GetWindow("Inventory") as Inventory);

        for (int i = 0; i < inv.hotbarSlots.Length; i++) {
            ItemStack stack = inv.hotbarSlots[i].ItemStack;
            if (stack) {
                // Stacks of one item are added together, e.g. stacks of 10 and 4 of id 5 give 14.
                if (itemsInInventory.ContainsKey(stack.Item.id)) {
                    itemsInInventory[stack.Item.id] += stack.Quantity;
                }
                else {
                    itemsInInventory.Add(stack.Item.id, stack.Quantity);
                }
            }
        }

        for (int x = 0; x < inv.slots.GetLength(0); x++) {
            for (int y = 0; y < inv.slots.GetLength(1); y++) {
                ItemStack stack = inv.slots[x, y].ItemStack;
                if (stack) {
                    if (itemsInInventory.ContainsKey(stack.Item.id)) {
                        itemsInInventory[stack.Item.id] += stack.Quantity;
                    }
                    else {
                        itemsInInventory.Add(stack.Item.id, stack.Quantity);
                    }
                }
            }
        }
    }

    public bool HaveQuantity(Item item, int quantity) {
        // A Placeholder counts as any of its listed items: holding 3 of one and 2 of another
        // satisfies a need of 4, since 5 >= 4.
        if (item is Placeholder) {

            int found = 0;

            for (int i = 0; i < (item as Placeholder).items.Count; i++) {
                if (itemsInInventory.ContainsKey((item as Placeholder).items[i].id)) {
                    found += itemsInInventory[(item as Placeholder).items[i].id];
                }
            }

            if (found >= quantity) {
                return true;
            }

            return false;

        } else {

            if (!itemsInInventory.ContainsKey(item.id)) {
                return false;
            }

            if (itemsInInventory[item.id] >= quantity) {
                return true;
            }

            return false;

        }
    }

    public int GetQuantity(Item item) {
        if (itemsInInventory.ContainsKey(item.id)) {
            return itemsInInventory[item.id];
        }
        // Returns -1 for an id absent from the last scan.
        return -1;
    }

    private void RecheckRecipes(object sender, EventArgs args) {
        // Counts are refreshed first so each Recheck sees the new inventory.
        ScanInventory();
        for (int i = 0; i < recipesList.recipes.Count; i++) {
            recipesList.recipes[i].Recheck();
        }
    }

    private IEnumerator RefreshScrollbar() {
        // Waiting two frames lets the rebuilt list update before the scrollbar is set to 1.
        yield return null;
        yield return null;
        scrollbar.value = 1f;
    }

}
