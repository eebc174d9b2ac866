/*
 * Asset holding the data for each biome. Instance loads it from Resources on first use, or creates
 * an empty one if the asset is missing. Unity cannot serialize the dictionary, so the callbacks
 * copy it into parallel key and value lists before saving and rebuild it after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class BiomeDatabase : ScriptableObject, ISerializationCallbackReceiver
{
	public static BiomeDatabase biomeDatabase;
	public Dictionary<BiomeID, BiomeData> biomes = new Dictionary<BiomeID, BiomeData>(new BiomeIDComparer());

	public static BiomeDatabase Instance
	{
		get
		{
			if (biomeDatabase == null)
			{
				biomeDatabase = (BiomeDatabase)Resources.Load("Database/BiomeDatabase", typeof(BiomeDatabase));

				if (biomeDatabase == null)
				{
					biomeDatabase = ScriptableObject.CreateInstance<BiomeDatabase>();
				}
			}
			return biomeDatabase;
		}
	}

	#region Serialization

	[SerializeField]	List<BiomeID>	_keys = new List<BiomeID>();
	[SerializeField]	List<BiomeData>	_values = new List<BiomeData>();

	public void OnBeforeSerialize()
	{
		_keys.Clear();
		_values.Clear();

		foreach (var kvp in biomes)
		{
			_keys.Add(kvp.Key);
			_values.Add(kvp.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		biomes = new Dictionary<BiomeID, BiomeData>(new BiomeIDComparer());
		// Pairs only up to the shorter list, and a repeated key would make Add throw.
		for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
		{
			biomes.Add(_keys[i], _values[i]);
		}
	}
	#endregion Serialization
}

public struct BiomeIDComparer : IEqualityComparer<BiomeID>
{
	public bool Equals(BiomeID b1, BiomeID b2)
	{
		return b1 == b2;
	}

	public int GetHashCode(BiomeID obj)
	{
		// The enum's byte value is the hash, so each biome gets a distinct hash.
		return (int)obj;
	}
}
