/*
 * Item that stands for any of several items; Recipe.Craft takes the ingredients from its list in
 * order. Copy shares that list rather than cloning it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Placeholder : Item
{
    public List<Item> items = new List<Item>();

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<Placeholder>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        (item as Placeholder).items = items;
    }
}
