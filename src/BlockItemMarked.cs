/// <summary>
/// Pairs a block type with a world item.
/// </summary>
public struct BlockItemMarked {
    public BlockType type;
    public WorldItem worldItem;
}
