/*
 * Fills the craft window's list with Recipe rows taken from the window's pool. RemoveAllRecipes
 * clears each row and returns it to that pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecipesList : MonoBehaviour
{
    public CraftWindow craftWindow;

    [HideInInspector]
    public List<Recipe> recipes = new List<Recipe>();

    public void AddRecipe(Item item)
    {
        Recipe recipe = craftWindow.RecipePool;
        recipe.transform.SetParent(transform, false);
        recipe.SetItem(item);
        recipes.Add(recipe);
    }

    public void RemoveAllRecipes()
    {
        for (int i = 0; i < recipes.Count; i++)
        {
            recipes[i].Clear();
            craftWindow.RecipePool = recipes[i];
        }
        recipes.Clear();
    }
}
