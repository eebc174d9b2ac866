/// <summary>
/// What a marked block refers to: nothing, or a world item.
/// </summary>
public enum BlockType {
    None = 0,
    WorldItem = 1
}
