/*
 * Serializable pair of an item id and a grid position, saved as a ushort and then two ints, ten
 * bytes in all.
 */
using UnityEngine;
using System.IO;

[System.Serializable]
public struct ItemPosition
{
    public ushort id;
    public Vector2i position;

    public ItemPosition(ushort id, Vector2i position)
    {
        this.id = id;
        this.position = position;
    }

    public ItemPosition(ushort id, int x, int y)
    {
        this.id = id;
        position.x = x;
        position.y = y;
    }

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write(id);
        writer.Write(position.x);
        writer.Write(position.y);
    }

    public static ItemPosition LoadFromStream(BinaryReader reader)
    {
        // C# evaluates arguments left to right, so the reads follow the id, x, y order that
        // SaveToStream writes.
        return new ItemPosition(reader.ReadUInt16(),reader.ReadInt32(),reader.ReadInt32());
    }
}
