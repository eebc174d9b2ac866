// Cell registered by a world item; the default value means a free cell
public struct BlockItemMarked {
    public BlockType type;
    public WorldItem worldItem;
}
