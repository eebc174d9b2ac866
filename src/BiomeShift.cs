/// <summary>
/// A biome paired with an integer position.
/// </summary>
public struct BiomeShift {
    public BiomeID biome;
    public int position;

    public BiomeShift(BiomeID biome, int position) {
        this.biome = biome;
        this.position = position;
    }
}
