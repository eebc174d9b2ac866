/*
 * Holds a city's names, the planet cell of its monument, and its current and maximum population.
 * It writes them to a binary stream and reads them back; population and maxPopulation are only
 * ever set by reading.
 */
using System.IO;

public class City
{
    public string cityName;
    public string nationName;
    public Vector2i regionPosition; // planet cell of its monument

    private int population;
    private int maxPopulation;

    public City()
    {
    }

    /// <summary>
    /// Reads in exactly the order SaveToStream writes: two strings, the two cell coordinates,
    /// population, then maxPopulation. Changing one side without the other corrupts loading.
    /// </summary>
    public City(BinaryReader reader)
    {
        cityName = reader.ReadString();
        nationName = reader.ReadString();
        regionPosition = new Vector2i(reader.ReadInt32(), reader.ReadInt32());
        population = reader.ReadInt32();
        maxPopulation = reader.ReadInt32();
    }

    // Citizens living in the city
    public int Population
    {
        get { return population; }
    }

    // Citizens the city can house
    public int MaxPopulation
    {
        get { return maxPopulation; }
    }

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write(cityName);
        writer.Write(nationName);
        writer.Write(regionPosition.x);
        writer.Write(regionPosition.y);
        writer.Write(population);
        writer.Write(maxPopulation);
    }
}
