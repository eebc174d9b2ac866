/*
 * Keeps liquid definitions keyed by LiquidID in one shared ScriptableObject. It is loaded from
 * Resources, or created empty if none is found. Unity cannot serialize a Dictionary, so
 * OnBeforeSerialize flattens it into parallel key and value lists, and OnAfterDeserialize rebuilds
 * it from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LiquidDatabase : ScriptableObject, ISerializationCallbackReceiver
{
	public static	LiquidDatabase liquidDatabase;
	public	Dictionary<LiquidID, LiquidData> liquids = new Dictionary<LiquidID, LiquidData>(new LiquidIDComparer());

	public static	LiquidDatabase Instance
	{
		get
		{
			if (liquidDatabase == null)
			{
				// Ensures the Resources folder exists on disk, relative to the working directory,
				// before the load.
				if (!System.IO.Directory.Exists("Assets/Resources/Database"))
				{
					System.IO.Directory.CreateDirectory("Assets/Resources/Database");
				}

				liquidDatabase = (LiquidDatabase)Resources.Load("Database/LiquidDatabase", typeof(LiquidDatabase));

				if (liquidDatabase == null)
				{
					liquidDatabase = ScriptableObject.CreateInstance<LiquidDatabase>();
				}
			}
			return liquidDatabase;
		}
	}

	public void	Add(LiquidData liquid)
	{
		// Dictionary.Add throws if a liquid with the same id is already present.
		liquids.Add(liquid.id, liquid);
	}

	public void	Delete(LiquidID id)
	{
		liquids.Remove(id);
	}

	#region Serialization

	[SerializeField]	List<LiquidID>	_keys = new List<LiquidID>();
	[SerializeField]	List<LiquidData>	_values = new List<LiquidData>();

	public	void	OnBeforeSerialize()
	{
		_keys.Clear();
		_values.Clear();
		
		foreach(var kvp in liquids)
		{
			_keys.Add(kvp.Key);
			_values.Add(kvp.Value);
		}
	}
	
	public	void	OnAfterDeserialize()
	{
		liquids = new Dictionary<LiquidID, LiquidData>(new LiquidIDComparer());
		// Pairs entries only up to the shorter list's length, so an unmatched trailing key or
		// value is dropped.
		for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
		{
			liquids.Add(_keys[i], _values[i]);
		}
	}
	#endregion Serialization
}

/// <summary>
/// Compares LiquidID values directly and hashes each one by its integer value.
/// </summary>
public struct LiquidIDComparer : IEqualityComparer<LiquidID>
{
	public bool Equals(LiquidID l1, LiquidID l2)
	{
		return l1 == l2;
	}

	public int GetHashCode(LiquidID obj)
	{
		return (int)obj;
	}
}
