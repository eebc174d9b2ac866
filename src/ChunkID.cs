/// <summary>
/// Identifies a chunk by a pair of unsigned 16-bit grid coordinates.
/// </summary>
public struct ChunkID {
    public ushort x;
    public ushort y;

    public ChunkID(ushort x, ushort y) {
        this.x = x;
        this.y = y;
    }
}
