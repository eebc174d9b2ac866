/// <summary>
/// Exposes CoverageID's Grass value as a ushort tile constant.
/// </summary>
public static class TileType {
    public const ushort Grass = (ushort)CoverageID.Grass;
}
