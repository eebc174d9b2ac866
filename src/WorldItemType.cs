/// <summary>
/// Gives game code a None constant equal to BlockType.None.
/// </summary>
public static class WorldItemType
{
    public const BlockType None = BlockType.None;
}
