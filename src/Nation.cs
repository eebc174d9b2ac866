/*
 * Stores a nation's name and its cities, serialized as the name, a city count, then each city in
 * order. AddCity and RemoveCity save all nations through GameManager immediately after changing
 * the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Nation
{
	public string	nationName;
	public List<City>	cities = new List<City>();

	public Nation()
	{
	}

	public Nation(BinaryReader reader)
	{
		LoadFromStream(reader);
	}

	public City GetCity(string name)
	{
		if(name == null)
		{
			return null;
		}

		// Returns the first city whose name matches, ignoring case with ordinal comparison. It
		// returns null when no city matches.
		return cities.Find(c => c.cityName.Equals(name, StringComparison.OrdinalIgnoreCase));
	}

	public void AddCity(City city)
	{
		cities.Add(city);
		GameManager.Instance.SaveNations();
	}

	public void RemoveCity(City city)
	{
		cities.Remove(city);
		// Saves even when the city was not in the list.
		GameManager.Instance.SaveNations();
	}

	public void SaveToStream(BinaryWriter writer)
	{
		writer.Write(nationName);

		//Save Cities
		writer.Write(cities.Count);
		for(int i = 0; i < cities.Count; i++)
		{
			cities[i].SaveToStream(writer);
		}
	}

	/// <summary>
	/// Appends to the existing cities list without clearing it, so loading into a Nation that
	/// already has cities adds to them.
	/// </summary>
	public void LoadFromStream(BinaryReader reader)
	{
		nationName = reader.ReadString();

		int citiesAmount = reader.ReadInt32();
		for(int i = 0; i < citiesAmount; i++)
		{
			cities.Add(new City(reader));
		}
	}
}
