/*
 * One row of the craft window. SetItem shows an item and takes one ingredient row per recipe entry
 * from the window's pool, and Clear gives the rows back. quantity, set from the input field,
 * multiplies both the ingredient amounts and craftQuantity. Recheck compares the scaled amounts
 * with the window's inventory counts and enables the craft button. Craft rescans the inventory,
 * removes the ingredients and adds the crafted items. craftWindow must be set before SetItem,
 * because both the pool and the counts come from it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class Recipe : MonoBehaviour
{
    [HideInInspector]
    public CraftWindow craftWindow;
    /// <summary>
    /// Number of crafts done at once, kept at 1 or more by OnQuantityChanged.
    /// </summary>
    [HideInInspector]
    public int quantity = 1;

    public Image icon;
    public Text itemName;
    public Text craftQuantity;
    public Transform ingredientsPanel;
    public InputField quantityInput;
    public Button craftButton;

    private Item item;
    private List<CraftIngredient> ingredients = new List<CraftIngredient>();

    public void SetItem(Item item)
    {
        this.item = item;
        icon.sprite = item.inventoryIcon;
        itemName.text = LanguageManager.Instance.GetItemName(item);
        BuildIngredients();
    }

    // Gives the ingredient rows back to the pool
    public void Clear()
    {
        for (int i = 0; i < ingredients.Count; i++)
        {
            ingredients[i].Remove();
        }
        ingredients.Clear();
        item = null;
    }

    private void BuildIngredients()
    {
        // The old rows go back to the pool first, so a reused row never keeps the rows of its
        // previous item.
        for (int i = 0; i < ingredients.Count; i++)
        {
            ingredients[i].Remove();
        }
        ingredients.Clear();

        for (int i = 0; i < item.recipe.Count; i++)
        {
            CraftIngredient ingredient = craftWindow.IngredientPool;
            ingredient.transform.SetParent(ingredientsPanel, false);
            ingredients.Add(ingredient);
        }
        Recheck();
    }

    // Colours the ingredients by what the inventory holds and enables the craft button
    public void Recheck()
    {
        if (item == null)
        {
            return;
        }

        bool canCraft = true;
        for (int i = 0; i < ingredients.Count; i++)
        {
            // Rows and recipe entries share indexes because BuildIngredients made one row per
            // entry; e.g. an entry of 3 with quantity 4 needs 12.
            ItemQuantity ingredient = item.recipe[i];
            bool have = craftWindow.HaveQuantity(ingredient.item, ingredient.quantity * quantity);
            ingredients[i].SetIngredient(ingredient.item, ingredient.quantity * quantity, have);
            // A single missing ingredient is enough to disable the button.
            canCraft &= have;
        }

        craftQuantity.text = (item.craftQuantity * quantity).ToString();
        craftButton.interactable = canCraft;
    }

    // Quantity input field (on end edit)
    public void OnQuantityChanged(string text)
    {
        int value;
        // Text that does not parse, or is zero or negative, falls back to 1, and the field is
        // rewritten to show the value used.
        if (!int.TryParse(text, out value) || value < 1)
        {
            value = 1;
        }
        quantity = value;
        if (quantityInput.text != quantity.ToString())
        {
            quantityInput.text = quantity.ToString();
        }
        Recheck();
    }

    // Craft button: takes the ingredients from the inventory and adds the crafted items
    public void Craft()
    {
        if (item == null)
        {
            return;
        }

        // Rescanning checks the current inventory rather than the counts from the last Recheck, so
        // nothing is removed unless every ingredient is present.
        craftWindow.ScanInventory();
        for (int i = 0; i < item.recipe.Count; i++)
        {
            if (!craftWindow.HaveQuantity(item.recipe[i].item, item.recipe[i].quantity * quantity))
            {
                Recheck();
                return;
            }
        }

        Inventory inventory = MenuManager.Instance.Inventory;
        for (int i = 0; i < item.recipe.Count; i++)
        {
            Item ingredient = item.recipe[i].item;
            int needed = item.recipe[i].quantity * quantity;

            if (ingredient is Placeholder)
            {
                // Any of its items, in order, until the amount is taken
                List<Item> options = (ingredient as Placeholder).items;
                // For example, needing 5 with 2 of the first option and 10 of the second takes 2
                // and then 3, and the loop stops once needed reaches 0.
                for (int j = 0; j < options.Count && needed > 0; j++)
                {
                    int have = craftWindow.GetQuantity(options[j]);
                    if (have > 0)
                    {
                        int take = Math.Min(have, needed);
                        inventory.RemoveItem(options[j], take);
                        needed -= take;
                    }
                }
            }
            else
            {
                inventory.RemoveItem(ingredient, needed);
            }
        }

        int crafted = item.craftQuantity * quantity;
        // A stackable result is added as one item with the full count, and anything else as one
        // item per unit; e.g. craftQuantity 2 with quantity 3 gives six.
        if (item.stackable)
        {
            inventory.AddItem(ItemFactory.CreateFromItem(item), crafted, true);
        }
        else
        {
            for (int i = 0; i < crafted; i++)
            {
                inventory.AddItem(ItemFactory.CreateFromItem(item), 1, true);
            }
        }

        // Rescans and rechecks so the row reflects what is left after crafting.
        craftWindow.ScanInventory();
        Recheck();
    }
}
