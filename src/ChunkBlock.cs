/// <summary>
/// Names one block by its chunk and its x, y cell inside that chunk.
/// </summary>
public struct ChunkBlock {
    public Chunk chunk;
    public int x;
    public int y;

    public ChunkBlock(Chunk chunk, int x, int y) {
        this.chunk = chunk;
        this.x = x;
        this.y = y;
    }
}
