/*
 * Holds a singleton asset mapping item ids to item definitions. Unity does not serialize the
 * Dictionary, so OnBeforeSerialize flattens it into the parallel _keys and _values lists and
 * OnAfterDeserialize rebuilds it from them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
public class ItemDatabase : ScriptableObject, ISerializationCallbackReceiver
{
    public static ItemDatabase itemDatabase;
    public static ItemDatabase Instance
    {
        get
        {
            // Loaded once from Resources at Database/ItemDatabase, creating the folder if it is
            // missing. If no asset is found, a new empty in-memory instance is used.
            if (itemDatabase == null)
            {
                if (!Directory.Exists("Assets/Resources/Database"))
                {
                    Directory.CreateDirectory("Assets/Resources/Database");
                }
                itemDatabase = Resources.Load("Database/ItemDatabase", typeof(ItemDatabase)) as ItemDatabase;
                if (itemDatabase == null)
                {
                    itemDatabase = ItemDatabase.CreateInstance<ItemDatabase>();
                }
            }
            return itemDatabase;
        }
    }
    [SerializeField]
    [HideInInspector]
    private int lastID = 0;

    public Dictionary<int, Item> items = new Dictionary<int, Item>();
    [SerializeField]
    private List<int> _keys = new List<int>();
    [SerializeField]
    private List<Item> _values = new List<Item>();

    public void Add(Item item)
    {
        // Dictionary.Add throws if an item with the same id is already present.
        items.Add(item.id, item);
    }

    public void Delete(int key)
    {
        Delete(items[key]);
    }

    public void Delete(Item item)
    {
        items.Remove(item.id);
    }

    /// <summary>
    /// The first call jumps to 5000; later calls return 5001, 5002 and so on.
    /// </summary>
    public int GenerateID()
    {
        if (lastID < 5000)
        {
            lastID = 5000;
        }
        else
        {
            lastID++;
        }
        return lastID;
    }

    public void OnBeforeSerialize()
    {
        _keys.Clear();
        _values.Clear();

        foreach (var item in items.Values)
        {
            _keys.Add(item.id);
            _values.Add(item);
        }
    }

    public void OnAfterDeserialize()
    {
        items = new Dictionary<int, Item>();

        // Pairs entries up to the length of the shorter list.
        for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
        {
            items.Add(_keys[i], _values[i]);
        }
    }
}
