/// <summary>
/// A pair of biomes with a blend value between them.
/// </summary>
public struct NearbyBiome {
    public BiomeID from;
    public BiomeID to;
    public float blend;

    public NearbyBiome(BiomeID from, BiomeID to, float blend) {
        this.from = from;
        this.to = to;
        this.blend = blend;
    }
}
