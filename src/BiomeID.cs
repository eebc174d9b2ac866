/// <summary>
/// Biome identifiers stored in one byte; Undefined has the same value as None.
/// </summary>
public enum BiomeID : byte {
    None = 0,
    Undefined = None,
    Grasslands = 1,
    Desert = 2,
    Tundra = 3
}
