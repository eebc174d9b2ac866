/*
 * Defines the base item as a Unity asset, carrying display data, value, stacking flags and a
 * crafting recipe. Identity is the numeric id: Equals, GetHashCode and both operators compare only
 * ids, so a copy equals the asset it came from. SaveToStream writes the id for ItemFactory to look
 * up again. Copy and CopyValues produce the separate instances that ItemFactory makes for items
 * flagged instanceData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
public class Item : ScriptableObject
{
    public string itemName;
    public int id;
    [SerializeField]
    protected Category category;
    public Sprite inventoryIcon;
    public Sprite dropIcon;
    public int value;
    public bool stackable;
    public string description;
    public bool rotatePickup;
    /// <summary>
    /// When set, ItemFactory gives each use its own Copy instead of the shared asset.
    /// </summary>
    public bool instanceData;
    public int craftQuantity = 1;
    public List<ItemQuantity> recipe = new List<ItemQuantity>();

    public virtual Category Category
    {
        get
        {
            return category;
        }
        set
        {
            category = value;
        }
    }

    public virtual void SaveToStream(BinaryWriter writer)
    {
        // Written as a ushort, the width that ItemFactory.LoadFromStream reads back.
        writer.Write((ushort)id);
    }

    /// <summary>
    /// The base reads nothing further and returns this same instance.
    /// </summary>
    public virtual Item LoadFromStream(BinaryReader reader)
    {
        return this;
    }

    public virtual Item Copy()
    {
        Item item = CreateInstance<Item>();
        CopyValues(item);
        return item;
    }

    protected virtual void CopyValues(Item item)
    {
        item.name = name;
        item.itemName = itemName;
        item.id = id;
        item.category = category;
        item.inventoryIcon = inventoryIcon;
        item.dropIcon = dropIcon;
        item.value = value;
        item.stackable = stackable;
        item.description = description;
        item.rotatePickup = rotatePickup;
        item.instanceData = instanceData;
        item.craftQuantity = craftQuantity;
        // The recipe list is shared by reference, not duplicated.
        item.recipe = recipe;
    }

    public virtual void Init()
    {

    }

    public override bool Equals(object o)
    {
        if (o is Item && (o as Item).id == id)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        return id.GetHashCode();
    }

    /// <summary>
    /// Casting to object keeps the null checks from calling this operator recursively. Two nulls
    /// are equal; one null and one item are not.
    /// </summary>
    public static bool operator ==(Item i1, Item i2)
    {
        if ((object)i1 == null && (object)i2 == null)
        {
            return true;
        }
        else if ((object)i1 == null || (object)i2 == null)
        {
            return false;
        }
        else if (i1.id == i2.id)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public static bool operator !=(Item i1, Item i2)
    {
        if ((object)i1 == null && (object)i2 == null)
        {
            return false;
        }
        else if ((object)i1 == null || (object)i2 == null)
        {
            return true;
        }
        else if (i1.id != i2.id)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
