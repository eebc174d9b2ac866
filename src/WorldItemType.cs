// BlockItemMarked.type is a BlockType; WorldItemType.None is the same "nothing registered" value
public static class WorldItemType
{
    public const BlockType None = BlockType.None;
}
