/*
 * Turns ids into items. The database entry is returned shared unless it is flagged instanceData,
 * in which case a fresh copy is made.
 */
using UnityEngine;
using System.IO;

public static class ItemFactory
{
    public static Item CreateFromID(int id)
    {
        Item item = ItemDatabase.Instance.items[id];
        if (item.instanceData)
        {
            item = item.Copy();
            item.Init();
        }
        return item;
    }

    public static Item CreateFromItem(Item item)
    {
        if (item.instanceData)
        {
            item = item.Copy();
            item.Init();
        }
        return item;
    }

    public static Item LoadFromStream(BinaryReader reader)
    {
        // Reads a ushort id, matching Item.SaveToStream. The copy gets no Init here, and the
        // item's LoadFromStream reads the rest.
        Item item = ItemDatabase.Instance.items[reader.ReadUInt16()];
        if (item.instanceData)
        {
            item = item.Copy();
        }
        return item.LoadFromStream(reader);
    }
}
