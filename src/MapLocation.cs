/*
 * Places a named map at an offset in a larger grid and loads its blocks lazily on the first
 * lookup. The bounds checks take the map's min and max bounds from GameManager's map registry and
 * shift them by location, so name must be a key there. SaveToStream and LoadFromStream use the
 * same field order.
 */
using System.Collections.Generic;
using MapEditor;
using System.IO;

public class MapLocation
{
	public string name;
	public Vector2i location;

	Dictionary<int, MapBlockData> mapData;

	public MapLocation(string name, Vector2i location)
	{
		this.name = name;
		this.location = location;
		mapData = null;
	}

	public Dictionary<int, MapBlockData> GetMap()
	{
		if(mapData == null)
		{
			// Loads only once; later calls reuse the cached dictionary.
			mapData = Map.LoadMap(GameManager.Instance.maps[name].path);
		}
		return mapData;
	}

	public bool TryGetMapBlockData(Vector2i coord, out MapBlockData data)
	{
		// Converts the grid coordinate to map-local form by subtracting the map's offset before
		// building the lookup key.
		if(GetMap().TryGetValue(Utils.ConvertToKeySigned(coord - location), out data))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Axis-aligned overlap test with inclusive edges. Example: two maps spanning x 0 to 9, placed
	/// at x 0 and x 9, share column 9 and so count as intersecting.
	/// </summary>
	public bool CheckIntersection(MapLocation loc)
	{
		MapInfo m1 = GameManager.Instance.maps[name];
		MapInfo m2 = GameManager.Instance.maps[loc.name];
		if(m1.maxBounds.x + location.x >= m2.minBounds.x + loc.location.x)
		{
			if(m1.minBounds.x + location.x <= m2.maxBounds.x + loc.location.x)
			{
				if(m1.maxBounds.y + location.y >= m2.minBounds.y + loc.location.y)
				{
					if(m1.minBounds.y + location.y <= m2.maxBounds.y + loc.location.y)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public bool IsInsideBounds(Vector2i planetCoord)
	{
		MapInfo m1 = GameManager.Instance.maps[name];
		if(planetCoord.x <= m1.maxBounds.x + location.x)
		{
			if(planetCoord.x >= m1.minBounds.x + location.x)
			{
				if(planetCoord.y <= m1.maxBounds.y + location.y)
				{
					if(planetCoord.y >= m1.minBounds.y + location.y)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public void SaveToStream(BinaryWriter writer)
	{
		writer.Write(name);
		// Each coordinate is stored in 16 bits unsigned, so only values from 0 to 65535 come back
		// unchanged when loaded.
		writer.Write((ushort)location.x);
		writer.Write((ushort)location.y);
	}

	public static MapLocation LoadFromStream(BinaryReader reader)
	{
		// C# evaluates arguments left to right, so x is read before y, matching the write order.
		return new MapLocation(reader.ReadString(), new Vector2i(reader.ReadUInt16(), reader.ReadUInt16()));
	}
}
