/*
 * Toggles the shared Craft window for this table on interaction. If this table's craftWindow is
 * set, it closes that window. Otherwise it opens the window titled with the world item's name and
 * hands itself over. Init must run first, since the title reads worldItem.misc; Closed clears the
 * link.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingTable : MonoBehaviour, IInteractable
{
    public List<Item> items = new List<Item>();

    [HideInInspector]
    public CraftWindow craftWindow;

    private WorldItem worldItem;

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    public void InteractAction()
    {
        if (craftWindow)
        {
            craftWindow.Close();
        }
        else
        {
            CraftWindow window = MenuManager.Instance.GetWindow("Craft") as CraftWindow;
            // Hand crafting or another table: close it first so it lets go of its table
            if (window.isOpen)
            {
                window.Close();
            }
            window.Open(LanguageManager.Instance.GetItemName(worldItem.misc), this);
        }
    }

    public void OnGeneratePickup()
    {
        //holds nothing
    }

    public void Closed()
    {
        craftWindow = null;
    }
}
