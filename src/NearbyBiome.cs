// The two biomes at a border and how far (0..1) a column is from the first into the second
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
