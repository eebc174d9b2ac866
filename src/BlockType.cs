// Kind of registration of a cell in Chunk.registeredBlocks
public enum BlockType {
    None = 0,
    WorldItem = 1
}
