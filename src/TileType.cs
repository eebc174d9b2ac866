// Tile ids compared with the chunk's raw ushort cells
public static class TileType {
    public const ushort Grass = (ushort)CoverageID.Grass;
}
